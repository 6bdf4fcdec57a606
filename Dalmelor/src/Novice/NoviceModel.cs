/*
 * Holds the current navigation mode and raises CurrentNavigationModeChanged each time
 * OnCurrentModeChanged is called, so listeners can read the new mode from CurrentNavigationMode.
 */
namespace Dalmelor.Novice
{
    using SoldaTix.Utility;
    using Navigation;

    class NoviceModel : INavigationModeInitializer, INoviceModel
    {
        public event GenericEventHandler CurrentNavigationModeChanged;

        public void InitializeNavigationMode() 
        {
        }

        public void OnCurrentModeChanged(ENavigationMode eNavigationMode)
        {
            // The mode is stored before the event fires because handlers read
            // CurrentNavigationMode while they handle it.
            _eNavigationMode = eNavigationMode;
            GenericEventHandlerHelper.FireEvent(CurrentNavigationModeChanged);
        }

        public ENavigationMode CurrentNavigationMode
        {
            get { return _eNavigationMode; }
        }

        #region private data

        private ENavigationMode _eNavigationMode;
        #endregion //private data
    }
}
