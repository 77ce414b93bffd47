/*
 * Masking modes off, hard and soft, with explicit values 0, 1 and 2.
 */
namespace TMPro
{
    public enum MaskingTypes
    {
        MaskOff = 0,
        MaskHard = 1,
        MaskSoft = 2
    }
}
