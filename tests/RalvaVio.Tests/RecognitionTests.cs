/*
 * xUnit tests that draw pages with ZXing barcodes, hand-built patch codes and blank or noisy
 * paper, then check what Barcodes, Patchcodes and Blank recognize. Each recognizer object is
 * reused across several Recognize calls. Types, rectangles and orientations added earlier stay in
 * effect, while the results of one call replace those of the call before. Expected locations
 * follow from the pixel positions the page builders draw at.
 */
using System;
using System.Drawing;
using RalvaVio;
using Xunit;
using ZXing;

/// <summary>Barcodes, patch codes and blank pages.</summary>
public class RecognitionTests
{
    /// <summary>
    /// PureBarcode leaves out the human-readable text, so only bars sit inside the requested 300 by
    /// 80 area with its 10-pixel margin.
    /// </summary>
    static Bitmap Code(BarcodeFormat format, string text) =>
        new BarcodeWriter { Format = format, Options = new ZXing.Common.EncodingOptions { Width = 300, Height = 80, PureBarcode = true, Margin = 10 } }.Write(text);

    /// <summary>Code 128 at (50, 50), EAN-13 at (400, 300), Code 39 with a wrong check digit at (50, 400).</summary>
    static XImage BarcodePage() => new XImage(Pages.Draw(800, 600, g =>
    {
        g.DrawImage(Code(BarcodeFormat.CODE_128, "HELLO-128"), 50, 50);
        g.DrawImage(Code(BarcodeFormat.EAN_13, "5901234123457"), 400, 300);
        g.DrawImage(Code(BarcodeFormat.CODE_39, "ABC1"), 50, 400);
    }));

    /// <summary>
    /// Selects result i, then packs type, orientation, result and text into one string so a single
    /// assertion checks all four.
    /// </summary>
    static string Found(Barcodes b, int i)
    {
        b.SetActiveBarcode(i);
        return $"{b.Type} {b.Orientation} {b.Result} {b.Text}";
    }

    [Fact]
    public void Barcodes_reads_the_types_asked_for_with_their_locations()
    {
        XImage page = BarcodePage();
        Barcodes all = new Barcodes();
        all.Recognize(page);
        // With no AddType call, all three symbologies on the page are expected.
        Assert.Equal(3, all.Count);
        Barcodes two = new Barcodes();
        two.AddType(Barcodes.BCType.Type128);
        two.AddType(Barcodes.BCType.TypeEan13);
        two.Recognize(page);
        Assert.Equal(2, two.Count);
        // Results are matched by type rather than by index, so the test does not depend on the
        // order in which the codes are reported.
        for (int i = 0; i < 2; i++)
        {
            two.SetActiveBarcode(i);
            Rectangle expected = two.Type == Barcodes.BCType.Type128 ? new Rectangle(50, 50, 300, 80) : new Rectangle(400, 300, 300, 80);
            // Besides lying inside the drawn area, the location must be wider than 100 and taller
            // than 60, so it has to cover most of the bars.
            Assert.True(expected.Contains(two.Location) && two.Location.Width > 100 && two.Location.Height > 60, two.Location.ToString());
            Assert.Equal(two.Type == Barcodes.BCType.Type128 ? "Type128 Left2Right OK HELLO-128" : "TypeEan13 Left2Right OK 5901234123457", Found(two, i));
        }

        Barcodes turned = new Barcodes(Barcodes.Orientations.All);
        turned.AddType(Barcodes.BCType.TypeEan13);
        turned.Recognize(new Rotate { Angle = 90 }.Process(page));
        Assert.Equal("TypeEan13 Up2Down OK 5901234123457", Found(turned, 0));
        // The expected area is the EAN block (400..700, 300..380) turned a quarter turn on the
        // 600-wide rotated page: x = 600 - y gives 220..300, and y = x gives 400..700.
        Assert.True(new Rectangle(220, 400, 80, 300).Contains(turned.Location));
        turned.Recognize(new Rotate { Angle = 270 }.Process(page));
        Assert.Equal("TypeEan13 Down2Up OK 5901234123457", Found(turned, 0));
        // Narrowing the search to one orientation after the fact makes the rotated code invisible.
        turned.SearchOrientation = Barcodes.Orientations.Left2Right;
        turned.Recognize(new Rotate { Angle = 90 }.Process(page));
        Assert.Equal(0, turned.Count);
    }

    [Fact]
    public void Barcodes_checks_and_removes_check_digits_and_keeps_to_rectangles()
    {
        XImage page = BarcodePage();
        Barcodes code39 = new Barcodes();
        code39.AddType(Barcodes.BCType.Type39Standard, Barcodes.Flags.CheckSum | Barcodes.Flags.RemoveCheckSum);
        code39.Recognize(page);
        // With CheckSum and RemoveCheckSum, the Code 39 value is reported as CheckSumFailed and
        // its last character is still stripped.
        Assert.Equal("Type39Standard Left2Right CheckSumFailed ABC", Found(code39, 0));
        Barcodes ean = new Barcodes();
        ean.AddType(Barcodes.BCType.TypeEan13, Barcodes.Flags.CheckSum | Barcodes.Flags.RemoveCheckSum);
        ean.Recognize(page);
        // The EAN-13 check digit passes, and removing it drops the final 7.
        Assert.Equal("TypeEan13 Left2Right OK 590123412345", Found(ean, 0));

        Barcodes inside = new Barcodes();
        // This area, 380..720 by 280..400, encloses only the EAN-13 code at 400..700 by 300..380.
        inside.AddRectangle(new Rectangle(380, 280, 340, 120));
        inside.Recognize(page);
        Assert.Equal("TypeEan13 Left2Right OK 5901234123457", Found(inside, 0));
        Assert.Equal(1, inside.Count);
        inside.SearchInside = false;
        // With SearchInside off, the rectangle no longer limits the search and all three codes are
        // expected again.
        inside.Recognize(page);
        Assert.Equal(3, inside.Count);
        inside.Recognize(new XImage(Pages.Blank(300, 200, Color.White)));
        // A blank page yields zero, so results from the previous call are not carried over.
        Assert.Equal(0, inside.Count);
    }

    /// <summary>At 200 dpi: Patch 2 (WNNW) upright at (100, 100), Patch T (NWNW) lying at (300, 600).</summary>
    static XImage PatchPage() => new XImage(Pages.Draw(1000, 1000, g =>
    {
        int x = 100, y = 600;
        // Wide bars are 40 pixels and narrow ones 16, with 16-pixel gaps: bars at x 100, 156, 188
        // and 220 end at 260, which gives the 160-wide location checked below.
        foreach (int w in new[] { 40, 16, 16, 40 }) { g.FillRectangle(Brushes.Black, x, 100, w, 300); x += w + 16; }
        // The same widths run downward from y = 600, so the horizontal bars span 600..760, a
        // height of 160.
        foreach (int w in new[] { 16, 40, 16, 40 }) { g.FillRectangle(Brushes.Black, 300, y, 400, w); y += w + 16; }
        // Three lines of text at y = 850 and below give the recognizer marks that are not patch
        // codes.
        Pages.Text(g, 1000, 3, 850);
    }));

    [Fact]
    public void Patchcodes_finds_patch_types_in_their_orientation()
    {
        XImage page = PatchPage();
        Patchcodes all = new Patchcodes();
        all.Recognize(page);
        Assert.Equal(2, all.Count);
        all.SetActivePatchcode(1);
        Assert.Equal(Patchcodes.PCType.TypeT, all.Type);
        Assert.Equal(Patchcodes.Orientations.Up2Down, all.Orientation);
        Assert.Equal(Patchcodes.Results.OK, all.Result);
        Assert.Equal(new Rectangle(300, 600, 400, 160), all.Location);
        all.SetActivePatchcode(0);
        Assert.Equal(Patchcodes.PCType.TypeII, all.Type);
        Assert.Equal(Patchcodes.Orientations.Left2Right, all.Orientation);
        Assert.Equal(new Rectangle(100, 100, 160, 300), all.Location);

        Patchcodes some = new Patchcodes(Patchcodes.Orientations.Up2Down);
        some.Recognize(page);
        // Searching only Up2Down finds just the lying Patch T.
        Assert.Equal(1, some.Count);
        some.SearchOrientation = Patchcodes.Orientations.All;
        some.AddType(Patchcodes.PCType.TypeII);
        some.Recognize(page);
        Assert.Equal(Patchcodes.PCType.TypeII, some.Type);
        some.AddType(Patchcodes.PCType.TypeT);
        // The area 250..750 by 550..850 covers Patch T (300..700 by 600..760) but not Patch 2, so
        // only one match remains even though both types are now allowed.
        some.AddRectangle(new Rectangle(250, 550, 500, 300));
        some.Recognize(page);
        Assert.Equal(Patchcodes.PCType.TypeT, some.Type);
        Assert.Equal(1, some.Count);
        // A page of text blocks alone must give no patch codes.
        some.Recognize(new XImage(Pages.Draw(600, 400, g => Pages.Text(g, 600, 8))));
        Assert.Equal(0, some.Count);
    }

    [Fact]
    public void Blank_tells_empty_pages_and_the_paper_colour()
    {
        // The fixed seed makes the 300 noise pixels the same on every run.
        Random random = new Random(1);
        Bitmap noise = Pages.Blank(800, 600, Color.White);
        for (int i = 0; i < 300; i++) noise.SetPixel(random.Next(800), random.Next(600), Color.Black);
        Blank blank = new Blank();
        blank.Recognize(new XImage(noise));
        Assert.True(blank.IsEmpty);
        Assert.Equal(255, blank.PaperColor);
        using (Graphics g = Graphics.FromImage(noise)) Pages.Text(g, 800, 1, 300);
        blank.Recognize(new XImage(noise));
        Assert.False(blank.IsEmpty);
        // The text line sits at y 300..314, below this 250-high area, so restricting the check to
        // the area makes the page empty again.
        blank.AddRectangle(new Rectangle(0, 0, 800, 250));
        blank.Recognize(new XImage(noise));
        Assert.True(blank.IsEmpty);

        Blank gray = new Blank();
        gray.Recognize(new XImage(Pages.Blank(400, 300, Color.FromArgb(215, 215, 215))));
        Assert.True(gray.IsEmpty);
        Assert.Equal(215, gray.PaperColor);
        gray.Tolerance = 10;
        // The LightGray square (211) is 4 levels from the 215 paper, and the Gray (128) line is
        // thin; with Tolerance 10 and default settings, the page still counts as empty.
        gray.Recognize(new XImage(Pages.Draw(400, 300, g => { g.Clear(Color.FromArgb(215, 215, 215)); g.FillRectangle(Brushes.LightGray, 90, 90, 30, 30); g.DrawLine(Pens.Gray, 0, 150, 120, 190); })));
        Assert.True(gray.IsEmpty);
        gray.Tolerance = 1;
        gray.Snakes = false;
        // With Tolerance 1 and Snakes off, the same thin line alone is expected to make the page
        // count as not empty.
        gray.Recognize(new XImage(Pages.Draw(400, 300, g => { g.Clear(Color.FromArgb(215, 215, 215)); g.DrawLine(Pens.Gray, 0, 150, 120, 190); })));
        Assert.False(gray.IsEmpty);
    }
}
