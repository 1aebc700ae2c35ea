/*
 * Selects encoder format 1 and stores a Compression value as an int in the base parameter block,
 * defaulting to CompressionFax4.
 */
namespace RalvaVio
{
    public class EncodeTiff : EncodeFormat
    {
        /// <summary>
        /// Each member's number is the raw int written to the parameter block, so the numbers are
        /// not consecutive.
        /// </summary>
        public enum Compression
        {
            CompressionFax31 = 3 ,
            CompressionFax32 = 4,
            CompressionFax4  = 5,
            CompressionJpeg6 = 9,
            CompressionJpeg7 = 10
        }
        
        /// <summary>
        /// Uses fax 4 as the compression when none is given.
        /// </summary>
        unsafe public EncodeTiff() : base(1)
        {
            try
            {
                *(int*)Parameter = (int)Compression.CompressionFax4;
            }
            catch
            {
                Dispose(true);
                throw;
            }
        }

        unsafe public Compression CompressionType
        {
            get 
            {
                // Casts any stored int, even one that matches no member.
                return (Compression)(*(int*)Parameter);
            }
            set 
            {
                *((int*)Parameter) = (int)value;
            }
        }
    }
}
