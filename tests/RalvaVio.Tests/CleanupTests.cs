/*
 * Checks the cleanup filters by drawing small pages with Pages.Draw, turning most of them into
 * 1-bit images with Pages.Bw, running Process or ProcessInPlace and counting dark pixels with
 * Pages.Dark inside chosen rectangles. Each test builds one filter in a using block and changes a
 * single property between calls, so the same instance is reused with different settings. Sharpness
 * scores how tightly dark pixels gather in rows, which lets a deskewed page be compared with one
 * drawn level.
 */
using System.Drawing;
using System.Linq;
using RalvaVio;
using Xunit;

/// <summary>Deskew, line removal, black border, cleaning, crop and segmentation.</summary>
public class CleanupTests
{
    /// <summary>How sharply the dark pixels gather in rows: the sum of the squared row counts.</summary>
    static double Sharpness(XImage x)
    {
        // A pixel counts as dark when its red value is under 128.
        Color[] px = Pages.Pixels(x);
        // Squaring each row's count rewards concentration: 40 dark pixels in one row score 1600,
        // but spread over two rows of 20 they score 800, so straight text lines score higher than
        // tilted ones.
        return Enumerable.Range(0, x.Height).Sum(y => { double n = Enumerable.Range(0, x.Width).Count(i => px[y * x.Width + i].R < 128); return n * n; });
    }

    [Fact]
    public void Deskew_levels_skewed_text_lines()
    {
        // The level page holds the same text unrotated and serves as the yardstick for the skewed
        // one.
        XImage level = Pages.Bw(Pages.Draw(400, 300, g => Pages.Text(g, 400, 6, 40)));
        XImage skewed = Pages.Bw(Pages.Draw(400, 300, g =>
        {
            // Rotating 3 degrees about the page centre (200, 150) keeps the text on the page.
            g.TranslateTransform(200, 150);
            g.RotateTransform(3);
            g.TranslateTransform(-200, -150);
            Pages.Text(g, 400, 6, 40);
        }));
        using (Deskew deskew = new Deskew { MaxAngle = 5 })
        {
            XImage result = deskew.Process(skewed);
            Assert.Equal(skewed.Size, result.Size);
            Assert.True(Sharpness(result) > 0.9 * Sharpness(level));
            // This check proves the 3 degree skew really lowers the score, so the previous check
            // means something.
            Assert.True(Sharpness(skewed) < 0.6 * Sharpness(level));
            // With MaxAngle 1, below the 3 degree skew, the filter is expected to leave the page
            // clearly worse than level.
            deskew.MaxAngle = 1;
            Assert.True(Sharpness(deskew.Process(skewed)) < 0.8 * Sharpness(level));
        }
    }

    [Fact]
    public void RemoveLinesFilter_removes_long_lines_only()
    {
        XImage page = Pages.Bw(Pages.Draw(300, 200, g =>
        {
            // A 250 long horizontal line, a 150 long vertical line, and a 60 by 20 block whose
            // longest side stays under MinLength 100.
            g.FillRectangle(Brushes.Black, 10, 10, 250, 2);
            g.FillRectangle(Brushes.Black, 280, 20, 2, 150);
            g.FillRectangle(Brushes.Black, 50, 100, 60, 20);
        }));
        using (RemoveLinesFilter filter = new RemoveLinesFilter { MinLength = 100 })
        {
            XImage result = filter.Process(page);
            // The top band held the horizontal line and the right band the vertical one; the block
            // must stay whole at 1200 pixels.
            Assert.Equal(0, Pages.Dark(result, new Rectangle(0, 0, 300, 15)));
            Assert.Equal(0, Pages.Dark(result, new Rectangle(270, 0, 30, 200)));
            Assert.Equal(60 * 20, Pages.Dark(result, new Rectangle(0, 15, 270, 185)));
            // At 300, longer than either line, nothing is removed and the dark count matches the
            // input.
            filter.MinLength = 300;
            Assert.Equal(Pages.Dark(page, new Rectangle(0, 0, 300, 200)), Pages.Dark(filter.Process(page), new Rectangle(0, 0, 300, 200)));
        }
    }

    [Fact]
    public void BlackBorderFilter_whitens_the_border_and_keeps_the_content()
    {
        // The page is not passed through Pages.Bw, so it stays 24-bit, and the result must keep
        // that depth.
        XImage page = new XImage(Pages.Draw(200, 150, g =>
        {
            g.FillRectangle(Brushes.Black, 0, 0, 200, 12);
            g.FillRectangle(Brushes.Black, 0, 0, 8, 150);
            g.FillRectangle(Brushes.Black, 60, 60, 30, 20);
        }));
        using (BlackBorderFilter filter = new BlackBorderFilter())
        {
            XImage result = filter.Process(page);
            Assert.Equal(24, result.BitsPerSample);
            // The only dark pixels left anywhere are the 30 by 20 content block, in its original
            // place.
            Assert.Equal(30 * 20, Pages.Dark(result, new Rectangle(0, 0, 200, 150)));
            Assert.Equal(30 * 20, Pages.Dark(result, new Rectangle(60, 60, 30, 20)));
        }
    }

    [Fact]
    public void CleanFilter_removes_specks_as_BW_says_and_filters_colour()
    {
        XImage page = Pages.Bw(Pages.Draw(100, 60, g =>
        {
            // The page holds a 1-pixel speck, a 2 by 2 speck, and a 30 by 30 block with a 1-pixel
            // white hole.
            g.FillRectangle(Brushes.Black, 5, 5, 1, 1);
            g.FillRectangle(Brushes.Black, 90, 50, 2, 2);
            g.FillRectangle(Brushes.Black, 40, 20, 30, 30);
            g.FillRectangle(Brushes.White, 50, 30, 1, 1);
        }));
        Rectangle all = new Rectangle(0, 0, 100, 60), block = new Rectangle(40, 20, 30, 30);
        using (CleanFilter clean = new CleanFilter())
        {
            XImage black = clean.Process(page);
            // By default the black specks go and the hole stays: 900 - 1 = 899.
            Assert.Equal(899, Pages.Dark(black, all));
            clean.BW = CleanFilter.FilterBW.FilterBWWhite;
            XImage white = clean.Process(page);
            // FilterBWWhite fills the hole (900) and keeps both specks (1 + 4 = 5).
            Assert.Equal(900 + 5, Pages.Dark(white, all));
            Assert.Equal(900, Pages.Dark(white, block));
            clean.BW = CleanFilter.FilterBW.FilterBWWhiteBlack;
            // FilterBWWhiteBlack does both, leaving just the solid block.
            Assert.Equal(900, Pages.Dark(clean.Process(page), all));

            // On a colour page the single white pixel in the red field is cleaned as well, so
            // every pixel comes out red.
            XImage colour = new XImage(Pages.Draw(20, 20, g => { g.Clear(Color.Red); g.FillRectangle(Brushes.White, 10, 10, 1, 1); }));
            Assert.All(Pages.Pixels(clean.Process(colour)), c => Assert.Equal(Color.Red.ToArgb(), c.ToArgb()));
        }
    }

    [Fact]
    public void CropFilter_cuts_rows_and_columns_under_MinWeight()
    {
        XImage page = Pages.Bw(Pages.Draw(200, 100, g =>
        {
            // The page holds a 40 by 20 block at (50, 30) and a lone pixel at (10, 10).
            g.FillRectangle(Brushes.Black, 50, 30, 40, 20);
            g.FillRectangle(Brushes.Black, 10, 10, 1, 1);
        }));
        using (CropFilter crop = new CropFilter())
        {
            XImage loose = crop.Process(page);
            // By default the lone pixel is kept, so the crop spans x 10 to 89 and y 10 to 49: 80
            // by 40.
            Assert.Equal(new Size(80, 40), loose.Size);
            // With MinWeight 2, rows and columns holding one dark pixel are cut away, leaving only
            // the block; ProcessInPlace replaces page itself.
            crop.MinWeight = 2;
            crop.ProcessInPlace(page);
            Assert.Equal(new Size(40, 20), page.Size);
            Assert.Equal(800, Pages.Dark(page, new Rectangle(0, 0, 40, 20)));
        }
    }

    [Fact]
    public void Segmentation_binarizes_on_the_histogram_of_its_channel()
    {
        XImage gray = new XImage(Pages.Draw(40, 20, g =>
        {
            // The page has two gray levels, 60 and 200, giving a two-peaked histogram.
            g.FillRectangle(new SolidBrush(Color.FromArgb(60, 60, 60)), 0, 0, 20, 20);
            g.FillRectangle(new SolidBrush(Color.FromArgb(200, 200, 200)), 20, 0, 20, 20);
        }));
        XImage redOnBlue = new XImage(Pages.Draw(40, 20, g => { g.Clear(Color.Blue); g.FillRectangle(Brushes.Red, 0, 0, 10, 20); }));
        using (Segmentation segmentation = new Segmentation())
        {
            XImage bw = segmentation.Process(gray);
            Assert.Equal(1, bw.BitsPerSample);
            // The darker half turns black and the lighter half white, so all 400 dark pixels lie
            // in the left half.
            Assert.Equal(400, Pages.Dark(bw, new Rectangle(0, 0, 20, 20)));
            Assert.Equal(400, Pages.Dark(bw, new Rectangle(0, 0, 40, 20)));
            segmentation.Method = Segmentation.Methods.RedHist;
            // On the red channel the blue area (R = 0) turns dark: 30 × 20 = 600 pixels in x 10 to
            // 39.
            Assert.Equal(600, Pages.Dark(segmentation.Process(redOnBlue), new Rectangle(10, 0, 30, 20)));
            segmentation.Method = Segmentation.Methods.BlueHist;
            // On the blue channel only the red bar (B = 0) turns dark: 10 × 20 = 200.
            Assert.Equal(200, Pages.Dark(segmentation.Process(redOnBlue), new Rectangle(0, 0, 40, 20)));
        }
    }
}
