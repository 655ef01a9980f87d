/*
 * Reads the data-change log. GetAll wraps log_data_changes in a subquery named logs, which exposes
 * extra alias columns (changed_at_filter, value_before_text, value_after_text) that a caller's
 * WHERE fragment can filter on. The outer select returns only the mapped columns, sorted newest
 * first and capped by limit. Get accepts the id as text or as a number; the text form parses it
 * and delegates.
 */
namespace Velrero.Data.Records
{
    using Velrero.Data.Database;
    using System.Globalization;
    using System.Text;

    public sealed class DataChangeRecord
    {
        /// <summary>
        /// Same invariant, 23-character layout that AppLoggerRecord uses for its timestamps.
        /// </summary>
        public const string ChangedAtPattern = "yyyy-MM-dd HH:mm:ss.fff";

        public long Id { get; set; }
        public DateTime ChangedAt { get; set; }
        public string ActionType { get; set; } = string.Empty;
        public string AccountName { get; set; } = string.Empty;
        public string TableName { get; set; } = string.Empty;
        public string? KeyName { get; set; }
        public string? KeyValue { get; set; }
        /// <summary>
        /// ValueBefore and ValueAfter hold the before and after values cast to text by the queries.
        /// </summary>
        public string? ValueBefore { get; set; }
        public string? ValueAfter { get; set; }

        public static string FormatChangedAt(DateTime changedAt)
            => changedAt.ToString(ChangedAtPattern, CultureInfo.InvariantCulture);

        /// <summary>
        /// The default overload returns at most 10000 rows with no filter.
        /// </summary>
        public static Task<DB.Result<DataChangeRecord>> GetAll(CancellationToken ct = default)
			=> GetAll(10000, null, null, ct);

        public static Task<DB.Result<DataChangeRecord>> GetAll(
			int limit,
			string? whereSql,
			IReadOnlyDictionary<string, object>? whereParameters,
			CancellationToken ct = default)
		{
			var sql = new StringBuilder();
			// A WHERE clause cannot refer to select-list aliases at the same level. The subquery
			// turns changed_at_filter and the *_text aliases into real columns that the appended
			// WHERE and ORDER BY can use.
			sql.AppendLine(
				@"SELECT id,
       changed_at,
       action_type,
       account_name,
       table_name,
       key_name,
       key_value,
       value_before,
       value_after
FROM (
    SELECT id,
           changed_at,
           changed_at AS changed_at_filter,
           action_type,
           account_name,
           table_name,
           key_name,
           key_value,
           value_before::text AS value_before,
           value_before::text AS value_before_text,
           value_after::text AS value_after,
           value_after::text AS value_after_text
    FROM velrero.log_data_changes
) logs");

			// A blank fragment means no filter; otherwise its placeholders must be named in
			// whereParameters.
			if (!string.IsNullOrWhiteSpace(whereSql))
			{
				sql.AppendLine();
				sql.Append("WHERE ");
				sql.AppendLine(whereSql.Trim());
			}

			// changed_at_filter equals changed_at, and id breaks ties between rows with the same
			// timestamp.
			sql.AppendLine(@"ORDER BY changed_at_filter DESC, id DESC
LIMIT @limit;");

			var parameters = new Dapper.DynamicParameters();
			parameters.Add("limit", limit);
			if (whereParameters != null)
			{
				foreach (var kv in whereParameters)
				{
					parameters.Add(kv.Key, kv.Value);
				}
			}

			return DB.QueryListAsync<DataChangeRecord>(sql.ToString(), parameters, cancellationToken: ct);
		}

        public static Task<DB.SingleResult<DataChangeRecord>> Get(string id, CancellationToken ct = default)
        {
            // Text that does not parse, such as "abc", null or an empty string, gives a failed
            // result; "42" becomes 42 and uses the numeric overload.
            if (!long.TryParse(id, out var parsedId))
            {
                return Task.FromResult(new DB.SingleResult<DataChangeRecord>
                {
                    Success = false,
                    ErrorMessage = "Id must be a valid number."
                });
            }

            return Get(parsedId, ct);
        }

        public static Task<DB.SingleResult<DataChangeRecord>> Get(long id, CancellationToken ct = default)
        {
            // This query reads the table directly, with the same text casts as GetAll, and LIMIT 1
            // caps the result at one row.
            const string sql = @"SELECT id,
       changed_at,
       action_type,
       account_name,
       table_name,
       key_name,
       key_value,
       value_before::text AS value_before,
       value_after::text AS value_after
FROM velrero.log_data_changes
WHERE id = @Id
LIMIT 1;";

            return DB.QuerySingleAsync<DataChangeRecord>(
                sql,
                new { Id = id },
                cancellationToken: ct);
        }
    }
}
