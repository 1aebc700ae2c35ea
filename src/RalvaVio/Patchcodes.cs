using System;
using System.Collections;
using System.Drawing;
using System.Diagnostics;
using System.Collections.Generic;

namespace RalvaVio
{
	/// <summary>
	/// Class Patchcodes is used to recognize patchcodes in the image. It returns its type, orientation and 
	/// placement in the image.
	/// </summary>
	/// <remarks>
	/// In order to speed up the recognition, you can preselect patchcode types (PCType) that you are 
	/// really searching for (i.e. where you increase the chance of their existance) and do not 
	/// preselect those that is almost impossible they are present.
	/// You can also give us hits about the places in the image where some patchcode can be found.
	/// </remarks>
	public partial class Patchcodes
	{
		/// <summary>
		/// Type of patchcodes.
		/// </summary>
		public enum PCType 
		{
			/// <summary>
			/// Numeric values are positional indexes from 0 to TypeCount-1; TypeCount is a count,
			/// not a real type, and TypeUnknown is -1.
			/// </summary>
			TypeI = 0,
			TypeII = 1,
			TypeIII = 2,
			TypeIV = 3,
			TypeT = 4,
			TypeVI = 5,
			/// <summary>
			/// Keep TypeCount last among the real types so it equals their number.
			/// </summary>
			TypeCount = 6,
			TypeUnknown = -1
		};

		/// <summary>
		/// Patchcode orientation
		/// </summary>
		[Flags]
		public enum Orientations 
		{
			/// <summary>
			/// Patchcode normally oriented
			/// </summary>
			Left2Right = 1,

			/// <summary>
			/// Patchcode upside down
			/// </summary>
			Up2Down = 1 << 2,

			/// <summary>
			/// Search in all orientations
			/// </summary>
			All	= (Left2Right| Up2Down)
		};

		/// <summary>
		/// Recognition results.
		/// </summary>
		[Flags]
		public enum Results 
		{ 
			/// <summary>
			/// Recognition OK.
			/// </summary>
			OK	= 0,

			/// <summary>
			/// Recognition  failure.
			/// </summary>
			NonRecognized = 1 << 1,
			/// <summary>
			/// Error is 0x80, apart from the low bits used by NonRecognized, so both can be
			/// combined as flags.
			/// </summary>
			Error = 0x80 
		};

		
		// pcOptions
		private PCOptions pPcOptions;

		// PcParam 
		private class PcParam 
		{
			public PCType	type;
			public PcParam(PCType type) 
			{this.type = type;}
		};
		/// <summary>
		/// Holds PcParam entries; AddType appends without checking for duplicates, so the same type
		/// can be listed twice.
		/// </summary>
		ArrayList pcParamArray;

		// PcRect
		ArrayList rectangleArray;

		// searchInside
		private bool			searchInside;

		// results
		private class Patchcode
		{
			public Results		result;
			public PCType		type;
			public Orientations	orientation;
			public Rectangle	location;
			public Patchcode(Results result, PCType type, Orientations orientation, Rectangle location)
			{		
				this.result = result;
				this.type = type;
				this.orientation = orientation;
				this.location = location;
			}
		}

		/// <summary>
		/// Cleared only by initParam; it is filled by recognition and read through activeResult.
		/// </summary>
		List<Patchcode> patchcodeArray;
		/// <summary>
		/// Index into patchcodeArray; starts at 0 and changes only through SetActivePatchcode with
		/// an in-range value.
		/// </summary>
		private int activeResult;

		/// <summary>
		/// Constructor with defined orientation.
		/// </summary>
		/// <param name="orientation">
		/// Defined orientation.
		/// </param>
		public Patchcodes(Orientations orientation)
		{
			initParam();
			// initParam must run first because it creates pPcOptions, which this line writes
			// through.
			pPcOptions.Orientation = orientation;
		}
		/// <summary>
		/// Default constructor.
		/// </summary>
		public Patchcodes() 
		{
			initParam();
		}

		/// <summary> 
		/// Orientation.
		/// Searched orientation of patchcodes.
		/// </summary>
		public Orientations SearchOrientation
		{
			get	{return pPcOptions.Orientation;}
			set	{pPcOptions.Orientation = value;}
		}

		/// <summary>
		/// Adds the specified type of patchcode to the list of types of patchcodes that should be recognized.
		/// </summary>
		/// <param name="type">Patchcode type</param>
		public void AddType(PCType type)
		{
			pcParamArray.Add(new PcParam(type));
		}

		/// <summary>
		/// If true, the areas given by user should be bounded by areas of pure back. Default is true.
		/// </summary>
		public bool SearchInside
		{
			get	{return searchInside;	}
			set	{searchInside = value;	}
		}

		/// <summary>
		/// Adds an interested area of image given by user.
		/// </summary>
		/// <param name="rectangle">Horizontal and vertical position and dimensions of the rectangle.</param>
		public void AddRectangle(Rectangle rectangle)
		{
			rectangleArray.Add(rectangle);
		}

		/// <summary>
		/// Result of the currently active patchcode recognition.
		/// </summary>
		public Results Result
		{
			get
			{
				// Throws when no patchcode was found, because activePatchcode indexes an empty
				// list at position 0.
				return activePatchcode.result;
			}
		}

		/// <summary>
		/// Type of the recognized patchcode.
		/// </summary>
		public PCType Type
		{
			get
			{
				return activePatchcode.type;
			}
		}

		/// <summary>
		/// Orientation of the recognized patchcode.
		/// </summary>
		public Orientations Orientation
		{
			get
			{
				return activePatchcode.orientation;
			}                   
		}

		/// <summary>
		/// Location of the recognized patchcode.
		/// </summary>
		public Rectangle Location
		{
			get
			{
				return activePatchcode.location;
			}
		}

		/// <summary>
		/// Number of found patchcodes.
		/// </summary>
		public int Count
		{
			get
			{
				Debug.Assert(patchcodeArray != null);
				return patchcodeArray.Count;
			}
		}
		/// <summary>
		/// Select result that should be active from all found patchcodes. Okay results are from 0 to Count-1.
		/// </summary>
		/// <param name="number">Number of found patchcode.</param>
		public void SetActivePatchcode(int number)
		{
			// Out-of-range numbers are ignored silently and the previous selection stays active.
			if (number>=0 && number<patchcodeArray.Count)
				activeResult = number;
		}

		/// <summary>
		/// Recognizes all patchcodes in the image with options set by the user.
		/// </summary>
		/// <param name="ximage">XImage to recognize.</param>
		public void Recognize(XImage ximage)
		{
			try  
			{
				tryRecognize(ximage);
			}
			catch (System.OutOfMemoryException)
			{
				System.GC.Collect();
				System.GC.WaitForPendingFinalizers();
				// Same single retry after forcing a collection as the ImageInfo constructors; a
				// second OutOfMemoryException propagates.
				tryRecognize(ximage);
			}
		}

		/// <summary>
		/// Options defining patchcode recognition.
		/// </summary>
		public PCOptions Options
		{
			get	{return pPcOptions;}
		}

		//--------------------------internal-----------------------------------
			
		// initializer
		private void initParam()
		{
			pPcOptions = new PCOptions();
			pcParamArray = new ArrayList();
			rectangleArray = new ArrayList();
			// Rectangles given by the user are expected to be bordered by pure background unless
			// this is turned off.
			searchInside = true;
			patchcodeArray = new List<Patchcode>();
			activeResult = 0;
		}

		// currently selected result
		private Patchcode activePatchcode
		{
			// Valid only while Count is greater than 0; Result, Type, Orientation and Location all
			// depend on it.
			get	{return patchcodeArray[activeResult];}
		}

		/// <summary>
		/// Options defining patchcode recognition.
		/// </summary>
		public partial class PCOptions : IDisposable
		{
			private unsafe _TPATCHCODEGENERALPARAMS* pPcGeneralParam;

			// internal release
			private void release()
			{
				releaseParameters();
				// The finalizer is suppressed once native parameters are freed, so cleanup does
				// not run twice.
				GC.SuppressFinalize(this);
			}
			
			// Dispose not to be called directly
			private unsafe void releaseParameters()
			{
				if (pPcGeneralParam != null)
				{
					NativeMethods.delete(pPcGeneralParam);
					// The pointer is reset to null, so later calls to releaseParameters do nothing
					// and the block is never freed twice.
					pPcGeneralParam = null;
				}
			}

			/// <summary>
			/// Basic constructor.
			/// </summary>
			public PCOptions()
			{
				initParam();
			}

			// Dispose
			/// <summary>
			/// Release used handles.
			/// </summary>
			unsafe protected virtual void Dispose(bool disposing)
			{
				// public member should call Dispose(), never the protected one
				if (disposing)
				{
					// Take yourself off the Finalization queue 
					// to prevent finalization code for this object
					// from executing a second time.
					releaseParameters(); // call internal release
					// Suppressed again by Dispose(); a repeated call has no further effect.
					GC.SuppressFinalize(this);
				}
				else
				{
					// On the finalizer path only native memory is released; managed objects may
					// already be finalized.
					releaseParameters(); // call internal release
				}
			}
			
			/// <summary>
			/// Release used handles.
			/// </summary>
			public void Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}

			/// <summary>
			/// If true, the horizontal direction is searched first.
			/// </summary>
			unsafe public bool Horizontal1st
			{
				// Reads the first int of the native parameter block as the flag; this requires
				// pPcGeneralParam to be non-null and its first field to be an int.
				get	{return (*(int*)pPcGeneralParam == 1);}

				// Stores exactly 1 or 0, so the getter's comparison with 1 round-trips the value.
				set { if (value == true) *(int*)pPcGeneralParam = 1; else *(int*)pPcGeneralParam = 0;	}
					
			}

			/// <summary>
			/// Exposes the raw native pointer; it becomes invalid after Dispose.
			/// </summary>
			internal unsafe _TPATCHCODEGENERALPARAMS* Parameter
			{
				get { return pPcGeneralParam; }
			}
		}
	}
}
