using System;
using System.Drawing;
using RalvaVio;
using Xunit;
using ZXing;

/// <summary>Barcodes, patch codes and blank pages.</summary>
public class RecognitionTests
{
    static Bitmap Code(BarcodeFormat format, string text) =>
        new BarcodeWriter { Format = format, Options = new ZXing.Common.EncodingOptions { Width = 300, Height = 80, PureBarcode = true, Margin = 10 } }.Write(text);

    /// <summary>Code 128 at (50, 50), EAN-13 at (400, 300), Code 39 with a wrong check digit at (50, 400).</summary>
    static XImage BarcodePage() => new XImage(Pages.Draw(800, 600, g =>
    {
        g.DrawImage(Code(BarcodeFormat.CODE_128, "HELLO-128"), 50, 50);
        g.DrawImage(Code(BarcodeFormat.EAN_13, "5901234123457"), 400, 300);
        g.DrawImage(Code(BarcodeFormat.CODE_39, "ABC1"), 50, 400);
    }));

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
        Assert.Equal(3, all.Count);
        Barcodes two = new Barcodes();
        two.AddType(Barcodes.BCType.Type128);
        two.AddType(Barcodes.BCType.TypeEan13);
        two.Recognize(page);
        Assert.Equal(2, two.Count);
        for (int i = 0; i < 2; i++)
        {
            two.SetActiveBarcode(i);
            Rectangle expected = two.Type == Barcodes.BCType.Type128 ? new Rectangle(50, 50, 300, 80) : new Rectangle(400, 300, 300, 80);
            Assert.True(expected.Contains(two.Location) && two.Location.Width > 100 && two.Location.Height > 60, two.Location.ToString());
            Assert.Equal(two.Type == Barcodes.BCType.Type128 ? "Type128 Left2Right OK HELLO-128" : "TypeEan13 Left2Right OK 5901234123457", Found(two, i));
        }

        Barcodes turned = new Barcodes(Barcodes.Orientations.All);
        turned.AddType(Barcodes.BCType.TypeEan13);
        turned.Recognize(new Rotate { Angle = 90 }.Process(page));
        Assert.Equal("TypeEan13 Up2Down OK 5901234123457", Found(turned, 0));
        Assert.True(new Rectangle(220, 400, 80, 300).Contains(turned.Location));
        turned.Recognize(new Rotate { Angle = 270 }.Process(page));
        Assert.Equal("TypeEan13 Down2Up OK 5901234123457", Found(turned, 0));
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
        Assert.Equal("Type39Standard Left2Right CheckSumFailed ABC", Found(code39, 0));
        Barcodes ean = new Barcodes();
        ean.AddType(Barcodes.BCType.TypeEan13, Barcodes.Flags.CheckSum | Barcodes.Flags.RemoveCheckSum);
        ean.Recognize(page);
        Assert.Equal("TypeEan13 Left2Right OK 590123412345", Found(ean, 0));

        Barcodes inside = new Barcodes();
        inside.AddRectangle(new Rectangle(380, 280, 340, 120));
        inside.Recognize(page);
        Assert.Equal("TypeEan13 Left2Right OK 5901234123457", Found(inside, 0));
        Assert.Equal(1, inside.Count);
        inside.SearchInside = false;
        inside.Recognize(page);
        Assert.Equal(3, inside.Count);
        inside.Recognize(new XImage(Pages.Blank(300, 200, Color.White)));
        Assert.Equal(0, inside.Count);
    }
}
