namespace ZalriVia.Settings
{
    /// <summary>
    /// Settings of the programs.
    /// </summary>
    public static class ZalriViaProgramSettings
    {
        /// <summary>
        /// The culture name of English, the language used when there is no text in the user's.
        /// </summary>
        public static string English { get { return "en"; } }
    }
}
