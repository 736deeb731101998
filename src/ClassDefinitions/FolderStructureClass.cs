using System.Collections.Generic;
using System.Text;
using ZalriViaTimeAndPlace.TimeDP;

namespace ClassDefinitions
{
    /// <summary>
    /// A company's tree of folders that plans can be placed in. A folder whose ParentID is not
    /// the ID of another folder of the structure is a top folder.
    /// </summary>
    public class FolderStructureClass
    {
        /// <summary>
        /// One folder of the structure.
        /// </summary>
        public class FolderStructure
        {
            public long ID { get; set; }
            public string Name { get; set; }
            public long ParentID { get; set; }
        }

        public FolderStructureClass(long id)
        {
            ID = id;
            Folders = new List<FolderStructure>();
        }

        public long ID { get; set; }
        public string Name { get; set; }
        public long CompanyID { get; set; }
        public long UserIdChanged { get; set; }
        public string UserNameChanged { get; set; }
        public DateTimeDP LastChanged { get; set; }
        public List<FolderStructure> Folders { get; set; }

        /// <summary>
        /// Adds the IDs of all folders below folderID (children before grandchildren of the
        /// same branch, depth first) to ids.
        /// </summary>
        public void GetIdsOfSubFolders(long folderID, ref List<long> ids)
        {
            foreach (FolderStructure folder in Folders)
            {
                if (folder.ParentID == folderID && folder.ID != folderID)
                {
                    ids.Add(folder.ID);
                    GetIdsOfSubFolders(folder.ID, ref ids);
                }
            }
        }

        /// <summary>
        /// The path of the folder from its top folder, each name followed by a backslash, for
        /// example "Top\Sub\".
        /// </summary>
        public string GetPathWhenExportingFolder(long folderID)
        {
            return GetPathWhenExportingOneFolder(folderID, -1);
        }

        /// <summary>
        /// The path of the folder from topFolderID (included) down, each name followed by a
        /// backslash.
        /// </summary>
        public string GetPathWhenExportingOneFolder(long folderID, long topFolderID)
        {
            List<string> names = new List<string>();
            FolderStructure folder = Find(folderID);
            while (folder != null && names.Count <= Folders.Count)
            {
                names.Insert(0, folder.Name);
                if (folder.ID == topFolderID)
                {
                    break;
                }
                folder = Find(folder.ParentID);
            }
            StringBuilder path = new StringBuilder();
            foreach (string name in names)
            {
                path.Append(name);
                path.Append('\\');
            }
            return path.ToString();
        }

        /// <summary>
        /// The highest folder among folders that folderID is in or below; folderID itself when
        /// none of its parents is among them.
        /// </summary>
        public long GetTopFolderID(long folderID, FolderStructure[] folders)
        {
            long topFolderID = folderID;
            FolderStructure folder = Find(folderID);
            int steps = 0;
            while (folder != null && steps <= Folders.Count)
            {
                foreach (FolderStructure chosen in folders)
                {
                    if (chosen.ID == folder.ID)
                    {
                        topFolderID = folder.ID;
                    }
                }
                folder = Find(folder.ParentID);
                steps++;
            }
            return topFolderID;
        }

        private FolderStructure Find(long folderID)
        {
            foreach (FolderStructure folder in Folders)
            {
                if (folder.ID == folderID)
                {
                    return folder;
                }
            }
            return null;
        }
    }
}
