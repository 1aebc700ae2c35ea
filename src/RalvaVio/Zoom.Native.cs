namespace RalvaVio
{
	public partial class Zoom
	{
		/// <summary>
		/// Scales both sides by zoom, with nearest interpolation.
		/// </summary>
		/// <param name="zoom">The zoom factor, for example 0.5 to halve the image.</param>
		public Zoom(double zoom) : this(zoom, ZoomInterpolation.InterpolationNearest)
		{
		}

		/// <summary>
		/// Scales both sides by zoom.
		/// </summary>
		/// <param name="zoom">The zoom factor, for example 0.5 to halve the image.</param>
		/// <param name="interpolation">The kind of interpolation to be used.</param>
		public Zoom(double zoom, ZoomInterpolation interpolation)
		{
			int factor = (int)(zoom * Scale + 0.5);
			initParam(factor, (int)Scale, factor, (int)Scale, interpolation);
		}

		/// <summary>
		/// Takes the factors and the interpolation of another Zoom.
		/// </summary>
		/// <param name="zoom">The Zoom whose parameters are copied.</param>
		public Zoom(Zoom zoom)
		{
			initParam((int)zoom.ZoomX, (int)zoom.ZoomDivX, (int)zoom.ZoomY, (int)zoom.ZoomDivY, zoom.Interpolation);
		}

		// zooms by zoomX/zoomDivX and zoomY/zoomDivY (zero divisors: the size in pixels)
		unsafe private protected int processInternZoom(ILTIMAGE **pOutImage, ILTIMAGE *pInpImage,
			int zoomX, int zoomDivX, int zoomY, int zoomDivY)
		{
			return NativeMethods.IL_ZoomEx(pOutImage, pInpImage, zoomX, zoomDivX, zoomY, zoomDivY, (int)zoomInterpolation);
		}
	}
}
