/*
 * Declares delegates and a launcher contract that shows the customer-file correction dialog and
 * reports whether correction completed.
 */
using Dalmelor.Measurement;

namespace Dalmelor.CustomerFiles.CustomerFilesCorrection
{
    public delegate void CloseDialogHandler();

    public delegate IMeasurementModeDeterminer CreateMeasurementDeterminerHandler();

    public interface ICustomerFilesCorrectionLauncher
    {
        void ShowDialog();
        bool WasCorrectionCompleted { get; }
    }
}
