/*
 * Code-behind for a XAML control that only builds its declared layout.
 */
namespace Dalmelor.ManualEntry
{
    public partial class FormulaEditorControl
    {
        public FormulaEditorControl()
        {
            InitializeComponent();
        }
    }
}
