namespace RalvaVio
{
    /// <summary>
    /// Layouts of raw pixel buffers; rows follow each other, each packed to whole bytes.
    /// </summary>
    public enum RawFormat
    {
        /// <summary>One bit a pixel, high bit first; a set bit is black.</summary>
        BlackWhite1 = 0,
        /// <summary>One byte of gray a pixel.</summary>
        Gray8 = 1,
        /// <summary>Red, green and blue bytes a pixel.</summary>
        Rgb24 = 2,
        /// <summary>Blue, green and red bytes a pixel.</summary>
        Bgr24 = 3
    }
}
