/*
 * Exposes the About model's values to the view as bindable properties; its only addition is
 * joining the version and patch into one string. Every getter reads through to the model, so each
 * binding read rebuilds its list from the DAO. No PropertyChanged is raised.
 */
using System.Collections.Generic;
using SoldaTix.MVVM;

namespace Dalmelor.Housekeeping.About
{
    class AboutWombatViewModel : ViewModelBase
    {
        private readonly IAboutWombatModel _model;

        public AboutWombatViewModel(IAboutWombatModel model)
        {
            _model = model;
        } 

        public string WombatCBONumber
        {
            get { return _model.WombatCBONumber; }
        }

        public string WombatSWVersion
        {
            get
            {
                return string.Format(@"{0} {1}", _model.WombatSWVersion, _model.WombatSWPatch);
            }
        }

        public List<string> InstalledDatabases
        {
            get { return _model.InstalledDatabases; }
        }

        public List<string> InstalledPaintDatabases
        {
            get { return _model.PaintDatabases; }
        }

        public List<string> InstalledFandecks
        {
            get { return _model.FandeckDatabases; }
        }

        public List<string> InstalledFormulaBooks
        {
            get { return _model.FormulaBookDatabases; }
        }

        public List<string> InstalledPaintLines
        {
            get { return _model.PaintLineDatabases; }
        }

        public List<string> InstalledScreenSaversAndLogos
        {
            get { return _model.ScreenSaversAndLogos; }
        }
    }
}
