/*
 * Tests the account records against a live database through TestDb, whose logins decide who later
 * record calls run as. Each test makes a fresh account with a unique name, then logs in as it or
 * as the administrator. Outcomes come back as results with Success, Item or Items and
 * ErrorMessage, while a refused login is a thrown PostgresException.
 */
using Npgsql;
using Velrero.Data.Database;
using Velrero.Data.Records;

namespace Velrero.Tests;

public class AccountRecordTests
{
	/// <summary>
	/// Logs in as administrator first, since only an administrator may create accounts, and returns
	/// the generated name so the caller can log in with the given password.
	/// </summary>
	private static async Task<string> CreateAccount(string password)
	{
		TestDb.LoginAsAdmin();
		var name = TestDb.NewName("user_");
		var created = await AccountRecord.Create("Anna", "Maria Kowalska", name, password);
		Assert.True(created.Success, created.ErrorMessage);
		// Item is the new account's id, so a positive value shows a row was made.
		Assert.True(created.Item > 0);
		return name;
	}

	[Fact]
	public async Task Created_account_logs_in_with_its_own_password_and_reads_itself()
	{
		var name = await CreateAccount("first-secret");

		TestDb.Login(name, "first-secret");
		var current = await AccountRecord.GetCurrentAccount();

		Assert.True(current.Success, current.ErrorMessage);
		Assert.Equal(name, current.Item!.AccountName);
		Assert.Equal("Anna Maria Kowalska", current.Item.FullName);
		// The expected initials are two letters, from the first and last words of the three-word
		// full name, skipping the middle word.
		Assert.Equal("AK", current.Item.Initials);
		Assert.True(current.Item.IsEnabled);
	}

	[Fact]
	public async Task Wrong_password_fails_at_open()
	{
		var name = await CreateAccount("right-secret");

		// Login itself throws, so the connection is opened and authenticated there and not at a
		// later query.
		var error = Assert.Throws<PostgresException>(() => TestDb.Login(name, "wrong-secret"));
		Assert.Equal("28P01", error.SqlState);
	}

	[Fact]
	public async Task Own_password_change_takes_effect_at_the_next_login()
	{
		var name = await CreateAccount("old-secret");
		TestDb.Login(name, "old-secret");
		var current = (await AccountRecord.GetCurrentAccount()).Item!;

		var changed = await current.ChangeCurrentPassword("new-secret");

		Assert.True(changed.Success && changed.Item, changed.ErrorMessage);
		// Clearing the pools makes the next read use a newly opened connection, so it shows the
		// session still works after its own password change.
		NpgsqlConnection.ClearAllPools();
		var afterChange = await AccountRecord.GetCurrentAccount();
		Assert.True(afterChange.Success, afterChange.ErrorMessage);
		Assert.Equal(name, afterChange.Item!.AccountName);
		TestDb.Login(name, "new-secret");
		Assert.Throws<PostgresException>(() => TestDb.Login(name, "old-secret"));
	}

	[Fact]
	public async Task Administrator_changes_another_accounts_password()
	{
		var name = await CreateAccount("before");
		TestDb.LoginAsAdmin();

		// An instance holding only AccountName is enough for an administrator to reset that
		// account's password.
		var changed = await new AccountRecord { AccountName = name }.ChangePassword("after");

		Assert.True(changed.Success && changed.Item, changed.ErrorMessage);
		TestDb.Login(name, "after");
	}

	[Fact]
	public async Task Only_an_administrator_may_manage_accounts()
	{
		var name = await CreateAccount("plain-user");
		TestDb.Login(name, "plain-user");

		// A non-administrator gets a failed result with a reason, not an exception.
		var refused = await AccountRecord.Create("X", "Y", TestDb.NewName("user_"), "pw");
		Assert.False(refused.Success);
		Assert.Contains("not an administrator", refused.ErrorMessage);

		TestDb.LoginAsAdmin();
		var account = (await AccountRecord.Get(name)).Item!;
		// Super admin, granted under the administrator login, is what lets this user create
		// accounts after logging back in.
		Assert.True((await account.SetSuperAdmin(true)).Item);
		TestDb.Login(name, "plain-user");
		var byAdmin = await AccountRecord.Create("X", "Y", TestDb.NewName("user_"), "pw");
		Assert.True(byAdmin.Success, byAdmin.ErrorMessage);
	}

	[Fact]
	public async Task Disabled_account_cannot_log_in_until_enabled_and_deleted_account_is_gone()
	{
		var name = await CreateAccount("secret");
		TestDb.LoginAsAdmin();
		var account = (await AccountRecord.Get(name)).Item!;

		Assert.True((await account.Disable()).Item);
		Assert.Throws<PostgresException>(() => TestDb.Login(name, "secret"));
		// The administrator logs in again before Enable and before Delete, so each change runs
		// under that login.
		TestDb.LoginAsAdmin();
		Assert.True((await account.Enable()).Item);
		TestDb.Login(name, "secret");

		TestDb.LoginAsAdmin();
		Assert.True((await account.Delete()).Item);
		// A name with no account gives a successful lookup with a null Item.
		var gone = await AccountRecord.Get(name);
		Assert.True(gone.Success);
		Assert.Null(gone.Item);
	}

	[Fact]
	public async Task Permissions_and_personal_information_are_saved()
	{
		var name = await CreateAccount("secret");
		TestDb.LoginAsAdmin();
		var account = (await AccountRecord.Get(name)).Item!;

		await account.AddPermission("reports");
		// Two adds of the same permission and the removal of another leave exactly one granted
		// entry.
		await account.AddPermission("reports");
		await account.AddPermission("sessions");
		await account.RemovePermission("sessions");
		TestDb.Login(name, "secret");
		account.Department = "Logistics";
		account.AccountLocusWms = "WMS01";
		Assert.True((await account.SavePersonalInformation()).Item);
		Assert.True((await account.SaveLinkedAccounts()).Item);

		var saved = (await AccountRecord.GetCurrentAccount()).Item!;
		Assert.Equal(["reports"], saved.GrantedPermissions);
		Assert.Equal("Logistics", saved.Department);
		Assert.Equal("WMS01", saved.AccountLocusWms);
		Assert.Contains((await AccountRecord.GetAll()).Items, a => a.AccountName == name);
	}

	[Fact]
	public async Task Sql_error_comes_back_as_a_failed_result()
	{
		TestDb.LoginAsAdmin();

		// Each DB helper returns the SQL error in its result; a failed list still has an empty
		// Items, and ErrorType holds the exception type's full name.
		var list = await DB.QueryListAsync<AccountRecord>("SELECT * FROM velrero.no_such_table;");
		var single = await DB.QuerySingleAsync<int>("SELECT 1/0;");
		var execute = await DB.ExecuteAsync("UPDATE velrero.no_such_table SET x = 1;");

		Assert.False(list.Success);
		Assert.Contains("no_such_table", list.ErrorMessage);
		Assert.Empty(list.Items);
		Assert.False(single.Success);
		Assert.Contains("division by zero", single.ErrorMessage);
		Assert.False(execute.Success);
		Assert.Equal(typeof(PostgresException).FullName, execute.ErrorType);
	}
}
