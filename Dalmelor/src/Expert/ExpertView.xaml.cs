/*
 * Code-behind for the expert search view. Pressing Return in the search text box pushes its text
 * into the ExpertViewModel and runs the search. The box gets keyboard focus whenever the view
 * becomes visible or is asked for its default control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SoldaTix.MVVM;
using ComboBox = System.Windows.Controls.ComboBox;
using Keyboard = System.Windows.Input.Keyboard;
using TextBox = System.Windows.Controls.TextBox;
using UserControl = System.Windows.Controls.UserControl;

namespace Dalmelor.Expert
{
    /// <summary>
    /// Interaction logic for ExpertView.xaml
    /// </summary>
    public partial class ExpertView : ISetFocus
    {
        public ExpertView()
        {
            InitializeComponent();
        }

        public void SetSearchTextBoxFocus()
        {
            Keyboard.Focus(searchTextBox);
            searchTextBox.Focus();
        }

        /// <summary>
        /// Only Return is handled, and a DataContext that is not an ExpertViewModel makes the key a
        /// no-op. SearchFilter is assigned before OnSearch so the search runs on the text just
        /// typed.
        /// </summary>
        private void SearchTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
                return;
            var dataContext = DataContext as ExpertViewModel;
            if (dataContext == null)
                return;
            dataContext.SearchFilter = searchTextBox.Text;
            dataContext.OnSearch();
        }

        public void SetFocusToDefaultControl()
        {
            SetSearchTextBoxFocus();
        }

        /// <summary>
        /// This checks the view's own IsVisible, so focus moves only when the view is shown, not
        /// when it hides.
        /// </summary>
        private void OnIsTextBoxVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!IsVisible)
                return;
            SetFocusToDefaultControl();
        }
    }
}
