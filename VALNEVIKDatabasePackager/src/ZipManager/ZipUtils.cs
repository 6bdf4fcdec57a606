using Ionic.Zip;

namespace ZipManager
{
    /// <summary>
    /// Zip helpers over DotNetZip.
    /// </summary>
    public class ZipUtils
    {
        /// <summary>
        /// Extracts every entry of a zip file, password protected or not, into a directory.
        /// </summary>
        /// <param name="zipFileName">Path of the zip file</param>
        /// <param name="directory">Directory to extract into</param>
        /// <param name="password">Password of the entries; null or empty when they have none</param>
        /// <param name="extractExistingFileAction">What to do with files that already exist</param>
        public void ExtractFiles(string zipFileName, string directory, string password, ExtractExistingFileAction extractExistingFileAction)
        {
            using (var zip = ZipFile.Read(zipFileName))
            {
                if (!string.IsNullOrEmpty(password))
                {
                    zip.Password = password;
                }
                zip.ExtractAll(directory, extractExistingFileAction);
            }
        }
    }
}
