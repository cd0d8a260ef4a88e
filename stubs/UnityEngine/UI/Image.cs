// Stand-in for UnityEngine.UI.Image (Unity UI): the shown sprite and fill amount; draws nothing.
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        private float fillAmountValue = 1f;

        public Sprite sprite { get; set; }

        public float fillAmount
        {
            get { return fillAmountValue; }
            set { fillAmountValue = Mathf.Clamp01(value); }
        }

        public float preferredWidth
        {
            get { return sprite != null ? sprite.rect.width : 0f; }
        }
    }
}
