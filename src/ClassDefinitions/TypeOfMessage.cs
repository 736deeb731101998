namespace ClassDefinitions
{
    /// <summary>
    /// The kind of message, stored as a smallint.
    /// </summary>
    public enum TypeOfMessage : short
    {
        Normal = 0,
        ProgramUpdate = 1
    }
}
