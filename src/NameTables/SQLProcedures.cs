/*
 * Collects, as const strings, the names of the stored procedures behind the site operations: sites
 * and their folder structures, plans, documentation, benchmarks and benchmark tests, accuracy
 * report rules, correction and debug logs, and measuring devices. Each constant is SQL_Procedure_
 * followed by its value, so the text sent is always the constant's name without that prefix. A
 * value must name a procedure in the connected database; a wrong one is not caught when building
 * and fails only when the command runs.
 */
namespace ZalriVia.DatabaseOperationsZalriViaCloud
{
    /// <summary>
    /// Names of the stored procedures the site operations call.
    /// </summary>
    public static class SQLProcedures
    {
        /// <summary>
        /// Every value is a single identifier made of letters only, which the stub session's
        /// ProcedureNameOnly pattern accepts. There, a batch holding just one of these names,
        /// optionally with dbo. or brackets, is run as a procedure call instead of as SQL text.
        /// </summary>
        public const string SQL_Procedure_CheckIfSiteNameExist = "CheckIfSiteNameExist";
        /// <summary>
        /// The class is static and holds only const fields, so there is nothing to create or
        /// initialise, and the values can go where C# requires constants, such as case labels. Each
        /// value is compiled into the calling code, so after a change every user must be rebuilt.
        /// </summary>
        public const string SQL_Procedure_CountPlanIDInSite = "CountPlanIDInSite";
        public const string SQL_Procedure_DeleteAccuracyReportRule = "DeleteAccuracyReportRule";
        public const string SQL_Procedure_DeleteBenchmark = "DeleteBenchmark";
        public const string SQL_Procedure_DeleteDocumentation = "DeleteDocumentation";
        public const string SQL_Procedure_DeleteFolder = "DeleteFolder";
        public const string SQL_Procedure_DeletePlan = "DeletePlan";
        public const string SQL_Procedure_DeleteSiteFolderStructure = "DeleteSiteFolderStructure";
        public const string SQL_Procedure_DeleteWorksOnSite = "DeleteWorksOnSite";
        public const string SQL_Procedure_InsertAccuracyReportRules = "InsertAccuracyReportRules";
        public const string SQL_Procedure_InsertBenchmarkTest = "InsertBenchmarkTest";
        public const string SQL_Procedure_InsertCorrectionLog = "InsertCorrectionLog";
        public const string SQL_Procedure_InsertDebugLogsCoordinator = "InsertDebugLogsCoordinator";
        public const string SQL_Procedure_InsertDocumentationFromTransfer = "InsertDocumentationFromTransfer";
        public const string SQL_Procedure_InsertFolder = "InsertFolder";
        public const string SQL_Procedure_InsertFolderStructure = "InsertFolderStructure";
        public const string SQL_Procedure_InsertMeasuringDeviceIDInDataBase = "InsertMeasuringDeviceIDInDataBase";
        public const string SQL_Procedure_InsertOrUpdateMeasuringDevice = "InsertOrUpdateMeasuringDevice";
        public const string SQL_Procedure_InsertPlanFromTransfer = "InsertPlanFromTransfer";
        public const string SQL_Procedure_InsertSBF = "InsertSBF";
        public const string SQL_Procedure_InsertSiteWithCode = "InsertSiteWithCode";
        public const string SQL_Procedure_InsertSiteWithTime = "InsertSiteWithTime";
        public const string SQL_Procedure_InsertWorksOnSite = "InsertWorksOnSite";
        /// <summary>
        /// SelectAccessRightsSite is a prefix of SelectAccessRightsSiteInMachineControl, so a text
        /// search for the shorter name also finds the longer one, which is a separate procedure.
        /// </summary>
        public const string SQL_Procedure_SelectAccessRightsSite = "SelectAccessRightsSite";
        public const string SQL_Procedure_SelectAccessRightsSiteInMachineControl = "SelectAccessRightsSiteInMachineControl";
        public const string SQL_Procedure_SelectAccuracyReportRules = "SelectAccuracyReportRules";
        public const string SQL_Procedure_SelectAllFolderStuructures = "SelectAllFolderStuructures";
        public const string SQL_Procedure_SelectBenchmarkOnSite = "SelectBenchmarkOnSite";
        public const string SQL_Procedure_SelectBenchmarkTest = "SelectBenchmarkTest";
        public const string SQL_Procedure_SelectCommentToFile = "SelectCommentToFile";
        public const string SQL_Procedure_SelectCompanyFromMachineName = "SelectCompanyFromMachineName";
        public const string SQL_Procedure_SelectCorrectionLogsTime = "SelectCorrectionLogsTime";
        public const string SQL_Procedure_SelectCorrectionLogsWithCompanyAccess = "SelectCorrectionLogsWithCompanyAccess";
        public const string SQL_Procedure_SelectDocumentationOnSite = "SelectDocumentationOnSite";
        public const string SQL_Procedure_SelectDocumentationsFile = "SelectDocumentationsFile";
        public const string SQL_Procedure_SelectFileCorrectionLog = "SelectFileCorrectionLog";
        public const string SQL_Procedure_SelectFilePlanAndCorrectionLog = "SelectFilePlanAndCorrectionLog";
        public const string SQL_Procedure_SelectFolderIDFromPlanID = "SelectFolderIDFromPlanID";
        public const string SQL_Procedure_SelectFolderStructureFromID = "SelectFolderStructureFromID";
        public const string SQL_Procedure_SelectFoldersFromFolderStructureID = "SelectFoldersFromFolderStructureID";
        public const string SQL_Procedure_SelectMeasuringDevices = "SelectMeasuringDevices";
        public const string SQL_Procedure_SelectNumberofBenchmarks = "SelectNumberofBenchmarks";
        public const string SQL_Procedure_SelectOneBenchmarkOnsite = "SelectOneBenchmarkOnsite";
        public const string SQL_Procedure_SelectPlansFile = "SelectPlansFile";
        public const string SQL_Procedure_SelectPlansOnSite = "SelectPlansOnSite";
        public const string SQL_Procedure_SelectPlansOnSiteRoot = "SelectPlansOnSiteRoot";
        public const string SQL_Procedure_SelectSite = "SelectSite";
        public const string SQL_Procedure_SelectSiteFolderStructureID = "SelectSiteFolderStructureID";
        public const string SQL_Procedure_SelectSiteNamesWithFolderID = "SelectSiteNamesWithFolderID";
        public const string SQL_Procedure_SelectTimePlanChanged = "SelectTimePlanChanged";
        public const string SQL_Procedure_SelectUserAccessOnSite = "SelectUserAccessOnSite";
        public const string SQL_Procedure_SetCommentToFile = "SetCommentToFile";
        public const string SQL_Procedure_UpdadeAndInsertTransferPlan = "UpdadeAndInsertTransferPlan";
        public const string SQL_Procedure_UpdateMeasuringDeviceDocumentationSynced = "UpdateMeasuringDeviceDocumentationSynced";
        public const string SQL_Procedure_UpdateSiteWithCode = "UpdateSiteWithCode";
        public const string SQL_Procedure_UpsertGNSSMeasuringDevice = "UpsertGNSSMeasuringDevice";
    }
}
