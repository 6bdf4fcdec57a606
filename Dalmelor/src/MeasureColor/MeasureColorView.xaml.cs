/*
 * Code-behind for the measure-color view; its constructor only builds the component tree defined
 * in XAML.
 */
using System.Windows;
using System.Windows.Controls;
using ColorLibWrapper.ColorSpace;
using Dalmelor.Measurement;
using Dalmelor.Novice;
using ColorLibWrapper.ColorMath16;
using Dalmelor.Properties;

namespace Dalmelor.MeasureColor
{
    public partial class MeasureColorView
    {
        public MeasureColorView()
        {
            InitializeComponent();
        }
    }
}
