/*
 * Copies a source image into a destination tree, under a name that changes with the source's write
 * time, and writes scaled copies for each requested size. ProcessFile copies the source to a .tmp
 * file, reads its dimensions, and renders eleven variants per size from that temp copy, each into
 * its own folder. The main copy is moved into place last, so the plain-named file appears only
 * after all its variants exist. Each output is first written as .tmp and then moved over any
 * existing file.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using DrawingBitmap = System.Drawing.Bitmap;
using DrawingColor = System.Drawing.Color;
using DrawingEncoder = System.Drawing.Imaging.Encoder;
using DrawingGraphics = System.Drawing.Graphics;
using DrawingImage = System.Drawing.Image;

namespace Velrero.Services.ImageSync;

internal readonly record struct ResizeResult(int Width, int Height);

internal readonly record struct ImageSize(int Width, int Height)
{
    /// <summary>
    /// Width 200 gives "x200"; the height is not part of the label.
    /// </summary>
    public string Label => $"x{Width}";
}

internal static class ImageResizer
{
    public static ResizeResult ProcessFile(
        string sourcePath,
        string destinationRoot,
        string relativePath,
        DateTime sourceLastWriteUtc,
        IReadOnlyList<ImageSize> sizes)
    {
        string? folder = Path.GetDirectoryName(relativePath);
        string fileName = Path.GetFileName(relativePath);
        string nameNoExt = Path.GetFileNameWithoutExtension(fileName);
        string ext = Path.GetExtension(fileName);

        // "photo.jpg" becomes "photo_var_<hash>.jpg". The hash input includes the write time, so a
        // changed source gets a new name while earlier outputs keep their old names.
        string variantHash = ComputeVariantHash(nameNoExt, sourceLastWriteUtc);
        string fileNameVar = $"{nameNoExt}_var_{variantHash}{ext}";

        // For a bare file name, GetDirectoryName returns an empty string rather than null, and
        // combining the root with an empty part yields the root itself.
        string? outputFolder = folder == null ? destinationRoot : Path.Combine(destinationRoot, folder);
        Directory.CreateDirectory(outputFolder);

        string mainOut = Path.Combine(outputFolder, fileNameVar);
        string mainTemp = mainOut + ".tmp";

        File.Copy(sourcePath, mainTemp, overwrite: true);

        var imageInfo = GetBitmapDimensions(sourcePath);

        foreach (var s in sizes)
        {
            // A size is skipped only when the source is smaller in both dimensions; one dimension
            // at or above the target is enough to render it.
            if (imageInfo.Width < s.Width && imageInfo.Height < s.Height)
                continue;

            string stemWoExt = Path.GetFileNameWithoutExtension(mainOut);
            var outputDir = Path.GetDirectoryName(mainTemp);

            // All eleven entries get the same pixels and differ only in suffix and folder. For
            // size 200 and stem "photo_var_ab12cd34", the second entry is
            // "thumbs\photo_var_ab12cd34_x200_thm.jpg".
            var variants = new[]
            {
                (variant: s.Label, outDir: outputDir),
                (variant: $"{s.Label}_thm", outDir: Path.Combine(outputDir!, "thumbs")),
                (variant: $"{s.Label}_th1", outDir: Path.Combine(outputDir!, "thumbs_1")),
                (variant: $"{s.Label}_th2", outDir: Path.Combine(outputDir!, "thumbs_2")),
                (variant: $"{s.Label}_tm3", outDir: Path.Combine(outputDir!, "thumbs_3")),
                (variant: $"{s.Label}_tm4", outDir: Path.Combine(outputDir!, "thumbs_4")),
                (variant: $"{s.Label}_tm5", outDir: Path.Combine(outputDir!, "thumbs_5")),
                (variant: $"{s.Label}_tm6", outDir: Path.Combine(outputDir!, "thumbs_6")),
                (variant: $"{s.Label}_tm7", outDir: Path.Combine(outputDir!, "thumbs_7")),
                (variant: $"{s.Label}_tm8", outDir: Path.Combine(outputDir!, "thumbs_8")),
                (variant: $"{s.Label}_tm9", outDir: Path.Combine(outputDir!, "thumbs_9"))
            };

            foreach (var (variant, outDir) in variants)
            {
                Directory.CreateDirectory(outDir!);
                string path = $"{outDir}\\{stemWoExt}_{variant}{Path.GetExtension(mainOut)}";
                string temp = path + ".tmp";

                // Each variant is rendered from the temp copy, not from the source path.
                ResizeImage(mainTemp, temp, s.Width, s.Height);
                File.Move(temp, path, overwrite: true);
            }
        }

        File.Move(mainTemp, mainOut, overwrite: true);

        return imageInfo;
    }

    private static ResizeResult GetBitmapDimensions(string path)
    {
        using DrawingImage source = DrawingImage.FromFile(path);

        return new ResizeResult(source.Width, source.Height);
    }

    private static void ResizeImage(string sourcePath, string destinationPath, int maxW, int maxH)
    {
        using DrawingImage source = DrawingImage.FromFile(sourcePath);

        // The scale fits the image inside the box, keeps the aspect ratio, and is capped at 1 so
        // images never grow. For 1000x500 into 200x200 the scale is min(0.2, 0.4) = 0.2, giving
        // 200x100; into 150x125 it is 0.15, giving 150x75.
        var scale = Math.Min((double)maxW / source.Width, (double)maxH / source.Height);
        scale = Math.Min(1.0, scale);

        // Math.Max(1, …) stops a very thin image from rounding to a zero dimension, which Bitmap
        // rejects.
        int newW = Math.Max(1, (int)Math.Round(source.Width * scale));
        int newH = Math.Max(1, (int)Math.Round(source.Height * scale));

        using DrawingBitmap resized = new(newW, newH);
        using (DrawingGraphics graphics = DrawingGraphics.FromImage(resized))
        {
            graphics.Clear(DrawingColor.Transparent);
            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
            graphics.DrawImage(source, 0, 0, newW, newH);
        }

        // The encoder is chosen to match the source's own format, so each output keeps the source
        // format; a format with no matching encoder throws before anything is saved.
        ImageCodecInfo? codec = ImageCodecInfo.GetImageEncoders()
            .FirstOrDefault(c => c.FormatID == source.RawFormat.Guid);
        if (codec == null)
            throw new InvalidOperationException($"Unsupported encoding: {sourcePath}");

        using var parameters = new EncoderParameters(1);
        parameters.Param[0] = new EncoderParameter(DrawingEncoder.Quality, 92L);
        resized.Save(destinationPath, codec, parameters);
    }

    private static string ComputeVariantHash(
        string name,
        DateTime sourceLastWriteUtc)
    {
        var input = $"{name}|{sourceLastWriteUtc.Ticks}";
        // "x8" formats the hash as lowercase hex, padded to at least eight digits.
        return StringHash.ComputeStringHash(input).ToString("x8");
    }
}
