/*
 * Applies sprite, visibility, alpha and horizontal flip to whichever drawing component the object
 * has, preferring a SpriteRenderer over a UI Image. The components are looked up lazily and
 * cached, and every operation checks the SpriteRenderer first, so an object with both only ever
 * changes the SpriteRenderer. When neither is present, the setters change nothing drawn.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ObveRio.Creator
{
    // Draws the frames of the SpriteAnimator of the same object, on its SpriteRenderer or else on its UI Image.
    public class VisualSpriteAnimatorImplementation : SGMonoBehaviour
    {
        //**************************************************
        // FIELDS
        //**************************************************

        private SpriteRenderer spriteRenderer;
        private Image image;

        //**************************************************
        // PROPERTIES
        //**************************************************

        public bool IsShowingSprite
        {
            get
            {
                // With neither component the sprite counts as not shown.
                if (TargetSpriteRenderer != null)
                {
                    return TargetSpriteRenderer.enabled;
                }

                return TargetImage != null && TargetImage.enabled;
            }
        }

        /// <summary>
        /// Records the last requested flip even when there is no component to flip.
        /// </summary>
        public bool IsXFlipped { get; private set; }

        private SpriteRenderer TargetSpriteRenderer
        {
            get
            {
                // Unity's null check also catches a destroyed component, so the lookup runs again
                // then; a missing component is searched for on each access.
                if (spriteRenderer == null)
                {
                    spriteRenderer = GetComponent<SpriteRenderer>();
                }

                return spriteRenderer;
            }
        }

        private Image TargetImage
        {
            get
            {
                if (image == null)
                {
                    image = GetComponent<Image>();
                }

                return image;
            }
        }

        //**************************************************
        // METHODS
        //**************************************************

        public void Show()
        {
            SetVisible(true);
        }

        public void Hide()
        {
            SetVisible(false);
        }

        public void SetSprite(Sprite sprite)
        {
            if (TargetSpriteRenderer != null)
            {
                TargetSpriteRenderer.sprite = sprite;
            }
            else if (TargetImage != null)
            {
                TargetImage.sprite = sprite;
            }
        }

        public void SetAlpha(float alpha)
        {
            if (TargetSpriteRenderer != null)
            {
                // color is a struct property: it is copied, changed and written back, keeping the
                // RGB values.
                Color color = TargetSpriteRenderer.color;
                color.a = alpha;
                TargetSpriteRenderer.color = color;
            }
            else if (TargetImage != null)
            {
                Color color = TargetImage.color;
                color.a = alpha;
                TargetImage.color = color;
            }
        }

        public void FlipX(bool isFlipped)
        {
            IsXFlipped = isFlipped;

            if (TargetSpriteRenderer != null)
            {
                TargetSpriteRenderer.flipX = isFlipped;
            }
            else if (TargetImage != null)
            {
                // A UI Image has no flip of its own: mirror its transform instead.
                Vector3 scale = TargetImage.transform.localScale;
                // Mathf.Abs keeps the size and only sets the sign, so repeated calls don't toggle:
                // a scale.x of 2 becomes -2 when flipped and 2 again when not. Mirroring the
                // transform also mirrors its children.
                scale.x = Mathf.Abs(scale.x) * (isFlipped ? -1.0f : 1.0f);
                TargetImage.transform.localScale = scale;
            }
        }

        private void SetVisible(bool isVisible)
        {
            if (TargetSpriteRenderer != null)
            {
                // Only the component's enabled flag changes; the GameObject stays active.
                TargetSpriteRenderer.enabled = isVisible;
            }
            else if (TargetImage != null)
            {
                TargetImage.enabled = isVisible;
            }
        }
    }
}
