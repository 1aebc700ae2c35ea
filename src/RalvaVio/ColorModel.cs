namespace RalvaVio
{
    /// <summary>
    /// How the pixels of an image are stored: as indexes into a palette (1 and 8 bits) or as red,
    /// green and blue values (24 bits).
    /// </summary>
    public enum ColorModel
    {
        Palette = 0,
        Rgb = 1
    }
}
