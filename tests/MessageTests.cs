/*
 * Tests messages to users, machines and sites, dealer news, feature requests and manuals through
 * their Operations classes against the database. Each test makes its own companies and users.
 * Subjects carry a unique part, so Find can pick a test's message out of lists that also hold
 * other tests' rows. Attachments and manuals are first written as files in a temporary folder,
 * which the constructor creates and Dispose deletes. xUnit makes a new instance for each test, so
 * this happens once per test. Unread counts are compared with a count taken beforehand, not with
 * fixed numbers.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using ClassDefinitions;
using Xunit;
using ZalriViaIOMethods;

namespace ZalriVia.DatabaseOperationsZalriViaCloud.Tests
{
    /// <summary>
    /// Messages, dealer news, feature requests and manuals. One class, so its tests run one
    /// after another: unread counts include program updates, which reach every user.
    /// </summary>
    public class MessageTests : IDisposable
    {
        /// <summary>
        /// Each instance gets its own folder name under the temp path, so tests never share files.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), TestData.Unique("MessageTests"));

        public MessageTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // Deleting recursively also removes the attachment files and the export subfolder the
            // tests wrote.
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// A unique subject lets Find locate the message. The body's non-ASCII letters and GUID
        /// check that text is stored and read back unchanged.
        /// </summary>
        private static MessageClass NewMessage(UserClass sender)
        {
            MessageClass message = new MessageClass();
            message.Subject = TestData.Unique("Subject");
            message.Body = "Body åäö " + Guid.NewGuid();
            message.MessageType = TypeOfMessage.Normal;
            message.UserIDUploadeder = sender.ID;
            return message;
        }

        /// <summary>
        /// SingleOrDefault gives null when the subject is absent, which tests use to prove a
        /// message did not reach someone; it throws if the subject appears twice.
        /// </summary>
        private static MessageClass Find(MessageClass[] messages, string subject)
        {
            return messages.SingleOrDefault(m => m.Subject == subject);
        }

        /// <summary>
        /// Writes the files in the test's own folder and returns their paths.
        /// </summary>
        private List<string> WriteFiles(params KeyValuePair<string, byte[]>[] files)
        {
            List<string> paths = new List<string>();
            foreach (KeyValuePair<string, byte[]> file in files)
            {
                paths.Add(Path.Combine(folder, file.Key));
                // Last is the path just added, so each file is written where its returned path
                // points.
                File.WriteAllBytes(paths.Last(), file.Value);
            }
            return paths;
        }

        private static byte[] RandomBytes(int length)
        {
            byte[] bytes = new byte[length];
            // A new Random per call is enough here, since the bytes only need to differ between
            // attachments.
            new Random().NextBytes(bytes);
            return bytes;
        }

        [Fact]
        public void StoreNewMessageToUsers_ReachesThoseUsersAndNotOthers()
        {
            long companyID = TestData.NewCompany().ID;
            UserClass sender = TestData.NewUser(companyID);
            UserClass first = TestData.NewUser(companyID);
            UserClass second = TestData.NewUser(companyID);
            UserClass other = TestData.NewUser(companyID);
            MessageClass message = NewMessage(sender);

            MessageOperations.StoreNewMessageToUsers(message, new[] { first, second });

            Assert.NotNull(Find(MessageOperations.GetMessageSubjectsForUser(first), message.Subject));
            MessageClass listed = Find(MessageOperations.GetMessageSubjectsForUser(second), message.Subject);
            Assert.NotNull(listed);
            // other is in the same company, so the message reaches only the listed users, not the
            // whole company.
            Assert.Null(Find(MessageOperations.GetMessageSubjectsForUser(other), message.Subject));

            // The subject list carries the ID, and the full message with its body is read by that
            // ID.
            MessageClass stored = MessageOperations.GetMessageFromID(listed.ID);
            Assert.Equal(message.Subject, stored.Subject);
            Assert.Equal(message.Body, stored.Body);
            Assert.Equal(TypeOfMessage.Normal, stored.MessageType);
            Assert.Equal(sender.ID, stored.UserIDUploadeder);
            Assert.Equal(sender.Username, stored.NameOfUploader);
        }

        [Fact]
        public void UnreadCount_FallsAfterTheUserHasReadTheMessages()
        {
            long companyID = TestData.NewCompany().ID;
            UserClass sender = TestData.NewUser(companyID);
            UserClass user = TestData.NewUser(companyID);
            MessageClass first = NewMessage(sender);
            MessageClass second = NewMessage(sender);
            // Taken first, because the count may already include messages from other tests.
            int before = MessageOperations.GetNumberOfNewMessagesForUsers(user);

            MessageOperations.StoreNewMessageToUsers(first, new[] { user });
            MessageOperations.StoreNewMessageToUsers(second, new[] { user });
            Assert.Equal(before + 2, MessageOperations.GetNumberOfNewMessagesForUsers(user));
            MessageClass[] unread = MessageOperations.GetNewMessagesForUser(user);
            Assert.Equal(sender.Username, Find(unread, second.Subject).UserNameOfSender);

            // Marking one message read drops the count by one and removes that message from the
            // unread list.
            MessageOperations.InsertReadMessage(Find(unread, first.Subject).ID, user.ID);
            Assert.Equal(before + 1, MessageOperations.GetNumberOfNewMessagesForUsers(user));
            Assert.Null(Find(MessageOperations.GetNewMessagesForUser(user), first.Subject));

            using (SqlConnection connection = TestData.OpenConnection())
            {
                // UserHasReadMessages marks all of the user's messages read, so the count falls to
                // 0, not just back to before.
                MessageOperations.UserHasReadMessages(user, connection);
            }
            Assert.Equal(0, MessageOperations.GetNumberOfNewMessagesForUsers(user));
            MessageClass[] all = MessageOperations.GetAllMessageForUser(user);
            Assert.True(Find(all, first.Subject).Read);
            Assert.True(Find(all, second.Subject).Read);
        }

        [Fact]
        public void StoreNewMessageToMachines_IsListedForThatMachine()
        {
            long companyID = TestData.NewCompany().ID;
            UserClass sender = TestData.NewUser(companyID);
            UserClass user = TestData.NewUser(companyID);
            // The random ID runs from 1,000,000,000 to 1,999,999,999 to keep this machine apart
            // from other runs; machineID + 1 stands for a machine that got nothing.
            long machineID = 1000000000L + new Random().Next(1000000000);
            MessageClass message = NewMessage(sender);

            MessageOperations.StoreNewMessageToMachines(message, new[] { machineID });

            Assert.NotNull(Find(MessageOperations.GetMessageSubjectsForUserAndMachines(user, machineID), message.Subject));
            Assert.Null(Find(MessageOperations.GetMessageSubjectsForUserAndMachines(user, machineID + 1), message.Subject));
            // Without a machine ID, the user's own list does not show machine messages.
            Assert.Null(Find(MessageOperations.GetMessageSubjectsForUser(user), message.Subject));
            using (SqlConnection connection = TestData.OpenConnection())
            {
                int before = MessageOperations.GetNumberOfNewMessagesForUsersAndMachines(user, machineID, connection);
                MessageClass listed = Find(MessageOperations.GetNewMessagesForUserAndMachines(user, machineID, connection), message.Subject);
                Assert.Equal(sender.ID, listed.UserIDUploadeder);

                // The listed message comes without its body, and AddBodyToMessage fills it in
                // place through ref.
                MessageOperations.AddBodyToMessage(ref listed, new ProgressbarHelper.ProgressWatcher(), connection);
                Assert.Equal(message.Body, listed.Body);

                MessageOperations.InsertReadMessage(listed.ID, user.ID);
                // Reading the message as this user lowers the machine's unread count by one.
                Assert.Equal(before - 1, MessageOperations.GetNumberOfNewMessagesForUsersAndMachines(user, machineID, connection));
            }
        }

        [Fact]
        public void StoreNewMessageToSite_ReachesTheUsersOnTheSite()
        {
            long companyID = TestData.NewCompany().ID;
            UserClass sender = TestData.NewUser(companyID);
            UserClass worker = TestData.NewUser(companyID);
            UserClass other = TestData.NewUser(companyID);
            SiteClass site = TestData.NewSite(companyID);
            // Only worker is put on the site, so the site message reaches that user and not other
            // from the same company.
            SiteOperations.SetUsersForSite(new[] { worker }, site.ID);
            MessageClass message = NewMessage(sender);

            MessageOperations.StoreNewMessageToSite(message, site);

            Assert.NotNull(Find(MessageOperations.GetMessageSubjectsForUser(worker), message.Subject));
            Assert.Null(Find(MessageOperations.GetMessageSubjectsForUser(other), message.Subject));
        }

        [Fact]
        public void StoreNewMessage_ProgramUpdateReachesEveryUser()
        {
            UserClass sender = TestData.NewUser(TestData.NewCompany().ID);
            MessageClass update = NewMessage(sender);
            update.MessageType = TypeOfMessage.ProgramUpdate;

            MessageOperations.StoreNewMessage(update);

            // The reader is a new user in a new company, so finding the update shows it reaches
            // users who were never named as recipients.
            MessageClass listed = Find(MessageOperations.GetAllMessageForUser(TestData.NewUser(TestData.NewCompany().ID)), update.Subject);
            Assert.Equal(TypeOfMessage.ProgramUpdate, listed.MessageType);
            Assert.Equal(sender.Username, listed.UserNameOfSender);
        }

        [Fact]
        public void InsertNews_AttachmentsComeBackByNameWithTheirBytes()
        {
            long companyID = TestData.NewCompany().ID;
            UserClass uploader = TestData.NewUser(companyID);
            // The reader is in another company, yet still gets the news.
            UserClass reader = TestData.NewUser(TestData.NewCompany().ID);
            byte[] text = RandomBytes(1000);
            // The two sizes, 1,000 and 200,000 bytes, differ widely, and each attachment is
            // checked against its own bytes.
            byte[] picture = RandomBytes(200000);
            NewsClass news = new NewsClass(0);
            news.Subject = TestData.Unique("News");
            news.Body = "News text åäö";
            int unread = NewsOperations.GetNumberOfNewNewsForUsers(reader);

            NewsOperations.InsertNews(news, WriteFiles(new KeyValuePair<string, byte[]>("notes.txt", text),
                new KeyValuePair<string, byte[]>("picture.png", picture)), uploader.ID);

            Assert.Equal(unread + 1, NewsOperations.GetNumberOfNewNewsForUsers(reader));
            NewsClass stored = NewsOperations.GetAllDealerNewsForUser(reader).Single(n => n.Subject == news.Subject);
            Assert.Equal(uploader.ID, stored.UserIDUploadeder);
            Assert.Equal(uploader.Username, stored.UsernameOfUploader);
            // Attachments holds the number of files, here 2.
            Assert.Equal(2, stored.Attachments);
            Assert.False(stored.Read);
            Assert.Equal(new[] { "notes.txt", "picture.png" }, NewsOperations.GetAttachmentNames(stored));
            Assert.Equal(text, NewsOperations.GetAttachmentData(stored, "notes.txt"));
            Assert.Equal(picture, NewsOperations.GetAttachmentData(stored, "picture.png"));

            using (SqlConnection connection = TestData.OpenConnection())
            {
                // Fetching the body for the reader also marks the news read: the count returns to
                // its earlier value and Read becomes true.
                NewsOperations.AddBodyToNews(ref stored, reader, connection);
            }
            Assert.Equal(news.Body, stored.Body);
            Assert.Equal(unread, NewsOperations.GetNumberOfNewNewsForUsers(reader));
            Assert.True(NewsOperations.GetAllDealerNewsForUser(reader).Single(n => n.Subject == news.Subject).Read);
        }

        [Fact]
        public void InsertFeatures_AttachmentsComeBackByNameWithTheirBytes()
        {
            long companyID = TestData.NewCompany().ID;
            UserClass uploader = TestData.NewUser(companyID);
            UserClass colleague = TestData.NewUser(companyID);
            byte[] sketch = RandomBytes(100000);
            FeaturesClass feature = new FeaturesClass(0);
            feature.Subject = TestData.Unique("Feature");
            feature.Body = "Please add åäö";

            // InsertFeatures returns the new ID, which is used to find the request in the
            // colleague's list.
            long id = FeaturesOperations.InsertFeatures(feature, WriteFiles(new KeyValuePair<string, byte[]>("sketch.png", sketch)), uploader.ID);

            // A colleague in the uploader's company sees the request.
            FeaturesClass listed = FeaturesOperations.GetAllDealerFeaturesForUser(colleague).Single(f => f.ID == id);
            Assert.Equal(feature.Subject, listed.Subject);
            Assert.Equal(uploader.ID, listed.UserIDUploadeder);
            Assert.Equal(uploader.Username, listed.UsernameOfUploader);
            Assert.Equal(1, listed.Attachments);
            // The administrator (user 1) gets every request.
            Assert.Contains(FeaturesOperations.GetAllDealerFeaturesForUser(new UserClass(0, 1)), f => f.ID == id);
            Assert.Equal(new[] { "sketch.png" }, FeaturesOperations.GetAttachmentNames(listed));
            Assert.Equal(sketch, FeaturesOperations.GetAttachmentData(listed, "sketch.png"));

            using (SqlConnection connection = TestData.OpenConnection())
            {
                // As with news, the body is loaded only on request.
                FeaturesOperations.AddBodyToFeatures(ref listed, colleague, connection);
            }
            Assert.Equal(feature.Body, listed.Body);
        }

        [Fact]
        public void ExportManuals_WritesTheStoredBytes()
        {
            UserClass uploader = TestData.NewUser(TestData.NewCompany().ID);
            byte[] bytes = RandomBytes(300000);
            string path = WriteFiles(new KeyValuePair<string, byte[]>("manual.pdf", bytes))[0];
            ManualClass manual = new ManualClass();
            manual.FileName = TestData.Unique("Manual");
            manual.FileType = ".pdf";
            manual.CultureName = "sv-SE";
            manual.ManualType = ManualClass.TypeOfManual.QuickGuide;
            manual.ZalriViaProductType = ManualClass.ProductType.ZalriViaMachineControl;
            manual.UserIDOfUploader = uploader.ID;

            // The manual's bytes are read from the file at path and stored along with its details.
            ManualOperations.StoreManual(manual, path);

            ManualClass stored = ManualOperations.GetAllManuals().Single(m => m.FileName == manual.FileName);
            Assert.Equal(".pdf", stored.FileType);
            Assert.Equal("sv-SE", stored.CultureName);
            Assert.Equal(ManualClass.TypeOfManual.QuickGuide, stored.ManualType);
            Assert.Equal(ManualClass.ProductType.ZalriViaMachineControl, stored.ZalriViaProductType);
            Assert.Equal(uploader.ID, stored.UserIDOfUploader);

            string exportFolder = Path.Combine(folder, "export");
            // The export folder is made first, since the export writes into it.
            Directory.CreateDirectory(exportFolder);
            ManualOperations.ExportManuals(exportFolder, new[] { stored }, new ProgressbarHelper.ProgressWatcher());
            // The export names the file from FileName and FileType, which gives FileName.pdf here.
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(exportFolder, manual.FileName + ".pdf")));
        }

        [Fact]
        public void CanUserAddManual_OnlyTheAdministrator()
        {
            Assert.True(ManualOperations.CanUserAddManual(new UserClass(0, 1)));
            // A new ordinary user is refused.
            Assert.False(ManualOperations.CanUserAddManual(TestData.NewUser(TestData.NewCompany().ID)));
        }
    }
}
