/*
 * Holds the run mode, parsed from the first command-line argument, and the two database record
 * shapes that ImageSyncEngine reads and writes. ImageSyncOptions.Load builds all settings from
 * Config values with defaults, and fixes the remaining tuning numbers.
 */
namespace Velrero.Services.ImageSync;

internal enum ImageSyncMode
{
    Watch,
    ScanOnce
}

/// <summary>
/// A scan compares SourceLength and SourceLastWriteAt with the file on disk to decide whether it
/// must be processed again; RelativePath is the slash-separated lookup key.
/// </summary>
internal sealed class ImageSyncRecord
{
    public long Id { get; set; }

    public string RelativePath { get; set; } = string.Empty;

    public string? ArticleNumber { get; set; }

    public string FileName { get; set; } = string.Empty;

    public long SourceLength { get; set; }

    public DateTime SourceLastWriteAt { get; set; }

    public DateTime UpdatedAt { get; set; }
}

/// <summary>
/// The shape written after a file is processed; it has no Id, and its required init-only members
/// make every upsert carry a path, file name, length and both timestamps, while ArticleNumber may
/// be null.
/// </summary>
internal sealed class ImageSyncRecordUpsert
{
    public required string RelativePath { get; init; }

    public string? ArticleNumber { get; init; }

    public required string FileName { get; init; }

    public required long SourceLength { get; init; }

    public required DateTime SourceLastWriteAt { get; init; }

    public required DateTime UpdatedAt { get; init; }
}

internal static class ImageSyncModeExtensions
{
    /// <summary>
    /// No arguments mean Watch. Only the first argument is read, after trimming and lowercasing, so
    /// " SCAN " gives ScanOnce; any other value throws an ArgumentException that names the accepted
    /// values.
    /// </summary>
    public static ImageSyncMode Parse(string[] args)
    {
        if (args.Length == 0)
        {
            return ImageSyncMode.Watch;
        }

        return (args[0] ?? string.Empty).Trim().ToLowerInvariant() switch
        {
            "watch" or "w" or "--watch" => ImageSyncMode.Watch,
            "scan-once" or "scan" or "--scan-once" or "--scan" => ImageSyncMode.ScanOnce,
            _ => throw new ArgumentException($"Unknown mode '{args[0]}'. Supported values: watch, scan-once.")
        };
    }
}

internal sealed class ImageSyncOptions
{
    /// <summary>
    /// Shared by every options instance built by Load and exposed only as IReadOnlyList.
    /// </summary>
    private static readonly ImageSize[] DefaultSizes =
    [
        new(64, 64),
        new(128, 128),
        new(256, 256)
    ];

    private static readonly HashSet<string> DefaultExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ".jpg",
        ".jpeg",
        ".png",
        ".bmp",
        ".gif",
        ".tif",
        ".tiff"
    };

    public required string SourceRoot { get; init; }

    public required string DestinationRoot { get; init; }

    public string SourceUserName { get; set; } = string.Empty;

    public string SourcePassword { get; set; } = string.Empty;

    public required string DbHost { get; init; }

    public int DbPort { get; init; }

    public required string DbDatabase { get; init; }

    public string DbUserName { get; set; } = string.Empty;

    public string DbPassword { get; set; } = string.Empty;

    public int DbTimeout { get; init; }

    public int DbCommandTimeout { get; init; }

    public bool DbPooling { get; init; }

    public int DbMinPoolSize { get; init; }

    public int DbMaxPoolSize { get; init; }

    public bool DbIncludeErrorDetail { get; init; }

    public bool UseWatcher { get; init; }

    public bool DeleteMissingFiles { get; init; }

    public int ScanIntervalSeconds { get; init; }

    public int WatcherDebounceMilliseconds { get; init; }

    public int StableFileDelayMilliseconds { get; init; }

    public int StableFileChecks { get; init; }

    public IReadOnlyList<ImageSize> Sizes { get; init; } = [];

    /// <summary>
    /// Load replaces this with a copy of DefaultExtensions, so adding to one instance's set leaves
    /// the defaults untouched.
    /// </summary>
    public HashSet<string> SupportedExtensions { get; init; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// True only for a UNC path with a non-blank user name; a local path never asks for
    /// credentials, even when a user name is set.
    /// </summary>
    public bool SourceRequiresCredentials => SourceRoot.StartsWith(@"\\", StringComparison.Ordinal) && !string.IsNullOrWhiteSpace(SourceUserName);

    /// <summary>
    /// Only the paths, the source credentials and the database connection values come from Config;
    /// the timeouts, pool sizes, scan and watcher timings, sizes and extensions are fixed here.
    /// </summary>
    public static ImageSyncOptions Load()
    {
        var defaultDestinationRoot = Path.Combine(AppContext.BaseDirectory, "images");

        return new ImageSyncOptions
        {
            SourceRoot = NormalizePath(Config.GetStringValue("SourceRoot", @"\\fileserver.example\ImagesWeb\Images")),
            DestinationRoot = NormalizePath(Config.GetStringValue("DestinationRoot", defaultDestinationRoot)),
            SourceUserName = Config.GetStringValue("SourceUserName", ""),
            SourcePassword = Config.GetStringValue("SourcePassword", ""),
            DbHost = Config.GetStringValue("DB_HOST", "db-test.example"),
            DbPort = Config.GetIntValue("DB_PORT", 5432),
            DbDatabase = Config.GetStringValue("DB_DATA_BASE", "velrero"),
            DbUserName = Config.GetStringValue("DB_USER_NAME", ""),
            DbPassword = Config.GetStringValue("DB_PASSWORD", ""),
            DbTimeout = 15,
            DbCommandTimeout = 30,
            DbPooling = true,
            DbMinPoolSize = 0,
            DbMaxPoolSize = 100,
            DbIncludeErrorDetail = true,
            UseWatcher = true,
            DeleteMissingFiles = true,
            ScanIntervalSeconds = 300,
            WatcherDebounceMilliseconds = 1500,
            StableFileDelayMilliseconds = 800,
            StableFileChecks = 3,
            Sizes = DefaultSizes,
            SupportedExtensions = new HashSet<string>(DefaultExtensions, StringComparer.OrdinalIgnoreCase)
        };
    }

    /// <summary>
    /// Trims spaces and surrounding quotes, and a blank value gives an empty string. A UNC path is
    /// kept as given, minus trailing slashes; any other path is made absolute against the current
    /// directory and loses its trailing separator, so "images/" becomes the full path of images.
    /// </summary>
    private static string NormalizePath(string path)
    {
        var trimmed = (path ?? string.Empty).Trim().Trim('"');
        if (string.IsNullOrWhiteSpace(trimmed))
        {
            return string.Empty;
        }

        if (trimmed.StartsWith(@"\\", StringComparison.Ordinal)) return trimmed.TrimEnd('\\', '/');

        return Path.GetFullPath(trimmed).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
    }
}
