/*
 * Entry point: loads the options, connects the source share when needed, sets up the default
 * database connection, then runs either one scan or the periodic loop. Ctrl+C cancels a shared
 * token; the resulting OperationCanceledException ends the run with exit code 0. Any other
 * exception is printed and, after a key press, the run ends with exit code 1.
 */
using Velrero.DBWrapper.DB;

namespace Velrero.Services.ImageSync;

/// <summary>
/// ScanOnce runs a single full scan; any other mode runs the periodic loop in RunAsync.
/// </summary>
internal enum ImageSyncMode
{
    Watch,
    ScanOnce
}

internal static class Program
{
    public static async Task<int> Main(string[] args)
    {
        var cts = new CancellationTokenSource();

        Console.CancelKeyPress += (_, e) =>
        {
            // Setting Cancel keeps the runtime from ending the process, so shutdown goes through
            // the token and the using declarations still dispose.
            e.Cancel = true;
            cts.Cancel();
        };

        ConsoleHelpers.WriteInfo("Starting Velrero Image Sync Engine...");

        try
        {
            var options = ImageSyncOptions.Load();
            var mode = ImageSyncModeExtensions.Parse(args);

            // Connects before the database and engine are used. The using declarations dispose in
            // reverse order, so the engine goes first and the share is disconnected last.
            using var networkShare = NetworkShareConnection.ConnectIfNeeded(options.SourceRoot, options.SourceUserName, options.SourcePassword);

            ConsoleHelpers.WriteSuccess("Initializing Velrero.DBWrapper...");
            SetDefaultDBConnection(options);

            using var engine = new ImageSyncEngine(options);

            if (mode == ImageSyncMode.ScanOnce)
            {
                await engine.RunFullScanAsync(cts.Token);
            }
            else
            {
                await engine.RunAsync(cts.Token);
            }

            return 0;
        }
        catch (OperationCanceledException)
        {
            Console.WriteLine("Sync engine stopped.");
            return 0;
        }
        catch (Exception ex)
        {
            Console.ForegroundColor = ConsoleColor.Red;
            ConsoleHelpers.WriteError($"{Environment.NewLine}Fatal error: {ex}");

            ConsoleHelpers.WriteInfo("Fatal error. Press any key to close...");
            _ = Console.ReadKey();

            return 1;
        }
    }

    /// <summary>
    /// Runs the async config check synchronously with a five-minute limit, then picks where the
    /// connection comes from. Stored settings are used when present and not marked Default; Default
    /// settings give only a warning and initialize nothing. With no configuration, the
    /// ImageSyncOptions values are used with a UTC timezone.
    /// </summary>
    private static DBSettings? SetDefaultDBConnection(ImageSyncOptions options)
    {
        TaskCompletionSource<AppConfigurationResult?> tcs = new();

        AsyncHelper.RunSync(
            () => ConfigurationSaver.EnsureDatabaseConfigAsync(default, tcs),
            default,
            TimeSpan.FromMinutes(5));

        // Result blocks until the completion source has been set, and a null result leaves
        // configValues null.
        var configValues = tcs.Task.Result?.Configuration.Values;
        if (configValues is not null)
        {
            var dbSettings = configValues.ToDBSettings();
            if (dbSettings.Default)
            {
                ConsoleHelpers.WriteWarning($"No DB Connection settings were found locally. Loaded default config instead!");
                return null;
            }
            else
            {
                DBContext.DefaultProvider.Initialize(
                    new DBConnectionOptions
                    {
                        Host = dbSettings.SERVER_ADDRESS,
                        Port = dbSettings.SERVER_PORT,
                        Database = dbSettings.DATABASE,
                        Username = dbSettings.USERNAME,
                        Password = dbSettings.PASSWORD,
                        Timeout = dbSettings.TIMEOUT,
                        CommandTimeout = dbSettings.COMMAND_TIMEOUT,
                        Pooling = dbSettings.POOLING,
                        MinPoolSize = dbSettings.MIN_POOL_SIZE,
                        MaxPoolSize = dbSettings.MAX_POOL_SIZE,
                        IncludeErrorDetail = dbSettings.INCLUDE_ERROR_DETAIL,
                        Timezone = dbSettings.TIMEZONE
                    });
                return dbSettings;
            }
        }
        else
        {
            DBContext.DefaultProvider.Initialize(
                new DBConnectionOptions
                {
                    Host = options.DbHost,
                    Port = options.DbPort,
                    Database = options.DbDatabase,
                    Username = options.DbUserName,
                    Password = options.DbPassword,
                    Timeout = options.DbTimeout,
                    CommandTimeout = options.DbCommandTimeout,
                    Pooling = options.DbPooling,
                    MinPoolSize = options.DbMinPoolSize,
                    MaxPoolSize = options.DbMaxPoolSize,
                    IncludeErrorDetail = options.DbIncludeErrorDetail,
                    Timezone = DateTimeKind.Utc
                });
        }


        return DBContext.DefaultProvider.Settings;
    }
}
