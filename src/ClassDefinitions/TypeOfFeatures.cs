namespace ClassDefinitions
{
    /// <summary>
    /// The kind of feature description.
    /// </summary>
    public enum TypeOfFeatures : short
    {
        Feature = 0
    }
}
