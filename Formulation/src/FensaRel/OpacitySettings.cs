/*
 * An immutable pair of an opacity control mode and a contrast ratio, both fixed at construction.
 */
namespace Formulation.FensaRel {
    public class OpacitySettings
    {
        public EOpacityControl OpacityControl { get; private set; }
        public double ContrastRatio { get; private set; }
        public OpacitySettings(EOpacityControl opacityControl, double contrastRatio)
        {
            OpacityControl = opacityControl;
            ContrastRatio = contrastRatio;
        }
    }
}
