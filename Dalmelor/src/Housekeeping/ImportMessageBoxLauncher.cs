/*
 * Shows the import message window in one of two modes over a single shared
 * ImportMessageBoxViewModel, and closes it later. The blocking mode shows OK and Cancel and waits
 * in ShowDialog until the window closes. The returning mode hides OK and shows the window
 * modelessly, so the caller keeps running and can later call CloseMessageView. Each display call
 * builds a new window and stores it in _importMessageBoxView, which is the only window
 * CloseMessageView can reach.
 */
using System;
using Dalmelor.Housekeeping.CustomerFiles;
using SoldaTix;

namespace Dalmelor.Housekeeping
{
    /// <summary>
    /// Wrapper for launching the import message box
    /// </summary>
    internal class ImportMessageBoxLauncher
    {
        private readonly ISettingsWrapper _settings;
        private readonly ImportMessageBoxViewModel _importMessageBoxViewModel;
        private readonly IMessageShower _messageShower;
        private readonly IImportExportModel _importExportModel;
        /// <summary>
        /// Most recently created window; it is replaced on every display call and stays null until
        /// the first one.
        /// </summary>
        private ImportMessageBox _importMessageBoxView;

        /// <summary>
        /// Constructor
        /// </summary>
        public ImportMessageBoxLauncher(ImportMessageBoxViewModel importMessageBoxViewModel, IImportExportModel importExportModel, ISettingsWrapper settings, IMessageShower messageShower)
        {
            _settings = settings;
            _messageShower = messageShower;
            _importExportModel = importExportModel;
            _importMessageBoxViewModel = importMessageBoxViewModel;
        }

        /// <summary>
        /// Display the message box without returning
        /// </summary>
        public virtual void DisplayImportMessageBoxBlock()
        {
            try
            {
                _importMessageBoxView = new ImportMessageBox { DataContext = _importMessageBoxViewModel };
                _importMessageBoxViewModel.OkVisible = true;
                _importMessageBoxViewModel.CancelVisible = true;
                _importMessageBoxView.ShowDialog();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Display the message box and return.
        /// </summary>
        public virtual void DisplayImportMessageBoxReturn()
        {
            try
            {
                _importMessageBoxView = new ImportMessageBox();
                _importMessageBoxView.DataContext = _importMessageBoxViewModel;
                // CancelVisible is not set here, so it keeps whatever value the shared view model
                // last held, for example true after a blocking display.
                _importMessageBoxViewModel.OkVisible = false;
                _importMessageBoxView.Show();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Close the message box
        /// </summary>
        public virtual void CloseMessageView()
        {
            // Covers the case where neither display method has run yet.
            if (_importMessageBoxView != null)
            {
                _importMessageBoxView.Close();
            }
        }

    }
}
