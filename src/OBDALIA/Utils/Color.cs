namespace OBDALIA.Utils
{
    /// <summary>
    /// An RGB colour as stored in the data files, each channel 0-255.
    /// </summary>
    public class Color
    {
        public int R { get; set; }
        public int G { get; set; }
        public int B { get; set; }
    }
}
