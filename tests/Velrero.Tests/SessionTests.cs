/*
 * Checks the session list and per-instance notifications against a live database. The first test
 * holds a connection open as an ordinary account whose application name carries a client instance
 * id. It then switches the static login to a superadmin account and expects that connection in
 * ActiveSessionRecord.GetAll. The second test starts two listeners on different instance channels
 * plus "global". It sends a message, a logout and a close to one instance. These must arrive in
 * that order at that listener only, and nothing may arrive once it has stopped.
 */
using System.Collections.Concurrent;
using Velrero.Data.Database;
using Velrero.Data.Messages;
using Velrero.Data.Records;

namespace Velrero.Tests;

public class SessionTests
{
	/// <summary>
	/// InstanceId is the first 8 hex characters of a new GUID in upper case, for example
	/// "3F2A9C01".
	/// </summary>
	private static DbClientSessionInfo NewClient() => new()
	{
		ApplicationName = "VelreroClient",
		ApplicationVersion = "1.4.2",
		InstanceId = Guid.NewGuid().ToString("N")[..8].ToUpperInvariant(),
		OsVersion = "win-10.0.26100"
	};

	[Fact]
	public async Task Connected_client_appears_in_active_sessions_with_its_instance_and_account()
	{
		TestDb.LoginAsAdmin();
		var name = TestDb.NewName("user_");
		var admin = TestDb.NewName("admin_");
		await AccountRecord.Create("Ewa", "Lis", name, "pw");
		await AccountRecord.Create("Mara", "Nowak", admin, "pw");
		await new AccountRecord { AccountName = admin }.SetSuperAdmin(true);
		var client = NewClient();
		TestDb.Login(name, "pw", client.BuildDatabaseApplicationName());
		// The connection is held open until the test ends, so its session still exists when the
		// sessions are listed after the next login.
		using var connection = DB.Open();

		TestDb.Login(admin, "pw"); // a superadmin account, not a PostgreSQL superuser
		var sessions = await ActiveSessionRecord.GetAll();

		Assert.True(sessions.Success, sessions.ErrorMessage);
		var session = Assert.Single(sessions.Items, x => x.InstanceId == client.InstanceId);
		Assert.Equal((name, "Ewa", "Lis", "velrero"), (session.AccountName, session.FirstName, session.LastName, session.DatabaseName));
		Assert.Equal(("1.4.2", "win-10.0.26100"), (session.ApplicationVersion, session.OsVersion));
		Assert.Equal(client.InstanceId, session.GetRequiredInstanceId());
		Assert.NotNull(session.Pid);
	}

	[Fact]
	public async Task Message_logout_and_close_reach_only_the_listener_of_that_instance_until_it_stops()
	{
		TestDb.LoginAsAdmin();
		var target = NewClient().InstanceId!;
		// Only ApplicationName is set, with the target instance as its third pipe-separated field.
		// The sends below work from this record alone, with no live session behind it.
		var session = new ActiveSessionRecord { ApplicationName = $"VelreroClient|1.0.0|{target}|win" };
		var received = new BlockingCollection<Message>();
		var other = new DbNotifications();
		var otherReceived = new BlockingCollection<Message>();
		DB.Notifications.NotificationReceived += (_, e) => received.Add(e.Notification);
		other.NotificationReceived += (_, e) => otherReceived.Add(e.Notification);
		await DB.Notifications.StartAsync("global", MessagesService.GetInstanceChannel(target));
		await other.StartAsync("global", MessagesService.GetInstanceChannel("0F0F0F0F"));

		try
		{
			// The title " Hello " must arrive as "Hello", so the title is trimmed before sending.
			await session.SendMessage(" Hello ", "Server restarts at 18:00");
			await session.SendLogout();
			await session.SendClose();

			Assert.True(received.TryTake(out var message, 5000));
			Assert.Equal(("message", "Hello", "Server restarts at 18:00"), (message.Action, message.Title, message.Text));
			Assert.True(received.TryTake(out var logout, 5000));
			Assert.Equal(("logout", "Logout"), (logout.Action, logout.Title));
			Assert.True(received.TryTake(out var close, 5000));
			Assert.Equal("close", close.Action);
			// The other listener gets only 500 ms, because the target already received all three
			// notifications by this point.
			Assert.False(otherReceived.TryTake(out _, 500));

			await DB.Notifications.StopAsync();
			// The static overload addresses the instance by id directly, without a session record.
			await ActiveSessionRecord.SendMessage("Late", "after stop", target);
			Assert.False(received.TryTake(out _, 500));
		}
		finally
		{
			// On the normal path StopAsync was already called above, so a second stop must be
			// harmless.
			await DB.Notifications.StopAsync();
			await other.StopAsync();
		}
	}
}
