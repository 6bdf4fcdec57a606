/*
 * Exposes five read-only ints for step indexes and category counts, plus two read-only bool flags.
 */
namespace Dalmelor.LookupColor
{
	public interface IFormulateOptionsModelConstants
	{
		int LastSelectColorStepIndex { get; }

		int PaintDatabaseStepIndex { get; }

		int SelectFirstPaintOptionStepIndex { get; }

		int NumberPrePaintLineCategories { get; }

		int NumberCanBaseLightCategories { get; }

		bool AutoBaseSelectAvailable { get; }

		bool ManualEntry { get; }
	}
}
