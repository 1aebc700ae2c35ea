/*
 * Runs the engine's clean filter using a native settings block whose first int holds the
 * black-and-white mode. The block is allocated with BW set to FilterBWBlack, handed to IL_FilterEx
 * on each processing call, and freed by Dispose.
 */
using System;
using System.Runtime.ExceptionServices;

namespace RalvaVio;

public class CleanFilter : Filter, IDisposable
{
	public enum FilterColor
	{
		FilterColorMedian = 0,
		FilterColorAverage = 1,
		FilterColorMinMax = 3
	}

	public enum FilterBW
	{
		FilterBWBlack = 0,
		FilterBWWhite = 1,
		FilterBWWhiteBlack = 2
	}

	private unsafe ILTCLEANPAR* param;

	/// <summary>
	/// Allocates the native clean settings; BW starts at FilterBWBlack.
	/// </summary>
	public unsafe CleanFilter()
	{
		param = (ILTCLEANPAR*)NativeMethods.@new((uint)sizeof(ILTCLEANPAR));
		BW = FilterBW.FilterBWBlack;
	}

	private void Destroy()
	{
		FreeParam();
		GC.SuppressFinalize(this);
	}

	private unsafe void FreeParam()
	{
		// Resetting to null after delete makes a second Dispose skip the delete.
		if (param != null)
		{
			NativeMethods.delete(param);
			param = null;
		}
	}

	public unsafe FilterBW BW
	{
		get
		{
			// Reinterprets the first int of the native settings as the mode, so BW depends on that
			// field lying at offset zero in ILTCLEANPAR.
			return (FilterBW)(*(int*)param);
		}
		set
		{
			*(int*)param = (int)value;
		}
	}

	/// <summary>
	/// Passes the native settings to the engine as the clean filter type.
	/// </summary>
	private protected override unsafe int processIntern(ILTIMAGE** pOutImage, ILTIMAGE* pInpImage)
	{
		return NativeMethods.IL_FilterEx(pOutImage, pInpImage, ILTFILTTYPE.ILTFILT_CLEAN, param);
	}

	private protected override XImage createEmptyTarget(XImage ximage)
	{
		// Only 24-bit input gets a preallocated blank target with matching size, resolution and
		// color model; every other depth returns null.
		if (ximage.BitsPerSample == 24)
		{
			return new XImage(ximage.Width, ximage.Height, ximage.HorizontalResolution, ximage.VerticalResolution, ximage.BitsPerSample, ximage.ColorModel);
		}
		return null;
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
