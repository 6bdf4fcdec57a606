/*
 * A three-valued result; Pass is declared first, so default(PassFailEmpty) is Pass.
 */
namespace Dalmelor.Housekeeping.Instruments.Diagnostics
{
	public enum PassFailEmpty
	{
		Pass,
		Fail,
		Empty
	}
}
