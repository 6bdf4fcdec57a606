using log4net;
using Microsoft.Win32;
using SoldaTix;

namespace EvreRo.Tinters
{
    /// <summary>
    /// Shows the dispenser driver's own configuration editor for a configuration file.
    /// </summary>
    public class IDDConfigShower: IIDDConfigShower
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(IDDConfigShower));

        /// <summary>
        /// Loads the file into the dispenser driver, then opens its editor at the safe user level.
        /// </summary>
        public void Show(string configFileName)
        {
            var dispenser = IdexControllerWrapper.CreateDispenser2Wrapper();
            dispenser.StartInit(configFileName);
            Log.InfoFormat("IDD configuration editor for {0} closed with {1}", configFileName, dispenser.ShowConfigEditor(UserLevelSafe));
        }

        private const int UserLevelSafe = 10;
    }
}
