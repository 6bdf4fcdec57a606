/*
 * Sets the Language of a SystemConfig COM object from a language code string. The string is tested
 * against a fixed sequence of two-letter substrings, and the first match picks the language name.
 * Chinese needs both zh and a region code, either cn or tw. A string that matches none of them
 * only logs a warning and assigns nothing.
 */
using System;
using CONFIGLib;
using SoldaTix.Utility;
using log4net;

namespace Dalmelor
{
    public class MRConfigLanguages : IMRConfigLanguages
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof (MRConfigLanguages));

        public void UpdateMRConfigLanguage(string selectedLanguage)
        {
            // Creates the COM component SystemConfig (class id 4CFF2BCD-7CC1-11D3-8746-00C04F394BAD).
            // If no class is registered under that id, the call throws.
            ISystemConfig systemConfig = new SystemConfig();

            // Each test is a substring search, so the order of the tests decides which one wins;
            // for "zh-TW" the en, de, es, it, fr and zh-with-cn tests all fail before the
            // zh-with-tw test sets ChineseTrad.
            if (StringUtils.ContainsIqnoreCase(selectedLanguage, "en"))
            {
                systemConfig.Language = "English";
            }
            else if (StringUtils.ContainsIqnoreCase(selectedLanguage, "de"))
            {
                systemConfig.Language = "German";
            }
            else if (StringUtils.ContainsIqnoreCase(selectedLanguage, "es"))
            {
                systemConfig.Language = "Spanish";
            }
            else if (StringUtils.ContainsIqnoreCase(selectedLanguage, "it"))
            {
                systemConfig.Language = "Italian";
            }
            else if (StringUtils.ContainsIqnoreCase(selectedLanguage, "fr"))
            {
                systemConfig.Language = "French";
            }
            else if (StringUtils.ContainsIqnoreCase(selectedLanguage, "zh") && StringUtils.ContainsIqnoreCase(selectedLanguage, "cn"))
            {
                systemConfig.Language = "ChineseSimp";
            }
            else if (StringUtils.ContainsIqnoreCase(selectedLanguage, "zh") && StringUtils.ContainsIqnoreCase(selectedLanguage, "tw"))
            {
                systemConfig.Language = "ChineseTrad";
            }
            else if (StringUtils.ContainsIqnoreCase(selectedLanguage, "pt"))
            {
                systemConfig.Language = "Portuguese";
            }
            else if (StringUtils.ContainsIqnoreCase(selectedLanguage, "ja"))
            {
                systemConfig.Language = "Japanese";
            }
            else if (StringUtils.ContainsIqnoreCase(selectedLanguage, "da"))
            {
                systemConfig.Language = "Danish";
            }
            else if (StringUtils.ContainsIqnoreCase(selectedLanguage, "nl"))
            {
                systemConfig.Language = "Dutch";
            }
            else if (StringUtils.ContainsIqnoreCase(selectedLanguage, "ru"))
            {
                systemConfig.Language = "Russian";
            }
            else
            {
                Log.WarnFormat("Don't know about language {0}", selectedLanguage);
            }
        }
    }
}
