/*
 * Lets a client listen on PostgreSQL notification channels and send JSON Message payloads to
 * another instance. StartAsync stops any earlier listener, then opens a dedicated connection and
 * issues LISTEN for each channel. It then starts a background loop that waits on that connection
 * until StopAsync cancels it. Incoming payloads are deserialized and raised as
 * NotificationReceived, and listener or JSON failures are raised as ListenerError.
 */
namespace Velrero.Data.Database
{
	using System.Text.Json;
	using Npgsql;
	using Velrero.Data.Messages;

	/// <summary>
	/// PostgreSQL LISTEN/NOTIFY on a connection of its own; the payload is a <see cref="Message"/> as JSON.
	/// </summary>
	public sealed class DbNotifications
	{
		/// <summary>
		/// StartAsync sets this and _listener together and StopAsync clears them together; both
		/// being non-null means a listener loop is running.
		/// </summary>
		private CancellationTokenSource? _cts;
		private Task? _listener;

		public event EventHandler<MessageEventArgs>? NotificationReceived;
		public event EventHandler<Exception>? ListenerError;

		public async Task StartAsync(params string[] channels)
		{
			// Stopping first keeps at most one listening connection per instance.
			await StopAsync().ConfigureAwait(false);

			var connection = DB.Open();
			try
			{
				foreach (var channel in channels)
				{
					// The channel is quoted as an identifier with embedded quotes doubled, so the
					// name a"b becomes "a""b".
					await using var command = new NpgsqlCommand($"LISTEN \"{channel.Replace("\"", "\"\"")}\";", connection);
					await command.ExecuteNonQueryAsync().ConfigureAwait(false);
				}
			}
			catch
			{
				await connection.DisposeAsync().ConfigureAwait(false);
				throw;
			}

			// The handler is attached only after every LISTEN has succeeded, just before the wait
			// loop starts.
			connection.Notification += Connection_Notification;
			_cts = new CancellationTokenSource();
			_listener = ListenAsync(connection, _cts.Token);
		}

		public async Task StopAsync()
		{
			if (_cts is null || _listener is null)
			{
				return;
			}

			// After cancelling, awaiting the loop lets its finally block detach the handler and
			// dispose the connection before the fields are cleared.
			_cts.Cancel();
			await _listener.ConfigureAwait(false);
			_cts.Dispose();
			_cts = null;
			_listener = null;
		}

		/// <summary>
		/// Sends through DB.ExecuteAsync on an ordinary pooled connection, not the listening one;
		/// the channel name comes from MessagesService and the payload is the message as JSON.
		/// </summary>
		public Task<DB.Result> NotifyInstanceAsync(string instanceId, Message message, CancellationToken ct = default)
		{
			return DB.ExecuteAsync(
				"SELECT pg_notify(@Channel, @Payload);",
				new { Channel = MessagesService.GetInstanceChannel(instanceId), Payload = JsonSerializer.Serialize(message) },
				cancellationToken: ct);
		}

		private async Task ListenAsync(NpgsqlConnection connection, CancellationToken ct)
		{
			try
			{
				while (true)
				{
					// Each completed wait has let Npgsql deliver pending notifications through the
					// Notification event; the loop ends only on cancellation or error.
					await connection.WaitAsync(ct).ConfigureAwait(false);
				}
			}
			catch (OperationCanceledException)
			{
			}
			catch (Exception ex)
			{
				// After any other error the loop ends for good; it is not restarted, and the
				// connection is closed in finally.
				ListenerError?.Invoke(this, ex);
			}
			finally
			{
				connection.Notification -= Connection_Notification;
				await connection.DisposeAsync().ConfigureAwait(false);
			}
		}

		private void Connection_Notification(object sender, NpgsqlNotificationEventArgs e)
		{
			try
			{
				// A JSON payload of null deserializes to null and is dropped silently; malformed
				// JSON is reported through ListenerError, not thrown.
				var message = JsonSerializer.Deserialize<Message>(e.Payload);
				if (message is not null)
				{
					NotificationReceived?.Invoke(this, new MessageEventArgs(message));
				}
			}
			catch (JsonException ex)
			{
				ListenerError?.Invoke(this, ex);
			}
		}
	}

	public static partial class DB
	{
		public static DbNotifications Notifications { get; } = new();
	}
}
