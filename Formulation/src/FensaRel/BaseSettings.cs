/*
 * Holds a base's allowed quantity range as percentages, either given directly or derived from a
 * base record's prefill and maximum formulation volume.
 */
using SoldaTix.CanSizes;
using SoldaTix.Formulation;
using SoldaTix.Paint;
using SoldaTix.Utility;

namespace Formulation.FensaRel
{
    internal class BaseSettings : IBaseSettings
    {
        public BaseSettings(int baseId, double maxQuantity, double minQuantity)
        {
            BaseId = baseId;
            MaxQuantity = maxQuantity;
            MinQuantity = minQuantity;
        }

        public BaseSettings(Base903 base903, ICanSize canSize)
        {
            BaseId = base903.ID;
            // Prefill expressed as a percentage of the maximum volume, for example 96 oz of
            // prefill in a 128 oz maximum gives 75.0.
            MinQuantity = base903.PrefillOz / base903.MaxFormulationVolumeOz * 100.0;
            // In Minimum add mode the quantity may run from the prefill percentage up to 100. In
            // any other mode the range collapses to the single prefill value.
            if (base903.AddMode == EAddMode.Minimum)
            {
                MaxQuantity = 100.0;
            } else
            {
                MaxQuantity = MinQuantity;
            }
        }

        public int BaseId { get; set; }
        public double MinQuantity { get; set; }
        public double MaxQuantity { get; set; }
        
    }
}
