/*
 * Backs a colour search used for harmony. It lists the harmony-source collections the factory
 * offers, minus those the DAO reports as disabled, and searches the colours of the selected
 * collection or of every listed collection. Matches are kept as fresh ColorCollectionItem copies.
 * A caller picks one of them through SelectFilteredColorCollectionItem, which raises
 * ColorCollectionItemSelected. ResetModel runs at construction and again on
 * InitializeNavigationMode, which also raises Reload so that listeners can rebuild their views.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using log4net;
using Dalmelor.Navigation;
using SoldaTix;
using SoldaTix.Utility;
using GalsaRio;
using GalsaRio.MelbeZa;

namespace Dalmelor.ColorHarmony
{
    public class HarmonySearchColorModel : IHarmonySearchColorModel, ISearchColorHarmonyColor, INavigationModeInitializer
    {        
        private readonly ColorCollectionFactory _colorCollectionFactory;
        private readonly IGalsaRio _galsaRio;
        private readonly List<ColorCollectionListItem> _colorCollections;
        private readonly List<IColorCollectionItem> _filteredColorItems;
        private readonly IMelbeZaDao _melbeZaDao;

        private static readonly ILog Log = LogManager.GetLogger(typeof(HarmonySearchColorModel));

        public HarmonySearchColorModel(ColorCollectionFactory colorCollectionFactory, IGalsaRio galsaRio, IMelbeZaDao melbeZaDao)
        {
            _colorCollectionFactory = colorCollectionFactory;
            _galsaRio = galsaRio;
            _melbeZaDao = melbeZaDao;
            _colorCollections = new List<ColorCollectionListItem>();
            _filteredColorItems = new List<IColorCollectionItem>();

            // An item meaning all collections. GetColorsForCurrentColorCollection compares the
            // selection against it with Equals to decide whether to search across every listed
            // collection.
            AllColorCollectionListItem = new ColorCollectionListItem { CollectionName = Properties.Strings.AllColorCollections };

            ResetModel();
        }

        public void ClearListeners()
        {
            // Drops every subscriber to both events. Assigning null is allowed because they are
            // field-like events declared in this class.
            Reload = null;
            ColorCollectionItemSelected = null;
        }

        #region Action

        public event Action Reload;
        public event Action<IColorCollectionItem> ColorCollectionItemSelected;

        #endregion

        #region IHarmonySearchColorModel Interface

        public IEnumerable<IColorCollectionItem> FilteredColorCollectionItems
        {
            get { return _filteredColorItems; }
        }

        public ObservableCollection<ColorCollectionListItem> GetListOfColorCollections()
        {
            // The list is rebuilt from the factory and the disabled list on every call. A new
            // ObservableCollection is returned, so adding to or removing from it does not change
            // _colorCollections.
            PopulateColorCollectionList();

            var colorCollections = new ObservableCollection<ColorCollectionListItem>();
            foreach (var colorCollection in _colorCollections)
            {
                colorCollections.Add(colorCollection);
            }

            return colorCollections;
        }

        public ColorCollectionListItem SelectedColorCollection { get; set; }

        public void SearchColorCollectionItems(string searchFilter)
        {
            // Results from a previous search are discarded, even if the new search matches
            // nothing.
            _filteredColorItems.Clear();

            var colors = GetColorsForCurrentColorCollection();

            //ignore the search filter if it's null or empty
            var lowerCaseSearchFilter = (searchFilter ?? string.Empty).ToLower();
            // Case-insensitive substring match on name or number; an empty filter matches every
            // colour because Contains("") is true. For example, the filter "BLU" becomes "blu" and
            // matches a colour named "Sky Blue" or numbered "blu-12".
            var matchingColorItems = colors.Where(c => c.Name.ToLower().Contains(lowerCaseSearchFilter) || c.Number.ToLower().Contains(lowerCaseSearchFilter));
            foreach (var colorItem in matchingColorItems)
            {
                // Each match is copied into a new item. An empty source colour gets the HTML form
                // of white as HexColor, the paint line fields are filled only for Formulate
                // collections, and can size, volume and product are left blank.
                _filteredColorItems.Add(new ColorCollectionItem()
                                            {
                                                Name = colorItem.Name,
                                                Number = colorItem.Number,
                                                Color = colorItem.Color,
                                                LCh = colorItem.LCh,
                                                HexColor = colorItem.Color == System.Drawing.Color.Empty ? System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.White) : System.Drawing.ColorTranslator.ToHtml(colorItem.Color),
                                                ColorSwatchVisible = ColorCollectionItem.GetColorSwatchVisibility(colorItem.Color),
                                                ColorCollection = colorItem.ColorCollection,
                                                ColorCollectionPartNumber = colorItem.ColorCollectionPartNumber,
                                                ColorCollectionDatabaseType = colorItem.ColorCollectionDatabaseType,
                                                PaintDatabase = GetPaintLineForColorCollectionItem(colorItem),
                                                PaintDatabasePartNumber = GetPaintLinePartNumberForColorCollectionItem(colorItem),
                                                CanSize = string.Empty,
                                                CanVolume = 0,
                                                Product = string.Empty
                                            });
            }
        }

        public void SelectFilteredColorCollectionItem(IColorCollectionItem selectedColorCollectionItem)
        {
            // Contains relies on the item's Equals, and every search creates new objects, so
            // callers should pass an item taken from FilteredColorCollectionItems after the latest
            // search. Otherwise the attempt is logged, an ApplicationException is thrown and no
            // event fires.
            if (!_filteredColorItems.Contains(selectedColorCollectionItem))
            {
                Log.Error("The user tried to select a search color collection item that does not exist");
                throw new ApplicationException("The item that you are attempting to select does not exist");
            }

            ActionHelper.FireAction(ColorCollectionItemSelected, selectedColorCollectionItem);
        }

        #endregion

        public void InitializeNavigationMode()
        {
            // Reload fires after the reset, so listeners read the refreshed collection list and
            // the empty results.
            ResetModel();
            ActionHelper.FireAction(Reload);
        }

        private void ResetModel()
        {
            // The selection ends up as the all-collections item, with no results and a freshly
            // filtered collection list.
            SelectedColorCollection = null;
            AllColorCollections = true;
            SelectedColorCollection = AllColorCollectionListItem;
            _filteredColorItems.Clear();
            PopulateColorCollectionList();
        }

        private void PopulateColorCollectionList()
        {
            _colorCollections.Clear();

            // A collection is skipped when its UniqueCollectionName appears in this list;
            // List<string>.Contains uses ordinal, case-sensitive equality.
            List<string> disabledList = _melbeZaDao.GetDisabledHarmonyList();

            foreach (ColorCollectionListItem collectionListItem in _colorCollectionFactory.GetAllColorHarmonySources())
            {
                string uniqueName = collectionListItem.UniqueCollectionName;

                if (disabledList.Contains(uniqueName) == false)
                {
                    _colorCollections.Add(collectionListItem);
                }
            }
        }

        public bool AllColorCollections { get; set; }

        private IEnumerable<IColorItem> GetColorsForCurrentColorCollection()
        {
            // For the all-collections item, colours are gathered from every collection in
            // _colorCollections that has a Database, which leaves out disabled collections and
            // those without a database. Any other selection is queried directly by its Database
            // and CollectionName.
            if (SelectedColorCollection.Equals(AllColorCollectionListItem))
            {
                var colors = new List<IColorItem>();

                foreach (ColorCollectionListItem collectionListItem in _colorCollections.Where(collection => collection.Database != null))
                {
                    colors.AddRange(_galsaRio.GetColorsItemsForColorCollection(collectionListItem.Database, collectionListItem.CollectionName));
                }
                return colors;
            }

            return _galsaRio.GetColorsItemsForColorCollection(SelectedColorCollection.Database,
                                                               SelectedColorCollection.CollectionName);
        }



        public ColorCollectionListItem AllColorCollectionListItem { get; set; }

        private static string GetPaintLineForColorCollectionItem(IColorItem colorItem)
        {
            // Both helpers return the collection name or part number only for Formulate database
            // items, and an empty string otherwise.
            if (colorItem.ColorCollectionDatabaseType == EDatabaseType.Formulate)
            {
                return colorItem.ColorCollection;
            }
            return "";
        }

        private static string GetPaintLinePartNumberForColorCollectionItem(IColorItem colorItem)
        {
            if (colorItem.ColorCollectionDatabaseType == EDatabaseType.Formulate)
            {
                return colorItem.ColorCollectionPartNumber;
            }
            return "";
        }
    }
}
