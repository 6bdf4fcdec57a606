/*
 * Holds the expert mode loader that receives rematches, supplied after construction through
 * SetExpertModeExternalLoader. LoadRematchAsMeasurement passes the reflectance set, swatch color
 * and selected formula item straight to OnRematchMeasurement. It throws ApplicationException if no
 * loader has been set yet.
 */
using System;
using System.Drawing;
using SoldaTix;

namespace Dalmelor.Expert.Rematch
{
    public class ExpertModelRematchContainer
    {
        private IExpertModeExternalLoaders _expertModeLoader;

        public void SetExpertModeExternalLoader(IExpertModeExternalLoaders expertModeLoader)
        {
            _expertModeLoader = expertModeLoader;
        }

        public virtual void LoadRematchAsMeasurement ( ReflectanceSet reflectanceSet, Color colorSwatch, IFormulaColorItem selectedFormulaColorItem )
        {
            VerifyInitialization();
            _expertModeLoader.OnRematchMeasurement(reflectanceSet, colorSwatch, selectedFormulaColorItem);
        }

        private void VerifyInitialization()
        {
            if (_expertModeLoader == null)
            {
                throw new ApplicationException("This object was not initialized correctly.  You must call SetExpertModeExternalLoader() before calling this method.");
            }
        }
    }
}
