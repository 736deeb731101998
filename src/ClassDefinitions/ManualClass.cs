using ZalriViaTimeAndPlace.TimeDP;

namespace ClassDefinitions
{
    /// <summary>
    /// A manual for one of the products, in one language.
    /// </summary>
    public class ManualClass
    {
        public enum TypeOfManual : short
        {
            UserManual = 0,
            QuickGuide = 1,
            InstallationManual = 2
        }

        public enum ProductType : short
        {
            ZalriViaOffice = 0,
            ZalriViaMachineControl = 1
        }

        public long ID { get; set; }
        /// <summary>
        /// The file name without folder.
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// The file extension with its dot, for example ".pdf".
        /// </summary>
        public string FileType { get; set; }
        public string CultureName { get; set; }
        public TypeOfManual ManualType { get; set; }
        public ProductType ZalriViaProductType { get; set; }
        public long UserIDOfUploader { get; set; }
        public DateTimeDP TimeUpLoaded { get; set; }
    }
}
