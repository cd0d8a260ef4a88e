/*
 * Exposes a single inspector-assigned RectTransform as the stage select screen's default audio
 * point, read-only to callers.
 */
using ObveRio.Creator.Extensions;
using UnityEngine;

namespace ObveRio.LinkedMask.GraphicInterface
{
    public class StageSelectScreenGUIManager : ObveRio.Creator.SGMonoBehaviour
    {
        [Title("Default Audio Error")]
        [SerializeField] private RectTransform defaultAudioPoint = null;

        public RectTransform DefaultAudioPoint { get => defaultAudioPoint; }
    }
}
