/*
 * Gives the hardware, sensor, final control and field computer licence operations fixed names for
 * their stored procedures and parameters, in two nested static classes. Procedure values equal
 * their constant names. Parameter values are the constant name with a leading @, the form
 * SqlParameter names take. Only the values reach the server, so they must match the database's
 * names letter for letter, and a mismatch shows up only when the call runs.
 */
namespace ZalriVia.DatabaseOperationsZalriViaCloud
{
    /// <summary>
    /// Names of the stored procedures and parameters the hardware operations use.
    /// </summary>
    public static class DatabaseNames
    {
        /// <summary>
        /// Procedure names carry no @ and are kept in alphabetical order. Each value names one
        /// procedure in the database.
        /// </summary>
        public static class StoredProceduresZalriViaWeb
        {
            /// <summary>
            /// Being const, each value is compiled into the code that uses it, so after a change
            /// every project that refers to it must be rebuilt before it sends the new text.
            /// </summary>
            public const string ChangeLicensePositioningComputer = "ChangeLicensePositioningComputer";
            public const string GetAllHardwareSetupsWhereCompnayHaveAccessrights = "GetAllHardwareSetupsWhereCompnayHaveAccessrights";
            public const string InsertNewHardwareSetup = "InsertNewHardwareSetup";
            public const string InsertNewHardwareSetupContactPerson = "InsertNewHardwareSetupContactPerson";
            public const string InsertNewHardwareSetupDocument = "InsertNewHardwareSetupDocument";
            public const string InsertNewHardwareSetupLanguage = "InsertNewHardwareSetupLanguage";
            public const string InsertNewHardwareSetupPartNumber = "InsertNewHardwareSetupPartNumber";
            public const string InsertNewHardwareSetupSubUnit = "InsertNewHardwareSetupSubUnit";
            public const string InsertOrUpdateHardwareSensor = "InsertOrUpdateHardwareSensor";
            public const string InsertZalriViaFinalControl = "InsertZalriViaFinalControl";
            public const string SelectAllHardware = "SelectAllHardware";
            public const string SelectAllHardwareSetups = "SelectAllHardwareSetups";
            public const string SelectAllSensors = "SelectAllSensors";
            public const string SelectExcludeLicensePositioningComputer = "SelectExcludeLicensePositioningComputer";
            public const string SelectLicensePayHistory = "SelectLicensePayHistory";
            public const string SelectOneHardwareSetup = "SelectOneHardwareSetup";
            public const string SelectPartNumberFromHardwareSetupPartNumber = "SelectPartNumberFromHardwareSetupPartNumber";
            public const string SelectPositioningComputerLicenses = "SelectPositioningComputerLicenses";
            public const string SelectTextFromHardwareSetupLanguage = "SelectTextFromHardwareSetupLanguage";
            public const string UpdateComputerSerial = "UpdateComputerSerial";
            public const string UpdateHardwareSetup = "UpdateHardwareSetup";
            public const string UpdateOwnerPositioningComputer = "UpdateOwnerPositioningComputer";
            public const string UpsertIncomingMachineGetsLicense = "UpsertIncomingMachineGetsLicense";
            public const string UpsertSetFieldComputerFromNoNMEADataGrabber = "UpsertSetFieldComputerFromNoNMEADataGrabber";
        }

        public static class ParametersZalriViaWeb
        {
            public const string ArmSerial = "@ArmSerial";
            public const string BoomSerial = "@BoomSerial";
            public const string BucketSerial = "@BucketSerial";
            public const string CompanyID = "@CompanyID";
            public const string CompanyRenter = "@CompanyRenter";
            public const string ComputerSerial = "@ComputerSerial";
            public const string CoordinatorSerial = "@CoordinatorSerial";
            public const string CreatedByUserID = "@CreatedByUserID";
            public const string DisplayName = "@DisplayName";
            public const string Eierkode = "@Eierkode";
            public const string FileName = "@FileName";
            public const string FinalControlCaseNumber = "@FinalControlCaseNumber";
            public const string HardwareSetupID = "@HardwareSetupID";
            public const string HardwareSetupType = "@HardwareSetupType";
            public const string HardwareStatus = "@HardwareStatus";
            public const string Hardwareid = "@Hardwareid";
            public const string IDHardwareSetup = "@IDHardwareSetup";
            public const string IDSubUnit = "@IDSubUnit";
            public const string MacAddress = "@MacAddress";
            public const string MasterPassword = "@MasterPassword";
            public const string NameCulture = "@NameCulture";
            public const string Nocode = "@Nocode";
            public const string Noname = "@Noname";
            public const string PartNumber = "@PartNumber";
            public const string Password = "@Password";
            public const string PitchRollSerial = "@PitchRollSerial";
            public const string RentalKit = "@RentalKit";
            public const string SensorSerial = "@SensorSerial";
            public const string SensorType = "@SensorType";
            public const string SerialNumer = "@SerialNumer";
            public const string SupportingDocument = "@SupportingDocument";
            public const string TimeRegistered = "@TimeRegistered";
            public const string TimeSinceComputerOpenened = "@TimeSinceComputerOpenened";
            public const string UserID = "@UserID";
            public const string Version = "@Version";
            public const string ZalriViaLicenseLevel = "@ZalriViaLicenseLevel";
            /// <summary>
            /// ZalriViaLicenseLevel and ZalriViaNewUserStatus keep the ZalriVia prefix in the value
            /// too, so the matching database parameters carry it as well.
            /// </summary>
            public const string ZalriViaNewUserStatus = "@ZalriViaNewUserStatus";
        }
    }
}
