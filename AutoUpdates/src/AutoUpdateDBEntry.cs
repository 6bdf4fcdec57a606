using System;
using SoldaTix;
using SoldaTix.Utility;

namespace AutoUpdates
{
    public class AutoUpdateDBEntry
    {
        /// <summary>
        /// The part number.
        /// </summary>
        public string PartNumber { get; set; }

        /// <summary>
        /// The Version number.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// The description of this database.
        /// </summary>
        public string PartDescription { get; set; }

        /// <summary>
        /// True if this database is selected
        /// </summary>
        public bool InstalledState => string.IsNullOrEmpty(InstalledStateStr) || InstalledStateStr.EqualsIgnoreCase("true");

        /// <summary>
        /// The database type. Defaults to Paint.
        /// </summary>
        public EDatabaseType DBType { get; set; }

        /// <summary>
        /// Color to display the background as
        /// </summary>
        public string BgColor { get; set; }

        /// <summary>
        /// The string version of the database type
        /// </summary>
        public string DBTypeStr => DBType != EDatabaseType.Drn ? DBType.ToString() : "Paint";

        /// <summary>
        /// The Real name of the EDatabaseType
        /// </summary>
        public string DBTypeName
        {
            get
            {
                // Any type not listed here, including ones added to the enum later, shows as
                // "Unknown".
                switch (DBType)
                {
                    case EDatabaseType.Drn:
                        return "Paint Database";
                    case EDatabaseType.FanDeck:
                        return "FanDeck";
                    case EDatabaseType.Formula:
                        return "Formula Book";
                    case EDatabaseType.PaintLine:
                        return "Paint Line";
                    case EDatabaseType.Configuration:
                        return "Configuration";
                    case EDatabaseType.Logo:
                        return "Logo";
                    case EDatabaseType.ScreenSaver:
                        return "Screen Saver";
                    default:
                        return "Unknown";
                }
            }
        }

        /// <summary>
        /// Returns whether or not the database is already installed.
        /// </summary>
        public bool AlreadyInstalled { get; set; }

        /// <summary>
        /// Raw server value behind InstalledState; only a case-insensitive "true", empty or null
        /// mean selected.
        /// </summary>
        public string InstalledStateStr { get; set; }
    }
}
