using System;
using System.Collections;
using System.Drawing;

namespace RalvaVio
{
    public partial class Barcodes
    {
        public partial class BCOptions
        {
            /// <summary>
            /// Allocates the native block: horizontal first, every orientation.
            /// </summary>
            unsafe private void initParam()
            {
                pbcGeneralParam = (_TBARCODEGENERALPARAMS*)NativeMethods.@new((uint)sizeof(_TBARCODEGENERALPARAMS));
                Horizontal1st = true;
                Orientation = Orientations.All;
            }

            /// <summary> Property controls orientation of barcode search</summary>
            unsafe public Orientations Orientation
            {
                // The second int of the native block, beside Horizontal1st.
                get { return (Orientations)(*((Int32*)pbcGeneralParam + 1)); }
                set { *((Int32*)pbcGeneralParam + 1) = (Int32)value; }
            }
        }

        /// <summary>
        /// The Rectangles of a list as native rectangles.
        /// </summary>
        internal static tagRECT[] ToRects(ArrayList rectangles)
        {
            tagRECT[] rects = new tagRECT[rectangles.Count];
            for (int i = 0; i < rects.Length; i++)
            {
                Rectangle r = (Rectangle)rectangles[i];
                rects[i] = new tagRECT { left = r.Left, top = r.Top, right = r.Right, bottom = r.Bottom };
            }
            return rects;
        }

        /// <summary>
        /// Hands the types (with their flags), the rectangles and the options to the native
        /// recognizer and keeps what it finds; earlier results are dropped.
        /// </summary>
        private unsafe void tryRecognize(XImage ximage)
        {
            int[] types = new int[bcParamArray.Count * 2];
            for (int i = 0; i < bcParamArray.Count; i++)
            {
                types[2 * i] = (int)((BcParam)bcParamArray[i]).type;
                types[2 * i + 1] = (int)((BcParam)bcParamArray[i]).flag;
            }
            tagRECT[] rects = ToRects(rectangleArray);
            ILTBCRESULT* results = null;
            int count;
            using (PinnedImage pinned = new PinnedImage(ximage))
            fixed (int* pTypes = types)
            fixed (tagRECT* pRects = rects)
            {
                count = XImage.CheckImagingError(NativeMethods.IL_BarcodeRecognizeEx(pinned.Image, pBcOptions.Parameter,
                    pTypes, bcParamArray.Count, pRects, rects.Length, searchInside ? 1 : 0, &results));
            }
            barcodeArray.Clear();
            activeResult = 0;
            try
            {
                for (int i = 0; i < count; i++)
                {
                    ILTBCRESULT* r = results + i;
                    barcodeArray.Add(new Barcode((Results)r->Result, (BCType)r->Type, (Orientations)r->Orientation,
                        Rectangle.FromLTRB(r->Location.left, r->Location.top, r->Location.right, r->Location.bottom),
                        new String(r->Text, 0, r->TextLength)));
                }
            }
            finally
            {
                NativeMethods.delete(results);
            }
        }
    }
}
