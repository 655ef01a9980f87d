/*
 * Picks the run mode from command-line arguments, matching flags case-insensitively.
 */
using System;

namespace Velrero.Services.ImageSync
{
    internal static class ImageSyncModeExtensions
    {
        public static ImageSyncMode Parse(string[] args)
        {
            // --watch wins when both flags appear. With no recognised flag, including empty args,
            // the mode falls back to Watch.
            if (args.Any(a => string.Equals(a, "--watch", StringComparison.OrdinalIgnoreCase)))
                return ImageSyncMode.Watch;

            if (args.Any(a => string.Equals(a, "--scan-once", StringComparison.OrdinalIgnoreCase) ||
                              string.Equals(a, "--run-once", StringComparison.OrdinalIgnoreCase)))
            {
                return ImageSyncMode.ScanOnce;
            }

            return ImageSyncMode.Watch;
        }
    }
}
