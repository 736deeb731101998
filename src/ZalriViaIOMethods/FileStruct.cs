using System;
using ZalriViaTimeAndPlace.TimeDP;

namespace ZalriViaIOMethods
{
    /// <summary>
    /// A file of a program or firmware update: its name, where it is on this computer and its
    /// version.
    /// </summary>
    public struct FileStruct
    {
        public string Name;
        public short NumberInSequence;
        /// <summary>
        /// The file's full path on this computer.
        /// </summary>
        public string FullPath;
        /// <summary>
        /// The file's path inside the program's folder, as stored.
        /// </summary>
        public string LocalPathWithFileName;
        public bool MainFile;
        public Version VersionNumber;
        public Version VersionNumberMainFile;
        public DateTimeDP TimeUploaded;
    }
}
