/*
 * Extends the SoldaTix-level scaler with four float unit sizes, from major down to sub-sub-minor,
 * and bool-returning scaling of a pigment quantity by factor or can volume.
 */
namespace SoldaTix.Formulation
{
    public interface IFormulaScaler : SoldaTix.IFormulaScaler
    {
        float MajorUnit { get; set; }

        float MinorUnit { get; set; }

        float SubMinorUnit { get; set; }

        float SubSubMinorUnit { get; set; }

        bool ScaleBy(double scaleBy, IPigmentQuantity pigmentQuantity);

        bool ScaleByVol(double canVol, IPigmentQuantity pigmentQuantity);

        void GetPartsFromVolume(IPigmentQuantity pigmentQuantity);
    }
}
