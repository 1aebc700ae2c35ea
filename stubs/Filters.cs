// Stand-in for the native imaging library: zoom, rotation, colour conversions and the clean-up
// filters. Smooth zooming goes through System.Drawing; the rest is this file's own code.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

internal static unsafe class Filters
{
    public static ILTIMAGE* CopyRect(ILTIMAGE* src, int left, int top, int width, int height)
    {
        ILTIMAGE* p = Img.Like(src, width, height);
        for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
                Img.SetRaw(p, x, y, Img.Raw(src, left + x, top + y));
        return p;
    }

    /// <summary>Nearest-neighbour scaling in the source's own format.</summary>
    public static ILTIMAGE* ZoomNearest(ILTIMAGE* src, int width, int height)
    {
        ILTIMAGE* p = Img.Like(src, width, height);
        for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
                Img.SetRaw(p, x, y, Img.Raw(src, (int)((x + 0.5) * src->Width / width), (int)((y + 0.5) * src->Height / height)));
        return p;
    }

    /// <summary>Bilinear or bicubic scaling to 24 bits through System.Drawing.</summary>
    public static ILTIMAGE* ZoomSmooth(ILTIMAGE* src, int width, int height, bool bicubic)
    {
        using (Bitmap b = Img.ToBitmap(src))
        using (Bitmap d = new Bitmap(width, height, PixelFormat.Format24bppRgb))
        using (ImageAttributes a = new ImageAttributes())
        {
            a.SetWrapMode(WrapMode.TileFlipXY);
            using (Graphics g = Graphics.FromImage(d))
            {
                g.InterpolationMode = bicubic ? InterpolationMode.HighQualityBicubic : InterpolationMode.Bilinear;
                g.PixelOffsetMode = PixelOffsetMode.Half;
                g.DrawImage(b, new Rectangle(0, 0, width, height), 0, 0, b.Width, b.Height, GraphicsUnit.Pixel, a);
            }
            return Img.FromBitmap(d);
        }
    }

    /// <summary>A shrunk 1-bit image as 8-bit gray: each pixel the average of the area it covers.</summary>
    public static ILTIMAGE* ShrinkToGray(ILTIMAGE* src, int width, int height)
    {
        byte[] g = Img.Gray(src), o = new byte[width * height];
        for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
            {
                int x0 = x * src->Width / width, x1 = Math.Max(x0 + 1, (x + 1) * src->Width / width);
                int y0 = y * src->Height / height, y1 = Math.Max(y0 + 1, (y + 1) * src->Height / height);
                int sum = 0;
                for (int sy = y0; sy < y1; sy++)
                    for (int sx = x0; sx < x1; sx++) sum += g[sy * src->Width + sx];
                o[y * width + x] = (byte)(sum / ((x1 - x0) * (y1 - y0)));
            }
        return Img.FromGray(o, width, height, src->HorizontalResolution, src->VerticalResolution);
    }

    /// <summary>
    /// Turns the image clockwise by degrees about its centre into a width by height block; the
    /// corners that come from outside the source are white. Within 45 degrees of 90 or 270 the
    /// two resolutions swap.
    /// </summary>
    public static ILTIMAGE* Rotate(ILTIMAGE* src, double degrees, int width, int height)
    {
        ILTIMAGE* p = Img.Like(src, width, height);
        if (Math.Abs(degrees % 180 - 90) < 45)
        {
            p->HorizontalResolution = src->VerticalResolution;
            p->VerticalResolution = src->HorizontalResolution;
        }
        double a = degrees * Math.PI / 180, cos = Math.Cos(a), sin = Math.Sin(a);
        double cx = (src->Width - 1) / 2.0, cy = (src->Height - 1) / 2.0, ox = (width - 1) / 2.0, oy = (height - 1) / 2.0;
        int white = Img.Extreme(src, true);
        for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
            {
                int sx = (int)Math.Round(cx + (x - ox) * cos + (y - oy) * sin);
                int sy = (int)Math.Round(cy - (x - ox) * sin + (y - oy) * cos);
                bool inside = sx >= 0 && sy >= 0 && sx < src->Width && sy < src->Height;
                Img.SetRaw(p, x, y, inside ? Img.Raw(src, sx, sy) : white);
            }
        return p;
    }

    /// <summary>24 to 8 bits with a fixed or optimized palette, or any depth to 24 bits.</summary>
    public static int ChangeColorResolution(ILTIMAGE** pOut, ILTIMAGE* src, int bits, uint flags)
    {
        if (bits == src->BitsPerSample) return Img.Deliver(pOut, Img.Copy(src));
        if (bits == 24)
        {
            ILTIMAGE* rgb = Img.Alloc(src->Width, src->Height, src->HorizontalResolution, src->VerticalResolution, 24);
            for (int y = 0; y < src->Height; y++)
                for (int x = 0; x < src->Width; x++) Img.SetRaw(rgb, x, y, Img.Rgb(src, x, y));
            return Img.Deliver(pOut, rgb);
        }
        if (bits != 8) return NativeMethods.ERR_PARAM;
        ILTIMAGE* p = Img.Alloc(src->Width, src->Height, src->HorizontalResolution, src->VerticalResolution, 8);
        p->ColorModel = 0;
        uint* pal = Img.Palette(p);
        if ((flags & 2) != 0)
        {
            // optimized: the 256 most frequent colours at 5 bits a channel
            int[] count = new int[32768];
            for (int y = 0; y < src->Height; y++)
                for (int x = 0; x < src->Width; x++) count[Key(Img.Rgb(src, x, y))]++;
            int[] keys = new int[32768];
            for (int i = 0; i < keys.Length; i++) keys[i] = i;
            Array.Sort((int[])count.Clone(), keys);
            for (int i = 0; i < 256; i++)
            {
                int k = keys[32767 - i];
                pal[i] = 0xFF000000 | (uint)((k >> 10 << 3 | 4) << 16 | (k >> 5 & 31) << 11 | 4 << 8 | (k & 31) << 3 | 4);
            }
        }
        else
        {
            // fixed: a 6 by 6 by 6 colour cube and 40 grays
            for (int i = 0; i < 216; i++) pal[i] = 0xFF000000 | (uint)(i / 36 * 51 << 16 | i / 6 % 6 * 51 << 8 | i % 6 * 51);
            for (int i = 0; i < 40; i++) pal[216 + i] = 0xFF000000 | (uint)(i * 255 / 39 * 0x010101);
        }
        int dither = (int)(flags >> 16);
        int[] nearest = new int[32768];
        for (int i = 0; i < nearest.Length; i++) nearest[i] = -1;
        int[] bayer = { 0, 8, 2, 10, 12, 4, 14, 6, 3, 11, 1, 9, 15, 7, 13, 5 };
        int[,] error = new int[src->Width + 2, 3], next = new int[src->Width + 2, 3];
        for (int y = 0; y < src->Height; y++)
        {
            for (int x = 0; x < src->Width; x++)
            {
                int c = Img.Rgb(src, x, y);
                int[] ch = { c >> 16 & 255, c >> 8 & 255, c & 255 };
                for (int k = 0; k < 3; k++)
                {
                    if (dither == 7) ch[k] += (bayer[(y & 3) * 4 + (x & 3)] - 8) * 4;
                    else if (dither >= 8) ch[k] += error[x + 1, k] / 16;
                    ch[k] = Math.Max(0, Math.Min(255, ch[k]));
                }
                int key = ch[0] >> 3 << 10 | ch[1] >> 3 << 5 | ch[2] >> 3;
                if (nearest[key] < 0) nearest[key] = Nearest(pal, ch[0], ch[1], ch[2]);
                Img.SetRaw(p, x, y, nearest[key]);
                if (dither < 8) continue;
                uint q = pal[nearest[key]];
                int[] qc = { (int)(q >> 16 & 255), (int)(q >> 8 & 255), (int)(q & 255) };
                for (int k = 0; k < 3; k++)
                {
                    // Floyd-Steinberg: 7/16 right, 3/16, 5/16 and 1/16 on the next row
                    int e = ch[k] - qc[k];
                    error[x + 2, k] += e * 7;
                    next[x, k] += e * 3;
                    next[x + 1, k] += e * 5;
                    next[x + 2, k] += e;
                }
            }
            int[,] t = error; error = next; next = t;
            Array.Clear(next, 0, next.Length);
        }
        return Img.Deliver(pOut, p);
    }

    static int Key(int c) => (c >> 19 & 31) << 10 | (c >> 11 & 31) << 5 | (c >> 3 & 31);

    static int Nearest(uint* pal, int r, int g, int b)
    {
        int best = 0, bestD = int.MaxValue;
        for (int i = 0; i < 256; i++)
        {
            int dr = (int)(pal[i] >> 16 & 255) - r, dg = (int)(pal[i] >> 8 & 255) - g, db = (int)(pal[i] & 255) - b;
            int d = dr * dr + dg * dg + db * db;
            if (d < bestD) { bestD = d; best = i; }
        }
        return best;
    }

    /// <summary>
    /// Finds the skew of the text lines within plus or minus maxAngle degrees (the angle whose
    /// row profile of dark pixels is sharpest) and turns it away.
    /// </summary>
    public static ILTIMAGE* Deskew(ILTIMAGE* src, int maxAngle)
    {
        int w = src->Width, h = src->Height;
        bool[] black = Img.Black(src);
        List<int> points = new List<int>();
        for (int i = 0; i < black.Length; i++) if (black[i]) points.Add(i);
        double best = 0, bestScore = -1;
        for (int step = -maxAngle * 10; step <= maxAngle * 10; step++)
        {
            double a = step * Math.PI / 1800, sin = Math.Sin(a), cos = Math.Cos(a);
            int[] rows = new int[w + h + 2];
            foreach (int i in points)
                rows[(int)((i / w) * cos - (i % w) * sin) + w + 1]++;
            double score = 0;
            foreach (int r in rows) score += (double)r * r;
            if (score > bestScore + 1e-9) { bestScore = score; best = step / 10.0; }
        }
        return best == 0 ? Img.Copy(src) : Rotate(src, -best, w, h);
    }

    /// <summary>Whitens runs of dark pixels at least minLength long, across and down.</summary>
    public static ILTIMAGE* RemoveLines(ILTIMAGE* src, int minLength)
    {
        int w = src->Width, h = src->Height;
        bool[] black = Img.Black(src), line = new bool[black.Length];
        for (int pass = 0; pass < 2; pass++)
        {
            int outer = pass == 0 ? h : w, inner = pass == 0 ? w : h;
            for (int o = 0; o < outer; o++)
                for (int s = 0; s < inner;)
                {
                    int e = s;
                    while (e < inner && black[pass == 0 ? o * w + e : e * w + o]) e++;
                    if (e - s >= Math.Max(1, minLength))
                        for (int k = s; k < e; k++) line[pass == 0 ? o * w + k : k * w + o] = true;
                    s = Math.Max(e, s + 1);
                }
        }
        return Whiten(src, line);
    }

    /// <summary>Whitens the dark areas connected to the page edge.</summary>
    public static ILTIMAGE* BlackBorder(ILTIMAGE* src)
    {
        int w = src->Width, h = src->Height;
        bool[] black = Img.Black(src), seen = new bool[black.Length], border = new bool[black.Length];
        for (int i = 0; i < black.Length; i++)
        {
            int x = i % w, y = i / w;
            if ((x == 0 || y == 0 || x == w - 1 || y == h - 1) && black[i] && !seen[i])
                foreach (int k in Img.Fill(black, seen, w, h, i)) border[k] = true;
        }
        return Whiten(src, border);
    }

    static ILTIMAGE* Whiten(ILTIMAGE* src, bool[] mask)
    {
        ILTIMAGE* p = Img.Copy(src);
        int white = Img.Extreme(src, true);
        for (int i = 0; i < mask.Length; i++)
            if (mask[i]) Img.SetRaw(p, i % src->Width, i / src->Width, white);
        return p;
    }

    /// <summary>
    /// 24 bits: a 3 by 3 median of each channel. Else specks (dark parts, light holes or both,
    /// as bw says) of at most (resolution / 100) squared pixels take the colour around them.
    /// </summary>
    public static ILTIMAGE* Clean(ILTIMAGE* src, int bw)
    {
        int w = src->Width, h = src->Height;
        ILTIMAGE* p = Img.Copy(src);
        if (src->BitsPerSample == 24)
        {
            int[] v = new int[9];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int c = 0;
                    for (int k = 0; k < 3; k++)
                    {
                        for (int n = 0; n < 9; n++)
                            v[n] = Img.Raw(src, Math.Max(0, Math.Min(w - 1, x + n % 3 - 1)), Math.Max(0, Math.Min(h - 1, y + n / 3 - 1))) >> (8 * k) & 255;
                        Array.Sort(v);
                        c |= v[4] << (8 * k);
                    }
                    Img.SetRaw(p, x, y, c);
                }
            return p;
        }
        int max = Math.Max(1, src->HorizontalResolution * src->VerticalResolution / 10000);
        bool[] black = Img.Black(src);
        for (int pass = 0; pass < 2; pass++)
        {
            bool dark = pass == 0;
            if (bw == (dark ? 1 : 0)) continue;
            bool[] mask = new bool[black.Length], seen = new bool[black.Length];
            for (int i = 0; i < mask.Length; i++) mask[i] = black[i] == dark;
            for (int i = 0; i < mask.Length; i++)
            {
                if (!mask[i] || seen[i]) continue;
                List<int> part = Img.Fill(mask, seen, w, h, i);
                if (part.Count > max) continue;
                foreach (int k in part) Img.SetRaw(p, k % w, k / w, Img.Extreme(src, dark));
            }
        }
        return p;
    }

    /// <summary>Cuts away edge rows and columns with fewer than minWeight dark pixels.</summary>
    public static ILTIMAGE* Crop(ILTIMAGE* src, int minWeight, tagRECT* rect)
    {
        int w = src->Width, h = src->Height;
        bool[] black = Img.Black(src);
        int[] rows = new int[h], cols = new int[w];
        for (int i = 0; i < black.Length; i++)
            if (black[i]) { rows[i / w]++; cols[i % w]++; }
        int top = 0, bottom = h - 1, left = 0, right = w - 1;
        while (top < h && rows[top] < minWeight) top++;
        while (bottom > top && rows[bottom] < minWeight) bottom--;
        while (left < w && cols[left] < minWeight) left++;
        while (right > left && cols[right] < minWeight) right--;
        if (top == h || left == w) { top = left = 0; bottom = h - 1; right = w - 1; }
        if (rect != null) *rect = new tagRECT { left = left, top = top, right = right + 1, bottom = bottom + 1 };
        return CopyRect(src, left, top, right - left + 1, bottom - top + 1);
    }

    /// <summary>
    /// Binarizes with the threshold that best splits (Otsu) the histogram of the channel that
    /// method names: 0 luminosity, 1 red, 2 blue, 3 green.
    /// </summary>
    public static ILTIMAGE* Segment(ILTIMAGE* src, int method)
    {
        int w = src->Width, h = src->Height;
        byte[] v = new byte[w * h];
        int[] hist = new int[256];
        for (int i = 0; i < v.Length; i++)
        {
            int c = Img.Rgb(src, i % w, i / w);
            v[i] = (byte)(method == 1 ? c >> 16 & 255 : method == 2 ? c & 255 : method == 3 ? c >> 8 & 255 : Img.Lum(c));
            hist[v[i]]++;
        }
        double total = v.Length, sum = 0, sumB = 0, wB = 0, best = -1;
        for (int i = 0; i < 256; i++) sum += i * (double)hist[i];
        int threshold = 0;
        for (int t = 0; t < 256; t++)
        {
            wB += hist[t];
            if (wB == 0 || wB == total) continue;
            sumB += t * (double)hist[t];
            double mB = sumB / wB, mF = (sum - sumB) / (total - wB), between = wB * (total - wB) * (mB - mF) * (mB - mF);
            if (between > best) { best = between; threshold = t; }
        }
        ILTIMAGE* p = Img.Alloc(w, h, src->HorizontalResolution, src->VerticalResolution, 1);
        for (int i = 0; i < v.Length; i++) Img.SetRaw(p, i % w, i / w, v[i] <= threshold ? 0 : 1);
        return p;
    }
}
