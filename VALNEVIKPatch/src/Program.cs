/*
 * Applies a file patch to an installed application. It reads the install folders and the current
 * version from the 32-bit HKLM registry view, then extracts a zip into the temp folder. A manifest
 * in the zip, patchfiles.txt, names the target version and patch, then lists files to copy into
 * chosen folders. The version must match and the patch must not be older; after that each listed
 * file replaces its target. Only when every file has been copied is PatchName in the registry
 * updated. LogUpgrade shows messages in popups unless silent mode is on, and appends them to a log
 * under InstallPath once that path is known.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Ionic.Zip;
using Microsoft.Win32;
using SoldaTix.Utility;

namespace VALNEVIKPatch
{
    class Program
    {
        private const string PatchFailure = "Patch Failure";
        private const string HelpMessage = "Supported arguments:  -Silent (no popups), -ZipFile:Example.zip (override name of zip file containing patch contents)";
        /// <summary>
        /// Set from the silent flags before RunPatch and read by every failure message; it is false
        /// until then, so errors raised during argument parsing show no popup.
        /// </summary>
        static bool _displayMessagesToUser;

        static void Main(string[] args)
        {
            try
            {
                var arguments = new Arguments(args);
                // Help prints the usage text and waits for Enter without touching the registry or
                // files.
                if (IsHelp(arguments))
                {
                    Console.WriteLine(HelpMessage);
                    Console.ReadLine();
                    return;
                }
                _displayMessagesToUser = !IsSilentMode(arguments);
                string patchZipFile = GetPatchZipFileName(arguments);
                Console.WriteLine(patchZipFile);
                RunPatch(patchZipFile);
            }
            catch (Exception ex)
            {
                // Any exception that escapes RunPatch, such as a missing zip file, ends here as a
                // failure message.
                LogUpgrade(ex.Message, PatchFailure, _displayMessagesToUser);
            }
        }

        private static bool IsHelp(Arguments arguments)
        {
            // Arguments looks keys up case-insensitively, so any one of these checks matches -h,
            // -H, -help or /Help.
            return (arguments["h"] != null || arguments["H"] != null || arguments["Help"] != null ||
                    arguments["help"] != null);
        }

        private static string GetPatchZipFileName(Arguments arguments)
        {
            if (arguments["ZipFile"] != null)
                return arguments["ZipFile"];
            if (arguments["zipfile"] != null)
                return arguments["zipfile"];
            // This is the default when no -ZipFile value is given; a relative name is resolved
            // against the current directory.
            return "patchfiles.zip";
        }

        private static bool IsSilentMode(Arguments arguments)
        {
            var silentMode = (arguments["Silent"] != null || arguments["silent"] != null||arguments["SilentMode"] != null || arguments["silentmode"] != null);
            // This runs before RunPatch sets InstallPath, so LogUpgrade writes nothing to the log
            // file here.
            if (silentMode)
                LogUpgrade("Running Patch in Silent Mode", "", false);
            return silentMode;
        }
        private static void RunPatch(string patchZipFile)
        {
            // The key is opened writable because PatchName is written back after a successful
            // patch.
            RegistryKey root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            RegistryKey subKey = root.OpenSubKey(@"Software\AlraLio\MelbeZa ColorDesigner", true);
            if (subKey == null)
            {

                LogUpgrade("Can't find registry key: Software\\\\AlraLio\\\\MelbeZa ColorDesigner", PatchFailure, _displayMessagesToUser);
                return;
            }
            // InstallPath is stored in the static property so that every later LogUpgrade call can
            // write to its log file.
            InstallPath = subKey.GetValue(@"InstallPath") as string ?? "";
            string version = subKey.GetValue(@"Version") as string;
            string patchNumber = subKey.GetValue(@"PatchName") as string;
            string applicationPath = subKey.GetValue(@"ApplicationPath") as string ?? "";
            string labelDesignerPath = String.IsNullOrEmpty(applicationPath) ? "" : Path.Combine(applicationPath, @"LabelDesigner");
            
            if (String.IsNullOrEmpty(InstallPath) || String.IsNullOrEmpty(applicationPath))
            {
                LogUpgrade("Unable to determine application or installation path. Please verify ColorDesigner Plus is installed correctly.", PatchFailure, _displayMessagesToUser);
                return;
            }
            
            // An empty message writes a blank separator line to the log.
            LogUpgrade("", "", false);
            LogUpgrade("Ready to apply patch to software version '" + version + " " + patchNumber + "'", "", false);

            var tempFilePath = Path.GetTempPath();

            // Every entry is checked before anything is extracted, so one bad name stops the whole
            // extraction.
            using (ZipFile zip = ZipFile.Read(patchZipFile))
            {
                foreach (ZipEntry entry in zip)
                {
                    if (!IsWithinFolder(tempFilePath, Path.Combine(tempFilePath, entry.FileName)))
                    {
                        LogUpgrade("Invalid file name in patch archive: '" + entry.FileName + "'.", PatchFailure, _displayMessagesToUser);
                        return;
                    }
                }
                // Files left in the temp folder from an earlier run are overwritten.
                zip.ExtractExistingFile = ExtractExistingFileAction.OverwriteSilently;
                zip.ExtractAll(tempFilePath);
            }

            string txtFile = Path.Combine(tempFilePath, "patchfiles.txt");

            string newLine;
            string patchName;
            using (StreamReader sr = File.OpenText(txtFile))
            {
                //Get new version
                newLine = sr.ReadLine() ?? "";
                // Lines starting with ; and blank lines are skipped before each header. The loop
                // stops at end of stream, and the check below then rejects the last line read if
                // it is not the expected header.
                while (((newLine.StartsWith(";")) || (newLine.Trim().Length < 1)) && (!sr.EndOfStream))
                    newLine = sr.ReadLine() ?? "";
                if ((!newLine.StartsWith("VERSION:")) || (newLine.Length < 9))
                {
                    LogUpgrade("Software version not specified.", PatchFailure, _displayMessagesToUser);
                    return;
                }
                // "VERSION:" is 8 characters long, so "VERSION: 5.2" gives "5.2". The match
                // against the registry Version is exact and case-sensitive.
                var newVersion = (newLine.Substring(8)).Trim();
                if (!newVersion.Equals(version))
                {
                    LogUpgrade("Current software version: '" + version + "' does not match patch version: '" + newVersion + "'.", PatchFailure, _displayMessagesToUser);
                    return;
                }

                //Get Patch number
                newLine = sr.ReadLine() ?? "";
                while (((newLine.StartsWith(";")) || (newLine.Trim().Length < 1)) && (!sr.EndOfStream))
                    newLine = sr.ReadLine() ?? "";
                if ((!newLine.StartsWith("PATCH:")) || (newLine.Length < 6))
                {
                    LogUpgrade("Patch name not specified.", PatchFailure, _displayMessagesToUser);
                    return;
                }
                // "PATCH:" is 6 characters long, so "PATCH: P12" gives "P12".
                patchName = (newLine.Substring(6)).Trim();

                LogUpgrade("Applying patch: '" + patchName + "' to version '" + version + " " + patchNumber + "'", "", false);

                // The first character of each patch name is dropped before parsing. For example, a
                // current "P10" and a new "P12" give 10 and 12, and the patch goes ahead because
                // 12 is not below 10.
                if (!String.IsNullOrEmpty(patchNumber))
                {
                    int patchNumberUpdated;
                    if (!int.TryParse(patchName.Substring(1), out patchNumberUpdated))
                    {
                        LogUpgrade("Invalid patch number: "+patchName, PatchFailure, true);
                    }
                    int patchNumberCurrent;
                    // If the current name fails to parse, patchNumberCurrent stays 0, so the check
                    // does not block the patch.
                    int.TryParse(patchNumber.Substring(1), out patchNumberCurrent);
                    if (patchNumberUpdated < patchNumberCurrent)
                    {
                        LogUpgrade("Current patch version: '" + patchNumber + "' is newer than attempted patch install: '"+patchName+"'", PatchFailure, _displayMessagesToUser);
                        return;
                    }
                }

                // File lines go to applicationPath until a directive line switches the target
                // folder; the directive sets the folder for all the lines that follow it.
                var currentPath = applicationPath;
                while ((newLine = sr.ReadLine()) != null)
                {
                    if (newLine.StartsWith("INSTALLPATH:"))
                    {
                        currentPath = InstallPath;
                    }
                    else if (newLine.StartsWith("APPLICATIONPATH:"))
                    {
                        currentPath = applicationPath;
                    }
                    else if (newLine.StartsWith("LABELDESIGNERPATH:"))
                    {
                        currentPath = labelDesignerPath;
                    }
                    else if ((!newLine.StartsWith(";")) && (newLine.Trim().Length > 1))
                    {
                        try
                        {
                            // Lines that are comments or are one trimmed character or shorter are
                            // skipped; every other line is a path relative to both the temp folder
                            // and the current target folder.
                            var newFileName = Path.Combine(currentPath, newLine);
                            var sourceFileName = Path.Combine(tempFilePath, newLine);
                            // A line such as "..\x.dll" resolves outside the folder and stops the
                            // patch.
                            if (!IsWithinFolder(currentPath, newFileName) || !IsWithinFolder(tempFilePath, sourceFileName))
                            {
                                LogUpgrade("File '" + newLine + "' is outside of the target folder.", PatchFailure, _displayMessagesToUser);
                                return;
                            }
                            // The existing file is deleted first because File.Copy without
                            // overwrite throws when the target exists.
                            if (File.Exists(newFileName))
                                File.Delete(newFileName);
                            File.Copy(sourceFileName, newFileName  );
                            LogUpgrade("File '" + newFileName + "' was successfully patched.", "", false);
                        }
                        catch (Exception)
                        {
                            // Returning here leaves files already copied in place and PatchName
                            // unchanged.
                            LogUpgrade("File '" + newLine + "' not found or is currently in use. Please close ColorDesigner Plus and try again.", "", _displayMessagesToUser);
                            return;
                        }
                    }
                }
                // This is reached only after every listed file has been copied, so the registry
                // records the new patch only on full success.
                subKey.SetValue("PatchName", patchName);
            }
            // The manifest is deleted after the using block has closed the reader that holds it
            // open.
            File.Delete(txtFile);
            LogUpgrade("Successfully patched to: " + patchName, "Patch Successful", _displayMessagesToUser);
        }

        private static string InstallPath { get; set; }

        private static bool IsWithinFolder(string baseFolder, string path)
        {
            // A trailing separator is added so that a base of C:\App does not match C:\AppOld\x.
            // The prefix test is case-insensitive.
            var fullBase = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }

        private static void LogUpgrade(string message, string caption, bool displayToUser)
        {
            if (displayToUser)
                MessageBox.Show(message, caption);
            
            // Without an install path there is no log folder, so the message is shown at most and
            // never written to a file.
            if (String.IsNullOrEmpty(InstallPath))
                return;

            var filePath = Path.Combine(InstallPath, @"log\PatchHistory.log");
            using (StreamWriter writer = new StreamWriter(filePath, true))
            {
                // Each line starts with a month/day/year, hour:minute prefix; an empty message
                // writes a bare blank line.
                if (message.Length > 0)
                    writer.WriteLine(DateTime.Now.ToString("MM/dd/yy - HH:mm - ") + message);
                else
                    writer.WriteLine("");
            }
        }
    }
}
