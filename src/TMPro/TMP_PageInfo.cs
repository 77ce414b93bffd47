using UnityEngine; 
using UnityEngine.Events;


namespace TMPro
{
    /// <summary>
    /// As a struct, every read yields a copy. All fields start at 0 until set.
    /// </summary>
    public struct TMP_PageInfo
    {
        public int firstCharacterIndex;                // Index of the first character of the page.
        public int lastCharacterIndex;              // Index of the last character of the page.
        public float ascender;                        // Maximum ascender of the characters included in this page.
        public float baseLine;                        // Baseline of the min(baseline) ?
        public float descender;                        // Maximum descender of the characters included in this page.
    }
}
