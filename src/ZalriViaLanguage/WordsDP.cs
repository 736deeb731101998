/*
 * Gives fixed English text for a few labels, one read-only property per word. Each getter returns
 * the same literal on every call, with no lookup by culture.
 */
namespace ZalriViaLanguage.Properties
{
    /// <summary>
    /// Words shown to the user.
    /// </summary>
    public static class WordsDP
    {
        public static string Users { get { return "Users"; } }
        public static string Companies { get { return "Companies"; } }
        public static string Site { get { return "Site"; } }
        public static string Plans { get { return "Plans"; } }
        public static string Documentation_Documentation { get { return "Documentation"; } }
        public static string Backups { get { return "Backups"; } }
        public static string Kits { get { return "Kits"; } }
        public static string StandardMachineControl { get { return "Standard machine control"; } }
    }
}
