/*
 * Implements IFileUtils over System.IO, Environment and, for zip handling, DotNetZip, and adds
 * static helpers for copying trees, relative paths, embedded resources and name checks. Instance
 * members keep no state, so any instance behaves the same. The data-directory properties build on
 * each other: a fixed subfolder of the common application data folder is the base, and the
 * database, label and persist folders are derived from it. ExtractToTempBackupFile relies on
 * CreateTempDirectory for a fresh folder to extract into.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Ionic.Zip;

namespace SoldaTix.Utility {
    public class FileUtils : IFileUtils {
        public bool FileExist(string fileNamePath) {
            return File.Exists(fileNamePath);
        }

        /// <summary>
        /// With ignoreCase, every file name in the parent folder is lower-cased and compared with
        /// the lower-cased name, so each call lists the whole folder.
        /// </summary>
        public bool FileExist(string fileNamePath, bool ignoreCase = false) {
            const string parameterName = "fileNamePath";
            if (fileNamePath == null) {
                throw new ArgumentNullException(parameterName);
            }
            if (!ignoreCase) {
                return File.Exists(fileNamePath);
            }
            var directoryname = Path.GetDirectoryName(fileNamePath);
            // Path.GetDirectoryName gives null for a root such as C:\, which has no parent to
            // list, so the answer is false.
            if (directoryname == null) {
                return false;
            }
            if (!DirectoryExist(directoryname)) {
                return false;
            }
            var justFileName = (Path.GetFileName(fileNamePath)).ToLower();
            return Directory.GetFiles(directoryname).Select(s => Path.GetFileName(s).ToLower()).Count(f => f.Equals(justFileName)) > 0;
        }

        public string GetDirectoryName(string path) {
            string result = Path.GetDirectoryName(path);
            return result;
        }

        public void DeleteFile(string filePath) {
            File.Delete(filePath);
        }

        public static bool DeleteFileIfExists(string filePath) {
            if (File.Exists(filePath)) {
                File.Delete(filePath);
                return true;
            }
            return false;
        }

        public static bool DeleteDirectoryIfExists(string dirPath) {
            if (Directory.Exists(dirPath)) {
                // Without the recursive flag, Directory.Delete throws IOException on a non-empty
                // directory, unlike DeleteDirectory below, which removes the contents too.
                Directory.Delete(dirPath);
                return true;
            }
            return false;
        }

        public DirectoryInfo CreateDirectory(string directoryPath) {
            return Directory.CreateDirectory(directoryPath);
        }

        public DirectoryInfo GetDirectoryInfo(string directoryPath) {
            return new DirectoryInfo(directoryPath);
        }

        public void CreateFile(string filePath) {
            // File.Create truncates an existing file to zero bytes; the empty using block closes
            // the stream at once so the file is not left open.
            using (File.Create(filePath)) {
            }
        }

        public void WriteAllText(string filePath, string fileContents, Encoding encoding = null) {
            if (encoding == null) {
                File.WriteAllText(filePath, fileContents);
            } else {
                File.WriteAllText(filePath, fileContents, encoding);
            }
        }

        public bool DirectoryExist(string directoryName) {
            return Directory.Exists(directoryName);
        }

        public string PathWithTwoLetterISOLanguageAtEnd(params string[] pathElemements) {
            const string pathsParameterName = "pathElemements";
            if (pathElemements == null) {
                throw new ArgumentNullException(pathsParameterName);
            }
            if (pathElemements.Length == 0) {
                throw new ArgumentException("no path elements", pathsParameterName);
            }
            string result = pathElemements[0];
            for (int x = 1; x < pathElemements.Length; x++) {
                result = Path.Combine(result, pathElemements[x]);
            }
            // The culture's two-letter language is appended last. Example: elements C:\data and
            // help under en-US give C:\data\help\en. A rooted later element makes Path.Combine
            // drop everything before it.
            result = Path.Combine(result, Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName);

            return result;
        }

        public List<string> FilesInDirectory(string directory) {
            var result = new List<string>();
            var d = new DirectoryInfo(directory);
            result.AddRange(d.GetFiles().Select(fileInfo => fileInfo.Name));
            return result;
        }

        public List<string> GetDirectoriesInDirectory(string directory) {
            // Paths come back prefixed with the directory argument as given, so a relative
            // argument yields relative paths.
            return Directory.GetDirectories(directory).AsList();
        }

        public string CommonAppDataPath {
            get {
                return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            }
        }

        public string ColorDesignerDatabaseDirectory {
            get {
                return Path.Combine(ColorDesignerDataDirectory, "MTCHRITE");
            }
        }

        public string ColorDesignerDataDirectory {
            get {
                return Path.Combine(CommonAppDataPath, @"AlraLio\ColorDesigner");
            }
        }

        public string LabelDesignerDataDirectory {
            get {
                return Path.Combine(ColorDesignerDataDirectory, "LabelDesigner");
            }
        }

        public string LabelTemplatesDirectory {
            get {
                return Path.Combine(LabelDesignerDataDirectory, "lblTemplates");
            }
        }

        public string ColorDesignerPeristDirectory {
            get {
                return Path.Combine(ColorDesignerDataDirectory, "persist");
            }
        }
        public string MyDocumentsFolder {
            get {
                return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
        }
        public string CurrentUserDesktopPath {
            get {
                return Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            }
        }

        public string PathCombine(string path1, string path2) {
            return Path.Combine(path1, path2);
        }

        public string ReadAllText(string fileNamePath) {
            // Encoding.Default is the system's active code page on .NET Framework, but a byte
            // order mark in the file still takes precedence.
            return File.ReadAllText(fileNamePath, Encoding.Default);
        }

        public string GetCurrentDirectory() {
            return Directory.GetCurrentDirectory();
        }

        public string GetExecutingDirectory() {
            // This is the folder of the executable that started the process, found through Windows
            // Forms, not necessarily the folder of this assembly.
            return Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
        }

        public bool FileInUse(string path) {
            try {
                // FileMode.OpenOrCreate creates a missing file, so probing a path that does not
                // exist leaves an empty file there and reports false. The open asks for read and
                // write access, so another process writing to the file makes it fail.
                using (FileStream fs = new FileStream(path, FileMode.OpenOrCreate)) {
                    if (!fs.CanRead) {
                        return true;
                    }
                }
                return false;
            } catch (IOException ioEx) {
                // Sharing and lock violations are recognised by their error code, so the check
                // works under any UI language. Other I/O errors are rethrown.
                int errorCode = System.Runtime.InteropServices.Marshal.GetHRForException(ioEx) & 0xFFFF;
                if (errorCode == 32 || errorCode == 33 || ioEx.Message.Contains("The process cannot access the file")) {
                    return true;
                }
                throw;
            }
        }

        public string CreateTempDirectory(string tempPath = null) {
            // Path.GetRandomFileName makes each call create a new folder. Nothing here deletes it;
            // DeleteDirectory removes it with its contents.
            string tempDirectory = tempPath == null
                                       ? Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())
                                       : Path.Combine(tempPath, Path.GetRandomFileName());
            Directory.CreateDirectory(tempDirectory);
            return tempDirectory;
        }

        public void DeleteDirectory(string directoryName) {
            if (Directory.Exists(directoryName)) {
                Directory.Delete(directoryName, true);
            }
        }

        public void CopyFileToDirectory(string sourceFilePathName, string destinationPath) {
            var sourceFilename = Path.GetFileName(sourceFilePathName);
            var targetFilePathName = Path.Combine(destinationPath, sourceFilename);
            // The file keeps its name and overwrites any file of that name; the destination
            // directory must already exist or File.Copy throws.
            File.Copy(sourceFilePathName, targetFilePathName, true);
        }

        public void CopyDirectoryToDirectory(string sourceDirectoryPath, string destinationPath) {
            var source = new DirectoryInfo(sourceDirectoryPath);
            // The source folder itself is recreated under destinationPath. Example: C:\a\reports
            // copied into D:\backup gives D:\backup\reports with the tree inside.
            var target = new DirectoryInfo(Path.Combine(destinationPath, source.Name));
            if (Directory.Exists(target.FullName) == false) {
                Directory.CreateDirectory(target.FullName);
            }
            CopyAll(source, target);
        }

        //copies everything from one directory to another.
        public static void CopyAll(DirectoryInfo source, DirectoryInfo target) {
            if (Directory.Exists(target.FullName) == false) {
                Directory.CreateDirectory(target.FullName);
            }
            //Copy each file into it's new directory.
            foreach (FileInfo fi in source.GetFiles()) {
                // Files already in the target are overwritten, and files that exist only in the
                // target are left alone, so the result is a merge, not a mirror.
                fi.CopyTo(Path.Combine(target.ToString(), fi.Name), true);
            }
            // Copy each subdirectory using recursion.
            foreach (DirectoryInfo diSourceSubDir in source.GetDirectories()) {
                // CreateSubdirectory returns the folder if it already exists, so repeated copies
                // do not fail on existing subfolders.
                DirectoryInfo nextTargetSubDir = target.CreateSubdirectory(diSourceSubDir.Name);
                CopyAll(diSourceSubDir, nextTargetSubDir);
            }
        }

        /// <summary>
        /// Only files directly in the folder change. Setting Normal clears every attribute, not
        /// only read-only. A failure on one file is ignored and the loop goes on; a failure listing
        /// the folder ends the method silently.
        /// </summary>
        public void RemoveReadOnlyOnAllFiles(string tempDirectory) {
            try {
                if (!Directory.Exists(tempDirectory)) {
                    return;
                }
                var files = Directory.GetFiles(tempDirectory);
                foreach (var file in files) {
                    try {
                        File.SetAttributes(file, FileAttributes.Normal);
                    } catch (Exception) {}
                }
            } catch (Exception) {}
        }

        public string GetFileNameWithoutExtension(string fullPath) {
            return new FileInfo(fullPath).NameWithoutExtension();
        }

        /// <summary>
        /// A file already at this path is opened for writing without truncation and is kept.
        /// </summary>
        public bool CanCreateFile(string fileName) {
            try {
                if (File.Exists(fileName)) {
                    using (new FileStream(fileName, FileMode.Open, FileAccess.Write)) {
                    }
                    return true;
                }
                // For a new path the probe file is created and deleted at once, so true leaves
                // nothing behind. Any exception, such as a missing folder or denied access,
                // becomes false.
                CreateFile(fileName);
                DeleteFile(fileName);
            } catch (Exception) {
                return false;
            }
            return true;
        }

        public string GetDirectoryPathFromFilePath(string filePath) {
            // FileInfo resolves a relative path against the current directory, so this returns a
            // full path, unlike GetDirectoryName, which only trims the string.
            var fileInfo = new FileInfo(filePath);
            var result = fileInfo.DirectoryName;
            return result;
        }

        public static string FixXpAppPathString(string pathString) {//handles vista and above
            // Major version 5 and below is returned unchanged; only version 6 and later have paths
            // rewritten.
            if (Environment.OSVersion.Version.Major <= 5) {
                return pathString;// nothing to fix
            }
            string fixedPath = pathString;
            if (pathString.Contains(@"Documents and Settings\All Users\Application Data")) {
                string systemDrive = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                // Example: with CommonApplicationData at C:\ProgramData, the count passed to Right
                // is 14 minus 3, that is 11, the length of ProgramData. Contains and Replace match
                // case-sensitively.
                systemDrive = StringUtils.Right(systemDrive, (systemDrive.Length) - 3);
                fixedPath = pathString.Replace(@"Documents and Settings\All Users\Application Data", systemDrive);
            }
            return fixedPath;
        }

        public static string MakeRelativePath(string fromPath, string toPath) {
            const string fromPathParamName = "fromPath";
            const string toPathParamName = "toPath";
            if (string.IsNullOrEmpty(fromPath)) { throw new ArgumentNullException(fromPathParamName); }
            if (string.IsNullOrEmpty(toPath)) { throw new ArgumentNullException(toPathParamName); }
            Uri fromUri = new Uri(fromPath);
            Uri toUri = new Uri(toPath);
            // Both paths must be absolute, or the Uri constructor throws. A folder needs a
            // trailing separator to act as the base: from C:\a\b\ to C:\a\c\d.txt gives
            // ..\c\d.txt, but from C:\a\b it gives c\d.txt.
            return Uri.UnescapeDataString(fromUri.MakeRelativeUri(toUri).ToString()).Replace('/', Path.DirectorySeparatorChar);
        }

        public static void CopyEmbeddedResourceToLocation(Assembly asm, string resourceName, string destination) {
            using (Stream stream = asm.GetManifestResourceStream(resourceName)) {
                // GetManifestResourceStream returns null rather than throwing when no resource has
                // that exact name, hence the explicit check.
                if (stream == null) {
                    throw new ApplicationException(string.Format("Failed to load resource {0} from assembly {1}", resourceName, asm.GetName()));
                }
                CreateDirectoryIfNecessary(destination);
                using (FileStream fileStream = new FileStream(destination, FileMode.Create)) {
                    stream.CopyTo(fileStream);
                }
            }
        }

        private static void CreateDirectoryIfNecessary(string destination) {
            string destinationPath = Path.GetDirectoryName(destination);
            if (destinationPath != null) {
                if (!Directory.Exists(destinationPath)) {
                    Directory.CreateDirectory(destinationPath);
                }
            }
        }

        public static bool IsValidFilename(string fileName) {
            if (fileName == null) {
                return false;
            }
            var badcharacters = Path.GetInvalidPathChars();
            // The dot is refused along with separators, wildcards and the colon, so only bare
            // names pass: report is accepted but report.txt is not.
            char[] additionalbad = new char[] {
                                                  '\\',
                                                  '/',
                                                  '.',
                                                  '*',
                                                  '?',
                                                  ':'
                                              };
            return fileName.IndexOfAny(badcharacters) == -1 && fileName.IndexOfAny(additionalbad) == -1;
        }

        // returns false if fileName is not a zip file, true otherwise
        public bool ExtractToTempBackupFile(ref string fileName, string useThisTemporaryPath = null) {
            if (!ZipFile.IsZipFile(fileName)) {
                return false;
            }
            using (ZipFile zip = ZipFile.Read(fileName)) {
                foreach (var e in zip.Entries) {
                    // The match is exact and case-sensitive against the entry's stored name, so an
                    // entry inside a folder of the archive is not found.
                    if (e.FileName.Equals("Backup.dat")) {
                        var tempDirectory = CreateTempDirectory(useThisTemporaryPath);
                        var actualFilenameInputted = Path.Combine(tempDirectory, "Backup.dat");
                        if (File.Exists(actualFilenameInputted)) {
                            // Extract runs with DotNetZip's default handling, which does not
                            // overwrite an existing file, so any file with that name is removed
                            // first.
                            File.Delete(actualFilenameInputted);
                        }
                        e.Extract(tempDirectory);
                        fileName = actualFilenameInputted;
                        break;
                    }
                }
            }
            // True is returned even when no matching entry exists; fileName then still names the
            // zip, and callers can tell the cases apart only by comparing it.
            return true;
        }
    }
}
