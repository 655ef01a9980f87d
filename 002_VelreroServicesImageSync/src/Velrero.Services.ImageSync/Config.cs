/*
 * Reads and writes key=value settings in a file named config.dat.bin, found in the directory that
 * GetFileDirectory returns. Each getter rescans the file on every call and returns the value from
 * the first line whose text before the first '=' equals the key, ignoring case. It returns the
 * caller's default when no directory is found, no line matches, or the value does not parse.
 * SetValue rewrites the whole file, and the typed overloads all pass through the string version.
 */
using System;
using System.IO;

namespace Velrero.Services.ImageSync;

/// <summary>
/// Minimal config.dat.bin lookup.
/// </summary>
public static partial class Config
{
    /// <summary>
    /// The key part is not trimmed, so a line "Key = v" only matches the key "Key ". The value is
    /// trimmed and may contain '=', because only the first '=' splits: for key Port, the line
    /// "Port=80=x" gives "80=x".
    /// </summary>
    public static string GetStringValue(string key, string defaultValue = "")
    {
        string? directory = GetFileDirectory();
        if (directory == null) return defaultValue;

        // Once the directory is found, the file must exist, because File.ReadLines throws for a
        // missing file.
        foreach (string line in File.ReadLines(Path.Combine(directory, "config.dat.bin")))
        {
            int index = line.IndexOf('=');
            if (index < 0) continue;

            if (string.Equals(line[..index], key, StringComparison.OrdinalIgnoreCase))
                return line[(index + 1)..].Trim();
        }

        return defaultValue;
    }

    public static int GetIntValue(string key, int defaultValue = 0)
    {
        string? directory = GetFileDirectory();
        if (directory == null) return defaultValue;

        foreach (string line in File.ReadLines(Path.Combine(directory, "config.dat.bin")))
        {
            int index = line.IndexOf('=');
            if (index < 0) continue;

            if (!string.Equals(line[..index], key, StringComparison.OrdinalIgnoreCase))
                continue;

            string raw = line[(index + 1)..].Trim();
            // If the first matching line fails to parse, the default is returned at once and later
            // lines with the same key are never read. Parsing follows the current culture.
            return int.TryParse(raw, out int value) ? value : defaultValue;
        }

        return defaultValue;
    }

    public static double GetDoubleValue(string key, double defaultValue = 0d)
    {
        string? directory = GetFileDirectory();
        if (directory == null) return defaultValue;

        foreach (string line in File.ReadLines(Path.Combine(directory, "config.dat.bin")))
        {
            int index = line.IndexOf('=');
            if (index < 0) continue;

            if (!string.Equals(line[..index], key, StringComparison.OrdinalIgnoreCase))
                continue;

            string raw = line[(index + 1)..].Trim();
            return double.TryParse(raw, out double value) ? value : defaultValue;
        }

        return defaultValue;
    }

    public static bool GetBoolValue(string key, bool defaultValue = false)
    {
        string? directory = GetFileDirectory();
        if (directory == null) return defaultValue;

        foreach (string line in File.ReadLines(Path.Combine(directory, "config.dat.bin")))
        {
            int index = line.IndexOf('=');
            if (index < 0) continue;

            if (!string.Equals(line[..index], key, StringComparison.OrdinalIgnoreCase))
                continue;

            string raw = line[(index + 1)..].Trim();
            // bool.TryParse accepts "true" and "false" in any casing, so it reads back the "True"
            // and "False" that SetValue(string, bool) writes.
            return bool.TryParse(raw, out bool value) ? value : defaultValue;
        }

        return defaultValue;
    }

    public static void SetValue(string key, string value)
    {
        // Only SetValue passes create: true; the getters call GetFileDirectory without it.
        string? directory = GetFileDirectory(create: true);
        if (directory == null) return;

        string path = Path.Combine(directory, "config.dat.bin");
        string[] lines = File.Exists(path) ? File.ReadAllLines(path) : [];

        bool updated = false;
        string prefix = key + "=";

        for (int i = 0; i < lines.Length; i++)
        {
            // Every line that starts with "key=", ignoring case, is replaced, not just the first
            // one, and each is rewritten with the caller's casing of the key.
            if (!lines[i].StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                continue;

            lines[i] = $"{key}={value}";
            updated = true;
        }

        if (!updated)
            lines = [.. lines, $"{key}={value}"];

        // Passing false overwrites the file, which is rebuilt from the array held in memory.
        using (var writer = new StreamWriter(path, false))
        {
            for (int i = 0; i < lines.Length; i++)
                writer.WriteLine(lines[i]);
        }
    }

    public static void SetValue(string key, int value)
    {
        SetValue(key, value.ToString());
    }

    public static void SetValue(string key, double value)
    {
        // double.ToString uses the current culture, the same one GetDoubleValue parses with, so a
        // value round-trips under one culture setting.
        SetValue(key, value.ToString());
    }

    public static void SetValue(string key, bool value)
    {
        SetValue(key, value.ToString());
    }
}
