/*
 * Runs the engine's deskew filter using a native settings block whose first int is MaxAngle, set
 * to 10 on construction. IL_FilterEx receives the block on each processing call, and Dispose frees
 * it.
 */
using System;
using System.Runtime.ExceptionServices;

namespace RalvaVio;

public class Deskew : Filter, IDisposable
{
	private unsafe ILTDESKEWPAR* param;

	/// <summary>
	/// Allocates the native deskew settings; MaxAngle starts at 10 degrees.
	/// </summary>
	public unsafe Deskew()
	{
		param = (ILTDESKEWPAR*)NativeMethods.@new((uint)sizeof(ILTDESKEWPAR));
		MaxAngle = 10;
	}

	private void Destroy()
	{
		FreeParam();
		GC.SuppressFinalize(this);
	}

	private unsafe void FreeParam()
	{
		// Nulling the pointer after delete keeps a repeated Dispose from deleting the block again.
		if (param != null)
		{
			NativeMethods.delete(param);
			param = null;
		}
	}

	public unsafe int MaxAngle
	{
		get
		{
			// MaxAngle maps onto the first int of ILTDESKEWPAR, and the value is written through
			// without any range check.
			return *(int*)param;
		}
		set
		{
			*(int*)param = value;
		}
	}

	private protected override unsafe int processIntern(ILTIMAGE** pOutImage, ILTIMAGE* pInpImage)
	{
		return NativeMethods.IL_FilterEx(pOutImage, pInpImage, ILTFILTTYPE.ILTFILT_DESKEW, param);
	}

	private protected override XImage createEmptyTarget(XImage ximage)
	{
		// 1-bit input returns null; any other depth gets a blank image of matching size,
		// resolution, depth and color model.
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
