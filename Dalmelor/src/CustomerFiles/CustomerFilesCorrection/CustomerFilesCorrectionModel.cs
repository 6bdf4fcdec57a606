using System;
using System.Collections.Generic;
using System.Linq;
using Formulation;
using InstrumentDrivers.Measurement;
using RaimaNet.Dao;
using Dalmelor.MeasureColor;
using SoldaTix;
using SoldaTix.CanSizes;
using SoldaTix.Formulation;
using SoldaTix.Paint;
using SoldaTix.Utility;
using GalsaRio.MelbeZa;
using Base803 = SoldaTix.Paint.Base803;

namespace Dalmelor.CustomerFiles.CustomerFilesCorrection {
    /// <summary>
    /// This class provides the model for the customer files correction functions.
    /// </summary>
    internal class CustomerFilesCorrectionModel : ICustomerFilesCorrectionModel
    {
        private readonly ICustomerFilesModel _customerFilesModel;
        private readonly FormulatorFactory _formulatorFactory;
        private readonly IInstalledDatabasesDao _installedDatabasesDao;
        private readonly IFormulaCostCalc _formulaCostCalc;
        /// <summary>
        /// This is overwritten on every Correct call.
        /// </summary>
        private string _selectedPriceBandUnit;
        private readonly string _quart;
        private readonly string _cost;
        private readonly string _priceBand;

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomerFilesCorrectionModel"/> class.
        /// </summary>
        /// <param name="customerFilesModel">The customer files model.</param>
        /// <param name="formulator">The formulator.</param>
        /// <param name="databases">The databases.</param>
        /// <param name="formulaCostCalc">The formula cost calculator.</param>
        /// <param name="quart">The quart.</param>
        /// <param name="cost">The cost.</param>
        /// <param name="priceBand">The price band.</param>
        public CustomerFilesCorrectionModel(ICustomerFilesModel customerFilesModel, FormulatorFactory formulator, IInstalledDatabasesDao databases, IFormulaCostCalc formulaCostCalc, string quart, string cost, string priceBand) {
            _customerFilesModel = customerFilesModel;
            _formulatorFactory = formulator;
            _installedDatabasesDao = databases;
            _formulaCostCalc = formulaCostCalc;
            _quart = quart;
            _cost = cost;
            _priceBand = priceBand;
        }

        /// <summary>
        /// Correct a formula using the given measurement.
        /// </summary>
        /// <param name="measurement">The measurement.</param>
        /// <param name="selectedPriceBandUnit"></param>
        /// <exception cref="MissingFormulaInformationForCorrectionException">Thrown in the case that critical information is missing to correct a formula.</exception>
        public List<IGeneratedFormulaItem> Correct(IMeasurement measurement, string selectedPriceBandUnit)
        {
            IDatabase database;
            // This is stored before the null checks because the cost projection below reads the
            // field. The query runs fully at ToList, so each call uses its own unit.
            _selectedPriceBandUnit = selectedPriceBandUnit;

            if (measurement == null) {
                throw new ArgumentNullException("measurement");
            }

            if (_customerFilesModel.Part == null)
            {
                // We cannot correct the formula without a part name.
                // The part name is used to find the database for the formula calculator.
                throw new MissingFormulaInformationForCorrectionException("Part");
            }

            ReflectanceSetFactory measFactory = new ReflectanceSetFactory();
            
            // The target comes from the saved formula, and the sample from the fresh measurement.
            ReflectanceSet targetReflectance = _customerFilesModel.FormulaColorItem.FormulaFormulationInfo.TargetReflectances;

            if (_customerFilesModel.FormulaColorItem.ColorCollectionItem.ColorCollectionDatabaseType == EDatabaseType.Drarebex)
            {
                // DMCcorrect cannot handle the composite Drarebex target reflectance because the Colors that
                // make it up may have come from multiple firms so there will be database conflicts.  We
                // need to get an array of reflectance sets because that will be handled correctly.
                targetReflectance = CustomerFilesUtility.PopulateAllReflectanceSets(targetReflectance);
            }

            ReflectanceSet sample = measFactory.CreateReflectanceSet(measurement);
            // The stored can size fills both size arguments, with the stored volume and a final 0.
            ICanSize canSize = new CanSize(_customerFilesModel.FormulaColorItem.CanSize, _customerFilesModel.FormulaColorItem.CanSize, _customerFilesModel.FormulaColorItem.CanVolume, 0);
            BaseSelectionFactory baseSelectionFactory = new BaseSelectionFactory();
            IlluminantSelectionFactory illuminantSelectionFactory = new IlluminantSelectionFactory();

            // Base correct is called in customer files if the user selects a bucket,
            // this could affect Raima tables so we need to use the default base
            Base803 tempBase = _customerFilesModel.FormulaColorItem.FormulaFormulationInfo.Base as Base803;
            // A Base803 saved with the formula is reused as is. Any other or missing base is
            // rebuilt from the item's identifier and display names.
            IBase computedBase = tempBase == null ? new Base(this._customerFilesModel.FormulaColorItem.BaseIdentifierName, this._customerFilesModel.FormulaColorItem.BaseDisplayName, 1) : tempBase;
            BaseSelection baseSelection = baseSelectionFactory.CreateBaseSelection(computedBase);
            
            // The first dash-separated segment of the part number picks the lookup. Any segment
            // containing "903" anywhere, such as "12903" from "12903-A", goes to the paint line
            // databases. A part with no dash is tested as a whole.
            if (_customerFilesModel.Part.Split('-').First().Contains("903")) {
                database = _installedDatabasesDao.GetPaintLineDatabasesForPartNumber(_customerFilesModel.Part);
            }
            else {
                database = _installedDatabasesDao.GetPaintDatabaseForPartNumber(_customerFilesModel.Part);
            }
            IFormulator formulator = _formulatorFactory.GetFormulatorForDatabase(database);
            IlluminantSelection illuminantSelection = illuminantSelectionFactory.CreateIlluminantSelection(_customerFilesModel.Illuminant);

            IList<string> productSelections = GetProductSelections(_customerFilesModel.FormulaColorItem);

            // Every corrected result becomes a Correction item with an empty name. Its pigments
            // and cost both come from the default can result. Units per can depend only on the can
            // volume and the unit, so every result gets the same value.
            return formulator.CorrectFromFormula(_customerFilesModel.FormulaColorItem.ColorCollectionItem.Name, database, sample, targetReflectance, productSelections,
                                          GetSelectedProduct(_customerFilesModel.FormulaColorItem, productSelections),
                                          _customerFilesModel.ColorantFile, canSize,
                                          baseSelection,
                                          illuminantSelection,
                                          _customerFilesModel.FormulaColorItem.PigmentQuantityList)
                    .Select(fResult => new {fResult, unitsPerCan = _formulaCostCalc.GetUnitsPerCan(canSize.Volume, _selectedPriceBandUnit, _quart)})
                    .Select(a => new{a.fResult, a.unitsPerCan, costStr = _formulaCostCalc.GetCostString(database, a.fResult.GetDefaultCanResult().PigmentQuantityList.ToList(), a.unitsPerCan, _quart, _cost, _priceBand, 1)})
                    .Select(a => new GeneratedFormulaItem(a.fResult.MatchRating,
                    a.fResult.GetDefaultCanResult().GetPigmentList(), String.Empty, EGeneratedFormulaType.Correction, false, a.costStr))
                    .Cast<IGeneratedFormulaItem>().ToList();
        }

        /// <summary>
        /// Gets the selected product.
        /// </summary>
        /// <param name="formulaColorItem">The formula color item.</param>
        /// <param name="productSelections">The product selections.</param>
        /// <returns></returns>
        private static string GetSelectedProduct(IFormulaColorItem formulaColorItem, IList<string> productSelections) {
            // An explicit collection product wins. Otherwise the last, least specific selection is
            // used. With no selections an empty product is passed.
            if (!StringUtils.IsEmpty(formulaColorItem.ColorCollectionItem.Product)) {
                return formulaColorItem.ColorCollectionItem.Product;
            }
            if (productSelections.Count > 0) {
                return productSelections[productSelections.Count - 1];
            }
            return "";
        }

        /// <summary>
        /// Gets the product selections.
        /// This list represents the most specific product to the least specific product.
        /// </summary>
        /// <param name="formulaColorItem">The formula color item.</param>
        /// <returns></returns>
        private static IList<string> GetProductSelections(IFormulaColorItem formulaColorItem) {
            // This list represents the most specific product to the least specific product.
            List<String> productSelections = new List<string>();
            // Options are taken only while they stay contiguous, so an empty option hides every
            // later one. For example, Option1 "A", Option2 empty and Option3 "C" give ["A"].
            if (!StringUtils.IsEmpty(formulaColorItem.Option1Value)) {
                productSelections.Add(formulaColorItem.Option1Value);
                if (!StringUtils.IsEmpty(formulaColorItem.Option2Value)) {
                    productSelections.Add(formulaColorItem.Option2Value);
                    if (!StringUtils.IsEmpty(formulaColorItem.Option3Value)) {
                        productSelections.Add(formulaColorItem.Option3Value);
                        if (!StringUtils.IsEmpty(formulaColorItem.Option4Value)) {
                            productSelections.Add(formulaColorItem.Option4Value);
                        }
                    }
                }
            }
            // This may be empty when Option1 is empty.
            return productSelections;
        }

        /// <summary>
        /// Adds the selected formula.
        /// This should only be used after a formula has been selected.
        /// </summary>
        /// <param name="generatedFormulaItem">The generated formula item that shall be added to the customer.</param>
        public void AddSelectedFormula(IGeneratedFormulaItem generatedFormulaItem) {
            // No check is made here that the item came from Correct.
            _customerFilesModel.AddGeneratedFormulaItemToCustomer(generatedFormulaItem);
        }
    }
}
