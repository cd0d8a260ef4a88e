// Stand-in for UnityEngine.UI.Text (Unity UI): the shown string; draws nothing.
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        public virtual string text { get; set; } = string.Empty;
    }
}
