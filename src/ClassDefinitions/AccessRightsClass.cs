namespace ClassDefinitions
{
    /// <summary>
    /// The seven rights a user or company has in a company.
    /// </summary>
    public class AccessRightsClass
    {
        public long ID { get; set; }
        public bool SiteAdministration { get; set; }
        public bool UpLoadPlanFiles { get; set; }
        public bool UserAdministration { get; set; }
        public bool CompanyAdministration { get; set; }
        public bool UpdatesAdministration { get; set; }
        /// <summary>
        /// The same right as UpdatesAdministration, under the name the user operations use.
        /// </summary>
        public bool ProgramUpdateAdministration
        {
            get { return UpdatesAdministration; }
            set { UpdatesAdministration = value; }
        }
        public bool UpLoadDocumentation { get; set; }
        public bool ReadFiles { get; set; }
    }
}
