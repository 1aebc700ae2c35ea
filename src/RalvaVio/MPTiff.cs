using System;
using System.IO;
using System.Security;
using System.Security.Permissions;

namespace RalvaVio
{
    /// <summary>
    /// Creates multipage TIFF files.
    /// </summary>
    public partial class MPTiff : MarshalByRefObject, IDisposable
    {
        /// <summary>
        /// Creates a new MPTiff-object.
        /// </summary>
        /// <param name="stream">Specifies a stream for writing MPTiff pages.</param>
        /// <param name="pagesInMPTiff">Specifies how many pages will be written to the file (required).</param>
        /// <param name="tagsPerPage">Specifies how many tags per image will be used. Specify 1 to create standard tiff images.</param>
        public MPTiff(System.IO.Stream stream, uint pagesInMPTiff, uint tagsPerPage)
        {
            // The caller supplies this stream; fromFileName false records that this object did not
            // open it.
            outStream = stream;
            fromFileName = false;
            // Both fields are assigned before MPTiffInit runs.
            MPTiffInit(pagesInMPTiff, tagsPerPage);
        } // MPTiff

        /// <summary>
        /// Creates a new MPTiff-object.
        /// </summary>
        /// <param name="filename">The name of the MPTiff-file to create.</param>
        /// <param name="pagesInMPTiff">The specified how many pages will be written to the file (required).</param>
        /// <param name="tagsPerPage">Specifies how many tags per image will be used. Specify 1 to create standard tiff images.</param>
        public MPTiff(string filename, uint pagesInMPTiff, uint tagsPerPage)
        {
            // FileMode.Create overwrites an existing file or creates a new one; this object opened
            // the stream, hence fromFileName true.
            outStream = File.Open(filename, FileMode.Create);
            fromFileName = true;
            MPTiffInit(pagesInMPTiff, tagsPerPage);
        } // MPTiff

        /// <summary>
        /// Adds an image to an MPTiff file using the already specified file handling callback.
        /// </summary>
        /// <param name="stream">Specifies a stream that can read .tif file.</param>
        /// <param name="page">The page number to use for this image.</param>
        public void Add(Stream stream, uint page)
        {
            // Passing false writes the given page number into this image's page number tag.
            Add(stream, page, false);
        }

        /// <summary>
        /// Operator Add(Stream).
        /// </summary>
        public void Add(Stream stream)
        {
            // Page 0, with the page number tag written from it.
            Add(stream, 0, false);
        }

        /// <summary>
        /// Adds an image to an MPTiff file using the already specified file handling callback.
        /// </summary>
        /// <param name="filename">The file name passed to initialize read callbacks that opens the .tif file to read.</param>
        /// <param name="page">The page number to use for this image.</param>
        /// <param name="usePageNumberTags">Specify FALSE to set a page number in this image, i.e. the PageNumber tag is
		/// added and TIFFTAG_PAGENUMBER is set to this image.Specify TRUE to use already set page numbers in
		/// this images.</param>
        public void Add(string filename, uint page, bool usePageNumberTags)
        {
            // The file is opened read-only and closed in finally even if Add throws, so the image
            // must be read completely within this call.
            FileStream fs = File.Open(filename, FileMode.Open, FileAccess.Read);
            try
            {
                Add(fs, page, usePageNumberTags);
            }
            finally
            {
                fs.Close();
            }
        }

        /// <summary>
        /// Operator Add(string).
        /// </summary>
        public void Add(string filename, uint page)
        {
            Add(filename, page, false);
        }

        /// <summary>
        /// Operator Add(string).
        /// </summary>
        public void Add(string filename)
        {
            Add(filename, 0, false);
        }

        #region Construction, Destruction

        protected virtual unsafe void Dispose(bool disposing)
        {
            if (disposing)
            {
                destructor();
                GC.SuppressFinalize(this);
            }
            else
                destructor();
        } // Dispose

        /// <summary>
        /// Releases all resources used by the MPTiff.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        } // Dispose

        /// <summary>
        /// Releases all resources used by the MPTiff.
        /// </summary>
        ~MPTiff()
        {
            destructor();
        }

        private void destructor()
        {
            unsafe
            {
                // Close runs from both Dispose and the finalizer; Dispose suppresses finalization,
                // so the finalizer path runs only when Dispose was never called.
                Close();
            }
        }

        #endregion

        #region Hidden class data.

        private unsafe ILTFILECLBCKDATA* pFileData;
        private Stream outStream;
        private unsafe void* pTiffInfo;
        /// <summary>
        /// True when outStream was opened from a file name by this object, false when the caller
        /// passed the stream in.
        /// </summary>
        private bool fromFileName;


        #endregion
    } // MPTiff
} // RalvaVio
