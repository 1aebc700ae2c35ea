namespace RalvaVio;

public partial class DecodeParam
{
	/// <summary>
	/// Allocates the native decoding settings; the page starts at 0.
	/// </summary>
	private unsafe void initParam()
	{
		param = (ILTDECODINGPAR*)NativeMethods.@new((uint)sizeof(ILTDECODINGPAR));
	}
}
