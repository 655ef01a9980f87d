/*
 * Builds a file URI for an Assets item under the application's base directory.
 */
using System;

namespace Velrero.Client.Dialogs;

public static class AppPaths
{
    public static Uri AssetUri(string file)
    {
        string basePath = AppContext.BaseDirectory.Replace("\\", "/");
        return new Uri($"file:///{basePath}Assets/{file}");
    }
}
