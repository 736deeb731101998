namespace ClassDefinitions.CommonStructs
{
    /// <summary>
    /// A kit: a coordinator with the machines backed up through it.
    /// </summary>
    public struct KitStruct
    {
        public long ID;
        public long CoordinatorSerialNumber;
        public long CompanyID;
        public string CompanyName;
        public string Comments;
    }
}
