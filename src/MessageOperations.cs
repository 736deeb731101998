/*
 * Reads and writes messages in the office database through stored procedures. Messages can be
 * addressed to users, machines or sites, and read status is kept per user. Most methods open and
 * dispose their own connection, but several take an SqlConnection from the caller and never open
 * or close it, so the caller owns its lifetime. Sending to users or machines takes two steps:
 * insert the main message and get its new ID from an output parameter, then link that ID to each
 * recipient. Listing methods return headers without bodies. Bodies are stored as UTF-8 bytes in an
 * image column and are decoded by AddBodyToMessage or GetMessageFromID.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using ClassDefinitions;
using ZalriViaIOMethods;
using TimeDP = ZalriViaTimeAndPlace.TimeDP;

namespace ZalriVia.DatabaseOperationsZalriViaCloud
{
    /// <summary>
    /// Holds only static methods and keeps no instance state.
    /// </summary>
    public class MessageOperations
    {
        /// <summary>
        /// Runs three procedures on one connection: it reads the message headers, runs
        /// UserHasReadMessages, then reads the IDs the user has read. The Read flags therefore
        /// reflect the database state after UserHasReadMessages has run, not before it.
        /// </summary>
        public static MessageClass[] GetAllMessageForUser(UserClass userClass)
        {
            List<long> readMessageList = new List<long>();
            List<MessageClass> messageList = new List<MessageClass>();
            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                dPOfficeConnection.Open();

                using (SqlCommand selectCommand = new SqlCommand("GetAllMessagesForUser", dPOfficeConnection))
                {
                    selectCommand.CommandType = CommandType.StoredProcedure;
                    selectCommand.Parameters.Add("@UserID", SqlDbType.BigInt).Value = userClass.ID;
                    using (SqlDataReader reader = selectCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Columns are read by ordinal, so the procedure's column order must
                            // match. Body is not loaded here.
                            MessageClass messageClass = new MessageClass(reader.GetInt64(0));
                            messageClass.Subject = reader.GetString(1);
                            messageClass.MessageType = (TypeOfMessage)reader.GetInt16(2);
                            messageClass.UserIDUploadeder = reader.GetInt64(3);
                            messageClass.TimeSent = new TimeDP.DateTimeDP(reader.GetDateTime(4));
                            messageClass.UserNameOfSender = reader.GetString(5);
                            messageList.Add(messageClass);
                        }
                    }
                }

                //set the read parameter to past messages
                using (SqlCommand cmd = new SqlCommand("UserHasReadMessages", dPOfficeConnection))
                {
                    // This runs with the same user ID as the header query, after that query's
                    // reader has been disposed.
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add("@UserID", SqlDbType.BigInt).Value = userClass.ID;
                    cmd.ExecuteNonQuery();
                }

                //get the messages the user has read
                using (SqlCommand cmd = new SqlCommand("GetMessageUserRead", dPOfficeConnection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add("@UserID", SqlDbType.BigInt).Value = userClass.ID;
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Only the first column, the message ID, is used from each read row.
                            readMessageList.Add(reader.GetInt64(0));
                        }
                    }
                }
            }

            //back to c#, check all messages if already read
            for (int i = 0; i < messageList.Count; i++)
            {
                // List.Contains scans the whole list, so 100 messages against 100 read IDs can
                // take up to 10,000 comparisons. Messages whose ID is not found keep their Read
                // value unchanged.
                if (readMessageList.Contains(messageList[i].ID))
                {
                    messageList[i].Read = true;
                }
            }

            return messageList.ToArray();
        }

        /// <summary>
        /// Store new message to database
        /// </summary>
        /// <param name="messageClass"></param>
        public static void StoreNewMessage(MessageClass messageClass)
        {
            // Only ProgramUpdate messages are stored. Any other message type returns without
            // touching the database.
            if (messageClass.MessageType == TypeOfMessage.ProgramUpdate)
            {
                SendProgramUpdate(messageClass);
            }
        }

        /// <summary>
        /// Inserts the message with no user, machine or site ID, unlike the other store methods.
        /// </summary>
        private static void SendProgramUpdate(MessageClass messageClass)
        {
            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                dPOfficeConnection.Open();
                using (SqlCommand insertCommand = new SqlCommand("InsertProgramUpdateMessage", dPOfficeConnection))
                {
                    insertCommand.CommandType = CommandType.StoredProcedure;
                    insertCommand.Parameters.Add("@Subject", SqlDbType.NVarChar).Value = messageClass.Subject;
                    // The body is stored as UTF-8 bytes. Encoding.GetBytes throws
                    // ArgumentNullException if Body is null.
                    insertCommand.Parameters.Add("@Body", SqlDbType.Image).Value = Encoding.UTF8.GetBytes(messageClass.Body);
                    // The enum is cast to short so that it matches the SmallInt parameter type.
                    insertCommand.Parameters.Add("@MessageType", SqlDbType.SmallInt).Value = (short)messageClass.MessageType;
                    insertCommand.Parameters.Add("@UserIDUploadeder", SqlDbType.BigInt).Value = messageClass.UserIDUploadeder;
                    insertCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Returns the integer in column 0. With no rows the result is 0, and with several rows the
        /// last one wins.
        /// </summary>
        public static int GetNumberOfNewMessagesForUsers(UserClass userClass)
        {
            int newMessages = 0;
            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                dPOfficeConnection.Open();
                using (SqlCommand cmd = new SqlCommand("UserGetNumberOfUnReadMessages", dPOfficeConnection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add("@UserID", SqlDbType.BigInt).Value = userClass.ID;
                    using (SqlDataReader read = cmd.ExecuteReader())
                    {
                        while (read.Read())
                        {
                            // GetInt32 requires an int column; any other SQL type throws here.
                            newMessages = read.GetInt32(0);
                        }
                    }
                }
            }
            return newMessages;
        }

        /// <summary>
        /// Uses the caller's connection, which must already be open and have no other reader still
        /// active on it.
        /// </summary>
        public static int GetNumberOfNewMessagesForUsersAndMachines(UserClass userClass, long machineID, SqlConnection dPOfficeConnection)
        {
            int newMessages = 0;
            using (SqlCommand cmd = new SqlCommand("UserAndMachineGetNumberOfUnReadMessages", dPOfficeConnection))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@UserID", SqlDbType.BigInt).Value = userClass.ID;
                cmd.Parameters.Add("@MachineID", SqlDbType.BigInt).Value = machineID;
                using (SqlDataReader read = cmd.ExecuteReader())
                {
                    while (read.Read())
                    {
                        newMessages = read.GetInt32(0);
                    }
                }
            }
            return newMessages;
        }

        /// <summary>
        /// Runs on the caller's open connection and sets Body on the passed message. If no row
        /// comes back, Body is left unchanged; if several rows come back, the last body wins.
        /// </summary>
        public static void AddBodyToMessage(ref MessageClass messageSelected, ProgressbarHelper.ProgressWatcher progressWatcher, SqlConnection dpOfficeConnection)
        {
            using (SqlCommand selectCommand = new SqlCommand("GetBodyOfMessage", dpOfficeConnection))
            {
                selectCommand.CommandType = CommandType.StoredProcedure;
                selectCommand.Parameters.Add("@MessageID", SqlDbType.BigInt).Value = messageSelected.ID;
                // SequentialAccess streams the image column at ordinal 0 instead of buffering the
                // whole row.
                using (SqlDataReader read = selectCommand.ExecuteReader(CommandBehavior.SequentialAccess))
                {
                    int count = 0;
                    while (read.Read())
                    {
                        count++;
                        byte[] messageBody = SQLHelperMethods.ReadImageSQL(read, 0, progressWatcher, count);
                        // The bytes are decoded as UTF-8, matching how every store method in this
                        // class encodes Body.
                        messageSelected.Body = Encoding.UTF8.GetString(messageBody, 0, messageBody.Length);
                    }
                }
            }
        }

        /// <summary>
        /// Store message to site
        /// </summary>
        /// <param name="messageClass">Store this message</param>
        /// <param name="siteClass">To this site</param>
        public static void StoreNewMessageToSite(MessageClass messageClass , SiteClass siteClass)
        {
            // Stores the message and its site ID in a single procedure call, with no separate
            // recipient step.
            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                dPOfficeConnection.Open();
                using (SqlCommand insertCommand = new SqlCommand("StoreNewMessageToSite", dPOfficeConnection))
                {
                    insertCommand.CommandType = CommandType.StoredProcedure;
                    insertCommand.Parameters.Add("@Subject", SqlDbType.NVarChar).Value = messageClass.Subject;
                    insertCommand.Parameters.Add("@Body", SqlDbType.Image).Value = Encoding.UTF8.GetBytes(messageClass.Body);
                    insertCommand.Parameters.Add("@MessageType", SqlDbType.SmallInt).Value = (short)messageClass.MessageType;
                    insertCommand.Parameters.Add("@UserIDUploadeder", SqlDbType.BigInt).Value = messageClass.UserIDUploadeder;
                    insertCommand.Parameters.Add("@SiteID", SqlDbType.BigInt).Value = siteClass.ID;
                    insertCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Stores new message to users
        /// </summary>
        /// <param name="messageClass">Message to users</param>
        /// <param name="usersToSendTo">Users</param>
        public static void StoreNewMessageToUsers(MessageClass messageClass , UserClass[] usersToSendTo)
        {
            // The two steps are not wrapped in a transaction. If a recipient insert fails, the
            // main message and any links made before the failure remain stored.
            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                dPOfficeConnection.Open();
                //use the standard statement
                long messageID = 0;
                using (SqlCommand insertCommand = new SqlCommand("StoreNewMessageMainMessage", dPOfficeConnection))
                {
                    insertCommand.CommandType = CommandType.StoredProcedure;
                    insertCommand.Parameters.Add("@Subject", SqlDbType.NVarChar).Value = messageClass.Subject;
                    insertCommand.Parameters.Add("@Body", SqlDbType.Image).Value = Encoding.UTF8.GetBytes(messageClass.Body);
                    insertCommand.Parameters.Add("@MessageType", SqlDbType.SmallInt).Value = (short)messageClass.MessageType;
                    insertCommand.Parameters.Add("@UserIDUploadeder", SqlDbType.BigInt).Value = messageClass.UserIDUploadeder;
                    // The procedure fills this output parameter with the new message's ID, and it
                    // can only be read after ExecuteNonQuery has run.
                    insertCommand.Parameters.Add("@MessageID", SqlDbType.BigInt).Direction = ParameterDirection.Output;
                    insertCommand.ExecuteNonQuery();
                    // If the procedure leaves the output null, Convert.ToInt64 on DBNull.Value
                    // throws InvalidCastException.
                    messageID = Convert.ToInt64(insertCommand.Parameters["@MessageID"].Value);
                }

                using (SqlCommand insertCommand = new SqlCommand("InsertMessageToUser", dPOfficeConnection))
                {
                    insertCommand.CommandType = CommandType.StoredProcedure;
                    insertCommand.Parameters.Add("@MessageID", SqlDbType.BigInt).Value = messageID;

                    //add a parameters
                    insertCommand.Parameters.Add("@UserID", SqlDbType.BigInt).Value = 0;

                    //send messages
                    for (int i = 0; i < usersToSendTo.Length; i++)
                    {
                        // The same command is reused, and only the user ID changes between
                        // executions. An empty array leaves a main message with no recipients, and
                        // a duplicate user is inserted again.
                        insertCommand.Parameters["@UserID"].Value = usersToSendTo[i].ID;
                        insertCommand.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Records one message as read for one user, using its own connection.
        /// </summary>
        public static void InsertReadMessage(long messageID, long userID)
        {
            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                dPOfficeConnection.Open();
                using (SqlCommand insertCommand = new SqlCommand("InsertReadMessage", dPOfficeConnection))
                {
                    insertCommand.CommandType = CommandType.StoredProcedure;
                    insertCommand.Parameters.Add("@MessageID", SqlDbType.BigInt).Value = messageID;
                    insertCommand.Parameters.Add("@UserID", SqlDbType.BigInt).Value = userID;
                    insertCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Stores new message to machine
        /// </summary>
        /// <param name="messageClass">Store this message</param>
        /// <param name="machinesToSendTo">To this list of machines</param>
        public static void StoreNewMessageToMachines(MessageClass messageClass, long[] machinesToSendTo)
        {
            // Follows the same two steps as StoreNewMessageToUsers, but links the message to raw
            // machine IDs instead of users.
            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                dPOfficeConnection.Open();
                //use the standard statement
                long messageID = 0;
                using (SqlCommand insertCommand = new SqlCommand("StoreNewMessageMainMessage", dPOfficeConnection))
                {
                    insertCommand.CommandType = CommandType.StoredProcedure;
                    insertCommand.Parameters.Add("@Subject", SqlDbType.NVarChar).Value = messageClass.Subject;
                    insertCommand.Parameters.Add("@Body", SqlDbType.Image).Value = Encoding.UTF8.GetBytes(messageClass.Body);
                    insertCommand.Parameters.Add("@MessageType", SqlDbType.SmallInt).Value = (short)messageClass.MessageType;
                    insertCommand.Parameters.Add("@UserIDUploadeder", SqlDbType.BigInt).Value = messageClass.UserIDUploadeder;
                    insertCommand.Parameters.Add("@MessageID", SqlDbType.BigInt).Direction = ParameterDirection.Output;
                    insertCommand.ExecuteNonQuery();
                    messageID = Convert.ToInt64(insertCommand.Parameters["@MessageID"].Value);
                }

                using (SqlCommand insertCommand = new SqlCommand("InsertMessageToMachine", dPOfficeConnection))
                {
                    insertCommand.CommandType = CommandType.StoredProcedure;
                    insertCommand.Parameters.Add("@MessageID", SqlDbType.BigInt).Value = messageID;

                    //add a parameters
                    insertCommand.Parameters.Add("@MachineID", SqlDbType.BigInt).Value = 0;

                    //send messages
                    for (int i = 0; i < machinesToSendTo.Length; i++)
                    {
                        // Each machine ID gets one execution. An empty array leaves the main
                        // message with no machine links.
                        insertCommand.Parameters["@MachineID"].Value = machinesToSendTo[i];
                        insertCommand.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Returns only the ID and subject of each message; the other fields are left as the
        /// constructor sets them.
        /// </summary>
        public static MessageClass[] GetMessageSubjectsForUser(UserClass userClass)
        {
            List<MessageClass> messageClassList = new List<MessageClass>();
            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                dPOfficeConnection.Open();
                using (SqlCommand selectCommand = new SqlCommand("GetAllSubjectMessagesForUser", dPOfficeConnection))
                {
                    selectCommand.CommandType = CommandType.StoredProcedure;
                    selectCommand.Parameters.Add("@UserID", SqlDbType.BigInt).Value = userClass.ID;
                    using (SqlDataReader reader = selectCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            MessageClass messageClass = new MessageClass(reader.GetInt64(0));
                            messageClass.Subject = reader.GetString(1);
                            messageClassList.Add(messageClass);
                        }
                    }
                }
            }
            return messageClassList.ToArray();
        }

        /// <summary>
        /// Same as GetMessageSubjectsForUser, but the procedure also receives a machine ID.
        /// </summary>
        public static MessageClass[] GetMessageSubjectsForUserAndMachines(UserClass userClass, long machineID)
        {
            List<MessageClass> messageClassList = new List<MessageClass>();
            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                dPOfficeConnection.Open();
                using (SqlCommand selectCommand = new SqlCommand("GetAllSubjectMessagesForUsersAndMachines", dPOfficeConnection))
                {
                    selectCommand.CommandType = CommandType.StoredProcedure;
                    selectCommand.Parameters.Add("@UserID", SqlDbType.BigInt).Value = userClass.ID;
                    selectCommand.Parameters.Add("@MachineID", SqlDbType.BigInt).Value = machineID;

                    using (SqlDataReader reader = selectCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            MessageClass messageClass = new MessageClass(reader.GetInt64(0));
                            messageClass.Subject = reader.GetString(1);
                            messageClassList.Add(messageClass);
                        }
                    }
                }
            }
            return messageClassList.ToArray();
        }

        /// <summary>
        /// If no row is returned, the result is the object made by the parameterless constructor.
        /// If several rows come back, the last one wins.
        /// </summary>
        public static MessageClass GetMessageFromID(long messageID)
        {
            MessageClass messageClass = new MessageClass();
            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                dPOfficeConnection.Open();
                using (SqlCommand selectCommand = new SqlCommand("GetMessageFromID", dPOfficeConnection))
                {
                    selectCommand.CommandType = CommandType.StoredProcedure;
                    selectCommand.Parameters.Add("@MessageID", SqlDbType.BigInt).Value = messageID;
                    using (SqlDataReader reader = selectCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            messageClass = new MessageClass(reader.GetInt64(0));
                            messageClass.Subject = reader.GetString(1);
                            // The reader is not sequential here, so the image at ordinal 2 can be
                            // read before the later columns. A fresh progress watcher and a count
                            // of 1 are passed because no caller tracks progress.
                            byte[] messageBody = SQLHelperMethods.ReadImageSQL(reader, 2, new ProgressbarHelper.ProgressWatcher(), 1);
                            messageClass.Body = Encoding.UTF8.GetString(messageBody, 0, messageBody.Length);
                            messageClass.MessageType = (TypeOfMessage)reader.GetInt16(3);
                            messageClass.UserIDUploadeder = reader.GetInt64(4);
                            messageClass.TimeSent = new TimeDP.DateTimeDP(reader.GetDateTime(5));
                            // Column 6 goes into NameOfUploader, whereas the list methods fill
                            // UserNameOfSender instead.
                            messageClass.NameOfUploader = reader.GetString(6);
                        }
                    }
                }
            }
            return messageClass;
        }

        /// <summary>
        /// Reads the same header columns as GetAllMessageForUser but changes no read status and
        /// leaves Read unset.
        /// </summary>
        public static MessageClass[] GetNewMessagesForUser(UserClass userClass)
        {
            List<MessageClass> messages = new List<MessageClass>();
            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                dPOfficeConnection.Open();

                using (SqlCommand selectCommand = new SqlCommand("GetNewMessagesForUser", dPOfficeConnection))
                {
                    selectCommand.CommandType = CommandType.StoredProcedure;
                    selectCommand.Parameters.Add("@UserID", SqlDbType.BigInt).Value = userClass.ID;
                    using (SqlDataReader reader = selectCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            MessageClass messageClass = new MessageClass(reader.GetInt64(0));
                            messageClass.Subject = reader.GetString(1);
                            messageClass.MessageType = (TypeOfMessage)reader.GetInt16(2);
                            messageClass.UserIDUploadeder = reader.GetInt64(3);
                            messageClass.TimeSent = new TimeDP.DateTimeDP(reader.GetDateTime(4));
                            messageClass.UserNameOfSender = reader.GetString(5);
                            messages.Add(messageClass);
                        }
                    }
                }
            }
            return messages.ToArray();
        }

        /// <summary>
        /// Same column mapping as GetNewMessagesForUser, filtered by user and machine, on the
        /// caller's open connection.
        /// </summary>
        public static MessageClass[] GetNewMessagesForUserAndMachines(UserClass userClass, long machineID, SqlConnection dPOfficeConnection)
        {
            List<MessageClass> messagesList = new List<MessageClass>();
            using (SqlCommand selectCommand = new SqlCommand("GetNewMessagesForUserAndMachine", dPOfficeConnection))
            {
                selectCommand.CommandType = CommandType.StoredProcedure;
                selectCommand.Parameters.Add("@UserID", SqlDbType.BigInt).Value = userClass.ID;
                selectCommand.Parameters.Add("@MachineID", SqlDbType.BigInt).Value = machineID;
                using (SqlDataReader reader = selectCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        MessageClass messageClass = new MessageClass(reader.GetInt64(0));
                        messageClass.Subject = reader.GetString(1);
                        messageClass.MessageType = (TypeOfMessage)reader.GetInt16(2);
                        messageClass.UserIDUploadeder = reader.GetInt64(3);
                        messageClass.TimeSent = new TimeDP.DateTimeDP(reader.GetDateTime(4));
                        messageClass.UserNameOfSender = reader.GetString(5);
                        messagesList.Add(messageClass);
                    }
                }
            }
            return messagesList.ToArray();
        }

        /// <summary>
        /// Runs the same procedure that GetAllMessageForUser calls internally, but on the caller's
        /// connection.
        /// </summary>
        public static void UserHasReadMessages(UserClass userClass , SqlConnection dPOfficeConnection)
        {
            using (SqlCommand cmd = new SqlCommand("UserHasReadMessages", dPOfficeConnection))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@UserID", SqlDbType.BigInt).Value = userClass.ID;
                cmd.ExecuteNonQuery();
            }
        }
    }
}
