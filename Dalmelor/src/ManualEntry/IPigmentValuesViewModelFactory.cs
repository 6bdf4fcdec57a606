/*
 * Creates an empty AllPigmentValuesViewModel row from the available pigments, the row and selected
 * pigment indexes, delimiters and colorant sets.
 */
using Dalmelor.Housekeeping.Dispenser;
using SoldaTix;
using SoldaTix.MVVM;

namespace Dalmelor.ManualEntry
{
	public interface IPigmentValuesViewModelFactory
	{
		AllPigmentValuesViewModel CreateEmptyPigmentValues(
			SmartObservableCollection<DisplayPigment> availablePigments,
			int pigmentRowIndex,
			int selectedPigmentIndex,
			IDelimiters delimiters,
			IColorantSets colorantSets);
	}
}
