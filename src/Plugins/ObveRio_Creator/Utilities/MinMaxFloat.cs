/*
 * A serializable float range set in the inspector; SampleRandom draws from Unity's float
 * Random.Range(min, max), which can return either bound.
 */
using System;
using Random = UnityEngine.Random;

namespace ObveRio.Creator
{
    [Serializable]
    public class MinMaxFloat
    {
        //**************************************************
        // FIELDS
        //**************************************************

        public float min;
        public float max;

        //**************************************************
        // METHODS
        //**************************************************

        public float SampleRandom()
        {
            return Random.Range(min, max);
        }
    }
}
