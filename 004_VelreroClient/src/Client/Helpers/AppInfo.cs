using System;
using System.Reflection;

namespace Velrero.Client.Helpers
{
	public static class AppInfo

	{
		static readonly Assembly _assembly = Assembly.GetExecutingAssembly();

		// Raw BuildDate string
		public static string BuildDateRaw =>
			_assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
			   .FirstOrDefault(a => a.Key == "BuildDate")?.Value;

		// Parsed build date
		public static DateTime? BuildDateUtc =>
			DateTime.TryParse(BuildDateRaw, out var dt) ? dt : null;

		// Formatted for UI
		public static string BuildDateFormatted =>
			BuildDateUtc?.ToString("yyyy-MM-dd HH:mm:ss") ?? "unknown";

		// App version (from AssemblyVersion)
		public static string Version =>
			_assembly.GetName().Version?.ToString() ?? "unknown";

		// App version (human-readable, from AssemblyInformationalVersion)
		public static string InformationalVersion =>
			_assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
			?? Version;
	}
}
