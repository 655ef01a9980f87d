using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;

namespace Velrero.Client.Helpers
{
	public static class Config
	{
		private static readonly string _filePath = Path.Combine(AppContext.BaseDirectory, @"..\", "config.cfg");

		private static readonly Dictionary<string, string> _values = new();
		private static bool _loaded = false;

		/// <summary>
		/// Returns the value of the given key as a string, or a fallback value if key does not exist.
		/// Writes default value to config if key was missing.
		/// </summary>
		public static string GetStringValue(string key, string defaultValue = "")
		{
			EnsureLoaded();
			if (_values.TryGetValue(key, out var value))
				return value;

			// Key missing: set default and return it
			SetValue(key, defaultValue);
			return defaultValue;
		}

		/// <summary>
		/// Returns the value of the given key as an int, or a fallback value if key missing or cannot parse.
		/// Writes default value to config if missing or unparsable.
		/// </summary>
		public static int GetIntValue(string key, int defaultValue = 0)
		{
			if (int.TryParse(GetStringValue(key), out int result))
				return result;

			SetValue(key, defaultValue);
			return defaultValue;
		}

		/// <summary>
		/// Returns the value of the given key as a double, or a fallback value if key missing or cannot parse.
		/// Writes default value to config if missing or unparsable.
		/// </summary>
		public static double GetDoubleValue(string key, double defaultValue = 0.0)
		{
			if (double.TryParse(GetStringValue(key), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double result))
				return result;

			SetValue(key, defaultValue);
			return defaultValue;
		}

		/// <summary>
		/// Returns the value of the given key as a bool, or a fallback value if key missing or cannot parse.
		/// Writes default value to config if missing or unparsable.
		/// </summary>
		public static bool GetBoolValue(string key, bool defaultValue = false)
		{
			if (bool.TryParse(GetStringValue(key), out bool result))
				return result;

			SetValue(key, defaultValue);
			return defaultValue;
		}

		/// <summary>
		/// Sets the given key to the specified string value and writes to file.
		/// </summary>
		public static void SetValue(string key, string value)
		{
			EnsureLoaded();
			_values[key] = value;
			Save();
		}

		/// <summary>
		/// Sets the given key to the specified int value and writes to file.
		/// </summary>
		public static void SetValue(string key, int value) => SetValue(key, value.ToString());

		/// <summary>
		/// Sets the given key to the specified double value and writes to file.
		/// </summary>
		public static void SetValue(string key, double value) => SetValue(key, value.ToString(CultureInfo.InvariantCulture));

		/// <summary>
		/// Sets the given key to the specified bool value and writes to file.
		/// </summary>
		public static void SetValue(string key, bool value) => SetValue(key, value.ToString());

		private static void EnsureLoaded()
		{
			if (!_loaded)
			{
				Load();
				_loaded = true;
			}
		}

		private static void Load()
		{
			if (!File.Exists(_filePath))
				return;

			foreach (var line in File.ReadAllLines(_filePath))
			{
				if (string.IsNullOrWhiteSpace(line))
					continue;

				int index = line.IndexOf('=');
				if (index <= 0)
					continue;

				string key = line.Substring(0, index);
				string val = line[(index + 1)..];
				_values[key] = val;
			}
		}

		private static void Save()
		{
			using var writer = new StreamWriter(_filePath, false);
			foreach (var kvp in _values)
			{
				writer.WriteLine($"{kvp.Key}={kvp.Value}");
			}
		}
	}
}
