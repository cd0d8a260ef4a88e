/*
 * A serializable string tag, set in the inspector and read through Value.
 */
using System;
using UnityEngine;

namespace ObveRio.Creator
{
    [Serializable]
    public class Tag
    {
        [SerializeField] private string value;

        public string Value => value;
    }
}
