 /*
  * Holds one generated formula: its color, formulation, delimiters, colorant list, can size, base
  * and option fields. The constructor gives it an empty unavailable-can-size list, and everything
  * else starts at its default. Clone makes a copy that deep-copies the color item, the formulation
  * info and each colorant. The copy shares the delimiters and the unavailable-can-size list with
  * the source. ToString joins a fixed subset of the fields into one diagnostic line.
  */
 using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SoldaTix.CanSizes;

namespace SoldaTix
{
    public class FormulaColorItem : IFormulaColorItem, ICloneable
    {
        public FormulaColorItem()
        {
            // Starting with an empty list lets callers add to or enumerate unavailable sizes
            // without a null check, though the setter can still replace it with null.
            UnavailableCanSizes = new List<ICanSize>();
        }

        public EGeneratedFormulaType GeneratedFormulaType { get; set; }
        public IColorCollectionItem ColorCollectionItem { get; set; }
        public IFormulaFormulationInfo FormulaFormulationInfo { get; set; }
        public IDelimiters Delimiters { get; set; }
        public IList<IPigmentQuantity> PigmentQuantityList { get; set; }
        public double DeltaE { get; set; }
        public string PopupMessage { get; set; }

        public string CanSize { get; set; }
        public string DefaultCanSize { get; set; }
        public string BaseDisplayName { get; set; }
        public string BaseIdentifierName { get; set; }
        public string CalSetName { get; set; }
        public Guid CustomerFileCustomerID { get; set; }
        public Guid CustomerFileFormulaID { get; set; }
        public IList<ICanSize> UnavailableCanSizes { get; set; }
        public string FormulaCode { get; set; }
        public string FormulaCost { get; set; }
        public string BaseBarcode { get; set; }
        public string ScannedOrDefaultBarcode { get; set; }
        public string PaintProduct { get; set; }
        public string Option1Value { get; set; }
        public string Option2Value { get; set; }
        public string Option3Value { get; set; }
        public string Option4Value { get; set; }
        public string Option1Title { get; set; }
        public string Option2Title { get; set; }
        public string Option3Title { get; set; }
        public string Option4Title { get; set; }
        public bool IsCustomBase { get; set; }
        public float CanVolume { get; set; }
        public double FileGloss { get; set; }
        public Guid DispenseQueueUniqueIdentifier { get; set; }

        public Boolean IsDispenseByWeight { get; set; }
        #region Cloning

        /// <summary>
        /// Copies only the properties named in the initializer below, plus the colorant list.
        /// FormulaCost, CalSetName and IsDispenseByWeight stay at their defaults on the copy, so a
        /// new property must be added here to carry over.
        /// </summary>
        public object Clone()
        {
            IFormulaFormulationInfo formulaFormulationInfo = null;
            if (FormulaFormulationInfo != null)
            {
                // Cloned only when present, so a null formulation stays null on the copy; the cast
                // expects Clone to return the same interface type.
                formulaFormulationInfo = (IFormulaFormulationInfo)FormulaFormulationInfo.Clone();
            }
            // Delimiters and UnavailableCanSizes are assigned by reference, so later changes to
            // either object show in both source and copy. The other fields here are strings, value
            // types or clones.
            var toReturn = new FormulaColorItem
            {
                GeneratedFormulaType = GeneratedFormulaType,
                Delimiters = Delimiters,
                ColorCollectionItem = ColorCollectionItem == null ? null : (IColorCollectionItem)ColorCollectionItem.Clone(),
                FormulaFormulationInfo = formulaFormulationInfo,
                DeltaE = DeltaE,
                PopupMessage = PopupMessage,
                CanSize = CanSize,
                DefaultCanSize = DefaultCanSize,
                CanVolume = CanVolume,
                BaseDisplayName = BaseDisplayName,
                BaseIdentifierName = BaseIdentifierName,
                IsCustomBase = IsCustomBase,
                PaintProduct = PaintProduct,
                Option1Title = Option1Title,
                Option2Title = Option2Title,
                Option3Title = Option3Title,
                Option4Title = Option4Title,
                Option1Value = Option1Value,
                Option2Value = Option2Value,
                Option3Value = Option3Value,
                Option4Value = Option4Value,
                UnavailableCanSizes = UnavailableCanSizes,
                CustomerFileCustomerID = CustomerFileCustomerID,
                CustomerFileFormulaID = CustomerFileFormulaID,
                FormulaCode = FormulaCode,
                BaseBarcode = BaseBarcode,
                ScannedOrDefaultBarcode = ScannedOrDefaultBarcode,
                FileGloss = FileGloss,
                DispenseQueueUniqueIdentifier = DispenseQueueUniqueIdentifier
            };
            // A null colorant list stays null on the copy rather than becoming empty.
            if (PigmentQuantityList != null)
            {
                // The copy always gets an ObservableCollection, whatever list type the source
                // held, so a cloned item raises collection-change events even if its source did
                // not.
                toReturn.PigmentQuantityList = new ObservableCollection<IPigmentQuantity>();
                foreach (var quantity in PigmentQuantityList)
                {
                    // Each colorant is cloned through its own Clone, so scaling the copy's amounts
                    // leaves the source untouched; a null entry in the list throws here.
                    toReturn.PigmentQuantityList.Add((IPigmentQuantity) quantity.Clone());
                }
            }
            return toReturn;
        }
        #endregion

        public override string ToString()
        {
            // Formats 23 values by position, so the placeholders and the argument list must change
            // together. IDs, barcodes, cost, formula code and default can size are left out, and
            // the two lists print through their own ToString.
            return string.Format("GeneratedFormulaType: {0}, ColorCollectionItem: {1}, FormulaFormulationInfo: {2}, Delimiters: {3}, PigmentQuantityList: {4}, DeltaE: {5}, PopupMessage: {6}, CanSize: {7}, BaseDisplayName: {8}, BaseIdentifierName: {9}, UnavailableCanSizes: {10}, Option1Value: {11}, Option2Value: {12}, Option3Value: {13}, Option4Value: {14}, Option1Title: {15}, Option2Title: {16}, Option3Title: {17}, Option4Title: {18}, IsCustomBase: {19}, CanVolume: {20}, PaintProduct: {21}, FileGloss: {22}",
                                 GeneratedFormulaType, 
                                 ColorCollectionItem, 
                                 FormulaFormulationInfo, 
                                 Delimiters, 
                                 PigmentQuantityList, 
                                 DeltaE, 
                                 PopupMessage, 
                                 CanSize, 
                                 BaseDisplayName, 
                                 BaseIdentifierName, 
                                 UnavailableCanSizes, 
                                 Option1Value, 
                                 Option2Value, 
                                 Option3Value, 
                                 Option4Value, 
                                 Option1Title, 
                                 Option2Title, 
                                 Option3Title, 
                                 Option4Title, 
                                 IsCustomBase, 
                                 CanVolume, 
                                 PaintProduct, 
                                 FileGloss);
        }
    }
}
