/*
 * Wraps image drawing onto a surface and the native draw-options block it holds through the
 * pDrawOptions pointer. The four Draw overloads fill in defaults and all funnel into a
 * seven-argument Draw. Angle, CompositingMode and ScaleBinaryToGray turn public values into the
 * stored quarter-turn enum, raster code and native flag. Dispose releases the native block once.
 */
using System.Drawing.Drawing2D;
using System;
using System.Drawing;

namespace RalvaVio
{
    public partial class XGraphics : IDisposable
    {
        /// <summary>
        /// When disposing is false, as from a finalizer, the native block is left alone.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.FreeDrawOptions();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private unsafe void FreeDrawOptions()
        {
            if (this.pDrawOptions != null)
            {
                NativeMethods.delete(this.pDrawOptions);
                // Nulling the pointer after delete makes a second Dispose skip the delete.
                this.pDrawOptions = null;
            }
        }

        public void Draw(XImage ximage, Rectangle rectangle, Rectangle srcRectangle)
        {
            Point location = rectangle.Location;
            // Destination and source widths and heights are passed separately, along with the
            // destination corner and the source rectangle.
            this.Draw(ximage, rectangle.Width, srcRectangle.Width, rectangle.Height, srcRectangle.Height, location, srcRectangle);
        }

        public void Draw(XImage ximage, Rectangle rectangle)
        {
            // With no source rectangle given, the whole image is the source.
            Rectangle srcRectangle = new Rectangle(0, 0, ximage.Width, ximage.Height);
            this.Draw(ximage, rectangle, srcRectangle);
        }

        public void Draw(XImage ximage, Point point, Rectangle srcRectangle)
        {
            // A point target has no destination size, so zeros go in every size slot.
            this.Draw(ximage, 0, 0, 0, 0, point, srcRectangle);
        }

        public void Draw(XImage ximage, Point point)
        {
            Rectangle srcRectangle = new Rectangle(0, 0, ximage.Width, ximage.Height);
            this.Draw(ximage, point, srcRectangle);
        }

        public int Angle
        {
            get
            {
                // Any stored value other than 90, 180 or 270 reads back as 0.
                if (this.iltAngle == ILTANGLE.Angle90)
                {
                    return 90;
                }
                if (this.iltAngle == ILTANGLE.Angle180)
                {
                    return 180;
                }
                if (this.iltAngle != ILTANGLE.Angle270)
                {
                    return 0;
                }
                return 270;
            }
            set
            {
                // Integer division truncates toward zero: 450 gives -1*360, so 90; 725 gives 5,
                // which hits default; -90 leaves -90, and the next step makes it 270.
                value += value / -360 * 360;
                if (value < 0)
                {
                    value += 360;
                }
                switch (value)
                {
                    case 0:
                        this.iltAngle = ILTANGLE.Angle0;
                        return;
                    case 90:
                        this.iltAngle = ILTANGLE.Angle90;
                        return;
                    case 180:
                        this.iltAngle = ILTANGLE.Angle180;
                        return;
                    case 270:
                        this.iltAngle = ILTANGLE.Angle270;
                        return;
                    default:
                        this.iltAngle = ILTANGLE.Angle0;
                        return;
                }
            }
        }

        public CompositingMode CompositingMode
        {
            get
            {
                // Only this one code reads as SourceOver; any other stored code reads as
                // SourceCopy.
                if (this.dwRop != 8913094U)
                {
                    return CompositingMode.SourceCopy;
                }
                return CompositingMode.SourceOver;
            }
            set
            {
                // Every mode except SourceOver stores the same code.
                if (value != CompositingMode.SourceOver)
                {
                    this.dwRop = 13369376U;
                    return;
                }
                this.dwRop = 8913094U;
            }
        }

        public unsafe bool ScaleBinaryToGray
        {
            get
            {
                // The first int of the native options block is the flag, so pDrawOptions must
                // point to a live block here.
                return *(int*)this.pDrawOptions != 0;
            }
            set
            {
                *(int*)this.pDrawOptions = (value ? 1 : 0);
            }
        }

        private Graphics graphics;
        private ILTANGLE iltAngle;
        private uint dwRop;
        private unsafe ILTDRAWOPTIONS* pDrawOptions;
    }
}
