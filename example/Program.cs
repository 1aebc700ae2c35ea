/*
 * Prints what ImageInfo reads from an image file's header, decodes the file into an XImage and
 * prints its properties, then saves PNG and TIFF copies named after the input into the output
 * folder, creating it if needed.
 */
using System;
using System.IO;
using RalvaVio;

// Identifies an image file, loads it and saves it as PNG and as TIFF into a folder.
class Program
{
    static int Main(string[] args)
    {
        // Anything but exactly two arguments prints the usage to standard error and exits with
        // code 2.
        if (args.Length != 2)
        {
            Console.Error.WriteLine("usage: Example.exe IMAGE OUTPUT_FOLDER");
            return 2;
        }
        ImageInfo info = new ImageInfo(args[0]);
        Console.WriteLine($"file: {info.Width} x {info.Height} pixels, {info.HorizontalResolution} x {info.VerticalResolution} dpi, "
            + $"{info.BitsPerSample} bits per sample, compression {info.CompressionDescriptor}, {info.NumberOfPages} page(s)");

        XImage image = new XImage(args[0]);
        Console.WriteLine($"image: {image.Width} x {image.Height}, {image.BitsPerSample} bits, {image.ColorModel}, "
            + $"{image.HorizontalResolution} x {image.VerticalResolution} dpi");

        Directory.CreateDirectory(args[1]);
        // For example, photo.jpg and out give out/photo, so the copies become out/photo.png and
        // out/photo.tif.
        string name = Path.Combine(args[1], Path.GetFileNameWithoutExtension(args[0]));
        using (EncodePng png = new EncodePng())
            Console.WriteLine($"{name}.png: {image.Save(name + ".png", png)} bytes");
        using (EncodeTiff tiff = new EncodeTiff())
        {
            // 1-bit images get fax 4, any other depth JPEG.
            tiff.CompressionType = image.BitsPerSample == 1 ? EncodeTiff.Compression.CompressionFax4 : EncodeTiff.Compression.CompressionJpeg7;
            Console.WriteLine($"{name}.tif: {image.Save(name + ".tif", tiff)} bytes, {tiff.CompressionType}");
        }
        return 0;
    }
}
