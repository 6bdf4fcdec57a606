/*
 * Drives the license status dialog. It fills the instruction text and makes either Continue or
 * Exit visible from the model's trial state. Its buttons lead either to an activation attempt or
 * to a close request. Success becomes true only when activation runs and the model then reports a
 * license; the launcher reads it after the dialog closes. A failed activation refreshes the
 * screen, and an exception is shown as an error while the dialog stays open.
 */
using System;
using SoldaTix;
using SoldaTix.MVVM;

namespace Dalmelor.Activation
{
    public class LicenseStatusViewModel : ViewModelBase
    {
        private readonly ILicenseStatusModel _model;
        private readonly IMessageShower _shower;

        public string Instructions { get; private set; }
        public bool ContinueVisible { get; private set; }
        public bool ExitVisible { get; private set; }

        public LicenseStatusViewModel(ILicenseStatusModel model, IMessageShower shower)
        {
            _model = model;
            _shower = shower;
            // InitView runs here and again in the launcher before each display, so the text
            // reflects the trial days at that moment.
            InitView();
        }

        public bool Success { get; private set; }

        #region ActivateCommand

        private System.Windows.Input.ICommand _activateCommand;

        public System.Windows.Input.ICommand ActivateCommand
        {
            get
            {
                // Each command is created on first read and then reused.
                return _activateCommand ?? (_activateCommand = new RelayCommand(param => OnActivate()));
            }
        }

        #endregion ActivateCommand

        #region ContinueCommand

        private System.Windows.Input.ICommand _continueCommand;

        public System.Windows.Input.ICommand ContinueCommand
        {
            get
            {
                return _continueCommand ?? (_continueCommand = new RelayCommand(param => OnContinue()));
            }
        }


        #endregion ContinueCommand

        #region ExitCommand

        private System.Windows.Input.ICommand _exitCommand;

        public System.Windows.Input.ICommand ExitCommand
        {
            get
            {
                return _exitCommand ?? (_exitCommand = new RelayCommand(param => OnExitApplication()));
            }
        }

        #endregion ExitCommand

        public void InitView()
        {
            Success = false; //reset success status
            Instructions = _model.GetInstructions();

            // Exactly one of Continue and Exit is visible: remaining trial days show Continue, and
            // none show Exit.
            if (_model.IsTrialAvailable())
            {
                // activate trial
                ContinueVisible = true;
                ExitVisible = false;
            }
            else
            {
                //no trial available
                ContinueVisible = false;
                ExitVisible = true;
            }

            // The private setters raise no notifications, so these explicit calls are what update
            // the bindings.
            OnPropertyChanged("Instructions");
            OnPropertyChanged("ContinueVisible");
            OnPropertyChanged("ExitVisible");
        }

        private void OnActivate()
        {
            try
            {
                _model.LaunchActivation();

                // Activation that ends without a license falls through to InitView, which
                // refreshes the text and buttons and leaves Success false.
                if (_model.IsActivated())
                {
                    Success = true;
                    CloseView();
                }
                else
                {
                    InitView();
                }
            }
            catch (Exception exception)
            {
                _shower.ShowError(exception.Message);
            }
        }

        private void OnContinue()
        {
            CloseView();
        }

        private void OnExitApplication()
        {
            // Exit only requests closing, exactly like Continue, and Success stays false.
            CloseView();
        }

        private void CloseView()
        {
            FireRequestClose();
        }

    }
}
