using System;
using System.IO;

namespace ZalriViaIOMethods
{
    /// <summary>
    /// Folders the office program uses on this computer.
    /// </summary>
    public static class PathsZalriViaOffice
    {
        /// <summary>
        /// The program's settings folder under the user's application data folder, ending with a
        /// path separator. It is created when missing.
        /// </summary>
        public static string ApplicationProgramSettingsFolder
        {
            get
            {
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ZalriVia", "ZalriViaOffice");
                Directory.CreateDirectory(folder);
                return folder + Path.DirectorySeparatorChar;
            }
        }
    }
}
