// Stand-in for the licence library's package levels. The callers name the same three levels in four
// spellings (each set of screens switches on one of them, and each reports its top level when
// unlicensed), so every spelling is an alias of one value. CalibrationOnly is a level of its own.
namespace Activation
{
    public enum EInstalledPackageLevel
    {
        Base = 0,
        Basic = 1,
        Professional = 2,
        CalibrationOnly = 3,

        Lookup = Base,
        PackageLite = Base,
        ePackageLevel_Bronze = Base,
        Search = Basic,
        PackageColorDesigner = Basic,
        Match = Professional,
        PackageAdvanced = Professional,
        ePackageLevel_Full = Professional
    }
}
