using System.Collections.Generic;
using System.Linq;
using SoldaTix;

namespace Dalmelor
{
    /// <summary>
    /// One formula in a result list (lookup, formulation, edited or correction), as the formula results
    /// and the customer-file correction show it.
    /// </summary>
    public class GeneratedFormulaItem : IGeneratedFormulaItem
    {
        private readonly EGeneratedFormulaType _originalGeneratedFormulaType;
        private readonly bool _isPaletteSearch;

        public GeneratedFormulaItem(double deltaE, List<IPigment> pigmentQuantityList, string popupMessage,
            EGeneratedFormulaType generatedFormulaType, bool isPaletteSearch, string formulaCost)
        {
            DeltaE = deltaE;
            PigmentQuantityList = pigmentQuantityList;
            OriginalPigmentQuantityList = pigmentQuantityList.OfType<IPigmentQuantity>().ToList();
            PopupMessage = popupMessage;
            GeneratedFormulaType = generatedFormulaType;
            _originalGeneratedFormulaType = generatedFormulaType;
            _isPaletteSearch = isPaletteSearch;
            FormulaCost = formulaCost;
        }

        public double DeltaE { get; set; }

        public string FormattedDeltaE
        {
            get { return IsDeltaEVisible ? DeltaE.ToString("0.00") : string.Empty; }
        }

        /// <summary>
        /// Each colorant's name and its share of the formula's total amount, for example "White 80%, Red 20%".
        /// </summary>
        public string FormulaDescription
        {
            get
            {
                List<IPigmentQuantity> quantities = PigmentQuantityList.OfType<IPigmentQuantity>().ToList();
                double total = quantities.Sum(pigment => pigment.Amount);
                return string.Join(", ", quantities.Select(pigment =>
                    string.Format("{0} {1:0.#}%", pigment.PigmentName, total > 0 ? pigment.Amount * 100 / total : 0)));
            }
        }

        public bool CorrectionIconVisible
        {
            get { return GeneratedFormulaType == EGeneratedFormulaType.Correction; }
        }

        public bool FormulatedIconVisible
        {
            get { return GeneratedFormulaType == EGeneratedFormulaType.Formulation; }
        }

        public bool LookupIconVisible
        {
            get { return GeneratedFormulaType == EGeneratedFormulaType.Lookup; }
        }

        public bool EditedIconVisible
        {
            get { return GeneratedFormulaType == EGeneratedFormulaType.Edited; }
        }

        public List<IPigment> PigmentQuantityList { get; set; }

        public List<IPigmentQuantity> OriginalPigmentQuantityList { get; set; }

        /// <summary>
        /// A ready mix is used as it comes: its formula holds no colorant.
        /// </summary>
        public bool IsReadyMix
        {
            get { return PigmentQuantityList.Count == 0; }
        }

        public string PopupMessage { get; private set; }

        /// <summary>
        /// A palette-search item shows its delta E in the palette search list, not here.
        /// </summary>
        public bool IsDeltaEVisible
        {
            get { return !_isPaletteSearch; }
        }

        public EGeneratedFormulaType GeneratedFormulaType { get; set; }

        public void RestoreOriginalGeneratedFormulaType()
        {
            GeneratedFormulaType = _originalGeneratedFormulaType;
        }

        public bool IsFormulaCostVisible
        {
            get { return !string.IsNullOrEmpty(FormulaCost); }
        }

        public string FormulaCost { get; set; }
    }
}
