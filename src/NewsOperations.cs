/*
 * Reads and writes dealer news in the office database through stored procedures, one static method
 * per operation. Every method except AddBodyToNews opens its own SqlConnection from
 * RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase and closes it in a finally block.
 * AddBodyToNews instead runs on a connection the caller supplies and leaves it open.
 * GetAllDealerNewsForUser returns items without bodies, so bodies are added afterwards, one item
 * at a time, with AddBodyToNews. Attachments are stored and fetched by the pair of news ID and
 * bare file name: GetAttachmentNames lists the names and GetAttachmentData turns a name into
 * bytes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ClassDefinitions;
using System.Data.SqlClient;
using ZalriViaIOMethods;
using ZalriViaStringMethods;

namespace ZalriVia.DatabaseOperationsZalriViaCloud
{
    /// <summary>
    /// Holds no state, so every call is independent and opens its connection or uses the one it is
    /// handed.
    /// </summary>
    public class NewsOperations
    {
        /// <summary>
        /// Returns the news headers visible to the given user, or an empty array when the procedure
        /// yields no rows. Only userClass.ID is sent. Rows are mapped by column position 0 to 6, so
        /// the procedure's column order must match these reads. A NULL in any of these columns
        /// throws, because the typed getters do not accept NULL.
        /// </summary>
        public static NewsClass[] GetAllDealerNewsForUser(UserClass userClass)
        {
            SqlDataReader dr;
            NewsClass newsClass;

            SqlCommand sqlStringCommand;
            SqlConnection dpOfficeConnection;
            List<NewsClass> news;
            news = new List<NewsClass>();

            dpOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase);
            try
            {
                dpOfficeConnection.Open();

                sqlStringCommand = new SqlCommand("sp_GetAllDealerNewsForUserCloud", dpOfficeConnection);
                sqlStringCommand.CommandType = System.Data.CommandType.StoredProcedure;
                sqlStringCommand.Parameters.Add("@UserID", System.Data.SqlDbType.BigInt).Value = userClass.ID;

                dr = sqlStringCommand.ExecuteReader();
                while (dr.Read())
                {
                    newsClass = new NewsClass(dr.GetInt64(0));
                    newsClass.Subject = dr.GetString(1);
                    // NewsType is set here for every row, not read from a column.
                    newsClass.NewsType = TypeOfNews.DealerNews;
                    newsClass.UserIDUploadeder = dr.GetInt64(2);
                    newsClass.TimeMade = new ZalriViaTimeAndPlace.TimeDP.DateTimeDP(dr.GetDateTime(3));
                    newsClass.UsernameOfUploader = dr.GetString(4);

                    newsClass.Attachments = dr.GetInt32(5);
                    // Column 6 is a count or flag; any value above zero marks the news as
                    // read.
                    newsClass.Read = dr.GetInt32(6)>0;

                    // The body is not part of this query, so Body stays unset until AddBodyToNews
                    // is called for the item.
                    news.Add(newsClass);


                }
                dr.Close();
                sqlStringCommand.Dispose();
            }
            finally
            {
                // Runs whether the query succeeds or throws, so the connection opened above is
                // released on every path while any exception still reaches the caller.
                dpOfficeConnection.Close();
            }

            return news.ToArray();
        }
        /// <summary>
        /// Loads one news item's body text for one user into news.Body using the caller's
        /// connection. That connection must already be open, because ExecuteReader requires it. The
        /// connection is not closed here, so one connection can serve a loop over the list from
        /// GetAllDealerNewsForUser. If several rows come back, the last one wins; with no rows,
        /// Body keeps whatever value it had.
        /// </summary>
        public static void AddBodyToNews(ref NewsClass news, UserClass userClass, SqlConnection dPOfficeConnection)
        {
            SqlDataReader dr;
            SqlCommand sqlStringCommand;

            sqlStringCommand = new SqlCommand("sp_GetTextInDealerNewsForUserCloud", dPOfficeConnection);
            try
            {
                sqlStringCommand.CommandType = System.Data.CommandType.StoredProcedure;
                sqlStringCommand.Parameters.Add("@NewsID", System.Data.SqlDbType.BigInt).Value = news.ID;
                sqlStringCommand.Parameters.Add("@UserID", System.Data.SqlDbType.BigInt).Value = userClass.ID;
                dr = sqlStringCommand.ExecuteReader();
                try
                {
                    while (dr.Read())
                    {
                        news.Body = dr.GetString(0);

                    }
                }
                finally
                {
                    // The nested finally blocks close the reader before the command is disposed,
                    // even when a read throws, so the shared connection can run the caller's next
                    // command.
                    dr.Close();
                }
            }
            finally
            {
                sqlStringCommand.Dispose();
            }
        }

        /// <summary>
        /// Stores a news item and then its attachments on one connection. The subject and body come
        /// from newsClass, but the uploader comes from the userIDUploader argument. newsClass.ID is
        /// not sent, because the new ID is returned through the output parameter. The inserts are
        /// separate calls with no transaction, so an exception while reading or inserting an
        /// attachment leaves the news row and any earlier attachments stored.
        /// </summary>
        public static void InsertNews(NewsClass newsClass, List<string> attachmentPaths, Int64 userIDUploader)
        {
            SqlCommand sqlStringCommand;
            SqlConnection dpOfficeConnection;
            dpOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase);
            try
            {
                dpOfficeConnection.Open();

                Int64 newsID = 0;
                sqlStringCommand = new SqlCommand("sp_InsertDealerNewsCloud", dpOfficeConnection);
                sqlStringCommand.CommandType = System.Data.CommandType.StoredProcedure;
                sqlStringCommand.Parameters.Add("@NewsID", System.Data.SqlDbType.BigInt);
                // Declared as output so the procedure can hand back the new row's ID. The
                // procedure must set it, because the Int64 cast below throws if the value comes
                // back as DBNull.
                sqlStringCommand.Parameters["@NewsID"].Direction = System.Data.ParameterDirection.Output;

                sqlStringCommand.Parameters.Add("@Subject", System.Data.SqlDbType.NVarChar).Value = newsClass.Subject;
                sqlStringCommand.Parameters.Add("@Text", System.Data.SqlDbType.NVarChar).Value = newsClass.Body;
                sqlStringCommand.Parameters.Add("@UserIDUploader", System.Data.SqlDbType.BigInt).Value = userIDUploader;

                sqlStringCommand.ExecuteNonQuery();
                newsID = (Int64)sqlStringCommand.Parameters["@NewsID"].Value;
                sqlStringCommand.Dispose();

                // One command serves all attachments, and only its parameter values change per
                // file. An empty attachmentPaths list leaves just the news row.
                sqlStringCommand = new SqlCommand("sp_InsertDealerNewsAttachmentCloud", dpOfficeConnection);
                sqlStringCommand.CommandType = System.Data.CommandType.StoredProcedure;
                sqlStringCommand.Parameters.Add("@NewsID", System.Data.SqlDbType.BigInt).Value = newsID;
                sqlStringCommand.Parameters.Add("@FileName", System.Data.SqlDbType.NVarChar);
                sqlStringCommand.Parameters.Add("@Data", System.Data.SqlDbType.VarBinary);
                for (int i = 0; i < attachmentPaths.Count; i++)
                {
                    // Only the file-name part of the path is stored, e.g. C:\Docs\Report.pdf
                    // becomes Report.pdf. Two paths ending in the same name therefore give two
                    // attachments that GetAttachmentData, which looks up by news ID and name,
                    // cannot tell apart.
                    sqlStringCommand.Parameters["@FileName"].Value = System.IO.Path.GetFileName(attachmentPaths[i]);
                    sqlStringCommand.Parameters["@Data"].Value = FileMethods.ReadAllBytes(attachmentPaths[i]);
                    sqlStringCommand.ExecuteNonQuery();
                }
                sqlStringCommand.Dispose();
            }

            finally
            {
                dpOfficeConnection.Close();
            }

        }
        /// <summary>
        /// Lists the stored file names of one news item's attachments in the order the procedure
        /// returns them. These names are the values GetAttachmentData expects as attachmentName.
        /// Only newsClass.ID is used, and an item with no attachments gives an empty array.
        /// </summary>
        public static string[] GetAttachmentNames(NewsClass newsClass)
        {
            SqlDataReader dr;
            SqlCommand sqlStringCommand;
            SqlConnection dpOfficeConnection;
            List<string> toReturn = new List<string>();
            dpOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase);
            try
            {
                dpOfficeConnection.Open();

                sqlStringCommand = new SqlCommand("sp_GetDealerNewsAttachmentNamesCloud", dpOfficeConnection);
                sqlStringCommand.CommandType = System.Data.CommandType.StoredProcedure;
                sqlStringCommand.Parameters.Add("@NewsID", System.Data.SqlDbType.BigInt).Value = newsClass.ID;
                dr = sqlStringCommand.ExecuteReader();
                while (dr.Read())
                {
                    toReturn.Add(dr.GetString(0));
                }
                dr.Close();
                sqlStringCommand.Dispose();


            }
            finally
            {
                dpOfficeConnection.Close();
            }
            

            return toReturn.ToArray();
        }

        /// <summary>
        /// Returns the bytes of the attachment matched by news ID and file name. Each row replaces
        /// what earlier rows added, so the result is the last row's data, and no match gives an
        /// empty array. Column 0 is cast straight to byte[], so a NULL value would throw
        /// InvalidCastException.
        /// </summary>
        public static byte[] GetAttachmentData(NewsClass news, string attachmentName)
        {
            SqlDataReader dr;
            SqlCommand sqlStringCommand;
            SqlConnection dpOfficeConnection;
            List<byte> toReturn = new List<byte>();
            dpOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase);
            try
            {
                dpOfficeConnection.Open();

                sqlStringCommand = new SqlCommand("sp_GetDealerNewsAttachmentCloud", dpOfficeConnection);
                sqlStringCommand.CommandType = System.Data.CommandType.StoredProcedure;
                sqlStringCommand.Parameters.Add("@NewsID", System.Data.SqlDbType.BigInt).Value = news.ID;
                sqlStringCommand.Parameters.Add("@FileName", System.Data.SqlDbType.NVarChar).Value = attachmentName;
                dr = sqlStringCommand.ExecuteReader();
                while (dr.Read())
                {
                    toReturn.Clear();
                    toReturn.AddRange((byte[])dr.GetValue(0));
                }
                dr.Close();
                sqlStringCommand.Dispose();


            }
            finally
            {
                dpOfficeConnection.Close();
            }            

            return toReturn.ToArray();
        }
        /// <summary>
        /// Returns column 0 of the last row the procedure yields, read as a 32-bit int, or 0 when
        /// it yields no rows. Only userClass.ID is sent.
        /// </summary>
        public static int GetNumberOfNewNewsForUsers(UserClass userClass)
        {
            SqlDataReader dr;
            SqlCommand sqlStringCommand;
            SqlConnection dpOfficeConnection;
            int toReturn = 0;
            dpOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase);
            try
            {
                dpOfficeConnection.Open();
                sqlStringCommand = new SqlCommand("sp_GetNumberOfNewDealerNewsForUserCloud", dpOfficeConnection);
                sqlStringCommand.CommandType = System.Data.CommandType.StoredProcedure;
                sqlStringCommand.Parameters.Add("@UserID", System.Data.SqlDbType.BigInt).Value = userClass.ID;

                dr = sqlStringCommand.ExecuteReader();
                while (dr.Read())
                {
                    toReturn = dr.GetInt32(0);
                }
                dr.Close();
                sqlStringCommand.Dispose();
            }
            finally
            {
                dpOfficeConnection.Close();
            }

            return toReturn;
        }

    }
}
