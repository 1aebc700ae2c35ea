using System;
using System.IO;
using System.Runtime.InteropServices;

namespace RalvaVio
{
    public partial class MPTiff
    {
        /// <summary>
        /// Opens the native writer on outStream; pagesInMPTiff is the page count written into
        /// each page-number tag.
        /// </summary>
        private unsafe void MPTiffInit(uint pagesInMPTiff, uint tagsPerPage)
        {
            pFileData = (ILTFILECLBCKDATA*)NativeMethods.@new((uint)sizeof(ILTFILECLBCKDATA));
            pFileData->Stream = GCHandle.ToIntPtr(GCHandle.Alloc(outStream));
            pTiffInfo = NativeMethods.IL_MPTiffCreate(pFileData, pagesInMPTiff, tagsPerPage);
        } // MPTiffInit

        /// <summary>
        /// Adds the first image of a .tif stream as the next page.
        /// </summary>
        /// <param name="stream">Specifies a stream that can read .tif file; it is read from its position.</param>
        /// <param name="page">The page number to use for this image.</param>
        /// <param name="usePageNumberTags">Specify FALSE to set page as this image's page number, TRUE to keep the
        /// image's own page number tag.</param>
        public unsafe void Add(Stream stream, uint page, bool usePageNumberTags)
        {
            byte[] data = XImage.ReadAll(stream);
            fixed (byte* p = data)
            {
                XImage.CheckImagingError(NativeMethods.IL_MPTiffAdd(pTiffInfo, p, data.Length, page, usePageNumberTags ? 1 : 0));
            }
        } // Add

        /// <summary>
        /// Writes all pages to the output and releases the writer; a file opened by this object
        /// is closed. A second call does nothing.
        /// </summary>
        private unsafe void Close()
        {
            if (pTiffInfo != null)
            {
                void* tiff = pTiffInfo;
                pTiffInfo = null;
                XImage.CheckImagingError(NativeMethods.IL_MPTiffClose(tiff));
            }
            if (pFileData != null)
            {
                GCHandle.FromIntPtr(pFileData->Stream).Free();
                NativeMethods.delete(pFileData);
                pFileData = null;
            }
            if (fromFileName && outStream != null)
            {
                outStream.Close();
                outStream = null;
            }
        } // Close
    } // MPTiff
} // RalvaVio
