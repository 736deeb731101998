/*
 * Exercises the storage, deletion and export of a company's folder structure through
 * SiteOperations against the database. xUnit builds a new instance for every test, so the
 * constructor saves a fresh four-folder structure for a new company and user each time, and a test
 * may change it freely. Stored reloads that structure by the ID the save assigned. Folders
 * flattens a structure into sorted text, so a whole tree is compared in one assertion. Plans are
 * placed in folders through PlanTests.UploadPlan, and exports go to a folder from
 * PlanTests.NewFolder.
 */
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
    /// Folder structures of a company and the export of folders with their plans.
    /// </summary>
    public class FolderTests
    {
        private readonly CompanyClass company;
        private readonly UserClass user;
        // Top (1) holds Sub (2), which holds Leaf (3); Other (4) is a second top folder.
        private readonly FolderStructureClass structure;

        public FolderTests()
        {
            company = TestData.NewCompany();
            user = TestData.NewUser(company.ID);
            structure = new FolderStructureClass(0);
            structure.Name = TestData.Unique("Structure");
            structure.UserIdChanged = user.ID;
            // Folder IDs and parent IDs are set by hand, with 0 marking a top folder, so the
            // expected strings in the tests can name them directly.
            structure.Folders.Add(Folder(1, "Top", 0));
            structure.Folders.Add(Folder(2, "Sub", 1));
            structure.Folders.Add(Folder(3, "Leaf", 2));
            structure.Folders.Add(Folder(4, "Other", 0));
            // The save must give the structure a nonzero ID, which Stored and the plan uploads
            // depend on; the first test checks it.
            SiteOperations.SaveNewFolderStruct(structure, company.ID);
        }

        /// <summary>
        /// Builds one folder entry under the given parent; nothing is stored until the structure or
        /// StoreNewFolder is saved.
        /// </summary>
        private static FolderStructureClass.FolderStructure Folder(long id, string name, long parentID)
        {
            return new FolderStructureClass.FolderStructure { ID = id, Name = name, ParentID = parentID };
        }

        /// <summary>
        /// Reads the structure back on a new connection, so assertions see what the database holds
        /// rather than the in-memory object.
        /// </summary>
        private FolderStructureClass Stored()
        {
            using (SqlConnection connection = TestData.OpenConnection())
            {
                return SiteOperations.GetFolderStructureFromID(structure.ID, connection);
            }
        }

        /// <summary>
        /// Writes each folder as ID:Name:ParentID, sorted by ID and joined by spaces; for the
        /// constructor's tree that gives "1:Top:0 2:Sub:1 3:Leaf:2 4:Other:0", whatever order the
        /// rows come back in.
        /// </summary>
        private static string Folders(FolderStructureClass folderStructure)
        {
            return string.Join(" ", folderStructure.Folders.OrderBy(f => f.ID).Select(f => f.ID + ":" + f.Name + ":" + f.ParentID));
        }

        [Fact]
        public void SavedStructureComesBackWithItsFoldersAndParents()
        {
            FolderStructureClass stored = Stored();

            Assert.NotEqual(0, structure.ID);
            Assert.Equal(structure.Name, stored.Name);
            Assert.Equal(company.ID, stored.CompanyID);
            Assert.Equal(user.ID, stored.UserIdChanged);
            Assert.Equal(user.Username, stored.UserNameChanged);
            Assert.Equal("1:Top:0 2:Sub:1 3:Leaf:2 4:Other:0", Folders(stored));

            // Single holds because the company is new to this test, so its only structure is the
            // one the constructor saved.
            FolderStructureClass listed = SiteOperations.GetAllFolderStructures(company.ID).Single();
            Assert.Equal(structure.ID, listed.ID);
            Assert.Equal(Folders(stored), Folders(listed));
        }

        [Fact]
        public void StoredNewFolderIsAddedToTheStructure()
        {
            // Folder 5 hangs under Other (4), and the expected string shows it appended with that
            // parent.
            SiteOperations.StoreNewFolder(structure, Folder(5, "New", 4));

            Assert.Equal("1:Top:0 2:Sub:1 3:Leaf:2 4:Other:0 5:New:4", Folders(Stored()));
        }

        [Fact]
        public void DeletingAFolderRemovesItsSubFolders()
        {
            // The list starts with folder 2 itself, and GetIdsOfSubFolders adds to it through ref;
            // the expected result loses both Sub and its child Leaf but keeps Top and Other.
            List<long> ids = new List<long> { 2 };
            structure.GetIdsOfSubFolders(2, ref ids);

            SiteOperations.DeleteFolderAndSubFolder(structure, ids.ToArray());

            Assert.Equal("1:Top:0 4:Other:0", Folders(Stored()));
        }

        [Fact]
        public void FolderUsedByASitesPlansNamesThatSite()
        {
            SiteClass site = TestData.NewSite(company.ID);
            // The plan goes into Leaf (3); asking about Top (1) must find the site through Sub,
            // while Other (4) holds no plans.
            PlanTests.UploadPlan(site, user.ID, new byte[] { 1 }, structure.ID, 3);

            Assert.Equal(new[] { site.Name }, SiteOperations.GetSiteNamesWhereFolderOrSubFoldersIsUsed(1, structure));
            Assert.Empty(SiteOperations.GetSiteNamesWhereFolderOrSubFoldersIsUsed(4, structure));
        }

        [Fact]
        public void ExportedStructurePutsEachPlanInItsFolder()
        {
            SiteClass site = TestData.NewSite(company.ID);
            PlanClass inLeaf = PlanTests.UploadPlan(site, user.ID, new byte[] { 1, 2 }, structure.ID, 3);
            PlanClass inTop = PlanTests.UploadPlan(site, user.ID, new byte[] { 3 }, structure.ID, 1);
            string folder = PlanTests.NewFolder();

            // Each plan lands below a site-named folder, on the path of its folder's ancestors:
            // the Leaf plan in Top/Sub/Leaf, the Top plan in Top. Other still gets a directory
            // though it holds no plan.
            SiteOperations.ExportWholeFolderStructure(structure, new[] { inLeaf, inTop }, new ProgressbarHelper.ProgressWatcher(), folder, site);

            string siteFolder = Path.Combine(folder, site.Name);
            Assert.Equal(new byte[] { 1, 2 }, File.ReadAllBytes(Path.Combine(siteFolder, "Top", "Sub", "Leaf", inLeaf.Name + ".dxf")));
            Assert.Equal(new byte[] { 3 }, File.ReadAllBytes(Path.Combine(siteFolder, "Top", inTop.Name + ".dxf")));
            Assert.True(Directory.Exists(Path.Combine(siteFolder, "Other")));
        }

        [Fact]
        public void ExportedFolderPutsItsPlansBelowIt()
        {
            SiteClass site = TestData.NewSite(company.ID);
            PlanClass inLeaf = PlanTests.UploadPlan(site, user.ID, new byte[] { 4, 5 }, structure.ID, 3);
            // Uploaded without a structure or folder, this plan is passed as a top-level plan and
            // is written straight into the export folder.
            PlanClass topLevel = PlanTests.UploadPlan(site, user.ID, new byte[] { 6 });
            string folder = PlanTests.NewFolder();
            // Empty (5) is added only in memory, under Sub, to show that a folder without plans is
            // still exported as a directory.
            structure.Folders.Add(Folder(5, "Empty", 2));

            // Folders[1] is Sub, so the export is rooted at Sub, not Top: paths start at Sub, and
            // neither Top nor Other is created.
            SiteOperations.ExportFolderAndPlans(new[] { inLeaf }, new[] { topLevel }, new[] { structure.Folders[1] }, structure, folder, new ProgressbarHelper.ProgressWatcher());

            Assert.Equal(new byte[] { 4, 5 }, File.ReadAllBytes(Path.Combine(folder, "Sub", "Leaf", inLeaf.Name + ".dxf")));
            Assert.Equal(new byte[] { 6 }, File.ReadAllBytes(Path.Combine(folder, topLevel.Name + ".dxf")));
            // Each directory is cut to its path below the export folder, the +1 dropping the
            // separator, and sorted ordinally, so exactly Sub, Sub/Empty and Sub/Leaf must exist.
            Assert.Equal(new[] { "Sub", Path.Combine("Sub", "Empty"), Path.Combine("Sub", "Leaf") },
                Directory.GetDirectories(folder, "*", SearchOption.AllDirectories).Select(d => d.Substring(folder.Length + 1)).OrderBy(d => d, System.StringComparer.Ordinal));
        }
    }
}
