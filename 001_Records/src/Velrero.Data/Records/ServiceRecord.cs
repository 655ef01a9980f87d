/*
 * Maps rows of velrero.services and loads a filtered, ordered page of them. GetAll builds the SQL
 * text and adds the caller's WHERE clause verbatim. It puts the limit and the caller's named
 * values into one DynamicParameters set. Columns map to properties through the underscore matching
 * set up in DB.
 */
namespace Velrero.Data.Records
{
	using Velrero.Data.Database;
	using System.Text;

	public sealed class ServiceRecord
	{
		public string Name { get; set; } = string.Empty;
		public string? DisplayName { get; set; }
		public string? Caption { get; set; }
		public string? Description { get; set; }
		public string? Status { get; set; }
		public string? State { get; set; }
		public bool? Started { get; set; }
		public int? ProcessId { get; set; }
		public int? ExitCode { get; set; }
		public int? ServiceSpecificExitCode { get; set; }
		public string? StartMode { get; set; }
		public string? StartName { get; set; }
		public string? ErrorControl { get; set; }
		public bool? DelayedAutoStart { get; set; }
		public bool? AcceptPause { get; set; }
		public bool? AcceptStop { get; set; }
		public string? PathName { get; set; }

		public static Task<DB.Result<ServiceRecord>> GetAll(
			int limit,
			string? whereSql,
			IReadOnlyDictionary<string, object>? whereParameters,
			CancellationToken ct = default)
		{
			var sql = new StringBuilder("SELECT * FROM velrero.services");

			if (!string.IsNullOrWhiteSpace(whereSql))
			{
				sql.AppendLine();
				sql.Append("WHERE ");
				sql.AppendLine(whereSql.Trim());
			}

			sql.AppendLine(@"
ORDER BY display_name, name
LIMIT @limit;");

			var parameters = new Dapper.DynamicParameters();
			parameters.Add("limit", limit);
			// Each key must match a parameter name used in whereSql; the values are sent as
			// parameters, not pasted into the text.
			if (whereParameters != null)
			{
				foreach (var kv in whereParameters)
				{
					parameters.Add(kv.Key, kv.Value);
				}
			}

			return DB.QueryListAsync<ServiceRecord>(sql.ToString(), parameters, cancellationToken: ct);
		}
	}
}
