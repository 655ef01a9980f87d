/*
 * A target width and height; FolderName, e.g. "200x150", names that size's cache subfolder.
 */
namespace Velrero.Services.ImageSync;

internal readonly record struct ImageSize(int Width, int Height)
{
    public string FolderName => $"{Width}x{Height}";
}
