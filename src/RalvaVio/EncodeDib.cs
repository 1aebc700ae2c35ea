/*
 * Passes format code 6 to EncodeFormat and writes no parameter.
 */
namespace RalvaVio
{
    public class EncodeDib : EncodeFormat
    {
        unsafe public EncodeDib() : base(6)
        {
        }
    }
}
