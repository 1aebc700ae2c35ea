using System;

namespace RalvaVio
{
    public partial class Blank
    {
        /// <summary>
        /// Sets IsEmpty and PaperColor; with SearchInside and rectangles added only those areas
        /// are looked at.
        /// </summary>
        private unsafe void tryRecognize(XImage ximage)
        {
            tagRECT[] rects = searchInside ? Barcodes.ToRects(rectangleArray) : new tagRECT[0];
            int isEmpty, color;
            using (PinnedImage pinned = new PinnedImage(ximage))
            fixed (tagRECT* pRects = rects)
            {
                XImage.CheckImagingError(NativeMethods.IL_BlankRecognizeEx(pinned.Image, pRects, rects.Length,
                    m_nTolerance, m_nMaxSize, m_nGridSize, m_bSnakes ? 1 : 0, &isEmpty, &color));
            }
            m_isEmpty = isEmpty != 0;
            m_nColor = color;
        }
    }
}
