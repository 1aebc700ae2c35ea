using System;
using System.IO;
using System.Security;
using System.Security.Permissions;

namespace RalvaVio
{
    /// <summary>
    /// Creates Adobe PDF files from bitmap or raster image files.
    /// </summary>
    public partial class Pdf : MarshalByRefObject, IDisposable
    {
        /// <summary>
        /// Get or set the JPEG quality factor (1 (lowest quality) - 100 (highest quality)).
        /// </summary>
        public int JpegQuality
        {
            get
            {
                return m_nJpegQuality;
            }
            set
            {
                // Stored without a range check; values outside 1 to 100 are kept as given.
                m_nJpegQuality = value;
            }
        } // JpegQuality

        /// <summary>
        /// Creates a new PDF document which is streamed to the specified output stream 
        /// on disposal of the Pdf-Object.
        /// </summary>
        /// <param name="stream">Specifies the output stream. The PDF document is streamed to the stream on Pdf-Object disposal.</param>
        /// <param name="pagesInPdf">Specifies the number of pages contained in the output PDF-document.</param>
        public Pdf(Stream stream, uint pagesInPdf)
        {
            m_outStream = stream;
            // An empty file name marks a caller-supplied stream; subclasses can tell the two cases
            // apart through the protected fields.
            m_sFileName = "";
            PdfInit(pagesInPdf);
        }

        /// <summary>
        /// Creates a new PDF document located in the specified file. The PDF document 
        /// is completed on disposal of the Pdf-Object.
        /// </summary>
        /// <param name="filename">Specifies the name of the output PDF file.</param>
        /// <param name="pagesInPdf">Specifies the number of pages contained in the output PDF-document.</param>
        public Pdf(string filename, uint pagesInPdf)
        {
            // FileMode.Create overwrites any existing file of that name.
            m_outStream = File.Open(filename, FileMode.Create);
            m_sFileName = filename;
            PdfInit(pagesInPdf);
        }

        #region Construction, Destruction

        protected virtual void Dispose(bool disposing)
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
        /// Releases all resources used by the Pdf.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        } // Dispose

        /// <summary>
        /// Releases all resources used by the Pdf.
        /// </summary>
        ~Pdf()
        {
            destructor();
        }

        private void destructor()
        {
            // The constructors' docs state the document is completed on disposal; Close runs from
            // Dispose or, if Dispose was never called, from the finalizer.
            Close();
        }

        #endregion

        #region protected members

        /// <summary>
        /// Overridable post-processing step of the PDF document.
        /// </summary>
        /// <returns>TRUE if successful, FALSE otherwise.</returns>
        protected virtual bool DoPostProcessing()
        {
            // The default adds no work and reports success; subclasses override it to post-process
            // the document.
            return true;
        }
        #endregion

        #region Hidden class data.

        private unsafe void* m_pPdfData;
        private int m_nBwCompression;
        private int m_nJpegQuality;
        /// <summary>
        /// Protected so subclasses can reach the output stream and the file name.
        /// </summary>
        protected Stream m_outStream;
        protected string m_sFileName;

        #endregion
    }
}
