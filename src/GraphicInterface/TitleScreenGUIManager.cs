/*
 * Holds references for the title screen: two pillar images animated by
 * PlayAnimationToMusicKoreographer and a default audio point, all assigned in the inspector and
 * exposed read-only.
 */
using ObveRio.Creator.Extensions;
using ObveRio.Creator.ThirdPartyExtension;
using UnityEngine;

namespace ObveRio.LinkedMask.GraphicInterface
{
    public class TitleScreenGUIManager : Creator.SGMonoBehaviour
    {
        [Title("Elements")]
        [SerializeField] private PlayAnimationToMusicKoreographer leftPillarImage = null;
        [SerializeField] private PlayAnimationToMusicKoreographer rightPillarImage = null;

        /// <summary>
        /// Fills the same role as the stage select screen's default audio point, kept separately
        /// for each screen.
        /// </summary>
        [Title("Default Audio Error")]
        [SerializeField] private RectTransform defaultAudioPoint = null;

        public PlayAnimationToMusicKoreographer LeftPillarImage => leftPillarImage;
        public PlayAnimationToMusicKoreographer RightPillarImage => rightPillarImage;
        public RectTransform DefaultAudioPoint => defaultAudioPoint;
    }
}
