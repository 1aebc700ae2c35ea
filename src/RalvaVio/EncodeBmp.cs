/*
 * Passes format code 2 to EncodeFormat and writes no parameter.
 */
namespace RalvaVio
{
    public class EncodeBmp : EncodeFormat
    {
        unsafe public EncodeBmp() : base(2)
        {
        }
    }
}
