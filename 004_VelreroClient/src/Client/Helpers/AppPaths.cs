/*
 * Builds a file URI pointing into the Assets folder of the application directory.
 */
using System;

namespace Velrero.Client.Helpers
{
	public static class AppPaths
	{
		public static Uri AssetUri(string file)
		{
			var baseDir = AppContext.BaseDirectory.Replace("\\", "/");
			return new Uri($"file:///{baseDir}Assets/{file}");
		}
	}
}
