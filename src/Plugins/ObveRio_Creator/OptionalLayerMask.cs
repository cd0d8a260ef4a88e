/*
 * Makes an optional LayerMask a concrete serializable type for Unity fields.
 */
using Gamelogic.Extensions;
using UnityEngine;

namespace ObveRio.Creator
{
    [System.Serializable]
    public class OptionalLayerMask : Optional<LayerMask>
    {
    }
}
