/*
 * Returns a bool verdict on a proposed category selection string.
 */
namespace Dalmelor.Novice
{
	public interface IOptionsViewModel
	{
		bool ValidateCategorySelection(string newSelection);
	}
}
