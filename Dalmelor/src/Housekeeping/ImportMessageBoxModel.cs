/*
 * Holds the fixed list of fluid ounce choices offered on the import message box and the index of
 * the chosen entry. The list is built once in the constructor, and the same collection instance is
 * returned on every call. The selection is a plain index that starts at 0, the first entry, and it
 * is not checked against the list's bounds.
 */
using System.Collections.ObjectModel;

namespace Dalmelor.Housekeeping
{
    internal class ImportMessageBoxModel
    {
        ObservableCollection<string> _fluidOzList;
        int _flOzIdx;

        #region Constructors

        public ImportMessageBoxModel()
        {
            InitCollections();
        }

        #endregion

        #region Public Methods

        private void InitCollections()
        {
            _fluidOzList = new ObservableCollection<string>()
            {
                "1/32 US Fluid Ounce.",
                "1/48 US Fluid Ounce"
            };
        }

        /// <summary>
        /// Returns a list of available fluid ounce types.
        /// </summary>
        /// <returns></returns>
        public ObservableCollection<string> GetFluidOzList()
        {
            return (_fluidOzList);
        }

        /// <summary>
        /// Set the currently selected fluid ounce.
        /// </summary>
        /// <param name="flOzIdx"></param>
        public void SetFluidOzSelection (int flOzIdx)
        {
            _flOzIdx = flOzIdx;
        }

        /// <summary>
        /// Return the current fluid ounce selection.
        /// </summary>
        /// <returns></returns>
        public int GetFluidOzSelection()
        {
            return (_flOzIdx);
        }

        #endregion
    }
}
