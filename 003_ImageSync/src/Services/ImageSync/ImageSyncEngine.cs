/*
 * Keeps a folder of resized images in step with a source folder tree, and records each processed
 * file in the image sync repository. RunAsync runs one full scan at once and then one per timer
 * tick. Each scan loads all stored records and walks the files that match the supported
 * extensions. New or changed files go through a stability wait, the resizer and an upsert. Files
 * are matched to records by a relative path with forward slashes. When DeleteMissingFiles is set,
 * records whose file was not found are then deleted.
 */
using Velrero.DBWrapper.DB;

namespace Velrero.Services.ImageSync;

internal sealed partial class ImageSyncEngine : IDisposable
{
    public async Task RunAsync(CancellationToken ct)
    {
        // ScanIntervalSeconds is clamped to 1..86400 by Load. When a scan takes longer than the
        // interval, PeriodicTimer merges the missed ticks, so the next scan starts at once and
        // several do not queue up.
        var timer = new PeriodicTimer(TimeSpan.FromSeconds(_options.ScanIntervalSeconds));

        // Run once immediately at startup
        await RunFullScanAsync(ct);

        // Run periodically
        while (await timer.WaitForNextTickAsync(ct))
        {
            await RunFullScanAsync(ct);
        }
    }

    /// <summary>
    /// Returns early without changing anything when the source root is missing or the records
    /// cannot be loaded; RunAsync then retries on its next tick.
    /// </summary>
    public async Task RunFullScanAsync(CancellationToken ct)
    {
        ConsoleHelpers.WriteInfo($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] Processing image files...");

        if (!Directory.Exists(_options.SourceRoot))
        {
            ConsoleHelpers.WriteWarning("Source root does not exist. Waiting for it to appear.");
            return;
        }

        Directory.CreateDirectory(_options.DestinationRoot);

        // Load database state
        var recordsResult = await ImageSyncRepository.GetAllAsync(ct);
        if (!recordsResult.Success)
        {
            ConsoleHelpers.WriteWarning($"Failed to load ImageSyncRecords: {recordsResult.ErrorMessage}");
            return;
        }

        // Records with a blank path are left out because no file can match them. The key comparer
        // is the default case-sensitive one, and two records with the same path make ToDictionary
        // throw.
        var dbRecords = recordsResult.Value
            .Where(x => x.RelativePath.HasValue())
            .ToDictionary(x => x.RelativePath);

        // Holds every file seen in this pass, changed or not, so the deletion step only removes
        // records that have no file behind them.
        var liveRelativePaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        int processed = 0;
        int deleted = 0;
        int skippedDuplicates = 0;

        // Process files against DB state
        foreach (var fullPath in EnumerateImageFiles())
        {
            ct.ThrowIfCancellationRequested();

            string relativePath = Path.GetRelativePath(_options.SourceRoot, fullPath);
            relativePath = NormalizeRelativePath(relativePath);
            liveRelativePaths.Add(relativePath);

            if (dbRecords.TryGetValue(relativePath, out var dbRecord))
            {
                // A known file is reprocessed when its length changed or its write time moved by
                // more than one second. For example, a stored 10:00:00.4 against 10:00:01.2
                // differs by 0.8 s, so the file is skipped.
                bool needsUpdate =
                    dbRecord.SourceLength != new FileInfo(fullPath).Length ||
                    Math.Abs((dbRecord.SourceLastWriteUtc - File.GetLastWriteTimeUtc(fullPath)).TotalSeconds) > 1;

                if (!needsUpdate)
                    continue;
            }

            // Files with no record also reach this call. Any false result, whether the file
            // vanished, failed to resize or failed to save, is counted under skippedDuplicates.
            if (await ProcessChangedFileAsync(fullPath, relativePath, ct))
                processed++;
            else
                skippedDuplicates++;
        }

        if (liveRelativePaths.Count == 0)
            ConsoleHelpers.WriteWarning("No matching image files were found.");

        // Remove vanished files
        if (_options.DeleteMissingFiles)
        {
            foreach (var record in dbRecords.Values)
            {
                ct.ThrowIfCancellationRequested();

                if (record.RelativePath.IsNullOrWhiteSpace())
                    continue;

                if (liveRelativePaths.Contains(record.RelativePath))
                    continue;

                if (await DeleteRecordAndCacheAsync(record.RelativePath, ct))
                    deleted++;
            }
        }

        // Final status line
        var summaryParts = new List<string>();

        // Example: 2 processed and 1 deleted prints "Image cache updated (2 new, 1 removed)".
        // Changed files are counted as "new" too.
        if (processed > 0)
            summaryParts.Add($"{processed} new");

        if (deleted > 0)
            summaryParts.Add($"{deleted} removed");

        if (skippedDuplicates > 0)
            summaryParts.Add($"{skippedDuplicates} duplicates skipped");

        if (summaryParts.Count == 0)
        {
            ConsoleHelpers.WriteSuccess(
                $"[{DateTime.Now:HH:mm:ss}] No image changes detected");
        }
        else
        {
            ConsoleHelpers.WriteSuccess(
                $"[{DateTime.Now:HH:mm:ss}] Image cache updated ({string.Join(", ", summaryParts)})");
        }
    }

    /// <summary>
    /// On Windows, shop\a.jpg becomes shop/a.jpg. On Unix both separator characters are already
    /// '/', so the path comes back unchanged.
    /// </summary>
    private string NormalizeRelativePath(string relativePath)
        => relativePath
            .Replace(Path.DirectorySeparatorChar, '/')
            .Replace(Path.AltDirectorySeparatorChar, '/');

    /// <summary>
    /// Returns true only when both the resize and the save succeed. The record is upserted after
    /// the resizer, so a failed resize or save leaves the stored length and time stale, and the
    /// next scan picks the file up again.
    /// </summary>
    private async Task<bool> ProcessChangedFileAsync(string fullPath, string relativePath, CancellationToken ct)
    {
        if (!await WaitForFileStabilityAsync(fullPath, ct))
            return false;

        var fileInfo = new FileInfo(fullPath);

        if (!fileInfo.Exists)
            return false;

        var sourceLastWriteUtc = fileInfo.LastWriteTimeUtc;
        try
        {
            ImageResizer.ProcessFile(fullPath, _options.DestinationRoot, relativePath, sourceLastWriteUtc, _options.Sizes);
        }
        catch (Exception ex)
        {
            ConsoleHelpers.WriteError($"Cannot process {relativePath}: {ex.Message}");
            return false;
        }

        var item = BuildRecord(fullPath, relativePath);
        var upsertResult = await ImageSyncRepository.UpsertAsync(item, ct);
        if (!upsertResult.Success)
        {
            ConsoleHelpers.WriteError($"Cannot save {relativePath}: {upsertResult.ErrorMessage}");
            return false;
        }

        return true;
    }

    private async Task<bool> DeleteRecordAndCacheAsync(string relativePath, CancellationToken ct)
    {
        var deleteResult = await ImageSyncRepository.DeleteAsync(relativePath, ct);
        if (!deleteResult.Success)
            ConsoleHelpers.WriteError($"Cannot delete {relativePath}: {deleteResult.ErrorMessage}");

        return deleteResult.Success;
    }

    /// <summary>
    /// Polls the length every StableFileDelayMilliseconds, and any change resets the count. With
    /// StableFileChecks 3, lengths 100, 100, 100, 100 give counts 0, 1, 2, 3 and return true after
    /// four reads and three delays. Returns false only when the file disappears.
    /// </summary>
    private async Task<bool> WaitForFileStabilityAsync(
        string path,
        CancellationToken ct)
    {
        long previousLength = -1;
        int stableChecks = 0;

        while (stableChecks < _options.StableFileChecks)
        {
            ct.ThrowIfCancellationRequested();

            if (!File.Exists(path))
                return false;

            var currentLength = new FileInfo(path).Length;

            if (previousLength == currentLength)
            {
                stableChecks++;
            }
            else
            {
                previousLength = currentLength;
                stableChecks = 0;
            }

            if (stableChecks >= _options.StableFileChecks)
                return true;

            await Task.Delay(_options.StableFileDelayMilliseconds, ct);
        }

        return true;
    }

    private IEnumerable<string> EnumerateImageFiles()
    {
        foreach (var extension in _options.SupportedExtensions)
        {
            string pattern = $"*{extension}";
            foreach (var file in Directory.EnumerateFiles(_options.SourceRoot, pattern, SearchOption.AllDirectories))
                yield return file;
        }
    }

    /// <summary>
    /// Derives ArticleNumber by trimming trailing '-' or '_', cutting a last segment of one or two
    /// letters or digits, then trimming again. Examples: AB123-2 gives AB123; AB-123 stays as it is
    /// because the segment is too long; AB--2 gives AB- and then AB. A separator at index 0 is
    /// ignored, so _a stays _a.
    /// </summary>
    private static string GetNormalizedBaseName(string relativePath)
    {
        string baseName = Path.GetFileNameWithoutExtension(relativePath) ?? string.Empty;

        if (string.IsNullOrWhiteSpace(baseName))
            return string.Empty;

        baseName = baseName.TrimEnd('-', '_');

        if (baseName.HasValue())
        {
            int lastSeparatorIndex = baseName.LastIndexOfAny(['_', '-']);

            if (lastSeparatorIndex > 0)
            {
                string suffix = baseName[(lastSeparatorIndex + 1)..];

                if (suffix.Length is 1 or 2 &&
                    suffix.All(c => char.IsAsciiLetterOrDigit(c)))
                {
                    baseName = baseName[..lastSeparatorIndex];
                }
            }
        }

        return baseName.TrimEnd('-', '_');
    }

    /// <summary>
    /// The length and write time are read from disk again here, and they are what the next scan
    /// compares against; UpdatedAt is the current UTC time.
    /// </summary>
    private ImageSyncRecordUpsert BuildRecord(string fullPath, string relativePath)
    {
        var lastWriteUtc = File.GetLastWriteTimeUtc(fullPath);

        return new ImageSyncRecordUpsert
        {
            RelativePath = relativePath,
            ArticleNumber = GetNormalizedBaseName(relativePath),
            FileName = Path.GetFileName(relativePath),
            SourceLength = new FileInfo(fullPath).Length,
            SourceLastWriteUtc = lastWriteUtc,
            UpdatedAt = DateTime.UtcNow
        };
    }

    public void Dispose()
    {
        _watcher?.Dispose();
    }

    private sealed record PendingAction(int Version, bool IsDelete);
}
