using System;
using System.IO;

namespace Enterprise.Tests.SoldaTix
{
    /// <summary>
    /// A folder of its own under the temp path, removed when the test ends.
    /// </summary>
    public class TempFolder : IDisposable
    {
        public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "soldatix_" + Guid.NewGuid().ToString("N"));

        public TempFolder()
        {
            Directory.CreateDirectory(Path);
        }

        public string Write(string fileName, string contents)
        {
            var filePath = System.IO.Path.Combine(Path, fileName);
            File.WriteAllText(filePath, contents);
            return filePath;
        }

        public void Dispose()
        {
            Directory.Delete(Path, true);
        }
    }
}
