/*
 * Extends a paint base with an ID, maximum formulation and correction volumes and a prefill in
 * ounces, a full-combinatorial flag and an add mode. All of these are fixed at construction
 * because the setters are private. It adds no equality members, so comparisons use those inherited
 * from Base.
 */
namespace SoldaTix.Paint
{
    public class Base903 : Base
    {
        public Base903(string name, string displayName, int number, int id, double maxFormulationVolumeOz, double prefillOz,
            double maxCorrectionVolumeOz, bool fullCombinatorial, EAddMode addMode)
            : base(name, displayName, number)
        {
            ID = id;
            MaxFormulationVolumeOz = maxFormulationVolumeOz;
            PrefillOz = prefillOz;
            MaxCorrectionVolumeOz = maxCorrectionVolumeOz;
            FullCombinatorial = fullCombinatorial;
            AddMode = addMode;
        }

        public int ID { get; private set; }
        public double MaxFormulationVolumeOz { get; private set; }
        public double MaxCorrectionVolumeOz { get; private set; }
        public bool FullCombinatorial { get; private set; }
        public double PrefillOz { get; private set; }
        public EAddMode AddMode { get; private set; }
    }
}
