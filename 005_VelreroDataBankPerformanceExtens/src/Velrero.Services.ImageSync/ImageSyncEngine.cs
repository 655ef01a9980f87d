/*
 * Keeps a destination tree of resized image copies and a database table of sync records in step
 * with a source folder tree. RunAsync does one full scan, optionally starts a FileSystemWatcher,
 * then repeats full scans on a timer. A scan walks the source in parallel, reprocesses files whose
 * length, timestamp or outputs no longer match their record, and removes records and outputs for
 * files that are gone. Watcher events are debounced per path through _pendingActions and then
 * handled one at a time under _processingGate. All file work goes through ProcessFileAsync, and
 * all removals through DeleteByRelativePathAsync, keyed by the slash-separated path relative to
 * SourceRoot.
 */
using System.Collections.Concurrent;

namespace Velrero.Services.ImageSync;

internal sealed class ImageSyncEngine : IDisposable
{
    /// <summary>
    /// A record timestamp and a source timestamp that differ by this much or less count as equal in
    /// ShouldProcess.
    /// </summary>
    private static readonly TimeSpan TimestampTolerance = TimeSpan.FromSeconds(1);
    private static readonly TimeSpan RecentWriteThreshold = TimeSpan.FromSeconds(10);
    /// <summary>
    /// The number of scan workers follows the processor count but stays between 2 and 6; for
    /// example, 16 cores give 6 and 1 core gives 2.
    /// </summary>
    private static readonly int FullScanParallelism = Math.Clamp(Environment.ProcessorCount, 2, 6);

    private readonly ImageSyncOptions _options;
    /// <summary>
    /// A single permit, so watcher-driven work handles one path at a time; full scans do not take
    /// it.
    /// </summary>
    private readonly SemaphoreSlim _processingGate = new(1, 1);
    /// <summary>
    /// Holds the latest pending watcher action for each normalized full path, compared
    /// case-insensitively; each new event replaces the entry with a higher version, so older
    /// delayed tasks drop out.
    /// </summary>
    private readonly ConcurrentDictionary<string, PendingAction> _pendingActions = new(StringComparer.OrdinalIgnoreCase);

    private FileSystemWatcher? _watcher;

    public ImageSyncEngine(ImageSyncOptions options)
    {
        _options = options;
    }

    /// <summary>
    /// Runs until ct is cancelled. The first scan finishes before the watcher starts, so changes
    /// made during that scan are not queued as events.
    /// </summary>
    public async Task RunAsync(CancellationToken ct)
    {
        await RunFullScanAsync(ct);

        if (_options.UseWatcher)
        {
            StartWatcher();
            ConsoleHelpers.WriteSuccess("Watcher is active.");
        }

        // An interval of zero or less turns off periodic scans; the method then only waits for
        // cancellation, which surfaces as an exception from Task.Delay, while the watcher keeps
        // working.
        if (_options.ScanIntervalSeconds <= 0)
        {
            await Task.Delay(Timeout.Infinite, ct);
            return;
        }

        using var timer = new PeriodicTimer(TimeSpan.FromSeconds(_options.ScanIntervalSeconds));
        // The loop awaits each scan before waiting for the next tick, so the scans started here
        // never overlap each other.
        while (await timer.WaitForNextTickAsync(ct))
        {
            await RunFullScanAsync(ct);
        }
    }

    /// <summary>
    /// If the records cannot be loaded, it returns before touching anything, so a database failure
    /// never leads to deletions.
    /// </summary>
    public async Task RunFullScanAsync(CancellationToken ct)
    {
        ConsoleHelpers.WriteInfo($"[SCAN] Started at {DateTime.Now:yyyy-MM-dd HH:mm:ss}");

        var recordsResult = await ImageSyncRepository.GetAllAsync(ct);
        if (!recordsResult.Success)
        {
            ConsoleHelpers.WriteError("[SCAN] Cannot load records from database: " + recordsResult.ErrorMessage);
            return;
        }

        var recordsByRelativePath = recordsResult.Items.ToDictionary(x => x.RelativePath, StringComparer.OrdinalIgnoreCase);
        // Concurrent because the parallel body writes to it; the byte value is unused and the
        // dictionary serves as a set.
        var seenRelativePaths = new ConcurrentDictionary<string, byte>(StringComparer.OrdinalIgnoreCase);
        var unreadableDirectories = new List<string>();
        var synced = 0;
        var skipped = 0;
        var deleted = 0;

        var parallelOptions = new ParallelOptions
        {
            CancellationToken = ct,
            MaxDegreeOfParallelism = FullScanParallelism
        };

        // The enumerator is lazy, so unreadableDirectories is complete only once ForEachAsync
        // returns, which is when the delete pass reads it.
        await Parallel.ForEachAsync(EnumerateSourceFilesSafe(unreadableDirectories), parallelOptions, async (fullPath, token) =>
        {
            token.ThrowIfCancellationRequested();

            var relativePath = ToRelativePath(fullPath);
            // The path is marked as seen before the existence check, so a file that vanishes
            // mid-scan keeps its record for this pass.
            seenRelativePaths[relativePath] = 0;

            var sourceInfo = new FileInfo(fullPath);
            if (!sourceInfo.Exists)
            {
                // File disappeared between enumeration and processing - skip silently.
                return;
            }

            // A file without a record always goes on to processing; a file with a record is
            // skipped only when ShouldProcess finds nothing changed.
            if (recordsByRelativePath.TryGetValue(relativePath, out var existingRecord) &&
                !ShouldProcess(sourceInfo, existingRecord, relativePath))
            {
                Interlocked.Increment(ref skipped);
                return;
            }

            // forceStabilityCheck is false in scan mode: files older than RecentWriteThreshold
            // are assumed stable; only recently-written files trigger the full check.
            var ok = await ProcessFileAsync(fullPath, relativePath, token, forceStabilityCheck: false);
            if (ok)
            {
                Interlocked.Increment(ref synced);
            }
        });

        // The delete pass runs on one thread after every file is handled, so a plain increment is
        // enough for deleted.
        if (_options.DeleteMissingFiles)
        {
            foreach (var record in recordsByRelativePath.Values)
            {
                ct.ThrowIfCancellationRequested();

                // A folder that could not be read keeps its records: its files were not seen, not removed.
                if (seenRelativePaths.ContainsKey(record.RelativePath) ||
                    unreadableDirectories.Any(directory => directory == "." || record.RelativePath.StartsWith(directory + "/", StringComparison.OrdinalIgnoreCase)))
                {
                    // An unreadable SourceRoot is recorded as ".", which keeps every record; an
                    // unreadable subfolder "A/B" keeps only the records that start with "A/B/".
                    continue;
                }

                // A path counts as deleted only when its outputs or its record actually went away.
                if (await DeleteByRelativePathAsync(record.RelativePath, ct, "[DELETE] Removed because source file no longer exists."))
                {
                    deleted++;
                }
            }
        }

        ConsoleHelpers.WriteInfo($"[SCAN] Done. Synced: {synced}, Deleted: {deleted}, Skipped: {skipped}, Checked: {seenRelativePaths.Count}");
        Console.WriteLine();
    }

    /// <summary>
    /// Errors from disposing the watcher are swallowed so that the gate is still disposed.
    /// </summary>
    public void Dispose()
    {
        try
        {
            _watcher?.Dispose();
        }
        catch
        {
        }

        _processingGate.Dispose();
    }

    /// <summary>
    /// Does nothing if a watcher already exists. Created, Deleted and Renamed are passed as folder
    /// events so a whole folder expands to its images; Changed is not, so a change on a folder
    /// itself is ignored.
    /// </summary>
    private void StartWatcher()
    {
        if (_watcher is not null)
        {
            return;
        }

        _watcher = new FileSystemWatcher(_options.SourceRoot)
        {
            IncludeSubdirectories = true,
            Filter = "*.*",
            NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.CreationTime,
            EnableRaisingEvents = true
        };

        _watcher.Created += (_, eventArgs) => QueuePendingAction(eventArgs.FullPath, isDelete: false, folderEvent: true);
        _watcher.Changed += (_, eventArgs) => QueuePendingAction(eventArgs.FullPath, isDelete: false);
        _watcher.Deleted += (_, eventArgs) => QueuePendingAction(eventArgs.FullPath, isDelete: true, folderEvent: true);
        // A rename becomes a delete of the old path and a create of the new one, and each is
        // debounced on its own.
        _watcher.Renamed += (_, eventArgs) =>
        {
            QueuePendingAction(eventArgs.OldFullPath, isDelete: true, folderEvent: true);
            QueuePendingAction(eventArgs.FullPath, isDelete: false, folderEvent: true);
        };
        _watcher.Error += (_, eventArgs) =>
        {
            ConsoleHelpers.WriteWarning("[WATCHER] " + (eventArgs.GetException()?.Message ?? "Unknown watcher error"));
        };
    }

    /// <summary>
    /// Supported image paths get a new version and a delayed processing task; other paths are
    /// dropped unless they are folder events.
    /// </summary>
    private void QueuePendingAction(string fullPath, bool isDelete, bool folderEvent = false)
    {
        if (!IsSupportedImagePath(fullPath))
        {
            // A folder that comes or goes stands for its images: those now in it, or those whose outputs it still has.
            if (folderEvent)
            {
                // A deleted source folder can no longer be listed, so its images are taken from
                // its output folder under each size and mapped back to source paths: for deleted
                // folder A, the output DestinationRoot/<size folder>/A/B/x.jpg maps to
                // SourceRoot/A/B/x.jpg. A created folder is listed directly. Distinct drops the
                // repeats that come from several sizes.
                IEnumerable<string> folders = isDelete ? _options.Sizes.Select(size => BuildDestinationPath(size, ToRelativePath(fullPath))) : [fullPath];
                var images = folders.Where(Directory.Exists)
                    .SelectMany(folder => Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories).Select(file => Path.Combine(fullPath, Path.GetRelativePath(folder, file))))
                    .Distinct(StringComparer.OrdinalIgnoreCase);
                foreach (var image in images)
                {
                    // The recursive call passes folderEvent false, so any listed file whose
                    // extension is not supported is simply dropped.
                    QueuePendingAction(image, isDelete);
                }
            }

            return;
        }

        // Normalizing to a full path lets different spellings of the same file share one pending
        // entry.
        var normalizedPath = Path.GetFullPath(fullPath);
        // The first event for a path gets version 1 and each later one gets the existing version
        // plus 1; three quick saves give versions 1, 2 and 3, and only the task holding 3 does the
        // work.
        var updated = _pendingActions.AddOrUpdate(
            normalizedPath,
            _ => new PendingAction(1, isDelete),
            (_, existing) => new PendingAction(existing.Version + 1, isDelete));

        // The task is not awaited, so a fault is only logged.
        _ = ProcessPendingActionAsync(normalizedPath, updated).ContinueWith(
            task => ConsoleHelpers.WriteError("[ERROR] " + normalizedPath + " | " + task.Exception!.GetBaseException().Message),
            TaskContinuationOptions.OnlyOnFaulted);
    }

    private async Task ProcessPendingActionAsync(string fullPath, PendingAction expectedAction)
    {
        // Waits out the debounce first, so a burst of events for one path leads to a single sync
        // or delete.
        await Task.Delay(_options.WatcherDebounceMilliseconds);

        if (!_pendingActions.TryGetValue(fullPath, out var currentAction) || currentAction.Version != expectedAction.Version)
        {
            return;
        }

        // The conditional remove succeeds only while the entry still equals currentAction; if a
        // newer event replaced it in between, this task stops and the newer task does the work.
        if (!_pendingActions.TryRemove(KeyValuePair.Create(fullPath, currentAction)))
        {
            return;
        }

        await _processingGate.WaitAsync();
        try
        {
            var relativePath = ToRelativePath(fullPath);

            // Processes only when the file exists and the action is not a delete; a delete event,
            // or a file that is gone by now, removes its outputs and record instead.
            if (File.Exists(fullPath) && !currentAction.IsDelete)
            {
                // Uses CancellationToken.None, so watcher work is not tied to the run's token.
                await ProcessFileAsync(fullPath, relativePath, CancellationToken.None, forceStabilityCheck: true);
                return;
            }

            await DeleteByRelativePathAsync(relativePath, CancellationToken.None, "[DELETE] Removed after watcher event.");
        }
        finally
        {
            _processingGate.Release();
        }
    }

    /// <param name="forceStabilityCheck">
    /// When true the stability check always runs.
    /// When false it is skipped for files whose LastWriteTimeUtc is older than
    /// RecentWriteThreshold – suitable for full-scan mode.
    /// </param>
    private async Task<bool> ProcessFileAsync(string fullPath, string relativePath, CancellationToken ct, bool forceStabilityCheck)
    {
        // Returns true only when the outputs were written and the record was saved. A missing
        // source file means its outputs and record are removed instead.
        var sourceInfo = new FileInfo(fullPath);
        if (!sourceInfo.Exists)
        {
            await DeleteByRelativePathAsync(relativePath, ct, "[DELETE] Source file disappeared before processing.");
            return false;
        }

        // In scan mode, a file written 3 s ago is checked while one written an hour ago is not;
        // watcher calls always check.
        var needsStabilityCheck = forceStabilityCheck || ShouldWaitForStability(sourceInfo);
        if (needsStabilityCheck && !await WaitUntilFileStableAsync(fullPath, ct))
        {
            ConsoleHelpers.WriteWarning("[SKIP] File is not stable yet: " + relativePath);
            return false;
        }

        // FileInfo caches its values; refreshing it makes the existence check, and the length and
        // timestamp saved below, current after the wait.
        sourceInfo.Refresh();
        if (!sourceInfo.Exists)
        {
            await DeleteByRelativePathAsync(relativePath, ct, "[DELETE] Source file disappeared before processing.");
            return false;
        }

        try
        {
            ImageResizer.ProcessFile(
                fullPath,
                _options.DestinationRoot,
                relativePath,
                sourceInfo.LastWriteTimeUtc,
                _options.Sizes);

            // The saved length and last write time are the refreshed values, which later scans
            // compare in ShouldProcess.
            var upsertResult = await ImageSyncRepository.UpsertAsync(
                BuildUpsert(sourceInfo, relativePath, DatabaseTime.Now()),
                ct);

            // A failed call and a false Item are both treated as failure, and the sync is not
            // counted.
            if (!upsertResult.Success || !upsertResult.Item)
            {
                ConsoleHelpers.WriteError("[DB] Cannot save sync result for " + relativePath + ": " + upsertResult.ErrorMessage);
                return false;
            }

            ConsoleHelpers.WriteSuccess("[SYNC] " + relativePath);
            return true;
        }
        catch (Exception ex)
        {
            ConsoleHelpers.WriteError("[ERROR] " + relativePath + " | " + ex.Message);
            return false;
        }
    }

    private async Task<bool> DeleteByRelativePathAsync(string relativePath, CancellationToken ct, string logMessage)
    {
        var removedOutputs = false;
        var failedOutputs = false;
        // Every size is tried even after one fails, so as many outputs as possible are removed in
        // one pass.
        foreach (var size in _options.Sizes)
        {
            try
            {
                removedOutputs |= DeleteOutputIfExists(BuildDestinationPath(size, relativePath), Path.Combine(_options.DestinationRoot, size.FolderName));
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                ConsoleHelpers.WriteError("[ERROR] " + relativePath + " | " + ex.Message);
                failedOutputs = true;
            }
        }

        if (failedOutputs)
        {
            // The record stays, so that the next scan deletes what is left.
            return false;
        }

        var deleteResult = await ImageSyncRepository.DeleteAsync(relativePath, ct);
        // changedInDb needs both a successful call and a true Item; a failed call is logged but
        // does not stop the log and result below.
        var changedInDb = deleteResult.Success && deleteResult.Item;
        if (!deleteResult.Success)
        {
            ConsoleHelpers.WriteError("[DB] Cannot delete the record of " + relativePath + ": " + deleteResult.ErrorMessage);
        }

        if (removedOutputs || changedInDb)
        {
            ConsoleHelpers.WriteWarning(logMessage + " " + relativePath);
        }

        // True when any output file or the record was removed.
        return removedOutputs || changedInDb;
    }

    /// <summary>
    /// Depth-first walk with an explicit stack. A folder that cannot be listed is logged, recorded
    /// relative to SourceRoot and skipped along with its subtree, so the scan does not stop.
    /// </summary>
    private IEnumerable<string> EnumerateSourceFilesSafe(List<string> unreadableDirectories)
    {
        var stack = new Stack<string>();
        stack.Push(_options.SourceRoot);

        while (stack.Count > 0)
        {
            var currentDirectory = stack.Pop();

            string[] subDirs;
            try
            {
                subDirs = Directory.GetDirectories(currentDirectory);
            }
            catch (Exception ex)
            {
                ConsoleHelpers.WriteWarning($"[WARN] Cannot read directory '{currentDirectory}': {ex.Message}");
                unreadableDirectories.Add(ToRelativePath(currentDirectory));
                continue;
            }
            // Subfolders are pushed before the files are listed, so if listing the files fails,
            // the subfolders are still walked.
            foreach (var dir in subDirs)
            {
                stack.Push(dir);
            }

            string[] files;
            try
            {
                files = Directory.GetFiles(currentDirectory);
            }
            catch (Exception ex)
            {
                ConsoleHelpers.WriteWarning($"[WARN] Cannot read files from '{currentDirectory}': {ex.Message}");
                unreadableDirectories.Add(ToRelativePath(currentDirectory));
                continue;
            }

            foreach (var file in files)
            {
                if (IsSupportedImagePath(file))
                {
                    yield return file;
                }
            }
        }
    }

    /// <summary>
    /// Only the extension is compared, case-insensitively with the default set; a path without an
    /// extension gives an empty one and is rejected.
    /// </summary>
    private bool IsSupportedImagePath(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return false;
        }

        var extension = Path.GetExtension(path);
        return _options.SupportedExtensions.Contains(extension);
    }

    /// <summary>
    /// With SourceRoot \\host\share\Images, the file \\host\share\Images\123\a.jpg gives
    /// "123/a.jpg", and SourceRoot itself gives "."; forward slashes make the keys the same on
    /// every platform.
    /// </summary>
    private string ToRelativePath(string fullPath)
    {
        return Path.GetRelativePath(_options.SourceRoot, fullPath).Replace('\\', '/');
    }

    /// <summary>
    /// Cheapest checks first: length, then timestamp, then the output files on disk.
    /// </summary>
    private bool ShouldProcess(FileInfo sourceInfo, ImageSyncRecord existingRecord, string relativePath)
    {
        if (existingRecord.SourceLength != sourceInfo.Length)
        {
            return true;
        }

        var sourceLastWriteAt = DatabaseTime.FromUtc(sourceInfo.LastWriteTimeUtc);
        // Duration makes the comparison symmetric: times 0.5 s apart count as equal, while 1.5 s
        // apart in either direction means reprocess.
        if ((existingRecord.SourceLastWriteAt - sourceLastWriteAt).Duration() > TimestampTolerance)
        {
            return true;
        }

        // Even an unchanged source is reprocessed when any size's output was removed from the
        // destination.
        return !AreAllDestinationFilesPresent(relativePath);
    }

    private ImageSyncRecordUpsert BuildUpsert(FileInfo sourceInfo, string relativePath, DateTime updatedAt)
    {
        return new ImageSyncRecordUpsert
        {
            RelativePath = relativePath,
            ArticleNumber = ExtractArticleNumber(relativePath),
            FileName = sourceInfo.Name,
            SourceLength = sourceInfo.Length,
            SourceLastWriteAt = DatabaseTime.FromUtc(sourceInfo.LastWriteTimeUtc),
            UpdatedAt = updatedAt
        };
    }

    /// <summary>
    /// For a size whose FolderName is F and the path "123/a.jpg", gives DestinationRoot/F/123/a.jpg
    /// with local separators.
    /// </summary>
    private string BuildDestinationPath(ImageSize size, string relativePath)
    {
        var localRelativePath = relativePath.Replace('/', Path.DirectorySeparatorChar);
        return Path.Combine(_options.DestinationRoot, size.FolderName, localRelativePath);
    }

    private bool AreAllDestinationFilesPresent(string relativePath)
    {
        foreach (var size in _options.Sizes)
        {
            if (!File.Exists(BuildDestinationPath(size, relativePath)))
            {
                return false;
            }
        }

        return true;
    }

    private static bool ShouldWaitForStability(FileInfo sourceInfo)
    {
        // Wait if the file is very fresh (could still be written) OR if the timestamp
        // is in the future (clock skew between source machine and server) -
        // in either case we cannot safely assume the file is fully written.
        var elapsed = DateTime.UtcNow - sourceInfo.LastWriteTimeUtc;
        return elapsed < RecentWriteThreshold || elapsed < TimeSpan.Zero;
    }

    /// <summary>
    /// Returns false when there is nothing to delete. Attributes are reset first so a read-only
    /// output can be deleted, then parent folders left empty are pruned up to the size folder.
    /// </summary>
    private bool DeleteOutputIfExists(string destinationPath, string stopDirectory)
    {
        if (!File.Exists(destinationPath))
        {
            return false;
        }

        File.SetAttributes(destinationPath, FileAttributes.Normal);
        File.Delete(destinationPath);
        var parent = Path.GetDirectoryName(destinationPath);
        RemoveEmptyDirectories(parent, stopDirectory);
        return true;
    }

    /// <summary>
    /// Needs StableFileChecks equal lengths in a row, within StableFileChecks × 5 attempts. With 3
    /// checks and 800 ms, the lengths 10, 20, 20, 20 succeed on the fourth read, and after 15
    /// attempts without success it gives up.
    /// </summary>
    private async Task<bool> WaitUntilFileStableAsync(string path, CancellationToken ct)
    {
        long lastLength = -1;
        var stableCount = 0;

        for (var attempt = 0; attempt < _options.StableFileChecks * 5; attempt++)
        {
            ct.ThrowIfCancellationRequested();

            try
            {
                // Opening with shared read, write and delete access reads a file another process
                // may still be writing; a failed open resets the count of equal reads.
                using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                var length = stream.Length;
                if (length == lastLength)
                {
                    stableCount++;
                    if (stableCount >= _options.StableFileChecks)
                    {
                        return true;
                    }
                }
                else
                {
                    lastLength = length;
                    stableCount = 1;
                }
            }
            catch
            {
                stableCount = 0;
            }

            await Task.Delay(_options.StableFileDelayMilliseconds, ct);
        }

        return false;
    }

    /// <summary>
    /// Takes the first non-empty path segment: "123/a.jpg" gives "123", and a file directly under
    /// SourceRoot, "a.jpg", gives "a.jpg".
    /// </summary>
    private static string? ExtractArticleNumber(string relativePath)
    {
        if (string.IsNullOrWhiteSpace(relativePath))
        {
            return null;
        }

        var parts = relativePath.Split('/', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        return parts.Length > 0 ? parts[0] : null;
    }

    /// <summary>
    /// A record, so the conditional TryRemove compares by value.
    /// </summary>
    private sealed record PendingAction(int Version, bool IsDelete);

    /// <summary>
    /// Deletes startDirectory and then each parent while it exists and is empty, stopping at
    /// stopDirectory, which itself is never deleted; trailing separators are trimmed so the
    /// comparison with stop works.
    /// </summary>
    private static void RemoveEmptyDirectories(string? startDirectory, string stopDirectory)
    {
        var stop = Path.GetFullPath(stopDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        var current = startDirectory;

        while (!string.IsNullOrWhiteSpace(current))
        {
            var currentFull = Path.GetFullPath(current).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            if (string.Equals(currentFull, stop, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            if (!Directory.Exists(currentFull))
            {
                return;
            }

            if (Directory.EnumerateFileSystemEntries(currentFull).Any())
            {
                return;
            }

            Directory.Delete(currentFull, false);
            current = Path.GetDirectoryName(currentFull);
        }
    }
}
