/*
 * Prepares text for a system credentials dialog and shows it. Message, target and caption are cut
 * to at most 100 characters, and the dialog's user name and password are returned only when the
 * user confirms.
 */
using System;
using System.Reflection;
using log4net;
using SoldaTix.Network;

namespace ActivationLauncher {
    public class CredentialsDialogShower: ICredentialsDialogShower {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Read once when the type is initialised, so later changes to the logging level are not
        /// seen here.
        /// </summary>
        private static readonly bool IsLogErrorEnabled = Log.IsErrorEnabled;

        public delegate bool? ShowDialogDelegate(string target, string caption, string message, ref string userName, out string password);
        
        /// <summary>
        /// Trims the realm one character at a time from its end, then the server name, until the
        /// formatted message fits in 100 characters. Example: a format with 14 fixed characters, a
        /// 50-character server and a 60-character realm gives 124 characters; the realm is cut to
        /// 36 and the server stays whole. If the text is still too long after both are emptied,
        /// ArgumentException is thrown.
        /// </summary>
        public string FormatMessage(string messageFormat, string responseServer, string realm) {
            var message = string.Format(messageFormat, responseServer, realm);
            while (message.Length > 100 && !string.IsNullOrEmpty(realm)) {
                realm = realm.Remove(realm.Length - 1);
                message = string.Format(messageFormat, responseServer, realm);
            }

            while (message.Length > 100 && !string.IsNullOrEmpty(responseServer)) {
                responseServer = responseServer.Remove(responseServer.Length - 1);
                message = string.Format(messageFormat, responseServer, realm);
            }

            if (message.Length > 100) {
                throw new ArgumentException(string.Format("The message has a maximum length of {0} characters.", 100), "messageFormat");
            }

            return message;
        }

        public string FormatMessage(string messageFormat, string responseServer) {
            var message = string.Format(messageFormat, responseServer);
            while (message.Length > 100 && !string.IsNullOrEmpty(responseServer)) {
                responseServer = responseServer.Remove(responseServer.Length - 1);
                message = string.Format(messageFormat, responseServer);
            }

            if (message.Length > 100) {
                throw new ArgumentException(string.Format("The message has a maximum length of {0} characters.", 100), "messageFormat");
            }

            return message;
        }

        /// <summary>
        /// Truncates to 100 characters and turns null into an empty string; CheckCaption does the
        /// same for the caption.
        /// </summary>
        public string CheckTarget(string target) {
            while (!string.IsNullOrEmpty(target) && target.Length > 100) {
                target = target.Remove(target.Length - 1);
            }

            return target ?? string.Empty;
        }

        public string CheckCaption(string caption) {
            while (!string.IsNullOrEmpty(caption) && caption.Length > 100) {
                caption = caption.Remove(caption.Length - 1);
            }

            return caption ?? string.Empty;
        }
        
        /// <summary>
        /// Any exception while creating or showing the dialog is logged and swallowed, which leaves
        /// the result null. The password is always set, to null unless the result is true, and the
        /// user name is replaced only on true.
        /// </summary>
        public bool? ShowDialog(string target, string caption, string message, ref string userName, out string password) {
            bool? dialogResult = null;
            CredentialsDialog credentialsDialog = null;
            try {
                credentialsDialog = new CredentialsDialog(target, caption, message) {
                    AlwaysDisplay = true,
                    ExcludeCertificates = true,
                    Persist = false
                };
                dialogResult = credentialsDialog.Show(userName);
            }
            catch (Exception ex) {
                if (IsLogErrorEnabled) {
                    Log.ErrorFormat("Got an error while showing credentials dialog:{0}{1}", Environment.NewLine, ex);
                }
            }
            
            password = null;

            if (dialogResult == true) {
                userName = credentialsDialog.Name;
                password = credentialsDialog.Password;
            }

            return dialogResult;
        }
    }
}
