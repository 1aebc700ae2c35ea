using System;
using System.IO;

namespace RalvaVio
{
    public partial class Pdf
    {
        /// <summary>
        /// Adds the image as the next page, of the image's size at its resolution: 1-bit images
        /// losslessly, gray and colour images JPEG-compressed at JpegQuality.
        /// </summary>
        /// <param name="ximage">The page image.</param>
        public void Add(XImage ximage)
        {
            try
            {
                tryAdd(ximage);
            }
            catch (OutOfMemoryException)
            {
                // one more try
                GC.Collect();
                GC.WaitForPendingFinalizers();
                tryAdd(ximage);
            }
        } // Add

        private unsafe void tryAdd(XImage ximage)
        {
            using (PinnedImage pinned = new PinnedImage(ximage))
            {
                XImage.CheckImagingError(NativeMethods.IL_PdfAddPage(m_pPdfData, pinned.Image, m_nJpegQuality, m_nBwCompression));
            }
        }

        /// <summary>
        /// Starts the native document; JpegQuality starts at 75 and 1-bit pages are written with
        /// fax 4 (code 5) or what the writer finds smaller, losslessly either way.
        /// </summary>
        private unsafe void PdfInit(uint pagesInPdf)
        {
            m_nJpegQuality = 75;
            m_nBwCompression = 5;
            m_pPdfData = NativeMethods.IL_PdfCreate(pagesInPdf);
        }

        /// <summary>
        /// Completes the document into the output stream, then runs DoPostProcessing; a file
        /// opened by this object is closed. A second call does nothing.
        /// </summary>
        private unsafe void Close()
        {
            if (m_pPdfData == null)
                return;
            void* pdf = m_pPdfData;
            m_pPdfData = null;
            byte* data = null;
            int size = 0;
            try
            {
                XImage.CheckImagingError(NativeMethods.IL_PdfClose(pdf, &data, &size));
                byte[] bytes = new byte[size];
                System.Runtime.InteropServices.Marshal.Copy((IntPtr)data, bytes, 0, size);
                m_outStream.Write(bytes, 0, size);
                m_outStream.Flush();
                DoPostProcessing();
            }
            finally
            {
                NativeMethods.delete(data);
                if (m_sFileName != "")
                    m_outStream.Close();
            }
        }
    }
}
