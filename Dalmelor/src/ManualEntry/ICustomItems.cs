/*
 * Read-only values: four option strings, a base string, a CanSize, and GetLastOption.
 */
using SoldaTix.CanSizes;

namespace Dalmelor.ManualEntry
{
	public interface ICustomItems
	{
		string Option1 { get; }

		string Option2 { get; }

		string Option3 { get; }

		string Option4 { get; }

		string Base { get; }

		CanSize SelectedCanSize { get; }

		string GetLastOption();
	}
}
