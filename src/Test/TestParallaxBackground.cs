/*
 * Each frame copies the camera transform's position into this object's X and Y through SetXY.
 */
using ObveRio.Creator;
using ObveRio.Creator.Extensions;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    public class TestParallaxBackground : SGMonoBehaviour
    {
        [SerializeField] private Transform  cameraTransform;
        
        private void Update()
        {
            transform.SetXY(cameraTransform.position);
        }
    }
}
