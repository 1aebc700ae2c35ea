using System;
using System.Runtime.ExceptionServices;

namespace RalvaVio;

public class CropFilter : Filter, IDisposable
{
	public enum Inversion
	{
		False = 0,
		True = 1,
		AutoDetect = 2
	}

	private unsafe ILTCROPPAR* param;

	private unsafe tagRECT* rcCrop;

	/// <summary>
	/// Allocates the native crop settings and the rectangle the engine reports the crop in;
	/// MinWeight starts at 1.
	/// </summary>
	public unsafe CropFilter()
	{
		param = (ILTCROPPAR*)NativeMethods.@new((uint)sizeof(ILTCROPPAR));
		rcCrop = (tagRECT*)NativeMethods.@new((uint)sizeof(tagRECT));
		param->Crop = rcCrop;
		MinWeight = 1;
	}

	private void Destroy()
	{
		FreeParam();
		GC.SuppressFinalize(this);
	}

	/// <summary>
	/// Both native blocks are freed on their own, so one being null never skips the other.
	/// </summary>
	private unsafe void FreeParam()
	{
		if (param != null)
		{
			NativeMethods.delete(param);
			param = null;
		}
		if (rcCrop != null)
		{
			NativeMethods.delete(rcCrop);
			rcCrop = null;
		}
	}

	/// <summary>
	/// Maps to the first int field of the native crop settings.
	/// </summary>
	public unsafe int MinWeight
	{
		get
		{
			return *(int*)param;
		}
		set
		{
			*(int*)param = value;
		}
	}

	/// <summary>
	/// Passes the native settings to the engine as the crop filter type.
	/// </summary>
	private protected override unsafe int processIntern(ILTIMAGE** pOutImage, ILTIMAGE* pInpImage)
	{
		return NativeMethods.IL_FilterEx(pOutImage, pInpImage, ILTFILTTYPE.ILTFILT_CROP, param);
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
