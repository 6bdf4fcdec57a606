/*
 * Reads two command-line flags into static state for later startup code. A /culture=name flag
 * switches the current thread's culture and UI culture to that name, passes the name to
 * MRConfigLanguages and keeps the culture in FedInCulture. The /cdpu flag sets
 * IncludeVALNEVIKUpdates. ReadFlags is the only public entry, and callers need it to have run
 * first, because until then the two properties hold null and false.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using NLog;
using Dalmelor;
using SoldaTix.Utility;

namespace VALNEVIK_AutoDBUpdater
{
    /// <summary>
    /// The /culture=xx and /cdpu flags of the command line, read by App before any window opens.
    /// </summary>
    public static class CommandLineFlags
    {
        /// <summary>
        /// Static so App's static constructor can log while command-line flags are read, before any
        /// window exists.
        /// </summary>
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Stays null unless ReadFlags found a /culture flag with text after its equals sign;
        /// otherwise it holds the culture InitializeCulture applied.
        /// </summary>
        public static CultureInfo FedInCulture { get; set; }
        public static bool IncludeVALNEVIKUpdates { get; set; }

        /// <summary>
        /// Reads the /culture=xx and /cdpu flags of the command line.
        /// </summary>
        public static void ReadFlags(string[] commandLineArgs)
        {
            // The prefix is matched with case, so "/Culture=fr" is not seen, unlike /cdpu below,
            // which ignores case.
            if (commandLineArgs.Any(item => item.StartsWith("/culture")))
            {
                var cultureArg = commandLineArgs.First(item => item.StartsWith("/culture"));
                // Only the first /culture argument counts, and the name is whatever follows its
                // first equals sign: "/culture=de-DE" has the sign at 8 and yields "de-DE", while
                // "/culture" and "/culture=" fail the test below and are ignored.
                var index = cultureArg.IndexOf("=", StringComparison.Ordinal);

                if (index > 0 && index + 1 < cultureArg.Length)
                {
                    InitializeCulture(cultureArg.Substring(index + 1));
                }
            }

            //Check if /cdpu flag was passed to get the updates of VALNEVIK
            var includeVALNEVIK = commandLineArgs.FirstOrDefault(str => str.Equals("/cdpu", StringComparison.OrdinalIgnoreCase));
            if (!string.IsNullOrWhiteSpace(includeVALNEVIK))
            {
                IncludeVALNEVIKUpdates = true;
            }
        }

        private static void InitializeCulture(string cultureCode)
        {
            Log.Info("Initializing Culture");
            // Takes the parent of the current culture, so a specific culture is compared by its
            // parent's name in the Chinese checks.
            var nativeCulture = Thread.CurrentThread.CurrentCulture.Parent.Name;
            Log.Info("Native Culture is: " + nativeCulture);

            if (string.IsNullOrEmpty(cultureCode))
            {
                // The two lists share no name, so at most one of these branches replaces the empty
                // code.
                if (IsChineseSimplifiedCulture(nativeCulture))
                {
                    Log.Info("Native culture of Chinese Simplified detected.  Setting application culture to 'zh-CN'");
                    cultureCode = "zh-CN";
                }
                if (IsChineseTraditionalCulture(nativeCulture))
                {
                    Log.Info("Native culture of Chinese Traditional detected.  Setting application culture to 'zh-TW'");
                    cultureCode = "zh-TW";
                }
            }

            if (cultureCode != null)
            {
                // A name .NET does not know throws CultureNotFoundException here; nothing in this
                // class catches it, so it leaves ReadFlags.
                var culture = new CultureInfo(cultureCode);

                Log.Info("Setting Culture to:  " + culture.Name);
                // Runs before the thread cultures change; a failure inside is only logged, and the
                // culture is still applied.
                UpdateMrConfigLanguage(culture);

                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = culture;

                FedInCulture = culture;
            }

            // After this call FedInCulture is never null, falling back to the thread's current
            // culture when no name was applied.
            if (FedInCulture == null)
            {
                FedInCulture = CultureInfo.CurrentCulture;
            }
        }

        private static bool IsChineseSimplifiedCulture(string nativeCulture)
        {
            return nativeCulture.EqualsIgnoreCase("zh-CN") ||
                   nativeCulture.EqualsIgnoreCase("zh-CHS") ||
                   nativeCulture.EqualsIgnoreCase("zh-Hans") ||
                   nativeCulture.EqualsIgnoreCase("zh-SG");
        }

        private static bool IsChineseTraditionalCulture(string nativeCulture)
        {
            return nativeCulture.EqualsIgnoreCase("zh-TW") ||
                   nativeCulture.EqualsIgnoreCase("zh-HK") ||
                   nativeCulture.EqualsIgnoreCase("zh-Hant") ||
                   nativeCulture.EqualsIgnoreCase("zh-MO") ||
                   nativeCulture.EqualsIgnoreCase("zh-CHT");
        }

        private static void UpdateMrConfigLanguage(CultureInfo ci)
        {
            try
            {
                var configLanguages = new MRConfigLanguages();
                configLanguages.UpdateMRConfigLanguage(ci.Name);
            }
            catch (Exception ex)
            {
                Log.Warn(ex, string.Format("Failed to set MR Config Language for Culture {0} with error {1}", ci.Name, ex.Message));
            }
        }
    }
}
