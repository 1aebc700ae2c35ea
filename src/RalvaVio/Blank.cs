using System;
using System.Drawing;
using System.Collections;

namespace RalvaVio
{
    public partial class Blank
    {

        private ArrayList rectangleArray;

		// settings to full page blank recognize (only constructor for this version)
		private bool searchInside;
        /// <summary> Tolerance among background's brigness</summary>
        private Int32 m_nTolerance;
        /// <summary> Width and height of starting square grid</summary> 
        private Int32 m_nMaxSize;
        /// <summary>  Distance between lines in square grid</summary> 
        private Int32 m_nGridSize;
        /// <summary>  Enable recognition of snakes or not</summary> 
        private bool m_bSnakes;

		// the following is filled after recognizing
		private bool m_isEmpty;
		private Int32 m_nColor;

		/// <summary> Blank Constructor</summary>
		public Blank()
		{
			initParam();
		}

        public void AddRectangle(Rectangle rectangle)
            {
            rectangleArray.Add(rectangle);
            }

        /// <summary> Property controls the blank search options (full page or image only)</summary>		
        public bool SearchInside { get { return (searchInside); } set { searchInside = value; } }


        // <summary> Property controalong blank recognizing parameter</summary>		
        public Int32 Tolerance { get { return (m_nTolerance); } set { m_nTolerance = value; } }

        // <summary> Property controalong blank recognizing parameter</summary>		
        public Int32 MaxSize { get { return (m_nMaxSize); } set { m_nMaxSize = value; } }

        // <summary> Property controalong blank recognizing parameter</summary>		
        public Int32 GridSize { get { return (m_nGridSize); } set { m_nGridSize = value; } }

        // <summary> Property controalong blank recognizing parameter</summary>		
        public bool Snakes { get { return (m_bSnakes); } set { m_bSnakes = value; } }

        /// <summary> Property returns blank image</summary>
        public bool IsEmpty
        {
            get { return (m_isEmpty); }
        }

        /// <summary> Property returns paper color</summary>
        public Int32 PaperColor
        {
            get { return (m_nColor); }
        }


        /// <summary> function searching blank in image </summary>
        /// <param name="ximage"> input <see ref="RalvaVio.XImage" /> object</param>
        public void Recognize(XImage ximage)
        {

            // Retries once after a full collection if blank detection runs out of memory.
            try
            {
                tryRecognize(ximage);
            }
            catch (OutOfMemoryException)
            {
                // one more try
                GC.Collect();
                GC.WaitForPendingFinalizers();
                tryRecognize(ximage);
            }
        }

		private void initParam()
		{
			// result
			m_isEmpty = false;
			// settings blanks
            rectangleArray = new ArrayList();
			searchInside = true;
            // Default recognition settings: tolerance 33, starting grid square 200, grid line
            // spacing 100, snake detection on.
            m_nTolerance = 33;
            m_nMaxSize = 200;
            m_nGridSize = 100;
            m_bSnakes = true;
		}
    }

}
