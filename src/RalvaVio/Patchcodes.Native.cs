/*
 * Runs native patchcode recognition for a Patchcodes object. initParam allocates the native
 * options block and sets its defaults through the Orientation and Horizontal1st properties, which
 * read and write that block. tryRecognize packs the chosen types and the search rectangles, pins
 * the image and calls the native recognizer. It then replaces the earlier results with one
 * Patchcode per native result.
 */
using System;
using System.Drawing;

namespace RalvaVio
{
	public partial class Patchcodes
	{
		public partial class PCOptions
		{
			// allocates the native block: horizontal first, every orientation
			private unsafe void initParam()
			{
				// The block has to exist before the two property sets below, because both write
				// through this pointer.
				pPcGeneralParam = (_TPATCHCODEGENERALPARAMS*)NativeMethods.@new((uint)sizeof(_TPATCHCODEGENERALPARAMS));
				Horizontal1st = true;
				Orientation = Orientations.All;
			}

			/// <summary>
			/// Searched orientations; the second int of the native block, beside Horizontal1st.
			/// </summary>
			unsafe public Orientations Orientation
			{
				get	{return (Orientations)(*((int*)pPcGeneralParam + 1));}
				set	{*((int*)pPcGeneralParam + 1) = (int)value;}
			}
		}

		// recognizes with the types, rectangles and options set; earlier results are dropped
		private unsafe void tryRecognize(XImage ximage)
		{
			// One int per entry holds only its type; unlike barcodes, no flag is paired with it.
			int[] types = new int[pcParamArray.Count];
			for (int i = 0; i < types.Length; i++)
				types[i] = (int)((PcParam)pcParamArray[i]).type;
			tagRECT[] rects = Barcodes.ToRects(rectangleArray);
			ILTPCRESULT* results = null;
			int count;
			using (PinnedImage pinned = new PinnedImage(ximage))
			fixed (int* pTypes = types)
			fixed (tagRECT* pRects = rects)
			{
				count = XImage.CheckImagingError(NativeMethods.IL_PatchcodeRecognizeEx(pinned.Image, pPcOptions.Parameter,
					pTypes, types.Length, pRects, rects.Length, searchInside ? 1 : 0, &results));
			}
			patchcodeArray.Clear();
			activeResult = 0;
			try
			{
				for (int i = 0; i < count; i++)
				{
					ILTPCRESULT* r = results + i;
					patchcodeArray.Add(new Patchcode((Results)r->Result, (PCType)r->Type, (Orientations)r->Orientation,
						Rectangle.FromLTRB(r->Location.left, r->Location.top, r->Location.right, r->Location.bottom)));
				}
			}
			finally
			{
				// Frees the native result array even when building a Patchcode throws.
				NativeMethods.delete(results);
			}
		}
	}
}
