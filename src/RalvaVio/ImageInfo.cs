using System;
using System.IO;
using System.Drawing;

namespace RalvaVio
{
	/// <summary>
	/// Thin wrapper avound ill_core::image_info to provide a safe environment in C# - i.e. in case of unknown
	/// exceptions ImagingLog.Exception is set, atomatic handle release and recovery of certain exception states.       
	/// These functions are contained here in a separate dll becaus of a problem of C# with structured exception
	/// handling inside try/catch blocks.
	/// It is recomended that functions belonging to RalvaVio.ImagingLog are used only inside an error statement.
	/// </summary>
	public partial class ImageInfo
	{
		// internals
		/// <summary>
		/// format Format id.  
		/// </summary>
		private int	format;	
		/// <summary>
		/// compression based on image_info::COMPRESSION_xxx constants.
		/// </summary>
		private int	compression;
		/// <summary>
		/// width   Width in pixels.  
		/// </summary>
		private int	width;
		/// <summary>
		/// height  Height in pixels.  
		/// </summary>
		private int	height;
		/// <summary>
		/// horizontalResolution Horizontal resolution in dpi. 
		/// </summary> 	
		private int horizontalResolution;
		/// <summary>
		/// verticalResolution   Vertical resolution in dpi.   
		/// </summary>         
		private int	verticalResolution;
		/// <summary>
		/// bitsPerSample Bits per sample.   
		/// </summary>		
		private int	bitsPerSample;
		/// <summary>
		/// numberOfPages Total number of pages. 
		///	</summary>
		private int	numberOfPages;

		/// <summary>
		/// Constructor from data in memory.
		/// </summary>
		/// <param name="buffer">Memory containing image file to be identified.</param>
		/// <param name="page">Index of image in bytearray ?0, 1, ...?</param>
		/// <param name="usePageNumberTags">If true, first attempt to get the number of pages from special page number tag. </param>
		/// <param name="countPages">If true, all pages will be examined and <see cref="RalvaVio.ImageInfo.NumberOfPages"/> will be equal to the actual number of pages in image.</param>
		/// <remarks><paramref name="usePageNumberTags"/> may speed up the identification but "falsly marked" images may appear.</remarks>
		public ImageInfo (byte[] buffer, uint page, bool usePageNumberTags, bool countPages)
		{
			// If Set throws OutOfMemoryException, one full collection and finalizer pass runs and
			// Set is tried once more; a second failure propagates to the caller.
			try  
			{
				Set ( buffer, page, usePageNumberTags, countPages);
			}
			catch (System.OutOfMemoryException)
			{
				System.GC.Collect();
				System.GC.WaitForPendingFinalizers();
				// The retry reuses the same arguments, so a partly filled object from the first
				// attempt is overwritten by this call.
				Set ( buffer, page, usePageNumberTags, countPages);
			}
		}
		/// <summary>
		/// Constructor from data in memory.    
		/// </summary>
		/// <param name="buffer">Memory containing image file to be identified.</param>
		/// <param name="page">Index of image in bytearray ?0, 1, ...?</param>
		/// <param name="usePageNumberTags">If true, first attempt to get the number of pages from special page number tag. </param>
		/// <remarks><paramref name="usePageNumberTags"/> may speed up the identification but "falsly marked" images may appear.</remarks>
		public ImageInfo (byte[] buffer, uint page, bool usePageNumberTags)
		{
			try  
			{
				// This overload always counts pages, so NumberOfPages reflects the real page count
				// at the cost of examining every page.
				Set ( buffer, page, usePageNumberTags, true );
			}
			catch (System.OutOfMemoryException)
			{
				System.GC.Collect();
				System.GC.WaitForPendingFinalizers();
				Set ( buffer, page, usePageNumberTags, true );
			}
		}
		/// <summary>
		/// Constructor from data in memory.
		/// </summary>
		/// <param name="buffer">Memory containing image file to be identified.</param>
		/// <param name="page">Index of image in bytearray ?0, 1, ...?</param>
		/// <remarks>This constructor is equal to <see cref="RalvaVio.ImageInfo.ImageInfo(byte[], uint, bool)"/> with <b>usePageNumberTags</b>=<b>false</b>.</remarks>
		public ImageInfo (byte[] buffer, uint page)
		{
			try  
			{
				// Page tags are ignored and all pages counted, which matches the four-argument
				// form with false and true.
				Set ( buffer, page, false, true );
			}
			catch (System.OutOfMemoryException)
			{
				System.GC.Collect();
				System.GC.WaitForPendingFinalizers();
				Set ( buffer, page, false, true );
			}
		}
		/// <summary>
		/// Constructor from data in memory.
		/// </summary>
		/// <param name="buffer">Memory containing image file to be identified.</param>
		/// <remarks>This constructor is equal to <see cref="RalvaVio.ImageInfo.ImageInfo(byte[], uint)"/> with <b>page</b>=<b>0</b>.</remarks>
		public ImageInfo (byte[] buffer)
		{
			try  
			{
				// Page 0 is the first image; the remaining defaults match the two-argument
				// overload.
				Set ( buffer, 0, false, true);
			}
			catch (System.OutOfMemoryException)
			{
				System.GC.Collect();
				System.GC.WaitForPendingFinalizers();
				Set ( buffer, 0, false, true);
			}
		}

		/// <summary>   
		/// The stream must support both reading and seeking.        
		/// </summary>
		/// <param name="stream">
		/// This argument can encapsulate any type of stream that derives from a Data stream and that supports reading and seeking.
		/// </param>
		/// <param name="page">Index of image in stream ?0, 1, ...?</param>
		/// <param name="usePageNumberTags">If true, first attempt to get the number of pages from special page number tag. </param>
		/// <param name="countPages">If true, all pages will be examined and <see cref="RalvaVio.ImageInfo.NumberOfPages"/> will be equal to the actual number of pages in image.</param>
		/// <remarks><paramref name="usePageNumberTags"/> may speed up the identification but "falsly marked" images may appear.</remarks>
		public ImageInfo (Stream stream, uint page, bool usePageNumberTags, bool countPages)
		{
			try  
			{
				// The stream is read from its current position by Set; callers that reuse a stream
				// should seek it back before constructing.
				Set ( stream , page, usePageNumberTags, countPages);
			}
			catch (System.OutOfMemoryException)
			{
				// Collect then WaitForPendingFinalizers lets finalizers free native image memory
				// before the single retry.
				System.GC.Collect();
				System.GC.WaitForPendingFinalizers();
				Set ( stream, page, usePageNumberTags, countPages);
			}
		}

		/// <summary>
		/// The stream must support both reading and seeking.        
		/// </summary>
		/// <param name="stream">
		/// This argument can encapsulate any type of stream that derives from a Data stream and that supports reading and seeking.
		/// </param>
		/// <param name="page">Index of image in stream ?0, 1, ...?</param>
		/// <param name="usePageNumberTags">If true, first attempt to get the number of pages from special page number tag. </param>
		/// <remarks><paramref name="usePageNumberTags"/> may speed up the identification but "falsly marked" images may appear.</remarks>
		public ImageInfo (Stream stream, uint page, bool usePageNumberTags)
		{
			try  
			{
				// Same retry pattern as the buffer overloads: one retry after a forced collection,
				// then any exception propagates.
				Set ( stream , page, usePageNumberTags, true );
			}
			catch (System.OutOfMemoryException)
			{
				System.GC.Collect();
				System.GC.WaitForPendingFinalizers();
				Set ( stream, page, usePageNumberTags, true);
			}
		}

		/// <summary>
		/// The stream must support both reading and seeking.        
		/// </summary>
		/// <param name="stream">
		/// This argument can encapsulate any type of stream that derives from a Data stream and that supports reading and seeking.
		/// </param>
		/// <param name="page">Index of image in stream ?0, 1, ...?</param>
		/// <remarks>This constructor is equal to <see cref="RalvaVio.ImageInfo.ImageInfo(Stream, uint, bool)"/> with <b>usePageNumberTags</b>=<b>false</b>.</remarks>
		public ImageInfo (Stream stream, uint page )
		{
			try  
			{
				Set ( stream , page, false, true );
			}
			catch (System.OutOfMemoryException)
			{
				System.GC.Collect();
				System.GC.WaitForPendingFinalizers();
				Set ( stream, page, false, true );
			}
		}

		/// <summary>
		/// The stream must support both reading and seeking.        
		/// </summary>
		/// <param name="stream">
		/// This argument can encapsulate any type of stream that derives from a Data stream and that supports reading and seeking.
		/// </param>
		/// <remarks>This constructor is equal to <see cref="RalvaVio.ImageInfo.ImageInfo(Stream, uint)"/> with <b>page</b>=<b>0</b>.</remarks>
		public ImageInfo (Stream stream)
		{
			try  
			{
				Set ( stream , 0, false, true);
			}
			catch (System.OutOfMemoryException)
			{
				System.GC.Collect();
				System.GC.WaitForPendingFinalizers();
				Set ( stream, 0, false, true);
			}
		}

		//--------------------- constructors from filename
		

		/// <param name="filename">Name of file to be idetified.</param>
		/// <param name="page">Index of image in multipaged images ?0, 1, ...?</param>
		/// <param name="usePageNumberTags">If true, first attempt to get the number of pages from special page number tag. </param>
		/// <param name="countPages">If true, all pages will be examined and <see cref="RalvaVio.ImageInfo.NumberOfPages"/> will be equal to the actual number of pages in image.</param>
		/// <remarks><paramref name="usePageNumberTags"/> may speed up the identification but "falsly marked" images may appear.</remarks>
		public ImageInfo (string filename, uint page, bool usePageNumberTags, bool countPages)
		{
			try  
			{
				// The file is opened and closed inside Set, so the retry reopens it rather than
				// reusing a handle.
				Set ( filename, page, usePageNumberTags, countPages);
			}
			catch (System.OutOfMemoryException)
			{
				System.GC.Collect();
				System.GC.WaitForPendingFinalizers();
				Set ( filename, page, usePageNumberTags, countPages);
			}
		}
		/// <summary>
		/// Constructor from image in file.
		/// </summary>
		/// <param name="filename">Name of file to be idetified.</param>
		/// <param name="page">Index of image in multipaged images ?0, 1, ...?</param>
		/// <param name="usePageNumberTags">If true, first attempt to get the number of pages from special page number tag. </param>
		/// <remarks><paramref name="usePageNumberTags"/> may speed up the identification but "falsly marked" images may appear.</remarks>
		public ImageInfo (string filename, uint page, bool usePageNumberTags)
		{
			try  
			{
				// countPages is fixed to true here; only the four-argument overload can skip the
				// full page scan.
				Set ( filename, page, usePageNumberTags, true );
			}
			catch (System.OutOfMemoryException)
			{
				System.GC.Collect();
				System.GC.WaitForPendingFinalizers();
				Set ( filename, page, usePageNumberTags, true );
			}
		}

		/// <summary>
		/// Constructor from image in file.
		/// </summary>
		/// <param name="filename">Name of file to be idetified.</param>
		/// <param name="page">Index of image in multipaged images ?0, 1, ...?</param>
		/// <remarks>This constructor is equal to <see cref="RalvaVio.ImageInfo.ImageInfo(string, uint, bool)"/> constructor with <b>usePageNumberTags</b>=<b>false</b>.</remarks>
		public ImageInfo (string filename, uint page)
		{
			try  
			{
				// Equivalent to the three-argument form with usePageNumberTags false.
				Set ( filename, page, false, true );
			}
			catch (System.OutOfMemoryException)
			{
				System.GC.Collect();
				System.GC.WaitForPendingFinalizers();
				Set ( filename, page, false, true );
			}
		}

		/// <summary>
		/// Constructor from image in file.
		/// </summary>
		/// <param name="filename">Name of file to be idetified.</param>
		/// <remarks>This constructor is equal to <see cref="RalvaVio.ImageInfo.ImageInfo(string, uint)"/> constructor with <b>page</b>=<b>0</b>.</remarks>
		public ImageInfo (string filename)
		{
			try  
			{
				// Reads page 0, ignores page number tags and counts all pages.
				Set ( filename, 0, false, true);
			}
			catch (System.OutOfMemoryException)
			{
				System.GC.Collect();
				System.GC.WaitForPendingFinalizers();
				Set ( filename, 0, false, true);
			}
		}


		// Properties

		/// <summary>
		/// Readable description of CompressionType property.
		/// </summary>
		public string CompressionDescriptor 
		{
			get 
			{
				// The codes follow image_info::COMPRESSION_xxx; values 6 to 8 and anything above
				// 11 have no name here and report "Unknown".
				switch (compression)
				{
					case 0:  return "None";
					case 1:  return "HUFFMAN";
					case 2:  return "PACKBIT";
					case 3:  return "FAX31";
					case 4:  return "FAX3";
					case 5:  return "FAX4";
					case 9:  return "JPEG6";
					case 10: return "JPEG7";
					case 11: return "LZW";
					default: return "Unknown";
				}
			}
		}

		/// <summary>
		/// Width and height of picture.
		/// </summary>
		public Size Size 
		{
			get 
			{
				// Built on every read from the stored width and height; it is not cached.
				return new Size( width, height );
			}
		}

		/// <summary>
		/// Width in pixel.
		/// </summary>
		public int Width 
		{
			get 
			{
				return width;
			}
		}

		/// <summary>
		/// Height in pixel.
		/// </summary>
		public int Height
		{
			get 
			{
				return height;
			}
		}

		/// <summary>
		/// See also: VerticalResolution.
		/// </summary>
		public int HorizontalResolution
		{
			get 
			{
				return horizontalResolution;
			}
		}

		/// <summary>
		/// See also: HorizontalResolution.
		/// </summary>
		public int VerticalResolution
		{
			get 
			{
				return verticalResolution;
			}
		}

		/// <summary>
		/// Bits per sample (bits per pixel rise it multiplied by number of samples).
		/// </summary>
		/// <remarks>
		/// Bits per sample rise it multiplied by number of samples is equal to bits per pixel in common non-planar images.
		/// </remarks>
		public int BitsPerSample
		{
			get
			{
				return bitsPerSample;
			}
		}

		/// <summary>
		/// Number of pages of the image. This number is correct only if <paramref name="countPages"/> argument of <see cref="RalvaVio.ImageInfo.Set(string, uint, bool, bool)"/>, <see cref="RalvaVio.ImageInfo.Set(Stream, uint, bool, bool)"/>, <see cref="RalvaVio.ImageInfo.Set(byte[], uint, bool, bool)"/> is set to true. If image contains more images and searching is faster the number that will be returned will be 2 or greater.
		/// </summary>
		public int NumberOfPages
		{
			get
			{
				return numberOfPages;
			}
		}

		//
		private void Set( string filename, uint page, bool usePageNumberTags, bool countPages )
		{
			// Opened read-only with FileMode.Open, so a missing file throws before any parsing and
			// nothing is created.
			FileStream s = File.Open( filename, FileMode.Open, FileAccess.Read );

			// The finally closes the file even when Set throws, so the OutOfMemoryException retry
			// in the constructors can reopen it.
			try
			{
				// implicit stream position = 0
				Set( s, page, usePageNumberTags, countPages );
			}			
			finally
			{
				// Close runs on both success and failure; the stream must not be used after Set
				// returns.
				s.Close();
			}
		}
	}
}

//==========================================

namespace RalvaVio
{
	
	/// <summary>
	/// In case of unknown failure or an internal exception (unknown structured exception, else) ImageInfo object return an invalid image info and IsIntegralExceptionCaught property will be set to true. If user needs let's say to extend the <see cref="RalvaVio.ImageInfo"/> class, and wants to be sure that  no C++/CLI-internal exception can propagate to the managed context (this should never be necessary) he should use the <see cref="RalvaVio.ImageInfo"/> object inside a try/catch block and also survey the IsIntegralExceptionCaught property. This planned situation, however, indicates a serious failure that should not appear in normal use of the object.
	/// </summary>
	public class ImagingLog
	{
		/// <summary>
		/// Basic constructor.
		/// </summary>
		public ImagingLog()
		{
		}
	}
}
