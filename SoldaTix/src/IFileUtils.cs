/*
 * Puts file and directory operations, fixed application folders and path helpers behind an
 * interface, so callers depend on it rather than on static System.IO calls. FileUtils is the
 * implementation here, and its calls share no state.
 */
using System.Collections.Generic;
using System.IO;

namespace SoldaTix.Utility {
    public interface IFileUtils {
        bool CanCreateFile(string fileName);

        void CopyDirectoryToDirectory(string sourceDirectoryPath, string destinationPath);

        void CopyFileToDirectory(string sourceFilePathName, string destinationPath);

        /// <summary>
        /// With null, the new randomly named directory goes under the system temp path; otherwise
        /// it is created under tempPath.
        /// </summary>
        string CreateTempDirectory(string tempPath = null);

        DirectoryInfo CreateDirectory(string directoryPath);

        bool DirectoryExist(string directoryName);

        void DeleteDirectory(string directoryName);

        void CreateFile(string filePath);

        void WriteAllText(string filePath, string fileContents, System.Text.Encoding encoding = null);

        /// <summary>
        /// On success the ref argument is replaced with the extracted file's path; the return value
        /// only says whether the input was a zip archive.
        /// </summary>
        bool ExtractToTempBackupFile(ref string fileName, string useThisTemporaryPath = null);

        bool FileExist(string fileNamePath);
        /// <summary>
        /// A call with only a path binds to the one-argument overload, because C# prefers the
        /// candidate that needs no default arguments.
        /// </summary>
        bool FileExist(string fileNamePath, bool ignoreCase = false);

        bool FileInUse(string path);

        /// <summary>
        /// Returns bare file names, while GetDirectoriesInDirectory returns paths that include the
        /// given directory.
        /// </summary>
        List<string> FilesInDirectory(string directory);

        List<string> GetDirectoriesInDirectory(string directory);

        string GetCurrentDirectory();

        string GetDirectoryName(string directoryName);

        string GetExecutingDirectory();

        string GetFileNameWithoutExtension(string fullPath);

        void RemoveReadOnlyOnAllFiles(string tempDirectory);

        void DeleteFile(string fileNamePath);
        string PathWithTwoLetterISOLanguageAtEnd(params string[] pathElemements);

        string PathCombine(string path1, string path2);

        string ReadAllText(string fileNamePath);

        string GetDirectoryPathFromFilePath(string filePath);

        string CommonAppDataPath { get; }
        string ColorDesignerDatabaseDirectory { get; }
        string ColorDesignerDataDirectory { get; }
        string ColorDesignerPeristDirectory { get; }
        string LabelDesignerDataDirectory { get; }
        string LabelTemplatesDirectory { get; }
        string MyDocumentsFolder { get; }
        string CurrentUserDesktopPath { get; }

        DirectoryInfo GetDirectoryInfo(string directoryPath);
    }
}
