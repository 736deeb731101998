namespace ClassDefinitions
{
    /// <summary>
    /// The kind of news item.
    /// </summary>
    public enum TypeOfNews : short
    {
        News = 0,
        DealerNews = 1
    }
}
