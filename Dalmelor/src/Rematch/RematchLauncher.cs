/*
 * Sends a rematch (reflectance set, swatch color and selected formula item) to one of three
 * consumers, chosen by the current navigation mode and the formula search setting. In Expert mode
 * the data goes to the expert container and the mode is left as it is. Otherwise the data goes to
 * the measure-color or palette-search consumer, and then the navigation mode is switched to the
 * matching screen without running its initialization code.
 */
using System.Drawing;
using Dalmelor.CustomerFiles;
using Dalmelor.Navigation;
using Dalmelor.Expert.Rematch;
using SoldaTix;

namespace Dalmelor.Rematch
{
    public class RematchLauncher : IRematchLauncher
    {
        private readonly INavigationModel _navigationModel;
        private readonly ExpertModelRematchContainer _expertModelContainer;
        private readonly RematchConsumerContainer _measureColorRematchConsumer;
        private readonly RematchConsumerContainer _paletteSearchRematchConsumer;
        private readonly ISettingsWrapper _settingsWrapper;

        public RematchLauncher(INavigationModel navigationModel, ExpertModelRematchContainer expertModelContainer, RematchConsumerContainer measureColorRematchConsumer, RematchConsumerContainer paletteSearchRematchConsumer, ISettingsWrapper settingsWrapper)
        {
            _navigationModel = navigationModel;
            _expertModelContainer = expertModelContainer;
            _measureColorRematchConsumer = measureColorRematchConsumer;
            _paletteSearchRematchConsumer = paletteSearchRematchConsumer;
            _settingsWrapper = settingsWrapper;
        }

        /// <summary>
        /// All three arguments pass unchanged to exactly one LoadRematchAsMeasurement call, and
        /// nothing is returned.
        /// </summary>
        public void LaunchRematch(ReflectanceSet reflsToRematch, Color colorSwatch, IFormulaColorItem selectedFormulaColorItem)
        {
            // Expert mode is the only branch that makes no mode change, so the user stays on the
            // current screen.
            if (_navigationModel.CurrentMode == ENavigationMode.Expert)
            {
                _expertModelContainer.LoadRematchAsMeasurement(reflsToRematch, colorSwatch, selectedFormulaColorItem);
            }
            else
            {
                // Only FormulaOnly leads to measure color, and any other search option falls
                // through to palette search.
                if (_settingsWrapper.FormulaSearchOption == EFormulaSearchOptions.FormulaOnly)
                {
                    _measureColorRematchConsumer.LoadRematchAsMeasurement(reflsToRematch, colorSwatch, selectedFormulaColorItem);
                    // The data is loaded before the mode switch in both branches, and the switch
                    // uses the variant that skips initialization code.
                    _navigationModel.SetCurrentModeDontRunInitializationCode(ENavigationMode.MeasureColor);
                }
                else
                {
                    _paletteSearchRematchConsumer.LoadRematchAsMeasurement(reflsToRematch, colorSwatch, selectedFormulaColorItem);
                    _navigationModel.SetCurrentModeDontRunInitializationCode(ENavigationMode.PaletteSearch);
                }
            }
        }
    }
}
