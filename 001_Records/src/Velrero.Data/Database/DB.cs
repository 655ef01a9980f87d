/*
 * Gives the records one shared PostgreSQL entry point. InitPostgreSQL stores a connection string,
 * and nothing else works until it has run. Each query helper opens a fresh connection, runs a
 * Dapper command and then disposes the connection. Failures come back as fields on a Result object
 * instead of being thrown, while cancellation still propagates. Open hands a raw open connection
 * to callers that need one for longer, such as the notification listener.
 */
namespace Velrero.Data.Database
{
	using Dapper;
	using Npgsql;

	/// <summary>
	/// PostgreSQL access for the records: one connection string, Dapper queries, errors returned as results.
	/// </summary>
	public static partial class DB
	{
		/// <summary>
		/// Null until InitPostgreSQL runs. Each connection reads it only when it is created, so a
		/// change affects later connections and leaves open ones alone.
		/// </summary>
		private static string? _connectionString;

		static DB()
		{
			// This is a process-wide Dapper setting. It maps snake_case columns to properties, so
			// process_id fills ProcessId. Setting it in the static constructor means it is in
			// place before any query in this class runs.
			DefaultTypeMap.MatchNamesWithUnderscores = true;
		}

		public static void InitPostgreSQL(
			string host,
			int port,
			string database,
			string username,
			string password,
			string? applicationName,
			int connectionTimeoutSeconds,
			int commandTimeoutSeconds,
			bool pooling,
			int minPoolSize,
			int maxPoolSize,
			bool includeErrorDetail)
		{
			var builder = new NpgsqlConnectionStringBuilder
			{
				Host = host,
				Port = port,
				Database = database,
				Username = username,
				Password = password,
				ApplicationName = applicationName,
				Timeout = connectionTimeoutSeconds,
				CommandTimeout = commandTimeoutSeconds,
				Pooling = pooling,
				MinPoolSize = minPoolSize,
				MaxPoolSize = maxPoolSize,
				IncludeErrorDetail = includeErrorDetail
			};

			NpgsqlConnection.ClearAllPools(); // a new login is checked against the server, not an idle pooled connection
			_connectionString = builder.ConnectionString;
		}

		/// <summary>
		/// Opens synchronously and returns a connection that the caller owns and must dispose. If
		/// opening fails, the connection is disposed here and the exception is rethrown.
		/// </summary>
		public static NpgsqlConnection Open()
		{
			var connection = CreateConnection();
			try
			{
				connection.Open();
				return connection;
			}
			catch
			{
				connection.Dispose();
				throw;
			}
		}

		/// <summary>
		/// Rebuilds the stored string with only the password replaced and keeps every other
		/// setting.
		/// </summary>
		internal static void UsePassword(string password)
			=> _connectionString = new NpgsqlConnectionStringBuilder(_connectionString) { Password = password }.ConnectionString;

		/// <summary>
		/// Throws InvalidOperationException if InitPostgreSQL has not run.
		/// </summary>
		private static NpgsqlConnection CreateConnection()
			=> new(_connectionString ?? throw new InvalidOperationException("The database has not been initialised: call DB.InitPostgreSQL first."));

		/// <summary>
		/// The whole result set is loaded into a List. An empty result is still a success, with
		/// Items empty.
		/// </summary>
		public static Task<Result<T>> QueryListAsync<T>(string sql, object? param = null, CancellationToken cancellationToken = default)
			=> RunAsync(new Result<T>(), async (connection, command) =>
				(await connection.QueryAsync<T>(command).ConfigureAwait(false)).ToList(),
				(result, items) => result.Items = items, sql, param, cancellationToken);

		/// <summary>
		/// Item is the first row's first column, or the row mapped to T. With no rows, Item stays
		/// default and Success is still true.
		/// </summary>
		public static Task<SingleResult<T>> QuerySingleAsync<T>(string sql, object? param = null, CancellationToken cancellationToken = default)
			=> RunAsync(new SingleResult<T>(), (connection, command) =>
				connection.QueryFirstOrDefaultAsync<T>(command),
				(result, item) => result.Item = item, sql, param, cancellationToken);

		/// <summary>
		/// The affected-row count from Dapper is discarded; callers see only Success and the error
		/// fields.
		/// </summary>
		public static Task<Result> ExecuteAsync(string sql, object? param = null, CancellationToken cancellationToken = default)
			=> RunAsync(new Result(), (connection, command) =>
				connection.ExecuteAsync(command),
				(_, _) => { }, sql, param, cancellationToken);

		/// <summary>
		/// This is the path shared by all three helpers. Connection creation sits inside the try,
		/// so calling before InitPostgreSQL yields a failed result and does not throw.
		/// </summary>
		private static async Task<TResult> RunAsync<TResult, TValue>(
			TResult result,
			Func<NpgsqlConnection, CommandDefinition, Task<TValue>> query,
			Action<TResult, TValue> store,
			string sql,
			object? param,
			CancellationToken cancellationToken)
			where TResult : Result
		{
			try
			{
				await using var connection = CreateConnection();
				await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
				var command = new CommandDefinition(sql, param, cancellationToken: cancellationToken);
				// store runs only after the query completes, so a failed query leaves the result's
				// data at its initial value.
				store(result, await query(connection, command).ConfigureAwait(false));
				result.Success = true;
			}
			catch (OperationCanceledException)
			{
				// Cancellation is rethrown rather than recorded, so a cancelled call is never
				// reported as an ordinary failure.
				throw;
			}
			catch (Exception ex)
			{
				result.Success = false;
				result.ErrorMessage = ex.Message;
				result.ErrorType = ex.GetType().FullName;
				result.ErrorStackTrace = ex.StackTrace;
				// Only PostgreSQL server errors carry Detail; other exceptions leave ErrorData
				// null.
				result.ErrorData = (ex as PostgresException)?.Detail;
			}

			return result;
		}

		/// <summary>
		/// Success is false until RunAsync sets it, so a fresh Result reads as failed.
		/// </summary>
		public class Result
		{
			public bool Success { get; set; }
			public string? ErrorMessage { get; set; }
			public string? ErrorType { get; set; }
			public string? ErrorStackTrace { get; set; }
			public string? ErrorData { get; set; }
		}

		public class Result<T> : Result
		{
			/// <summary>
			/// Starts as an empty list, so a failed query leaves Items empty rather than null.
			/// </summary>
			public List<T> Items { get; set; } = [];
		}

		public class SingleResult<T> : Result
		{
			public T? Item { get; set; }
		}
	}
}
