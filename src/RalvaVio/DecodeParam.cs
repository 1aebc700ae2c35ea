/*
 * Holds native decoding settings whose first 16-bit field is the page number. The constructor
 * taking a page and the PageNumber setter clamp that value to at most 65534, and Dispose frees the
 * block.
 */
using System;
using System.Runtime.ExceptionServices;

namespace RalvaVio;

public partial class DecodeParam:IDisposable
{
	private unsafe ILTDECODINGPAR* param;
	public unsafe DecodeParam(int page)
	{
		initParam();
		*(ushort*)param = (ushort)((page < 65534) ? page : 65534);
	}

	public DecodeParam()
	{
		initParam();
	}

	public unsafe int PageNumber
	{
		get
		{
			return *(ushort*)param;
		}
		// Example: setting 70000 stores 65534, so the getter then returns 65534; 12 is stored as
		// 12.
		set
		{
			*(ushort*)param = (ushort)((value < 65534) ? value : 65534);
		}
	}

	/// <summary>
	/// Raw pointer handed to native calls; it is null after Dispose.
	/// </summary>
	internal unsafe ILTDECODINGPAR* Parameter => param;

	private void Destroy()
	{
		FreeParam();
		GC.SuppressFinalize(this);
	}

	private unsafe void FreeParam()
	{
		if (param != null)
		{
			NativeMethods.delete(param);
			param = null;
		}
	}

	private unsafe void SetPageNum(int page)
	{
		*(ushort*)param = (ushort)((page < 65534) ? page : 65534);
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
