// Stand-in for the native imaging library: barcode recognition (through ZXing.Net), patch code
// recognition and blank page detection (this file's own code).
using System;
using System.Collections.Generic;
using System.Linq;
using ZXing;
using ZXing.Common;
using ZXing.Multi;

internal static unsafe class Recognition
{
    // Barcodes.BCType values and orientation flags
    const int T25Interleaved = 3, T32 = 7, T39 = 8, T93 = 9, T128 = 10, TAbcCodabar = 11, TCodabar = 13, TEan128 = 14,
        TEan13 = 15, TEan8 = 16, TJan13 = 17, TJan8 = 18, TMsi = 19, TPlessey = 20, TUpca = 21, TUpce = 22;
    const int Left2Right = 1, Right2Left = 2, Up2Down = 4, Down2Up = 8;
    const int CheckSum = 2, RemoveCheckSum = 4, CheckSumFailed = 1;
    const string Code39Chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ-. $/+%", Base32 = "0123456789BCDFGHJKLMNPQRSTUVWXYZ";

    /// <summary>The types read when none are asked for, in the order they are told apart.</summary>
    static readonly int[] AllTypes = { T25Interleaved, T39, T93, TEan128, T128, TCodabar, TEan13, TEan8, TMsi, TPlessey, TUpca, TUpce };

    static BarcodeFormat FormatOf(int type)
    {
        switch (type)
        {
            case T25Interleaved: return BarcodeFormat.ITF;
            case T32: case T39: return BarcodeFormat.CODE_39;
            case T93: return BarcodeFormat.CODE_93;
            case T128: case TEan128: return BarcodeFormat.CODE_128;
            case TAbcCodabar: case TCodabar: return BarcodeFormat.CODABAR;
            case TEan13: case TJan13: return BarcodeFormat.EAN_13;
            case TEan8: case TJan8: return BarcodeFormat.EAN_8;
            case TMsi: return BarcodeFormat.MSI;
            case TPlessey: return BarcodeFormat.PLESSEY;
            case TUpca: return BarcodeFormat.UPC_A;
            case TUpce: return BarcodeFormat.UPC_E;
        }
        return 0;
    }

    /// <summary>A gray page for ZXing that can be cut but is never turned by it.</summary>
    class GraySource : LuminanceSource
    {
        readonly byte[] gray;
        readonly int stride, left, top;

        public GraySource(byte[] gray, int stride, int left, int top, int width, int height) : base(width, height)
        {
            this.gray = gray; this.stride = stride; this.left = left; this.top = top;
        }

        public override byte[] getRow(int y, byte[] row)
        {
            if (row == null || row.Length < Width) row = new byte[Width];
            Array.Copy(gray, (top + y) * stride + left, row, 0, Width);
            return row;
        }

        public override byte[] Matrix
        {
            get
            {
                byte[] m = new byte[Width * Height];
                for (int y = 0; y < Height; y++) Array.Copy(gray, (top + y) * stride + left, m, y * Width, Width);
                return m;
            }
        }

        public override bool CropSupported => true;

        public override LuminanceSource crop(int l, int t, int w, int h) => new GraySource(gray, stride, left + l, top + t, w, h);
    }

    public static List<ILTBCRESULT> Barcodes(ILTIMAGE* img, int orientations, bool horizontalFirst, int* types, int typeCount, tagRECT* rects, int rectCount)
    {
        List<int[]> wanted = new List<int[]>();
        for (int i = 0; i < typeCount; i++) wanted.Add(new[] { types[2 * i], types[2 * i + 1] });
        if (typeCount == 0) foreach (int t in AllTypes) wanted.Add(new[] { t, 0 });
        List<BarcodeFormat> formats = new List<BarcodeFormat>();
        foreach (int[] t in wanted) if (FormatOf(t[0]) != 0) formats.Add(FormatOf(t[0]));
        List<ILTBCRESULT> found = new List<ILTBCRESULT>();
        if (formats.Count == 0) return found;
        MultiFormatReader reader = new MultiFormatReader();
        var hints = new Dictionary<DecodeHintType, object> { { DecodeHintType.POSSIBLE_FORMATS, formats }, { DecodeHintType.TRY_HARDER, true } };
        reader.Hints = hints;
        int w = img->Width, h = img->Height;
        byte[] gray = Img.Gray(img), turned = new byte[gray.Length];
        // turned counter-clockwise: a barcode read down the page reads across it
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++) turned[(w - 1 - x) * h + y] = gray[y * w + x];
        List<tagRECT> areas = new List<tagRECT>();
        for (int i = 0; i < rectCount; i++) areas.Add(rects[i]);
        if (rectCount == 0) areas.Add(new tagRECT { right = w, bottom = h });
        for (int pass = 0; pass < 2; pass++)
        {
            bool down = (pass == 1) == horizontalFirst;
            if ((orientations & (down ? Up2Down | Down2Up : Left2Right | Right2Left)) == 0) continue;
            foreach (tagRECT a in areas)
            {
                int l = Math.Max(0, a.left), t = Math.Max(0, a.top), r = Math.Min(w, a.right), b = Math.Min(h, a.bottom);
                if (r <= l || b <= t) continue;
                LuminanceSource src = down ? new GraySource(turned, h, t, w - r, b - t, r - l) : new GraySource(gray, w, l, t, r - l, b - t);
                Result[] results = new GenericMultipleBarcodeReader(reader).decodeMultiple(new BinaryBitmap(new HybridBinarizer(src)), hints);
                foreach (Result res in results ?? new Result[0])
                {
                    bool reversed = res.ResultMetadata != null && res.ResultMetadata.ContainsKey(ResultMetadataType.ORIENTATION) && (int)res.ResultMetadata[ResultMetadataType.ORIENTATION] == 180;
                    int orientation = down ? (reversed ? Down2Up : Up2Down) : (reversed ? Right2Left : Left2Right);
                    if ((orientations & orientation) == 0) continue;
                    // the points lie on the row read: the bars reach up and down while rows stay as dark
                    byte[] g = down ? turned : gray;
                    int stride = down ? h : w, rows = down ? w : h, x0 = int.MaxValue, x1 = 0, y0 = int.MaxValue, y1 = 0;
                    foreach (ResultPoint p in res.ResultPoints)
                    {
                        int x = (down ? t : l) + (int)p.X, y = (down ? w - r : t) + (int)p.Y;
                        x0 = Math.Min(x0, x); x1 = Math.Max(x1, x); y0 = Math.Min(y0, y); y1 = Math.Max(y1, y);
                    }
                    int full = Dark(g, stride, x0, x1, y0);
                    while (y0 > 0 && Dark(g, stride, x0, x1, y0 - 1) * 2 >= full) y0--;
                    while (y1 < rows - 1 && Dark(g, stride, x0, x1, y1 + 1) * 2 >= full) y1++;
                    ILTBCRESULT bc = new ILTBCRESULT
                    {
                        Orientation = orientation,
                        Location = down ? new tagRECT { left = w - 1 - y1, top = x0, right = w - y0, bottom = x1 + 1 } : new tagRECT { left = x0, top = y0, right = x1 + 1, bottom = y1 + 1 }
                    };
                    string text = res.Text;
                    int[] type = wanted.Find(tw => Matches(tw[0], res, text));
                    if (type == null) continue;
                    bc.Type = type[0];
                    if (type[0] == T32)
                    {
                        long v = 0;
                        foreach (char c in text) v = v * 32 + Base32.IndexOf(c);
                        text = v.ToString("D9");
                    }
                    if ((type[1] & CheckSum) != 0 && !CheckDigitValid(type[0], text)) bc.Result = CheckSumFailed;
                    if ((type[1] & RemoveCheckSum) != 0 && text.Length > 1 && HasCheckDigit(type[0])) text = text.Substring(0, text.Length - 1);
                    tagRECT at = bc.Location;
                    int bcType = bc.Type;
                    if (found.Exists(f => f.Type == bcType && f.Location.left == at.left && f.Location.top == at.top)) continue;
                    bc.TextLength = Math.Min(text.Length, 256);
                    for (int i = 0; i < bc.TextLength; i++) bc.Text[i] = text[i];
                    found.Add(bc);
                }
            }
        }
        return found;
    }

    static int Dark(byte[] g, int stride, int x0, int x1, int y)
    {
        int n = 0;
        for (int x = x0; x <= x1; x++) if (g[y * stride + x] < 128) n++;
        return n;
    }

    static bool Matches(int type, Result res, string text)
    {
        if (FormatOf(type) != res.BarcodeFormat) return false;
        bool gs1 = res.ResultMetadata != null && res.ResultMetadata.ContainsKey(ResultMetadataType.SYMBOLOGY_IDENTIFIER)
            && res.ResultMetadata[ResultMetadataType.SYMBOLOGY_IDENTIFIER].ToString() == "]C1";
        switch (type)
        {
            case T32: return text.Length == 6 && text.TrimStart(Base32.ToCharArray()).Length == 0;
            case TEan128: return gs1;
            case TJan13: case TJan8: return text.StartsWith("45") || text.StartsWith("49");
        }
        return true;
    }

    static bool HasCheckDigit(int type) => type == T39 || type == T25Interleaved || (type >= TEan13 && type <= TJan8) || type == TUpca;

    /// <summary>Code 39: modulo 43; 2/5 interleaved, EAN, JAN and UPC-A: modulo 10 weighted 3 and 1.</summary>
    static bool CheckDigitValid(int type, string text)
    {
        if (!HasCheckDigit(type) || text.Length < 2) return true;
        int sum = 0, n = text.Length - 1;
        if (type == T39)
        {
            for (int i = 0; i < n; i++) sum += Code39Chars.IndexOf(text[i]);
            return Code39Chars.IndexOf(text[n]) == sum % 43;
        }
        for (int i = 0; i < n; i++) sum += (text[n - 1 - i] - '0') * (i % 2 == 0 ? 3 : 1);
        return text[n] - '0' == (10 - sum % 10) % 10;
    }

    // Patchcodes.PCType values by pattern of the four bars, wide as 1, first bar highest
    static readonly Dictionary<int, int> PatchTypes = new Dictionary<int, int> { { 0b1100, 0 }, { 0b1001, 1 }, { 0b1010, 2 }, { 0b0110, 3 }, { 0b0101, 4 }, { 0b0011, 5 } };

    /// <summary>
    /// Patch codes: four dark bars, wide (about 0.2 in) or narrow (about 0.08 in), with narrow
    /// gaps, at least a quarter inch long. Bars upright are read across (Left2Right, 1), bars
    /// lying down are read down the page (Up2Down, 4).
    /// </summary>
    public static List<ILTPCRESULT> Patchcodes(ILTIMAGE* img, int orientations, bool horizontalFirst, int* types, int typeCount, tagRECT* rects, int rectCount)
    {
        int w = img->Width, h = img->Height;
        bool[] black = Img.Black(img);
        List<ILTPCRESULT> found = new List<ILTPCRESULT>();
        for (int pass = 0; pass < 2; pass++)
        {
            bool down = (pass == 1) == horizontalFirst;
            if ((orientations & (down ? 4 : 1)) == 0) continue;
            int along = down ? h : w, across = down ? w : h;
            double dpi = Math.Max(50, down ? img->VerticalResolution : img->HorizontalResolution);
            double wide = 0.14 * dpi, least = 0.03 * dpi;
            // open runs of lines with the same code: type, start, end, first line, last line
            List<int[]> open = new List<int[]>();
            for (int v = 0; v <= across; v++)
            {
                // boundaries of the runs along the line: light runs start at even places
                List<int> runs = new List<int> { 0 };
                bool dark = false;
                for (int u = 0; u < along && v < across; u++)
                    if (black[down ? u * w + v : v * w + u] != dark) { runs.Add(u); dark = !dark; }
                runs.Add(along);
                for (int k = 0; k + 9 < runs.Count; k += 2)
                {
                    int code = 0;
                    bool ok = runs[k + 1] - runs[k] >= least;   // space before the first bar
                    for (int b = 0; b < 4 && ok; b++)
                    {
                        int bar = runs[k + 2 * b + 2] - runs[k + 2 * b + 1], gap = runs[k + 2 * b + 3] - runs[k + 2 * b + 2];
                        ok = bar >= least && bar <= 0.3 * dpi && (b == 3 ? gap >= least : gap < wide);
                        code = code << 1 | (bar >= wide ? 1 : 0);
                    }
                    if (!ok || !PatchTypes.ContainsKey(code)) continue;
                    int start = runs[k + 1], end = runs[k + 8], tol = (int)(0.04 * dpi) + 1;
                    int[] run = open.Find(o => o[0] == PatchTypes[code] && Math.Abs(o[1] - start) <= tol && o[4] >= v - 2);
                    if (run == null) open.Add(new[] { PatchTypes[code], start, end, v, v });
                    else { run[1] = Math.Min(run[1], start); run[2] = Math.Max(run[2], end); run[4] = v; }
                }
                foreach (int[] o in open.FindAll(o => o[4] < v - 2 || v == across))
                {
                    open.Remove(o);
                    if (o[4] - o[3] + 1 < 0.25 * dpi) continue;
                    tagRECT r = down ? new tagRECT { left = o[3], right = o[4] + 1, top = o[1], bottom = o[2] } : new tagRECT { left = o[1], right = o[2], top = o[3], bottom = o[4] + 1 };
                    bool typeOk = typeCount == 0, inside = rectCount == 0;
                    for (int i = 0; i < typeCount; i++) typeOk |= types[i] == o[0];
                    for (int i = 0; i < rectCount; i++)
                        inside |= r.left >= rects[i].left && r.top >= rects[i].top && r.right <= rects[i].right && r.bottom <= rects[i].bottom;
                    if (typeOk && inside) found.Add(new ILTPCRESULT { Type = o[0], Orientation = down ? 4 : 1, Location = r });
                }
            }
        }
        return found;
    }

    /// <summary>
    /// Blank page: the paper colour is the commonest gray; ink is darker than it by more than
    /// tolerance. Ink that a grid of lines gridSize apart crosses is followed: parts under a
    /// 25th of an inch are noise, and with snakes on, thin parts (at most two pixels across)
    /// shorter than maxSize are scanner snakes; any other part makes the page not empty.
    /// </summary>
    public static bool Blank(ILTIMAGE* img, tagRECT* rects, int rectCount, int tolerance, int maxSize, int gridSize, bool snakes, out int paper)
    {
        int w = img->Width, h = img->Height;
        byte[] gray = Img.Gray(img);
        bool[] area = new bool[gray.Length];
        for (int i = 0; i < rectCount; i++)
            for (int y = Math.Max(0, rects[i].top); y < Math.Min(h, rects[i].bottom); y++)
                for (int x = Math.Max(0, rects[i].left); x < Math.Min(w, rects[i].right); x++) area[y * w + x] = true;
        int[] hist = new int[256];
        for (int i = 0; i < gray.Length; i++) if (rectCount == 0 || area[i]) hist[gray[i]]++;
        paper = Array.IndexOf(hist, hist.Max());
        bool[] ink = new bool[gray.Length], seen = new bool[gray.Length];
        for (int i = 0; i < gray.Length; i++) ink[i] = (rectCount == 0 || area[i]) && gray[i] < paper - tolerance;
        int grid = Math.Max(1, gridSize), least = Math.Max(2, Math.Max(img->HorizontalResolution, img->VerticalResolution) / 25);
        for (int i = 0; i < gray.Length; i++)
        {
            if (!ink[i] || seen[i] || (i % w % grid != grid / 2 && i / w % grid != grid / 2)) continue;
            List<int> part = Img.Fill(ink, seen, w, h, i);
            int l = w, t = h, r = 0, b = 0;
            foreach (int k in part) { l = Math.Min(l, k % w); r = Math.Max(r, k % w); t = Math.Min(t, k / w); b = Math.Max(b, k / w); }
            int length = Math.Max(r - l, b - t) + 1;
            if (length < least) continue;
            if (snakes && part.Count <= 2 * length && length < maxSize) continue;
            return false;
        }
        return true;
    }
}
