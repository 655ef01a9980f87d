/*
 * Opens a credentialed connection to a Windows network share through the WNet API and closes it on
 * Dispose. ConnectIfNeeded connects only for a UNC root on Windows with both credentials given. In
 * every other case, and on failure, it returns an instance with no stored share, whose Dispose
 * does nothing.
 */
using System.Runtime.InteropServices;

namespace Velrero.Services.ImageSync;

internal sealed partial class NetworkShareConnection : IDisposable
{
    /// <summary>
    /// Set only after a successful connect, so Dispose cancels only the connection this instance
    /// made.
    /// </summary>
    private string? _mappedPath;

    public static NetworkShareConnection ConnectIfNeeded(string sourceRoot, string userName, string password)
    {

        if (OperatingSystem.IsWindows() &&
            sourceRoot.StartsWith(@"\\", StringComparison.OrdinalIgnoreCase) &&
            !string.IsNullOrWhiteSpace(userName) &&
            !string.IsNullOrWhiteSpace(password))
        {
            ConsoleHelpers.WriteInfo("Connecting to network share...");

            // Keeps the server, which must be four dotted groups of one to three digits, plus the
            // first path segment; a server given by host name fails to match.
            var match = System.Text.RegularExpressions.Regex.Match(sourceRoot, @"^(?<share>\\\\(?:\d{1,3}(?:\.\d{1,3}){3})\\[^\\]+)");

            if (!match.Success)
            {
                ConsoleHelpers.WriteWarning("Invalid network path!");
                return new NetworkShareConnection();
            }

            string share = match.Groups["share"].Value;

            var resource = new NetResource
            {
                Scope = 2,
                ResourceType = 1,
                DisplayType = 3,
                Usage = 1,
                LocalName = null,
                RemoteName = share,
                Provider = null
            };

            // A zero result means success. LocalName is null, so no drive letter is assigned.
            int result = WNetAddConnection2W(ref resource, password, userName, 0);
            if (result != 0)
            {
                ConsoleHelpers.WriteWarning("Could not connect to network share!");
                return new NetworkShareConnection();
            }

            ConsoleHelpers.WriteSuccess("Successfully connected to network share");
            return new NetworkShareConnection
            {
                _mappedPath = share
            };
        }

        return new NetworkShareConnection();
    }

    public void Dispose()
    {
        // With fForce true the connection is dropped even while files are open; the return code is
        // discarded.
        if (OperatingSystem.IsWindows() && !string.IsNullOrWhiteSpace(_mappedPath))
            _ = WNetCancelConnection2W(_mappedPath, CONNECT_UPDATE_PROFILE, fForce: true);
    }

    [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
    private static extern int WNetAddConnection2W(
        ref NetResource lpNetResource,
        string? lpPassword,
        string? lpUserName,
        int dwFlags);

    [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
    private static extern int WNetCancelConnection2W(
        string lpName,
        int dwFlags,
        bool fForce);

    /// <summary>
    /// Sequential layout with Unicode strings matches what the W functions expect, so the field
    /// order must stay as it is.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct NetResource
    {
        public int Scope;
        public int ResourceType;
        public int DisplayType;
        public int Usage;
        public string? LocalName;
        public string? RemoteName;
        public string? Comment;
        public string? Provider;
    }
}
