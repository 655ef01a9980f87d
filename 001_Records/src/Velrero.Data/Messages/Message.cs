namespace Velrero.Data.Messages
{
	/// <summary>
	/// A notification sent to a client instance (message, logout or close).
	/// </summary>
	public sealed class Message
	{
		public string? Action { get; set; }
		public string? Title { get; set; }
		public string? Text { get; set; }
	}
}
