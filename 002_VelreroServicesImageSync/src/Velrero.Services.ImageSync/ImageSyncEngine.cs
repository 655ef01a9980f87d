/*
 * Keeps a destination tree of resized copies, plus one database record per source file, in step
 * with a source folder. RunAsync loops every 250 ms. It handles actions queued by an optional
 * FileSystemWatcher and, when ShouldFullScan agrees, runs a full scan that syncs every in-scope
 * file and, if enabled, removes records whose source is gone. Watcher events land in _pending,
 * keyed by full path, and _activeTasks keeps each path to one watcher-driven sync at a time. All
 * work ends in SyncRelativePathAsync, which compares the source with its record, calls
 * ImageResizer and upserts the record.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Velrero.Services.ImageSync;

internal sealed class ImageSyncEngine : IDisposable
{
    private readonly ImageSyncOptions _options;
    /// <summary>
    /// Maps each full path to the sync running for it. Full scans call SyncRelativePathAsync
    /// directly and do not go through this map.
    /// </summary>
    private readonly ConcurrentDictionary<string, Task> _activeTasks = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Holds the latest queued action per full path; a newer event overwrites an older one, so only
    /// the last change to a path is acted on.
    /// </summary>
    private readonly ConcurrentDictionary<string, PendingAction> _pending = new(StringComparer.OrdinalIgnoreCase);
    private FileSystemWatcher? _watcher;

    public async Task RunAsync(CancellationToken ct)
    {
        if (_options.UseWatcher) StartWatcher();

        var lastFullScanUtc = DateTime.MinValue;

        // Any exception other than cancellation is logged and followed by a 3-second pause, so a
        // failing pass does not repeat every 250 ms.
        while (!ct.IsCancellationRequested)
        {
            try
            {
                await ProcessPendingAsync(ct);

                if (ShouldFullScan(lastFullScanUtc))
                {
                    await RunFullScanAsync(ct);
                    lastFullScanUtc = DateTime.UtcNow;
                }

                await Task.Delay(TimeSpan.FromMilliseconds(250), ct);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                ConsoleHelpers.WriteError($"Image Sync: {ex}");
                await Task.Delay(TimeSpan.FromSeconds(3), ct);
            }
        }
    }

    public async Task RunFullScanAsync(CancellationToken ct)
    {
        // The set is built first so the deletion pass below can test membership, ignoring case.
        var activePaths = EnumerateSourceFiles()
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        var tasks = new List<Task>();

        foreach (var path in activePaths)
        {
            ct.ThrowIfCancellationRequested();
            // fresh: false lets unchanged files be skipped by their stored length and write time.
            // All syncs start at once and run concurrently.
            tasks.Add(SyncRelativePathAsync(GetRelativePath(path), false, ct));
        }

        // If the database read fails, no deletions are queued, but the syncs already started are
        // still awaited.
        var dbItems = await ImageSyncRepository.GetAllAsync(ct);

        if (dbItems.Success)
        {
            if (_options.DeleteMissingFiles)
            {
                foreach (var item in dbItems.Result)
                {
                    var fullPath = GetFullPath(item.RelativePath);

                    if (!activePaths.Contains(fullPath))
                    {
                        ct.ThrowIfCancellationRequested();
                        tasks.Add(SyncRelativePathAsync(item.RelativePath, true, ct));
                    }
                }
            }
        }

        // An exception from any task surfaces here, after all the tasks have finished.
        await Task.WhenAll(tasks);
    }

    private void StartWatcher()
    {
        _watcher = new FileSystemWatcher(_options.SourceRoot)
        {
            IncludeSubdirectories = true,
            NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.CreationTime | NotifyFilters.Size
        };

        _watcher.Created += (_, e) => Queue(e.FullPath);
        _watcher.Changed += (_, e) => Queue(e.FullPath);
        _watcher.Deleted += (_, e) => QueueDelete(e.FullPath);
        // A rename is handled as a delete of the old path followed by a new file at the new path.
        _watcher.Renamed += (_, e) =>
        {
            QueueDelete(e.OldFullPath);
            Queue(e.FullPath);
        };

        _watcher.EnableRaisingEvents = true;
    }

    private void Queue(string path)
    {
        if (!IsInScope(path)) return;
        // The version is the low 32 bits of the write time's ticks. It is only compared for
        // equality, never for order, so it just has to differ between writes.
        var version = unchecked((int)File.GetLastWriteTimeUtc(path).Ticks);
        _pending[path] = new PendingAction(version, false);
    }

    private void QueueDelete(string path)
    {
        if (!IsInScope(path)) return;
        // Version 0 with IsDelete set; record equality lets ProcessPathAsync tell this apart from
        // a queued change.
        _pending[path] = new PendingAction(0, true);
    }

    private async Task ProcessPendingAsync(CancellationToken ct)
    {
        if (_pending.IsEmpty) return;
        var now = DateTime.UtcNow;

        foreach (var item in _pending)
        {
            // Files written within the debounce window stay queued for a later pass. For a missing
            // path File.GetLastWriteTimeUtc returns a fixed early time, so deletions pass at once.
            if (now - File.GetLastWriteTimeUtc(item.Key) < TimeSpan.FromMilliseconds(_options.WatcherDebounceMilliseconds))
                continue;

            // RunAsync does not wait for these tasks; errors are handled inside SyncLogicAsync.
            _ = ProcessPathAsync(item.Key, item.Value, ct);
        }
    }

    private async Task ProcessPathAsync(string fullPath, PendingAction expectedAction, CancellationToken ct)
    {
        // A path whose sync still runs keeps its pending action for a later pass instead of a second sync.
        var task = _activeTasks.AddOrUpdate(fullPath, _ => SyncLogicAsync(), (_, existing) => existing.IsCompleted ? SyncLogicAsync() : existing);
        // On the early-return path, SyncLogicAsync finishes before AddOrUpdate stores it, so the
        // finally block finds nothing to remove and a finished task stays in the map. The
        // IsCompleted check lets the next call replace it.
        await task;

        async Task SyncLogicAsync()
        {
            try
            {
                // Skips when a newer event has replaced the action this pass read; the newer
                // action gets its own pass.
                if (!_pending.TryGetValue(fullPath, out var current) || !current.Equals(expectedAction))
                    return;

                // The entry is removed before the work starts, so an event arriving during the
                // sync queues a new action instead of being lost.
                _pending.TryRemove(fullPath, out _);

                var relativePath = GetRelativePath(fullPath);

                // A change event for a file that is already gone is treated as a delete.
                if (expectedAction.IsDelete || !File.Exists(fullPath))
                {
                    if (_options.DeleteMissingFiles)
                        await SyncRelativePathAsync(relativePath, true, ct);
                    return;
                }

                var stable = await WaitForStableFileAsync(fullPath, ct);
                // An unstable file is no longer queued; only a later watcher event or a full scan
                // brings it back.
                if (!stable) return;

                var freshAction = new PendingAction(unchecked((int)File.GetLastWriteTimeUtc(fullPath).Ticks), false);
                // If the file was written again while settling, the newer version is queued so
                // that a later pass syncs it once more.
                if (freshAction != expectedAction) _pending[fullPath] = freshAction;

                await SyncRelativePathAsync(relativePath, fresh: true, ct);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                ConsoleHelpers.WriteError($"Image Sync: {fullPath} | {ex.Message}");
                // TryAdd does not overwrite an action queued in the meantime, so a newer event
                // wins over this retry.
                _pending.TryAdd(fullPath, expectedAction);
            }
            finally
            {
                _activeTasks.TryRemove(fullPath, out _);
            }
        }
    }

    private async Task<bool> WaitForStableFileAsync(string path, CancellationToken ct)
    {
        // -1 never equals a real length, so the first check cannot succeed and at least two reads
        // are needed.
        long previousSize = -1;
        DateTime previousWriteUtc = default;

        // With 5 checks and 300 ms delays, a quiet file returns true on the second check after one
        // delay; a file still changing after five reads returns false. With zero checks the method
        // returns false at once.
        for (var i = 0; i < _options.StableFileChecks; i++)
        {
            ct.ThrowIfCancellationRequested();
            if (!File.Exists(path)) return false;

            var info = new FileInfo(path);
            if (info.Length == previousSize && info.LastWriteTimeUtc == previousWriteUtc)
                return true;

            previousSize = info.Length;
            previousWriteUtc = info.LastWriteTimeUtc;

            await Task.Delay(TimeSpan.FromMilliseconds(_options.StableFileDelayMilliseconds), ct);
        }

        return false;
    }

    private async Task<bool> SyncRelativePathAsync(string relativePath, bool fresh, CancellationToken ct)
    {
        var sourcePath = GetFullPath(relativePath);

        if (!File.Exists(sourcePath))
        {
            if (!_options.DeleteMissingFiles) return false;
            return await DeleteRecordAndArtifactsAsync(relativePath, ct);
        }

        var sourceInfo = new FileInfo(sourcePath);
        var record = await ImageSyncRepository.GetByArticleNumberAsync(relativePath, ct);

        if (!record.Success) return false;

        // A record with the same length and write time means the outputs are current; only the
        // first record is compared.
        if (!fresh && record.Result.Count > 0 &&
            record.Result[0].SourceLength == sourceInfo.Length &&
            record.Result[0].SourceLastWriteUtc == sourceInfo.LastWriteTimeUtc)
            return true;

        // An exception from resizing propagates before the upsert, so no record is written for a
        // file that failed.
        ImageResizer.ProcessFile(
            sourcePath,
            _options.DestinationRoot,
            relativePath,
            sourceInfo.LastWriteTimeUtc,
            _options.Sizes);

        await ImageSyncRepository.UpsertAsync(new ImageSyncRecordUpsert
        {
            RelativePath = relativePath,
            FileName = sourceInfo.Name,
            SourceLength = sourceInfo.Length,
            SourceLastWriteUtc = sourceInfo.LastWriteTimeUtc,
            UpdatedAt = DateTime.UtcNow
        }, ct);

        return true;
    }

    private async Task<bool> DeleteRecordAndArtifactsAsync(string relativePath, CancellationToken ct)
    {
        string? originalName = null;
        // The file name is read before the record is deleted, because it decides which output
        // files are removed.
        var info = await ImageSyncRepository.GetByArticleNumberAsync(relativePath, ct);

        if (info.Success && info.Result.Count > 0)
        {
            originalName = Path.GetFileNameWithoutExtension(info.Result[0].FileName);
        }

        var dbResult = await ImageSyncRepository.DeleteAsync(relativePath, ct);
        if (!dbResult.Success) return false;

        // The copies stand in the source's own output folder and its thumbs folders.
        var outputFolder = Path.Combine(_options.DestinationRoot, Path.GetDirectoryName(relativePath) ?? "");
        // "a/photo.jpg" clears files matching "photo_var_*" in Dest/a and in each Dest/a/thumbs*
        // folder. Without a record there is no name, so only the record is deleted and the result
        // is true.
        var deleted = true;
        if (originalName != null && Directory.Exists(outputFolder))
            foreach (var folder in Directory.EnumerateDirectories(outputFolder, "thumbs*").Prepend(outputFolder))
                foreach (var path in Directory.EnumerateFiles(folder, $"{originalName}_var_*"))
                    deleted &= TryDelete(path);

        return deleted;

        // A file that cannot be deleted makes the whole result false, but the remaining files are
        // still tried.
        bool TryDelete(string path)
        {
            try { if (File.Exists(path)) File.Delete(path); return true; }
            catch { return false; }
        }
    }

    private IEnumerable<string> EnumerateSourceFiles()
    {
        foreach (var path in Directory.EnumerateFiles(_options.SourceRoot, "*", SearchOption.AllDirectories))
        {
            if (IsInScope(path)) yield return path;
        }
    }

    private string GetRelativePath(string fullPath) => Path.GetRelativePath(_options.SourceRoot, fullPath);

    private string GetFullPath(string relativePath) => Path.GetFullPath(Path.Combine(_options.SourceRoot, relativePath));

    private bool IsInScope(string fullPath)
    {
        var ext = Path.GetExtension(fullPath);
        if (!_options.SupportedExtensions.Contains(ext)) return false;

        var relativePath = GetRelativePath(fullPath);
        // Any relative path that contains a variant tag, in a folder or a file name, is excluded,
        // so files named like generated variants are never treated as sources.
        if (relativePath.Contains("_thm", StringComparison.OrdinalIgnoreCase) ||
            relativePath.Contains("_th1", StringComparison.OrdinalIgnoreCase) ||
            relativePath.Contains("_th2", StringComparison.OrdinalIgnoreCase) ||
            relativePath.Contains("_tm3", StringComparison.OrdinalIgnoreCase) ||
            relativePath.Contains("_tm4", StringComparison.OrdinalIgnoreCase) ||
            relativePath.Contains("_tm5", StringComparison.OrdinalIgnoreCase) ||
            relativePath.Contains("_tm6", StringComparison.OrdinalIgnoreCase) ||
            relativePath.Contains("_tm7", StringComparison.OrdinalIgnoreCase) ||
            relativePath.Contains("_tm8", StringComparison.OrdinalIgnoreCase) ||
            relativePath.Contains("_tm9", StringComparison.OrdinalIgnoreCase))
            return false;

        return true;
    }

    /// <summary>
    /// With neither deletes nor the watcher enabled, every loop pass scans. With the watcher, only
    /// the first pass scans. With deletes but no watcher, a scan runs every ScanIntervalSeconds,
    /// and the first pass scans because MinValue is far in the past.
    /// </summary>
    private bool ShouldFullScan(DateTime lastFullScanUtc)
    {
        if (!_options.DeleteMissingFiles && !_options.UseWatcher) return true;
        if (_options.UseWatcher && lastFullScanUtc == DateTime.MinValue) return true;
        if (_options.UseWatcher) return false;

        return DateTime.UtcNow - lastFullScanUtc >= TimeSpan.FromSeconds(_options.ScanIntervalSeconds);
    }

    public void Dispose()
    {
        _watcher?.Dispose();
    }

    /// <summary>
    /// ProcessPathAsync relies on this record's value equality.
    /// </summary>
    private sealed record PendingAction(int Version, bool IsDelete);
}
