/*
 * The room's own transform gives the camera position, and StartingPosition gives where the player
 * is placed.
 */
using ObveRio.Creator;
using ObveRio.Creator.Extensions;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestRoom : SGMonoBehaviour
    {
        [SerializeField] private Transform startingPosition;

        public Transform StartingPosition => startingPosition;
    }
}
