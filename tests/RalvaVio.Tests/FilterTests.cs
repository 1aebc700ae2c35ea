/*
 * Tests the geometry and colour filters on generated pages. Block is a 100 by 80 1-bit page with a
 * 40 by 20 black block at (20, 40); Solid is a 16 by 12 colour fill. Checks cover size,
 * resolution, bit depth, palette and dark pixel counts after Process. The last test shows Process
 * leaves its input untouched while ProcessInPlace replaces it.
 */
using System.Drawing;
using System.Linq;
using RalvaVio;
using Xunit;
using static RalvaVio.Zoom.ZoomInterpolation;

/// <summary>Zoom, Resample, Rotate and the colour conversions.</summary>
public class FilterTests
{
    static XImage Block(int dpi) => Pages.Bw(Pages.Draw(100, 80, g => g.FillRectangle(Brushes.Black, 20, 40, 40, 20), dpi));

    static XImage Solid(int r, int g, int b) => new XImage(Pages.Blank(16, 12, Color.FromArgb(r, g, b)));

    [Fact]
    public void Zoom_scales_by_its_factors()
    {
        // Factor 0.5 turns 100 by 80 into 50 by 40 and 300 dpi into 150, and moves the block to 20
        // by 10 at (10, 20).
        XImage half = new Zoom(0.5).Process(Block(300));
        Assert.Equal(new Size(50, 40), half.Size);
        Assert.Equal(1, half.BitsPerSample);
        Assert.Equal(150, half.HorizontalResolution);
        Assert.Equal(20 * 10, Pages.Dark(half, new Rectangle(10, 20, 20, 10)));
        // The count over the whole page equals the block's, so no dark pixels appear elsewhere.
        Assert.Equal(20 * 10, Pages.Dark(half, new Rectangle(0, 0, 50, 40)));

        // 20 by 10 scaled by 1.5 is 30 by 15, and bicubic zoom of a colour page keeps 24 bits.
        XImage colour = new Zoom(1.5, InterpolationBicubic).Process(new XImage(Pages.Blank(20, 10, Color.Green)));
        Assert.Equal(new Size(30, 15), colour.Size);
        Assert.Equal(24, colour.BitsPerSample);

        // With both divisors 0, ZoomX and ZoomY act as the exact output size, as the check shows.
        Zoom size = new Zoom(1.0) { ZoomX = 33, ZoomY = 21, ZoomDivX = 0, ZoomDivY = 0 };
        Assert.Equal(new Size(33, 21), size.Process(Block(300)).Size);
    }

    [Fact]
    public void Smooth_zoom_of_a_1_bit_image_gives_gray()
    {
        // 80 bytes make 40 rows of 2 bytes, and 0xAA alternates pixels, giving a 16-pixel-wide
        // checker pattern.
        byte[] checker = Enumerable.Repeat((byte)0xAA, 2 * 40).ToArray();
        XImage bw = new XImage(checker, 16, 40, 200, 200, RawFormat.BlackWhite1);
        // The second Zoom is built from the first, so the copy must behave the same.
        foreach (Zoom zoom in new[] { new Zoom(0.5, InterpolationBilinear), new Zoom(new Zoom(0.5, InterpolationBilinear)) })
        {
            XImage gray = zoom.Process(bw);
            Assert.Equal(8, gray.BitsPerSample);
            Assert.Equal(ColorModel.Palette, gray.ColorModel);
            // The 4 by 16 region at (2, 2) avoids the edges; smoothing turns the checker into
            // grays between 60 and 195.
            Assert.All(Pages.Pixels(gray.Clone(2, 2, 4, 16)), c => Assert.InRange(c.R, 60, 195));
        }
    }

    [Fact]
    public void Resample_reaches_the_dpi_asked_for()
    {
        // Each page, 1-bit and colour, is resampled with equal and with unequal target
        // resolutions.
        foreach (XImage page in new[] { Block(300), new XImage(Pages.Blank(100, 80, Color.Red, 300)) })
            foreach (Resample resample in new[] { new Resample(150), new Resample(150, 100, InterpolationBilinear) })
            {
                XImage x = resample.Process(page);
                Assert.Equal(50, x.Width);
                Assert.Equal(150, x.HorizontalResolution);
                // 80 rows at 300 dpi become 80 × 100 / 300 = 26.67, kept as 26, at 100 dpi, or 40
                // at 150 dpi.
                Assert.Equal(resample.VerticalResolution == 100 ? 26 : 40, x.Height);
                Assert.Equal(resample.VerticalResolution, x.VerticalResolution);
            }
    }

    [Fact]
    public void Rotate_turns_clockwise()
    {
        // A navy 3 by 2 mark sits in the top-left corner.
        XImage colour = new XImage(Pages.Draw(30, 20, g => g.FillRectangle(Brushes.Navy, 0, 0, 3, 2), 300));
        foreach (XImage x in new[] { colour, Pages.Bw(Pages.Draw(30, 20, g => g.FillRectangle(Brushes.Black, 0, 0, 3, 2))) })
        {
            XImage r90 = new Rotate { Angle = 90 }.Process(x), r180 = new Rotate { Angle = 180 }.Process(x), r270 = new Rotate { Angle = -90 }.Process(x);
            // Clockwise 90 moves the mark to x 18 to 19, y 0 to 2; 180 moves it to the
            // bottom-right corner; -90 moves it to the bottom-left.
            Assert.Equal(new Size(20, 30), r90.Size);
            Assert.Equal(6, Pages.Dark(r90, new Rectangle(18, 0, 2, 3)));
            Assert.Equal(6, Pages.Dark(r180, new Rectangle(27, 18, 3, 2)));
            Assert.Equal(6, Pages.Dark(r270, new Rectangle(0, 27, 2, 3)));
        }
        foreach (int bits in new[] { 1, 8, 24 })
        {
            // A quarter turn of a 200 by 100 dpi image must swap the two resolutions, at each bit
            // depth.
            XImage square = new Rotate { Angle = 270 }.Process(new XImage(20, 20, 200, 100, bits, bits == 24 ? ColorModel.Rgb : ColorModel.Palette));
            Assert.Equal(100, square.HorizontalResolution);
            Assert.Equal(200, square.VerticalResolution);
        }
        // A one-pixel line runs across the centre row 30 of a 61 by 61 page.
        XImage line = Pages.Bw(Pages.Draw(61, 61, g => g.FillRectangle(Brushes.Black, 0, 30, 61, 1)));
        // At 30 degrees the size stays the same and the turn is about the centre, so (30, 30)
        // stays dark, the left part of row 30 clears, and the right half drops: at x 45, 15 × sin
        // 30° = 7.5 rows lower.
        XImage turned = new Rotate { Angle = 30 }.Process(line);
        Assert.Equal(new Size(61, 61), turned.Size);
        Assert.Equal(0, Pages.Dark(turned, new Rectangle(0, 30, 20, 1)));
        Assert.Equal(1, Pages.Dark(turned, new Rectangle(30, 30, 1, 1)));
        Assert.True(Pages.Dark(turned, new Rectangle(40, 35, 12, 7)) > 5);
    }

    [Fact]
    public void Grayscale_uses_luminance()
    {
        // Luminance weights red by 0.299, and 0.299 × 255 = 76.2 becomes 76.
        XImage gray = new GrayscaleConvertor().Process(Solid(255, 0, 0));
        Assert.Equal(8, gray.BitsPerSample);
        Assert.Equal(ColorModel.Palette, gray.ColorModel);
        Assert.Equal(Color.FromArgb(76, 76, 76).ToArgb(), Pages.Pixels(gray)[0].ToArgb());
    }

    [Fact]
    public void ColorDepthConvertor_changes_depth_with_the_palette_and_dithering_asked_for()
    {
        // The fixed palette contains pure red, so converting to 8 bits and back to 24 returns it
        // unchanged.
        ColorDepthConvertor to8 = new ColorDepthConvertor { BitsPerPixel = 8, PaletteMode = ColorDepthConvertor.PaletteType.PaletteFixed };
        XImage red = to8.Process(Solid(255, 0, 0));
        Assert.Equal(8, red.BitsPerSample);
        Assert.Equal(Color.Red.ToArgb(), Pages.Pixels(red)[0].ToArgb());
        Assert.Equal(Color.Red.ToArgb(), Pages.Pixels(new ColorDepthConvertor { BitsPerPixel = 24 }.Process(red))[0].ToArgb());

        // This colour is not in the fixed palette, but an optimized palette built from the image
        // reproduces it within 4 per channel.
        Color odd = Color.FromArgb(10, 130, 200);
        Color fixedColour = Pages.Pixels(to8.Process(Solid(10, 130, 200)))[0];
        to8.PaletteMode = ColorDepthConvertor.PaletteType.PaletteOptimized;
        Color optimized = Pages.Pixels(to8.Process(Solid(10, 130, 200)))[0];
        Assert.NotEqual(odd.ToArgb(), fixedColour.ToArgb());
        Assert.InRange(optimized.R, 6, 14);
        Assert.InRange(optimized.G, 126, 134);
        Assert.InRange(optimized.B, 196, 204);

        to8.PaletteMode = ColorDepthConvertor.PaletteType.PaletteFixed;
        foreach (var mode in new[] { ColorDepthConvertor.DitheringType.DitheringNearestColor, ColorDepthConvertor.DitheringType.DitheringOrdered, ColorDepthConvertor.DitheringType.DitheringTextGood })
        {
            to8.DitheringMode = mode;
            Color[] px = Pages.Pixels(to8.Process(Solid(10, 130, 200)));
            // Nearest-colour mapping fills the page with one colour; the dithering modes mix at
            // least two, and Min caps the count at 2.
            Assert.Equal(mode == ColorDepthConvertor.DitheringType.DitheringNearestColor ? 1 : 2, System.Math.Min(2, px.Distinct().Count()));
            if (mode != ColorDepthConvertor.DitheringType.DitheringNearestColor)
                Assert.InRange(px.Average(c => c.G), 120, 140);
        }
    }

    [Fact]
    public void Process_keeps_the_input_and_ProcessInPlace_replaces_it()
    {
        XImage x = Block(200);
        // A copy is taken because InternalData is compared again after Process.
        byte[] before = (byte[])x.InternalData.Clone();
        XImage turned = new Rotate { Angle = 90 }.Process(x);
        Assert.Equal(before, x.InternalData);
        new Rotate { Angle = 90 }.ProcessInPlace(x);
        Assert.Equal(turned.InternalData, x.InternalData);
        Assert.Equal(new Size(80, 100), x.Size);
    }
}
