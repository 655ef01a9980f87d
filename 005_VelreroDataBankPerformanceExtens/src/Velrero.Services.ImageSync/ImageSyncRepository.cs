/*
 * Reads and writes the velrero.products_images table, which holds one row per source image keyed
 * by its relative path. Each method holds one fixed SQL statement and passes it, with its
 * parameters and cancellation token, to the shared DB helper. It returns that helper's task
 * without awaiting it. No method keeps state, so calls may come in any order.
 */
using Velrero.Data.Database;

namespace Velrero.Services.ImageSync
{
    internal static class ImageSyncRepository
    {
        public static Task<DB.Result<ImageSyncRecord>> GetAllAsync(
            CancellationToken ct = default)
        {
            // There is no ORDER BY, so rows come back in whatever order the database chooses.
            const string sql = """
                SELECT *
                FROM velrero.products_images;
                """;

            return DB.QueryListAsync<ImageSyncRecord>(
                sql,
                cancellationToken: ct);
        }

        public static Task<DB.Result<ImageSyncRecord>> GetByArticleNumberAsync(
            string articleNumber,
            CancellationToken ct = default)
        {
            // Sorting by file_name gives one article's images a stable order; an unknown article
            // number matches no rows.
            const string sql = """
                SELECT *
                FROM velrero.products_images
                WHERE article_number = @articleNumber
                ORDER BY file_name;
                """;

            return DB.QueryListAsync<ImageSyncRecord>(
                sql,
                new
                {
                    articleNumber
                },
                cancellationToken: ct);
        }

        public static Task<DB.SingleResult<bool>> UpsertAsync(
            ImageSyncRecordUpsert item,
            CancellationToken ct = default)
        {
            // In PostgreSQL, ON CONFLICT (relative_path) needs a unique constraint on that column.
            // Upserting the same path again overwrites every other column, so each path keeps
            // exactly one row.
            const string sql = """
                INSERT INTO velrero.products_images
                (
                    relative_path,
                    article_number,
                    file_name,
                    source_length,
                    source_last_write_at,
                    updated_at
                )
                VALUES
                (
                    @RelativePath,
                    @ArticleNumber,
                    @FileName,
                    @SourceLength,
                    @SourceLastWriteAt,
                    @UpdatedAt
                )
                ON CONFLICT (relative_path) DO UPDATE
                SET article_number = EXCLUDED.article_number,
                    file_name = EXCLUDED.file_name,
                    source_length = EXCLUDED.source_length,
                    source_last_write_at = EXCLUDED.source_last_write_at,
                    updated_at = EXCLUDED.updated_at
                RETURNING TRUE;
                """;

            return DB.QuerySingleAsync<bool>(
                sql,
                item,
                cancellationToken: ct);
        }

        public static Task<DB.SingleResult<bool>> DeleteAsync(
            string relativePath,
            CancellationToken ct = default)
        {
            // RETURNING TRUE yields a row only when a row with this path existed; deleting an
            // absent path matches nothing and yields no row.
            const string sql = """
                DELETE FROM velrero.products_images
                WHERE relative_path = @relativePath
                RETURNING TRUE;
                """;

            return DB.QuerySingleAsync<bool>(
                sql,
                new
                {
                    relativePath
                },
                cancellationToken: ct);
        }
    }
}
