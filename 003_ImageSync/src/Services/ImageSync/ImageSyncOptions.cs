/*
 * Builds the service settings from configuration keys, applying defaults, validation and range
 * clamps, and writes some repaired values back to Config. Load uses the first non-empty of three
 * source-folder keys as SourceRoot and falls back to the running assembly's folder for the cache
 * root. It throws InvalidOperationException when no source, host or database name is set, when the
 * port is out of range, or when the pool minimum exceeds the maximum. Image sizes come from
 * ParseSize, which returns a fallback instead of throwing.
 */
using System.Reflection;
using Velrero.DBWrapper;

namespace Velrero.Services.ImageSync;

internal sealed class ImageSyncOptions
{
    public required string SourceRoot { get; init; }
    public required string DestinationRoot { get; init; }

    public string? SourceUserName { get; set; }
    public string? SourcePassword { get; set; }

    public required string DbHost { get; init; }
    public int DbPort { get; init; }
    public required string DbDatabase { get; init; }
    public string? DbUserName { get; set; }
    public string? DbPassword { get; set; }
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

    public IReadOnlyList<ImageSize> Sizes { get; init; }
    public HashSet<string> SupportedExtensions { get; init; }

    /// <summary>
    /// True only when both the user name and the password are non-blank; one without the other
    /// counts as no credentials.
    /// </summary>
    public bool SourceRequiresCredentials =>
        !string.IsNullOrWhiteSpace(SourceUserName) &&
        !string.IsNullOrWhiteSpace(SourcePassword);

    public static ImageSyncOptions Load()
    {
        // Entries are trimmed, lowercased and given a leading dot, so "JPG, .Png,," becomes
        // {".jpg", ".png"}. Empty entries are dropped, and the set compares without regard to
        // case.
        var extensions = Config.GetStringValue("IMAGE_SYNC_EXTENSIONS",
                    ".jpg,.jpeg,.png,.webp")
                .Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)
                .Select(x => x.StartsWith('.') ? x.ToLowerInvariant() : "." + x.ToLowerInvariant())
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

        var sources = new string[] { Config.GetStringValue("VelreroImagesFolder"), Config.GetStringValue("VelreroImagesFolderLandaNor"), Config.GetStringValue("VelreroImagesFolderPitstop") };
        var destination = Config.GetStringValue("VelreroImagesFileCache");

        // Only the first non-empty source becomes SourceRoot; the other keys count only toward
        // this check.
        string[] validSources = sources.Where(s => s.HasValue()).ToArray();
        if (validSources.Length == 0)
            throw new InvalidOperationException("Missing VELRERO_IMAGES_FOLDER.");

        // With no cache folder configured, the directory of the running assembly is used and saved
        // back under the same key.
        if (destination.IsNullOrWhiteSpace())
        {
            var runningPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (runningPath.HasValue())
            {
                Config.SetValue("VelreroImagesFileCache", runningPath);
            }

            destination = runningPath;
        }

        var dbHost = Config.GetStringValue("DBHost", "localhost");
        var dbPort = Config.GetIntValue("DBPort", 5432);
        var dbDatabase = Config.GetStringValue("DBDatabase", "Velrero");
        if (!dbHost.HasValue())
            throw new InvalidOperationException("DBHost is required.");
        if (!dbDatabase.HasValue())
            throw new InvalidOperationException("DBDatabase is required.");
        if (dbPort is <= 0 or > 65535)
            throw new InvalidOperationException("DBPort must be between 1 and 65535.");

        // Out-of-range values are clamped, not rejected: DBTimeout 0 becomes 1, and DBMaxPoolSize
        // 5000 becomes 1000.
        var dbTimeout = Math.Clamp(Config.GetIntValue("DBTimeout", 30), 1, 3600);
        var dbCommandTimeout = Math.Clamp(Config.GetIntValue("DBCommandTimeout", 30), 1, 3600);
        var dbMinPoolSize = Math.Clamp(Config.GetIntValue("DBMinPoolSize", 1), 0, 100);
        var dbMaxPoolSize = Math.Clamp(Config.GetIntValue("DBMaxPoolSize", 100), 1, 1000);

        // Checked after clamping: min 50 with max 20 throws, while min 500 is first cut to 100.
        if (dbMinPoolSize > dbMaxPoolSize)
            throw new InvalidOperationException("DBMinPoolSize cannot be greater than DBMaxPoolSize.");

        var sizes = new[]
        {
            ParseSize("IMAGE_SYNC_SIZE_SMALL", Config.GetStringValue("IMAGE_SYNC_SIZE_SMALL"), 500, 500),
            ParseSize("IMAGE_SYNC_SIZE_LARGE", Config.GetStringValue("IMAGE_SYNC_SIZE_LARGE"), 900, 900)
        };

        return new ImageSyncOptions
        {
            SourceRoot = validSources[0],
            DestinationRoot = destination,
            SourceUserName = Config.GetStringValue("VelreroImagesFolderUser"),
            SourcePassword = Config.GetStringValue("VelreroImagesFolderPassword"),

            DbHost = dbHost,
            DbPort = dbPort,
            DbDatabase = dbDatabase,
            DbUserName = DBHelper.GetLocalConfigValue("DBUserName") ?? string.Empty,
            DbPassword = Config.GetStringValue("DBPassword"),
            DbTimeout = dbTimeout,
            DbCommandTimeout = dbCommandTimeout,
            DbPooling = Config.GetBoolValue("DBPooling", true),
            DbMinPoolSize = dbMinPoolSize,
            DbMaxPoolSize = dbMaxPoolSize,
            DbIncludeErrorDetail = Config.GetBoolValue("DBIncludeErrorDetail", false),

            UseWatcher = Config.GetBoolValue("IMAGE_SYNC_USE_WATCHER", true),
            DeleteMissingFiles = Config.GetBoolValue("IMAGE_SYNC_DELETE_MISSING", false),
            ScanIntervalSeconds = Math.Clamp(Config.GetIntValue("IMAGE_SYNC_SCAN_SECONDS", 300), 1, 24 * 3600),
            WatcherDebounceMilliseconds = Math.Clamp(Config.GetIntValue("IMAGE_SYNC_WATCHER_DEBOUNCE_MS", 750), 100, 15000),
            StableFileDelayMilliseconds = Math.Clamp(Config.GetIntValue("IMAGE_SYNC_STABLE_FILE_DELAY_MS", 500), 50, 15000),
            StableFileChecks = Math.Clamp(Config.GetIntValue("IMAGE_SYNC_STABLE_FILE_CHECKS", 3), 1, 10),

            Sizes = sizes,
            SupportedExtensions = extensions
        };
    }

    /// <summary>
    /// Accepts "N" or "WxH". Traces: "800" gives 800x800 and is written back as "800x800";
    /// "1200x800" gives 1200x800 and is not written back; "abc", "axb" and "1x2x3" give the
    /// fallback, which is written back; a blank value gives the fallback without a write.
    /// </summary>
    private static ImageSize ParseSize(string key, string? raw, int fallbackWidth, int fallbackHeight)
    {
        try
        {
            if (!string.IsNullOrWhiteSpace(raw))
            {
                string value = raw.Trim();

                // Handle WIDTHxHEIGHT format
                var parts = value.ToLowerInvariant().Split('x');

                if (parts.Length == 1)
                {
                    if (!int.TryParse(parts[0], out int size))
                    {
                        var defaultStr = $"{fallbackWidth}x{fallbackHeight}";
                        Config.SetValue(key, defaultStr);
                        return new ImageSize(fallbackWidth, fallbackHeight);
                    }

                    string sizeString = $"{size}x{size}";
                    Config.SetValue(key, sizeString);

                    return new ImageSize(size, size);
                }

                if (parts.Length > 2)
                    throw new InvalidOperationException();

                if (!int.TryParse(parts[0], out int width))
                    throw new InvalidOperationException("Invalid width");

                if (!int.TryParse(parts[1], out int height))
                    throw new InvalidOperationException("Invalid height");

                return new ImageSize(width, height);

            }

            return new ImageSize(fallbackWidth, fallbackHeight);
        }
        catch
        {
            string sizeString = $"{fallbackWidth}x{fallbackHeight}";

            Config.SetValue(key, sizeString);

            return new ImageSize(fallbackWidth, fallbackHeight);
        }
    }
}
