/*
 * Drives the activation window. On construction it pulls the product, registration and CBO codes
 * from the model, and it restores the four AUI fields from a text file in the common application
 * data folder, falling back to zeros. The activate command may first show a registration dialog.
 * It then starts a thread that asks the network verifier to check the connection, and the
 * verifier's callback marshals the web-service call back onto the dispatcher captured at
 * construction. Success raises RequestClose. A WebException switches the view to manual
 * activation, and other failures show the error and reveal the offline-register option.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using ActivationLauncher.ManualActivation;
using ActivationLauncher.ProductRegistrationStatus;
using ActivationLauncher.Properties;
using ActivationLauncher.RegistrationWindow;
using InstrumentDrivers;
using log4net;
using SoldaTix;
using SoldaTix.MVVM;
using SoldaTix.Network;
using SoldaTix.Utility;

namespace ActivationLauncher
{
    public class ActivationViewModel : ViewModelBase
    {
        /// <summary>
        /// Captured in the constructor from the creating thread, so the view model must be built on
        /// the UI thread; web-service work is marshalled back through it.
        /// </summary>
        private readonly Dispatcher _dispatcher;
        private ICommand _activateUsingWebServiceCommand;
        private ICommand _cancelCommand;
        private ICommand _registerOffLineCommand;
        private readonly IActivationModel _model;
        private readonly IMessageShower _shower;
        private readonly INetworkConnVerifier _networkConnVerifier;
        /// <summary>
        /// Created in InitView rather than injected; RegisterAndActivate reads its
        /// RegisterReminderEnabled flag to decide whether to show the registration dialog.
        /// </summary>
        private ISettingsWrapper _settingsWrapper;
        private readonly IInstrumentDriverManager _instrumentDriverManager;

        public string Title { get; private set; }

        public string AUIProductCode { get; private set; }

        public virtual string ProductCode{ get; private set; }

        public string CBONumber { get; private set; }

        public string RegistrationCode { get; private set; }

        /// <summary>
        /// The four AUI parts are filled by InitView and read by BuildAUINumber; their setters
        /// raise no change notification, so the view can write them but later code changes are not
        /// pushed to it.
        /// </summary>
        public string AUITriple { get; set; }
        public string AUIQuad1 { get; set; }
        public string AUIQuad2 { get; set; }
        public string AUIQuad3 { get; set; }

        public bool ManualActivationVisible { get; private set; }

        public ICommand ActivateUsingWebService
        {
            get
            {
                // Created on first get and then reused, so bindings always see the same command
                // instance.
                return _activateUsingWebServiceCommand ??
                       (_activateUsingWebServiceCommand = new RelayCommand(param => VerifyNetworkConnection()));
            }
        }

        public ICommand CancelCommand
        {
            get { return _cancelCommand ?? (_cancelCommand = new RelayCommand(param => FireRequestClose())); }
        }

        public ICommand RegisterOffLineCommand
        {
            get { return _registerOffLineCommand ?? (_registerOffLineCommand = new RelayCommand(param => InitManualActivation())); }
        }

        /// <summary>
        /// Static factory for the registration launcher; reassigning it changes the launcher used
        /// by every instance.
        /// </summary>
        public static Func<IRegistrationLauncher> CreateRegistrationLauncher = () => new RegistrationLauncher();

        private static readonly ILog Log = LogManager.GetLogger(typeof(ActivationViewModel));

        public ActivationViewModel(IActivationModel model, IMessageShower shower, INetworkConnVerifier networkConnVerifier, IInstrumentDriverManager instrumentDriverManager)
        {
            _model = model;
            _shower = shower;
            _networkConnVerifier = networkConnVerifier;
            _instrumentDriverManager = instrumentDriverManager;
            _dispatcher = Dispatcher.CurrentDispatcher;

            InitView();
        }

        /// <summary>
        /// Skips InitView and leaves the model, services and dispatcher null, so none of the bound
        /// values are set.
        /// </summary>
        public ActivationViewModel(){}

        private void InitView()
        {
            Title = String.Format(Strings.ActivateProductTitle, _model.ProductName);
            ManualActivationVisible = false;
            ProductCode = _model.GetProductCode();
            // Puts a dash before the last character, so "ABCDE" becomes "ABCD-E"; an empty code
            // makes Insert throw, and the exception escapes the constructor.
            AUIProductCode = ProductCode.Insert(ProductCode.Length - 1, "-");
            RegistrationCode = _model.GetRegistrationCode();
            CBONumber = _model.GetCBONumber();
            _settingsWrapper = new SettingsWrapper();

            // This is the file BuildAUINumber writes, so a later run restores the last values used
            // for activation.
            string pathToAUITxt = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"AlraLio\ColorDesigner\AUI.txt");
            if(File.Exists(pathToAUITxt))
            {
                try
                {
                    string versionAUI = File.ReadAllText(pathToAUITxt);
                    if(!string.IsNullOrWhiteSpace(versionAUI))
                    {
                        // Skipping six characters fits the layout BuildAUINumber writes when the
                        // product part has four characters and the version one:
                        // "ABCD-7123-4567-8901-2345" becomes "123-4567-8901-2345", giving "123",
                        // "4567", "8901" and "2345" at offsets 0, 4, 9 and 14.
                        versionAUI = versionAUI.Substring(6);
                        AUITriple = versionAUI.Substring(0, 3);
                        AUIQuad1 = versionAUI.Substring(4, 4);
                        AUIQuad2 = versionAUI.Substring(9, 4);
                        AUIQuad3 = versionAUI.Substring(14, 4);
                    }
                    else
                    {
                        AUITriple = "000";
                        AUIQuad1 = "0000";
                        AUIQuad2 = "0000";
                        AUIQuad3 = "0000";
                    }
                }
                catch // no AUI version
                {
                    // Text too short for any Substring lands here, and all four parts are reset
                    // even if some were already assigned.
                    AUITriple = "000";
                    AUIQuad1 = "0000";
                    AUIQuad2 = "0000";
                    AUIQuad3 = "0000";
                }
            }
            else // no AUI version
            {
                AUITriple = "000";
                AUIQuad1 = "0000";
                AUIQuad2 = "0000";
                AUIQuad3 = "0000";
            }

            // The view is enabled only after every bound value has been set.
            IsEnabled = true;
        }

        private void VerifyNetworkConnection()
        {
            // Goes straight to RegisterAndActivate; the connection check itself happens on the
            // thread started there.
            RegisterAndActivate();
        }

        private bool _registerOfflineVisible;

        public bool RegisterOfflineVisible
        {
            get { return _registerOfflineVisible; }
            set
            {
                _registerOfflineVisible = value;
                OnPropertyChanged("RegisterOfflineVisible");
            }
        }

        private bool _isBusy;

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                OnPropertyChanged("IsBusy");
                // Busy and enabled are kept opposite, so every path that clears IsBusy also
                // re-enables the view.
                IsEnabled = !value;
            }
        }



        private bool _isEnabled;
           
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set 
            {
                _isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        /// <summary>
        /// Registers through the web service after a connection check, without activating; it stops
        /// early on cancel or on a non-empty invalid email.
        /// </summary>
        public void RegisterOnly()
        {
            bool isCanceled;

            var userRegistrationInfo = CreateRegistrationLauncher().ShowRegistrationDialogOnly(out isCanceled);

            if (isCanceled)
            {
                return;
            }

            // An empty email address is valid
            if(!StringUtils.IsEmpty(userRegistrationInfo.Email) && !StringUtils.IsValidEmailAddress(userRegistrationInfo.Email))
            {
                _shower.ShowError(Strings.InvalidEmailAddress);
                return;
            }

            Log.Debug("Registration entered, calling web service");
            IsBusy = true;
            // Starting the verifier on a new thread keeps the UI thread free, and
            // RegisterByWebService then moves its work back onto the dispatcher.
            new Thread(() => _networkConnVerifier.BeginVerifyConnection(() => RegisterByWebService(userRegistrationInfo))).Start();
            Log.Debug("After BeginVerifyConnection");
        }

        private void RegisterAndActivate()
        {
            IUserRegistrationInfo userRegistrationInfo;
            // With the reminder setting on, the user fills in the dialog; otherwise saved
            // registration info is loaded and no dialog appears.
            if (_settingsWrapper.RegisterReminderEnabled)
            {
                bool isCanceled;
                userRegistrationInfo = CreateRegistrationLauncher().ShowRegistrationDialog(out isCanceled);

                if (isCanceled)
                {
                    return;
                }

                // An empty email address is valid
                if (!StringUtils.IsEmpty(userRegistrationInfo.Email) && !StringUtils.IsValidEmailAddress(userRegistrationInfo.Email))
                {
                    _shower.ShowError(Strings.InvalidEmailAddress);
                    return;
                }
            }
            else
            {
                userRegistrationInfo = UserRegistrationInfo.Load();
            }

            Log.Debug("Registration entered, calling web service");
            IsBusy = true;
            // Same background pattern as RegisterOnly, but the callback activates rather than only
            // registering.
            new Thread(() => _networkConnVerifier.BeginVerifyConnection(() => ActivateByWebService(userRegistrationInfo))).Start();
            Log.Debug("After BeginVerifyConnection");
        }

        private void RegisterByWebService(IUserRegistrationInfo userRegistrationInfo)
        {
            // The whole web-service call runs inside Dispatcher.Invoke, so it executes on the UI
            // thread while the calling worker thread waits.
            Invoke(() =>
            {
                string activationCode = string.Empty;

                try
                {
                    Log.Debug("Verification complete calling RegisterUsingWebService");
                    String pathToAUITxt = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                            @"AlraLio\ColorDesigner\AUI.txt");

                    var AUINumber = File.ReadAllText(pathToAUITxt);

                    _model.RegisterUsingWebService(ProductCode, RegistrationCode, activationCode, userRegistrationInfo, _instrumentDriverManager);
                    Log.Info("Back from RegisterUsingWebService with no errors");
                    FireRequestClose();
                }
                catch (System.Net.WebException webEx)
                {
                    IsBusy = false;
                    Log.Error("WebException while trying to register " + webEx.Message, webEx);
                    if (!activationCode.Equals(string.Empty))
                    {
                        ShowError(String.Format(Strings.ActivationFailedNoWebService));
                    } 
                    // A WebException switches the view to manual activation.
                    InitManualActivation();
                }
                catch (Exception ex)
                {
                    IsBusy = false;
                    Log.Error("Exception during activation " + ex.Message, ex);
                    if (!activationCode.Equals(string.Empty))
                    {
                        ShowError(ex.Message);
                    }
                    // Other failures leave the window open and reveal the offline-register option.
                    RegisterOfflineVisible = true;
                }
                finally
                {
                    // Runs on every path, including after FireRequestClose, so the view is always
                    // re-enabled.
                    IsBusy = false;
                }
            });
        }

        private void ActivateByWebService(IUserRegistrationInfo userRegistrationInfo)
        {
            Invoke(() =>
            {
                try
                {
                    Log.Debug("Verification complete calling ActivateWebService");
                    // Arguments are evaluated first, so BuildAUINumber writes the AUI file before
                    // the web call is made, and the file stays updated even if that call fails.
                    _model.ActivateUsingWebService(ProductCode, RegistrationCode, BuildAUINumber(), userRegistrationInfo, _instrumentDriverManager);
                    Log.Info("Back from ActivateUsingWebService with no errors");
                    FireRequestClose();
                }
                catch (System.Net.WebException webEx)
                {
                    IsBusy = false;
                    Log.Error("WebException while trying to register " + webEx.Message, webEx);
                    // The error is reported, then the manual activation panel replaces the web
                    // path.
                    ShowError(String.Format(Strings.ActivationFailedNoWebService));
                    InitManualActivation();
                }
                catch (Exception ex)
                {
                    IsBusy = false;
                    Log.Error("Exception during activation " + ex.Message, ex);
                    ShowError(ex.Message);
                    RegisterOfflineVisible = true;
                }
                finally
                {
                    IsBusy = false;
                }
            });
        }

        private void Invoke(Action action)
        {
            // Dispatcher.Invoke is synchronous: the caller blocks until the action finishes on the
            // UI thread, and exceptions thrown by the action propagate back to it.
            _dispatcher.Invoke(action);
        }

        private void ShowError(string errorMessage)
        {
            // When called from the UI thread itself, Dispatcher.Invoke runs the delegate directly
            // instead of queuing it.
            _dispatcher.Invoke(delegate
            {
                _shower.ShowError(errorMessage);
            });
        }

        private string BuildAUINumber()
        {
            StringBuilder sb = new StringBuilder();
            string productCode = _model.GetProductCode();

            // An empty code, or one shorter than four characters, falls back to the model's
            // version-less product code; otherwise the first four characters are used.
            if (string.IsNullOrEmpty(productCode) || productCode.Length < 4)
                sb.Append(_model.GetProductCodeNoVersion());
            else
                sb.Append(productCode.Substring(0, 4));

            sb.Append("-");

            // The version and triple are joined with no separator: code "ABCDE", version "7",
            // triple "123" and quads "4567", "8901", "2345" give "ABCD-7123-4567-8901-2345".
            sb.Append(_model.GetAUIProductVersion());
            sb.Append(AUITriple);
            sb.Append("-");
            sb.Append(AUIQuad1);

            sb.Append("-");
            sb.Append(AUIQuad2);

            sb.Append("-");
            sb.Append(AUIQuad3);

            // Save AUI version
            String pathToAUITxt = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                        @"AlraLio\ColorDesigner\AUI.txt");
            // If this write throws, ActivateByWebService's general catch reports the error and the
            // web call is not made.
            File.WriteAllText(pathToAUITxt, sb.ToString());

            return sb.ToString();
        }

        private void InitManualActivation()
        {
            // ManualActivationVisible has a private auto-property setter without notification,
            // hence the explicit OnPropertyChanged below.
            ManualActivationVisible = true;
            RegisterOfflineVisible = false;
            OnPropertyChanged("ManualActivationVisible");
        }
    }
}
