/*
 * Gathers identifying details about this client process and its operating system into a
 * DbClientSessionInfo. InstanceId and the registry-backed values are fixed once per process when
 * the type initialises, while the name, version and OsVersion getters are evaluated on each
 * access. Registry reads fall back to null on any failure, so missing values never stop session
 * creation.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Velrero.Data.Database;
using System;
using WinRT.Interop;

namespace Velrero.Client.Dialogs
{
    public static class AppSessionInfo
    {


        public static string ApplicationName => "VelreroClient";
        public static string ApplicationVersion => AppInfo.InformationalVersion.Trim();

        /// <summary>
        /// The "N" format gives 32 lowercase hex digits; the first 8 are kept and uppercased, so
        /// each process run gets a new short id.
        /// </summary>
        public static string InstanceId { get; } = Guid.NewGuid().ToString("N")[..8].ToUpperInvariant();

        /// <summary>
        /// For version 10.0.22631 this yields "win-10.0.22631"; the revision part is left out,
        /// unlike OsVersionNumber.
        /// </summary>
        public static string OsVersion => $"win-{Environment.OSVersion.Version.Major}.{Environment.OSVersion.Version.Minor}.{Environment.OSVersion.Version.Build}";

        public static string OsVersionNumber { get; } = Environment.OSVersion.Version.ToString();

        public static string OsProductName { get; } = ReadCurrentVersionValue("ProductName");

        /// <summary>
        /// ReleaseId is consulted only when DisplayVersion is absent or the read fails.
        /// </summary>
        public static string OsDisplayVersion { get; } = ReadCurrentVersionValue("DisplayVersion") ?? ReadCurrentVersionValue("ReleaseId");


        /// <summary>
        /// Returns a new object per call, filled from the static values above.
        /// </summary>
        public static DbClientSessionInfo CreateDbClientSessionInfo()
        {
            return new DbClientSessionInfo
            {
                ApplicationName = ApplicationName,
                ApplicationVersion = ApplicationVersion,
                InstanceId = InstanceId,
                OsVersion = OsVersion,
                OsVersionNumber = OsVersionNumber,
                OsProductName = OsProductName,
                OsDisplayVersion = OsDisplayVersion
            };
        }

        private const string CurrentVersionRegistryKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        /// <summary>
        /// Returns null when the key or value is missing or the read throws, such as when access is
        /// denied.
        /// </summary>
        private static string ReadCurrentVersionValue(string valueName)
        {
            try
            {
                using Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(CurrentVersionRegistryKey);
                return key?.GetValue(valueName)?.ToString()?.Trim();
            }
            catch
            {
                return null;
            }
        }

    }
}
