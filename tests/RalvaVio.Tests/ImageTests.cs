/*
 * Covers building an XImage from files, streams, byte arrays, raw pixel buffers, Bitmaps and
 * pinned native blocks, reading headers with ImageInfo, and Clone, ToBitmap and Save with each
 * Encode format. Colours is a 64 by 48, 300 dpi page with a red top-left quadrant and a blue
 * bottom-right quadrant on white. Most checks compare pixels through Pages.Pixels. Failures must
 * surface as ImagingException with a nonzero ErrorCode.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using RalvaVio;
using Xunit;

/// <summary>Loading, identifying, cutting and saving images.</summary>
public class ImageTests
{
    /// <summary>A PNG with its resolution, as the library writes it.</summary>
    static byte[] ColoursPng() => new XImage(Colours()).Save(new EncodePng());

    static Bitmap Colours() => Pages.Draw(64, 48, g =>
    {
        g.FillRectangle(Brushes.Red, 0, 0, 32, 24);
        g.FillRectangle(Brushes.Blue, 32, 24, 32, 24);
    }, 300);

    [Fact]
    public void Loads_a_file_a_stream_and_bytes()
    {
        byte[] png = ColoursPng();
        string file = Path.GetTempFileName();
        File.WriteAllBytes(file, png);
        // a gray PNG (colour type 0, 4 x 1: 0, 85, 170, 255), as scanners write them
        XImage gray = new XImage(Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAQAAAABCAAAAADcV1ARAAAADUlEQVR42mNgCF31HwADVwH/8jhg/wAAAABJRU5ErkJggg=="));
        Assert.Equal(8, gray.BitsPerSample);
        Assert.Equal(ColorModel.Palette, gray.ColorModel);
        // The gray PNG loads as an 8-bit palette image whose entries carry the stored gray levels.
        Assert.Equal(new[] { 0, 85, 170, 255 }, Pages.Pixels(gray).Select(c => (int)c.G));
        // The last load passes the format id 3 explicitly; it is accepted for this PNG, whereas id
        // 4 is rejected in a later test.
        foreach (XImage x in new[] { new XImage(file), new XImage(new MemoryStream(png)), new XImage(png), new XImage(new MemoryStream(png), 3) })
        {
            Assert.Equal(new Size(64, 48), x.Size);
            Assert.Equal(300, x.HorizontalResolution);
            Assert.Equal(300, x.VerticalResolution);
            Assert.Equal(24, x.BitsPerSample);
            Assert.Equal(ColorModel.Rgb, x.ColorModel);
            // Length covers the whole block, header plus 64 × 48 × 3 pixel bytes, so it exceeds
            // the pixel data.
            Assert.True(x.Length > 64 * 48 * 3);
            // The bottom-right pixel (63, 47) lies in the blue quadrant.
            Assert.Equal(Color.Blue.ToArgb(), Pages.Pixels(x)[47 * 64 + 63].ToArgb());
        }
        File.Delete(file);
    }

    [Fact]
    public void Loads_the_page_that_DecodeParam_names()
    {
        // The three pages are 40, 50 and 60 wide, and only the middle one is black, so width and
        // colour identify each page.
        XImage[] pages = { Pages.Bw(Pages.Blank(40, 30, Color.White)), Pages.Bw(Pages.Blank(50, 30, Color.Black)), Pages.Bw(Pages.Blank(60, 30, Color.White)) };
        byte[] tiff = Pages.MultipageTiff(3, pages);
        // Page indexes start at 0, so 1 selects the second page.
        using (DecodeParam second = new DecodeParam(1))
        {
            XImage x = new XImage(tiff, second);
            Assert.Equal(50, x.Width);
            Assert.Equal(1, x.BitsPerSample);
            Assert.Equal(ColorModel.Palette, x.ColorModel);
            Assert.Equal(Color.Black.ToArgb(), Pages.Pixels(x)[0].ToArgb());
            // PageNumber can be changed on the same DecodeParam between loads.
            second.PageNumber = 2;
            Assert.Equal(60, new XImage(new MemoryStream(tiff), second).Width);
            second.PageNumber = 3;
            // Index 3 is past the last of the three pages.
            Assert.NotEqual(0, Assert.Throws<ImagingException>(() => new XImage(tiff, second)).ErrorCode);
        }
    }

    [Fact]
    public void Undecodable_bytes_and_a_wrong_format_id_raise_ImagingException()
    {
        // 100 zero bytes match no image format.
        ImagingException e = Assert.Throws<ImagingException>(() => new XImage(new byte[100]));
        Assert.NotEqual(0, e.ErrorCode);
        Assert.NotEqual(0, Assert.Throws<ImagingException>(() => new XImage(new MemoryStream(Pages.Png(Colours())), 4)).ErrorCode);
        Assert.Throws<ImagingException>(() => new ImageInfo(new byte[100]));
        // the code survives serialization, as when the exception leaves another application domain
        MemoryStream serialized = new MemoryStream();
        // A BinaryFormatter round trip must preserve ErrorCode.
        new BinaryFormatter().Serialize(serialized, e);
        serialized.Position = 0;
        Assert.Equal(e.ErrorCode, ((ImagingException)new BinaryFormatter().Deserialize(serialized)).ErrorCode);
    }

    [Fact]
    public void Loads_raw_pixels_in_each_layout()
    {
        // A 9-pixel row takes 2 bytes; 0x80 sets only the high bit, which makes the first pixel
        // black and the rest white.
        XImage bw = new XImage(new byte[] { 0x80, 0x00 }, 9, 1, 100, 100, RawFormat.BlackWhite1);
        Assert.Equal(1, bw.BitsPerSample);
        Assert.Equal(new[] { 0, 255 }, Pages.Pixels(bw).Take(2).Select(c => (int)c.R));
        XImage gray = new XImage(new byte[] { 10, 200 }, 1, 2, 100, 100, RawFormat.Gray8);
        Assert.Equal(8, gray.BitsPerSample);
        Assert.Equal(new[] { 10, 200 }, Pages.Pixels(gray).Select(c => (int)c.G));
        // The same three bytes read as red in Rgb24 order and as blue in Bgr24 order.
        XImage rgb = new XImage(new byte[] { 255, 0, 0 }, 1, 1, 100, 100, RawFormat.Rgb24);
        XImage bgr = new XImage(new byte[] { 255, 0, 0 }, 1, 1, 100, 100, RawFormat.Bgr24);
        Assert.Equal(Color.Red.ToArgb(), Pages.Pixels(rgb)[0].ToArgb());
        Assert.Equal(Color.Blue.ToArgb(), Pages.Pixels(bgr)[0].ToArgb());
        // A 10 by 10 gray image needs 100 bytes, and 2 are too few.
        Assert.Throws<ImagingException>(() => new XImage(new byte[2], 10, 10, 100, 100, RawFormat.Gray8));
    }

    [Fact]
    public void Loads_a_bitmap_and_a_native_block()
    {
        XImage x = new XImage(Colours());
        Assert.Equal(300, x.HorizontalResolution);
        XImage zero = new XImage(new Bitmap(50, 40));   // 0 x 0 dpi under Mono
        XImage saved = new XImage(zero.Save(new EncodePng()));
        Assert.Equal(new Size(50, 40), saved.Size);
        // A bitmap with 0 dpi is saved and reloaded at 96.
        Assert.Equal(zero.HorizontalResolution > 0 ? zero.HorizontalResolution : 96, saved.HorizontalResolution);
        // Pinning keeps the array in place while its address is handed to the pointer
        // constructors.
        GCHandle pin = GCHandle.Alloc(x.InternalData, GCHandleType.Pinned);
        try
        {
            // One constructor reads the size from the block's header; the other is also given the
            // length.
            XImage copy = new XImage(pin.AddrOfPinnedObject());
            XImage sized = new XImage(pin.AddrOfPinnedObject(), x.Length);
            Assert.Equal(x.InternalData, copy.InternalData);
            Assert.Equal(x.InternalData, sized.InternalData);
        }
        finally
        {
            pin.Free();
        }
    }

    [Fact]
    public void ImageInfo_identifies_without_loading()
    {
        ImageInfo png = new ImageInfo(new MemoryStream(ColoursPng()));
        Assert.Equal(new Size(64, 48), png.Size);
        Assert.Equal(300, png.HorizontalResolution);
        // For an RGB PNG, ImageInfo reports 8 bits, per sample, whereas a loaded XImage reports
        // 24.
        Assert.Equal(8, png.BitsPerSample);
        Assert.Equal(1, png.NumberOfPages);
        XImage page = Pages.Bw(Pages.Blank(40, 30, Color.White, 150));
        byte[] tiff = Pages.MultipageTiff(5, page, page, page);
        string file = Path.GetTempFileName();
        File.WriteAllBytes(file, tiff);
        // Index 2 selects the third page.
        ImageInfo info = new ImageInfo(file, 2);
        Assert.Equal(40, info.Width);
        Assert.Equal(150, info.VerticalResolution);
        Assert.Equal(1, info.BitsPerSample);
        Assert.Equal("FAX4", info.CompressionDescriptor);
        Assert.Equal(3, info.NumberOfPages);
        Assert.Equal(2, new ImageInfo(tiff, 0, false, false).NumberOfPages);
        // Passing true reports 5, the total written into the page tags, rather than the 3 pages
        // present.
        Assert.Equal(5, new ImageInfo(tiff, 0, true).NumberOfPages);
        Assert.Throws<ImagingException>(() => new ImageInfo(tiff, 3));
        File.Delete(file);
        ImageInfo jp2 = new ImageInfo(new XImage(Colours()).Save(new EncodeJpeg2000(1)));
        Assert.Equal(new Size(64, 48), jp2.Size);
        Assert.Equal(8, jp2.BitsPerSample);
        Assert.Equal(1, jp2.NumberOfPages);
    }

    [Fact]
    public void Clone_cuts_a_region_and_ToBitmap_keeps_pixels_and_resolution()
    {
        XImage x = new XImage(Colours());
        // The region spans x 30 to 39 and y 20 to 27: (30, 20) is red, (39, 27) is blue, and the
        // top-right corner (39, 20) is white.
        XImage part = x.Clone(new Rectangle(30, 20, 10, 8));
        Assert.Equal(new Size(10, 8), part.Size);
        Color[] px = Pages.Pixels(part);
        Assert.Equal(Color.Red.ToArgb(), px[0].ToArgb());
        Assert.Equal(Color.Blue.ToArgb(), px[7 * 10 + 9].ToArgb());
        Assert.Equal(Color.White.ToArgb(), px[9].ToArgb());
        // 60 + 10 runs past the 64-pixel width.
        Assert.Throws<ImagingException>(() => x.Clone(60, 0, 10, 10));
        using (Bitmap b = part.ToBitmap())
        {
            Assert.Equal(300, b.HorizontalResolution);
            Assert.Equal(px.Select(c => c.ToArgb()), Pages.Pixels(b).Select(c => c.ToArgb()));
        }
    }

    [Fact]
    public void Lossless_formats_load_back_the_same_pixels()
    {
        // small is a 16 by 16 cut at (24, 16), straddling the colour boundaries.
        XImage colour = new XImage(Colours()), small = colour.Clone(24, 16, 16, 16);
        XImage bw = Pages.Bw(Pages.Draw(50, 20, g => g.FillRectangle(Brushes.Black, 5, 5, 13, 7)));
        EncodeTiff fax3 = new EncodeTiff { CompressionType = EncodeTiff.Compression.CompressionFax32 };
        EncodeTiff fax31 = new EncodeTiff { CompressionType = EncodeTiff.Compression.CompressionFax31 };
        // DIB output is loaded with id 6 given explicitly, while the other formats are loaded
        // without an id.
        foreach (var (image, format, id) in new (XImage, EncodeFormat, int)[] {
            (colour, new EncodeBmp(), 0), (colour, new EncodePng(), 0), (colour, new EncodeDib(), 6), (colour, new EncodeJpeg2000(1), 0), (small, new EncodeJpeg2000(1), 0),
            (bw, new EncodeBmp(), 0), (bw, new EncodePng(), 0), (bw, new EncodeTiff(), 0), (bw, fax3, 0), (bw, fax31, 0) })
        {
            MemoryStream ms = new MemoryStream();
            long length = image.Save(ms, format);
            // Save returns the number of bytes written to the stream.
            Assert.Equal(ms.Length, length);
            // The stream is rewound before loading.
            ms.Position = 0;
            XImage back = id == 0 ? new XImage(ms) : new XImage(ms, id);
            Assert.Equal(image.Size, back.Size);
            // the stand-in's JPEG 2000 files carry no resolution and load at 96 dpi
            Assert.Equal(format is EncodeJpeg2000 ? 96 : image.HorizontalResolution, back.HorizontalResolution);
            // Equal ARGB values on every pixel show the format lost nothing.
            Assert.Equal(Pages.Pixels(image).Select(c => c.ToArgb()), Pages.Pixels(back).Select(c => c.ToArgb()));
        }
        // The two fax compressions can be told apart by their descriptors.
        Assert.Equal("FAX3", new ImageInfo(bw.Save(fax3)).CompressionDescriptor);
        Assert.Equal("FAX31", new ImageInfo(bw.Save(fax31)).CompressionDescriptor);
    }

    [Fact]
    public void Lossy_formats_follow_their_parameter()
    {
        XImage photo = new XImage(Pages.Draw(120, 90, g =>
        {
            // Coloured diagonal lines give the photo detail, so file size depends on the quality
            // setting.
            for (int i = 0; i < 90; i += 3) g.DrawLine(new Pen(Color.FromArgb(i * 2, 255 - i, i)), 0, i, 120, 90 - i);
        }));
        Assert.True(photo.Save(new EncodeJpeg { Quality = 95 }).Length > photo.Save(new EncodeJpeg { Quality = 20 }).Length);
        // A larger JPEG 2000 parameter yields a larger file than the default.
        Assert.True(photo.Save(new EncodeJpeg2000(50)).Length > photo.Save(new EncodeJpeg2000()).Length);
        EncodeTiff jpeg = new EncodeTiff { CompressionType = EncodeTiff.Compression.CompressionJpeg7 };
        string file = Path.GetTempFileName();
        Assert.True(photo.Save(file, jpeg) > 0);
        ImageInfo info = new ImageInfo(file);
        Assert.Equal("JPEG7", info.CompressionDescriptor);
        Assert.Equal(24, new XImage(file).BitsPerSample);
        File.Delete(file);
        // A default EncodeTiff rejects this 24-bit photo, and JPEG compression rejects a 1-bit
        // page.
        Assert.NotEqual(0, Assert.Throws<ImagingException>(() => photo.Save(new EncodeTiff())).ErrorCode);
        Assert.Throws<ImagingException>(() => Pages.Bw(Pages.Blank(8, 8, Color.White)).Save(jpeg));
    }
}
