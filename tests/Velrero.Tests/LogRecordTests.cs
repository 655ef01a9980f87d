/*
 * Runs the log record types against the test database and checks that what is written reads back
 * the same. Rows are written either with a record's Create or with raw SQL through
 * TestDb.AdminScalar. They are then read back with Get or GetAll, or with a direct JSON query.
 * Failures are checked through the returned Success and ErrorMessage rather than through
 * exceptions. The DB settings are static, so most tests log in as admin first. AdminScalar also
 * logs in as admin and leaves that login in place.
 */
using Velrero.Data.Records;

namespace Velrero.Tests;

public class LogRecordTests
{
	/// <summary>
	/// Builds a fully populated log with a fresh ErrorId, so rows from earlier runs never collide.
	/// Message is padded with two spaces on each side. The read-back test expects "Cannot load"
	/// without them, so it relies on that padding being trimmed between Create and Get.
	/// </summary>
	private static AppLoggerRecord NewLog(DateTime occurredAt, string message) => new()
	{
		ErrorId = TestDb.NewName("ERR-"),
		OccurredAt = occurredAt,
		Level = "Error",
		ApplicationName = "VelreroClient",
		AppVersion = "1.2.3",
		InstanceId = "ABCDEF12",
		UserName = "anna",
		MachineName = "PC-01",
		OsVersion = "win-10.0.22631",
		Source = "MainWindow",
		Operation = "Load",
		IsUnhandled = true,
		Message = "  " + message + "  ",
		ExceptionType = "System.InvalidOperationException",
		Exception = "System.InvalidOperationException: boom",
		ExceptionData = "{\"Key\":\"Value\"}"
	};

	[Fact]
	public async Task App_log_written_by_create_reads_back_by_id()
	{
		TestDb.LoginAsAdmin();
		// The time carries 890 milliseconds, so the equality check below also proves the stored
		// timestamp keeps millisecond precision.
		var log = NewLog(new DateTime(2026, 3, 4, 5, 6, 7, 890), "Cannot load");

		var created = await AppLoggerRecord.Create(log);
		var read = await AppLoggerRecord.Get(log.ErrorId);

		Assert.True(created.Success && created.Item, created.ErrorMessage);
		Assert.True(read.Success, read.ErrorMessage);
		Assert.Equal(log.OccurredAt, read.Item!.OccurredAt);
		Assert.Equal("Cannot load", read.Item.Message);
		Assert.Equal("System.InvalidOperationException: boom", read.Item.Exception);
		Assert.Equal("{\"Key\":\"Value\"}", read.Item.ExceptionData);
		// NewLog never sets CurrentPage, so it must come back null rather than as an empty string.
		Assert.Null(read.Item.CurrentPage);
		Assert.True(read.Item.IsUnhandled);
	}

	[Fact]
	public async Task App_log_create_and_get_refuse_an_empty_id_or_time()
	{
		// A default DateTime counts as an empty time. A whitespace-only ErrorId counts as empty,
		// just as "" does for Get.
		Assert.Equal("OccurredAt cannot be empty.", (await AppLoggerRecord.Create(NewLog(default, "x"))).ErrorMessage);
		var noId = NewLog(DateTime.Now, "x");
		noId.ErrorId = " ";
		Assert.Equal("ErrorId cannot be empty.", (await AppLoggerRecord.Create(noId)).ErrorMessage);
		Assert.Equal("ErrorId cannot be empty.", (await AppLoggerRecord.Get("")).ErrorMessage);
	}

	[Fact]
	public async Task App_log_list_is_filtered_by_the_where_clause_newest_first()
	{
		TestDb.LoginAsAdmin();
		var day = new DateTime(2025, 1, 15);
		await AppLoggerRecord.Create(NewLog(day.AddHours(8), "morning"));
		await AppLoggerRecord.Create(NewLog(day.AddHours(20), "evening"));
		await AppLoggerRecord.Create(NewLog(day.AddDays(1).AddHours(1), "next day"));

		// The where clause is half-open, from 15 January 00:00 inclusive to 16 January 00:00
		// exclusive. The 08:00 and 20:00 rows match, but the 01:00 row on the 16th does not. The
		// expected order, evening then morning, shows that GetAll returns the newest first.
		var result = await AppLoggerRecord.GetAll(
			100,
			"(occurred_at >= @p0 AND occurred_at < @p1)",
			new Dictionary<string, object> { ["p0"] = day, ["p1"] = day.AddDays(1) });

		Assert.True(result.Success, result.ErrorMessage);
		Assert.Equal(["evening", "morning"], result.Items.Select(x => x.Message));
	}

	[Fact]
	public async Task Data_change_list_is_filtered_and_one_change_reads_by_id()
	{
		var table = TestDb.NewName("table_");
		// Both rows use the same unique table name, which isolates them from other data. The
		// second row has no values at all, so only the first can match the value_after_text
		// filter.
		var firstId = await TestDb.AdminScalar<long>(
			@"INSERT INTO velrero.log_data_changes (changed_at, action_type, account_name, table_name, key_name, key_value, value_before, value_after)
VALUES (@At, 'UPDATE', 'anna', @Table, 'id', '7', '{""qty"": 1}', '{""qty"": 2}') RETURNING id;",
			new { At = new DateTime(2025, 5, 1, 10, 0, 0), Table = table });
		await TestDb.AdminScalar<long>(
			"INSERT INTO velrero.log_data_changes (action_type, table_name) VALUES ('DELETE', @Table) RETURNING id;",
			new { Table = table });

		var filtered = await DataChangeRecord.GetAll(
			100,
			"(table_name ILIKE @p0 ESCAPE '\\' AND value_after_text ILIKE @p1 ESCAPE '\\')",
			new Dictionary<string, object> { ["p0"] = table, ["p1"] = "%qty%" });
		// Get takes the id as text, so the numeric id returned by the insert is passed as a
		// string.
		var byId = await DataChangeRecord.Get(firstId.ToString());

		Assert.True(filtered.Success, filtered.ErrorMessage);
		Assert.Equal([firstId], filtered.Items.Select(x => x.Id));
		Assert.True(byId.Success, byId.ErrorMessage);
		Assert.Equal("UPDATE", byId.Item!.ActionType);
		Assert.Equal("{\"qty\": 1}", byId.Item.ValueBefore);
		Assert.Equal("{\"qty\": 2}", byId.Item.ValueAfter);
		Assert.Equal(new DateTime(2025, 5, 1, 10, 0, 0), byId.Item.ChangedAt);
	}

	[Fact]
	public async Task Data_change_with_a_non_numeric_id_fails_cleanly()
	{
		// "12a" is not a number, so Get must report failure with a null Item instead of throwing.
		var result = await DataChangeRecord.Get("12a");

		Assert.False(result.Success);
		Assert.Equal("Id must be a valid number.", result.ErrorMessage);
		Assert.Null(result.Item);
	}

	[Fact]
	public async Task Client_error_log_is_inserted_with_its_json()
	{
		TestDb.LoginAsAdmin();
		// Context is a dictionary that must end up in context_json, where its "Page" key is read
		// back with the ->> operator. Message must appear in payload_json under the lowercase key
		// "message".
		var item = new ClientErrorLogRecord
		{
			OccurredAtUtc = DateTime.UtcNow,
			ErrorId = TestDb.NewName("CLI-"),
			IsFatal = true,
			Message = "Crash",
			ProcessId = 42,
			Context = new Dictionary<string, string> { ["Page"] = "Sessions" }
		};

		var created = await ClientErrorLogRecord.Create(item);

		Assert.True(created.Success && created.Item, created.ErrorMessage);
		Assert.Equal("Sessions", await TestDb.AdminScalar<string>(
			"SELECT context_json->>'Page' FROM velrero.client_error_logs WHERE error_id = @ErrorId;", new { item.ErrorId }));
		Assert.Equal("Crash", await TestDb.AdminScalar<string>(
			"SELECT payload_json->>'message' FROM velrero.client_error_logs WHERE error_id = @ErrorId;", new { item.ErrorId }));
		// An empty record, with no ErrorId and a default time, must be refused.
		Assert.False((await ClientErrorLogRecord.Create(new ClientErrorLogRecord())).Success);
	}
}
