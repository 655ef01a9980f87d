/*
 * Carries one received Message to NotificationReceived handlers.
 */
namespace Velrero.Data.Messages
{
	public sealed class MessageEventArgs(Message notification) : EventArgs
	{
		public Message Notification { get; } = notification;
	}
}
