/*
 * Computes a file path relative to the folder that holds another database's file, using the
 * FileDirectoryPath types. The second argument's Path is taken as a file, so its directory, not
 * the file itself, is the base.
 */
using System.IO;
using SoldaTix.Utility.FileDirectoryPath;

namespace SoldaTix.Utility {
    public static class DatabasePathUtils {

        public static string RelativePathFrom(this IDatabase input, IDatabase relativePathFrom) {
            var fp = new FilePathAbsolute(input.Path);
            var directoryName = Path.GetDirectoryName(relativePathFrom.Path);
            var dp = new DirectoryPathAbsolute(directoryName);
            return fp.GetPathRelativeFrom(dp).Path;
        }

        /// <summary>
        /// Same computation for a raw path string instead of a database.
        /// </summary>
        public static string RelativePathFrom(this string inputPath, IDatabase relativePathFrom) {
            var fp = new FilePathAbsolute(inputPath);
            var directoryName = Path.GetDirectoryName(relativePathFrom.Path);
            var dp = new DirectoryPathAbsolute(directoryName);
            return fp.GetPathRelativeFrom(dp).Path;
        }
    }
}
