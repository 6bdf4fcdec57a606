/*
 * Holds the state behind a color harmony screen: the source color and its LCh value, the harmony
 * sources that are not disabled, the selected source, and the harmony results.
 * LoadSourceHarmonyColor stores a new source, resets the model and raises Reload. Harmonize then
 * turns the selected source into a fandeck, reads that fandeck's colors and passes them to the
 * harmony engine. Each accent maps to a fixed group of result sets: Safe to achromatic and
 * monochromatic, Statement to the ±30 neighbors, and Bold to complementary and the ±150 neighbors.
 * The getters and availability checks answer empty or false until Harmonize has run, but lighten,
 * darken and reset use the results directly and so need Harmonize first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ColorLibWrapper.ColorSpace;
using log4net;
using RaimaNet.Dao;
using Dalmelor.ColorHarmony.ColorHarmonyEngine;
using SoldaTix;
using SoldaTix.Fandeck;
using SoldaTix.Utility;
using GalsaRio.MelbeZa;

namespace Dalmelor.ColorHarmony
{
    public class ColorHarmonyModel : IColorHarmonyModel, IColorHarmonyLoader
    {
		#region Dependencies

        /// <summary>
        /// Supplies both the harmony sources that can be listed and the installed fandecks used to
        /// resolve formula books.
        /// </summary>
        private readonly ColorCollectionFactory _colorCollectionFactory;
        /// <summary>
        /// Read for the printer name and for the part number of the default harmony source.
        /// </summary>
        private readonly ISettingsWrapper _settingsWrapper;
        private readonly IColorHarmony _colorHarmony;
        private readonly IFandeckDao _fandeckDao;
        /// <summary>
        /// Only used to fetch the list of disabled harmony files, which PopulateColorCollectionList
        /// filters against.
        /// </summary>
        private readonly IMelbeZaDao _melbeZaDao;
        /// <summary>
        /// Fixed at construction; it backs both IsCloseVisible and IsWindowedMode.
        /// </summary>
        private readonly bool _windowMode;

        #endregion

        #region Fields

        /// <summary>
        /// Raised only by LoadSourceHarmonyColor, after the model has been reset; ClearListeners
        /// removes every subscriber at once.
        /// </summary>
        public event Action Reload = null;

        /// <summary>
        /// Null until LoadSourceHarmonyColor runs; the swatch, name and number properties fall back
        /// to Color.Empty or "" while it is null.
        /// </summary>
        private IColorCollectionItem _sourceColorItem;
        /// <summary>
        /// One list instance for the model's whole life, cleared and refilled in place, so a
        /// reference returned by GetAvailableHarmonySources shows later reloads.
        /// </summary>
        private readonly List<ColorCollectionListItem> _availableColorCollections;
        /// <summary>
        /// Null until Harmonize runs and set back to null by every ResetModel.
        /// </summary>
        private IColorHarmonyFandeckResultSet _harmonyResults;
        private LCh _sourceColorLCh;

        #endregion

        #region Constructor
        
        /// <summary>
        /// The list has to be created before ResetModel is called, because
        /// PopulateColorCollectionList clears and fills it.
        /// </summary>
        public ColorHarmonyModel(
            ColorCollectionFactory colorCollectionFactory,
            ISettingsWrapper settingsWrapper,
            IColorHarmony colorHarmony,
            IFandeckDao fandeckDao,
            IMelbeZaDao melbeZaDao,
            bool windowMode)
        {
            _colorCollectionFactory = colorCollectionFactory;
            _settingsWrapper = settingsWrapper;
            _colorHarmony = colorHarmony;
            _fandeckDao = fandeckDao;
            _windowMode = windowMode;
            _melbeZaDao = melbeZaDao;

            _availableColorCollections = new List<ColorCollectionListItem>();

            // Runs before any source color is loaded, so the source list and its default selection
            // are ready right away.
            ResetModel();
        }

        #endregion

        #region Methods

        public void ClearListeners()
        {
            Reload = null;
        }

        /// <summary>
        /// The source is stored first, then the old results are dropped so accents from the
        /// previous color cannot appear, and only then are listeners told to reload.
        /// </summary>
        public void LoadSourceHarmonyColor(IColorCollectionItem colorCollectionItem, LCh sourceColorLCh)
        {
            _sourceColorItem = colorCollectionItem;
            _sourceColorLCh = sourceColorLCh;

            ResetModel();

            ActionHelper.FireAction(Reload);
        }

        public IEnumerable<ColorCollectionListItem> GetAvailableHarmonySources()
        {
            // Returns the live list, not a copy.
            return _availableColorCollections;
        }

        public ColorCollectionListItem SelectedHarmonyColorCollection { get; set; }

        public bool IsCloseVisible
        {
            get { return _windowMode; }
        }

        public bool IsPrintVisible
        {
            // Printing is offered only when a printer name is configured; both null and "" hide
            // it.
            get { return !string.IsNullOrEmpty(_settingsWrapper.Printer); }
        }

        public bool IsWindowedMode()
        {
            return _windowMode;
        }

        public Color SourceColorSwatch
        {
            get
            {
                return _sourceColorItem == null 
                    ? Color.Empty
                    : _sourceColorItem.Color;
            }
        }

        public LCh SourceLCh
        {
            get
            {
                // When no LCh has been loaded, each call returns a new zero LCh instead of null.
                return _sourceColorLCh ?? new LCh(0,0,0);
            }
        }

        public string SourceColorName
        {
            get
            {
                return _sourceColorItem == null ? "" : _sourceColorItem.Name;
            }
        }

        public string SourceColorNumber
        {
            get
            {
                return _sourceColorItem == null ? "" : _sourceColorItem.Number;
            }
        }

        public IColorCollectionItem GetReferenceColorItem()
        {
            return _sourceColorItem;
        }

        /// <summary>
        /// True when any result in any of the accent's sets can be lightened; an empty set adds
        /// nothing, and an enum value not handled below throws.
        /// </summary>
        public bool IsLighterAvailable(ESelectedAccent selectedAccent)
        {
            if (_harmonyResults == null)
            {
                return false;
            }

            switch (selectedAccent)
            {
                case ESelectedAccent.Safe:
                    return IsLighterResultSetAvailable(_harmonyResults.GetAchromatic())
                        || IsLighterResultSetAvailable(_harmonyResults.GetMonochromatic());

                case ESelectedAccent.Statement:
                    return IsLighterResultSetAvailable(_harmonyResults.GetNearNeighborPlus30())
                        || IsLighterResultSetAvailable(_harmonyResults.GetNearNeighborMinus30());

                case ESelectedAccent.Bold:
                    return IsLighterResultSetAvailable(_harmonyResults.GetComplementary())
                        || IsLighterResultSetAvailable(_harmonyResults.GetFarNeighborPlus150())
                        || IsLighterResultSetAvailable(_harmonyResults.GetFarNeighborMinus150());

                default:
                    throw new ApplicationException(string.Format("Selected accent type [{0}] is not available", selectedAccent));
            }
        }

        /// <summary>
        /// Same shape as IsLighterAvailable, checked against IsDarkenAvailable on each result.
        /// </summary>
        public bool IsDarkerAvailable(ESelectedAccent selectedAccent)
        {
            if (_harmonyResults == null)
            {
                return false;
            }

            switch (selectedAccent)
            {
                case ESelectedAccent.Safe:
                    return IsDarkerResultSetAvailable(_harmonyResults.GetAchromatic())
                        || IsDarkerResultSetAvailable(_harmonyResults.GetMonochromatic());

                case ESelectedAccent.Statement:
                    return IsDarkerResultSetAvailable(_harmonyResults.GetNearNeighborPlus30())
                        || IsDarkerResultSetAvailable(_harmonyResults.GetNearNeighborMinus30());

                case ESelectedAccent.Bold:
                    return IsDarkerResultSetAvailable(_harmonyResults.GetComplementary())
                        || IsDarkerResultSetAvailable(_harmonyResults.GetFarNeighborPlus150())
                        || IsDarkerResultSetAvailable(_harmonyResults.GetFarNeighborMinus150());

                default:
                    throw new ApplicationException(string.Format("Selected accent type [{0}] is not available", selectedAccent));
            }
        }

        /// <summary>
        /// Same shape again, true when any result has moved away from its best match and can be
        /// reset.
        /// </summary>
        public bool IsResetAvailable(ESelectedAccent selectedAccent)
        {
            if (_harmonyResults == null)
            {
                return false;
            }

            switch (selectedAccent)
            {
                case ESelectedAccent.Safe:
                    return IsResetResultSetAvailable(_harmonyResults.GetAchromatic())
                        || IsResetResultSetAvailable(_harmonyResults.GetMonochromatic());

                case ESelectedAccent.Statement:
                    return IsResetResultSetAvailable(_harmonyResults.GetNearNeighborPlus30())
                        || IsResetResultSetAvailable(_harmonyResults.GetNearNeighborMinus30());

                case ESelectedAccent.Bold:
                    return IsResetResultSetAvailable(_harmonyResults.GetComplementary())
                        || IsResetResultSetAvailable(_harmonyResults.GetFarNeighborPlus150())
                        || IsResetResultSetAvailable(_harmonyResults.GetFarNeighborMinus150());

                default:
                    throw new ApplicationException(string.Format("Selected accent type [{0}] is not available", selectedAccent));
            }
        }

        /// <summary>
        /// Needs a loaded source item and a selected collection; without a selection
        /// GetSelectedFandeck fails on the null reference.
        /// </summary>
        public void Harmonize()
        {
            var selectedFandeck = GetSelectedFandeck();
            // For a formula book the collection name comes back null, because the colors are read
            // from the linked fandeck and not from a named collection.
            var collectionName = GetCollectionName(selectedFandeck, SelectedHarmonyColorCollection);

            var colorsToHarmonize = _fandeckDao.GetFandeckColorsForFandeck(
                selectedFandeck,
                collectionName,
                null,
                null,
                null,
                null,
                null);

            // Replaces any earlier results, so lighten and darken steps applied before are lost.
            _harmonyResults = _colorHarmony.Harmonize(_sourceColorLCh, colorsToHarmonize, _sourceColorItem.Name, _sourceColorItem.Number);
        }

        /// <summary>
        /// Fandeck and base fandeck sources are used as they are; a formula book is swapped for the
        /// first installed fandeck linked to its part number; any other type throws.
        /// </summary>
        private IDatabase GetSelectedFandeck()
        {
            var selectedHarmonySource = SelectedHarmonyColorCollection.Database;

            switch (selectedHarmonySource.Type)
            {
                case EDatabaseType.Fandeck:
                case EDatabaseType.BaseFandeck:
                    return selectedHarmonySource;
                case EDatabaseType.FormulaBook:
                    return FindFirstFandeckLinkedToFormulaBook(selectedHarmonySource.Part);
            }

            throw new ApplicationException(
            string.Format("The database type {0} is invalid for Color Harmony", selectedHarmonySource.Type));
        }

        private static string GetCollectionName(IDatabase fandeck, ColorCollectionListItem selectedHarmonyColorCollection)
        {
            // Formula book sources have no collection name of their own in the fandeck being read.
            if (selectedHarmonyColorCollection.Database.Type == EDatabaseType.FormulaBook)
            {
                return null;
            }

            return selectedHarmonyColorCollection.CollectionName;
        }

        /// <summary>
        /// Walks the fandecks in the order GetAllFandecks gives them and takes the first whose
        /// linked part numbers include the book, for example books linked to fandecks X and Y
        /// resolve to whichever comes first; throws if none match.
        /// </summary>
        private IDatabase FindFirstFandeckLinkedToFormulaBook(string formulaBookPartNumber)
        {
            var colorCollections = _colorCollectionFactory.GetAllFandecks();
            foreach (var fandeck in colorCollections)
            {
                if (fandeck.HasLinkedDatabases && fandeck.LinkedDatabasePartNumbers.Contains(formulaBookPartNumber))
                {
                    return fandeck;
                }
            }

            throw new ApplicationException("This formulabook is not linked to any installed fandeck and is therefore not valid for Color Harmony");
        }

        /// <summary>
        /// Returns a new empty list before Harmonize; after it, achromatic results come first, then
        /// monochromatic, skipping entries that have no current color.
        /// </summary>
        public IEnumerable<IHarmonyColor> GetSafeAccents()
        {
            if (_harmonyResults == null)
            {
                return new List<IHarmonyColor>();
            }

            var accents = new List<IHarmonyColor>();
            accents.AddRange(GetCurrentResult(_harmonyResults.GetAchromatic()));
            accents.AddRange(GetCurrentResult(_harmonyResults.GetMonochromatic()));
            return accents;
        }

        /// <summary>
        /// Plus-30 neighbors come before minus-30 neighbors in the returned list.
        /// </summary>
        public IEnumerable<IHarmonyColor> GetStatementAccents()
        {
            if (_harmonyResults == null)
            {
                return new List<IHarmonyColor>();
            }

            var accents = new List<IHarmonyColor>();
            accents.AddRange(GetCurrentResult(_harmonyResults.GetNearNeighborPlus30()));
            accents.AddRange(GetCurrentResult(_harmonyResults.GetNearNeighborMinus30()));
            return accents;
        }

        /// <summary>
        /// Complementary results come first, then plus-150, then minus-150.
        /// </summary>
        public IEnumerable<IHarmonyColor> GetBoldAccents()
        {
            if (_harmonyResults == null)
            {
                return new List<IHarmonyColor>();
            }

            var accents = new List<IHarmonyColor>();
            accents.AddRange(GetCurrentResult(_harmonyResults.GetComplementary()));
            accents.AddRange(GetCurrentResult(_harmonyResults.GetFarNeighborPlus150()));
            accents.AddRange(GetCurrentResult(_harmonyResults.GetFarNeighborMinus150()));
            return accents;
        }

        /// <summary>
        /// Steps every result in the accent's sets one notch lighter; an enum value not listed here
        /// does nothing, where the availability checks would throw.
        /// </summary>
        public void LightenSelectedAccent(ESelectedAccent selectedAccent)
        {
            switch (selectedAccent)
            {
                case ESelectedAccent.Safe:
                    LightenAccents(_harmonyResults.GetAchromatic());
                    LightenAccents(_harmonyResults.GetMonochromatic());
                    break;

                case ESelectedAccent.Statement:
                    LightenAccents(_harmonyResults.GetNearNeighborPlus30());
                    LightenAccents(_harmonyResults.GetNearNeighborMinus30());
                    break;

                case ESelectedAccent.Bold:
                    LightenAccents(_harmonyResults.GetFarNeighborPlus150());
                    LightenAccents(_harmonyResults.GetFarNeighborMinus150());
                    LightenAccents(_harmonyResults.GetComplementary());
                    break;
            }
        }

        /// <summary>
        /// Puts each result in the accent's sets back on its best match, undoing earlier lighten or
        /// darken steps.
        /// </summary>
        public void ResetLighterDarkerForSelectedAccent(ESelectedAccent selectedAccent)
        {
            switch (selectedAccent)
            {
                case ESelectedAccent.Safe:
                    ResetAccentsToBestResult(_harmonyResults.GetAchromatic());
                    ResetAccentsToBestResult(_harmonyResults.GetMonochromatic());
                    break;

                case ESelectedAccent.Statement:
                    ResetAccentsToBestResult(_harmonyResults.GetNearNeighborPlus30());
                    ResetAccentsToBestResult(_harmonyResults.GetNearNeighborMinus30());
                    break;

                case ESelectedAccent.Bold:
                    ResetAccentsToBestResult(_harmonyResults.GetFarNeighborPlus150());
                    ResetAccentsToBestResult(_harmonyResults.GetFarNeighborMinus150());
                    ResetAccentsToBestResult(_harmonyResults.GetComplementary());
                    break;
            }
        }

        /// <summary>
        /// Mirrors LightenSelectedAccent, stepping each result darker.
        /// </summary>
        public void DarkenSelectedAccent(ESelectedAccent selectedAccent)
        {
            switch (selectedAccent)
            {
                case ESelectedAccent.Safe:
                    DarkenAccents(_harmonyResults.GetAchromatic());
                    DarkenAccents(_harmonyResults.GetMonochromatic());
                    break;

                case ESelectedAccent.Statement:
                    DarkenAccents(_harmonyResults.GetNearNeighborPlus30());
                    DarkenAccents(_harmonyResults.GetNearNeighborMinus30());
                    break;

                case ESelectedAccent.Bold:
                    DarkenAccents(_harmonyResults.GetFarNeighborPlus150());
                    DarkenAccents(_harmonyResults.GetFarNeighborMinus150());
                    DarkenAccents(_harmonyResults.GetComplementary());
                    break;
            }
        }

        /// <summary>
        /// The list must be rebuilt before the default is chosen, because the selection is looked
        /// up in the new list.
        /// </summary>
        private void ResetModel()
        {
            _harmonyResults = null;

            PopulateColorCollectionList();
            InitializeSelectedColorCollection();
        }

        /// <summary>
        /// The saved default part wins when present; otherwise the first source is taken, and the
        /// selection stays null when no source is available. Example: parts A, B, C with default B
        /// selects B; with default D it selects A.
        /// </summary>
        private void InitializeSelectedColorCollection()
        {
            SelectedHarmonyColorCollection = null;

            // Compared with each item's Part, so no match means the fallback below is used.
            var defaultPartNumber = _settingsWrapper.DefaultColorHarmonySourcePartNumber;

            // Set the default collection to be the one that was saved in the settings file
            if (_availableColorCollections.Any(collection => collection.Part == defaultPartNumber))
            {
                SelectedHarmonyColorCollection = _availableColorCollections.First(collection => collection.Part == defaultPartNumber);
            }
            else if (_availableColorCollections.Count > 0)
            {
                // Set the default collection to be the first one
                SelectedHarmonyColorCollection = _availableColorCollections[0];
            }
        }

        /// <summary>
        /// Keeps the factory's order and leaves out every source whose unique collection name is on
        /// the disabled list.
        /// </summary>
        private void PopulateColorCollectionList()
        {
            _availableColorCollections.Clear();

            // Read once for each rebuild and then checked for every source.
            var disabledCustomHarmonyFiles = _melbeZaDao.GetDisabledHarmonyList();

            var harmonyColorCollectionSources = _colorCollectionFactory.GetAllColorHarmonySources();

            foreach (var colorCollection in harmonyColorCollectionSources)
            {
                // The match is on UniqueCollectionName, not Part.
                var customHarmonyFileKey = colorCollection.UniqueCollectionName;
                if (!disabledCustomHarmonyFiles.Contains(customHarmonyFileKey))
                {
                    _availableColorCollections.Add(colorCollection);
                }
            }
        }

        /// <summary>
        /// Any single result is enough; an empty set gives false.
        /// </summary>
        private static bool IsLighterResultSetAvailable(IEnumerable<IHarmonyResult> harmonyResults)
        {
            return harmonyResults.Any(harmonyResult => harmonyResult.IsLightenAvailable());
        }

        private static bool IsDarkerResultSetAvailable(IEnumerable<IHarmonyResult> harmonyResults)
        {
            return harmonyResults.Any(harmonyResult => harmonyResult.IsDarkenAvailable());
        }

        private static bool IsResetResultSetAvailable(IEnumerable<IHarmonyResult> harmonyResults)
        {
            return harmonyResults.Any(harmonyResult => harmonyResult.IsResetAvailable());
        }

        /// <summary>
        /// Applies the step to each result in turn; the result objects keep their own position, so
        /// repeated calls keep moving them.
        /// </summary>
        private static void LightenAccents(IEnumerable<IHarmonyResult> harmonyResults)
        {
            foreach (var harmonyResult in harmonyResults)
            {
                harmonyResult.Lighten();
            }
        }

        private static void DarkenAccents(IEnumerable<IHarmonyResult> harmonyResults)
        {
            foreach (var harmonyResult in harmonyResults)
            {
                harmonyResult.Darken();
            }
        }

        /// <summary>
        /// Returns each result to the best match found by the harmony engine.
        /// </summary>
        private static void ResetAccentsToBestResult(IEnumerable<IHarmonyResult> harmonyResults)
        {
            foreach (var harmonyResult in harmonyResults)
            {
                harmonyResult.ResetToBestResult();
            }
        }

        /// <summary>
        /// Leaves out results whose current color is null and builds the list at call time, so
        /// which colors it holds is fixed at that moment; GetCurrentResult is called twice for each
        /// kept result.
        /// </summary>
        private static IEnumerable<IHarmonyColor> GetCurrentResult(IEnumerable<IHarmonyResult> harmonyColors)
        {
            return harmonyColors.Where(harmonyResult => harmonyResult .GetCurrentResult() != null).Select(harmonyResult => harmonyResult.GetCurrentResult()).ToList();
        }
        
        #endregion
    }
}
