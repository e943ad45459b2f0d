using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Jalvono.MAX.Crossfire.DesignerControls
{
    /// <summary>
    /// The network shares a path can be reached through. PathToUnc turns a path on a mapped network drive into
    /// its UNC form (\\server\share\folder), so that a link stored in a document resolves on other machines.
    /// </summary>
    public static class ShareCollection
    {
        private const int NoError = 0;
        private const int ErrorMoreData = 234;

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetGetConnection(string localName, StringBuilder remoteName, ref int length);

        /// <summary>
        /// Returns the UNC form of a path on a mapped network drive; a UNC path, a path on a local drive and a
        /// path on a system without drive letters are returned as they are.
        /// </summary>
        public static string PathToUnc(string path)
        {
            if (string.IsNullOrEmpty(path) || path.StartsWith(@"\\", StringComparison.Ordinal))
                return path;

            if (Environment.OSVersion.Platform != PlatformID.Win32NT || path.Length < 2 || path[1] != ':')
                return path;

            string drive = path.Substring(0, 2);
            string remote = GetConnection(drive);
            if (string.IsNullOrEmpty(remote))
                return path;

            string rest = path.Substring(2).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return rest.Length == 0 ? remote : remote.TrimEnd('\\') + @"\" + rest;
        }

        /// <summary>
        /// The network share a drive ("Z:") is mapped to, or null when it is a local drive.
        /// </summary>
        private static string GetConnection(string drive)
        {
            int length = 260;
            var remote = new StringBuilder(length);
            int result = WNetGetConnection(drive, remote, ref length);
            if (result == ErrorMoreData)
            {
                remote = new StringBuilder(length);
                result = WNetGetConnection(drive, remote, ref length);
            }
            return result == NoError ? remote.ToString() : null;
        }
    }
}
