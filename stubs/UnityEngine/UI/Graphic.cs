// Stand-in for UnityEngine.UI.UIBehaviour, Graphic and MaskableGraphic (Unity UI): colour and material state of a UI element; draws nothing.
namespace UnityEngine.UI
{
    public abstract class UIBehaviour : MonoBehaviour
    {
    }

    public abstract class Graphic : UIBehaviour
    {
        private Color colorValue = Color.white;
        private Material materialValue;
        private Material defaultMaterial;

        public virtual Color color
        {
            get { return colorValue; }
            set { colorValue = value; }
        }

        // Without an assigned material a graphic uses a default one (its own here, so graphics do not share offsets).
        public virtual Material material
        {
            get
            {
                if (materialValue != null)
                {
                    return materialValue;
                }
                if (defaultMaterial == null)
                {
                    defaultMaterial = new Material();
                }
                return defaultMaterial;
            }
            set { materialValue = value; }
        }

        public virtual Material materialForRendering
        {
            get { return material; }
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        internal override void OnCloned(Component source)
        {
            defaultMaterial = null;
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }
}
