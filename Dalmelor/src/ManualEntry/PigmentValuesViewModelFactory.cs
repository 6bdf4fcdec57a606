/*
 * Builds a blank pigment row view model for manual entry. The row gets the available pigments, its
 * row and selected-pigment indexes, the colorant sets and a new PigmentQuantity that carries only
 * the delimiters. The message shower passed to the constructor is reused for every row it creates.
 */
using SoldaTix;
using SoldaTix.MVVM;
using SoldaTix.Utility;
using Dalmelor.Housekeeping.Dispenser;

namespace Dalmelor.ManualEntry
{
    public class PigmentValuesViewModelFactory : IPigmentValuesViewModelFactory
    {
        private readonly IMessageShower _shower;

        public PigmentValuesViewModelFactory(IMessageShower shower)
        {
            _shower = shower;
        }

        public AllPigmentValuesViewModel CreateEmptyPigmentValues(SmartObservableCollection<DisplayPigment> availablePigments, int pigmentRowIndex, int selectedPigmentIndex, IDelimiters delimiters, IColorantSets colorantSets)
        {
            // The pigment combo is always made visible, so the new row is ready for picking a
            // pigment.
            return new AllPigmentValuesViewModel(_shower, null)
            {
                AvailablePigments = availablePigments,
                PigmentRow = pigmentRowIndex,
                PigmentIndex = selectedPigmentIndex,
                PigmentQuantity = new PigmentQuantity { Delimiters = delimiters },
                ColorantSets = colorantSets,
                IsPigmentComboVisible = true
            };
        }
    }
}
