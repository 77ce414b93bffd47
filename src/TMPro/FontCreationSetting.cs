/*
 * Serializable font creation options: a source path and kerning flag, with modes, sizes, padding,
 * atlas dimensions, character set and style kept as plain ints.
 */
using UnityEngine;

namespace TMPro
{   
    [System.Serializable]
    public struct FontCreationSetting
    {
        public string fontSourcePath;

        public int fontSizingMode;
        public int fontSize;
        public int fontPadding;
        public int fontPackingMode;
        public int fontAtlasWidth;
        public int fontAtlasHeight;
        public int fontCharacterSet;
        public int fontStyle;
        public float fontStlyeModifier;
        public int fontRenderMode;
        public bool fontKerning;
    }
}
