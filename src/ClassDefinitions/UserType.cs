namespace ClassDefinitions
{
    /// <summary>
    /// The kind of user, stored as a smallint.
    /// </summary>
    public enum UserType : short
    {
        Normal = 0,
        Administrator = 1,
        Dealer = 2
    }
}
