using System.IO;
using ZalriViaIOMethods;

namespace ZalriViaStartup
{
    /// <summary>
    /// Paths the program needs when it starts.
    /// </summary>
    public static class PathsNeededForStartup
    {
        /// <summary>
        /// Where a downloaded program update zip is put.
        /// </summary>
        public static string ZipFileForUpdatingFromZalriViaOfficePath
        {
            get { return PathsZalriViaOffice.ApplicationProgramSettingsFolder + "Update" + Path.DirectorySeparatorChar + "ZalriViaUpdate.zip"; }
        }
    }
}
