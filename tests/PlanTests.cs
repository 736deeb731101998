/*
 * Exercises the plan and documentation operations of SiteOperations against a live database, with
 * a fresh company, user and site for every test instance. Each plan test writes bytes to a new
 * temp folder and uploads them through UploadPlan. UploadPlan reads the plan back through
 * GetAllPlans, so the test holds the ID and fields the database filled in. The tests then replace,
 * delete, comment on, export or check the plan for changes, and compare what comes back with the
 * bytes that went in. Documentation tests follow the same path through CreateDocumentation,
 * GetAllDocumentations, the byte reader, export and delete.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading;
using ClassDefinitions;
using Xunit;
using ZalriViaIOMethods;

namespace ZalriVia.DatabaseOperationsZalriViaCloud.Tests
{
    /// <summary>
    /// Plans and documentation files of a site.
    /// </summary>
    public class PlanTests
    {
        /// <summary>
        /// Set in the constructor, which xUnit runs again for every test, so no two tests share a
        /// user or site and each site starts with no plans or documentations.
        /// </summary>
        private readonly UserClass user;
        private readonly SiteClass site;

        /// <summary>
        /// The user and the site are made in the same company.
        /// </summary>
        public PlanTests()
        {
            CompanyClass company = TestData.NewCompany();
            user = TestData.NewUser(company.ID);
            site = TestData.NewSite(company.ID);
        }

        /// <summary>
        /// A new empty folder under the temp folder.
        /// </summary>
        internal static string NewFolder()
        {
            // The name from TestData.Unique keeps folders of different tests and runs apart, so
            // each can be treated as empty. CreateDirectory does nothing if the folder is already
            // there.
            string folder = Path.Combine(Path.GetTempPath(), TestData.Unique("PlanTests"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Uploads the bytes as a new plan of the site, as the office program does, and gives
        /// back the plan as GetAllPlans lists it.
        /// </summary>
        internal static PlanClass UploadPlan(SiteClass site, long userID, byte[] bytes, long folderStructureID = 0, long folderID = 0)
        {
            PlanClass plan = new PlanClass(site.ID, 0, userID);
            // The unique name is the only key used to find the plan again in the listing at the
            // end.
            plan.Name = TestData.Unique("Plan");
            plan.FileExtension = ".dxf";
            plan.FolderSetupID = folderStructureID;
            plan.FolderID = folderID;
            string file = Path.Combine(NewFolder(), plan.Name + plan.FileExtension);
            File.WriteAllBytes(file, bytes);
            // The four arrays are parallel, with one entry per plan: the plan, its source file and
            // two flags. The tests pass false as the first flag for a new plan and true when
            // re-sending a plan that is already stored.
            SiteOperations.UpdateAndInsertPlans(new[] { plan }, new[] { file }, new[] { false }, new[] { true }, userID);
            // The plan is re-read rather than returned as built, so ID, upload time, size and
            // uploader name come from the database. The second argument is true exactly when a
            // folder structure ID was given. Single throws if the name is not listed, or is listed
            // twice.
            return SiteOperations.GetAllPlans(site.ID, folderStructureID != 0).Single(p => p.Name == plan.Name);
        }

        /// <summary>
        /// Unlike UploadPlan, the caller chooses both folder and file name, so documentation names
        /// and export name clashes can be set up exactly.
        /// </summary>
        private string NewFile(string folder, string name, byte[] bytes)
        {
            string file = Path.Combine(folder, name);
            File.WriteAllBytes(file, bytes);
            return file;
        }

        [Fact]
        public void UploadedPlanIsListedAndReplacedPlanGivesNewBytes()
        {
            // Larger than one network packet and one read of the blob reader.
            byte[] bytes = new byte[300000];
            // A fixed seed gives the same bytes on every run, so a failure can be repeated.
            new Random(6).NextBytes(bytes);
            PlanClass plan = UploadPlan(site, user.ID, bytes);

            Assert.Equal(site.ID, plan.SiteID);
            Assert.Equal(".dxf", plan.FileExtension);
            Assert.Equal(user.Username, plan.UsernameOfUploader);
            Assert.False(plan.InFolderSystem);
            // Size is derived as bytes over 1024*1024: 300000 / 1048576 ≈ 0.286 MB, compared as an
            // exact double.
            Assert.Equal(300000.0 / 1048576, plan.SizeMegaBytes);
            Assert.Equal(bytes, SiteOperations.GetPlanFileByteArray(plan.ID, new ProgressbarHelper.ProgressWatcher()));

            byte[] newBytes = { 9, 8, 7 };
            string file = NewFile(NewFolder(), "new.dxf", newBytes);
            // Re-sending the listed plan with a new file and the first flag true must replace its
            // contents.
            SiteOperations.UpdateAndInsertPlans(new[] { plan }, new[] { file }, new[] { true }, new[] { true }, user.ID);

            Assert.Equal(newBytes, SiteOperations.GetPlanFileByteArray(plan.ID, new ProgressbarHelper.ProgressWatcher()));
            // Single also shows the replacement kept the same ID and added no second row.
            Assert.Single(SiteOperations.GetAllPlans(site.ID, false), p => p.ID == plan.ID);
        }

        [Fact]
        public void PlanInFolderIsListedWithItsFolder()
        {
            // 77 and 3 go in as the folder structure ID and folder ID; the test itself creates no
            // folder structure or folder for them.
            PlanClass plan = UploadPlan(site, user.ID, new byte[] { 5 }, 77, 3);

            Assert.True(plan.InFolderSystem);
            Assert.Equal(77, plan.FolderSetupID);
            Assert.Equal(3, plan.FolderID);
            using (SqlConnection connection = TestData.OpenConnection())
            {
                // GetFolderID works on a connection the caller opens and disposes, unlike the
                // listing calls, which take none.
                Assert.Equal(3, SiteOperations.GetFolderID(plan.ID, connection));
            }
        }

        [Fact]
        public void DeletingSeveralPlansRemovesEach()
        {
            PlanClass first = UploadPlan(site, user.ID, new byte[] { 1 });
            PlanClass second = UploadPlan(site, user.ID, new byte[] { 2 });
            PlanClass kept = UploadPlan(site, user.ID, new byte[] { 3 });

            // Two plans go in one call; the third, left out, shows the delete removes only the
            // plans given.
            SiteOperations.DeletePlan(new[] { first, second });

            // Comparing with a one-element array also shows the site holds no other plan, which
            // holds because each test has its own site.
            Assert.Equal(new[] { kept.ID }, SiteOperations.GetAllPlans(site.ID, false).Select(p => p.ID));
        }

        [Fact]
        public void CommentToPlanIsStoredAndReplaced()
        {
            PlanClass plan = UploadPlan(site, user.ID, new byte[] { 1 });

            SiteOperations.StoreCommentsToPlanClass(plan.ID, "Subject", "Body");
            // Storing twice checks that the second comment replaces the first;
            // GetCommentsToPlanFile then fills plan.Comment through ref.
            SiteOperations.StoreCommentsToPlanClass(plan.ID, "New subject", "New body");
            SiteOperations.GetCommentsToPlanFile(ref plan);

            Assert.Equal("New subject", plan.Comment.Subject);
            Assert.Equal("New body", plan.Comment.Body);
        }

        [Fact]
        public void ExportedPlansHoldTheirBytes()
        {
            PlanClass first = UploadPlan(site, user.ID, new byte[] { 1, 1 });
            PlanClass second = UploadPlan(site, user.ID, new byte[] { 2, 2, 2 });
            string folder = NewFolder();

            // The plans are handed in the reverse of upload order, so each file's contents must
            // follow its plan and not its list position.
            SiteOperations.ExportPlan(new[] { second, first }, folder, new ProgressbarHelper.ProgressWatcher());

            Assert.Equal(new byte[] { 1, 1 }, File.ReadAllBytes(Path.Combine(folder, first.Name + ".dxf")));
            Assert.Equal(new byte[] { 2, 2, 2 }, File.ReadAllBytes(Path.Combine(folder, second.Name + ".dxf")));
        }

        [Fact]
        public void ExportNeverWritesOutsideTheFolder()
        {
            PlanClass plan = UploadPlan(site, user.ID, new byte[] { 1 });
            string name = plan.Name;
            // Joined to the target folder, a name that starts with a parent-folder step would
            // point to the folder's parent.
            plan.Name = @"..\" + name;
            string file = NewFile(NewFolder(), "escape.dxf", new byte[] { 6 });
            // Re-sending the plan as an update stores the changed name, so ExportPlan works with
            // it.
            SiteOperations.UpdateAndInsertPlans(new[] { plan }, new[] { file }, new[] { true }, new[] { true }, user.ID);
            string folder = NewFolder();

            Assert.Throws<ArgumentException>(() => SiteOperations.ExportPlan(new[] { plan }, folder, new ProgressbarHelper.ProgressWatcher()));

            // Both sides are checked: no file appeared beside the target folder under the old
            // name, and the target folder stayed empty after the throw.
            Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(folder), name + ".dxf")));
            Assert.Empty(Directory.GetFileSystemEntries(folder));
        }

        [Fact]
        public void ChangedAndDeletedPlansAreReportedUpdated()
        {
            PlanClass plan = UploadPlan(site, user.ID, new byte[] { 1 });
            // The listed upload time is the baseline, and an unchanged plan must not count as
            // updated against it.
            DateTime uploaded = plan.TimeUploaded.UtcDateTime;
            // IsThereAnUpdatedPlan sets siteID through ref; starting at 0 lets the test see it
            // become the plan's site.
            long siteID = 0;
            bool deleted;
            using (SqlConnection connection = TestData.OpenConnection())
            {
                Assert.False(SiteOperations.IsThereAnUpdatedPlan(plan.ID, uploaded, ref siteID, connection, out deleted));
                Assert.False(deleted);
                Assert.Equal(site.ID, siteID);

                // Stored times are kept to the second or finer: a change one second later is later.
                Thread.Sleep(1100);
                string file = NewFile(NewFolder(), "changed.dxf", new byte[] { 2 });
                SiteOperations.UpdateAndInsertPlans(new[] { plan }, new[] { file }, new[] { true }, new[] { true }, user.ID);
                Assert.True(SiteOperations.IsThereAnUpdatedPlan(plan.ID, uploaded, ref siteID, connection, out deleted));
                Assert.False(deleted);

                SiteOperations.DeletePlan(new[] { plan });
                // After deletion the plan is reported as deleted and updated, even against the
                // current time.
                Assert.True(SiteOperations.IsThereAnUpdatedPlan(plan.ID, DateTime.UtcNow, ref siteID, connection, out deleted));
                Assert.True(deleted);
            }
        }

        [Fact]
        public void DocumentationsAreStoredListedAndDeleted()
        {
            string folder = NewFolder();
            string first = NewFile(folder, "first.pdf", new byte[] { 1, 2 });
            string second = NewFile(folder, "second.txt", new byte[] { 3 });
            string third = NewFile(folder, "third.txt", new byte[] { 4 });

            SiteOperations.CreateDocumentation(new[] { first, second, third }, site, user);
            // Sorting by name fixes the order that the later asserts index into.
            DocumentationClass[] documentations = SiteOperations.GetAllDocumentations(site.ID).OrderBy(d => d.Name).ToArray();

            Assert.Equal(new[] { "first.pdf", "second.txt", "third.txt" }, documentations.Select(d => d.Name));
            Assert.Equal(".pdf", documentations[0].FileExtension);
            Assert.Equal(user.Username, documentations[0].UserNameOfUploader);
            Assert.Equal(site.ID, documentations[0].SiteID);
            string[] names;
            // The names come back parallel to the byte arrays and in the order of the
            // documentations handed in, here the sorted order.
            byte[][] bytes = SiteOperations.GetDocumentationsByteArrayArray(documentations, out names, new ProgressbarHelper.ProgressWatcher());
            Assert.Equal(new[] { "first.pdf", "second.txt", "third.txt" }, names);
            Assert.Equal(new byte[] { 1, 2 }, bytes[0]);
            Assert.Equal(new byte[] { 4 }, bytes[2]);

            // Deleting the first and third must leave only the middle one.
            SiteOperations.DeleteDocumentation(new[] { documentations[0], documentations[2] });

            Assert.Equal(new[] { "second.txt" }, SiteOperations.GetAllDocumentations(site.ID).Select(d => d.Name));
        }

        [Fact]
        public void ExportingDocumentationWithAnExistingNameOverwritesNothing()
        {
            // The stored document and the file already in the export folder share the name
            // report.pdf but differ in bytes.
            string file = NewFile(NewFolder(), "report.pdf", new byte[] { 7, 7 });
            SiteOperations.CreateDocumentation(new[] { file }, site, user);
            string folder = NewFolder();
            string existing = NewFile(folder, "report.pdf", new byte[] { 1 });

            // Two exports into the same folder: the first must take report (1).pdf and the second
            // report (2).pdf, because both earlier names are then in use.
            SiteOperations.ExportDocumentation(SiteOperations.GetAllDocumentations(site.ID), folder, new ProgressbarHelper.ProgressWatcher());
            SiteOperations.ExportDocumentation(SiteOperations.GetAllDocumentations(site.ID), folder, new ProgressbarHelper.ProgressWatcher());

            Assert.Equal(new byte[] { 1 }, File.ReadAllBytes(existing));
            // An ordinal sort puts "report (1).pdf" before "report.pdf" because a space (0x20)
            // sorts below '.' (0x2E).
            Assert.Equal(new[] { "report (1).pdf", "report (2).pdf", "report.pdf" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
            // The numbered copy holds the stored document's bytes, and the existing file is left
            // as it was.
            Assert.Equal(new byte[] { 7, 7 }, File.ReadAllBytes(Path.Combine(folder, "report (2).pdf")));
        }
    }
}
