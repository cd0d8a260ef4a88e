/*
 * An empty SGMonoBehaviour subclass with no fields or methods of its own.
 */
using Gamelogic.Extensions;
using ObveRio.Creator;
using ObveRio.Creator.ResolutionManager;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestLamp : SGMonoBehaviour
    {
    }
}
