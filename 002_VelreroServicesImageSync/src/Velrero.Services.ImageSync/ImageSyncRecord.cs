/*
 * Defines two shapes of a sync row: one read back from the table and one written to it by the
 * upsert.
 */
using System;
using Velrero.DBWrapper.DB;
using Velrero.DBWrapper.Utils;

namespace Velrero.Services.ImageSync;

/// <summary>
/// This is the row shape filled by the selects, where RelativePath and ArticleNumber may come back
/// null.
/// </summary>
internal sealed class ImageSyncRecord
{
    public long Id { get; set; }
    public string? RelativePath { get; set; }
    public string? ArticleNumber { get; set; }
    public string FileName { get; set; } = string.Empty;
    public long SourceLength { get; set; }
    public DateTime SourceLastWriteUtc { get; set; }
    public DateTime UpdatedAt { get; set; }
}

/// <summary>
/// This is the write shape for UpsertAsync, and its required members must be set when it is created
/// and cannot change afterwards.
/// </summary>
internal sealed class ImageSyncRecordUpsert
{
    /// <summary>
    /// RelativePath is the key the upsert matches existing rows on.
    /// </summary>
    public required string RelativePath { get; init; }
    public string? ArticleNumber { get; init; }
    public required string FileName { get; init; }
    public required long SourceLength { get; init; }
    public required DateTime SourceLastWriteUtc { get; init; }
    public required DateTime UpdatedAt { get; init; }
}
