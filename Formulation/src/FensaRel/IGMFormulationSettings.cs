/*
 * Defines the options a formulation run is set up with: enums for observer angle, color equation,
 * input mode, opacity control and illuminant, and the settings interfaces that expose them.
 * IGMFormulationSettings gathers these enums with numeric targets and array settings, and extends
 * IBaseSelectionMethod. IBaseSettings holds a base identifier and a minimum and maximum quantity.
 */
using EvreRo.Formulation;

namespace Formulation.FensaRel
{
    /// <summary>
    /// Each member's value equals the observer's field angle in degrees, so casting to int gives 2
    /// or 10.
    /// </summary>
    public enum EObserver
    {
        TwoDegree = 2,
        TenDegree = 10
    }

    public enum EColorEquation
    {
        CIELAB = 0,
        CMC = 1,
        CIE1931 = 2,
        LAB = 3,
        LCH = 4,
        GEPQSII = 5,
        Munsell = 6,
    }

    /// <summary>
    /// Numbering starts at 1, so default(EInputMode), which is 0, matches no named member;
    /// EIlluminantID is numbered the same way.
    /// </summary>
    public enum EInputMode
    {
        InputModeWeight = 1,
        InputModeVolume = 2
    }

    /// <summary>
    /// Values are explicit and run from 0 to 9 with no gaps; OpacityControlNone is 0 and is
    /// therefore the default.
    /// </summary>
    public enum EOpacityControl
    {
        OpacityControlNone = 0,
        OpacityControlTransparent = 1,
        OpacityControlOpaque = 2,
        OpacityControlMinimumContrastRatio = 3,
        OpacityControlMinimumPercent = 4,
        OpacityControlFixedContrastRatio = 5,
        OpacityControlFixedPercent = 6,
        OpacityControlLightDark = 7,
        OpacityControlFixedAverageTransmission = 8,
        OpacityControlMaximumAverageTransmission = 9
    }

    public enum EIlluminantID
    {
        ILLUMINANT_ID_A = 1,
        ILLUMINANT_ID_C = 2,
        ILLUMINANT_ID_D50 = 3,
        ILLUMINANT_ID_D55 = 4,
        ILLUMINANT_ID_D65 = 5,
        ILLUMINANT_ID_D75 = 6,
        ILLUMINANT_ID_CWF_2 = 7,
        ILLUMINANT_ID_DLF_7 = 8,
        ILLUMINANT_ID_NBF_11 = 9,
        ILLUMINANT_ID_SPL_Hor = 10,
        ILLUMINANT_ID_SPL_D65 = 11,
        ILLUMINANT_ID_SPL_D75 = 12,
        ILLUMINANT_ID_TL83 = 13,
        ILLUMINANT_ID_TL84 = 14,
        ILLUMINANT_ID_TL85 = 15,
        ILLUMINANT_ID_U30 = 16
    }

    public interface IGMFormulationSettings : IBaseSelectionMethod
    {
        EOpacityControl OpacityControl { get; set; }
        double ContrastRatio { get; set; }
        bool UseIFSDefaults { get; set; }
        EInputMode InputMode { get; set; }
        /// <summary>
        /// Thickness, LchWeights and Illuminants are arrays, and the interface leaves their lengths
        /// open.
        /// </summary>
        double[] Thickness { get; set; }
        bool FullCombinatorial { get; set; }
        int MaxNumberOfComponents { get; set; }
        EColorEquation ColorEquation { get; set; }
        double[] LchWeights { get; set; }
        EIlluminantID[] Illuminants { get; set; }
        EObserver Observer { get; set; }
        double TraditionalDETarget { get; set; }
        double TraditionalM2Target { get; set; }
    }

    public interface IBaseSettings
    {
        int BaseId { get; set; }
        double MinQuantity { get; set; }
        double MaxQuantity { get; set; }
    }
}
