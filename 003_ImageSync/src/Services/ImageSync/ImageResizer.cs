using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace Velrero.Services.ImageSync;

internal static class ImageResizer
{
    public static ResizeResult ProcessFile(
        string sourcePath,
        string destinationRoot,
        string relativePath,
        DateTime sourceLastWriteUtc,
        IReadOnlyList<ImageSize> sizes)
    {
        var small = sizes[0];
        var large = sizes[1];

        string smallPath = BuildCachePath(destinationRoot, relativePath, small.Label);
        string largePath = BuildCachePath(destinationRoot, relativePath, large.Label);

        var smallSize = EnsureResized(sourcePath, smallPath, sourceLastWriteUtc, small);
        var largeSize = EnsureResized(sourcePath, largePath, sourceLastWriteUtc, large);

        return new ResizeResult(largeSize.Width, largeSize.Height);
    }

    private static (int Width, int Height) EnsureResized(
        string sourcePath,
        string destinationPath,
        DateTime sourceLastWriteUtc,
        ImageSize size)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(destinationPath)!);

        if (File.Exists(destinationPath))
        {
            var destinationLastWriteUtc = File.GetLastWriteTimeUtc(destinationPath);
            if (destinationLastWriteUtc >= sourceLastWriteUtc)
                return ReadImageSize(destinationPath);
        }

        using var target = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppArgb);
        using (var source = new Bitmap(sourcePath))
        using (var g = Graphics.FromImage(target))
        {
            g.CompositingQuality = CompositingQuality.HighQuality;
            g.SmoothingMode = SmoothingMode.HighQuality;
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            g.PixelOffsetMode = PixelOffsetMode.HighQuality;
            g.Clear(Color.Transparent);
            g.DrawImage(source, 0, 0, size.Width, size.Height);
        }

        target.Save(destinationPath, ImageFormat.Png);
        File.SetLastWriteTimeUtc(destinationPath, sourceLastWriteUtc);
        return (size.Width, size.Height);
    }

    private static (int Width, int Height) ReadImageSize(string path)
    {
        using var bitmap = new Bitmap(path);
        return (bitmap.Width, bitmap.Height);
    }

    private static string BuildCachePath(string destinationRoot, string relativePath, string sizeLabel)
    {
        if (string.IsNullOrWhiteSpace(relativePath))
            throw new InvalidOperationException("Relative path was empty during resize.");

        string directory = Path.GetDirectoryName(relativePath) ?? string.Empty;
        string fileName = Path.GetFileNameWithoutExtension(relativePath);

        string fileNameWithSuffix = $"{fileName}_{sizeLabel}.png";

        return Path.Combine(
            destinationRoot,
            directory,
            sizeLabel,
            fileNameWithSuffix);
    }
}

internal readonly record struct ResizeResult(int Width, int Height);
