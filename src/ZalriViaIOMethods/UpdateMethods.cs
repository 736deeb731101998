using System;
using System.IO;

namespace ZalriViaIOMethods
{
    /// <summary>
    /// Helpers for updating the office program.
    /// </summary>
    public static class UpdateMethods
    {
        /// <summary>
        /// The folder downloaded update files are written to, ending with a path separator.
        /// </summary>
        private static string UpdateFolder
        {
            get { return PathsZalriViaOffice.ApplicationProgramSettingsFolder + "Update" + Path.DirectorySeparatorChar; }
        }

        /// <summary>
        /// Writes each file under its stored path inside the update folder.
        /// </summary>
        public static void WriteFilesInUpdateFolder(string[] paths, byte[][] files)
        {
            for (int i = 0; i < paths.Length; i++)
            {
                FileMethods.WriteAllBytes(UpdateFolder + paths[i], files[i]);
            }
        }

        /// <summary>
        /// True when otherVersion is newer than thisVersion.
        /// </summary>
        public static bool VersionGreater(Version thisVersion, Version otherVersion)
        {
            return otherVersion.CompareTo(thisVersion) > 0;
        }
    }
}
