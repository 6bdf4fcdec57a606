/*
 * Holds the state behind the Expert Correction dialog: the mistint and target measurements
 * received from a shared measurement model, and four cascading selection lists (paint line,
 * product, can size, base) with their selected indices. Measurement events go to the mistint or
 * the target side according to IsMistintMeasurementMode, which also switches the measurement
 * model's mode determiner. Each list is built lazily when it is requested while empty. Index 0 of
 * the paint line, product and can size lists is an "all" entry. Changing a higher selection clears
 * the lower lists and re-selects the previous lower entry if it is still offered, else index 0.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using InstrumentDrivers.Measurement;
using Dalmelor.Measurement;
using SoldaTix;
using Dalmelor.Properties;
using SoldaTix.CanSizes;
using SoldaTix.Paint;
using SoldaTix.Utility;
using GalsaRio;
using GalsaRio.CustomerFiles;

namespace Dalmelor.Expert.Correction
{
    public class ExpertCorrectionModel : IExpertCorrectionModel
    {
        private readonly IPaintLineFactory _paintLineFactory;
        private readonly ISettingsWrapper _settingsWrapper;
        private readonly IMeasurementModeDeterminer _mistintMeasurementModeDeterminer;
        private readonly IMeasurementModeDeterminer _targetMeasurementModeDeterminer;
        private readonly IGalsaRio _galsaRio;
        private readonly IPaintLineGeometryFilter _paintLineGeometryFilter;

        private bool _isMistintMeasurementMode;

        /// <summary>
        /// Display list with "All" at index 0. The dictionary has no key for "All", so only indices
        /// from 1 up resolve to a database.
        /// </summary>
        private readonly List<string> _paintLineDisplayList;
        private readonly Dictionary<string, IDatabase> _displayNameToPaintLineDatabases;
        /// <summary>
        /// Products are plain strings with "All" at index 0, so no lookup dictionary is needed.
        /// </summary>
        private readonly List<string> _productList;

        private readonly List<string> _canSizeDisplayList;
        private readonly Dictionary<string, ICanSize> _displayNameToCanSizes;

        /// <summary>
        /// Unlike the other lists, the base list has no "All" entry, so index 0 is a real base
        /// whenever the list is non-empty.
        /// </summary>
        private readonly List<string> _baseDisplayList;
        private readonly Dictionary<string, IBase> _displayNameToBases;
        /// <summary>
        /// These indices point into the display lists above. They are read against the current list
        /// contents, so they must be reset or re-matched whenever a list is rebuilt.
        /// </summary>
        private int _selectedPaintLineIndex;
        private int _selectedProductIndex;
        private int _selectedCanSizeIndex;

        public IMeasurementModel MeasurementModel { get; private set; }

        public ExpertCorrectionModel(IPaintLineFactory paintLineFactory, ISettingsWrapper settingsWrapper,
                                     IMeasurementModel measurementModel, IMeasurementModeDeterminer mistintMeasurementMode,
                                     IMeasurementModeDeterminer targetMeasurementMode, IGalsaRio galsaRio,
                                     IPaintLineGeometryFilter paintLineGeometryFilter)
        {
            _paintLineFactory = paintLineFactory;
            _settingsWrapper = settingsWrapper;
            _mistintMeasurementModeDeterminer = mistintMeasurementMode;
            _targetMeasurementModeDeterminer = targetMeasurementMode;
            _galsaRio = galsaRio;
            _paintLineGeometryFilter = paintLineGeometryFilter;

            _paintLineDisplayList = new List<string>();
            _displayNameToPaintLineDatabases = new Dictionary<string, IDatabase>();
            _productList = new List<string>();

            _canSizeDisplayList = new List<string>();
            _displayNameToCanSizes = new Dictionary<string, ICanSize>();

            _baseDisplayList = new List<string>();
            _displayNameToBases = new Dictionary<string, IBase>();

            MeasurementModel = measurementModel;
            // Both handlers look at IsMistintMeasurementMode when the event arrives, so switching
            // mode between readings changes which side the next reading fills.
            measurementModel.MeasurementTaken += OnMeasurementTaken;
            measurementModel.MeasurementCompleted += OnMeasurementCompleted;
            // Besides clearing data, this sets mistint mode, so a new model starts in mistint mode
            // with empty lists and every index at 0.
            ClearAllMeasurementData();
        }

        public bool IsMistintMeasurementMode
        {
            get { return _isMistintMeasurementMode; }
            set
            {
                _isMistintMeasurementMode = value;
                // The setter also tells the shared measurement model which determiner to use, so
                // the flag and the active determiner stay in step. Setting the same value again
                // re-applies the determiner.
                MeasurementModel.SetCurrentMeasurementModeDeterminer(value
                                                                         ? _mistintMeasurementModeDeterminer
                                                                         : _targetMeasurementModeDeterminer);
            }
        }

        public event Action MistintMeasurementCompleted;
        public event Action TargetMeasurementCompleted;
        public event Action<string> MeasurementFailed;
        public event Action MistintMeasurementTaken;
        public event Action TargetMeasurementTaken;

        public IMeasurement MistintMeasurement { get; private set; }
        public IMeasurement TargetMeasurement { get; private set; }

        public IList<string> GetAvailablePaintLines()
        {
            // The paint line list always holds at least "All" once built, so it is built once and
            // then reused until it is cleared.
            if (_paintLineDisplayList.Count == 0) BuildPaintLineList();
            return _paintLineDisplayList;
        }

        public IList<string> GetAvailableProducts()
        {
            if (_productList.Count == 0) BuildProductList();
            return _productList;
        }

        public IList<string> GetAvailableCanSizes()
        {
            if (_canSizeDisplayList.Count == 0) BuildCanSizeList();
            return _canSizeDisplayList;
        }

        public IList<string> GetAvailableBases()
        {
            // With no "All" entry, a selection that yields no bases leaves this list empty, and it
            // is rebuilt on every call.
            if (_baseDisplayList.Count == 0) BuildBaseList();
            return _baseDisplayList;
        }

        public int SelectedPaintLineIndex
        {
            get { return _selectedPaintLineIndex; }
            set
            {
                // The field is written before refreshing so the rebuilt lists use the new paint
                // line. The order of the three refreshes matters: products first, then can sizes,
                // then bases, since each later list is built from the earlier selections.
                _selectedPaintLineIndex = value;
                RefreshProducts();
                RefreshCanSizes();
                RefreshBases();
            }
        }

        public int SelectedProductIndex
        {
            get { return _selectedProductIndex; }
            set
            {
                // The paint line is unchanged, so only the can size and base lists depend on the
                // new product.
                _selectedProductIndex = value;
                RefreshCanSizes();
                RefreshBases();
            }
        }

        public int SelectedCanSizeIndex
        {
            get { return _selectedCanSizeIndex; }
            set
            {
                _selectedCanSizeIndex = value;
                RefreshBases();
            }
        }

        public bool IsAllPaintLines()
        {
            // Index 0 is the "All" entry added first in BuildPaintLineList.
            return SelectedPaintLineIndex == 0;
        }

        /// <summary>
        /// This method is called when the paint line changes to ensure the product is also valid for the new paint line.
        /// </summary>
        private void RefreshProducts()
        {
            // With "All" selected there is no previous product to keep. Clearing the list makes
            // the next request rebuild it for the new paint line, and the index stays 0.
            if (IsAllProducts())
            {
                ClearProductList();
                return;
            }

            // GetSelectedProduct can't be used here.  It gets the selected product from the combo box
            //  and the combo box index has already updated before this is called.
            //  We need the selected product string before the active paint line changed.
            string lastSelectedProductName = GetSelectedProduct();
            ClearProductList();

            // The list was just cleared, so this first GetAvailableProducts call rebuilds it for
            // the current paint line.
            _selectedProductIndex = GetAvailableProducts().Contains(lastSelectedProductName) ?
                            GetAvailableProducts().IndexOf(lastSelectedProductName) : 0;
        }

        /// <summary>
        /// This method is called when the paint line and/or product changes to ensure the
        /// can size is valid.
        /// </summary>
        private void RefreshCanSizes()
        {
            if (IsAllCanSizes())
            {
                ClearCanSizeList();
                return;
            }

            // GetSelectedCanSize can't be used here.  It gets the selected canSize from the combo box
            //  and the combo box index has already updated before this is called.
            //  We need the selected CanSize before the active paint line and/or product changed.
            ICanSize lastSelectedCanSize = GetSelectedCanSize();
                ClearCanSizeList();

                // Matching by Name means a can size with the same name in the new list is
                // re-selected even if it comes from a different paint line.
                _selectedCanSizeIndex = GetAvailableCanSizes().Contains(lastSelectedCanSize.Name) ?
                        GetAvailableCanSizes().IndexOf(lastSelectedCanSize.Name) : 0;
        }

        /// <summary>
        /// Runs every time, because bases have no "All" entry to fall back on. When the base list
        /// is empty there is no previous base to keep, so index 0 is selected.
        /// </summary>
        private void RefreshBases()
        {
            // GetSelectedBase can't be used here.  It gets the selected bases from the combo box
            //  and the combo box index has already updated before this is called.
            //  We need the selected Base before the active paint line and/or product and/or can size changed.
            string lastSelectedBase = SelectedBaseIndex < _baseDisplayList.Count ? GetSelectedBaseName() : null;
            ClearBaseList();

            // We can just call SelectedBaseIndex setter since Base is the latest coordinate to be selected
            SelectedBaseIndex = GetAvailableBases().Contains(lastSelectedBase) ? 
                GetAvailableBases().IndexOf(lastSelectedBase) : 0;
        }

        /// <summary>
        /// A plain auto-property: base is the last level of the cascade, so changing it needs no
        /// refresh.
        /// </summary>
        public int SelectedBaseIndex { get; set; }

        /// <summary>
        /// Only the stored readings are dropped. A side whose measurement has completed keeps its
        /// color, while a side with only live readings has its preview color reset to Empty.
        /// </summary>
        public void ClearMeasurementAverage()
        {
            MeasurementModel.ClearStoredMeasurements();
            if (TargetMeasurement == null)
            {
                TargetColor = Color.Empty;
            }
            if (MistintMeasurement == null)
            {
                MistintColor = Color.Empty;
            }
        }

        public void ClearAllMeasurementData()
        {
            // This goes through the property setter, so the measurement model's determiner is also
            // switched back to mistint.
            IsMistintMeasurementMode = true;

            MistintMeasurement = null;
            MistintColor = Color.Empty;

            TargetMeasurement = null;
            TargetColor = Color.Empty;

            // Emptied lists are rebuilt from current sources on the next Get call.
            ClearPaintLineList();
            ClearProductList();
            ClearCanSizeList();
            ClearBaseList();

            // The fields are written directly because the setters would refresh against the
            // emptied lists.
            _selectedPaintLineIndex = 0;
            _selectedProductIndex = 0;
            _selectedCanSizeIndex = 0;
            // An auto-property, so writing it here triggers no refresh.
            SelectedBaseIndex = 0;
        }

        public Color MistintColor { get; private set; }
        public Color TargetColor { get; private set; }

        public bool IsMistintMeasured()
        {
            return MistintMeasurement != null;
        }

        public bool IsTargetMeasured()
        {
            return TargetMeasurement != null;
        }

        public bool IsAllProducts()
        {
            return SelectedProductIndex == 0;
        }

        public bool IsAllCanSizes()
        {
            return SelectedCanSizeIndex == 0;
        }

        /// <summary>
        /// A taken reading only updates the preview color. Only a completed reading stores the
        /// measurement that IsMistintMeasured checks.
        /// </summary>
        private void OnMistintMeasurementTaken(IMeasurement measurement)
        {
            MistintColor = measurement.Color;
            ActionHelper.FireAction(MistintMeasurementTaken);
        }

        private void OnMistintMeasurementCompleted(IMeasurement measurement)
        {
            // The completed measurement replaces any earlier one, and its color overwrites the
            // preview color from the last taken reading.
            MistintMeasurement = measurement;
            MistintColor = measurement.Color;
            ActionHelper.FireAction(MistintMeasurementCompleted);
        }

        private void OnTargetMeasurementTaken(IMeasurement measurement)
        {
            TargetColor = measurement.Color;
            ActionHelper.FireAction(TargetMeasurementTaken);
        }

        private void OnTargetMeasurementCompleted(IMeasurement measurement)
        {
            // Same pattern as the mistint side: storing the measurement is what makes
            // IsTargetMeasured return true.
            TargetMeasurement = measurement;
            TargetColor = measurement.Color;
            ActionHelper.FireAction(TargetMeasurementCompleted);
        }

        /// <summary>
        /// Routing reads the mode at the moment of the event, so which side is filled follows the
        /// setting then in force.
        /// </summary>
        private void OnMeasurementTaken(IMeasurement measurement)
        {
            if (IsMistintMeasurementMode)
            {
                OnMistintMeasurementTaken(measurement);
            }
            else
            {
                OnTargetMeasurementTaken(measurement);
            }
        }

        /// <summary>
        /// Completion uses the same mode check as taken readings, so a reading and its completion
        /// go to the same side as long as the mode does not change in between.
        /// </summary>
        private void OnMeasurementCompleted(IMeasurement measurement)
        {
            if (IsMistintMeasurementMode)
            {
                OnMistintMeasurementCompleted(measurement);
            }
            else
            {
                OnTargetMeasurementCompleted(measurement);
            }
        }

        private void BuildPaintLineList()
        {
            ClearPaintLineList();
            // Paint lines are filtered for the currently selected instrument after sorting, so the
            // displayed order follows the factory's sort.
            List<IDatabase> sortedPaintLines = _paintLineFactory.GetSortedPaintLines();
            IEnumerable<IDatabase> filteredPaintLines = _paintLineGeometryFilter.FilterAvailablePaintDatabases(sortedPaintLines, _settingsWrapper.CurrentlySelectedInstrument);

            // "All" goes in first so index 0 means all paint lines, and each later list index is
            // one past the database's position among the filtered results.
            _paintLineDisplayList.Add(Strings.AllPaintLines);
            foreach (IDatabase db in filteredPaintLines)
            {
                // The display name is the dictionary key. Dictionary.Add throws if two databases
                // produce the same name.
                string displayName = ColorCollectionFactory.GetUniqueDisplayName(db, filteredPaintLines);
                _paintLineDisplayList.Add(displayName);
                _displayNameToPaintLineDatabases.Add(displayName, db);
            }
        }

        private void ClearPaintLineList()
        {
            _paintLineDisplayList.Clear();
            _displayNameToPaintLineDatabases.Clear();
        }

        private void BuildProductList()
        {
            ClearProductList();
            _productList.Add(Strings.AllProducts);
            // With all paint lines selected, the products come from the databases already in the
            // paint line dictionary. If that dictionary is empty, the list holds only "All".
            if (IsAllPaintLines())
            {
                // Handle All PaintLines Selected
                foreach (IDatabase database in _displayNameToPaintLineDatabases.Values)
                {
                    _productList.AddRange(_galsaRio.GetListofProductsFor(database));
                }
            }
            else
            {
                _productList.AddRange(_galsaRio.GetListofProductsFor(GetSelectedPaintLine()));
            }
        }

        private void BuildCanSizeList()
        {
            ClearCanSizeList();
            _canSizeDisplayList.Add(Strings.AllCanSizes);
            if (IsAllPaintLines())
            {
                // Handle All PaintLines Selected
                var allCanSizes = new List<ICanSize>();
                foreach (IDatabase database in _displayNameToPaintLineDatabases.Values)
                {
                    // The product filter is applied per database only when a specific product is
                    // selected.
                    allCanSizes.AddRange(IsAllProducts() ? _galsaRio.GetCanSizesFor(database) : _galsaRio.GetCanSizesFor(database, GetSelectedProduct()));
                }

                // Sizes gathered from every database are reduced to distinct, ordered entries
                // before they are keyed by name.
                foreach (ICanSize canSize in CanSize.GetAllDistinctOrderedCanSizes(allCanSizes))
                {
                    _canSizeDisplayList.Add(canSize.Name);
                    _displayNameToCanSizes.Add(canSize.Name, canSize);
                }
            }
            else
            {
                
                // One database is queried, with or without the product filter, and the result is
                // made distinct and ordered as in the branch above.
                foreach (ICanSize canSize in IsAllProducts() ? 
                            CanSize.GetAllDistinctOrderedCanSizes(_galsaRio.GetCanSizesFor(GetSelectedPaintLine())) :
                    CanSize.GetAllDistinctOrderedCanSizes(_galsaRio.GetCanSizesFor(GetSelectedPaintLine(), GetSelectedProduct())))
                
                {
                    _canSizeDisplayList.Add(canSize.Name);
                    _displayNameToCanSizes.Add(canSize.Name, canSize);
                }
            }
        }

        private void BuildBaseList()
        {
            ClearBaseList();
            // No "All" entry is added, so a selection with no bases leaves both base collections
            // empty.
            if (IsAllPaintLines())
            {
                // Handle All PaintLines Selected
                var allBases = new List<IBase>();
                // GetBasesForDatabase applies the current product and can size filters to each
                // database before the results are merged.
                foreach (IDatabase database in _displayNameToPaintLineDatabases.Values)
                {
                    allBases.AddRange(GetBasesForDatabase(database));
                }

                foreach (IBase databaseBase in Base.GetAllDistinctOrderedBases(allBases))
                {
                    _baseDisplayList.Add(databaseBase.DisplayName);
                    _displayNameToBases.Add(databaseBase.DisplayName, databaseBase);
                }
            }
            else
            {
                foreach (IBase databaseBase in Base.GetAllDistinctOrderedBases(GetBasesForDatabase(GetSelectedPaintLine())))
                {
                    _baseDisplayList.Add(databaseBase.DisplayName);
                    _displayNameToBases.Add(databaseBase.DisplayName, databaseBase);
                }
            }
        }







        public IDatabase GetSelectedPaintLine()
        {
            if (IsAllPaintLines())
            { throw new ApplicationException("Cannot get selected PaintLine because all PaintLines are selected"); }
            // The index selects a display name, and the name selects the database. Index 0 is
            // excluded above because "All" has no dictionary entry.
            return _displayNameToPaintLineDatabases[_paintLineDisplayList[SelectedPaintLineIndex]];
        }

        public string GetSelectedProduct()
        {
            if (IsAllProducts())
            { throw new ApplicationException("Cannot get selected Product because all Products are selected"); }
            // Products are stored as strings, so the list entry itself is the result.
            return _productList[SelectedProductIndex];
        }

        public ICanSize GetSelectedCanSize()
        {
            if (IsAllCanSizes())
            { throw new ApplicationException("Cannot get selected CanSize because all CanSizes are selected"); }
            // Resolved the same way as the paint line: index to display name, then display name to
            // ICanSize.
            return _displayNameToCanSizes[_canSizeDisplayList[SelectedCanSizeIndex]];
        }

        private string GetSelectedBaseName()
        {
            // There is no range check. An empty base list or an index past its end makes the List
            // indexer throw.
            return _baseDisplayList[SelectedBaseIndex];
        }

        public IBase GetSelectedBase()
        {
            // This does not build the list, so GetAvailableBases or a refresh must have filled it
            // first.
            return _displayNameToBases[GetSelectedBaseName()];
        }

        /// <summary>
        /// Chooses one of four GalsaRio queries from the product and can size selections for a
        /// single database. BuildBaseList calls it once per paint line or once for the selected
        /// paint line.
        /// </summary>
        private IEnumerable<IBase> GetBasesForDatabase(IDatabase db)
        {
            // The user can search all PaintLines > All Products > All CanSizes.
            if (IsAllProducts() && IsAllCanSizes())
            {
                return _galsaRio.GetBasesForDatabase(db);
            }

            // The user can search all PaintLines > All Products > A specific CanSize.
            if (IsAllProducts() && !IsAllCanSizes())
            {
                return _galsaRio.GetBasesForDatabaseAndCanSize(db, GetCanSizeSearchFilter());
            }

            // The user can search all PaintLines > A specific Product > All CanSizes.
            if (!IsAllProducts() && IsAllCanSizes())
            {
                return _galsaRio.GetBasesForDatabaseAndProductLine(db, GetSelectedProduct());
            }

            // The user can search all PaintLines > A specific Product > A specific CanSize.
            return _galsaRio.GetBasesForDatabase(db, GetSelectedProduct(), GetCanSizeSearchFilter());

        }

        private ICanSize GetCanSizeSearchFilter()
        {
            // Each branch above that calls this has already ruled out "all can sizes", so it
            // returns the selected size there.
            return IsAllCanSizes() ? null : GetSelectedCanSize();
        }

        private void ClearProductList()
        {
            _productList.Clear();
        }

        private void ClearCanSizeList()
        {
            _canSizeDisplayList.Clear();
            _displayNameToCanSizes.Clear();
        }

        private void ClearBaseList()
        {
            _baseDisplayList.Clear();
            _displayNameToBases.Clear();
        }

    }
}
