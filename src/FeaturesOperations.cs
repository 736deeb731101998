/*
 * Reads and writes feature requests and their file attachments through stored procedures on the
 * office database. The listing method builds summaries from reader rows. The body is fetched
 * separately by AddBodyToFeatures on a connection the caller has already opened. Attachment names
 * and data are fetched by the feature's ID. InsertFeatures writes the feature first, takes the ID
 * the procedure hands back, and then stores each attachment file under that ID; every other method
 * opens, uses and disposes its own connection, so no state is shared between calls.
 */
using System.Collections.Generic;
using System.IO;
using System.Data.SqlClient;
using ClassDefinitions;
using ZalriViaIOMethods;

namespace ZalriVia.DatabaseOperationsZalriViaCloud
{
    /// <summary>
    /// Feature requests and their attachments. Each public method that takes no connection opens
    /// and closes its own.
    /// </summary>
    public class FeaturesOperations
    {
        #region Methods
        /// <summary>
        /// Returns one summary per row of a stored procedure chosen by the user's ID: an ID of
        /// exactly 1 runs ZalriViaGetFeaturesForDealer and any other ID runs
        /// ZalriViaGetFeaturesForUser, both given the same UserID. Body is not filled here, and no
        /// rows gives an empty array.
        /// </summary>
        public static FeaturesClass[] GetAllDealerFeaturesForUser(UserClass userClass)
        {
            List<FeaturesClass> features = new List<FeaturesClass>();

            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                dPOfficeConnection.Open();
                if (userClass.ID == 1L)
                {
                    using (SqlCommand getFeaturesCommand = new SqlCommand("ZalriViaGetFeaturesForDealer", dPOfficeConnection))
                    {
                        getFeaturesCommand.CommandType = System.Data.CommandType.StoredProcedure;
                        getFeaturesCommand.Parameters.Add("UserID", System.Data.SqlDbType.BigInt).Value = userClass.ID;
                        using (SqlDataReader reader = getFeaturesCommand.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Both branches expect the same column order: 0 ID, 1 subject, 2
                                // uploader ID, 3 creation time, 4 uploader name, 5 attachment
                                // count. A NULL in any of these columns makes the typed Get call
                                // throw.
                                FeaturesClass feature = new FeaturesClass(reader.GetInt64(0));
                                feature.Subject = reader.GetString(1);
                                feature.FeaturesType = TypeOfFeatures.Feature;
                                feature.UserIDUploadeder = reader.GetInt64(2);
                                feature.TimeMade = new ZalriViaTimeAndPlace.TimeDP.DateTimeDP(reader.GetDateTime(3));
                                feature.UsernameOfUploader = reader.GetString(4);
                                feature.Attachments = reader.GetInt32(5);
                                features.Add(feature);
                            }
                        }
                    }
                }
                else
                {
                    using (SqlCommand getFeaturesCommand = new SqlCommand("ZalriViaGetFeaturesForUser", dPOfficeConnection))
                    {
                        getFeaturesCommand.CommandType = System.Data.CommandType.StoredProcedure;
                        getFeaturesCommand.Parameters.Add("UserID", System.Data.SqlDbType.BigInt).Value = userClass.ID;
                        using (SqlDataReader reader = getFeaturesCommand.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                FeaturesClass feature = new FeaturesClass(reader.GetInt64(0));
                                feature.Subject = reader.GetString(1);
                                feature.FeaturesType = TypeOfFeatures.Feature;
                                feature.UserIDUploadeder = reader.GetInt64(2);
                                feature.TimeMade = new ZalriViaTimeAndPlace.TimeDP.DateTimeDP(reader.GetDateTime(3));
                                feature.UsernameOfUploader = reader.GetString(4);
                                feature.Attachments = reader.GetInt32(5);
                                features.Add(feature);
                            }
                        }
                    }
                }
            }
            return features.ToArray();
        }

        /// <summary>
        /// Fills the Body of one feature using the caller's connection, which must already be open
        /// and is left open. The procedure receives both the feature ID and the user ID. With
        /// several rows the last body wins, and with none Body keeps its previous value.
        /// </summary>
        public static void AddBodyToFeatures(ref FeaturesClass features, UserClass userClass, SqlConnection dPOfficeConnection)
        {
            using (SqlCommand getFeaturesCommand = new SqlCommand("ZalriViaGetBodyForFeatures", dPOfficeConnection))
            {
                getFeaturesCommand.CommandType = System.Data.CommandType.StoredProcedure;
                getFeaturesCommand.Parameters.Add("ID", System.Data.SqlDbType.BigInt).Value = features.ID;
                getFeaturesCommand.Parameters.Add("UserID", System.Data.SqlDbType.BigInt).Value = userClass.ID;
                using (SqlDataReader reader = getFeaturesCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        features.Body = reader.GetString(0);
                    }
                }
            }
        }

        /// <summary>
        /// Creates a feature and returns the new ID produced by the insert procedure. The feature
        /// row is written first and each attachment afterwards with its own execution. If a file
        /// read or an attachment insert fails, the feature and any earlier attachments already
        /// exist and no ID is returned.
        /// </summary>
        public static long InsertFeatures(FeaturesClass featuresClass, List<string> attachmentPaths, long userIDUploader)
        {
            long ID = 0;
            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                dPOfficeConnection.Open();
                using (SqlCommand insertFeaturesCommand = new SqlCommand("ZalriViaInsertFeatures", dPOfficeConnection))
                {
                    insertFeaturesCommand.CommandType = System.Data.CommandType.StoredProcedure;
                    insertFeaturesCommand.Parameters.Add("ID", System.Data.SqlDbType.BigInt);
                    insertFeaturesCommand.Parameters["ID"].Direction = System.Data.ParameterDirection.Output;
                    insertFeaturesCommand.Parameters.Add("Subject", System.Data.SqlDbType.NVarChar).Value = featuresClass.Subject;
                    insertFeaturesCommand.Parameters.Add("Body", System.Data.SqlDbType.NVarChar).Value = featuresClass.Body;
                    insertFeaturesCommand.Parameters.Add("UserID", System.Data.SqlDbType.BigInt).Value = userIDUploader;
                    insertFeaturesCommand.ExecuteNonQuery();
                    // The output parameter is cast straight to long, so the procedure must set it;
                    // a DBNull there throws InvalidCastException.
                    ID = (long)insertFeaturesCommand.Parameters["ID"].Value;
                }
                // One command is reused for all attachments: the ID stays fixed and only the name
                // and data parameter values are replaced on each pass. An empty list inserts no
                // attachments.
                using (SqlCommand insertAttachmentsCommand = new SqlCommand("ZalriViaInsertAttachments", dPOfficeConnection))
                {
                    insertAttachmentsCommand.CommandType = System.Data.CommandType.StoredProcedure;
                    insertAttachmentsCommand.Parameters.Add("ID", System.Data.SqlDbType.BigInt).Value = ID;
                    insertAttachmentsCommand.Parameters.Add("AttachmentName", System.Data.SqlDbType.NVarChar);
                    insertAttachmentsCommand.Parameters.Add("AttachmentData", System.Data.SqlDbType.VarBinary);
                    for (int i = 0; i < attachmentPaths.Count; i++)
                    {
                        // Only the file name part of the path is stored, so docs\spec.pdf is saved
                        // as spec.pdf, and two paths ending in the same file name give the same
                        // attachment name.
                        insertAttachmentsCommand.Parameters["AttachmentName"].Value = Path.GetFileName(attachmentPaths[i]);
                        insertAttachmentsCommand.Parameters["AttachmentData"].Value = FileMethods.ReadAllBytes(attachmentPaths[i]);
                        insertAttachmentsCommand.ExecuteNonQuery();
                    }
                }
            }
            return ID;
        }

        /// <summary>
        /// Lists the attachment names stored under the feature's ID, in the order the procedure
        /// returns them; a feature with none gives an empty array.
        /// </summary>
        public static string[] GetAttachmentNames(FeaturesClass featuresClass)
        {
            List<string> attachmentNames = new List<string>();
            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                dPOfficeConnection.Open();
                using (SqlCommand getFeaturesCommand = new SqlCommand("ZalriViaGetAttachmentNames", dPOfficeConnection))
                {
                    getFeaturesCommand.CommandType = System.Data.CommandType.StoredProcedure;
                    getFeaturesCommand.Parameters.Add("ID", System.Data.SqlDbType.BigInt).Value = featuresClass.ID;

                    using (SqlDataReader reader = getFeaturesCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            attachmentNames.Add(reader.GetString(0));
                        }
                    }
                }
            }
            return attachmentNames.ToArray();
        }

        /// <summary>
        /// Returns the stored bytes of the attachment with the given name under the feature's ID.
        /// If the procedure returns several rows, the Clear on each row keeps only the last row's
        /// data. With no row the result is an empty array, so a missing name cannot be told apart
        /// from an empty attachment.
        /// </summary>
        public static byte[] GetAttachmentData(FeaturesClass features, string attachmentName)
        {
            List<byte> attachmentData = new List<byte>();
            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                dPOfficeConnection.Open();
                using (SqlCommand getFeaturesCommand = new SqlCommand("ZalriViaGetAttachmentData", dPOfficeConnection))
                {
                    getFeaturesCommand.CommandType = System.Data.CommandType.StoredProcedure;
                    getFeaturesCommand.Parameters.Add("ID", System.Data.SqlDbType.BigInt).Value = features.ID;
                    getFeaturesCommand.Parameters.Add("AttachmentName", System.Data.SqlDbType.NVarChar).Value = attachmentName;

                    using (SqlDataReader reader = getFeaturesCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            attachmentData.Clear();
                            attachmentData.AddRange((byte[])reader.GetValue(0));
                        }
                    }
                }
            }
            return attachmentData.ToArray();
        }
        #endregion
    }
}
