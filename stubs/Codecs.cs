// Stand-in for the native imaging library: decoding, encoding and identifying image files.
// BMP, PNG, JPEG and GIF go through System.Drawing, TIFF through LibTiff.Net, JPEG 2000 through
// the opj_compress and opj_decompress tools.
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using BitMiracle.LibTiff.Classic;

internal static unsafe class Codecs
{
    public const int TIFF = 1, BMP = 2, PNG = 3, JPEG = 4, GIF = 5, DIB = 6, JPEG2000 = 10;

    public static int Detect(byte[] d)
    {
        if (d.Length < 12) return 0;
        if (d[0] == 'B' && d[1] == 'M') return BMP;
        if (d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G') return PNG;
        if (d[0] == 0xFF && d[1] == 0xD8) return JPEG;
        if (d[0] == 'G' && d[1] == 'I' && d[2] == 'F') return GIF;
        if ((d[0] == 'I' && d[1] == 'I' && d[2] == 42) || (d[0] == 'M' && d[1] == 'M' && d[3] == 42)) return TIFF;
        if (d[4] == 'j' && d[5] == 'P' && d[6] == ' ' && d[7] == ' ') return JPEG2000;
        return 0;
    }

    public static int Decode(ILTIMAGE** pOut, byte[] data, int format, int page)
    {
        if (format == DIB && data.Length > 40)
        {
            // a DIB is a BMP without its file header: put one in front
            int bits = BitConverter.ToInt16(data, 14), used = BitConverter.ToInt32(data, 32);
            int offset = 14 + BitConverter.ToInt32(data, 0) + 4 * (used != 0 ? used : bits <= 8 ? 1 << bits : 0);
            byte[] bmp = new byte[data.Length + 14];
            bmp[0] = (byte)'B'; bmp[1] = (byte)'M';
            BitConverter.GetBytes(bmp.Length).CopyTo(bmp, 2);
            BitConverter.GetBytes(offset).CopyTo(bmp, 10);
            data.CopyTo(bmp, 14);
            data = bmp;
            format = BMP;
        }
        int found = Detect(data);
        if (found == 0 || (format != 0 && format != found)) return NativeMethods.ERR_FORMAT;
        if (found == TIFF) return DecodeTiff(pOut, data, page);
        if (page != 0) return NativeMethods.ERR_PAGE;
        if (found == JPEG2000)
        {
            data = RunOpj("opj_decompress", data, ".jp2", ".bmp", "");
            if (data == null) return NativeMethods.ERR_FORMAT;
        }
        using (Bitmap b = new Bitmap(new MemoryStream(data)))
            *pOut = Img.FromBitmap(b);
        if (found == PNG && data[25] == 0 && (*pOut)->BitsPerSample == 24)
        {
            // System.Drawing reads a gray PNG as colour
            ILTIMAGE* rgb = *pOut;
            *pOut = Img.FromGray(Img.Gray(rgb), rgb->Width, rgb->Height, rgb->HorizontalResolution, rgb->VerticalResolution);
            NativeMethods.delete(rgb);
        }
        if (found == BMP)
        {
            // System.Drawing does not read a BMP's resolution
            (*pOut)->HorizontalResolution = Ppm(data, 38);
            (*pOut)->VerticalResolution = Ppm(data, 42);
        }
        return 0;
    }

    static int DecodeTiff(ILTIMAGE** pOut, byte[] data, int page)
    {
        using (Tiff t = Open(data))
        {
            if (t == null) return NativeMethods.ERR_FORMAT;
            if (!t.SetDirectory((short)page)) return NativeMethods.ERR_PAGE;
            int w = Int(t, TiffTag.IMAGEWIDTH), h = Int(t, TiffTag.IMAGELENGTH);
            int bits = Int(t, TiffTag.BITSPERSAMPLE, 1), spp = Int(t, TiffTag.SAMPLESPERPIXEL, 1);
            Photometric ph = (Photometric)Int(t, TiffTag.PHOTOMETRIC);
            ILTIMAGE* p;
            if (spp == 1 && (bits == 1 || bits == 8))
            {
                p = Img.Alloc(w, h, 0, 0, bits);
                byte[] row = new byte[t.ScanlineSize()];
                for (int y = 0; y < h; y++)
                {
                    if (!t.ReadScanline(row, y)) { NativeMethods.delete(p); return NativeMethods.ERR_FORMAT; }
                    fixed (byte* r = row) Buffer.MemoryCopy(r, Img.Row(p, y), p->Stride, Math.Min(row.Length, p->Stride));
                }
                FieldValue[] map = t.GetField(TiffTag.COLORMAP);
                for (int i = 0; i < p->PaletteEntries; i++)
                {
                    if (map != null)
                        Img.Palette(p)[i] = 0xFF000000 | (uint)(map[0].ToShortArray()[i] >> 8 & 255) << 16 | (uint)(map[1].ToShortArray()[i] >> 8 & 255) << 8 | (uint)(map[2].ToShortArray()[i] >> 8 & 255);
                    else if (ph == Photometric.MINISWHITE)
                        Img.Palette(p)[i] = ~Img.Palette(p)[i] | 0xFF000000;
                }
            }
            else
            {
                int[] raster = new int[w * h];
                if (!t.ReadRGBAImageOriented(w, h, raster, Orientation.TOPLEFT)) return NativeMethods.ERR_FORMAT;
                p = Img.Alloc(w, h, 0, 0, 24);
                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w; x++)
                    {
                        int c = raster[y * w + x];   // ABGR
                        Img.SetRaw(p, x, y, (c & 255) << 16 | (c & 0xFF00) | (c >> 16 & 255));
                    }
            }
            p->HorizontalResolution = Resolution(t, TiffTag.XRESOLUTION);
            p->VerticalResolution = Resolution(t, TiffTag.YRESOLUTION);
            *pOut = p;
            return 0;
        }
    }

    /// <summary>A BMP's resolution in dpi; 96 where it has none.</summary>
    static int Ppm(byte[] data, int at) => BitConverter.ToInt32(data, at) > 0 ? (int)Math.Round(BitConverter.ToInt32(data, at) * 0.0254) : 96;

    public static Tiff Open(byte[] data) => Tiff.ClientOpen("image", "r", new MemoryStream(data), new TiffStream());

    static int Int(Tiff t, TiffTag tag, int missing = 0)
    {
        FieldValue[] v = t.GetFieldDefaulted(tag);
        return v == null ? missing : v[0].ToInt();
    }

    static int Resolution(Tiff t, TiffTag tag)
    {
        FieldValue[] v = t.GetField(tag);
        if (v == null) return 72;
        double r = v[0].ToDouble();
        return (int)Math.Round(Int(t, TiffTag.RESOLUTIONUNIT, 2) == (int)ResUnit.CENTIMETER ? r * 2.54 : r);
    }

    public static int Info(byte[] data, int page, bool usePageNumberTags, bool countPages, ILTIMAGEINFO* info)
    {
        info->Format = Detect(data);
        if (info->Format == TIFF)
        {
            using (Tiff t = Open(data))
            {
                if (t == null) return NativeMethods.ERR_FORMAT;
                FieldValue[] pn = t.GetField(TiffTag.PAGENUMBER);
                if (usePageNumberTags && pn != null && pn[1].ToInt() > 0)
                    info->NumberOfPages = pn[1].ToInt();
                else if (countPages)
                    info->NumberOfPages = t.NumberOfDirectories();
                else
                    info->NumberOfPages = t.ReadDirectory() ? 2 : 1;
                if (!t.SetDirectory((short)page)) return NativeMethods.ERR_PAGE;
                info->Width = Int(t, TiffTag.IMAGEWIDTH);
                info->Height = Int(t, TiffTag.IMAGELENGTH);
                info->HorizontalResolution = Resolution(t, TiffTag.XRESOLUTION);
                info->VerticalResolution = Resolution(t, TiffTag.YRESOLUTION);
                info->BitsPerSample = Int(t, TiffTag.BITSPERSAMPLE, 1);
                switch ((Compression)Int(t, TiffTag.COMPRESSION, 1))
                {
                    case Compression.NONE: info->Compression = 0; break;
                    case Compression.CCITTRLE: info->Compression = 1; break;
                    case Compression.PACKBITS: info->Compression = 2; break;
                    case Compression.CCITTFAX3: info->Compression = (Int(t, TiffTag.T4OPTIONS) & 1) != 0 ? 4 : 3; break;
                    case Compression.CCITTFAX4: info->Compression = 5; break;
                    case Compression.OJPEG: info->Compression = 9; break;
                    case Compression.JPEG: info->Compression = 10; break;
                    case Compression.LZW: info->Compression = 11; break;
                    default: info->Compression = 8; break;
                }
                return 0;
            }
        }
        if (info->Format == 0) return NativeMethods.ERR_FORMAT;
        if (page != 0) return NativeMethods.ERR_PAGE;
        byte[] pixels = info->Format == JPEG2000 ? RunOpj("opj_decompress", data, ".jp2", ".bmp", "") : data;
        if (pixels == null) return NativeMethods.ERR_FORMAT;
        using (Bitmap b = new Bitmap(new MemoryStream(pixels)))
        {
            info->Width = b.Width;
            info->Height = b.Height;
            info->HorizontalResolution = info->Format == BMP ? Ppm(data, 38) : Img.Dpi(b.HorizontalResolution);
            info->VerticalResolution = info->Format == BMP ? Ppm(data, 42) : Img.Dpi(b.VerticalResolution);
            info->BitsPerSample = Image.GetPixelFormatSize(b.PixelFormat) <= 8 ? Image.GetPixelFormatSize(b.PixelFormat) : 8;
            info->Compression = info->Format == BMP ? 0 : info->Format == PNG || info->Format == JPEG2000 ? 8 : info->Format == JPEG ? 10 : 11;
            info->NumberOfPages = 1;
        }
        return 0;
    }

    public static int Encode(ILTIMAGE* p, int format, int value, out byte[] data)
    {
        data = null;
        MemoryStream ms = new MemoryStream();
        switch (format)
        {
            case BMP:
            case DIB:
            case PNG:
                using (Bitmap b = Img.ToBitmap(p))
                    b.Save(ms, format == PNG ? ImageFormat.Png : ImageFormat.Bmp);
                data = Stamp(ms.ToArray(), format == PNG ? PNG : BMP, p);
                if (format == DIB)
                {
                    byte[] dib = new byte[data.Length - 14];
                    Array.Copy(data, 14, dib, 0, dib.Length);
                    data = dib;
                }
                return 0;
            case JPEG:
                using (Bitmap b = Img.ToBitmap(p))
                using (Bitmap rgb = new Bitmap(b.Width, b.Height, PixelFormat.Format24bppRgb))
                {
                    rgb.SetResolution(b.HorizontalResolution, b.VerticalResolution);
                    using (Graphics g = Graphics.FromImage(rgb)) g.DrawImageUnscaled(b, 0, 0);
                    EncoderParameters e = new EncoderParameters(1);
                    e.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)value);
                    rgb.Save(ms, Array.Find(ImageCodecInfo.GetImageEncoders(), c => c.FormatID == ImageFormat.Jpeg.Guid), e);
                }
                data = Stamp(ms.ToArray(), JPEG, p);
                return 0;
            case TIFF:
                using (Tiff t = Tiff.ClientOpen("image", "w", ms, new TiffStream()))
                {
                    int ret = WriteTiffPage(t, p, value);
                    if (ret < 0) return ret;
                }
                data = ms.ToArray();
                return 0;
            case JPEG2000:
                bool color = p->BitsPerSample == 24;
                MemoryStream pnm = new MemoryStream();
                byte[] head = System.Text.Encoding.ASCII.GetBytes((color ? "P6\n" : "P5\n") + p->Width + " " + p->Height + "\n255\n");
                pnm.Write(head, 0, head.Length);
                for (int y = 0; y < p->Height; y++)
                    for (int x = 0; x < p->Width; x++)
                    {
                        int c = Img.Rgb(p, x, y);
                        if (color) { pnm.WriteByte((byte)(c >> 16)); pnm.WriteByte((byte)(c >> 8)); pnm.WriteByte((byte)c); }
                        else pnm.WriteByte((byte)Img.Lum(c));
                    }
                // up to six resolution levels, as many as the smaller side holds
                int levels = 1;
                while (levels < 6 && 1 << levels <= Math.Min(p->Width, p->Height)) levels++;
                data = RunOpj("opj_compress", pnm.ToArray(), color ? ".ppm" : ".pgm", ".jp2", "-n " + levels + (value > 1 ? " -r " + value : ""));
                return data == null ? NativeMethods.ERR_IO : 0;
        }
        return NativeMethods.ERR_FORMAT;
    }

    /// <summary>
    /// Writes the resolution that System.Drawing leaves out: a BMP's pixels per metre, a JPEG's
    /// JFIF density, a PNG's pHYs chunk.
    /// </summary>
    static byte[] Stamp(byte[] data, int format, ILTIMAGE* p)
    {
        int h = p->HorizontalResolution, v = p->VerticalResolution;
        if (format == BMP)
        {
            BitConverter.GetBytes((int)Math.Round(h / 0.0254)).CopyTo(data, 38);
            BitConverter.GetBytes((int)Math.Round(v / 0.0254)).CopyTo(data, 42);
        }
        else if (format == JPEG && data[6] == 'J' && data[7] == 'F' && data[13] < 2)
        {
            data[13] = 1;
            data[14] = (byte)(h >> 8); data[15] = (byte)h; data[16] = (byte)(v >> 8); data[17] = (byte)v;
        }
        else if (format == PNG)
        {
            byte[] chunk = new byte[21];
            uint[] fields = { 9, 0x70485973, (uint)Math.Round(h / 0.0254), (uint)Math.Round(v / 0.0254) };
            for (int i = 0; i < 16; i++) chunk[i] = (byte)(fields[i / 4] >> (24 - 8 * (i % 4)));
            chunk[16] = 1;
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 17; i++)
            {
                crc ^= chunk[i];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            for (int i = 0; i < 4; i++) chunk[17 + i] = (byte)(~crc >> (24 - 8 * i));
            byte[] png = new byte[data.Length + chunk.Length];
            Array.Copy(data, png, 33);
            chunk.CopyTo(png, 33);
            Array.Copy(data, 33, png, 54, data.Length - 33);
            data = png;
        }
        return data;
    }

    /// <summary>
    /// One page: fax 3 (1D or 2D) or fax 4 for 1-bit images, JPEG for gray and colour; the codes
    /// are those of CompressionDescriptor.
    /// </summary>
    public static int WriteTiffPage(Tiff t, ILTIMAGE* p, int compression)
    {
        bool bw = p->BitsPerSample == 1, fax = compression >= 3 && compression <= 5, jpeg = compression == 9 || compression == 10;
        if (bw != fax || !(fax || jpeg)) return NativeMethods.ERR_COMPRESSION;
        bool gray = p->BitsPerSample == 8;
        for (int i = 0; i < p->PaletteEntries && gray; i++)
        {
            uint c = Img.Palette(p)[i];
            gray = (c & 255) == (c >> 8 & 255) && (c & 255) == (c >> 16 & 255);
        }
        int spp = bw || gray ? 1 : 3;
        t.SetField(TiffTag.IMAGEWIDTH, p->Width);
        t.SetField(TiffTag.IMAGELENGTH, p->Height);
        t.SetField(TiffTag.BITSPERSAMPLE, bw ? 1 : 8);
        t.SetField(TiffTag.SAMPLESPERPIXEL, spp);
        t.SetField(TiffTag.ROWSPERSTRIP, p->Height);
        t.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
        t.SetField(TiffTag.XRESOLUTION, (float)p->HorizontalResolution);
        t.SetField(TiffTag.YRESOLUTION, (float)p->VerticalResolution);
        t.SetField(TiffTag.RESOLUTIONUNIT, ResUnit.INCH);
        t.SetField(TiffTag.PHOTOMETRIC, bw ? Photometric.MINISWHITE : spp == 1 ? Photometric.MINISBLACK : Photometric.RGB);
        t.SetField(TiffTag.COMPRESSION, compression == 5 ? Compression.CCITTFAX4 : fax ? Compression.CCITTFAX3 : Compression.JPEG);
        if (compression == 4) t.SetField(TiffTag.T4OPTIONS, Group3Opt.ENCODING2D);
        if (jpeg) t.SetField(TiffTag.JPEGQUALITY, 75);
        byte[] row = new byte[t.ScanlineSize()];
        for (int y = 0; y < p->Height; y++)
        {
            Array.Clear(row, 0, row.Length);
            for (int x = 0; x < p->Width; x++)
            {
                int c = Img.Rgb(p, x, y);
                if (bw) { if (Img.Lum(c) < 128) row[x >> 3] |= (byte)(0x80 >> (x & 7)); }
                else if (spp == 1) row[x] = (byte)c;
                else { row[3 * x] = (byte)(c >> 16); row[3 * x + 1] = (byte)(c >> 8); row[3 * x + 2] = (byte)c; }
            }
            if (!t.WriteScanline(row, y)) return NativeMethods.ERR_IO;
        }
        return t.WriteDirectory() ? 0 : NativeMethods.ERR_IO;
    }

    /// <summary>Runs an OpenJPEG tool on data in a temporary file; null when it fails.</summary>
    static byte[] RunOpj(string tool, byte[] data, string inExt, string outExt, string options)
    {
        string stem = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        try
        {
            File.WriteAllBytes(stem + inExt, data);
            ProcessStartInfo si = new ProcessStartInfo(tool, "-i " + stem + inExt + " -o " + stem + outExt + " " + options)
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (Process pr = Process.Start(si))
            {
                pr.StandardOutput.ReadToEnd();
                pr.StandardError.ReadToEnd();
                pr.WaitForExit();
                return pr.ExitCode == 0 && File.Exists(stem + outExt) ? File.ReadAllBytes(stem + outExt) : null;
            }
        }
        catch (System.ComponentModel.Win32Exception)
        {
            return null;
        }
        finally
        {
            File.Delete(stem + inExt);
            File.Delete(stem + outExt);
        }
    }
}
