/*
 * Declares one parameterless notification method for a changed choice.
 */
namespace Dalmelor.LookupColor
{
	public interface IChoicesViewModel
	{
		void OnSelectedChoiceChanged();
	}
}
