/*
 * Checks against a live server that GeneralOperations returns the server clock as UTC and close to
 * local time, and that DatabaseExceptionHandling writes a server error's message to
 * SqlException.txt in the settings folder.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using Xunit;

namespace ZalriVia.DatabaseOperationsZalriViaCloud.Tests
{
    public class GeneralTests
    {
        [Fact]
        public void GetSystemUTCTime_ReturnsTheServersUtcClock()
        {
            DateTime serverTime = GeneralOperations.GetSystemUTCTime();

            // The local clock (kind Local) is what comes back when the server gives no time.
            Assert.Equal(DateTimeKind.Utc, serverTime.Kind);
            // Up to one minute of difference between the server clock and this machine's clock is
            // accepted.
            Assert.InRange((serverTime - DateTime.UtcNow).Duration(), TimeSpan.Zero, TimeSpan.FromMinutes(1));
        }

        [Fact]
        public void HandleSqlException_WritesTheServersMessageToSqlExceptionTxt()
        {
            // The GUID, formatted without hyphens, gives a name that matches no stored procedure.
            // It also lets the assertion find this run's message in the file.
            string procedure = "MissingProcedure" + Guid.NewGuid().ToString("N");
            SqlException sqlException = Assert.Throws<SqlException>(() =>
            {
                using (SqlConnection connection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
                using (SqlCommand command = new SqlCommand(procedure, connection) { CommandType = CommandType.StoredProcedure })
                {
                    connection.Open();
                    command.ExecuteNonQuery();
                }
            });

            DatabaseExceptionHandling.HandleSqlException(sqlException);

            string written = File.ReadAllText(ZalriViaIOMethods.PathsZalriViaOffice.ApplicationProgramSettingsFolder + "SqlException.txt");
            Assert.Contains(procedure + " does not exist", written);
        }
    }
}
