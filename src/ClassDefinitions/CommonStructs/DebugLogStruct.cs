using ZalriViaTimeAndPlace.TimeDP;

namespace ClassDefinitions.CommonStructs
{
    /// <summary>
    /// One debug log a machine uploaded.
    /// </summary>
    public struct DebugLogStruct
    {
        public long ID;
        public int MachineID;
        public string FileName;
        public string Message;
        public DateTimeDP TimeUpLoaded;
    }
}
