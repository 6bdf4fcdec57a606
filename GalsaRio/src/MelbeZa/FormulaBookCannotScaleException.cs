/*
 * Exception that carries the native and the desired can size when a formula book cannot scale
 * between them. It passes no message to the base Exception.
 */
using SoldaTix.CanSizes;

namespace GalsaRio.MelbeZa
{
    public class FormulaBookCannotScaleException : System.Exception
    {
        public ICanSize NativeCanSize { get; private set; }
        public ICanSize DesiredCanSize { get; private set; }

        public FormulaBookCannotScaleException(ICanSize nativeCanSize, ICanSize desiredCanSize)
        {
            NativeCanSize = nativeCanSize;
            DesiredCanSize = desiredCanSize;
        }
    }
}
