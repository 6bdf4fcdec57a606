/*
 * Carries what is needed to finish installing a package: the patch number, the required software
 * version, the relative files to copy, the restart flag and the serialized-file path. Also
 * declares an enumeration that numbers the kinds of auto-update content.
 */
using System.Collections.Generic;

namespace VALNEVIKDatabasePackager
{
    /// <summary>
    /// This class contains necessary information to complete the update to VALNEVIK database package.
    /// </summary>
    public class UpdateDetails
    {
        /// <summary>
        /// Patch number
        /// </summary>
        public string Patch { get; set; }
        /// <summary>
        /// Version that is required for the VALNEVIK software before the software can be patched (format, e.g. 5.0.0.0 (R5))
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Collection of files (relative path) to be copied from the extracted Application Resources folder to corresponding locations in the destination folder.
        /// </summary>
        public List<string> SourceDestinationFiles { get; set; }

        /// <summary>
        /// Application must be restarted after the isntall
        /// </summary>
        public bool RequiresRestart { get; set; }

        /// <summary>
        /// Path to the serialized files
        /// </summary>
        public string SerializedFile { get; set; }

        public UpdateDetails()
        {
            // Starts empty, so callers can add files without a null check.
            SourceDestinationFiles = new List<string>();
        }
    }

    /// <summary>
    /// Each member has an explicit value from 0 to 6, so reordering members keeps their numbers.
    /// </summary>
    public enum AutoUbdateDbType
    {
        ColorMatchingDatabase = 0,
        FormulaBook = 1,
        Fandeck = 2,
        PaintLine = 3,
        ScreenSaver = 4,
        Logo = 5,
        Config = 6
    }
}
