/*
 * Checks that saving replaces earlier file text and that base64Decode recovers UTF-8 text with a
 * non-ASCII character.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

namespace DepartmentToSkype.Tests
{
    public class DlibTests
    {
        [Fact]
        public void SavedCredentialsComeBackAsTheLastTextSaved()
        {
            string fileName = Path.GetTempFileName();
            try
            {
                // The second text is shorter, so leftovers from the first save would show in the
                // read.
                DR.Dlib.SaveTextToFile("first.user", fileName);
                DR.Dlib.SaveTextToFile("second", fileName);

                Assert.Equal("second", DR.Dlib.GetFileContents(fileName));
            }
            finally
            {
                File.Delete(fileName);
            }
        }

        [Fact]
        public void PasswordInTheOlderBase64FormDecodesToItsText()
        {
            // ä takes two UTF-8 bytes, so it survives only if decoding uses UTF-8.
            string stored = Convert.ToBase64String(Encoding.UTF8.GetBytes("pässword"));

            Assert.Equal("pässword", DR.Dlib.base64Decode(stored));
        }
    }
}
