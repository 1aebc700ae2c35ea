/*
 * Runs the engine's segmentation filter using a native settings block whose first int selects the
 * histogram: luminosity, red, blue or green. The block starts at LuminosityHist, is handed to
 * IL_FilterEx on each processing call, and is freed by Dispose.
 */
using System;
using System.Runtime.ExceptionServices;

namespace RalvaVio;

public class Segmentation : Filter, IDisposable
{
	public enum Inversion
	{
		False = 0,
		True = 1,
		AutoDetect = 2
	}

	/// <summary>
	/// These numeric values are stored into the native block as written, so BlueHist is stored as 2
	/// and GreenHist as 3.
	/// </summary>
	public enum Methods
	{
		LuminosityHist = 0,
		RedHist = 1,
		BlueHist = 2,
		GreenHist = 3
	}

	private unsafe ILTSEGPAR* param;

	/// <summary>
	/// Allocates the native segmentation settings; Method starts at LuminosityHist.
	/// </summary>
	public unsafe Segmentation()
	{
		param = (ILTSEGPAR*)NativeMethods.@new((uint)sizeof(ILTSEGPAR));
		Method = Methods.LuminosityHist;
	}

	private void Destroy()
	{
		FreeParam();
		GC.SuppressFinalize(this);
	}

	private unsafe void FreeParam()
	{
		// Nulling the pointer after delete keeps a repeated Dispose from freeing the block twice.
		if (param != null)
		{
			NativeMethods.delete(param);
			param = null;
		}
	}

	public unsafe Methods Method
	{
		get
		{
			// Reads the first int of ILTSEGPAR as the method; any int found there is cast back to
			// Methods, even one that matches no named member.
			return (Methods)(*(int*)param);
		}
		set
		{
			*(int*)param = (int)value;
		}
	}

	/// <summary>
	/// Passes the native settings to the engine as the segmentation filter type.
	/// </summary>
	private protected override unsafe int processIntern(ILTIMAGE** pOutImage, ILTIMAGE* pInpImage)
	{
		return NativeMethods.IL_FilterEx(pOutImage, pInpImage, ILTFILTTYPE.ILTFILT_SEGMENTATION, param);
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
