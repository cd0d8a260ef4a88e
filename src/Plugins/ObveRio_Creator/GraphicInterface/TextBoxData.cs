/*
 * Holds a serialized list of text lines, each edited as a multi-line text area in the inspector
 * and exposed read-only.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ObveRio.Creator
{
    [Serializable]
    public class TextBoxData
    {
        //**************************************************
        // FIELDS
        //**************************************************

        [SerializeField]
        [TextArea]
        private List<string> lines = new List<string>();

        //**************************************************
        // PROPERTIES
        //**************************************************

        public IReadOnlyList<string> Lines
        {
            // Returns the list itself, not a copy, so later edits to it show through.
            get { return lines; }
        }
    }
}
