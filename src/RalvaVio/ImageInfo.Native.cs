using System;
using System.IO;

namespace RalvaVio
{
	public partial class ImageInfo
	{
		/// <summary>
		/// Reads the stream from its position to its end.
		/// </summary>
		private void Set( Stream stream, uint page, bool usePageNumberTags, bool countPages )
		{
			Set( XImage.ReadAll( stream ), page, usePageNumberTags, countPages );
		}

		/// <summary>
		/// Identifies the page of the image in buffer; an unknown format or a page past the last
		/// raises ImagingException.
		/// </summary>
		private unsafe void Set( byte[] buffer, uint page, bool usePageNumberTags, bool countPages )
		{
			ILTIMAGEINFO info;
			fixed (byte* p = buffer)
			{
				XImage.CheckImagingError( NativeMethods.IL_ImageInfoEx( p, buffer.Length, page, usePageNumberTags ? 1 : 0, countPages ? 1 : 0, &info ) );
			}
			format = info.Format;
			compression = info.Compression;
			width = info.Width;
			height = info.Height;
			horizontalResolution = info.HorizontalResolution;
			verticalResolution = info.VerticalResolution;
			bitsPerSample = info.BitsPerSample;
			numberOfPages = info.NumberOfPages;
		}
	}
}
