using System.Windows;
using System.Windows.Controls;

namespace Dalmelor.Tinter.TinterSelection
{
    /// <summary>
    /// Interaction logic for TinterSelectionView.xaml
    /// </summary>
    public partial class TinterSelectionView : ITinterSelectionView
    {
        public TinterSelectionView()
        {
            InitializeComponent();
            // Fills the main window's current area; ActualWidth and ActualHeight are 0 if the main
            // window has not been laid out yet.
            Owner = MainWindow.Instance;
            Width = Owner.ActualWidth;
            Height = Owner.ActualHeight;
        }
       

        #region Implementation of ITinterSelectionView

        /// <summary>
        /// This view's data context
        /// </summary>
        object ITinterSelectionView.DataContext
        {
            get { return DataContext; }
            set { DataContext = value; }
        }

        /// <summary>
        /// Close this view
        /// </summary>
        void ITinterSelectionView.Close()
        {
            Close();
        }

        /// <summary>
        /// Get/set the dialog result
        /// </summary>
        bool? ITinterSelectionView.DialogResult
        {
            get { return DialogResult; }
            set { DialogResult = value; }
        }

        /// <summary>
        /// Get/set the owner window
        /// </summary>
        Window ITinterSelectionView.Owner
        {
            get { return Owner; }
            set { Owner = value; }
        }

        /// <summary>
        /// Show the dialog
        /// </summary>
        bool? ITinterSelectionView.ShowDialog()
        {
            return ShowDialog();
        }

        #endregion
        
    }
}
