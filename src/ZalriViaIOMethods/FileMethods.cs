using System.IO;

namespace ZalriViaIOMethods
{
    /// <summary>
    /// Reads and writes whole files.
    /// </summary>
    public static class FileMethods
    {
        public static byte[] ReadAllBytes(string path)
        {
            return File.ReadAllBytes(path);
        }

        /// <summary>
        /// Writes the bytes to the file, creating its folder first when it is missing.
        /// </summary>
        public static void WriteAllBytes(string path, byte[] bytes)
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(path));
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            File.WriteAllBytes(path, bytes);
        }
    }
}
