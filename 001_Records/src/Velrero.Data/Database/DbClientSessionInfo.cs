namespace Velrero.Data.Database
{
	/// <summary>
	/// Who the client is; sent to PostgreSQL as application_name (63 bytes are kept).
	/// </summary>
	public sealed class DbClientSessionInfo
	{
		public string? ApplicationName { get; set; }
		public string? ApplicationVersion { get; set; }
		public string? InstanceId { get; set; }
		public string? OsVersion { get; set; }
		public string? OsVersionNumber { get; set; }
		public string? OsProductName { get; set; }
		public string? OsDisplayVersion { get; set; }

		public string BuildDatabaseApplicationName()
			=> string.Join('|', ApplicationName, ApplicationVersion, InstanceId, OsVersion);
	}

	public static partial class DB
	{
		public static DbClientSessionInfo? ClientSessionInfo { get; set; }
	}
}
