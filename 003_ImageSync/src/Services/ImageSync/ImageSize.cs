namespace Velrero.Services.ImageSync;

internal readonly record struct ImageSize(int Width, int Height)
{
    public string Label => $"{Width}x{Height}";
}
