using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace RalvaVio
{
    public partial class XGraphics
    {
        /// <summary>
        /// Draws on graphics: Angle 0, SourceCopy, ScaleBinaryToGray off.
        /// </summary>
        public unsafe XGraphics(Graphics graphics)
        {
            this.graphics = graphics;
            this.pDrawOptions = (ILTDRAWOPTIONS*)NativeMethods.@new((uint)sizeof(ILTDRAWOPTIONS));
            this.Angle = 0;
            this.CompositingMode = CompositingMode.SourceCopy;
        }

        /// <summary>
        /// The native library turns and scales the source rectangle (zero sizes: unscaled); it is
        /// then drawn at location. SourceOver (SRCAND) leaves the destination under white pixels.
        /// </summary>
        private unsafe void Draw(XImage ximage, int dstWidth, int srcWidth, int dstHeight, int srcHeight, Point location, Rectangle srcRectangle)
        {
            ILTIMAGE* pImage = null;
            using (PinnedImage pinned = new PinnedImage(ximage))
            {
                XImage.CheckImagingError(NativeMethods.IL_DrawPrepareEx(&pImage, pinned.Image, srcRectangle.X, srcRectangle.Y,
                    srcRectangle.Width, srcRectangle.Height, dstWidth, dstHeight, this.iltAngle, this.pDrawOptions));
            }
            XImage prepared = new XImage(pImage);
            NativeMethods.delete(pImage);
            Bitmap bitmap = prepared.ToBitmap();
            try
            {
                if (this.CompositingMode == CompositingMode.SourceOver)
                {
                    // white becomes transparent, which System.Drawing honours in 32-bit ARGB only
                    Bitmap argb = new Bitmap(bitmap.Width, bitmap.Height, PixelFormat.Format32bppArgb);
                    using (Graphics g = Graphics.FromImage(argb))
                    {
                        g.DrawImage(bitmap, 0, 0, bitmap.Width, bitmap.Height);
                    }
                    bitmap.Dispose();
                    bitmap = argb;
                    bitmap.MakeTransparent(Color.White);
                }
                CompositingMode mode = this.graphics.CompositingMode;
                this.graphics.CompositingMode = this.CompositingMode;
                this.graphics.DrawImage(bitmap, new Rectangle(location, bitmap.Size), 0, 0, bitmap.Width, bitmap.Height, GraphicsUnit.Pixel);
                this.graphics.CompositingMode = mode;
            }
            finally
            {
                bitmap.Dispose();
            }
        }
    }
}
