/*
 * Backs the default color harmony source setting. It caches the collections from the factory and
 * maps between their unique display names and the part number stored in settings. Enable state and
 * the disabled list go to the MelbeZa DAO. The selected-source getter and setter read only the
 * cache filled by GetAvailableColorHarmonySources. Before that first call, the getter returns ""
 * and the setter stores "".
 */
using System.Collections.Generic;
using System.Linq;
using GalsaRio.MelbeZa;

namespace Dalmelor.Housekeeping.ColorHarmony
{
    public class ColorHarmonySetupModel : IColorHarmonySetupModel
    {
        private readonly ColorCollectionFactory _colorCollectionFactory;
        private readonly ISettingsWrapper _settingsWrapper;
        private readonly List<ColorCollectionListItem> _colorCollections;
        private readonly IMelbeZaDao _melbeZaDao;

        public event System.Action AvailableColorCollectionsChanged;

        public ColorHarmonySetupModel(ColorCollectionFactory colorCollectionFactory, ISettingsWrapper settingsWrapper, IMelbeZaDao melbeZaDao)
        {
            _colorCollectionFactory = colorCollectionFactory;
            _settingsWrapper = settingsWrapper;
            _melbeZaDao = melbeZaDao;
            _colorCollections = new List<ColorCollectionListItem>();
            _settingsWrapper.ColorCollectionListChanged += () => SoldaTix.Utility.ActionHelper.FireAction(AvailableColorCollectionsChanged);
        }

        public IEnumerable<string> GetAvailableColorHarmonySources()
        {
            // The cache is rebuilt on every call, and SelectedColorHarmonySource depends on it.
            _colorCollections.Clear();
            foreach (ColorCollectionListItem collection in _colorCollectionFactory.GetAllColorHarmonySources()) 
            {
                _colorCollections.Add(collection);
            }

            return _colorCollections.Select(colorCollection => colorCollection.UniqueCollectionName).ToList();
        }

        public string SelectedColorHarmonySource
        {
            get
            {
                string selectedPartNumber = _settingsWrapper.DefaultColorHarmonySourcePartNumber;
                // The first cached collection whose Part equals the stored part number supplies
                // the name. When there is no match, including when the cache is empty, "" is
                // returned.
                if (_colorCollections.Any(colorCollection => colorCollection.Part.Equals(selectedPartNumber))) 
                {
                    foreach (ColorCollectionListItem foundCollection in _colorCollections.Where(collection => collection.Part.Equals(selectedPartNumber))) 
                    {
                        return foundCollection.UniqueCollectionName;
                    }
                }
                return "";
            }
            set 
            {
                // An unknown name clears the stored part to "". If two collections share a name,
                // First takes the part of the earlier one. No change event is fired.
                if (_colorCollections.Any(colorCollection => colorCollection.UniqueCollectionName.Equals(value))) 
                {
                    _settingsWrapper.DefaultColorHarmonySourcePartNumber = _colorCollections.First(colorCollection => colorCollection.UniqueCollectionName.Equals(value)).Part;
                } 
                else 
                {
                    _settingsWrapper.DefaultColorHarmonySourcePartNumber = "";
                }
            }
        }

        public List<string> DisabledColorHarmonies 
        { 
            // Each read asks the DAO again, so the list reflects the latest stored enable states.
            get { return _melbeZaDao.GetDisabledHarmonyList(); } 
        }

        public bool UpdateHarmonyEnableState(string hName, bool isEnabled)
        {
            return _melbeZaDao.UpdateHarmonyEnableState(hName, isEnabled);
        }
    }
}
