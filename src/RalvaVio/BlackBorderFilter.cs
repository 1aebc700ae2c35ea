/*
 * Runs the engine's black border filter. A native settings block is allocated on construction,
 * passed unchanged to IL_FilterEx on each processing call, and released by Dispose.
 */
using System;
using System.Runtime.ExceptionServices;

namespace RalvaVio;

public class BlackBorderFilter : Filter, IDisposable
{
	/// <summary>
	/// Native settings block owned by this object; it is null once freed.
	/// </summary>
	private unsafe ILTBBPAR* param;

	/// <summary>
	/// Allocates the native black border settings.
	/// </summary>
	public unsafe BlackBorderFilter()
	{
		param = (ILTBBPAR*)NativeMethods.@new((uint)sizeof(ILTBBPAR));
	}

	private void Destroy()
	{
		FreeParam();
		GC.SuppressFinalize(this);
	}

	private unsafe void FreeParam()
	{
		// Nulling the pointer after delete lets Dispose run more than once without deleting the
		// block twice.
		if (param != null)
		{
			NativeMethods.delete(param);
			param = null;
		}
	}

	/// <summary>
	/// Passes the native settings to the engine as the black border filter type.
	/// </summary>
	private protected override unsafe int processIntern(ILTIMAGE** pOutImage, ILTIMAGE* pInpImage)
	{
		return NativeMethods.IL_FilterEx(pOutImage, pInpImage, ILTFILTTYPE.ILTFILT_BLACKBORDER, param);
	}

	private protected override XImage createEmptyTarget(XImage ximage)
	{
		// 1-bit input gets null rather than a preallocated target; every other depth gets a blank
		// image with the same size, resolution, depth and color model.
		if (ximage.BitsPerSample == 1)
		{
			return null;
		}
		return new XImage(ximage.Width, ximage.Height, ximage.HorizontalResolution, ximage.VerticalResolution, ximage.BitsPerSample, ximage.ColorModel);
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
