/*
 * Parses the run mode, loads options, connects to the source share when needed, and hands the
 * database options to DB. It then either watches until Ctrl+C or runs one full scan, and returns 1
 * only when source credentials are missing.
 */
using Velrero.DBWrapper.Utils;

namespace Velrero.Services.ImageSync;

internal static class Program
{
    public static async Task<int> Main(string[] args)
    {
        var mode = ImageSyncModeExtensions.Parse(args);
        var options = ImageSyncOptions.Load();

        // This check runs before ConnectIfNeeded, so local source roots also need both values set.
        if (options.SourceRequiresCredentials)
        {
            ConsoleHelpers.WriteError("Missing source credentials. Set SYNC_SOURCE_USERNAME / SYNC_SOURCE_PASSWORD in config.dat.bin.");
            return 1;
        }

        // Declared first, so it is disposed last, after the engine and the token source.
        using var _ = NetworkShareConnection.ConnectIfNeeded(
            options.SourceRoot,
            options.SourceUserName!,
            options.SourcePassword!);

        DB.Init(DB.DefaultIpAddress, options.DbDatabase, host: options.DbHost,
            portOverride: options.DbPort, dbUsername: options.DbUserName, dbPassword: options.DbPassword);
        DB.Add(DB.Option(DB.Options.ConnectionTimeout, Convert.ToInt32(options.DbTimeout)));
        DB.Add(DB.Option(DB.Options.PoolingEnabled, options.DbPooling));
        DB.Add(DB.Option(DB.Options.PoolMinSize, Convert.ToInt32(options.DbMinPoolSize)));
        DB.Add(DB.Option(DB.Options.PoolMaxSize, Convert.ToInt32(options.DbMaxPoolSize)));
        DB.Retries(0);
        DB.Logging(errorsToConsole: false, errorStackTrace: false);

        if (options.DbIncludeErrorDetail)
            DB.Logging(suppressDatabaseExceptionDetails: false, errorsToConsole: false);

        Directory.CreateDirectory(options.DestinationRoot);

        using var cts = new CancellationTokenSource();
        Console.CancelKeyPress += (_, eventArgs) =>
        {
            // Setting Cancel keeps the process alive, so cancellation unwinds through the engine
            // and Main returns normally.
            eventArgs.Cancel = true;
            cts.Cancel();
        };

        using var engine = new ImageSyncEngine(options);

        try
        {
            if (mode == ImageSyncMode.Watch)
            {
                await engine.RunAsync(cts.Token);
                return 0;
            }

            await engine.RunFullScanAsync(cts.Token);
        }
        catch (OperationCanceledException)
        {
            ConsoleHelpers.WriteWarning("Image sync has been stopped.");
            return 0;
        }

        ConsoleHelpers.WriteSuccess("One-time scan completed.");
        return 0;
    }
}
