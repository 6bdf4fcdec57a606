/*
 * Mirrors the ShowDialog and Close signatures of a WPF Window, so a Window subclass can implement
 * it directly.
 */
namespace Dalmelor.Housekeeping.Dispenser
{
	public interface IItaltintoCanisterSetupView
	{
		bool? ShowDialog();

		void Close();
	}
}
