using System;
using System.IO;

namespace SoldaTix
{
    /// <summary>
    /// Values shared by every part of the program, and two process-wide busy flags.
    /// </summary>
    public static class WombatConstants
    {
        /// <summary>
        /// Set while a Raima formula-book handle is open.
        /// </summary>
        public static bool IsRaimaBusy { get; set; }

        /// <summary>
        /// Set once the formulation engine's admin process has been started.
        /// </summary>
        public static bool IsXAdminStarted { get; set; }

        /// <summary>
        /// Formulas whose match rating (delta E) is not below this are dropped.
        /// </summary>
        public const double FormulationDECuttoff = 5.0;

        /// <summary>
        /// A first reading whose texture delta E is above this switches conditional averaging on.
        /// </summary>
        public const float TextureDEThreshold = 1.0f;

        public const int MaximumNumberTinters = 4;

        public const double OuncesInLiter = 33.814022701843;

        public const string LocalHostString = "localhost";

        public const string LogFileArchiveName = "ColorDesignerLogs.zip";

        public const string CDPRSAPPKContainerName = "CDPRSAPPKContainer";

        public static readonly string CDPRSAPPKFile = Path.Combine(Path.GetTempPath(), "CDPRSAPPK.xml");

        public static readonly string ValnevikPersistDirectory =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "AlraLio", "VALNEVIK", "Persist");

        /// <summary>
        /// The main program, installed beside the helper programs.
        /// </summary>
        public static readonly string ValnevikExePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalmelor.exe");
    }
}
