/*
 * Declares a cloneable formula item that ties a color collection entry and formulation info to a
 * pigment quantity list, delimiters, delta E, can, base, product options and customer file
 * identifiers. Every member is a read-write property, so any holder can change any part of the
 * item.
 */
namespace SoldaTix
{
    using System;
    using System.Collections.Generic;
    using CanSizes;

    public interface IFormulaColorItem : ICloneable
    {
        IColorCollectionItem ColorCollectionItem { get; set; }

        IFormulaFormulationInfo FormulaFormulationInfo { get; set; }

        IDelimiters Delimiters { get; set; }

        IList<IPigmentQuantity> PigmentQuantityList { get; set; }

        double DeltaE { get; set; }

        EGeneratedFormulaType GeneratedFormulaType { get; set; }

        string PopupMessage { get; set; }

        string CanSize { get; set; }

        float CanVolume { get; set; }

        string BaseDisplayName { get; set; }

        string BaseIdentifierName { get; set; }

        string CalSetName { get; set; }

        string PaintProduct { get; set; }

        /// <summary>
        /// Four product options, each kept as a value from Option1Value to Option4Value with a
        /// matching title from Option1Title to Option4Title.
        /// </summary>
        string Option1Value { get; set; }

        string Option2Value { get; set; }

        string Option3Value { get; set; }

        string Option4Value { get; set; }

        string Option1Title { get; set; }

        string Option2Title { get; set; }

        string Option3Title { get; set; }

        string Option4Title { get; set; }

        bool IsCustomBase { get; set; }

        /// <summary>
        /// Two Guid values link the item to a customer file entry, one for the customer and one for
        /// the formula.
        /// </summary>
        Guid CustomerFileCustomerID { get; set; }

        Guid CustomerFileFormulaID { get; set; }

        IList<ICanSize> UnavailableCanSizes { get; set; }

        string FormulaCode { get; set; }

        /// <summary>
        /// Three separate strings: the base barcode, a scanned-or-default barcode, and the formula
        /// code declared just above.
        /// </summary>
        string BaseBarcode { get; set; }

        string ScannedOrDefaultBarcode { get; set; }

        string FormulaCost { get; set; }

        string DefaultCanSize { get; set; }

        double FileGloss { get; set; }

        Guid DispenseQueueUniqueIdentifier { get; set; }

        bool IsDispenseByWeight { get; set; }
    }
}
