/*
 * Non-generic, serializable pairing of a StageSection with a bool flag, which the constructor
 * names isPickedUp.
 */
using System;
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    [Serializable]
    public class PairStageSectionBool : Pair<StageSection, bool>
    {
        public PairStageSectionBool(StageSection stageSection, bool isPickedUp) : base(stageSection, isPickedUp) { }
    }
}
