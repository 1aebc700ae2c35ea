using System;
namespace RalvaVio
{
	/// <summary>
	/// Class Zoom scalles the source image according to defined parameters.
	/// </summary>
	public partial class Zoom : Filter
	{

		///<summary>
		/// Interpolation used when scaling the image.
		/// </summary>
		public enum	ZoomInterpolation {
			InterpolationNearest = 0,
			InterpolationBilinear = 1,
			InterpolationBicubic = 2,
		};

		//---------------- members
		private uint 	uZoomX,uZoomY;
		private uint 	uZoomDivX,uZoomDivY;
		private ZoomInterpolation zoomInterpolation;

		/// <summary>
		/// Interpolation used when scaling the image.
		/// </summary>
		public ZoomInterpolation Interpolation
		{
			get
			{
				return zoomInterpolation;
			}
			set
			{
				zoomInterpolation = value;
			}
		}

		/// <summary>
		/// X part of the zoom factor (horizontal scale)
		/// </summary>
		public uint ZoomX
		{
			get { return uZoomX; }
			set { uZoomX=value; }
		}

		/// <summary>
		/// Y part of the zoom factor (vertical scale)
		/// </summary>
		public uint ZoomY 
		{
			get { return uZoomY; }
			set { uZoomY=value; }
		}

		/// <summary>
		/// X divisor of the zoom factor (horizontal scale)
		/// </summary>
		public uint ZoomDivX
		{
			get { return uZoomDivX; }
			set { uZoomDivX=value; }
		}

		/// <summary>
		/// Y divisor of the zoom factor (vertical scale)
		/// </summary>
		public uint ZoomDivY 
		{
			get { return uZoomDivY; }
			set { uZoomDivY=value; }
		}

		/// <summary>
		/// Fixed-point scale for zoom factors: a ratio of 1.0 can be stored as 4096/4096.
		/// </summary>
		private protected static uint Scale = 4096;

		// sets the zoom factors and the interpolation
		private protected void initParam( int zoomX, int zoomDivX, int zoomY, int zoomDivY, 
			ZoomInterpolation interpolation)
		{
			// Negative arguments wrap to large unsigned values through the casts, so callers
			// should pass non-negative factors.
			uZoomX = (uint)zoomX;
			uZoomY = (uint)zoomY;
			uZoomDivX = (uint)zoomDivX;
			uZoomDivY = (uint)zoomDivY;
			zoomInterpolation = interpolation;
		}

		unsafe private protected override int 
			processIntern(ILTIMAGE **pOutImage, ILTIMAGE *pInpImage)
		{
			return processInternZoom(pOutImage , pInpImage,
				(int)uZoomX , (int)uZoomDivX , (int)uZoomY , (int)uZoomDivY);
		}

		private protected override XImage createEmptyTarget(XImage ximage)
		{
			return createEmptyTargetZoom(ximage, uZoomX, uZoomDivX, uZoomY, uZoomDivY);
		}

		private protected XImage createEmptyTargetZoom(XImage ximage, uint zoomX, uint zoomDivX, uint zoomY, uint zoomDivY)
		{
			// because of some bugs of  Algolit Image:Library's function IL_ZoomEx :
			if (ximage.BitsPerSample == 1 && zoomInterpolation == ZoomInterpolation.InterpolationNearest)
				return null;

			uint height;
			uint width;
			// With a zero divisor there is no ratio, so ZoomX and ZoomY are used directly as the
			// target size in pixels.
			if (zoomDivX != 0 && zoomDivY != 0)
			{
				// Computed in 64 bits so large products do not wrap; for example, a width of 2480
				// with 4096/8192 gives 1240.
				ulong width2 = ((ulong)ximage.Width * zoomX) / zoomDivX;
				ulong height2= ((ulong)ximage.Height * zoomY) / zoomDivY;
				// A result that does not fit in uint leaves the target uncreated and returns null.
				if (width2 > UInt32.MaxValue || height2 > UInt32.MaxValue)
					return null;

				width = (uint)width2;
				height = (uint)height2;
			} 
			else
			{
				width = uZoomX;
				height = uZoomY;
			}

			// Both sizes are clamped to at least 1, so a strong reduction never asks for a
			// zero-sized image.
			width = width >= 1 ? width : 1;
			height = height >= 1 ? height : 1;

			switch (ximage.BitsPerSample)
			{
				case 1:
				// 1-bit and 8-bit input both produce an 8-bit palette target; other depths except
				// 24 return null.
				case 8:   return new XImage((int)width, (int)height, ximage.HorizontalResolution, ximage.VerticalResolution, 8, ColorModel.Palette);
				case 24: return new XImage((int)width, (int)height, ximage.HorizontalResolution, ximage.VerticalResolution, ximage.BitsPerSample, ximage.ColorModel);
				default: return null;
			}
		}
	}

	/// <summary>
	/// Class Resample scalles the source image according to defined parameters (ratio between 
	/// required and actual resolution, zoom filter).
	/// </summary>
	public class Resample : Zoom
	{
		private int horizontalResolution;
		private int verticalResolution;

		/// <summary>
		/// Resamples the image. Sets default Zoom factors related to desired and given horizontal 
		/// and vertical resolution.
		/// </summary>
		/// <param name="horizontalDpi">Required horizontal resolution in dpi.</param>
		/// <param name="verticalDpi">Required vertical resolution in dpi.</param>
		/// <param name="zoom">A Zoom filter whose parameters will be specified to target object.</param>
		public Resample( int horizontalDpi, int verticalDpi, Zoom zoom ) : base(zoom)
		{
			horizontalResolution = horizontalDpi;
			verticalResolution = verticalDpi;
		}

		/// <summary>
		/// Resamples the image. Sets default Zoom factors related to desired and given horizontal 
		/// and vertical resolution.
		/// </summary>
		/// <param name="horizontalDpi">Required horizontal resolution in dpi.</param>
		/// <param name="verticalDpi">Required vertical resolution in dpi.</param>
		/// <param name="interpolation">The kind of interpolation to be used.</param>
		public Resample( int horizontalDpi, int verticalDpi, ZoomInterpolation interpolation ) : base(1.0, interpolation)
		{
			horizontalResolution = horizontalDpi;
			verticalResolution = verticalDpi;
		}

		/// <summary>
		/// Resamples the image. Sets default Zoom factors related to desired and given horizontal 
		/// and vertical resolution.
		/// Interpolation is set to nearest.
		/// </summary>
		/// <param name="horizontalDpi">Required horizontal resolution in dpi.</param>
		/// <param name="verticalDpi">Required vertical resolution in dpi.</param>
		public Resample( int horizontalDpi, int verticalDpi) : base(1.0)
		{
			horizontalResolution = horizontalDpi;
			verticalResolution = verticalDpi;
		}

		/// <summary>
		/// Resamples the image. Sets default Zoom factors related to desired and given horizontal 
		/// and vertical resolution (the same resolution on both axes is considered).
		/// </summary>
		/// <param name="dpi">Required resolution in dpi.</param>
		/// <param name="zoom">A Zoom filter whose parameters will be specified to target object.</param>
		public Resample( int dpi, Zoom zoom ) : base( zoom )
		{
			horizontalResolution = dpi;
			verticalResolution = dpi;
		}

		/// <summary>
		/// Resamples the image. Sets default Zoom factors related to desired and given horizontal 
		/// and vertical resolution (the same resolution on both axes is considered).
		/// </summary>
		/// <param name="dpi">Required resolution in dpi.</param>
		/// <param name="interpolation">The kind of interpolation to be used.</param>
		public Resample( int dpi, ZoomInterpolation interpolation ): base(1.0, interpolation)
		{
			horizontalResolution = dpi;
			verticalResolution = dpi;
		}

		/// <summary>
		/// Resamples the image. Sets default Zoom factors related to desired and given horizontal 
		/// and vertical resolution (the same resolution on both axes is considered).
		/// Interpolation is set to nearest.
		/// </summary>
		/// <param name="dpi">Required resolution in dpi.</param>
		public Resample( int dpi ): base(1.0)
		{
			horizontalResolution = dpi;
			verticalResolution = dpi;
		}

		/// <summary>
		/// Required horizontal resolution of target image.
		/// </summary>
		public int HorizontalResolution
		{
			get { return horizontalResolution; }
			set { horizontalResolution=value; }
		}

		/// <summary>
		/// Required vertical resolution of target image.
		/// </summary>
		public int VerticalResolution		
		{
			get { return verticalResolution; }
			set { verticalResolution=value; }
		}

		unsafe private protected override int 
			processIntern(ILTIMAGE **pOutImage, ILTIMAGE *pInpImage)
		{
			// Without a prepared target the size comes from the factors, so they carry the dpi
			// ratio as createEmptyTarget's do.
			return processInternZoom(pOutImage, pInpImage, (int)(ZoomX * (uint)horizontalResolution), (int)((uint)pInpImage->HorizontalResolution * ZoomDivX),
				(int)(ZoomY * (uint)verticalResolution), (int)((uint)pInpImage->VerticalResolution * ZoomDivY));
		}

		private protected override XImage createEmptyTarget(XImage ximage)
		{
			// The ratio combines the zoom with target over source dpi; for example, 1/1 from 300
			// to 200 dpi gives 200/300, so 2480 pixels become 1653. The uint products are
			// unchecked and can wrap for large values.
			return createEmptyTargetZoom(ximage , ZoomX* (uint)horizontalResolution, (uint)ximage.HorizontalResolution * ZoomDivX,
				ZoomY * (uint)verticalResolution, (uint)ximage.VerticalResolution * ZoomDivY);
		}
	}

	/// <summary>
	/// Class Rotate rotates the source image according to defined parameters.
	/// </summary>
	public class Rotate : Filter
	{
		private int iAngle;
		
		/// <summary>
		/// Angle of rotation.
		/// </summary>
		public int Angle
		{
			get	{ return iAngle; }
			set	{ iAngle = value; }
		}

		unsafe private protected override int 
			processIntern(ILTIMAGE **pOutImage, ILTIMAGE *pInpImage)
		{
			return NativeMethods.IL_RotateEx (pOutImage , pInpImage , iAngle) ; 
		}

		private protected override XImage createEmptyTarget(XImage ximage)
		{
			// 1-bit images get no target here and return null.
			if (ximage.BitsPerSample == 1)
				return null;

			// The angle is normalized to the range 0 to 359, and the stored field itself is
			// changed; for example, -90 becomes 270.
			iAngle %= 360;
			if (iAngle < 0)
				iAngle+=360;

			// Angles within 45 degrees of 90 or 270 swap width and height and also the two
			// resolutions; for example, 100 swaps and 30 does not.
			if( Math.Abs(iAngle-90) >= 45 && Math.Abs(iAngle-270) >= 45) 
				return new XImage(ximage.Width, ximage.Height, ximage.HorizontalResolution, ximage.VerticalResolution, ximage.BitsPerSample, ximage.ColorModel );
			else
				return new XImage(ximage.Height, ximage.Width, ximage.VerticalResolution, ximage.HorizontalResolution, ximage.BitsPerSample, ximage.ColorModel );
		}
	}

	/// <summary>
	/// Class GrayscaleConvertor converts the source image to gray scale.
	/// </summary>
	public class GrayscaleConvertor : Filter
	{
		unsafe private protected override int 
			processIntern(ILTIMAGE **pOutImage, ILTIMAGE *pInpImage)
		{
			return NativeMethods.IL_FilterEx( pOutImage, pInpImage, ILTFILTTYPE.ILTFILT_GRAYSCALE , null ); 
		}

		private protected override XImage createEmptyTarget(XImage ximage)
		{
			// The gray target is always 8 bits with a palette, whatever the source depth.
			return new XImage( ximage.Width, ximage.Height, ximage.HorizontalResolution,
				ximage.VerticalResolution, 8, ColorModel.Palette );
		}
	}
	
	/// <summary>
	/// The class ColorDepthConvertor is used for changing bits per pixel of color image.
	/// The target image depth can be set to: 8 or 24.
	/// </summary>
	public class ColorDepthConvertor : Filter
	{

		/// <summary>
		/// Used ditering method.
		/// </summary>
		public enum DitheringType 
		{
			/// <summary>
			/// Dithering values sit in bits 16 and up and palette values in bits 0 and 1, so the
			/// two can be combined with OR in processIntern.
			/// </summary>
			DitheringNearestColor = 0x0000 << 16,
			DitheringOrdered      = 0x0007 << 16,
			// dithering text files
			DitheringTextFast     = 0x0008 << 16,
			DitheringTextGood     = 0x0009 << 16
		};

		/// <summary>
		/// Type of used palette (fixed or optimized).
		/// </summary>
		public enum PaletteType 
		{
			PaletteFixed	 = 0x0001 << 0,
			PaletteOptimized = 0x0001 << 1
		};

		private int iBitsPerPixel;
		private DitheringType ditheringMode;
		private PaletteType paletteMode;

		/// <summary>
		/// Target number of bits per pixel. Supported are 8 or 24 for color images.
		/// </summary>
		public int BitsPerPixel
		{
			get	{ return iBitsPerPixel; }
			set	{ iBitsPerPixel=value; }
		}

		/// <summary>
		/// The used dithering mode.
		/// </summary>
		public DitheringType DitheringMode
		{
			get	{ return ditheringMode; }
			set	{ ditheringMode=value; }
		}
			
		/// <summary>
		/// The palette attributes.
		/// </summary>
		public PaletteType PaletteMode
		{
			get	{ return paletteMode; }
			set	{ paletteMode=value; }
		}

		unsafe private protected override int 
			processIntern(ILTIMAGE **pOutImage, ILTIMAGE *pInpImage)
		{
			// The flag word is the palette mode ORed with the dithering mode; their bit ranges do
			// not overlap.
			return NativeMethods.IL_ChangeColorResolutionEx( pOutImage, pInpImage,	(uint)iBitsPerPixel,
				(uint)paletteMode |	(uint)ditheringMode, null );
		}

		private protected override XImage createEmptyTarget(XImage ximage)
		{
            switch (iBitsPerPixel)
            {
                case 8: return new XImage( ximage.Width, ximage.Height, ximage.HorizontalResolution,
                    ximage.VerticalResolution, iBitsPerPixel, ColorModel.Palette );
                case 24: return new XImage( ximage.Width, ximage.Height, ximage.HorizontalResolution,
                    ximage.VerticalResolution, iBitsPerPixel, ColorModel.Rgb );            
            }
            // Only 8 and 24 bits per pixel get a target; any other depth returns null.
            return null;
		}
	}
}
