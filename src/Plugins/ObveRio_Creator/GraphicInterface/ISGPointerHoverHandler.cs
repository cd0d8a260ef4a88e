/*
 * Declares one callback, OnPointerHover, for types that react to pointer hover.
 */
namespace ObveRio.Creator.GraphicInterface {
    public interface ISGPointerHoverHandler {
        void OnPointerHover();
    }
}
