namespace ClassDefinitions
{
    /// <summary>
    /// The kind of company, stored as a smallint.
    /// </summary>
    public enum CompanyType : short
    {
        Customer = 0,
        Dealer = 1,
        Manufacturer = 2
    }
}
