/*
 * Helpers that build test pages with System.Drawing and read their pixels back. Blank and Draw
 * make 24-bit bitmaps at a chosen resolution, and Text paints rows of word-like black blocks onto
 * them. Bw packs a bitmap into a 1-bit XImage, and MultipageTiff encodes XImage pages into one
 * TIFF through MPTiff. Pixels turns either a Bitmap or an XImage into a flat, row-major Color
 * array, and Dark uses that array to count pixels inside a rectangle.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using RalvaVio;

/// <summary>Test pages drawn in code, and ways to read pixels back.</summary>
static class Pages
{
    public static Bitmap Blank(int width, int height, Color color, float dpi = 200)
    {
        // The format is fixed at 24-bit RGB, so every page starts without an alpha channel,
        // whatever the caller draws on it.
        Bitmap b = new Bitmap(width, height, PixelFormat.Format24bppRgb);
        // Setting the resolution here means an XImage built from the bitmap can report it; the
        // default of 200 matches the dpi that the patch code sizes in the tests assume.
        b.SetResolution(dpi, dpi);
        using (Graphics g = Graphics.FromImage(b)) g.Clear(color);
        return b;
    }

    public static Bitmap Draw(int width, int height, Action<Graphics> draw, float dpi = 200)
    {
        Bitmap b = Blank(width, height, Color.White, dpi);
        using (Graphics g = Graphics.FromImage(b)) draw(g);
        return b;
    }

    /// <summary>Lines of word-like blocks, each line 40 pixels below the last.</summary>
    public static void Text(Graphics g, int width, int lines, int top = 30)
    {
        // Blocks are 14 high and 24 + x % 7 wide (24 to 30), stepping 36 from x = 20 while x + 30
        // < width; for a width of 800 that gives 21 blocks per line, the last at x = 740.
        for (int i = 0; i < lines; i++)
            for (int x = 20; x + 30 < width; x += 36)
                g.FillRectangle(Brushes.Black, x, top + i * 40, 24 + x % 7, 14);
    }

    /// <summary>A 1-bit image of the bitmap (dark pixels black), through RawFormat.BlackWhite1.</summary>
    public static XImage Bw(Bitmap b)
    {
        // Each row is padded up to whole bytes: a width of 10 gives a stride of 2.
        int stride = (b.Width + 7) / 8;
        byte[] raw = new byte[stride * b.Height];
        Color[] px = Pixels(b);
        // Pixels are packed most significant bit first. For width 10 and i = 13, the pixel is in
        // row 1 at x = 3, goes to byte 1 * 2 + 0 = 2, and sets bit 0x80 >> 3 = 0x10.
        for (int i = 0; i < px.Length; i++)
            if (px[i].R < 128) raw[i / b.Width * stride + i % b.Width / 8] |= (byte)(0x80 >> (i % b.Width % 8));
        return new XImage(raw, b.Width, b.Height, (int)b.HorizontalResolution, (int)b.VerticalResolution, RawFormat.BlackWhite1);
    }

    public static Color[] Pixels(Bitmap b)
    {
        Color[] c = new Color[b.Width * b.Height];
        // The source is redrawn into 32-bit ARGB so one copy loop reads any input format the same
        // way.
        using (Bitmap rgb = new Bitmap(b.Width, b.Height, PixelFormat.Format32bppArgb))
        {
            // The explicit width and height keep GDI+ from rescaling the image by its resolution,
            // which DrawImage with only a position would do.
            using (Graphics g = Graphics.FromImage(rgb)) g.DrawImage(b, 0, 0, b.Width, b.Height);
            BitmapData d = rgb.LockBits(new Rectangle(0, 0, b.Width, b.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            int[] v = new int[b.Width * b.Height];
            // Rows are copied one at a time from Scan0 + y * Stride, so any row padding in the
            // locked data never reaches v.
            for (int y = 0; y < b.Height; y++) Marshal.Copy(d.Scan0 + y * d.Stride, v, y * b.Width, b.Width);
            rgb.UnlockBits(d);
            for (int i = 0; i < v.Length; i++) c[i] = Color.FromArgb(v[i]);
        }
        return c;
    }

    public static Color[] Pixels(XImage x)
    {
        // Goes through a temporary bitmap from ToBitmap, which is disposed once its pixels are
        // copied.
        using (Bitmap b = x.ToBitmap()) return Pixels(b);
    }

    /// <summary>Dark pixels (red under 128) of the image.</summary>
    public static int Dark(XImage x, Rectangle r)
    {
        Color[] px = Pixels(x);
        int n = 0;
        for (int y = r.Top; y < r.Bottom; y++)
            for (int i = r.Left; i < r.Right; i++)
                if (px[y * x.Width + i].R < 128) n++;
        return n;
    }

    public static byte[] Png(Bitmap b)
    {
        MemoryStream ms = new MemoryStream();
        b.Save(ms, ImageFormat.Png);
        return ms.ToArray();
    }

    /// <summary>A TIFF of the pages (fax 4), written by MPTiff with pagesTag as the page count.</summary>
    public static byte[] MultipageTiff(uint pagesTag, params XImage[] pages)
    {
        MemoryStream ms = new MemoryStream();
        using (MPTiff tiff = new MPTiff(ms, pagesTag, 1))
        using (EncodeTiff fax4 = new EncodeTiff())
            for (int i = 0; i < pages.Length; i++)
                tiff.Add(new MemoryStream(pages[i].Save(fax4)), (uint)i);
        // The bytes are taken after both using blocks have closed, so whatever the TIFF writer
        // emits when it is disposed is included; MemoryStream.ToArray still works after the stream
        // is closed.
        return ms.ToArray();
    }
}
