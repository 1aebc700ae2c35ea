using System;

namespace RalvaVio
{
    public abstract partial class Filter
    {
        /// <summary>
        /// Writes into the target that createEmptyTarget prepares or, where it gives null, takes
        /// the block that the native call allocates. The input is left as it was.
        /// </summary>
        private unsafe XImage tryProcess(XImage ximage)
        {
            XImage target = createEmptyTarget(ximage);
            ILTIMAGE* pOutImage = null;
            using (PinnedImage input = new PinnedImage(ximage))
            using (PinnedImage output = target == null ? null : new PinnedImage(target))
            {
                if (output != null)
                    pOutImage = output.Image;
                XImage.CheckImagingError(processIntern(&pOutImage, input.Image));
            }
            if (target != null)
                return target;
            try
            {
                return new XImage(pOutImage);
            }
            finally
            {
                NativeMethods.delete(pOutImage);
            }
        }

        /// <summary>
        /// The result replaces the image's own buffer.
        /// </summary>
        private void tryProcessInPlace(XImage ximage)
        {
            ximage.SetImageBuffer(tryProcess(ximage).InternalData);
        }
    }
}
