/*
 * Creates mistint windows; CreateWindow is virtual, so a subclass can return another
 * IMeasureMistintWindow.
 */
namespace Dalmelor.Correction.Formula
{
    public class MeasureMistintWindowFactory
    {
        public virtual IMeasureMistintWindow CreateWindow()
        {
            return new MeasureMistintWindow();
        }
    }
}
