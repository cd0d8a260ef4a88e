/*
 * Gives Optional<List<Transform>> a non-generic serializable type that Unity's inspector can show.
 */
using System;
using System.Collections.Generic;
using Gamelogic.Extensions;
using UnityEngine;

namespace ObveRio.Creator
{
    [Serializable]
    public class OptionalTransformList : Optional<List<Transform>>
    {
    }
}
