using System.IO;
using System.Text;

namespace FileSystem
{
    /// <summary>
    /// Thin wrappers over System.IO.File.
    /// </summary>
    public static class File
    {
        public static byte[] ReadAllBytes(string path)
        {
            return System.IO.File.ReadAllBytes(path);
        }

        public static void WriteAllBytes(string path, byte[] bytes)
        {
            System.IO.File.WriteAllBytes(path, bytes);
        }


        public static bool Exists(string path)
        {
            return System.IO.File.Exists(path);
        }

        public static string ReadAllText(string path, Encoding encoding)
        {
            // The encoding argument is passed on to the reader.
            return System.IO.File.ReadAllText(path, encoding);
        }


        public static void WriteAllText(string path, string text, Encoding encoding)
        {
            // The encoding argument is passed on to the writer.
            System.IO.File.WriteAllText(path, text, encoding);
        }

        /// <summary>
        /// Creates an empty file or truncates an existing one.
        /// </summary>
        public static void CreateOnly(string path, int bufferSize = 1024)
        {
            //Close the FrileStream object returned from System.IO.File.Create(path) to release the file permission.
            System.IO.File.Create(path, bufferSize).Close();
        }
    }
}
