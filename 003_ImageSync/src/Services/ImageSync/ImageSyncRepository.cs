/*
 * Stores one ImageSyncRecords row per source relative path through DBHelper. The queries read rows
 * into ImageSyncRecord via MapRecord. The upsert and delete use RelativePath as the key that
 * identifies a row.
 */
using Velrero.DBWrapper;
using Velrero.DBWrapper.DB;

namespace Velrero.Services.ImageSync;

internal static partial class ImageSyncRepository
{
    /// <summary>
    /// No filter is applied, so every stored row is returned.
    /// </summary>
    public static Task<Result<ImageSyncRecord>> GetAllAsync(CancellationToken ct = default)
    {
        var sql = @"
            SELECT ""Id"", ""RelativePath"", ""ArticleNumber"", ""FileName"", ""SourceLength"", ""SourceLastWriteUtc"", ""UpdatedAt""
            FROM public.""ImageSyncRecords"";";

        return DBHelper.ExecuteReaderToListAsync(sql, MapRecord, ct);
    }

    /// <summary>
    /// The result is a list because ArticleNumber is only filtered on, not used as the upsert key.
    /// </summary>
    public static Task<Result<ImageSyncRecord>> GetByArticleNumberAsync(
        string articleNumber,
        CancellationToken ct = default)
    {
        var sql = @"
        SELECT ""Id"", ""RelativePath"", ""ArticleNumber"", ""FileName"", ""SourceLength"", ""SourceLastWriteUtc"", ""UpdatedAt""
        FROM public.""ImageSyncRecords""
        WHERE ""ArticleNumber"" = @ArticleNumber;";

        return DBHelper.ExecuteReaderToListAsync(
            sql,
            MapRecord,
            ct,
            new { ArticleNumber = articleNumber });
    }

    public static Task<SingleResult<bool>> UpsertAsync(
        ImageSyncRecordUpsert item,
        CancellationToken ct = default)
    {
        // In PostgreSQL, ON CONFLICT ("RelativePath") needs a unique constraint or index on that
        // column. Upserting the same path twice keeps the first row's Id and overwrites its other
        // five columns with the new values.
        var sql = @"
            INSERT INTO public.""ImageSyncRecords"" (""RelativePath"", ""ArticleNumber"", ""FileName"", ""SourceLength"", ""SourceLastWriteUtc"", ""UpdatedAt"")
            VALUES (@RelativePath, @ArticleNumber, @FileName, @SourceLength, @SourceLastWriteUtc, @UpdatedAt)
            ON CONFLICT (""RelativePath"") DO UPDATE SET
                ""ArticleNumber""      = EXCLUDED.""ArticleNumber"",
                ""FileName""          = EXCLUDED.""FileName"",
                ""SourceLength""       = EXCLUDED.""SourceLength"",
                ""SourceLastWriteUtc"" = EXCLUDED.""SourceLastWriteUtc"",
                ""UpdatedAt""         = EXCLUDED.""UpdatedAt"";";

        // The anonymous object's property names match the @ placeholders, so each one binds to the
        // parameter of the same name.
        return DBHelper.ExecuteScalarAsync<bool>(sql, ct, new
        {
            item.RelativePath,
            item.ArticleNumber,
            item.FileName,
            item.SourceLength,
            item.SourceLastWriteUtc,
            item.UpdatedAt
        });
    }

    public static Task<SingleResult<bool>> DeleteAsync(
        string relativePath,
        CancellationToken ct = default)
    {
        // Deleting a path that has no row affects zero rows and does not raise an SQL error.
        var sql = @"DELETE FROM public.""ImageSyncRecords"" WHERE ""RelativePath"" = @RelativePath;";
        return DBHelper.ExecuteScalarAsync<bool>(sql, ct, new { RelativePath = relativePath });
    }
}
