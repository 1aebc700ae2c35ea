using System;
using System.Drawing;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.ExceptionServices;




namespace RalvaVio
{
    /// <summary> Class that controls barcode recognizing </summary>
    /// <noevents />	

    public partial class Barcodes
    {
        
        
                
        /// <summary> Enumeration of recognizable barcode types</summary>
        public enum BCType
        {
            /// <summary> 2/5 Logic barcode type</summary>
            Type25Datalogic = 0,
            /// <summary> 2/5 Iata barcode type</summary>
            Type25Iata = 1,
            /// <summary> 2/5 Industrial barcode type</summary>
            Type25Industrial = 2,
            /// <summary> 2/5 Interleaved barcode type</summary>
            Type25Interleaved = 3,
            /// <summary> 2/5 Inverted barcode type</summary>
            Type25Inverted = 4,
            /// <summary> 2/5 Matrix barcode type</summary>
            Type25Matrix = 5,
            /// <summary> 11/5 Standard barcode type</summary>
            Type11Matrix = 6,
            /// <summary> 32 Standard barcode type</summary>
            Type32 = 7,
            /// <summary> 39 Standard barcode type</summary>
            Type39Standard = 8,
            /// <summary> 93/5 Standard barcode type</summary>
            Type93 = 9,
            /// <summary> 128 Standard barcode type</summary>
            Type128 = 10,
            /// <summary> Abc Codabar barcode type</summary>
            TypeAbcCodabar = 11,
            /// <summary> Bcd barcode type</summary>
            TypeBcd = 12,
            /// <summary> Codabar barcode type</summary>
            TypeCodabar = 13,
            /// <summary> EAN 128 barcode type</summary>
            TypeEan128 = 14,
            /// <summary> EAN 13 barcode type</summary>
            TypeEan13 = 15,
            /// <summary> EAN 8 barcode type</summary>
            TypeEan8 = 16,
            /// <summary> JAN 13 barcode type</summary>
            TypeJan13 = 17,
            /// <summary> JAN 8 barcode type</summary>
            TypeJan8 = 18,
            /// <summary> MSI barcode type</summary>
            TypeMsi = 19,
            /// <summary> Plessey barcode type</summary>
            TypePlessey = 20,
            /// <summary> UPCA barcode type</summary>
            TypeUpca = 21,
            /// <summary> UPCE barcode type</summary>
            TypeUpce = 22,
            /// <summary> Unknown barcode type</summary>
            TypeUnknown = -1
        };

        private class BcParam
        {

            /// <summary> barcode type</summary>
            public BCType type;
            /// <summary> barcode flags</summary>
            public Flags flag;
            /// <summary> BarcodeParam Constructor</summary>
            /// <param name="type">barcode type</param>
            /// <param name="flag">barcode search flags </param>
            public BcParam(BCType type, Flags flag)
            {
                this.type = type;
                this.flag = flag;
            }
        }



        /// <summary> Enumeration of barcode search flags</summary>
        [FlagsAttribute]
        public enum Flags
        {
            /// <summary> Barcode has a check sum</summary>
            CheckSum = 2,
            /// <summary> Removes a check sum</summary>
            RemoveCheckSum = 4
        };
        /// <summary> Enumeration of barcode search results</summary>
        [FlagsAttribute]
        public enum Results
        {
            /// <summary> Barcode is successfully recognized</summary>
            OK = 0,
            /// <summary> Barcode is recognized, but barcode checksum is incorrect</summary>
            CheckSumFailed = 1,
            /// <summary> Barcode is not recognized</summary>
            NonRecognized = 2,
            /// <summary> Barcode successfully recognized, but some bars are changed</summary>
            BarChanged = 8,
            /// <summary> An Error during barcode recognizing</summary>
            Error = 128
        };

        /// <summary> Enumeration of barcode search orientations</summary>
        [FlagsAttribute]
        public enum Orientations
        {
            /// <summary> Barcode is scanned left to Right</summary>
            Left2Right = 1,
            /// <summary> Barcode is scanned right to left</summary>
            Right2Left = 2,
            /// <summary> Barcode is scanned up to down</summary>
            Up2Down = 4,
            /// <summary> Barcode is scanned down to up</summary>
            Down2Up = 8,
            /// <summary> All directions of barcode search</summary>
            All = 15
        };

        /// <summary>
        /// BarcodeOptions class encapsulates orientation, refine mode and horizontal 1st of barcode recognizing
        /// </summary>
        public partial class BCOptions : IDisposable
        {
            unsafe private _TBARCODEGENERALPARAMS* pbcGeneralParam;
            

            /// <summary> BarcodeOptions Constructor</summary>
            public BCOptions() { initParam(); }

            /// <summary>
            /// The finalizer frees the native block only when Dispose was not called. FreeParameter
            /// nulls the pointer, so freeing twice is harmless.
            /// </summary>
            ~BCOptions()
            {
                Dispose(false);
            }

            private void ReleaseParameter()
            {
                FreeParameter();
                GC.SuppressFinalize(this);
            }

            unsafe private void FreeParameter()
            {
                if (pbcGeneralParam != null)
            {
                    NativeMethods.delete(pbcGeneralParam);
                    pbcGeneralParam = null;
                }
            }

            /// <summary> Property controls horizontal 1st of barcode search</summary>
            unsafe public bool Horizontal1st
            {
                get { return (*(Int32*)(pbcGeneralParam) == 1); }
                set { *(Int32*)pbcGeneralParam = value ? 1 : 0; }
            }

            

            internal unsafe _TBARCODEGENERALPARAMS* Parameter
            {
                get { return (pbcGeneralParam); }
            }

            [HandleProcessCorruptedStateExceptions()]
            protected virtual void Dispose(bool disposing)
            {
                // Both branches free the block; only the disposing path also suppresses
                // finalization.
                if (disposing)
                {
                    FreeParameter();
                    GC.SuppressFinalize(this);
                    return;
                }
				FreeParameter();
            }

            /// <summary>
            /// Releases the resources used by the BarcodeOptions.
            /// </summary>
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);//we don't need the finalizer anymore as we have cleaned within Dispose(true)
            }
        };

        private class Barcode
        {
            /// <summary> Result of barcode scanning, <see cref="RalvaVio.Barcodes.Results"/>.</summary>
            public Results result;
            /// <summary> Barcode type, <see cref="RalvaVio.Barcodes.BCType"/>.</summary>
            public BCType type;
            /// <summary> Barcode orientation, <see cref="RalvaVio.Barcodes.Orientations"/>.</summary>
            public Orientations orientation;
            /// <summary> Barcode scanning zone location, <see cref="System.Drawing.Rectangle"/>.</summary>
            public Rectangle location;
            /// <summary> Barcode scanning result value.</summary>
            public String text;

            public Barcode(Results result, BCType type, Orientations orientation, Rectangle location, String text)
            {
                this.result = result;
                this.type = type;
                this.orientation = orientation;
                this.location = location;
                this.text = text;
            }
        }


                
        /// <summary>
        /// Types are tried in the order they were added, and duplicates are not removed.
        /// </summary>
        private ArrayList bcParamArray;// items are BcParam
        private ArrayList rectangleArray;

        // the following settings to one single barcode recognize (only constructor for this version)
        private BCOptions pBcOptions;
        private bool searchInside;

        //the following is filled after recognizing
        private List<Barcode> barcodeArray;
        private int activeResult;

        /// <summary> Barcodes Constructor</summary>
        /// <param name="orientation">orientation of scanning</param>
        public Barcodes(Orientations orientation)
        {
            // initParam must run first because it creates pBcOptions, which the next line uses.
            initParam();
            pBcOptions.Orientation = orientation;
        }

        /// <summary> Barcodes Constructor</summary>
        public Barcodes()
        {
            initParam();
        }

        /// <summary> Property controls orientation of scanning zone</summary>		
        public Orientations SearchOrientation
        {
            get { return (pBcOptions.Orientation); }
            set { pBcOptions.Orientation = value; }
        }

        /// <summary> function controls barcodes for recognizing</summary>
        /// <param name="type"> barcod's type</param>
        /// <param name="flag"> barcodes search flag</param>
        public void AddType(BCType type, Flags flag)
        {
            bcParamArray.Add(new BcParam(type, flag));
        }
        /// <summary> function controls barcodes for recognizing</summary>
        /// <param name="type">barcod's type</param>
        public void AddType(BCType type)
        {
            bcParamArray.Add(new BcParam(type, (Flags)0));
        }

        /// <summary> Property controls bar search options (full page or bar only)</summary>		
        public bool SearchInside { get { return (searchInside); } set { searchInside = value; } }

        /// <summary> function controls scanning zone</summary>
        /// <param name="rectangle">the rectangular region within the image in which the barcode will be searched </param>
        public void AddRectangle(Rectangle rectangle)
        {
            rectangleArray.Add(rectangle);
        }

        /// <summary> Property returns result of last barcode recognizing</summary>
        public Results Result
        {
            // The result getters index barcodeArray at activeResult. Before any barcode is found
            // the list is empty, so they throw ArgumentOutOfRangeException.
            get { return activeBarcode.result; }
        }
        /// <summary> Property returns type of last barcode recognizing</summary>
        public BCType Type
        {
            get { return activeBarcode.type; }
        }
        /// <summary> Property returns orientation of last barcode recognizing</summary>
        public Orientations Orientation
        {
            get { return activeBarcode.orientation; }
        }
        /// <summary> Property returns location of last barcode recognizing</summary>
        public Rectangle Location
        {
            get { return activeBarcode.location; }
        }
        /// <summary> Property returns string of last barcode recognizing</summary>
        public String Text
        {
            get { return activeBarcode.text; }
        }

        /// <summary> Property returns number of recognized barcodes</summary>
        public int Count
        {
            get { return (barcodeArray.Count); }
        }

        /// <summary> function controls last barcode result</summary>
        /// <param name="number">number of last barcode </param>
        public void SetActiveBarcode(int number)
        {
            // An index out of range is ignored silently, and the previous active index is kept.
            if ((number < 0) || (number >= barcodeArray.Count))
                return;
            activeResult = number;
        }

        /// <summary> function searching barcode in image </summary>
        /// <param name="ximage"> input <see ref="RalvaVio.XImage" /> object</param>
        public void Recognize(XImage ximage)
        {

            // Retries once after a full collection if recognition runs out of memory.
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

        /// <summary> Property exposing barcode recognizing parameters</summary>
        public BCOptions Options
        {
            get { return (pBcOptions); }
        }

        private void initParam()
        {

            pBcOptions = new BCOptions();


            bcParamArray = new ArrayList();
            rectangleArray = new ArrayList();
            // By default the search covers the whole page instead of only the given rectangles.
            searchInside = true;

            barcodeArray = new List<Barcode>();
            activeResult = 0;
        }

        private Barcode activeBarcode { get { return (barcodeArray[activeResult]); } }
    }

}
