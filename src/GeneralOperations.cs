/*
 * Reads the current UTC time from the database server, either on a new connection or on one the
 * caller has already opened; the connectionless overload opens a connection and delegates to the
 * other.
 */
using System;
using System.Data.SqlClient;
using TimeDP = ZalriViaTimeAndPlace.TimeDP;
using Microsoft.Win32;
using ClassDefinitions;

namespace ZalriVia.DatabaseOperationsZalriViaCloud
{
    /// <summary>
    /// Calls that belong to no one area: the database server's clock and the licences of a company.
    /// </summary>
    public static class GeneralOperations
    {
        /// <summary>
        /// Opens and disposes its own connection just for the single time query.
        /// </summary>
        public static DateTime GetSystemUTCTime()
        {
            DateTime systemUTCTimeDateTime = DateTime.Now;
            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                dPOfficeConnection.Open();
                systemUTCTimeDateTime = GetSystemUTCTime(dPOfficeConnection);
            }
            return systemUTCTimeDateTime;
        }
        /// <summary>
        /// Runs a plain SELECT of SYSUTCDATETIME on the open connection passed in, which is left
        /// open. It then passes the value read through DateTimeDP and returns its UtcDateTime.
        /// </summary>
        public static DateTime GetSystemUTCTime(SqlConnection dPOfficeConnection)
        {
            DateTime systemUTCTimeDateTime = DateTime.Now;
            using (SqlCommand getUTCTimeSqlCommand = new SqlCommand("SELECT SYSUTCDATETIME()", dPOfficeConnection))
            {
                using (SqlDataReader reader = getUTCTimeSqlCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        TimeDP.DateTimeDP dateTimeDP = new TimeDP.DateTimeDP(reader.GetDateTime(0));
                        systemUTCTimeDateTime = dateTimeDP.UtcDateTime;
                    }
                }
            }
            return systemUTCTimeDateTime;
        }

        #region ZalriVia Licensing
        public static PositionSystemComputerLicenseClass[] GetLicensesForCompany(long companyID)
        {
            return new PositionSystemComputerLicenseClass[0];
        }
        #endregion
    }
}
