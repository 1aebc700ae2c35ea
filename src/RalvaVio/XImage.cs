/*
 * Wraps an image held as a managed byte array and builds it from native pointers, raw buffers,
 * encoded bytes, streams, files or a Bitmap; it can also crop, convert to Bitmap and encode
 * through an EncodeFormat. Most public operations call a try-prefixed helper and, on
 * OutOfMemoryException, force a full collection, wait for finalizers and call the helper once
 * more, letting a second failure propagate. CheckImagingError turns native return codes into
 * exceptions, mapping -3 to OutOfMemoryException so those retry wrappers catch it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.ConstrainedExecution;

namespace RalvaVio
{
	public partial class XImage : IXImage
	{
		
		/// <summary>
		/// InternalData returns this same array, not a copy, so writes through it change the image;
		/// Length throws while it is null.
		/// </summary>
		internal byte[] imageBuffer;
		
		
		/// <summary>
		/// Private, so outside code cannot create an instance without image data.
		/// </summary>
		private XImage()
		{
		}

		// constructors
		
		internal unsafe XImage(ILTIMAGE* pImage)
		{
			try
			{
                SetImageBuffer(pImage);
			}	
			catch (OutOfMemoryException)
			{
				// one more try
				GC.Collect();
				// Waiting for pending finalizers lets objects that release memory in their
				// finalizers do so before the single retry.
				GC.WaitForPendingFinalizers();
                SetImageBuffer(pImage);
			}			
		
		}

        public unsafe XImage(IntPtr pImage, int nSize)
		{						
			try
			{
                // The IntPtr is cast straight to an ILTIMAGE pointer; nSize travels with it to
                // SetImageBuffer.
                SetImageBuffer((ILTIMAGE*)pImage.ToPointer(), nSize);                
			}	
			catch (OutOfMemoryException)
			{
				// one more try
				GC.Collect();
				GC.WaitForPendingFinalizers();
                SetImageBuffer((ILTIMAGE*)pImage.ToPointer(), nSize);
			}	
            
		}

        /// <summary>
        /// Same as the sized overload but without a size, using the single-argument SetImageBuffer
        /// overload.
        /// </summary>
        public unsafe XImage(IntPtr pImage)
        {

            try
            {
                SetImageBuffer((ILTIMAGE*)pImage.ToPointer());
            }
            catch (OutOfMemoryException)
            {
                // one more try
                GC.Collect();
                GC.WaitForPendingFinalizers();
                SetImageBuffer((ILTIMAGE*)pImage.ToPointer());
            }

        }

        /// <summary>
        /// Describes the buffer with explicit width, height, horizontal and vertical resolution and
        /// a RawFormat, where the other byte-array overloads take a DecodeParam or nothing.
        /// </summary>
        public XImage(byte[] buffer, int width, int height, int horizontalRes, int verticalRes, RawFormat rawFormat)
		{
			try
			{
                tryXImage(buffer, width, height, horizontalRes, verticalRes, rawFormat);
			}	
			catch (OutOfMemoryException)
			{
				// one more try
				GC.Collect();
				GC.WaitForPendingFinalizers();
                tryXImage(buffer, width, height, horizontalRes, verticalRes, rawFormat);
			}			
		}
		
		public XImage(byte[] buffer, DecodeParam param)
		{
			try
			{
                tryXImage(buffer, param);
			}	
			catch (OutOfMemoryException)
			{
				// one more try
				GC.Collect();
				GC.WaitForPendingFinalizers();
                tryXImage(buffer, param);
			}			
		}
		
		public XImage(byte[] buffer)
		{
			try
			{
                tryXImage(buffer);
			}	
			catch (OutOfMemoryException)
			{
				// one more try
				GC.Collect();
				GC.WaitForPendingFinalizers();
                tryXImage(buffer);
			}			
		}
				
		public XImage(Stream stream, int format)
		{
			try
			{
                tryXImage(stream, format);
			}	
			catch (OutOfMemoryException)
			{
				// one more try
				GC.Collect();
				GC.WaitForPendingFinalizers();
                tryXImage(stream, format);
			}			
		}
				
		public XImage(Stream stream, DecodeParam param)
		{
			try
			{
                tryXImage(stream, param);
			}	
			catch (OutOfMemoryException)
			{
				// one more try
				GC.Collect();
				GC.WaitForPendingFinalizers();
                tryXImage(stream, param);
			}			
		}
				
		public XImage(Stream stream)
		{
			try
			{
                tryXImage(stream);
			}	
			catch (OutOfMemoryException)
			{
				// one more try
				GC.Collect();
				GC.WaitForPendingFinalizers();
                tryXImage(stream);
			}			
		}

		
		public XImage(String filename, int format)
		{
			// Opens read-only; the using block closes the file after the call, whether or not the
			// retry succeeds.
			using (System.IO.FileStream f = System.IO.File.Open(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read))
			{
				try
				{
                    tryXImage(f, format);
				}	
				catch (OutOfMemoryException)
				{
					// one more try
					GC.Collect();
					GC.WaitForPendingFinalizers();
                    tryXImage(f, format);
				}			
			}
		}
				
		public XImage(String filename, DecodeParam param)
		{
			using (System.IO.FileStream f = System.IO.File.Open(filename,System.IO.FileMode.Open, System.IO.FileAccess.Read))
			{
				try
				{
                    tryXImage(f, param);
				}	
				catch (OutOfMemoryException)
				{
					// one more try
					GC.Collect();
					GC.WaitForPendingFinalizers();
                    tryXImage(f, param);
				}			
			}
		}
				
		public XImage(String filename)
		{
			using (System.IO.FileStream f = System.IO.File.Open(filename,System.IO.FileMode.Open, System.IO.FileAccess.Read))
			{
				try
				{
                    tryXImage(f);
				}	
				catch (OutOfMemoryException)
				{
					// one more try
					GC.Collect();
					GC.WaitForPendingFinalizers();
                    tryXImage(f);
				}		
			}
		}
				
		public XImage(Bitmap bitmap)
		{
			try
			{
                tryXImage(bitmap);
			}	
			catch (OutOfMemoryException)
			{
				// one more try
				GC.Collect();
				GC.WaitForPendingFinalizers();
                tryXImage(bitmap);
			}			
		}
		
		public XImage Clone(Rectangle rectangle)
		{
			// Maps Left and Top to x and y, so the rectangle's corner is the crop origin.
			return Clone(rectangle.Left, rectangle.Top, rectangle.Width, rectangle.Height);
		}

		public XImage Clone(int x, int y, int width, int height)
		{
			try
			{
				return tryClone(x, y, width, height);
			}	
			catch (OutOfMemoryException)
			{
				// one more try
				GC.Collect();
				GC.WaitForPendingFinalizers();
				return tryClone(x, y, width, height);
			}					
		}

		// Converts to a Bitmap
		public Bitmap ToBitmap()
		{
			try
			{
				return tryToBitmap();
			}	
			catch (OutOfMemoryException)
			{
				// one more try
				GC.Collect();
				GC.WaitForPendingFinalizers();
				return tryToBitmap();
			}			
			catch (ArgumentException)
			{
				// one more try
				GC.Collect();
				GC.WaitForPendingFinalizers();
				return tryToBitmap();
			}			
		} 
		
		// coder methods
		
		public byte[] Save(EncodeFormat param)
		{
			
			try
			{
				return trySave(param);
			}	
			catch (OutOfMemoryException)
			{
				// one more try
				GC.Collect();
				GC.WaitForPendingFinalizers();
				return trySave(param);
			}	
		}
		
		public long Save(Stream stream, EncodeFormat param)
		{
			
			try
			{
				trySave(stream, param);
                // Returns the stream's total length, not the bytes written, so a stream with
                // earlier content reports more; a stream that cannot seek throws
                // NotSupportedException here.
                return stream.Length;
            }	
			catch (OutOfMemoryException)
			{
				// one more try
				GC.Collect();
				GC.WaitForPendingFinalizers();
				trySave(stream, param);
                return stream.Length;
            }
            
		}
		
		public long Save(String filename, EncodeFormat param)
		{
			
			// FileMode.Create truncates or creates the file, so the returned length is just the
			// encoded image's size.
			using ( System.IO.FileStream f = System.IO.File.Open(filename, System.IO.FileMode.Create))
			{
				return Save(f, param);
			}
		}	
		
		//properties
		public virtual Size Size
		{
			get
			{
                return new Size(Width, Height);
			}
		}	
		
		public virtual byte[] InternalData
		{
			get
			{
				return imageBuffer;
			}
		}
		
		
		public virtual int Length
		{
			get
			{
				return imageBuffer.Length;
			}
		}

        internal void SetImageBuffer(byte[] buffer)
        {
            // Stores the caller's array by reference; later changes to that array show in this
            // image.
            imageBuffer = buffer;
        }
        
        
        // to checkin erroc code returned in decode functions       
        internal static int CheckImagingError(int iRetVal)
        {
            // Example: -3 throws OutOfMemoryException, which the retry wrappers catch and retry
            // once; -5 throws ImagingException with ErrorCode -5; 0 or 7 are returned unchanged.
            if(iRetVal == -3)
            {
                throw new OutOfMemoryException("Imaging: OutOfMemoryException");
            }
            if (iRetVal < 0)
            {                
                throw new ImagingException(iRetVal);
            }
           
            return iRetVal;
        }           

	}

}
//namespace RalvaVio
