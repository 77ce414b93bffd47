using UnityEngine; 
using UnityEngine.Events;


namespace TMPro
{
    /// <summary>
    /// This is a struct, so reading a line from an array or list gives a copy. Changing a field of
    /// that copy leaves the stored entry unchanged.
    /// </summary>
    public struct TMP_LineInfo
    {
        /// <summary>
        /// In a new struct every count and index below is 0, which is also a valid index.
        /// </summary>
        public int characterCount;                    // Total number of characters in the line.
        public int spaceCount;                        // Number of Spaces in the line.
        public int wordCount;
        public int firstCharacterIndex;                // First character index for this line.
        public int firstVisibleCharacterIndex;        // First visible character index for this line.
        public int lastCharacterIndex;              // Last character index for this line.
        public int lastVisibleCharacterIndex;       // Last visible characters index for this line.

        public float length;                        // Length of the line.
        public float lineHeight;                    // Height of the line ? original line height without any adjustments.
        /// <summary>
        /// ascender, baseline and descender are the line's vertical metrics, kept as separate
        /// floats.
        /// </summary>
        public float ascender;
        public float baseline;
        public float descender;
        public float maxAdvance;
        public float width;

        public float marginLeft;                    // Left and right margins for this line based on RectTransform size and margins.
        public float marginRight;

        public float maxScale;                        // Used to track highest point size on line.
        /// <summary>
        /// The alignment for this line.
        /// </summary>
        public TextAlignmentOptions alignment;

        public Extents lineExtents;                 // The bounds of this given line. 
    }
}
