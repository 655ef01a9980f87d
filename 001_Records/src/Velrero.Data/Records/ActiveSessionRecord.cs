/*
 * Maps rows of the active-sessions view and sends actions to the instance behind a session.
 * Version, instance id and OS are read from ApplicationName by splitting it on '|' and taking
 * parts 1, 2 and 3. The instance Send methods resolve the instance id and return a completed task
 * without sending anything when it is missing. The static overloads take the id directly and pass
 * an action, title and text to SendAsync, which builds a Message for
 * DB.Notifications.NotifyInstanceAsync.
 */
namespace Velrero.Data.Records
{
	using Velrero.Data.Database;
	using Velrero.Data.Messages;

	public sealed class ActiveSessionRecord
	{
		/// <summary>
		/// These strings become Message.Action; SendAsync trims and lowercases the action before
		/// sending.
		/// </summary>
		public const string MessageAction = "message";
		public const string LogoutAction = "logout";
		public const string CloseAction = "close";

		public string? FirstName { get; set; }
		public string? LastName { get; set; }
		public string AccountName { get; set; } = string.Empty;
		public string? Department { get; set; }
		public string? State { get; set; }
		public string? ApplicationName { get; set; }
		public string? DatabaseName { get; set; }
		public string? ClientAddr { get; set; }
		public int? ClientPort { get; set; }
		public int? Pid { get; set; }

		/// <summary>
		/// For example, "App|1.2|abc|Win" gives version "1.2", instance "abc" and OS "Win"; part 0
		/// is not exposed.
		/// </summary>
		public string? ApplicationVersion => GetApplicationNamePart(1);
		public string? InstanceId => GetApplicationNamePart(2);
		public string? OsVersion => GetApplicationNamePart(3);

		public Task SendMessage(string? title, string? text, CancellationToken ct = default)
		{
			// A missing instance id gives a completed task, so the caller cannot tell a skipped
			// send from a sent one.
			var instanceId = GetRequiredInstanceId();
			return string.IsNullOrWhiteSpace(instanceId)
				? Task.CompletedTask
				: SendMessage(title, text, instanceId, ct);
		}

		public Task SendLogout(CancellationToken ct = default)
		{
			var instanceId = GetRequiredInstanceId();
			return string.IsNullOrWhiteSpace(instanceId)
				? Task.CompletedTask
				: SendLogout(instanceId, ct);
		}

		public Task SendClose(CancellationToken ct = default)
		{
			var instanceId = GetRequiredInstanceId();
			return string.IsNullOrWhiteSpace(instanceId)
				? Task.CompletedTask
				: SendClose(instanceId, ct);
		}

		public static Task SendMessage(string? title, string? text, string instanceId, CancellationToken ct = default)
			=> SendAsync(instanceId, MessageAction, title, text, ct);

		/// <summary>
		/// Logout and close send a fixed title and text that match the action.
		/// </summary>
		public static Task SendLogout(string instanceId, CancellationToken ct = default)
			=> SendAsync(instanceId, LogoutAction, "Logout", "Logout", ct);

		public static Task SendClose(string instanceId, CancellationToken ct = default)
			=> SendAsync(instanceId, CloseAction, "Close", "Close", ct);

		public static Task<DB.Result<ActiveSessionRecord>> GetAll()
		{
			// client_addr is cast to text so it binds to the string ClientAddr property.
			const string sql = @"SELECT first_name,
       last_name,
       account_name,
       department,
       state,
       application_name,
       database_name,
       client_addr::text AS client_addr,
       client_port,
       pid
FROM velrero.v_active_sessions;";

			return DB.QueryListAsync<ActiveSessionRecord>(sql);
		}

		public string? GetRequiredInstanceId()
		{
			return Normalize(InstanceId);
		}

		private string? GetApplicationNamePart(int index)
		{
			if (string.IsNullOrWhiteSpace(ApplicationName))
			{
				return null;
			}

			// TrimEntries turns a blank segment into an empty string. In "App| |x", part 1 is
			// therefore empty and the version is null.
			var parts = ApplicationName.Split('|', StringSplitOptions.TrimEntries);
			return parts.Length > index && !string.IsNullOrWhiteSpace(parts[index])
				? Normalize(parts[index])
				: null;
		}

		private static Task SendAsync(
			string instanceId,
			string action,
			string? title = null,
			string? text = null,
			CancellationToken ct = default)
		{
			// Unlike the instance methods, the static path throws ArgumentException for a blank id
			// or action.
			ArgumentException.ThrowIfNullOrWhiteSpace(instanceId);
			ArgumentException.ThrowIfNullOrWhiteSpace(action);

			return DB.Notifications.NotifyInstanceAsync(
				instanceId.Trim(),
				new Message
				{
					Action = action.Trim().ToLowerInvariant(),
					Title = Normalize(title),
					Text = Normalize(text)
				},
				ct);
		}

		/// <summary>
		/// Blank or null input becomes null; anything else is trimmed.
		/// </summary>
		private static string? Normalize(string? value)
			=> string.IsNullOrWhiteSpace(value) ? null : value.Trim();
	}
}
