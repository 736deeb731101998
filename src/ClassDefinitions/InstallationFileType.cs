namespace ClassDefinitions
{
    /// <summary>
    /// The kind of installation file, stored as a smallint.
    /// </summary>
    public enum InstallationFileType : short
    {
        MSI = 0,
        Setup = 1,
        Driver = 2
    }
}
