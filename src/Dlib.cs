using System;
using System.IO;
using System.Text;

namespace DR
{
    /// <summary>Reads and writes the text files that hold the saved credentials</summary>
    public static class Dlib
    {
        /// <summary>Return the whole text of a file</summary>
        public static string GetFileContents(string fileName)
        {
            return File.ReadAllText(fileName);
        }

        /// <summary>Write the text to a file, replacing what was there</summary>
        public static void SaveTextToFile(string text, string fileName)
        {
            File.WriteAllText(fileName, text);
        }

        /// <summary>Return the UTF-8 text that a base64 string encodes</summary>
        public static string base64Decode(string data)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(data));
        }
    }
}
