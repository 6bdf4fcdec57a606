/*
 * Checks whether the machine can reach a fixed address, possibly through an authenticating proxy,
 * and reports completion through queued callbacks. BeginVerifyConnection starts one asynchronous
 * request when not yet verified, only queues the caller's action while a request is in flight, and
 * runs the action at once when already verified. Before each request the proxy model may switch
 * the process-wide default proxy, and EndVerification later sets the final status, then fires and
 * clears the queued actions. A 407 answer shows a credentials dialog and, on OK, restarts the
 * request without firing the actions, so queued callers wait through the retry.
 */
using System;
using System.Net;
using System.Reflection;

using log4net;

using SoldaTix.Properties;

namespace SoldaTix.Network
{

    public class NetworkConnVerifier : INetworkConnVerifier
    {
        /// <summary>
        /// Raised on every assignment to VerificationStatus, even when the value is unchanged, so
        /// handlers should re-read IsVerifying rather than assume it flipped.
        /// </summary>
        public event Action IsVerifyingChanged;
        /// <summary>
        /// Multicast delegate of pending finish actions, combined by AddFinishAction and cleared in
        /// EndVerification, so each queued delegate runs once when its round ends and is then
        /// dropped.
        /// </summary>
        private event Action FinishedVerification;

        /// <summary>
        /// Only Verifying makes IsVerifying true; NotVerified and Verified differ in whether a new
        /// call starts a request or finishes immediately.
        /// </summary>
        private enum VerificationStatuses
        {
            NotVerified,
            Verifying,
            Verified
        }

        /// <summary>
        /// The level flags below are read once at type initialization, so later changes to log4net
        /// levels are not seen by this class.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly bool IsLogErrorEnabled = Log.IsErrorEnabled;
        private static readonly bool IsLogInfoEnabled = Log.IsInfoEnabled;
        private static readonly bool IsLogDebugEnabled = Log.IsDebugEnabled;

        private readonly INetworkFactory _networkFactory;
        private readonly INetworkCredentialsModel _networkCredentialsModel;
        private readonly ICredentialsDialogShower _credentialsDialogShower;
        private readonly IProxyServerModel _proxyServerModel;
        private VerificationStatuses _verificationStatus;

        /// <summary>
        /// The same constant is handed to the proxy model, so proxy selection is evaluated for
        /// exactly the destination that is probed.
        /// </summary>
        public const string UrlToVerify = "http://www.alralio.com";

        public NetworkConnVerifier(INetworkFactory networkFactory, INetworkCredentialsModel networkCredentialsModel, ICredentialsDialogShower credentialsDialogShower, IProxyServerModel proxyServerModel)
        {
            _networkFactory = networkFactory;
            _networkCredentialsModel = networkCredentialsModel;
            _credentialsDialogShower = credentialsDialogShower;
            _proxyServerModel = proxyServerModel;
        }

        private VerificationStatuses VerificationStatus
        {
            get { return _verificationStatus; }
            // The value is stored before the event is raised, so handlers reading IsVerifying see
            // the new state.
            set
            {
                _verificationStatus = value;
                if (IsVerifyingChanged != null)
                {
                    IsVerifyingChanged();
                }
            }
        }

        public bool IsVerifying
        {
            get { return VerificationStatus == VerificationStatuses.Verifying; }
        }

        /// <summary>
        /// Example: from NotVerified, call A queues its action and starts the request; call B
        /// during Verifying only queues; both run when the request ends. A call after success runs
        /// its action synchronously on the caller's thread.
        /// </summary>
        public void BeginVerifyConnection(Action finishAction)
        {
            bool finishNow = false;
            switch (VerificationStatus)
            {
                case VerificationStatuses.NotVerified:
                    AddFinishAction(finishAction);
                    BeginVerification();
                    break;
                case VerificationStatuses.Verifying:
                    AddFinishAction(finishAction);
                    break;
                case VerificationStatuses.Verified:
                    finishNow = true;
                    break;
                default:
                    // Reached only by an enum value outside the three declared states.
                    throw new ArgumentOutOfRangeException();
            }

            // A null action is skipped here; in the other branches adding null to the event leaves
            // it unchanged.
            if (finishNow && finishAction != null)
            {
                finishAction();
            }
        }

        private void AddFinishAction(Action finishAction)
        {
            FinishedVerification += finishAction;
        }

        /// <summary>
        /// Also called from HandleWebException for a retry, in which case the status is set to
        /// Verifying again and IsVerifyingChanged fires a second time.
        /// </summary>
        private void BeginVerification()
        {
            if (IsLogInfoEnabled)
            {
                Log.InfoFormat("Starting network connection verification of [{0}] ...", UrlToVerify);
            }
            VerificationStatus = VerificationStatuses.Verifying;
            // Runs before the request object is created so a default proxy replaced here is the
            // one the new request picks up.
            _proxyServerModel.CheckProxyConfigurationForUrl(UrlToVerify);

            IWebRequestWrapper webRequestWrapper = _networkFactory.CreateWebRequestWrapper(UrlToVerify);
            // The wrapper travels as async state so EndVerification completes the same request
            // object it began.
            webRequestWrapper.BeginGetResponse(EndVerification, webRequestWrapper);
        }

        /// <summary>
        /// Runs as the request's completion callback, which may be on a different thread from the
        /// caller, so IsVerifyingChanged and the finish actions can fire on that thread.
        /// </summary>
        private void EndVerification(IAsyncResult ar)
        {
            IWebRequestWrapper webRequestWrapper = (IWebRequestWrapper)ar.AsyncState;
            WebResponse response = null;

            try
            {
                // An HTTP error status such as 407 surfaces as a WebException here rather than as
                // a returned response.
                response = webRequestWrapper.EndGetResponse(ar);
            }
            catch (WebException webException)
            {
                // True means a retry has already been started; returning leaves the status
                // Verifying and the actions queued for the retry's own completion.
                if (HandleWebException(webException))
                {
                    return;
                }
            }
            catch (Exception e)
            {
                if (IsLogErrorEnabled)
                {
                    Log.ErrorFormat("Unrecoverable error while trying to verify network connection:{0}{1}", Environment.NewLine, e);
                }
            }

            // Any response counts as success; every failure path leaves NotVerified, so the next
            // BeginVerifyConnection tries again.
            VerificationStatus = response == null ? VerificationStatuses.NotVerified : VerificationStatuses.Verified;
            if (IsLogDebugEnabled)
            {
                Log.DebugFormat("Finished network connection verification with status [{0}].", VerificationStatus);
            }

            // callback to code that started this request
            Action finishActions = FinishedVerification;
            // The actions are taken and cleared before invoking them, so an action that calls
            // BeginVerifyConnection either finishes at once or queues into a fresh round instead
            // of being invoked by this call.
            FinishedVerification = null;
            if (finishActions != null)
            {
                finishActions();
            }
        }

        /// <summary>
        /// Returns true only for a 407 answer where the user confirmed the dialog; every other path
        /// logs and returns false so EndVerification finishes as NotVerified.
        /// </summary>
        private bool HandleWebException(WebException webException)
        {
            IWebExceptionParser webExceptionParser = _networkFactory.CreateWebExceptionParser(webException);
            // No response means the failure happened before any server answered, so there is no
            // status code to act on.
            if (!webExceptionParser.HasResponse)
            {
                if (IsLogErrorEnabled)
                {
                    Log.ErrorFormat("Unrecoverable Web error while trying to verify network connection:{0}{1}", Environment.NewLine, webException);
                }
                return false;
            }
            if (webExceptionParser.ResponseStatusCode == HttpStatusCode.ProxyAuthenticationRequired)
            {
                // A null realm is allowed; GetMessage picks the message wording accordingly.
                string realm = _networkCredentialsModel.GetRealm(webExceptionParser.ResponseHeaders);
                string message = GetMessage(webExceptionParser, realm);
                // Prefills the dialog with the current proxy credential's user name, or the
                // Windows account name when there is none.
                string username = _networkCredentialsModel.DefaultProxyCredentialsUserName;
                if (IsLogDebugEnabled)
                {
                    Log.DebugFormat("Setting default proxy credentials username to [{0}].", username);
                }

                string target = _credentialsDialogShower.CheckTarget(realm);
                string caption = _credentialsDialogShower.CheckCaption(Resources.NetworkConnVerifier_CredentialsDialogTitle);
                string password;
                // The username is passed by ref so the dialog can show the prefilled value and
                // return the edited one; the nullable result counts as OK only when true, while
                // false or null falls through to the error log.
                bool? result = _credentialsDialogShower.ShowDialog(target, caption, message, ref username, out password);  

                // if they pressed 'OK', set the new username and password and try the verification again
                if (result == true)
                {
                    if (IsLogDebugEnabled)
                    {
                        Log.DebugFormat("Setting proxy credentials username to [{0}] and verifying again ...", username);
                    }
                    // Credentials go onto the current default proxy before the new request is
                    // created, so the retry uses them.
                    _networkCredentialsModel.SetDefaultWebProxyCredentials(username, password);
                    BeginVerification();

                    // don't indicate a failure to verify, yet
                    return true;
                }
            }
            if (IsLogErrorEnabled)
            {
                Log.ErrorFormat("Unrecoverable Web error code [{0}] while trying to verify network connection:{1}{2}", webExceptionParser.ResponseStatusCode, Environment.NewLine, webException);
            }
            return false;
        }

        /// <summary>
        /// Chooses between two resource formats: server only when no realm was found, otherwise
        /// server and realm.
        /// </summary>
        private string GetMessage(IWebExceptionParser webExceptionParser, string realm)
        {
            string server = webExceptionParser.ResponseServer;
            string message;
            if (realm == null)
            {
                if (IsLogDebugEnabled)
                {
                    Log.DebugFormat("Proxy authentication was required for server [{0}].", server);
                }
                message = _credentialsDialogShower.FormatMessage(Resources.NetworkConnVerifier_CredentialsDialogMessage_NoRealm, server);
            }
            else
            {
                if (IsLogDebugEnabled)
                {
                    Log.DebugFormat("Proxy authentication was required for server [{0}] and realm [{1}].", server, realm);
                }
                message = _credentialsDialogShower.FormatMessage(Resources.NetworkConnVerifier_CredentialsDialogMessage, server, realm);
            }
            return message;
        }

        /// <summary>
        /// Queued actions are kept; if called while a request is running, that request's completion
        /// overwrites this status afterwards.
        /// </summary>
        public void ResetVerification()
        {
            VerificationStatus = VerificationStatuses.NotVerified;
        }
    }

}
