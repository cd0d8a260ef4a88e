/*
 * Keeps two values together in serialized private fields, so one entry such as a key and its value
 * can be edited and stored as a unit; the constructor sets both, and the properties read and write
 * the fields directly.
 */
using System;
using UnityEngine;

namespace ObveRio.Creator
{
    /// <summary>
    /// Two serialized values kept together (inspector-friendly key/value entry).
    /// </summary>
    [Serializable]
    public class Pair<T1, T2>
    {
        //**************************************************
        // FIELDS
        //**************************************************

        [SerializeField]
        private T1 element1;

        [SerializeField]
        private T2 element2;

        //**************************************************
        // PROPERTIES
        //**************************************************

        public T1 Element1
        {
            get { return element1; }
            set { element1 = value; }
        }

        public T2 Element2
        {
            get { return element2; }
            set { element2 = value; }
        }

        //**************************************************
        // CONSTRUCTORS
        //**************************************************

        public Pair(T1 element1, T2 element2)
        {
            // Both elements are given at construction; afterwards each can be replaced on its own
            // through its property.
            this.element1 = element1;
            this.element2 = element2;
        }
    }
}
