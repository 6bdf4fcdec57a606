using System;
using System.Windows;
using System.Windows.Controls;

namespace SoldaTix.BusyIndicator
{
    /// <summary>
    /// Shows its content, covered while busy by the description, a progress bar and (when
    /// cancelable) a Cancel button; its DataContext is a BusyIndicatorViewModel.
    /// A code-only control (its template is in BusyUserControl.xaml), so that the windows using it
    /// may name the elements they put inside it.
    /// </summary>
    public class BusyUserControl : UserControl
    {
        public BusyUserControl()
        {
            ResourceDictionary templates = new ResourceDictionary
            {
                Source = new Uri("/SoldaTix;component/src/BusyIndicator/BusyUserControl.xaml", UriKind.Relative)
            };
            Template = (ControlTemplate)templates["BusyUserControlTemplate"];
        }
    }
}
