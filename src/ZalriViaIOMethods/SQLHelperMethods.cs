using System.Data.SqlClient;
using System.IO;

namespace ZalriViaIOMethods
{
    /// <summary>
    /// Helpers for reading large binary columns.
    /// </summary>
    public static class SQLHelperMethods
    {
        /// <summary>
        /// Command timeout in seconds for commands that return files.
        /// </summary>
        public const int CommandTimeOutReadingImage = 600;

        /// <summary>
        /// The size of each piece read from the column.
        /// </summary>
        private const int ChunkSize = 81920;

        /// <summary>
        /// Reads the binary column at ordinal of the current row in pieces with GetBytes, so it
        /// works both when the reader was opened with CommandBehavior.SequentialAccess and
        /// without it. The watcher gets fileNumber, the size when known and the bytes read.
        /// </summary>
        public static byte[] ReadImageSQL(this SqlDataReader reader, int ordinal, ProgressbarHelper.ProgressWatcher progressWatcher, int fileNumber)
        {
            progressWatcher.FileNumber = fileNumber;
            progressWatcher.BytesRead = 0;
            // With no buffer GetBytes gives the length of the value without reading it.
            progressWatcher.TotalBytes = reader.GetBytes(ordinal, 0, null, 0, 0);

            byte[] buffer = new byte[ChunkSize];
            using (MemoryStream stream = new MemoryStream())
            {
                long offset = 0;
                long read;
                while ((read = reader.GetBytes(ordinal, offset, buffer, 0, buffer.Length)) > 0)
                {
                    stream.Write(buffer, 0, (int)read);
                    offset += read;
                    progressWatcher.BytesRead = offset;
                }
                return stream.ToArray();
            }
        }
    }
}
