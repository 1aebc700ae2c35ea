/*
 * Selects encoder format 4 and keeps the JPEG quality in the first int of the base parameter
 * block, defaulting to 75.
 */
namespace RalvaVio
{
    public class EncodeJpeg : EncodeFormat
    {
        /// <summary>
        /// Uses 75 as the quality when none is given.
        /// </summary>
        unsafe public EncodeJpeg() : base(4)
        {
            try
            {
                *(int*)Parameter = 75;
            }
            catch
            {
                // Disposes the base before rethrowing if writing the default fails.
                Dispose(true);
                throw;
            }
        }

        unsafe public int Quality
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
