using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace RalvaVio
{
	public partial class XImage
	{
		/// <summary>
		/// A blank image; 1-bit and 8-bit images get a black-and-white or gray palette.
		/// </summary>
		public XImage(int width, int height, int horizontalRes, int verticalRes, int bitsPerSample, ColorModel colorModel)
		{
			try
			{
				tryXImage(width, height, horizontalRes, verticalRes, bitsPerSample, colorModel);
			}
			catch (OutOfMemoryException)
			{
				// one more try
				GC.Collect();
				GC.WaitForPendingFinalizers();
				tryXImage(width, height, horizontalRes, verticalRes, bitsPerSample, colorModel);
			}
		}

		//properties
		public virtual int Width
		{
			get { return Header.Width; }
		}

		public virtual int Height
		{
			get { return Header.Height; }
		}

		/// <summary>
		/// Horizontal resolution in dpi.
		/// </summary>
		public virtual int HorizontalResolution
		{
			get { return Header.HorizontalResolution; }
		}

		/// <summary>
		/// Vertical resolution in dpi.
		/// </summary>
		public virtual int VerticalResolution
		{
			get { return Header.VerticalResolution; }
		}

		/// <summary>
		/// 1 (black and white), 8 (gray or palette) or 24 (colour).
		/// </summary>
		public virtual int BitsPerSample
		{
			get { return Header.BitsPerSample; }
		}

		public virtual ColorModel ColorModel
		{
			get { return (ColorModel)Header.ColorModel; }
		}

		private unsafe ILTIMAGE Header
		{
			get
			{
				fixed (byte* p = imageBuffer)
				{
					return *(ILTIMAGE*)p;
				}
			}
		}

		/// <summary>
		/// Copies the native block; its size is read from the block's header.
		/// </summary>
		internal unsafe void SetImageBuffer(ILTIMAGE* pImage)
		{
			SetImageBuffer(pImage, pImage->Size);
		}

		internal unsafe void SetImageBuffer(ILTIMAGE* pImage, int nSize)
		{
			byte[] buffer = new byte[nSize];
			Marshal.Copy((IntPtr)pImage, buffer, 0, nSize);
			imageBuffer = buffer;
		}

		/// <summary>
		/// Copies a block that the native library allocated, then frees it.
		/// </summary>
		private unsafe void takeImageBuffer(ILTIMAGE* pImage)
		{
			try
			{
				SetImageBuffer(pImage);
			}
			finally
			{
				NativeMethods.delete(pImage);
			}
		}

		private unsafe void tryXImage(int width, int height, int horizontalRes, int verticalRes, int bitsPerSample, ColorModel colorModel)
		{
			byte[] buffer = new byte[CheckImagingError(NativeMethods.IL_ImageSize(width, height, bitsPerSample))];
			fixed (byte* p = buffer)
			{
				NativeMethods.IL_InitImage((ILTIMAGE*)p, width, height, horizontalRes, verticalRes, bitsPerSample, (int)colorModel);
			}
			imageBuffer = buffer;
		}

		private unsafe void tryXImage(byte[] buffer, int width, int height, int horizontalRes, int verticalRes, RawFormat rawFormat)
		{
			ILTIMAGE* pImage = null;
			fixed (byte* p = buffer)
			{
				CheckImagingError(NativeMethods.IL_FromRawEx(&pImage, p, buffer.Length, width, height, horizontalRes, verticalRes, (int)rawFormat));
			}
			takeImageBuffer(pImage);
		}

		/// <summary>
		/// Decodes the page of a multipage file that param names.
		/// </summary>
		private unsafe void tryXImage(byte[] buffer, DecodeParam param)
		{
			tryDecode(buffer, 0, param.Parameter);
		}

		/// <summary>
		/// The format is detected from the data.
		/// </summary>
		private unsafe void tryXImage(byte[] buffer)
		{
			tryDecode(buffer, 0, null);
		}

		/// <summary>
		/// Reads the stream from its position to its end.
		/// </summary>
		private unsafe void tryXImage(Stream stream, int format)
		{
			tryDecode(ReadAll(stream), format, null);
		}

		private unsafe void tryXImage(Stream stream, DecodeParam param)
		{
			tryDecode(ReadAll(stream), 0, param.Parameter);
		}

		private unsafe void tryXImage(Stream stream)
		{
			tryDecode(ReadAll(stream), 0, null);
		}

		/// <summary>
		/// Takes the bitmap's pixels, palette and resolution.
		/// </summary>
		private unsafe void tryXImage(Bitmap bitmap)
		{
			MemoryStream stream = new MemoryStream();
			bitmap.Save(stream, ImageFormat.Png);
			tryDecode(stream.ToArray(), 0, null);
			fixed (byte* p = imageBuffer)
			{
				((ILTIMAGE*)p)->HorizontalResolution = (int)Math.Round(bitmap.HorizontalResolution);
				((ILTIMAGE*)p)->VerticalResolution = (int)Math.Round(bitmap.VerticalResolution);
			}
		}

		/// <summary>
		/// Format 0 detects the format; a DecodeParam chooses the page.
		/// </summary>
		private unsafe void tryDecode(byte[] buffer, int format, ILTDECODINGPAR* param)
		{
			ILTIMAGE* pImage = null;
			fixed (byte* p = buffer)
			{
				CheckImagingError(NativeMethods.IL_DecodeEx(&pImage, p, buffer.Length, format, param));
			}
			takeImageBuffer(pImage);
		}

		internal static byte[] ReadAll(Stream stream)
		{
			MemoryStream memory = new MemoryStream();
			stream.CopyTo(memory);
			return memory.ToArray();
		}

		private unsafe XImage tryClone(int x, int y, int width, int height)
		{
			ILTIMAGE* pImage = null;
			using (PinnedImage pinned = new PinnedImage(this))
			{
				CheckImagingError(NativeMethods.IL_CopyRectEx(&pImage, pinned.Image, x, y, width, height));
			}
			XImage clone = new XImage();
			clone.takeImageBuffer(pImage);
			return clone;
		}

		/// <summary>
		/// The bitmap reads its pixels from a BMP in memory, which it keeps, and takes the image's
		/// resolution where the image has one.
		/// </summary>
		private Bitmap tryToBitmap()
		{
			using (EncodeBmp bmp = new EncodeBmp())
			{
				Bitmap bitmap = new Bitmap(new MemoryStream(trySave(bmp)));
				if (HorizontalResolution > 0 && VerticalResolution > 0)
					bitmap.SetResolution(HorizontalResolution, VerticalResolution);
				return bitmap;
			}
		}

		private unsafe byte[] trySave(EncodeFormat param)
		{
			byte* data = null;
			int size = 0;
			using (PinnedImage pinned = new PinnedImage(this))
			{
				CheckImagingError(NativeMethods.IL_EncodeEx(pinned.Image, param.Format, param.Parameter, &data, &size));
			}
			try
			{
				byte[] result = new byte[size];
				Marshal.Copy((IntPtr)data, result, 0, size);
				return result;
			}
			finally
			{
				NativeMethods.delete(data);
			}
		}

		private void trySave(Stream stream, EncodeFormat param)
		{
			byte[] data = trySave(param);
			stream.Write(data, 0, data.Length);
		}
	}
}
