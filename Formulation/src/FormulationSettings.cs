/*
 * A mutable bundle of formulation options that the constructor fills with defaults. The same
 * object serves both as the formulation settings and as the source of the base selection method,
 * so one instance can be handed to code that expects either interface.
 */
using Formulation.FensaRel;
using EvreRo.Formulation;

namespace Formulation
{
    internal class FormulationSettings : IGMFormulationSettings, IBaseSelectionMethod
    {
        public FormulationSettings()
        {
            OpacityControl = EOpacityControl.OpacityControlNone;
            ContrastRatio = 0.0;
            UseIFSDefaults = false;
            ColorEquation = EColorEquation.CMC;
            // The array properties hand out the same array instance they hold, so a caller that
            // edits an element changes these settings in place.
            LchWeights = new[] { 1.0, 1.0, 1.0 };
            Illuminants = new [] {EIlluminantID.ILLUMINANT_ID_D65,
                                EIlluminantID.ILLUMINANT_ID_CWF_2,
                                EIlluminantID.ILLUMINANT_ID_A };
            Observer = EObserver.TenDegree;
            InputMode = EInputMode.InputModeVolume;
            Thickness = new[] { 100.0, 0.0 };
            FullCombinatorial = false;
            // By default a formula is capped at three components, and full combinatorial search is
            // off.
            MaxNumberOfComponents = 3;
            TraditionalDETarget = 1.0;
            TraditionalM2Target = 100.0;
        }

        public EOpacityControl OpacityControl { get; set; }
        public double ContrastRatio { get; set; }
        public bool UseIFSDefaults { get; set; }
        public EInputMode InputMode { get; set; }
        public double[] Thickness { get; set; }
        public bool FullCombinatorial { get; set; }
        public int MaxNumberOfComponents { get; set; }
        public EColorEquation ColorEquation { get; set; }
        public double[] LchWeights { get; set; }
        public EIlluminantID[] Illuminants { get; set; }
        public EObserver Observer { get; set; }
        public double TraditionalDETarget { get; set; }
        public double TraditionalM2Target { get; set; }
        /// <summary>
        /// The constructor never sets this property, so it starts at the enum's zero value until it
        /// is assigned.
        /// </summary>
        public EBaseSelectionMethod BaseSelectionMethod { get; set; }
    }
}
