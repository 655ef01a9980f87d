/*
 * Reads and writes application log rows. GetAll selects from app_logs, optionally appends a
 * caller-supplied WHERE fragment, and sorts newest first. The fragment's named parameters are
 * bound together with @limit. Get fetches one row by trimmed ErrorId. Create checks ErrorId and
 * OccurredAt, then inserts with every text field normalised: required columns get an empty string
 * when blank, optional ones get null. Invalid input yields a failed result rather than an
 * exception, except a null item, which throws.
 */
namespace Velrero.Data.Records
{
	using Velrero.Data.Database;
	using System.Globalization;
	using System.Text;

	public sealed class AppLoggerRecord
	{
		/// <summary>
		/// Uses invariant culture and gives fixed-width 23-character text whatever the current
		/// culture is.
		/// </summary>
		public const string OccurredAtPattern = "yyyy-MM-dd HH:mm:ss.fff";

		public string ErrorId { get; set; } = string.Empty;
		public DateTime OccurredAt { get; set; }
		public string Level { get; set; } = string.Empty;
		public string ApplicationName { get; set; } = string.Empty;
		public string AppVersion { get; set; } = string.Empty;
		public string InstanceId { get; set; } = string.Empty;
		public string UserName { get; set; } = string.Empty;
		public string MachineName { get; set; } = string.Empty;
		public string OsVersion { get; set; } = string.Empty;
		public string? CurrentPageTitle { get; set; }
		public string? CurrentPage { get; set; }
		public string Source { get; set; } = string.Empty;
		public string Operation { get; set; } = string.Empty;
		public bool IsUnhandled { get; set; }
		public string Message { get; set; } = string.Empty;
		public string? ReportedMessage { get; set; }
		public string? ExceptionType { get; set; }
		/// <summary>
		/// Filled from the exception_text column through the alias in the SELECT statements.
		/// </summary>
		public string? Exception { get; set; }
		public string? Context { get; set; }
		public string? ExceptionData { get; set; }

		public static string FormatOccurredAt(DateTime occurredAt)
			=> occurredAt.ToString(OccurredAtPattern, CultureInfo.InvariantCulture);

		/// <summary>
		/// The default overload returns at most 10000 rows with no filter.
		/// </summary>
		public static Task<DB.Result<AppLoggerRecord>> GetAll(CancellationToken ct = default)
			=> GetAll(10000, null, null, ct);

		public static Task<DB.Result<AppLoggerRecord>> GetAll(
			int limit,
			string? whereSql,
			IReadOnlyDictionary<string, object>? whereParameters,
			CancellationToken ct = default)
		{
			var sql = new StringBuilder();
			// exception_text is aliased to exception so it binds to the Exception property.
			sql.AppendLine(
				@"SELECT error_id,
       occurred_at,
       level,
       application_name,
       app_version,
       instance_id,
       user_name,
       machine_name,
       os_version,
       current_page_title,
       current_page,
       source,
       operation,
       is_unhandled,
       message,
       reported_message,
       exception_type,
       exception_text AS exception,
       context,
       exception_data
FROM velrero.app_logs");

			// The fragment is placed as given after WHERE. Any placeholders it uses must be
			// supplied in whereParameters. A blank fragment means no filter.
			if (!string.IsNullOrWhiteSpace(whereSql))
			{
				sql.AppendLine();
				sql.Append("WHERE ");
				sql.AppendLine(whereSql.Trim());
			}

			// error_id breaks ties between equal timestamps, so rows with the same time keep a
			// stable order across calls.
			sql.AppendLine(@"ORDER BY occurred_at DESC, error_id DESC
LIMIT @limit;");

			var parameters = new Dapper.DynamicParameters();
			// The caller's parameters are added after limit and bound by their dictionary keys.
			parameters.Add("limit", limit);
			if (whereParameters != null)
			{
				foreach (var kv in whereParameters)
				{
					parameters.Add(kv.Key, kv.Value);
				}
			}

			return DB.QueryListAsync<AppLoggerRecord>(sql.ToString(), parameters, cancellationToken: ct);
		}

		public static Task<DB.SingleResult<AppLoggerRecord>> Get(string errorId, CancellationToken ct = default)
		{
			// A blank id returns a failed result without running a query.
			if (string.IsNullOrWhiteSpace(errorId))
			{
				return Task.FromResult(new DB.SingleResult<AppLoggerRecord>
				{
					Success = false,
					ErrorMessage = "ErrorId cannot be empty."
				});
			}

			const string sql = @"SELECT error_id,
       occurred_at,
       level,
       application_name,
       app_version,
       instance_id,
       user_name,
       machine_name,
       os_version,
       current_page_title,
       current_page,
       source,
       operation,
       is_unhandled,
       message,
       reported_message,
       exception_type,
       exception_text AS exception,
       context,
       exception_data
FROM velrero.app_logs
WHERE error_id = @ErrorId
LIMIT 1;";

			// The id is trimmed, and LIMIT 1 caps the result at one row.
			return DB.QuerySingleAsync<AppLoggerRecord>(
				sql,
				new { ErrorId = errorId.Trim() },
				cancellationToken: ct);
		}

		public static async Task<DB.SingleResult<bool>> Create(AppLoggerRecord item)
		{
			// Only a null item throws; the other checks return a failed result with Item false.
			ArgumentNullException.ThrowIfNull(item);

			if (string.IsNullOrWhiteSpace(item.ErrorId))
			{
				return new DB.SingleResult<bool>
				{
					Success = false,
					Item = false,
					ErrorMessage = "ErrorId cannot be empty."
				};
			}

			// default(DateTime), which is DateTime.MinValue, is treated as "not set".
			if (item.OccurredAt == default)
			{
				return new DB.SingleResult<bool>
				{
					Success = false,
					Item = false,
					ErrorMessage = "OccurredAt cannot be empty."
				};
			}

			// RETURNING TRUE makes the insert yield one boolean row, which is read as the result
			// Item. Required text columns are sent as empty strings when blank, while optional
			// ones such as CurrentPage and Exception become null.
			return await DB.QuerySingleAsync<bool>(
				@"INSERT INTO velrero.app_logs (
    error_id,
    occurred_at,
    level,
    application_name,
    app_version,
    instance_id,
    user_name,
    machine_name,
    os_version,
    current_page_title,
    current_page,
    source,
    operation,
    is_unhandled,
    message,
    reported_message,
    exception_type,
    exception_text,
    context,
    exception_data
)
VALUES (
    @ErrorId,
    @OccurredAt,
    @Level,
    @ApplicationName,
    @AppVersion,
    @InstanceId,
    @UserName,
    @MachineName,
    @OsVersion,
    @CurrentPageTitle,
    @CurrentPage,
    @Source,
    @Operation,
    @IsUnhandled,
    @Message,
    @ReportedMessage,
    @ExceptionType,
    @Exception,
    @Context,
    @ExceptionData
)
RETURNING TRUE;",
				new
				{
					ErrorId = item.ErrorId.Trim(),
					item.OccurredAt,
					Level = Normalize(item.Level) ?? string.Empty,
					ApplicationName = Normalize(item.ApplicationName) ?? string.Empty,
					AppVersion = Normalize(item.AppVersion) ?? string.Empty,
					InstanceId = Normalize(item.InstanceId) ?? string.Empty,
					UserName = Normalize(item.UserName) ?? string.Empty,
					MachineName = Normalize(item.MachineName) ?? string.Empty,
					OsVersion = Normalize(item.OsVersion) ?? string.Empty,
					CurrentPageTitle = Normalize(item.CurrentPageTitle),
					CurrentPage = Normalize(item.CurrentPage),
					Source = Normalize(item.Source) ?? string.Empty,
					Operation = Normalize(item.Operation) ?? string.Empty,
					item.IsUnhandled,
					Message = Normalize(item.Message) ?? string.Empty,
					ReportedMessage = Normalize(item.ReportedMessage),
					ExceptionType = Normalize(item.ExceptionType),
					Exception = Normalize(item.Exception),
					Context = Normalize(item.Context),
					ExceptionData = Normalize(item.ExceptionData)
				}).ConfigureAwait(false);
		}

		/// <summary>
		/// Blank or null input becomes null; anything else is trimmed.
		/// </summary>
		private static string? Normalize(string? value)
			=> string.IsNullOrWhiteSpace(value) ? null : value.Trim();
	}
}
