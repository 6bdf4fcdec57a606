/*
 * Opens help pages from a culture-specific Help folder next to the executable by starting a
 * process for the page's file path through an injected process factory. A page can be chosen by
 * navigation mode through a fixed mode-to-file table, by an explicit filename, or from the
 * navigation model's current mode. The folder is resolved on every launch from the calling
 * thread's culture, with a fallback to the English folder. A missing page raises
 * FileNotFoundException before any process is created.
 */
using System.IO;
using System.Threading;
using Dalmelor.Navigation;
using SoldaTix.Utility;

namespace Dalmelor.Help
{
    public class HelpLauncher : IHelpLauncher
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(HelpLauncher));
        readonly IProcessFactory _processFactory;
        private readonly IFileUtils _fileUtils;
        private readonly INavigationModel _navigationModel;
        private const string HelpFolder = "Help";
        private const string DefaultCulture = "en";
        const string ChineseSimplifiedResourcesDirectory = "zh-CN";

        public HelpLauncher(INavigationModel navigationModel) : this(new ProcessFactory(), new FileUtils(), navigationModel)
        {
        }

        /// <summary>
        /// This constructor lets subclasses supply their own process factory and file utilities.
        /// The public constructor uses ProcessFactory and FileUtils.
        /// </summary>
        protected HelpLauncher(IProcessFactory processFactory, IFileUtils fileUtils, INavigationModel navigationModel)
        {
            _processFactory = processFactory;
            _fileUtils = fileUtils;
            _navigationModel = navigationModel;
        }

        public void LaunchHelp(ENavigationMode currentMode)
        {
            var helpFileName = Path.Combine(GetHelpDirectory(), GetFileNameForMode(currentMode));
            LaunchHelpInBrowser(helpFileName);
        }

        public void LaunchHelp(string helpFileName){
            // The name is taken relative to the help folder. Path.Combine returns the second
            // argument unchanged if it is already rooted.
            var helpFileName1 = Path.Combine(GetHelpDirectory(), helpFileName);
            LaunchHelpInBrowser(helpFileName1);
        }

        public void LaunchHelp()
        {
            LaunchHelp(_navigationModel.CurrentMode);
        }

        void LaunchHelpInBrowser(string helpPath)
        {
            // Checking first means a missing page surfaces as FileNotFoundException carrying the
            // resolved path, and no process is created.
            if (!_fileUtils.FileExist(helpPath))
                throw new FileNotFoundException(string.Format(Properties.Strings.CouldNotFindHelpFile, helpPath));
            var process = _processFactory.Create();
            process.StartInfo = _processFactory.CreateStartInfo(helpPath);
            Log.Info(string.Format("Launching Help file [{0}]", helpPath));
            process.Start();
        }

        private string GetHelpDirectory()
        {
            var helpDirectory = GetExpectedHelpDirectory();
            // Only the folder is checked for the fallback. If the culture's folder exists but
            // lacks the page, LaunchHelpInBrowser still throws instead of trying <exe>\en\Help.
            if (!_fileUtils.DirectoryExist(helpDirectory))
            {
                return Path.Combine(_fileUtils.GetExecutingDirectory(), DefaultCulture, HelpFolder);
            }
            return helpDirectory;
        }

        private string GetExpectedHelpDirectory()
        {
            // Every culture whose two-letter name is "zh", zh-TW included, maps to the zh-CN
            // folder. Other cultures use the folder derived from the two-letter language name.
            // This reads CurrentCulture, not CurrentUICulture.
            if (IsCurrentCultureChinese())
            {
                return Path.Combine(_fileUtils.GetExecutingDirectory(), ChineseSimplifiedResourcesDirectory, HelpFolder);
            }
            return Path.Combine(_fileUtils.PathWithTwoLetterISOLanguageAtEnd(_fileUtils.GetExecutingDirectory()), HelpFolder);
        }

        static bool IsCurrentCultureChinese()
        {
            return StringUtils.EqualsIgnoreCase(Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName, "zh");
        }

        private static string GetFileNameForMode(ENavigationMode mode)
        {
            switch (mode)
            {
                case ENavigationMode.ColorHarmony:
                    return "ColorHarmony_landing.html";
                case ENavigationMode.CustomerFiles:
                    return "CustomerFiles_landing.html";
                case ENavigationMode.Expert:
                    return "ExpertMode_landing.html";
                case ENavigationMode.FormulaCorrection:
                    return "Correction_landing.html";
                case ENavigationMode.HomeMenu:
                    return "index.html";
                case ENavigationMode.Housekeeping:
                    return "Configuration_Settings.html";
                case ENavigationMode.LookupColor:
                    return "ColorLookup_landing.html";
                case ENavigationMode.ManualEntry:
                    return "ManualEntry_landing.html";
                case ENavigationMode.MeasureColor:
                    return "ColorMatch_landing.html";
                // PaletteSearch shares the ColorMatch page with MeasureColor. Any mode not listed
                // gets index.html.
                case ENavigationMode.PaletteSearch:
                    return "ColorMatch_landing.html";
                default:
                    return "index.html";
            }
        }
    }
}
