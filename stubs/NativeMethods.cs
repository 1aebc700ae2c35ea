// Stand-in for the native imaging library: its entry points. Each returns 0 or more on success
// and a negative code on failure; -3 is out of memory.
using System;
using System.Runtime.InteropServices;

public static unsafe partial class NativeMethods
{
    public const int ERR_PARAM = -1, ERR_FORMAT = -2, ERR_NO_MEMORY = -3, ERR_PAGE = -4, ERR_COMPRESSION = -5, ERR_IO = -6;

    /// <summary>Zero-filled memory that delete frees.</summary>
    public static void* @new(uint size)
    {
        void* p = (void*)Marshal.AllocHGlobal((IntPtr)Math.Max(1, size));
        for (uint i = 0; i < size; i++) ((byte*)p)[i] = 0;
        return p;
    }

    public static void delete(void* p)
    {
        if (p != null) Marshal.FreeHGlobal((IntPtr)p);
    }

    public static int IL_ImageSize(int width, int height, int bitsPerSample)
    {
        if (width <= 0 || height <= 0 || (bitsPerSample != 1 && bitsPerSample != 8 && bitsPerSample != 24)) return ERR_PARAM;
        return Img.BlockSize(width, height, bitsPerSample);
    }

    public static int IL_InitImage(ILTIMAGE* p, int width, int height, int hRes, int vRes, int bitsPerSample, int colorModel)
    {
        Img.Init(p, width, height, hRes, vRes, bitsPerSample, colorModel);
        return 0;
    }

    /// <summary>Decodes page param->Page (0 without param) of data; format 0 detects it.</summary>
    public static int IL_DecodeEx(ILTIMAGE** pOut, byte* data, int size, int format, ILTDECODINGPAR* param)
    {
        if (data == null || size <= 0) return ERR_FORMAT;
        byte[] d = new byte[size];
        Marshal.Copy((IntPtr)data, d, 0, size);
        try
        {
            return Codecs.Decode(pOut, d, format, param == null ? 0 : param->Page);
        }
        catch (Exception e) when (!(e is OutOfMemoryException))
        {
            return ERR_FORMAT;
        }
    }

    /// <summary>
    /// Raw pixels, rows packed to whole bytes: rawFormat 0 one bit (set is black), 1 gray,
    /// 2 red-green-blue, 3 blue-green-red.
    /// </summary>
    public static int IL_FromRawEx(ILTIMAGE** pOut, byte* data, int size, int width, int height, int hRes, int vRes, int rawFormat)
    {
        int bits = rawFormat == 0 ? 1 : rawFormat == 1 ? 8 : 24, stride = (width * bits + 7) / 8;
        if (IL_ImageSize(width, height, bits) < 0 || rawFormat > 3 || size < stride * height) return ERR_PARAM;
        ILTIMAGE* p = Img.Alloc(width, height, hRes, vRes, bits);
        for (int y = 0; y < height; y++)
        {
            byte* r = data + y * stride;
            if (rawFormat == 0)
                for (int x = 0; x < width; x++) Img.SetRaw(p, x, y, r[x >> 3] >> (7 - (x & 7)) & 1 ^ 1);
            else if (rawFormat == 2)
                for (int x = 0; x < width; x++) Img.SetRaw(p, x, y, r[3 * x] << 16 | r[3 * x + 1] << 8 | r[3 * x + 2]);
            else
                Buffer.MemoryCopy(r, Img.Row(p, y), stride, stride);
        }
        *pOut = p;
        return 0;
    }

    public static int IL_CopyRectEx(ILTIMAGE** pOut, ILTIMAGE* pIn, int left, int top, int width, int height)
    {
        if (left < 0 || top < 0 || width <= 0 || height <= 0 || left + width > pIn->Width || top + height > pIn->Height) return ERR_PARAM;
        *pOut = Filters.CopyRect(pIn, left, top, width, height);
        return 0;
    }

    /// <summary>Encodes the image; *data (freed with delete) gets the file's bytes.</summary>
    public static int IL_EncodeEx(ILTIMAGE* p, int format, ILTENCODINGPAR* param, byte** data, int* size)
    {
        int ret = Codecs.Encode(p, format, param->Value, out byte[] bytes);
        if (ret < 0) return ret;
        *data = (byte*)@new((uint)bytes.Length);
        Marshal.Copy(bytes, 0, (IntPtr)(*data), bytes.Length);
        *size = bytes.Length;
        return 0;
    }

    public static int IL_ImageInfoEx(byte* data, int size, uint page, int usePageNumberTags, int countPages, ILTIMAGEINFO* info)
    {
        if (data == null || size <= 0) return ERR_FORMAT;
        byte[] d = new byte[size];
        Marshal.Copy((IntPtr)data, d, 0, size);
        try
        {
            return Codecs.Info(d, (int)page, usePageNumberTags != 0, countPages != 0, info);
        }
        catch (Exception e) when (!(e is OutOfMemoryException))
        {
            return ERR_FORMAT;
        }
    }

    /// <summary>
    /// Factors zoomX / zoomDivX and zoomY / zoomDivY; with a zero divisor zoomX and zoomY are the
    /// size in pixels. A prepared target gives the size itself. Resolutions scale by the factors (or the size).
    /// Interpolation 0 is nearest, 1 bilinear, 2 bicubic.
    /// </summary>
    public static int IL_ZoomEx(ILTIMAGE** pOut, ILTIMAGE* pIn, int zoomX, int zoomDivX, int zoomY, int zoomDivY, int interpolation)
    {
        bool factors = zoomDivX != 0 && zoomDivY != 0;
        int w, h;
        if (*pOut != null) { w = (*pOut)->Width; h = (*pOut)->Height; }
        else if (factors) { w = (int)((long)pIn->Width * zoomX / zoomDivX); h = (int)((long)pIn->Height * zoomY / zoomDivY); }
        else { w = zoomX; h = zoomY; }
        w = Math.Max(1, w);
        h = Math.Max(1, h);
        ILTIMAGE* p = interpolation == 0 ? Filters.ZoomNearest(pIn, w, h) : Filters.ZoomSmooth(pIn, w, h, interpolation == 2);
        p->HorizontalResolution = (int)Math.Round(factors ? (double)pIn->HorizontalResolution * zoomX / zoomDivX : (double)pIn->HorizontalResolution * w / pIn->Width);
        p->VerticalResolution = (int)Math.Round(factors ? (double)pIn->VerticalResolution * zoomY / zoomDivY : (double)pIn->VerticalResolution * h / pIn->Height);
        return Img.Deliver(pOut, p);
    }

    /// <summary>Turns clockwise by angle degrees; within 45 degrees of 90 or 270 the sides swap.</summary>
    public static int IL_RotateEx(ILTIMAGE** pOut, ILTIMAGE* pIn, int angle)
    {
        angle = (angle % 360 + 360) % 360;
        bool swap = Math.Abs(angle - 90) < 45 || Math.Abs(angle - 270) < 45;
        return Img.Deliver(pOut, Filters.Rotate(pIn, angle, swap ? pIn->Height : pIn->Width, swap ? pIn->Width : pIn->Height));
    }

    /// <summary>flags: palette bits 0 and 1 (1 fixed, 2 optimized), dithering from bit 16.</summary>
    public static int IL_ChangeColorResolutionEx(ILTIMAGE** pOut, ILTIMAGE* pIn, uint bits, uint flags, void* reserved)
    {
        return Filters.ChangeColorResolution(pOut, pIn, (int)bits, flags);
    }

    public static int IL_FilterEx(ILTIMAGE** pOut, ILTIMAGE* pIn, ILTFILTTYPE type, void* param)
    {
        switch (type)
        {
            case ILTFILTTYPE.ILTFILT_DESKEW: return Img.Deliver(pOut, Filters.Deskew(pIn, ((ILTDESKEWPAR*)param)->MaxAngle));
            case ILTFILTTYPE.ILT_FILTERVERTLINES: return Img.Deliver(pOut, Filters.RemoveLines(pIn, ((ILTVERTLINESCONFIG*)param)->MinLength));
            case ILTFILTTYPE.ILTFILT_GRAYSCALE: return Img.Deliver(pOut, Img.FromGray(Img.Gray(pIn), pIn->Width, pIn->Height, pIn->HorizontalResolution, pIn->VerticalResolution));
            case ILTFILTTYPE.ILTFILT_BLACKBORDER: return Img.Deliver(pOut, Filters.BlackBorder(pIn));
            case ILTFILTTYPE.ILTFILT_CLEAN: return Img.Deliver(pOut, Filters.Clean(pIn, ((ILTCLEANPAR*)param)->BW));
            case ILTFILTTYPE.ILTFILT_CROP: return Img.Deliver(pOut, Filters.Crop(pIn, ((ILTCROPPAR*)param)->MinWeight, ((ILTCROPPAR*)param)->Crop));
            case ILTFILTTYPE.ILTFILT_SEGMENTATION: return Img.Deliver(pOut, Filters.Segment(pIn, ((ILTSEGPAR*)param)->Method));
        }
        return ERR_PARAM;
    }

    /// <summary>
    /// The source rectangle, turned by angle and scaled to dstWidth by dstHeight (0: unscaled),
    /// ready to draw. With ScaleBinaryToGray a shrunk 1-bit image becomes gray.
    /// </summary>
    public static int IL_DrawPrepareEx(ILTIMAGE** pOut, ILTIMAGE* pIn, int srcX, int srcY, int srcWidth, int srcHeight, int dstWidth, int dstHeight, ILTANGLE angle, ILTDRAWOPTIONS* options)
    {
        ILTIMAGE* part = null;
        int ret = IL_CopyRectEx(&part, pIn, srcX, srcY, srcWidth, srcHeight);
        if (ret < 0) return ret;
        bool swap = angle == ILTANGLE.Angle90 || angle == ILTANGLE.Angle270;
        ILTIMAGE* turned = Filters.Rotate(part, (int)angle * 90, swap ? srcHeight : srcWidth, swap ? srcWidth : srcHeight);
        delete(part);
        ILTIMAGE* scaled = turned;
        if (dstWidth > 0 && dstHeight > 0 && (dstWidth != turned->Width || dstHeight != turned->Height))
        {
            bool gray = options->ScaleBinaryToGray != 0 && turned->BitsPerSample == 1 && dstWidth <= turned->Width && dstHeight <= turned->Height;
            scaled = gray ? Filters.ShrinkToGray(turned, dstWidth, dstHeight) : Filters.ZoomNearest(turned, dstWidth, dstHeight);
            delete(turned);
        }
        *pOut = scaled;
        return 0;
    }
}

public static unsafe partial class NativeMethods
{
    /// <summary>
    /// types: pairs of Barcodes.BCType and flags; no type means every type read. Returns the
    /// count; *results (freed with delete) gets the barcodes.
    /// </summary>
    public static int IL_BarcodeRecognizeEx(ILTIMAGE* img, _TBARCODEGENERALPARAMS* par, int* types, int typeCount, tagRECT* rects, int rectCount, int searchInside, ILTBCRESULT** results)
    {
        var found = Recognition.Barcodes(img, par->Orientation, par->Horizontal1st != 0, types, typeCount, rects, searchInside != 0 ? rectCount : 0);
        *results = (ILTBCRESULT*)@new((uint)(sizeof(ILTBCRESULT) * found.Count));
        for (int i = 0; i < found.Count; i++) (*results)[i] = found[i];
        return found.Count;
    }

    /// <summary>types: Patchcodes.PCType values; no type means every type.</summary>
    public static int IL_PatchcodeRecognizeEx(ILTIMAGE* img, _TPATCHCODEGENERALPARAMS* par, int* types, int typeCount, tagRECT* rects, int rectCount, int searchInside, ILTPCRESULT** results)
    {
        var found = Recognition.Patchcodes(img, par->Orientation, par->Horizontal1st != 0, types, typeCount, rects, searchInside != 0 ? rectCount : 0);
        *results = (ILTPCRESULT*)@new((uint)(sizeof(ILTPCRESULT) * found.Count));
        for (int i = 0; i < found.Count; i++) (*results)[i] = found[i];
        return found.Count;
    }

    public static int IL_BlankRecognizeEx(ILTIMAGE* img, tagRECT* rects, int rectCount, int tolerance, int maxSize, int gridSize, int snakes, int* isEmpty, int* paperColor)
    {
        *isEmpty = Recognition.Blank(img, rects, rectCount, tolerance, maxSize, gridSize, snakes != 0, out int paper) ? 1 : 0;
        *paperColor = paper;
        return 0;
    }

    /// <summary>A multipage TIFF written to data->Stream on IL_MPTiffClose.</summary>
    public static void* IL_MPTiffCreate(ILTFILECLBCKDATA* data, uint pages, uint tagsPerPage)
    {
        var m = new Documents.MPTiff { Output = (System.IO.Stream)Documents.Get((void*)data->Stream), Pages = (int)pages };
        m.Tiff = BitMiracle.LibTiff.Classic.Tiff.ClientOpen("mptiff", "w", m.Buffer, new BitMiracle.LibTiff.Classic.TiffStream());
        return Documents.Keep(m);
    }

    public static int IL_MPTiffAdd(void* tiff, byte* data, int size, uint page, int usePageNumberTags)
    {
        byte[] d = new byte[size];
        Marshal.Copy((IntPtr)data, d, 0, size);
        try
        {
            return Documents.AddTiffPage((Documents.MPTiff)Documents.Get(tiff), d, (int)page, usePageNumberTags != 0);
        }
        catch (Exception e) when (!(e is OutOfMemoryException))
        {
            return ERR_FORMAT;
        }
    }

    public static int IL_MPTiffClose(void* tiff)
    {
        GCHandle handle = GCHandle.FromIntPtr((IntPtr)tiff);
        var m = (Documents.MPTiff)handle.Target;
        handle.Free();
        m.Tiff.Close();
        byte[] bytes = m.Buffer.ToArray();
        m.Output.Write(bytes, 0, bytes.Length);
        m.Output.Flush();
        return 0;
    }

    public static void* IL_PdfCreate(uint pages) => Documents.Keep(new PdfSharp.Pdf.PdfDocument());

    /// <summary>bwCompression names the lossless coding of 1-bit pages; PDFsharp picks it.</summary>
    public static int IL_PdfAddPage(void* pdf, ILTIMAGE* img, int jpegQuality, int bwCompression)
    {
        return Documents.AddPdfPage((PdfSharp.Pdf.PdfDocument)Documents.Get(pdf), img, jpegQuality);
    }

    /// <summary>Finishes the document; *data (freed with delete) gets the file. No page: ERR_PAGE.</summary>
    public static int IL_PdfClose(void* pdf, byte** data, int* size)
    {
        GCHandle handle = GCHandle.FromIntPtr((IntPtr)pdf);
        var document = (PdfSharp.Pdf.PdfDocument)handle.Target;
        handle.Free();
        *size = 0;
        if (document.PageCount == 0) return ERR_PAGE;
        var ms = new System.IO.MemoryStream();
        document.Save(ms);
        byte[] bytes = ms.ToArray();
        *data = (byte*)@new((uint)bytes.Length);
        Marshal.Copy(bytes, 0, (IntPtr)(*data), bytes.Length);
        *size = bytes.Length;
        return 0;
    }
}
