/*
 * Nine anchor points of a three-by-three grid, listed row by row from top-left.
 */
namespace OBDALIA.Utils
{
    public enum AnchorPosition
    {
        TOP_LEFT,
        TOP_CENTER,
        TOP_RIGHT,
        CENTER_LEFT,
        CENTER,
        CENTER_RIGHT,
        BOTTOM_LEFT,
        BOTTOM_CENTER,
        BOTTOM_RIGHT
    }
}
