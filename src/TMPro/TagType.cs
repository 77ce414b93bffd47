namespace TMPro
{
    public enum TagType
    {
        /// <summary>
        /// Bit values that can be combined. For example, NumericalValue | ColorValue is 0x5.
        /// </summary>
        None            = 0x0,
        NumericalValue  = 0x1,
        StringValue     = 0x2,
        ColorValue      = 0x4
    }

    /// <summary>
    /// Structure containing the Tag values for the current style.
    /// </summary>
    public struct TagAttribute
    {
        /// <summary>
        /// A struct defaults every field to 0, so an unset startIndex and an unset hashCode both
        /// read as 0.
        /// </summary>
        public int startIndex;

        public int length;

        public int hashCode;
    }
}
