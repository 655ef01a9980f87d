/*
 * Names the two run modes: continuous watching, or one full scan.
 */
namespace Velrero.Services.ImageSync
{
    internal enum ImageSyncMode
    {
        Watch,
        ScanOnce
    }
}
