/*
 * Window-style view contract with DataContext, Owner, Close, ShowDialog and a nullable
 * DialogResult, matching the members of a WPF Window.
 */
using System.Windows;

namespace Dalmelor.Tinter.TinterSelection
{
    public interface ITinterSelectionView
    {
        object DataContext { get; set; }

        void Close();
        
        bool? DialogResult { get; set; }
        
        Window Owner { get; set; }
        
        bool? ShowDialog();
    }
}
