using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    /// <summary>
    /// One link of an elevator chain: shown or hidden by the elevator depending on its height.
    /// </summary>
    [RequireComponent(typeof(PixelPerfectTransform))]
    public class TestChainLink : SGMonoBehaviour
    {
        //**************************************************
        // FIELDS
        //**************************************************

        [HideInInspector]
        public new PixelPerfectTransform transform;

        [Header("Elements")]
        [SerializeField]
        private SpriteRenderer spriteRenderer;

        //**************************************************
        // METHODS
        //**************************************************

        private void Awake()
        {
            // RequireComponent guarantees this lookup finds a PixelPerfectTransform to put in
            // place of the hidden transform member.
            transform = GetComponent<PixelPerfectTransform>();
        }

        public void Show()
        {
            // Only the renderer is switched, so the link keeps its position and other components
            // while hidden.
            spriteRenderer.enabled = true;
        }

        public void Hide()
        {
            spriteRenderer.enabled = false;
        }
    }
}
