namespace ClassDefinitions
{
    /// <summary>
    /// The state of a site, stored as a smallint.
    /// </summary>
    public enum SiteStatus : short
    {
        Active = 0,
        Finished = 1,
        Archived = 2
    }
}
