/*
 * Opens an authenticated connection to a UNC source share that lasts as long as the object.
 * ConnectIfNeeded does nothing for other paths, and Dispose closes only a connection this instance
 * opened itself.
 */
using System;
using System.Runtime.InteropServices;

namespace Velrero.Services.ImageSync;

internal sealed partial class NetworkShareConnection : IDisposable
{
    private string? _remoteName;

    public static NetworkShareConnection? ConnectIfNeeded(string sourceRoot, string userName, string password)
    {
        // Only paths that start with two backslashes count as shares; for any other path null is
        // returned, which a using declaration accepts.
        if (!sourceRoot.StartsWith(@"\\"))
            return null;

        var resource = new NetResource
        {
            Scope = 2,
            ResourceType = 1,
            DisplayType = 3,
            Usage = 1,
            LocalName = null,
            RemoteName = sourceRoot,
            Comment = null,
            Provider = null
        };

        var result = WNetAddConnection2(ref resource, password, userName, 0);
        // Results 0 and 1219 are both accepted, but only 0 stores the name, so Dispose leaves any
        // other connection open.
        if (result != 0 && result != 1219)
            throw new InvalidOperationException($"Could not connect to source share {sourceRoot}. WNet error {result}.");

        return new NetworkShareConnection { _remoteName = result == 0 ? sourceRoot : null };
    }

    public void Dispose()
    {
        // The connection is closed with force set, and the return code is discarded.
        if (_remoteName != null)
            _ = WNetCancelConnection2(_remoteName, 0, true);
    }

    [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
    private static extern int WNetCancelConnection2(string name, int flags, bool force);

    /// <summary>
    /// Sequential Unicode layout, so the field order and types must stay exactly as they are for
    /// marshalling.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct NetResource
    {
        public int Scope;
        public int ResourceType;
        public int DisplayType;
        public int Usage;
        public string? LocalName;
        public string RemoteName;
        public string? Comment;
        public string? Provider;
    }
}
