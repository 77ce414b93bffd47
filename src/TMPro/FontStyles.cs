/*
 * Style bit flags; each value is a distinct power of two, so styles combine with bitwise OR, e.g.
 * Bold|Italic = 0x3.
 */
namespace TMPro
{
    public enum FontStyles
    {
        Normal          = 0x0,
        Bold            = 0x1,
        Italic          = 0x2,
        Underline       = 0x4,
        LowerCase       = 0x8,
        UpperCase       = 0x10,
        SmallCaps       = 0x20,
        Strikethrough   = 0x40,
        Superscript     = 0x80,
        Subscript       = 0x100
    }
}
