/*
 * Reads version and build-date metadata from the executing assembly, evaluating each property
 * afresh on every access.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Velrero.Client.Dialogs;

public static class AppInfo
{
    private static readonly Assembly _assembly = Assembly.GetExecutingAssembly();

    /// <summary>
    /// Null when no AssemblyMetadata attribute has the key "BuildDate".
    /// </summary>
    public static string BuildDateRaw =>
        _assembly
            .GetCustomAttributes<AssemblyMetadataAttribute>()
            .FirstOrDefault(a => a.Key == "BuildDate")
            ?.Value;

    /// <summary>
    /// Null when the raw value is missing or does not parse.
    /// </summary>
    public static DateTime? BuildDateUtc =>
        DateTime.TryParse(BuildDateRaw, out DateTime dt) ? dt : null;

    public static string BuildDateFormatted =>
        BuildDateUtc?.ToString("yyyy-MM-dd HH:mm:ss") ?? "unknown";

    public static string Version =>
        _assembly.GetName().Version?.ToString() ?? "unknown";

    /// <summary>
    /// Falls back to the assembly Version string when no informational version attribute exists.
    /// </summary>
    public static string InformationalVersion =>
        _assembly
            .GetCustomAttribute<AssemblyInformationalVersionAttribute>()
            ?.InformationalVersion ?? Version;
}
