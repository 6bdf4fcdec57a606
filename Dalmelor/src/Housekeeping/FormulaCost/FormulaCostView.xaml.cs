namespace Dalmelor.Housekeeping.FormulaCost
{
    using System.Text.RegularExpressions;
    using System.Windows.Controls;
    using System.Windows.Input;

    public partial class FormulaCostView : UserControl
    {
        /// <summary>
        /// Used only for formula costing, to meter the cost values inserted
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private static bool IsTextAllowed(string text)
        {
            // Allows only digits and dots; how many dots appear or where they go is left to the
            // binding to parse.
            var regex = new Regex("[^0-9.]+"); //regex that matches disallowed text
            return !regex.IsMatch(text);
        }

        public FormulaCostView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Marking the input handled drops it, so a blocked character never reaches the box.
        /// </summary>
        private void CostChanged(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed(e.Text);
        }
    }
}
