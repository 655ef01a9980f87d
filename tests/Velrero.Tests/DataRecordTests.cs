/*
 * Checks the other data records against the live database. Rows are inserted directly with
 * TestDb.AdminScalar, read back through each record's static readers and compared column by
 * column. The preference test switches between two new accounts to show that preferences and their
 * cache follow the logged-in account.
 */
using Velrero.Data.Records;

namespace Velrero.Tests;

public class DataRecordTests
{
	[Fact]
	public async Task Dapper_test_types_read_back_every_column()
	{
		// RETURNING id yields the new row's key, used below to pick this row out of whatever else
		// the table holds.
		var id = await TestDb.AdminScalar<int>(
			@"INSERT INTO velrero.dapper_test_types (int_col, bigint_col, smallint_col, decimal_col, real_col, double_col, bool_col,
    text_col, varchar_col, char_col, date_col, time_col, timestamp_col, bytea_col, uuid_col, json_col, jsonb_col, money_col,
    interval_col, test_text_col01, test_text_col06)
VALUES (7, 9000000000, 3, 12.3456, 1.5, 2.25, true, 'text', 'varchar', 'char', '2026-02-03', '04:05:06', '2026-02-03 04:05:06',
    '\x0102ff', 'a1b2c3d4-0000-4000-8000-000000000001', '{""a"": 1}', '{""b"": 2}', 12.34, '1 day 02:03:04', 'one', 'six')
RETURNING id;");

		var result = await DapperTestTypesRecord.GetAll(1000);

		Assert.True(result.Success, result.ErrorMessage);
		var row = Assert.Single(result.Items, x => x.Id == id);
		Assert.Equal((7, 9000000000L, (short)3, 12.3456m, 1.5f, 2.25, true), (row.IntCol, row.BigintCol, row.SmallintCol, row.DecimalCol, row.RealCol, row.DoubleCol, row.BoolCol));
		// The char column comes back padded: four letters plus six spaces, so its width is ten.
		Assert.Equal(("text", "varchar", "char      "), (row.TextCol, row.VarcharCol, row.CharCol));
		Assert.Equal(new DateOnly(2026, 2, 3), row.DateCol);
		Assert.Equal(new TimeOnly(4, 5, 6), row.TimeCol);
		Assert.Equal(new DateTime(2026, 2, 3, 4, 5, 6), row.TimestampCol);
		Assert.Equal([1, 2, 255], row.ByteaCol);
		Assert.Equal(Guid.Parse("a1b2c3d4-0000-4000-8000-000000000001"), row.UuidCol);
		Assert.Equal(("{\"a\": 1}", "{\"b\": 2}"), (row.JsonCol, row.JsonbCol));
		Assert.Equal(12.34m, row.MoneyCol);
		Assert.Equal(new TimeSpan(1, 2, 3, 4), row.IntervalCol);
		// test_text_col02 is left out of the insert, so it reads back as null.
		Assert.Equal(("one", null, "six"), (row.TestTextCol01, row.TestTextCol02, row.TestTextCol06));
	}

	[Fact]
	public async Task Preferences_are_saved_and_read_back_per_account()
	{
		TestDb.LoginAsAdmin();
		var anna = TestDb.NewName("user_");
		var piotr = TestDb.NewName("user_");
		await AccountRecord.Create("Anna", "Nowak", anna, "pw-anna");
		await AccountRecord.Create("Piotr", "Nowak", piotr, "pw-piotr");

		TestDb.Login(anna, "pw-anna");
		Assert.True((await AccountPreferenceRecord.Update("Theme", "Dark")).Item);
		// A key with surrounding spaces overwrites the same entry, so keys are trimmed before
		// saving; a blank key gives a failed result.
		Assert.True((await new AccountPreferenceRecord { Key = " Theme ", Value = "Light" }.Save()).Item);
		Assert.False((await AccountPreferenceRecord.Update(" ", "x")).Success);
		TestDb.Login(piotr, "pw-piotr");
		await AccountPreferenceRecord.Update("Theme", "Dark");
		await AccountPreferenceRecord.Update("Language", "pl");

		TestDb.Login(anna, "pw-anna");
		// Only the logged-in account's rows are loaded; the other account's Theme and Language
		// never appear.
		var loaded = await AccountPreferenceRecord.LoadAllToCache();

		Assert.True(loaded.Success, loaded.ErrorMessage);
		Assert.Equal([("Theme", "Light")], loaded.Items.Select(x => (x.Key, x.Value)));
		// The cache lookup ignores case: "theme" finds the entry saved as "Theme".
		Assert.True(AccountPreferenceRecord.TryGetCachedValue("theme", out var theme));
		Assert.Equal("Light", theme);
		Assert.False(AccountPreferenceRecord.TryGetCachedValue("Language", out _));
	}

	[Fact]
	public async Task Group_is_created_once_by_name()
	{
		TestDb.LoginAsAdmin();
		var name = TestDb.NewName("group_");

		var created = await GroupRecord.Create(name, "Warehouse staff");
		// A second create with the same name fails, and the first description stays.
		var again = await GroupRecord.Create(name, "Duplicate");

		Assert.True(created.Success, created.ErrorMessage);
		Assert.True(created.Item > 0);
		Assert.Equal("Warehouse staff", await TestDb.AdminScalar<string>(
			"SELECT description FROM velrero.groups WHERE id = @Id;", new { Id = created.Item }));
		Assert.False(again.Success);
	}

	[Fact]
	public async Task Services_are_listed_with_a_filter()
	{
		var prefix = TestDb.NewName("svc");
		await TestDb.AdminScalar<int>(
			@"INSERT INTO velrero.services (name, display_name, state, started, process_id, accept_stop)
VALUES (@A, 'Alpha', 'Running', true, 100, true), (@B, 'Beta', 'Stopped', false, NULL, NULL) RETURNING 1;",
			new { A = prefix + "a", B = prefix + "b" });

		// The filter is raw SQL whose @p0 and @p1 are bound from the dictionary; the doubled
		// backslash in C# gives SQL a single backslash as escape character. Only the "a" service
		// both matches the name and is started.
		var result = await ServiceRecord.GetAll(
			100,
			"(name ILIKE @p0 ESCAPE '\\' AND started = @p1)",
			new Dictionary<string, object> { ["p0"] = prefix + "%", ["p1"] = true });

		Assert.True(result.Success, result.ErrorMessage);
		var service = Assert.Single(result.Items);
		Assert.Equal(("Alpha", "Running", true, 100, true), (service.DisplayName, service.State, service.Started, service.ProcessId, service.AcceptStop));
	}

	[Fact]
	public async Task Product_is_read_by_article_number()
	{
		var artnr = TestDb.NewName("A");
		await TestDb.AdminScalar<int>(
			@"INSERT INTO velrero.products (artnr, article_name, packaging_su, su_quantity, su_weight_gross, hn_keep_upright, archival)
VALUES (@artnr, 'Chair', 'Box', 4, 12.5, 'Yes', false) RETURNING 1;",
			new { artnr });

		var found = await ProductRecord.GetDimensionsInformation(artnr);
		// An unknown article number gives a successful read with a null Item.
		var missing = await ProductRecord.GetDimensionsInformation("no-such-article");

		Assert.True(found.Success, found.ErrorMessage);
		Assert.Equal(("Chair", "Box", 4, 12.5m, "Yes"), (found.Item!.ArticleName, found.Item.PackagingSu, found.Item.SuQuantity, found.Item.SuWeightGross, found.Item.HnKeepUpright));
		Assert.True(missing.Success);
		Assert.Null(missing.Item);
	}
}
