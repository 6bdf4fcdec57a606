/*
 * Dialog view contract with ShowDialog, Close and a nullable DialogResult, mirroring WPF Window
 * members.
 */
namespace Dalmelor.Tinter.BaseBarcodeScan
{
    public interface IBaseBarcodeScanView
    {
        void Close();

        bool? DialogResult { get; set; }

        bool? ShowDialog();
    }
}
