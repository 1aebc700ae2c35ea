/*
 * Draws small XImages through XGraphics onto a 100 by 100 red bitmap and checks chosen pixels, so
 * red marks places nothing was drawn. The tests cover placement, scaling, source rectangles,
 * rotation, SourceOver compositing and ScaleBinaryToGray.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using RalvaVio;
using Xunit;

/// <summary>Drawing an XImage on a Graphics.</summary>
public class DrawingTests
{
    /// <summary>40 by 20, white, a black 10 by 4 block at its top left corner.</summary>
    static XImage Image() => Pages.Bw(Pages.Draw(40, 20, g => g.FillRectangle(Brushes.Black, 0, 0, 10, 4)));

    /// <summary>
    /// The Graphics and XGraphics are disposed before the pixels are read, so all drawing has
    /// reached the bitmap.
    /// </summary>
    static Color[] DrawOnRed(System.Action<XGraphics> draw)
    {
        using (Bitmap page = Pages.Blank(100, 100, Color.Red))
        {
            using (Graphics g = Graphics.FromImage(page))
            using (XGraphics xg = new XGraphics(g))
                draw(xg);
            return Pages.Pixels(page);
        }
    }

    static bool Is(Color c, Color expected) => c.ToArgb() == expected.ToArgb();

    [Fact]
    public void Draws_at_a_point_unscaled_or_into_a_rectangle_scaled()
    {
        // Drawn at (10, 20) unscaled, the block covers x 10 to 19 and y 20 to 23, and the image
        // ends at x 49, y 39.
        Color[] px = DrawOnRed(xg => xg.Draw(Image(), new Point(10, 20)));
        Assert.True(Is(px[20 * 100 + 10], Color.Black) && Is(px[23 * 100 + 19], Color.Black));
        Assert.True(Is(px[24 * 100 + 19], Color.White) && Is(px[39 * 100 + 49], Color.White));
        Assert.True(Is(px[40 * 100 + 49], Color.Red) && Is(px[39 * 100 + 50], Color.Red));

        // Into an 80 by 40 rectangle everything doubles, so the block covers x 0 to 19 and y 0 to
        // 7.
        px = DrawOnRed(xg => xg.Draw(Image(), new Rectangle(0, 0, 80, 40)));
        Assert.True(Is(px[7 * 100 + 19], Color.Black) && Is(px[8 * 100 + 20], Color.White) && Is(px[39 * 100 + 79], Color.White));

        // Only the source rectangle (the block) is copied 1:1 into (50, 50); row 54 lies below it
        // and stays red.
        px = DrawOnRed(xg => xg.Draw(Image(), new Rectangle(50, 50, 10, 4), new Rectangle(0, 0, 10, 4)));
        Assert.True(Is(px[50 * 100 + 50], Color.Black) && Is(px[53 * 100 + 59], Color.Black) && Is(px[54 * 100 + 50], Color.Red));

        // Source pixels 5 to 9 of rows 2 and 3 are black, so they land at x 0 to 4, y 0 to 1; the
        // 10 source rows end at row 9.
        px = DrawOnRed(xg => xg.Draw(Image(), new Point(0, 0), new Rectangle(5, 2, 10, 10)));
        Assert.True(Is(px[0], Color.Black) && Is(px[1 * 100 + 4], Color.Black) && Is(px[2 * 100 + 5], Color.White) && Is(px[10 * 100], Color.Red));
    }

    [Fact]
    public void Draws_turned_by_Angle()
    {
        // Turned 90 degrees clockwise, the 40 by 20 image becomes 20 by 40, and the top-left block
        // moves to the top-right corner: x 16 to 19, y 0 to 9.
        Color[] px = DrawOnRed(xg => { xg.Angle = 90; xg.Draw(Image(), new Point(0, 0)); });
        Assert.True(Is(px[0 * 100 + 19], Color.Black) && Is(px[9 * 100 + 16], Color.Black) && Is(px[0], Color.White));
        Assert.True(Is(px[39 * 100 + 19], Color.White) && Is(px[40 * 100], Color.Red) && Is(px[20], Color.Red));
        // -180 acts as 180 and puts the block in the bottom-right corner.
        px = DrawOnRed(xg => { xg.Angle = -180; xg.Draw(Image(), new Point(0, 0)); });
        Assert.True(Is(px[19 * 100 + 39], Color.Black) && Is(px[0], Color.White));
    }

    [Fact]
    public void SourceOver_keeps_the_destination_under_white_and_ScaleBinaryToGray_gives_grays()
    {
        // Under SourceOver the image's white parts leave the red destination showing, while black
        // still paints.
        Color[] px = DrawOnRed(xg => { xg.CompositingMode = CompositingMode.SourceOver; xg.Draw(Image(), new Point(0, 0)); });
        Assert.True(Is(px[0], Color.Black) && Is(px[10 * 100 + 20], Color.Red));

        // Two 16-pixel rows of 0xAA alternate black and white pixels.
        XImage stripes = new XImage(new byte[] { 0xAA, 0xAA, 0xAA, 0xAA }, 16, 2, 200, 200, RawFormat.BlackWhite1);
        // Shrinking 16 pixels into 8 without ScaleBinaryToGray yields only pure black or white.
        px = DrawOnRed(xg => xg.Draw(stripes, new Rectangle(0, 0, 8, 1)));
        Assert.True(Is(px[0], Color.Black) || Is(px[0], Color.White));
        // ScaleBinaryToGray averages neighbouring pixels into a mid gray with equal channels.
        px = DrawOnRed(xg => { xg.ScaleBinaryToGray = true; xg.Draw(stripes, new Rectangle(0, 0, 8, 1)); });
        Assert.InRange(px[3].R, 100, 150);
        Assert.Equal(px[3].R, px[3].B);
    }
}
