/*
 * A ScriptableObject asset, created from the Resource Data menu, holding visual options tied to
 * pixel-perfect box colliders. These are color and font toggles, alpha, face, outline and font
 * colors, outline size and font size. Each serialized field is exposed only through a read-only
 * property.
 */
using Gamelogic.Extensions;
using UnityEngine;

namespace ObveRio.Creator
{
    [CreateAssetMenu(fileName = "PixelPerfectBoxCollider2DData", menuName = "Resource Data/PixelPerfect BoxCollider2D Data")]
    public class PixelPerfectBoxCollider2DData : SGScriptableObject
    {
#pragma warning disable 169

        [SerializeField] bool showColors;
        /// <summary>
        /// Limits the inspector value to 0 through 1.
        /// </summary>
        [SerializeField, Range(0, 1)] float alpha;
        [SerializeField, NonNegative] float outlineSize;
        [SerializeField] bool showFont;
        [SerializeField] Color faceColor = Color.black;
        [SerializeField] Color outlineColor = Color.black;
        [SerializeField, Positive] int fontSize = 1;
        [SerializeField] Color fontColor = Color.black;
        
        public bool ShowColors => showColors;
        public float Alpha => alpha;
        public Color FaceColor => faceColor;
        public float OutlineSize => outlineSize;
        public Color OutlineColor => outlineColor;
        public bool ShowFont => showFont;
        public int FontSize => fontSize;
        public Color FontColor => fontColor;
    }
}
