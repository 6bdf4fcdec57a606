/*
 * Window code-behind that records the most recently created window in the static Instance. It
 * focuses the AUITriple box both in the constructor and on load. Each AUI box selects its whole
 * text when it gains focus, so typing replaces the previous value.
 */
using System.Windows;

namespace ActivationLauncher
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            Instance = this;
            AUITriple.Focus();
        }

        public static MainWindow Instance { get; private set; }

        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            AUITriple.Focus();
        }

        private void AUITripleGotFocus(object sender, RoutedEventArgs e)
        {
            AUITriple.SelectAll();
        }

        private void AUIQuad1GotFocus(object sender, RoutedEventArgs e)
        {
            AUIQuad1.SelectAll();
        }

        private void AUIQuad2GotFocus(object sender, RoutedEventArgs e)
        {
            AUIQuad2.SelectAll();
        }

        private void AUIQuad3_GotFocus(object sender, RoutedEventArgs e)
        {
            AUIQuad3.SelectAll();
        }
    }
}
