/*
 * Opens a temporary Windows connection, with explicit credentials, to the server and share part of
 * a UNC source path, using the mpr.dll WNet functions. ConnectIfNeeded decides whether a
 * connection is wanted, derives the share root, and returns an instance or null. Each instance
 * records whether it created the session, and Dispose disconnects only in that case. Callers hold
 * the result, which may be null, in a using block for as long as the share is read.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Velrero.Services.ImageSync
{
    internal sealed class NetworkShareConnection : IDisposable
    {
        private const int ResourceTypeDisk = 1;
        private const int ConnectTemporary = 4;
        /// <summary>
        /// Windows returns this code when this logon already has a session to the server under
        /// different credentials.
        /// </summary>
        private const int ErrorSessionCredentialConflict = 1219;

        /// <summary>
        /// Field order and Unicode strings must follow the native NETRESOURCE layout, because the
        /// struct is passed by reference to WNetAddConnection2.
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

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetAddConnection2(
            ref NetResource netResource,
            string? password,
            string? username,
            int flags);

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetCancelConnection2(
            string name,
            int flags,
            bool force);

        private readonly string _shareRoot;
        private readonly bool _disconnectOnDispose;

        private NetworkShareConnection(
            string shareRoot,
            bool disconnectOnDispose)
        {
            _shareRoot = shareRoot;
            _disconnectOnDispose = disconnectOnDispose;
        }

        public static NetworkShareConnection? ConnectIfNeeded(
            string sourceRoot,
            string? userName,
            string? password)
        {
            // Local and drive-letter paths need no connection, and null tells the caller that
            // nothing was opened.
            if (!sourceRoot.StartsWith(@"\\", StringComparison.Ordinal))
            {
                return null;
            }

            var shareRoot = GetShareRoot(sourceRoot);

            if (string.IsNullOrWhiteSpace(shareRoot))
            {
                return null;
            }

            // With no user name, the share is reached with the process's own identity, so no
            // connection is made here.
            if (string.IsNullOrWhiteSpace(userName))
            {
                return null;
            }

            var netResource = new NetResource
            {
                Scope = 0,
                ResourceType = ResourceTypeDisk,
                DisplayType = 0,
                Usage = 0,
                LocalName = null,
                RemoteName = shareRoot,
                Comment = null,
                Provider = null
            };

            var result = WNetAddConnection2(
                ref netResource,
                password,
                userName,
                ConnectTemporary);

            if (result == 0)
            {
                return new NetworkShareConnection(shareRoot, disconnectOnDispose: true);
            }

            // If a session to the server already exists and the source directory is reachable,
            // that session is reused. disconnectOnDispose is false so that Dispose does not cut a
            // connection this instance did not open.
            if (result == ErrorSessionCredentialConflict &&
                Directory.Exists(sourceRoot))
            {
                return new NetworkShareConnection(shareRoot, disconnectOnDispose: false);
            }

            var win32Exception = new Win32Exception(result);

            throw new IOException(
                $"Cannot connect to network share '{shareRoot}'. {win32Exception.Message}",
                win32Exception);
        }

        /// <summary>
        /// Cuts a UNC path down to its first two segments. For example, \\fs01\media\images\ is
        /// trimmed to \\fs01\media\images, split into fs01, media and images, and returned as
        /// \\fs01\media. Only backslash separates segments, and a path with fewer than two segments
        /// gives an empty string.
        /// </summary>
        private static string GetShareRoot(string path)
        {
            var normalized = path.TrimEnd('\\', '/');
            var parts = normalized.Split(
                '\\',
                StringSplitOptions.RemoveEmptyEntries);

            if (parts.Length < 2)
            {
                return string.Empty;
            }

            return @"\\" + parts[0] + @"\" + parts[1];
        }

        public void Dispose()
        {
            if (!_disconnectOnDispose)
            {
                return;
            }

            try
            {
                // With force set to true, the connection is dropped even when files are open; the
                // return code is discarded.
                _ = WNetCancelConnection2(
                    _shareRoot,
                    flags: 0,
                    force: true);
            }
            catch
            {
                // Do not hide the original error during process shutdown.
            }
        }
    }
}
