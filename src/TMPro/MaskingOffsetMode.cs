namespace TMPro
{ 
     
    /// <summary>
    /// The mask offset mode: Percentage: offset based on percentage of the overall rect width & height. Pixel: a specific offset value in pixels.
    /// </summary>
    public enum MaskingOffsetMode
    {
        /// <summary>
        /// Explicit values keep Percentage at 0 and Pixel at 1 regardless of member order.
        /// </summary>
        Percentage = 0,
        Pixel = 1
    }
} 
