namespace Velrero.Services.ImageSync;

public static partial class Config
{
    /// <summary>
    /// The folder of config.dat.bin: beside the executable; null while the file is not there, unless it is to be created.
    /// </summary>
    private static string? GetFileDirectory(bool create = false)
    {
        var directory = AppContext.BaseDirectory;
        return create || File.Exists(Path.Combine(directory, "config.dat.bin")) ? directory : null;
    }
}
