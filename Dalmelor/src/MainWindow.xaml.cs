/*
 * Main window code-behind that publishes the most recently constructed window through a static
 * property.
 */
using System.Windows;
using System.Windows.Controls;
using log4net;
using Dalmelor.ColorHarmony;
using Dalmelor.CustomerFiles;
using Dalmelor.Expert;
using Dalmelor.FlyinMenus;
using Dalmelor.Formula;
using Dalmelor.Housekeeping.ColorMatch;
using Dalmelor.Housekeeping.Instruments;
using Dalmelor.Navigation;
using Dalmelor.Novice;
using SoldaTix.BusyIndicator;
using SoldaTix.MVVM;
using Button = System.Windows.Controls.Button;
using MessageBox = System.Windows.MessageBox;
using SoldaTix;

namespace Dalmelor 
{    
    public partial class MainWindow : IMainWindow
    {        
        public static MainWindow Instance { get; private set; }

        public MainWindow()
        {
            InitializeComponent();
            // Assigned only after InitializeComponent returns, so Instance never refers to a
            // half-built window. A later construction replaces it.
            Instance = this;
        }
    }
}
