/*
 * The scaling contract that FormulaScaler implements: rescale a pigment quantity by a factor or to
 * a target can volume, and convert between a volume and its unit counts.
 */
namespace SoldaTix
{
	public interface IFormulaScaler
	{
		bool ScaleByVol(double canVol, IPigmentQuantity pigmentQuantity);

		bool ScaleBy(double scaleBy, IPigmentQuantity pigmentQuantity);

		IPigmentQuantity GetPartsFromVolume(double volumeAmount);

		void GetVolumeFromParts(IPigmentQuantity pigmentQuantity);

		void GetPartsFromVolume(IPigmentQuantity pigmentQuantity);

		bool IsUsingFormulaRounding { get; set; }
	}
}
