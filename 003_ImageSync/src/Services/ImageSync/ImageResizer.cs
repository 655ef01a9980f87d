/*
 * Writes one resized copy of a source image per requested size, under
 * destinationRoot/WxH/relativePath. A copy is rebuilt only when it is missing or older than the
 * source. Each new copy is stamped with the source's write time, which lets a later run compare
 * the two times to see that the copy is current.
 */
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
        // With an empty sizes list this returns (0, 0). Otherwise each pass overwrites the result,
        // so it reports the last size in the list.
        var result = default(ResizeResult);
        foreach (var size in sizes)
        {
            var resized = EnsureResized(sourcePath, BuildCachePath(destinationRoot, relativePath, size.FolderName), sourceLastWriteUtc, size);
            result = new ResizeResult(resized.Width, resized.Height);
        }

        return result;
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
            // Equal times count as current. Because a saved copy is stamped with the source time,
            // an unchanged source compares equal and skips the redraw. The size is then read from
            // the existing file.
            if (destinationLastWriteUtc >= sourceLastWriteUtc)
                return ReadImageSize(destinationPath);
        }

        // The target has exactly the requested dimensions, so the source is stretched to fit. For
        // example, 800x600 drawn into 200x200 is not letterboxed.
        using var target = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppArgb);
        ImageFormat format;
        using (var source = new Bitmap(sourcePath))
        using (var g = Graphics.FromImage(target))
        {
            // The format is taken from the source before it is disposed, so the copy is saved in
            // the same encoding as the input.
            format = source.RawFormat;
            g.CompositingQuality = CompositingQuality.HighQuality;
            g.SmoothingMode = SmoothingMode.HighQuality;
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            g.PixelOffsetMode = PixelOffsetMode.HighQuality;
            g.Clear(Color.Transparent);
            g.DrawImage(source, 0, 0, size.Width, size.Height);
        }

        target.Save(destinationPath, format);
        // The stamp must come after Save, because Save sets the write time to now.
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
        // An empty relative path would make the target the size folder itself.
        if (string.IsNullOrWhiteSpace(relativePath))
            throw new InvalidOperationException("Relative path was empty during resize.");

        // For example, root D:\out, size 200x150 and "a/b.jpg" give D:\out\200x150\a\b.jpg on
        // Windows.
        return Path.Combine(
            destinationRoot,
            sizeLabel,
            relativePath.Replace('/', Path.DirectorySeparatorChar));
    }
}

internal readonly record struct ResizeResult(int Width, int Height);
