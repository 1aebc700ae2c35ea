/*
 * Pins an image's internal data so native code can use its address as an ILTIMAGE, and unpins it
 * on Dispose.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace RalvaVio;

internal class PinnedImage:IDisposable
{
	private GCHandle HandleToImage;

	public PinnedImage(IXImage image)
	{
		// Pinning stops the garbage collector from moving the data while native code holds the
		// pointer returned by Image.
		HandleToImage = GCHandle.Alloc(image.InternalData, GCHandleType.Pinned);
	}

	/// <summary>
	/// The pinned block, valid until Dispose.
	/// </summary>
	public unsafe ILTIMAGE* Image => (ILTIMAGE*)HandleToImage.AddrOfPinnedObject();

	private void Destroy()
	{
		FreeHandle();
		GC.SuppressFinalize(this);
	}

	private void FreeHandle()
	{
		// The IsAllocated check makes repeated calls a no-op, because freeing an unallocated
		// handle throws.
		if (HandleToImage.IsAllocated)
		{
			HandleToImage.Free();
		}
	}

	[HandleProcessCorruptedStateExceptions]
	protected virtual void Dispose(bool disposing)
	{
		if (disposing)
		{
			FreeHandle();
			GC.SuppressFinalize(this);
		}
		else
		{
			FreeHandle();
		}
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}
}
