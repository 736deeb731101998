/*
 * A plain record of one kit backup: the company, kit and coordinator, when it was taken, how many
 * files it has, who uploaded it and whether it is official. Being a struct, it is copied whole on
 * assignment.
 */
using ZalriViaTimeAndPlace.TimeDP;

namespace ClassDefinitions.CommonStructs
{
    /// <summary>
    /// One backup of a kit.
    /// </summary>
    public struct BackupStruct
    {
        public long ID;
        public long CoordinatorSerialNumber;
        public long CompanyID;
        public string CompanyName;
        public long KitID;
        public DateTimeDP BackupTaken;
        public short NumberOfFiles;
        public bool OfficialBackup;
        public long UserIDUploader;
        public string UserNameUploader;
    }
}
