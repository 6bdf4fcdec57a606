/*
 * Code-behind for a WPF control whose constructor only loads its XAML-defined layout through
 * InitializeComponent and adds no logic or state of its own.
 */
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using AutoUpdates.Properties;
using VALNEVIKDatabasePackager;
using NLog;
using NLog.Targets;
using SoldaTix.MVVM;
using System.Net.Mail;
using SoldaTix;

namespace AutoUpdates
{
    /// <summary>
    /// Interaction logic for AutoUpdateViewControl.xaml
    /// </summary>
    public partial class AutoUpdateViewControl
    {
        public AutoUpdateViewControl()
        {
            InitializeComponent();
        }
    }
}
