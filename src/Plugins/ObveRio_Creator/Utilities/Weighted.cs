/*
 * A serializable element paired with a float weight, as stored by WeightedCollection.
 */
using System;
using UnityEngine;

namespace ObveRio.Creator
{
    [Serializable]
    public class Weighted<T>
    {
        [SerializeField] private float weight;
        [SerializeField] private T element;

        public float Weight
        {
            get { return weight; }
            set { weight = value; }
        }

        public T Element
        {
            get { return element; }
            set { element = value; }
        }
    }
}
