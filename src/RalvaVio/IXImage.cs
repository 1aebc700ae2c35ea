namespace RalvaVio
{
    /// <summary>
    /// An image whose native block can be pinned and handed to the imaging library.
    /// </summary>
    public interface IXImage
    {
        byte[] InternalData { get; }
    }
}
