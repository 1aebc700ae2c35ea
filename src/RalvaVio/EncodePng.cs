/*
 * Passes format code 3 to EncodeFormat and writes no parameter.
 */
namespace RalvaVio
{
    public class EncodePng : EncodeFormat
    {
        unsafe public EncodePng() : base(3)
        {
        }
    }
}
