/*
 * Holds every setting the image sync run uses and builds them from config.dat.bin through Config.
 * Load reads paths and database settings with defaults, exits the process when a required value is
 * blank, and fixes the watcher, timing, size and extension settings in code. Credentials are read
 * last and may come back as empty strings, a case SourceRequiresCredentials reports.
 */
using System;
using System.Collections.Generic;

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
    /// <summary>
    /// Each entry produces eleven output files per source through ImageResizer, unless the source
    /// is smaller than it in both dimensions.
    /// </summary>
    public IReadOnlyList<ImageSize> Sizes { get; init; } = [];
    /// <summary>
    /// Entries include the leading dot and are matched ignoring case.
    /// </summary>
    public HashSet<string> SupportedExtensions { get; init; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// True when either the user name or the password is blank; Program then refuses to run.
    /// </summary>
    public bool SourceRequiresCredentials =>
        string.IsNullOrWhiteSpace(SourceUserName) || string.IsNullOrWhiteSpace(SourcePassword);

    public static ImageSyncOptions Load()
    {
        var sourceRoot = Config.GetStringValue("SYNC_SOURCE_ROOT");
        var destinationRoot = Config.GetStringValue("SYNC_DESTINATION_ROOT");
        // Both keys are read on every call: the fallback is evaluated first and passed as the
        // default. If SYNC_DB_HOST is missing and IIS_WWW_SITE_DB_SERVER=db1, the result is "db1".
        var dbHost = Config.GetStringValue("SYNC_DB_HOST",
            Config.GetStringValue("IIS_WWW_SITE_DB_SERVER"));
        var dbDatabase = Config.GetStringValue("SYNC_DB_NAME",
            Config.GetStringValue("IIS_WWW_SITE_DB_NAME"));
        // A SYNC_DB_PORT that is present but does not parse also falls back, to the value of
        // IIS_WWW_SITE_DB_PORT or else 1433.
        var dbPort = Config.GetIntValue("SYNC_DB_PORT",
            Config.GetIntValue("IIS_WWW_SITE_DB_PORT", 1433));
        var dbTimeout = Config.GetIntValue("SYNC_DB_TIMEOUT", 5);
        var dbCommandTimeout = Config.GetIntValue("SYNC_DB_COMMAND_TIMEOUT", 120);
        var dbPooling = Config.GetBoolValue("SYNC_DB_POOLING", true);
        var dbMinPool = Config.GetIntValue("SYNC_DB_MIN_POOL", 0);
        var dbMaxPool = Config.GetIntValue("SYNC_DB_MAX_POOL", 100);
        var dbDetail = Config.GetBoolValue("SYNC_DB_INCLUDE_ERROR_DETAIL", false);

        if (string.IsNullOrWhiteSpace(sourceRoot) ||
            string.IsNullOrWhiteSpace(destinationRoot) ||
            string.IsNullOrWhiteSpace(dbHost) ||
            string.IsNullOrWhiteSpace(dbDatabase))
        {
            ConsoleHelpers.WriteError("Missing paths. Fill in config.dat.bin (keys: SYNC_SOURCE_ROOT, SYNC_DESTINATION_ROOT, SYNC_DB_HOST, SYNC_DB_NAME).");
            // Environment.Exit ends the process here, so the object below is built only when all
            // four values are present.
            Environment.Exit(1);
        }

        // UseWatcher is false and DeleteMissingFiles keeps its default of false, so ShouldFullScan
        // returns true on every pass of RunAsync.
        return new ImageSyncOptions
        {
            SourceRoot = sourceRoot,
            DestinationRoot = destinationRoot,
            DbHost = dbHost,
            DbPort = dbPort,
            DbDatabase = dbDatabase,
            DbTimeout = dbTimeout,
            DbCommandTimeout = dbCommandTimeout,
            DbPooling = dbPooling,
            DbMinPoolSize = dbMinPool,
            DbMaxPoolSize = dbMaxPool,
            DbIncludeErrorDetail = dbDetail,
            UseWatcher = false,
            ScanIntervalSeconds = 20,
            WatcherDebounceMilliseconds = 800,
            StableFileDelayMilliseconds = 300,
            StableFileChecks = 5,
            Sizes =
            [
                new ImageSize(200, 200),
                new ImageSize(150, 125)
            ],
            SupportedExtensions = new(StringComparer.OrdinalIgnoreCase)
            {
                ".jpg", ".jpeg", ".png", ".gif", ".webp", ".mp4", ".avi"
            },
            SourceUserName = Config.GetStringValue("SYNC_SOURCE_USERNAME"),
            SourcePassword = Config.GetStringValue("SYNC_SOURCE_PASSWORD"),
            DbUserName = Config.GetStringValue("SYNC_DB_USERNAME"),
            DbPassword = Config.GetStringValue("SYNC_DB_PASSWORD")
        };
    }
}
