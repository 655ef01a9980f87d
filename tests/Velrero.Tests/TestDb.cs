/*
 * Reads connection settings from VELRERO_TEST_DB_ environment variables and re-initialises the
 * static DB for whichever account a test needs. The assembly attribute turns off parallel test
 * runs, because every test shares that static login.
 */
using Velrero.Data.Database;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Velrero.Tests;

/// <summary>
/// The throwaway cluster that tests/run-tests.sh starts; DB is static, so tests log in one after another.
/// </summary>
internal static class TestDb
{
	public static string Host => Setting("HOST");
	public static int Port => int.Parse(Setting("PORT"));
	public static string Database => Setting("DATABASE");
	public static string AdminUser => Setting("USER");
	public static string AdminPassword => Setting("PASSWORD");

	public static void LoginAsAdmin() => Login(AdminUser, AdminPassword);

	public static void Login(string user, string password, string? applicationName = "Velrero.Tests")
	{
		// A connection is opened and closed at once, so a wrong user or password fails here at
		// login.
		DB.InitPostgreSQL(Host, Port, Database, user, password, applicationName, 15, 30, true, 0, 10, true);
		using (DB.Open()) { }
	}

	/// <summary>
	/// Appends the first 10 hex characters of a new GUID, for example "user_9b1c0d2e4f".
	/// </summary>
	public static string NewName(string prefix) => prefix + Guid.NewGuid().ToString("N")[..10];

	/// <summary>
	/// This leaves DB logged in as admin, so callers that need another account must log in again
	/// afterwards.
	/// </summary>
	public static async Task<T?> AdminScalar<T>(string sql, object? param = null)
	{
		LoginAsAdmin();
		var result = await DB.QuerySingleAsync<T>(sql, param);
		Assert.True(result.Success, result.ErrorMessage);
		return result.Item;
	}

	/// <summary>
	/// The setting is read on every access and not cached; a missing variable throws with a hint on
	/// how to run the tests.
	/// </summary>
	private static string Setting(string name)
		=> Environment.GetEnvironmentVariable("VELRERO_TEST_DB_" + name)
			?? throw new InvalidOperationException($"VELRERO_TEST_DB_{name} is not set: run the tests with tests/run-tests.sh.");
}
