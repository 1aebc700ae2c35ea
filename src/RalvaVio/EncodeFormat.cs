using System;
using System.Runtime.ExceptionServices;

namespace RalvaVio;

/// <summary>
/// Base for output formats; each owns one native encoding settings block.
/// </summary>
public abstract class EncodeFormat : IDisposable
{
	private int iFormat;

	private unsafe ILTENCODINGPAR* param;

	internal int Format => iFormat;

	/// <summary>
	/// The native encoding settings; their first int is the quality or the compression.
	/// </summary>
	internal unsafe ILTENCODINGPAR* Parameter => param;

	/// <summary>
	/// Format ids: 1 TIFF, 2 BMP, 3 PNG, 4 JPEG, 6 DIB, 10 JPEG 2000.
	/// </summary>
	private protected unsafe EncodeFormat(int format)
	{
		iFormat = format;
		param = (ILTENCODINGPAR*)NativeMethods.@new((uint)sizeof(ILTENCODINGPAR));
	}

	private void Destroy()
	{
		FreeParam();
		GC.SuppressFinalize(this);
	}

	private unsafe void FreeParam()
	{
		// The null check and reset let Dispose run more than once without a double delete.
		if (param != null)
		{
			NativeMethods.delete(param);
			param = null;
		}
	}

	[HandleProcessCorruptedStateExceptions]
	protected virtual void Dispose(bool disposing)
	{
		if (disposing)
		{
			FreeParam();
			GC.SuppressFinalize(this);
		}
		else
		{
			FreeParam();
		}
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}
}
