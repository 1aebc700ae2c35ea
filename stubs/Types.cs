// Stand-in for the native imaging library: the parameter blocks and the image block that the
// RalvaVio classes hand to it through pointers.
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Image block: this header, then PaletteEntries BGRA palette entries, then Height rows of Stride
/// bytes, top row first, in one allocation. 1-bit rows are packed high bit first and index the
/// palette; 8-bit pixels index the palette; 24-bit pixels are stored blue, green, red.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct ILTIMAGE
{
    public int Size;
    public int Width;
    public int Height;
    public int BitsPerSample;
    public int ColorModel;
    public int HorizontalResolution;
    public int VerticalResolution;
    public int Stride;
    public int PaletteEntries;
}

public struct ILTDECODINGPAR { public ushort Page; }

public struct ILTENCODINGPAR { public int Value; }

public struct ILTDESKEWPAR { public int MaxAngle; }

public struct ILTVERTLINESCONFIG { public int MinLength; }

public struct ILTBBPAR { public int Reserved; }

public struct ILTCLEANPAR { public int BW; }

public unsafe struct ILTCROPPAR { public int MinWeight; public tagRECT* Crop; }

public struct tagRECT { public int left, top, right, bottom; }

public struct ILTSEGPAR { public int Method; }

public struct ILTDRAWOPTIONS { public int ScaleBinaryToGray; }

public enum ILTANGLE { Angle0 = 0, Angle90 = 1, Angle180 = 2, Angle270 = 3 }

public enum ILTFILTTYPE { ILTFILT_DESKEW, ILT_FILTERVERTLINES, ILTFILT_GRAYSCALE, ILTFILT_BLACKBORDER, ILTFILT_CLEAN, ILTFILT_CROP, ILTFILT_SEGMENTATION }

public struct _TBARCODEGENERALPARAMS { public int Horizontal1st; public int Orientation; }

public struct _TPATCHCODEGENERALPARAMS { public int Horizontal1st; public int Orientation; }

/// <summary>The output a multipage TIFF is written to: a GCHandle of the Stream.</summary>
public struct ILTFILECLBCKDATA { public IntPtr Stream; }

/// <summary>What IL_ImageInfoEx tells of one page of an image file.</summary>
public struct ILTIMAGEINFO
{
    public int Format, Compression, Width, Height, HorizontalResolution, VerticalResolution, BitsPerSample, NumberOfPages;
}

/// <summary>One barcode found by IL_BarcodeRecognizeEx.</summary>
public unsafe struct ILTBCRESULT
{
    public int Result, Type, Orientation;
    public tagRECT Location;
    public int TextLength;
    public fixed char Text[256];
}

/// <summary>One patch code found by IL_PatchcodeRecognizeEx.</summary>
public struct ILTPCRESULT
{
    public int Result, Type, Orientation;
    public tagRECT Location;
}
