/*
 * Same ShowDialog and Close shape as a WPF Window, so a Window subclass can implement it.
 */
namespace Dalmelor.ManualEntry
{
	public interface IFormulaEditorWindow
	{
		bool? ShowDialog();
		void Close();
	}
}
