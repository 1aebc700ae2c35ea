/*
 * Writes multipage TIFF with MPTiff and PDF with Pdf and PdfA, then reads the output back with
 * LibTiff.Net and PdfSharp. The checks cover page order, page-number tags, page sizes, image
 * filters and pixel values. Temporary files are deleted when each test ends.
 */
using System.Drawing;
using System.IO;
using BitMiracle.LibTiff.Classic;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using RalvaVio;
using Xunit;

/// <summary>Multipage TIFF and PDF.</summary>
public class DocumentTests
{
    /// <summary>
    /// Photo gives a colour page with an orange ellipse and a navy bar at a chosen dpi, which
    /// exercises the JPEG paths.
    /// </summary>
    static XImage Photo(int width, int height, int dpi) => new XImage(Pages.Draw(width, height, g =>
    {
        g.FillEllipse(Brushes.Orange, 5, 5, width - 10, height - 10);
        g.FillRectangle(Brushes.Navy, 0, height / 2, width / 3, 8);
    }, dpi));

    [Fact]
    public void MPTiff_writes_each_added_tiff_as_the_next_page()
    {
        XImage bw = Pages.Bw(Pages.Draw(80, 60, g => g.FillRectangle(Brushes.Black, 10, 10, 30, 20)));
        XImage photo = Photo(70, 50, 150);
        string bwFile = Path.GetTempFileName(), outFile = Path.GetTempFileName();
        bw.Save(bwFile, new EncodeTiff());
        byte[] tagged = Pages.MultipageTiff(9, Pages.Bw(Pages.Blank(30, 20, Color.White)));
        using (MPTiff tiff = new MPTiff(outFile, 4, 1))
        {
            // Pages are added from a file path or from a stream, each with its page number.
            tiff.Add(bwFile, 1);
            tiff.Add(new MemoryStream(photo.Save(new EncodeTiff { CompressionType = EncodeTiff.Compression.CompressionJpeg7 })), 2);
            // Both calls add the same tagged TIFF: true keeps its own tags (page 0 of 9), while
            // false writes page 4 of 4, as the expected arrays show.
            tiff.Add(new MemoryStream(tagged), 3, true);
            tiff.Add(new MemoryStream(tagged), 4, false);
        }
        using (Tiff t = Tiff.Open(outFile, "r"))
        {
            Assert.Equal(4, t.NumberOfDirectories());
            int[] widths = { 80, 70, 30, 30 }, pageTags = { 1, 2, 0, 4 }, totals = { 4, 4, 9, 4 };
            for (short i = 0; i < 4; i++)
            {
                // SetDirectory selects page i, and PAGENUMBER holds two values: the page and the
                // total.
                t.SetDirectory(i);
                Assert.Equal(widths[i], t.GetField(TiffTag.IMAGEWIDTH)[0].ToInt());
                Assert.Equal(pageTags[i], t.GetField(TiffTag.PAGENUMBER)[0].ToInt());
                Assert.Equal(totals[i], t.GetField(TiffTag.PAGENUMBER)[1].ToInt());
            }
        }
        Assert.Equal(4, new ImageInfo(outFile).NumberOfPages);
        // DecodeParam takes a zero-based page index, so 0 loads the first page.
        using (DecodeParam first = new DecodeParam(0))
            Assert.Equal(Pages.Dark(bw, new Rectangle(0, 0, 80, 60)), Pages.Dark(new XImage(outFile, first), new Rectangle(0, 0, 80, 60)));
        using (DecodeParam second = new DecodeParam(1))
        {
            // (35, 25) is the centre of the 70 by 50 photo, inside the ellipse; that page was
            // JPEG-compressed, so the checks use ranges rather than exact orange.
            Color centre = Pages.Pixels(new XImage(outFile, second))[25 * 70 + 35];
            Assert.InRange(centre.R, 230, 255);
            Assert.InRange(centre.G, 150, 180);
            Assert.InRange(centre.B, 0, 30);
        }
        File.Delete(bwFile);
        File.Delete(outFile);
    }

    /// <summary>
    /// Image returns the first image XObject of the page, dereferenced, or null if the page has
    /// none.
    /// </summary>
    static PdfDictionary Image(PdfPage page)
    {
        PdfDictionary xobjects = page.Resources.Elements.GetDictionary("/XObject");
        foreach (PdfItem item in xobjects.Elements.Values)
            return (PdfDictionary)((PdfSharp.Pdf.Advanced.PdfReference)item).Value;
        return null;
    }

    static string ImageFilter(PdfPage page) => Image(page).Elements["/Filter"].ToString();

    [Fact]
    public void Pdf_writes_each_added_image_as_a_page_of_its_size()
    {
        // 300 by 150 pixels at 300 dpi is 1 by 0.5 inch, or 72 by 36 points; 200 by 400 pixels at
        // 100 dpi is 144 by 288 points.
        XImage photo = Photo(300, 150, 300), bw = Pages.Bw(Pages.Draw(200, 400, g => g.FillRectangle(Brushes.Black, 20, 20, 50, 300), 100));
        MemoryStream ms = new MemoryStream();
        using (Pdf pdf = new Pdf(ms, 3))
        {
            pdf.Add(photo);
            pdf.Add(new XImage(bw.Save(new EncodeTiff())));   // white first in its palette, as fax TIFFs load
            // The new JpegQuality applies only to pages added after it.
            pdf.JpegQuality = 20;
            pdf.Add(new GrayscaleConvertor().Process(photo));
        }
        PdfDocument doc = PdfReader.Open(new MemoryStream(ms.ToArray()), PdfDocumentOpenMode.Import);
        Assert.Equal(3, doc.PageCount);
        Assert.Equal(72, doc.Pages[0].Width.Point, 3);
        Assert.Equal(36, doc.Pages[0].Height.Point, 3);
        Assert.Equal(144, doc.Pages[1].Width.Point, 3);
        Assert.Equal(288, doc.Pages[1].Height.Point, 3);
        // The colour page is JPEG-encoded (DCTDecode), while the 1-bit page uses another filter.
        Assert.Contains("DCTDecode", ImageFilter(doc.Pages[0]));
        Assert.DoesNotContain("DCTDecode", ImageFilter(doc.Pages[1]));
        PdfDictionary ink = Image(doc.Pages[1]);
        Assert.Equal("/DeviceGray", ink.Elements["/ColorSpace"].ToString());
        // With no Decode array, 1 bits mean white and 0 bits black.
        Assert.Null(ink.Elements["/Decode"]);
        Assert.True(ink.Stream.TryUncompress());
        Assert.Equal(0xFF, ink.Stream.Value[0]);                // white paper: 1
        // Rows of 200 pixels pack into 25 bytes; byte 3 of row 100 holds pixels 24 to 31, inside
        // the bar at x 20 to 69 and y 20 to 319.
        Assert.Equal(0x00, ink.Stream.Value[100 * 25 + 3]);     // the bar's pixels 24 to 31: 0
        Assert.Contains("DCTDecode", ImageFilter(doc.Pages[2]));

        // A Pdf created for zero pages throws.
        Assert.Throws<ImagingException>(() => { using (new Pdf(new MemoryStream(), 0)) { } });
        string file = Path.GetTempFileName();
        using (PdfA pdfa = new PdfA(file, 1))
            pdfa.Add(bw);
        Assert.Equal(1, PdfReader.Open(file, PdfDocumentOpenMode.Import).PageCount);
        File.Delete(file);
    }
}
