using System.Collections.Generic;
using UnityEngine;

namespace ObveRio.Creator
{
    // Ripples over the camera's image: each emitted ripple spreads from its viewport position until its duration ends.
    // Only the ripples' state is kept here; nothing is drawn.
    public class CameraRippleEffect : SGMonoBehaviour
    {
        //**************************************************
        // FIELDS
        //**************************************************

        [Header("Ripple")]
        [SerializeField]
        private float duration = 1.0f;

        private readonly List<Ripple> ripples = new List<Ripple>();

        //**************************************************
        // METHODS
        //**************************************************

        public void Emit(Vector2 position)
        {
            ripples.Add(new Ripple(position));
        }

        private void Update()
        {
            for (int i = ripples.Count - 1; i >= 0; i--)
            {
                ripples[i].ElapsedTime += UnityEngine.Time.deltaTime;
                if (ripples[i].ElapsedTime >= duration)
                {
                    ripples.RemoveAt(i);
                }
            }
        }

        //**************************************************
        // NESTED TYPES
        //**************************************************

        private class Ripple
        {
            public Ripple(Vector2 position)
            {
                Position = position;
                ElapsedTime = 0.0f;
            }

            public Vector2 Position { get; }

            public float ElapsedTime { get; set; }
        }
    }
}
