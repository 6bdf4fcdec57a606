using SoldaTix;

namespace EvreRo.iMatch
{
    /// <summary>
    /// The unit system (US customary or metric) a paint line's formulas are given in.
    /// </summary>
    public class UnitOfMeasurement
    {
        public UnitOfMeasurement(EUnitOfMeasurement unit)
        {
            Unit = unit;
        }

        public EUnitOfMeasurement Unit { get; private set; }
    }
}
