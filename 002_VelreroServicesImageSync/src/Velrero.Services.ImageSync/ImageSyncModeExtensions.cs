/*
 * Reads the run mode from the first command-line argument and ignores any later arguments.
 */
using System;

namespace Velrero.Services.ImageSync;

internal static class ImageSyncModeExtensions
{
    public static ImageSyncMode Parse(string[] args)
    {
        // With no arguments the mode defaults to Watch.
        if (args.Length == 0)
            return ImageSyncMode.Watch;

        // Matching is case-insensitive, so "SCAN" gives ScanOnce, while an argument such as "sync"
        // throws.
        return args[0].ToLowerInvariant() switch
        {
            "scan" or "scanonce" => ImageSyncMode.ScanOnce,
            "watch" => ImageSyncMode.Watch,
            _ => throw new InvalidOperationException($"Unknown mode '{args[0]}'. Expected 'watch' or 'scan'.")
        };
    }
}
