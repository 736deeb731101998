namespace ZalriViaIOMethods
{
    /// <summary>
    /// Lets a long read report how far it has come, for a progress bar to show.
    /// </summary>
    public static class ProgressbarHelper
    {
        /// <summary>
        /// Progress of reading files: which file is being read and how many of its bytes are
        /// read so far.
        /// </summary>
        public class ProgressWatcher
        {
            /// <summary>
            /// The number of the file being read, counted by the caller.
            /// </summary>
            public int FileNumber { get; set; }
            /// <summary>
            /// The size of the file being read, or -1 when it is not known.
            /// </summary>
            public long TotalBytes { get; set; }
            public long BytesRead { get; set; }
        }
    }
}
