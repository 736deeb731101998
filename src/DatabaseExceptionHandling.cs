/*
 * Dumps everything a SqlException carries into the text file SqlException.txt in the application
 * settings folder. The values are written one per line, unlabeled and in fixed order, apart from
 * the "Sql Exception-Errors:", "Error Number:" and "Inner Exception:" markers, so reading the file
 * means knowing that order.
 */
using System;

namespace ZalriVia.DatabaseOperationsZalriViaCloud
{
    public static class DatabaseExceptionHandling
    {
        public static void HandleSqlException(System.Data.SqlClient.SqlException sqlException)
        {
            // File.CreateText overwrites any existing file, so only the most recent exception is
            // kept. The folder path is joined by plain concatenation and must end with a
            // separator.
            using (System.IO.StreamWriter sWriter = System.IO.File.CreateText(ZalriViaIOMethods.PathsZalriViaOffice.ApplicationProgramSettingsFolder + @"SqlException.txt"))
            {
                sWriter.WriteLine(sqlException.Class);
                sWriter.WriteLine(sqlException.ErrorCode);
                sWriter.WriteLine(@"Sql Exception-Errors:");

                // Each entry in Errors gets a numbered block of seven lines followed by a blank
                // line as a separator.
                for (int i = 0; i < sqlException.Errors.Count; i++)
                {
                    sWriter.WriteLine(@"Error Number:" + i);

                    sWriter.WriteLine(sqlException.Errors[i].Class);
                    sWriter.WriteLine(sqlException.Errors[i].LineNumber);
                    sWriter.WriteLine(sqlException.Errors[i].Message);
                    sWriter.WriteLine(sqlException.Errors[i].Number);
                    sWriter.WriteLine(sqlException.Errors[i].Server);
                    sWriter.WriteLine(sqlException.Errors[i].Source);
                    sWriter.WriteLine(sqlException.Errors[i].State);
                    sWriter.WriteLine(string.Empty);
                }

                sWriter.WriteLine(sqlException.HelpLink);
                if (sqlException.InnerException != null)
                {
                    sWriter.WriteLine(@"Inner Exception:");
                    sWriter.WriteLine(sqlException.InnerException.Message);
                    sWriter.WriteLine(sqlException.InnerException.StackTrace);
                }
                sWriter.WriteLine(sqlException.LineNumber);
                sWriter.WriteLine(sqlException.Message);
                sWriter.WriteLine(sqlException.Number);
                sWriter.WriteLine(sqlException.Server);
                sWriter.WriteLine(sqlException.Source);
                sWriter.WriteLine(sqlException.StackTrace);
                sWriter.WriteLine(sqlException.State);
            }
        }
    }
}
