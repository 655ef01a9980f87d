/*
 * Runs the image sync as a console process. It reads the mode from the arguments, loads the
 * options, prompts for missing passwords, sets up the PostgreSQL helper and opens the source share
 * when needed. It then validates the settings and runs either one full scan or the continuous loop
 * of ImageSyncEngine. Ctrl+C becomes token cancellation. The exit code is 0 after a normal finish
 * or cancellation, and 1 after any other exception, whose full text is printed.
 */
using Velrero.Data.Database;

namespace Velrero.Services.ImageSync
{
    internal static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            try
            {
                var mode = ImageSyncModeExtensions.Parse(args);
                var options = ImageSyncOptions.Load();

                // Passwords are gathered first, because both the database setup and the share
                // connection below read them.
                EnsurePasswords(options);
                InitializeDatabase(options);

                // The share is connected before ValidateOptions, so that its Directory.Exists
                // check on a UNC source runs over the new session. Because the using declarations
                // are disposed in reverse order, the session stays open until after the engine is
                // disposed.
                using var sourceConnection = NetworkShareConnection.ConnectIfNeeded(
                    options.SourceRoot,
                    options.SourceUserName,
                    options.SourcePassword);

                ValidateOptions(options);

                Directory.CreateDirectory(options.DestinationRoot);

                using var cts = new CancellationTokenSource();

                // Setting Cancel stops Ctrl+C from ending the process, so the engine can observe
                // the token. If the engine then throws OperationCanceledException, the catch below
                // ends the run with exit code 0.
                Console.CancelKeyPress += (_, eventArgs) =>
                {
                    eventArgs.Cancel = true;
                    cts.Cancel();
                    ConsoleHelpers.WriteWarning("Cancellation requested. Finishing current operation...");
                };

                using var engine = new ImageSyncEngine(options);

                ConsoleHelpers.WriteInfo($"Mode            : {mode}");
                ConsoleHelpers.WriteInfo($"Source root     : {options.SourceRoot}");
                ConsoleHelpers.WriteInfo($"Destination root: {options.DestinationRoot}");
                ConsoleHelpers.WriteInfo($"Sizes           : {string.Join(", ", options.Sizes.Select(x => x.FolderName))}");
                Console.WriteLine();

                if (mode == ImageSyncMode.ScanOnce)
                {
                    await engine.RunFullScanAsync(cts.Token);
                    return 0;
                }

                await engine.RunAsync(cts.Token);
                return 0;
            }
            catch (OperationCanceledException)
            {
                ConsoleHelpers.WriteWarning("Image sync has been stopped.");
                return 0;
            }
            catch (Exception ex)
            {
                ConsoleHelpers.WriteError("Critical error:");
                ConsoleHelpers.WriteError(ex.ToString());
                return 1;
            }
        }

        private static void EnsurePasswords(ImageSyncOptions options)
        {
            // The share password is asked for only when credentials are required and none is
            // configured. The entered value is stored back in the options for the connection step.
            if (options.SourceRequiresCredentials &&
                string.IsNullOrWhiteSpace(options.SourcePassword))
            {
                Console.Write($"Enter password for network share user '{options.SourceUserName}': ");
                options.SourcePassword = ConsoleHelpers.ReadPassword();
                Console.WriteLine();
            }

            // Likewise, the database prompt appears only when a user name is set and the password
            // is blank.
            if (!string.IsNullOrWhiteSpace(options.DbUserName) &&
                string.IsNullOrWhiteSpace(options.DbPassword))
            {
                Console.Write($"Enter database password for '{options.DbUserName}': ");
                options.DbPassword = ConsoleHelpers.ReadPassword();
                Console.WriteLine();
            }
        }

        private static void ValidateOptions(ImageSyncOptions options)
        {
            // The checks run in order and the first failure throws, which Main reports as a
            // critical error with exit code 1.
            if (string.IsNullOrWhiteSpace(options.SourceRoot))
            {
                throw new InvalidOperationException("Config 'SourceRoot' cannot be empty.");
            }

            if (string.IsNullOrWhiteSpace(options.DestinationRoot))
            {
                throw new InvalidOperationException("Config 'DestinationRoot' cannot be empty.");
            }

            if (string.IsNullOrWhiteSpace(options.DbHost))
            {
                throw new InvalidOperationException("Config 'DB_HOST' cannot be empty.");
            }

            if (string.IsNullOrWhiteSpace(options.DbDatabase))
            {
                throw new InvalidOperationException("Config 'DB_DATA_BASE' cannot be empty.");
            }

            if (string.IsNullOrWhiteSpace(options.DbUserName))
            {
                throw new InvalidOperationException("Config 'DB_USER_NAME' cannot be empty.");
            }

            // For a UNC source, this check relies on the connection opened earlier in Main.
            if (!Directory.Exists(options.SourceRoot))
            {
                throw new DirectoryNotFoundException(
                    $"Source directory was not found or is not accessible: {options.SourceRoot}");
            }
        }

        private static void InitializeDatabase(ImageSyncOptions options)
        {
            DB.InitPostgreSQL(
                host: options.DbHost,
                port: options.DbPort,
                database: options.DbDatabase,
                username: options.DbUserName,
                password: options.DbPassword,
                applicationName: "Velrero.Services.ImageSync",
                connectionTimeoutSeconds: options.DbTimeout,
                commandTimeoutSeconds: options.DbCommandTimeout,
                pooling: options.DbPooling,
                minPoolSize: options.DbMinPoolSize,
                maxPoolSize: options.DbMaxPoolSize,
                includeErrorDetail: options.DbIncludeErrorDetail);
        }
    }
}
