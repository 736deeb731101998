using System.IO;
using ZalriViaIOMethods;

namespace ForStartupAndZalriViaProgramUpdate
{
    /// <summary>
    /// Paths used when updating machine control.
    /// </summary>
    public static class PathsZalriViaMachineControl
    {
        /// <summary>
        /// Where a firmware file for a hardware model is put: a folder per model under the
        /// Firmware folder of the settings folder.
        /// </summary>
        public static string FirmwareUpdatePath(string hardwareModelName, string fileName)
        {
            return PathsZalriViaOffice.ApplicationProgramSettingsFolder + "Firmware" + Path.DirectorySeparatorChar + hardwareModelName + Path.DirectorySeparatorChar + fileName;
        }
    }
}
