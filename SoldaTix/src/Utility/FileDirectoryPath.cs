/*
 * Wraps directory and file path strings and turns an absolute file path into one relative to a
 * directory. GetPathRelativeFrom splits both paths on either kind of slash and requires the same
 * first part, the drive. It then counts the leading folders the two paths share and emits one ".."
 * for each remaining directory folder, followed by the rest of the file path.
 */
using System;
using System.IO;
using System.Linq;

namespace SoldaTix.Utility.FileDirectoryPath
{
    /// <summary>
    /// An absolute directory path.
    /// </summary>
    public class DirectoryPathAbsolute
    {
        public string Path { get; private set; }

        public DirectoryPathAbsolute(string path)
        {
            Path = path;
        }
    }

    /// <summary>
    /// An absolute file path that can be expressed relative to a directory, in the form
    /// ".\..\folder\file" (folder names compared without case).
    /// </summary>
    public class FilePathAbsolute
    {
        private static readonly char[] Separators = { '\\', '/' };

        public string Path { get; private set; }

        public FilePathAbsolute(string path)
        {
            Path = path;
        }

        public FilePathRelative GetPathRelativeFrom(DirectoryPathAbsolute directory)
        {
            string[] fileParts = Path.Split(Separators, StringSplitOptions.RemoveEmptyEntries);
            string[] directoryParts = directory.Path.Split(Separators, StringSplitOptions.RemoveEmptyEntries);
            if (fileParts.Length == 0 || directoryParts.Length == 0 || !fileParts[0].EqualsIgnoreCase(directoryParts[0]))
            {
                throw new ArgumentException("The file and the directory are not on the same drive.");
            }
            int common = 0;
            // The count stops before the file name, so the file name is always kept. Example: file
            // C:\a\b\f.txt from directory C:\a\c gives common 2 (C: and a), one "..", and the
            // result .\..\b\f.txt.
            while (common < directoryParts.Length && common < fileParts.Length - 1 && fileParts[common].EqualsIgnoreCase(directoryParts[common]))
            {
                common++;
            }
            var parts = new[] { "." }
                .Concat(Enumerable.Repeat("..", directoryParts.Length - common))
                .Concat(fileParts.Skip(common));
            return new FilePathRelative(string.Join("\\", parts));
        }
    }

    public class FilePathRelative
    {
        public string Path { get; private set; }

        public FilePathRelative(string path)
        {
            Path = path;
        }
    }
}
