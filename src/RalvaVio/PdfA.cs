namespace RalvaVio
{
    /// <summary>
    /// PdfA format
    /// </summary>
    public class PdfA : Pdf
    {
        /// <summary>
        /// Constructor of PdfA.
        /// </summary>
        /// <param name="filename">The image filename.</param>
        /// <param name="pagesInPdf">The pages in pdf.</param>
        public PdfA(string filename, uint pagesInPdf)
          : base(filename, pagesInPdf)
        {
        }
    }
}
