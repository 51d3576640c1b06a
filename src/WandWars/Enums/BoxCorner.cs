/*
 * The four corners of a box, clockwise from top left.
 */
namespace WandWars
{
    public enum BoxCorner
    {
        TopLeft,
        TopRight,
        BottomRight,
        BottomLeft
    }
}
