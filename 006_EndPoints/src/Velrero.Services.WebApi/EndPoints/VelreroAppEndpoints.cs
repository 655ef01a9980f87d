/*
 * Publishes metadata for the newest client release zip in a folder at GET /latest.json. The folder
 * is scanned once at startup, and a file watcher rescans it after changes. A scan picks the
 * highest version among the file names that parse, waits until that file stops changing, hashes
 * it, and stores the result in a static field guarded by _lock. Watcher events are debounced, and
 * a cancellation token stops a superseded scan from overwriting a newer result.
 */
using System.Security.Cryptography;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Logging;

namespace Velrero.Services.WebApi.EndPoints
{
    public static class VelreroAppEndpoints
    {
        /// <summary>
        /// Url is a root-relative path built from the escaped file name. Sha256 is lower-case hex,
        /// or empty when hashing failed.
        /// </summary>
        public record VelreroClientVersion(
            string FileName,
            string Url,
            string Version,
            long Size,
            string Sha256
        );

        /// <summary>
        /// Guards both _latest and _debounceCts, which are shared by request threads, watcher
        /// callbacks and the background refresh tasks.
        /// </summary>
        private static readonly object _lock = new();
        private static VelreroClientVersion? _latest;
        private static FileSystemWatcher? _watcher;
        private static CancellationTokenSource? _debounceCts;

        public static void MapVelreroEndpoints(this WebApplication app, string releasesPath)
        {
            // With no folder, no scan or watcher is started, so _latest stays null and the
            // endpoint answers 404.
            if (!Directory.Exists(releasesPath))
            {
                app.Logger.LogWarning("Releases path does not exist: {Path}", releasesPath);
            }
            else
            {
                // Runs synchronously with a default token, so startup can block for up to about
                // 180 seconds while the stability check waits.
                RefreshLatest(app.Logger, releasesPath);
                StartWatcher(app, releasesPath);
            }

            app.MapGet("/latest.json", () =>
            {
                lock (_lock)
                {
                    // Returns 404 until a scan has found a matching, stable zip.
                    return _latest is null ? Results.NotFound() : Results.Json(_latest);
                }
            });
        }

        private static void StartWatcher(WebApplication app, string releasesPath)
        {
            // Watch only *.zip in this folder
            _watcher = new FileSystemWatcher(releasesPath)
            {
                Filter = "*.zip",
                IncludeSubdirectories = false,
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.CreationTime,
                EnableRaisingEvents = true
            };

            // Debounce bursts (copy can fire multiple events).
            _watcher.Created += (_, __) => DebounceRefresh(app.Logger, releasesPath);
            // Changed, Deleted and Renamed go through the same debounce, so a deletion rescans and
            // can fall back to an older version or to null.
            _watcher.Changed += (_, __) => DebounceRefresh(app.Logger, releasesPath);
            _watcher.Deleted += (_, __) => DebounceRefresh(app.Logger, releasesPath);
            _watcher.Renamed += (_, __) => DebounceRefresh(app.Logger, releasesPath);

            // Dispose watcher when app stops
            app.Lifetime.ApplicationStopping.Register(() =>
            {
                // Each step swallows its own exception so that a failure in one does not skip the
                // others during shutdown.
                try { _watcher?.Dispose(); } catch { }
                try { _debounceCts?.Cancel(); } catch { }
                try { _debounceCts?.Dispose(); } catch { }
            });
        }

        /// <summary>
        /// Each call cancels the pending refresh and schedules a new one, so only the last event of
        /// a burst triggers a rescan. For events at 0, 500 and 900 ms, one refresh starts at about
        /// 2100 ms.
        /// </summary>
        private static void DebounceRefresh(ILogger logger, string releasesPath)
        {
            CancellationToken token;

            lock (_lock)
            {
                _debounceCts?.Cancel();
                _debounceCts?.Dispose();
                _debounceCts = new CancellationTokenSource();
                token = _debounceCts.Token;
            }

            _ = Task.Run(async () =>
            {
                try
                {
                    // wait a bit for copy to finish; then refresh once
                    await Task.Delay(1200, token);
                    // Passing the token lets RefreshLatest drop its result if another event
                    // arrived while the slow scan was running.
                    RefreshLatest(logger, releasesPath, token);
                }
                catch (OperationCanceledException)
                {
                    // another burst came in; ignore
                }
            });
        }

        private static void RefreshLatest(ILogger logger, string releasesPath, CancellationToken token = default)
        {
            var latest = FindLatestRelease(logger, releasesPath);

            lock (_lock)
            {
                // This check runs under the same lock that DebounceRefresh uses to swap the token
                // source. A cancelled scan therefore cannot publish after its replacement has
                // started.
                if (token.IsCancellationRequested) return; // a newer refresh has been started
                _latest = latest;
            }

            logger.LogInformation("Latest release: {Version}", latest?.Version ?? "none");
        }

        private static VelreroClientVersion? FindLatestRelease(ILogger logger, string releasesPath)
        {
            string[] files;
            try
            {
                files = Directory.GetFiles(releasesPath, "*.zip");
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Cannot read releases directory.");
                return null;
            }

            string? bestPath = null;
            string? bestVersion = null;

            foreach (var f in files)
            {
                var name = Path.GetFileName(f);
                if (!TryExtractVersion(name, out var version))
                    continue;

                // Compares parsed versions, not strings, so 1.10.0 beats 1.9.0. When two files
                // have equal versions, the first in GetFiles order is kept.
                if (bestVersion is null || Version.Parse(version) > Version.Parse(bestVersion))
                {
                    bestVersion = version;
                    bestPath = f;
                }
            }

            if (bestPath is null || bestVersion is null)
                return null;

            // Make sure the file isn't being copied/locked
            if (!WaitUntilFileStable(bestPath, attempts: 180, delayMs: 1000, stableChecks: 3))
            {
                // Returning null here also clears a previously published release when
                // RefreshLatest stores it.
                logger.LogWarning("Latest file is not stable yet: {File}", Path.GetFileName(bestPath));
                return null;
            }

            FileInfo fi;
            try
            {
                fi = new FileInfo(bestPath);
                if (!fi.Exists) return null;
            }
            catch
            {
                return null;
            }

            string sha;
            try
            {
                sha = ComputeSha256Hex(bestPath);
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, "Cannot compute SHA256 for {File}", fi.Name);
                // The release is still published, with an empty hash.
                sha = "";
            }

            // URL-encode file name to be safe
            var encoded = Uri.EscapeDataString(fi.Name);

            // Size is read from this FileInfo, so it reflects the length after the stability wait.
            return new VelreroClientVersion(
                FileName: fi.Name,
                Url: $"/{encoded}",
                Version: bestVersion,
                Size: fi.Length,
                Sha256: sha
            );
        }

        private static bool WaitUntilFileStable(string path, int attempts, int delayMs, int stableChecks)
        {
            // Starting at -1 means the first reading never counts as stable. With stableChecks 3,
            // success needs at least four successful readings and three one-second sleeps.
            long lastLen = -1;
            int stable = 0;

            for (int i = 0; i < attempts; i++)
            {
                try
                {
                    // If still copying, this throws IOException sharing violation
                    using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        // opened fine
                    }

                    var fiLen = new FileInfo(path).Length;
                    if (fiLen == lastLen)
                    {
                        stable++;
                        if (stable >= stableChecks)
                            return true;
                    }
                    else
                    {
                        lastLen = fiLen;
                        stable = 0;
                    }
                }
                catch
                {
                    // A failed open resets the streak but keeps lastLen, so the next successful
                    // reading of the same length counts toward stability.
                    stable = 0;
                }

                Thread.Sleep(delayMs);
            }

            return false;
        }

        private static bool TryExtractVersion(string fileName, out string version)
        {
            version = "";

            // "Velrero_Client_1.2.3.zip" and "Velrero-Client-1-2-3.zip" both split into six parts
            // and yield "1.2.3". A four-part version gives seven parts and is rejected.
            var parts = fileName.Split(new[] { '_', '.', '-' }, StringSplitOptions.RemoveEmptyEntries);

            // Expected: ["Velrero", "Client", <v1>, <v2>, <v3>, "zip"]
            if (parts.Length != 6) return false;
            if (!parts[0].Equals("Velrero", StringComparison.OrdinalIgnoreCase)) return false;
            if (!parts[1].Equals("Client", StringComparison.OrdinalIgnoreCase)) return false;
            if (!parts[5].Equals("zip", StringComparison.OrdinalIgnoreCase)) return false;

            version = $"{parts[2]}.{parts[3]}.{parts[4]}";
            // Rejects parts that are not numeric, such as "beta".
            return Version.TryParse(version, out _);
        }

        private static string ComputeSha256Hex(string filePath)
        {
            using var sha = SHA256.Create();
            using var fs = File.OpenRead(filePath);
            // SHA-256 gives 32 bytes, so the result is 64 hex characters.
            return Convert.ToHexString(sha.ComputeHash(fs)).ToLowerInvariant(); // lower-case hex, no dashes
        }
    }
}
