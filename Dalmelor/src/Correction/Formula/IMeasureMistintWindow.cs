/*
 * Mistint measuring window, shown as a dialog, given measurement and busy view models, exposing
 * its Dispatcher.
 */
using System.Windows.Threading;

namespace Dalmelor.Correction.Formula
{
public interface IMeasureMistintWindow
    {
    bool? ShowDialog();
    void Close();
    Dispatcher Dispatcher { get; }
    void SetDataContext(Dalmelor.Measurement.MeasurementViewModel measurementViewModel, MeasureMistintBusyViewModel busyViewModel);
    }
}
