namespace Velrero.Data.Messages
{
	/// <summary>
	/// Trimming and lower-casing give ids that differ only in case or surrounding spaces the same
	/// channel.
	/// </summary>
	public static class MessagesService
	{
		/// <summary>
		/// The LISTEN/NOTIFY channel of one client instance.
		/// </summary>
		public static string GetInstanceChannel(string instanceId)
			=> "velrero_instance_" + instanceId.Trim().ToLowerInvariant();
	}
}
