/*
 * Pivots for a 2D collider: the center, four edges and four corners.
 */
namespace ObveRio.Creator
{
    public enum Collider2DPivot
    {
        Center,
        TopLeft,
        Top,
        TopRight,
        Left,
        Right,
        BottomLeft,
        Bottom,
        BottomRight,
    }
}
