/*
 * Holds a nested anchor enum: nine grid positions in row order, plus BaseLine.
 */
namespace TMPro
{
    public static class TMP_Compatibility
    {
        public enum AnchorPositions
        {
            TopLeft, Top, TopRight,
            Left, Center, Right,
            BottomLeft, Bottom, BottomRight,
            BaseLine
        }
    }
}
