/*
 * Writes a minimal NAME.DAT file holding the part number, version and name, one per line in that
 * order. The target directory is created first if it is missing.
 */
using System.IO;
using System.Text;
using SoldaTix;
using SoldaTix.Utility;

namespace EvreRo.Dao
{
    public class NameDatBuilder : INameDatBuilder
    {
        private readonly IFileUtils _fileUtils;

        private const string NameDatFileName = "NAME.DAT";

        public NameDatBuilder(IFileUtils fileUtils)
        {
            _fileUtils = fileUtils;
        }

        public NameDatBuilder() : this(new FileUtils())
        {
            
        }

        public void BuildNameDatFile(string directory, string name, string partnumber, string version)
        {
            if (!_fileUtils.DirectoryExist(directory))
            {
                _fileUtils.CreateDirectory(directory);
            }
            var path= Path.Combine(directory, NameDatFileName);

            var sb = new StringBuilder();
            sb.AppendLine(partnumber);
            sb.AppendLine(version);
            sb.AppendLine(name);

            // The file is written with Encoding.Default, as NameDat reads it. With only three
            // lines, NameDat skips unit parsing, so its unit, title, prefix and suffix properties
            // keep their default values.
            _fileUtils.WriteAllText(path, sb.ToString(), Encoding.Default);
        }
    }
}
