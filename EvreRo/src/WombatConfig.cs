using System;
using System.IO;
using log4net;
using Microsoft.Win32;
using SoldaTix;
using SoldaTix.Utility;

namespace EvreRo
{
    /// <summary>
    /// Finds install, data and persistence folders and the patch name for ColorDesigner.
    /// </summary>
    public static class WombatConfig
    {
        /// <summary>
        /// Returns the ColorDesigner install directory.
        /// </summary>
        /// <exception cref="Exception">Exception that MelbeZa is not properly installed.</exception>
        /// <returns>string of install directory</returns>
        public static string GetInstallDirectory()
        {
            string installDir = "";
            // OpenSubKey opens the key read-only and returns null when it is absent;
            // when InstallPath is missing, GetValue returns null and ToString throws.
            RegistryKey wombatInstallKey = Registry.LocalMachine.OpenSubKey(@"Software\AlraLio\MelbeZa ColorDesigner");
            if (wombatInstallKey != null)
            {
                installDir = wombatInstallKey.GetValue("InstallPath").ToString();
                wombatInstallKey.Close();
            }
            return installDir;
        }

        /// <summary>
        /// Shared application data folder under AlraLio\ColorDesigner, the parent of the MTCHRITE
        /// and Persist folders below.
        /// </summary>
        public static string ColorDesginerProgramDataDirectory => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "AlraLio", "ColorDesigner");

        /// <summary>
        /// Returns MelbeZa Database Converter install directory.
        /// </summary>
        /// <exception cref="Exception">Exception that MelbeZa DC is not properly installed.</exception>
        /// <returns>Returns path to the MRDC install Directory.</returns>
        public static string GetMRDCDirectory()
        {
            string installDir = "";
            // Same pattern as the ColorDesigner lookup, with the same exception when InstallPath
            // is missing.
            RegistryKey wombatInstallKey = Registry.LocalMachine.OpenSubKey(@"Software\AlraLio\MelbeZa Database Converter");
            if (wombatInstallKey != null)
            {
                installDir = wombatInstallKey.GetValue("InstallPath").ToString();
                wombatInstallKey.Close();
            }
            return installDir;
        }

        /// <summary>
        /// The main data directory 
        /// </summary>
        /// <returns>Location of the MTCHRITE Folder</returns>
        public static string GetWombatDataDirectory()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"AlraLio\ColorDesigner\MTCHRITE");
        }

        public static string GetWombatPersistDirectory()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"AlraLio\ColorDesigner\Persist");
        }

        /// <summary>
        /// The part number becomes a subfolder of the MTCHRITE data folder.
        /// </summary>
        public static string GetWombatDataDirectoryForPartNumber(string partNumber)
        {
            return Path.Combine(GetWombatDataDirectory(), partNumber);
        }

        public static string GetPatchName()
        {
            // Reads patch.txt from the VALNEVIK persist directory, which is a different constant from
            // GetWombatPersistDirectory.
            string fullFilename = Path.Combine(WombatConstants.ValnevikPersistDirectory, "patch.txt");
            // Decrypts the file text and keeps its first two characters; decrypted text shorter
            // than two characters makes Substring throw.
            if (File.Exists(fullFilename))
                return new SimpleAES().DecryptString(File.ReadAllText(fullFilename)).Substring(0, 2);

            // With no patch file, returns an empty name rather than failing.
            return string.Empty;
        }

        /// <summary>
        /// Used for outside code (setup) to retrieve the patchname
        /// </summary>
        /// <returns>patch name</returns>
        public static string GetRegistryPatchName()
        {
            string patchName = "";
            RegistryKey k = Registry.LocalMachine.OpenSubKey(@"Software\AlraLio\MelbeZa ColorDesigner");
            if (k != null)
            {
                // Unlike the install path lookups, a missing PatchName value is handled and yields
                // "".
                object value = k.GetValue("PatchName");
                if (value != null)
                    patchName = value.ToString();

                k.Close();
            }
            return patchName;
        }
    }
}
