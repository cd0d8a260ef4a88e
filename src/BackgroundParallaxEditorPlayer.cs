/*
 * A component type with no members, deriving from SGMonoBehaviour.
 */
using Gamelogic.Extensions;
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask
{
    public class BackgroundParallaxEditorPlayer : SGMonoBehaviour
    {
    }
}
