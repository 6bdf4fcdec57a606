/*
 * Receives a reflectance set, swatch color and formula item to rematch.
 */
using System.Drawing;
using SoldaTix;

namespace Dalmelor.CustomerFiles
{
	public interface IRematchConsumer
	{
		void LoadRematch(
			ReflectanceSet reflsToRematch,
			Color colorSwatch,
			IFormulaColorItem selectedFormulaColorItem);
	}
}
