/*
 * Declares a six-member internal enum of value kinds and a serializable struct that pairs a Sprite
 * with an integer Weight.
 */
using UnityEngine;

namespace UnityEngine.Tilemaps
{
    [System.Serializable]
    internal enum GridInformationType { Integer, String, Float, Double, UnityObject, Color }

    [System.Serializable]
    public struct WeightedSprite
    {
        public Sprite Sprite;
        public int Weight;
    }
}
