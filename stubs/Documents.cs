// Stand-in for the native imaging library: multipage TIFF writing (through LibTiff.Net) and PDF
// writing (through PDFsharp).
using System;
using System.IO;
using System.Runtime.InteropServices;
using BitMiracle.LibTiff.Classic;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

internal static unsafe class Documents
{
    /// <summary>Tags copied from each added TIFF's first page.</summary>
    static readonly TiffTag[] Tags =
    {
        TiffTag.IMAGEWIDTH, TiffTag.IMAGELENGTH, TiffTag.BITSPERSAMPLE, TiffTag.COMPRESSION, TiffTag.PHOTOMETRIC,
        TiffTag.FILLORDER, TiffTag.SAMPLESPERPIXEL, TiffTag.ROWSPERSTRIP, TiffTag.XRESOLUTION, TiffTag.YRESOLUTION,
        TiffTag.PLANARCONFIG, TiffTag.RESOLUTIONUNIT, TiffTag.PAGENUMBER, TiffTag.T4OPTIONS, TiffTag.T6OPTIONS,
        TiffTag.COLORMAP, TiffTag.PREDICTOR, TiffTag.JPEGTABLES, TiffTag.YCBCRSUBSAMPLING, TiffTag.ORIENTATION,
        TiffTag.DOCUMENTNAME, TiffTag.IMAGEDESCRIPTION, TiffTag.SOFTWARE, TiffTag.DATETIME
    };

    public class MPTiff
    {
        public Stream Output;
        public MemoryStream Buffer = new MemoryStream();
        public Tiff Tiff;
        public int Pages;
    }

    public static object Get(void* handle) => GCHandle.FromIntPtr((IntPtr)handle).Target;

    public static void* Keep(object o) => (void*)GCHandle.ToIntPtr(GCHandle.Alloc(o));

    /// <summary>
    /// Adds the first page of a TIFF file as the next page, its strips copied as they are. With
    /// usePageNumberTags false its page-number tag is set to page of all pages.
    /// </summary>
    public static int AddTiffPage(MPTiff m, byte[] data, int page, bool usePageNumberTags)
    {
        using (Tiff src = Codecs.Open(data))
        {
            if (src == null) return NativeMethods.ERR_FORMAT;
            if (src.IsTiled()) return NativeMethods.ERR_FORMAT;
            foreach (TiffTag tag in Tags)
            {
                FieldValue[] v = src.GetField(tag);
                if (v == null) continue;
                object[] values = new object[v.Length];
                for (int i = 0; i < v.Length; i++) values[i] = v[i].Value;
                m.Tiff.SetField(tag, values);
            }
            m.Tiff.SetField(TiffTag.SUBFILETYPE, FileType.PAGE);
            if (!usePageNumberTags) m.Tiff.SetField(TiffTag.PAGENUMBER, page, m.Pages);
            for (int s = 0; s < src.NumberOfStrips(); s++)
            {
                byte[] strip = new byte[src.RawStripSize(s)];
                int n = src.ReadRawStrip(s, strip, 0, strip.Length);
                if (n < 0 || m.Tiff.WriteRawStrip(s, strip, n) < 0) return NativeMethods.ERR_IO;
            }
            return m.Tiff.WriteDirectory() ? 0 : NativeMethods.ERR_IO;
        }
    }

    /// <summary>
    /// A page of the image's size at its resolution (96 dpi where it has none): 1-bit images go
    /// in losslessly (as BMP, which PDFsharp compresses), others as JPEG at quality.
    /// </summary>
    public static int AddPdfPage(PdfDocument pdf, ILTIMAGE* img, int quality)
    {
        // PDFsharp inverts a 1-bit BMP whose first colour is the lighter: it gets the same pixels
        // with the two colours in the other order
        ILTIMAGE* bw = img->BitsPerSample == 1 && Img.Extreme(img, true) == 0 ? Img.Copy(img) : null;
        if (bw != null)
        {
            uint* pal = Img.Palette(bw);
            uint first = pal[0];
            pal[0] = pal[1];
            pal[1] = first;
            for (byte* b = Img.Row(bw, 0); b < Img.Row(bw, bw->Height); b++) *b = (byte)~*b;
        }
        int ret = Codecs.Encode(bw != null ? bw : img, img->BitsPerSample == 1 ? Codecs.BMP : Codecs.JPEG, quality, out byte[] data);
        if (bw != null) NativeMethods.delete(bw);
        if (ret < 0) return ret;
        PdfPage page = pdf.AddPage();
        page.Width = XUnit.FromPoint(img->Width * 72.0 / Img.Dpi(img->HorizontalResolution));
        page.Height = XUnit.FromPoint(img->Height * 72.0 / Img.Dpi(img->VerticalResolution));
        using (XImage image = XImage.FromStream(new MemoryStream(data)))
        using (XGraphics g = XGraphics.FromPdfPage(page))
            g.DrawImage(image, 0, 0, page.Width.Point, page.Height.Point);
        return 0;
    }
}
