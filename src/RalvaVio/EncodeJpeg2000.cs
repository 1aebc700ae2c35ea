/*
 * Selects encoder format 10 and stores a compression rate in the first int of the base parameter
 * block.
 */
namespace RalvaVio
{
    public class EncodeJpeg2000 : EncodeFormat
    {
        /// <summary>
        /// Writes compression unchecked; the parameterless overload writes 100 instead.
        /// </summary>
        unsafe public EncodeJpeg2000(int compression) : base(10)
        {
            try
            {
                *(int*)Parameter = compression;
            }
            catch
            {			
                Dispose(true);
                throw;
            }
        }
            
        unsafe public EncodeJpeg2000() : base(10)
        {
            try
            {
                *(int*)Parameter = 100;
            }
            catch
            {		
                Dispose(true);
                throw;
            }
        }
            
        /// <summary>
        /// Reads and writes that same int with no range check.
        /// </summary>
        unsafe public int CompressionRate
        {
            get 
            {
                return *(int*)Parameter;
            }
            set 
            {
                *((int*)Parameter) = value;
            }
        }
    }
}
