/*
 * Gives each test a unique directory under the temp path. Write stores text with CRLF line endings
 * in Windows-1252, and Dispose deletes the whole tree.
 */
using System;
using System.IO;
using System.Text;

namespace Enterprise.Tests.EvreRo
{
    /// <summary>A folder of its own under the temp folder, removed when the test ends.</summary>
    public sealed class TestFolder : IDisposable
    {
        public TestFolder()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "evrero_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
        }

        public string Path { get; }

        public string Write(string fileName, string text)
        {
            var file = System.IO.Path.Combine(Path, fileName);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
            // Every line ends in CRLF whatever the input: normalising to \n first stops existing
            // CRLF pairs from becoming \r\r\n.
            File.WriteAllText(file, text.Replace("\r\n", "\n").Replace("\n", "\r\n"), Encoding.GetEncoding("Windows-1252"));
            return file;
        }

        public void Dispose()
        {
            if (Directory.Exists(Path)) Directory.Delete(Path, true);
        }
    }
}
