/*
 * Runs static queries against the ImageSyncRecord table through the DB builder. It reads every
 * row, finds rows for an article number, upserts a row keyed on relative path, and deletes by
 * relative path. Selects return a Result of records, while writes return a SingleResult of bool.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Velrero.DBWrapper.DB;
using Velrero.DBWrapper.Utils;

namespace Velrero.Services.ImageSync;

internal static class ImageSyncRepository
{
    public static async Task<Result<ImageSyncRecord>> GetAllAsync(CancellationToken ct = default)
    {
        return await DB.Select<ImageSyncRecord>()
            .From("ImageSyncRecord")
            .ExecuteAsync(ct);
    }

    /// <summary>
    /// One parameter fills both placeholders, so a row is returned when either its RelativePath or
    /// its ArticleNumber equals the given value.
    /// </summary>
    public static async Task<Result<ImageSyncRecord>> GetByArticleNumberAsync(string articleNumber, CancellationToken ct = default)
    {
        return await DB.Select<ImageSyncRecord>()
            .From("ImageSyncRecord")
            .Where("RelativePath = @ArticleNumber OR ArticleNumber = @ArticleNumber")
            .Parameters(new
            {
                ArticleNumber = articleNumber
            })
            .ExecuteAsync(ct);
    }

    public static async Task<SingleResult<bool>> UpsertAsync(ImageSyncRecordUpsert item, CancellationToken ct = default)
    {
        // A row whose RelativePath already exists is updated, otherwise a new row is inserted; the
        // six listed columns take values from item's properties of the same names.
        return DB.Upsert("dbo.ImageSyncRecord")
            .Parameters(item)
            .PrimaryKey("RelativePath")
            .WriteIntoTargetColumns(
                "RelativePath",
                "ArticleNumber",
                nameof(ImageSyncRecordUpsert.FileName),
                nameof(ImageSyncRecordUpsert.SourceLength),
                nameof(ImageSyncRecordUpsert.SourceLastWriteUtc),
                nameof(ImageSyncRecordUpsert.UpdatedAt))
            .WithUpdateRowCount()
            .BuildAndExecute();
    }

    /// <summary>
    /// Removes every row whose RelativePath equals the given value, and the result is read as a
    /// bool.
    /// </summary>
    public static async Task<SingleResult<bool>> DeleteAsync(string relativePath, CancellationToken ct = default)
    {
        return await DB.Delete("ImageSyncRecord")
            .Where("RelativePath = @RelativePath")
            .Parameters(new
            {
                RelativePath = relativePath
            })
            .ExecuteAsync<bool>(ct);
    }
}
