/*
 * Code-behind for the barcode scan dialog: as the text box changes, a complete scan has every "?"
 * stripped, goes into the view model's SearchFilter, and triggers OnSearch; the interface members
 * just forward to the dialog's own Close, ShowDialog and DialogResult.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SoldaTix.Utility;

namespace Dalmelor.Tinter.BaseBarcodeScan
{
    /// <summary>
    /// Interaction logic for BaseBarcodeScanView.xaml
    /// </summary>
    public partial class BaseBarcodeScanView : IBaseBarcodeScanView
    {
        public BaseBarcodeScanView()
        {
            InitializeComponent();
        }

        private void BarcodeTextBoxKeyDown(object sender, KeyEventArgs e)
        {
        }

        private void BarcodeTextChanged(object sender, TextChangedEventArgs e)
        {
            var box = (TextBox)sender;
            // Text without "?" at both ends, such as a half-typed scan, is ignored until later
            // characters complete it.
            if (!box.Text.StartsAndEndsWith("?"))
            {
                return;
            }

            // Without this view model as DataContext, a complete scan is dropped.
            BaseBarcodeScanViewModel viewModel = DataContext as BaseBarcodeScanViewModel;
            if (viewModel == null)
            {
                return;
            }
            // Replace removes every "?", inner ones too: "?12?34?" becomes "1234".
            viewModel.SearchFilter = barcodeTextBox.Text.Replace("?", "");
            viewModel.OnSearch();
        }

        #region Implementation of IBaseBarcodeScanView

        void IBaseBarcodeScanView.Close()
        {
            Close();
        }

        bool? IBaseBarcodeScanView.ShowDialog()
        {
            return ShowDialog();
        }

        bool? IBaseBarcodeScanView.DialogResult  
        {
            get { return DialogResult; }
            set { DialogResult = value; }
        }

        #endregion
    }
}
