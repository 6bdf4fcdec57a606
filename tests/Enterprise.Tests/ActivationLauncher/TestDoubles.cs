/*
 * Hand-written test doubles for the activation tests. Each implements one of the program's
 * interfaces, or overrides one virtual method of a real class, so a test decides what the model
 * sees. MachineFile guards files the tests write outside the temp folder. Apart from
 * RecordingShower's error list, the doubles hold only what their constructor is given, so each
 * instance belongs to one test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ActivationLauncher;
using ActivationLauncher.RegistrationWindow;
using SoldaTix;
using SoldaTix.MessageBox;
using SoldaTix.MessageDialogs;
using SoldaTix.Network;

namespace Enterprise.Tests.ActivationLauncher
{
    /// <summary>
    /// Records the errors the view models show; nothing else is expected of it.
    /// </summary>
    internal class RecordingShower : IMessageShower
    {
        /// <summary>
        /// Public so tests compare it directly with the expected messages, in the order they were
        /// shown.
        /// </summary>
        public readonly List<string> Errors = new List<string>();

        public void ShowError(string errorMessage) { Errors.Add(errorMessage); }
        /// <summary>
        /// The details and error number are dropped; tests compare only the main message.
        /// </summary>
        public void ShowError(string errorMessage, string details) { Errors.Add(errorMessage); }
        public void ShowError(string errorMessage, string details, string errorNumber) { Errors.Add(errorMessage); }
        /// <summary>
        /// Every other call throws, so a view model that asks a question or opens a dialog where a
        /// test expects only errors fails at once instead of getting an invented answer.
        /// </summary>
        public void ShowMessage(string message) { throw new NotSupportedException(); }
        public void ShowModelessMessage(string message) { throw new NotSupportedException(); }
        public void ShowModelessMessage(string title, string message, string details, MessageBoxButtons buttonOption, EMessageBoxType messageType) { throw new NotSupportedException(); }
        public MessageBoxResult ShowMessage(string message, MessageBoxButtons buttons) { throw new NotSupportedException(); }
        public void ShowMessage(string title, string message) { throw new NotSupportedException(); }
        public MessageBoxResult ShowMessage(string title, string message, MessageBoxButtons buttons) { throw new NotSupportedException(); }
        public int ShowMessageWithButtons(string msgText, string firstButton, string secondButton, EMessageBoxType messageBoxType) { throw new NotSupportedException(); }
        public int ShowMessageWithButtons(string msgText, string firstButton, string secondButton, string thirdButton, EMessageBoxType messageBoxType) { throw new NotSupportedException(); }
        public void ShowWarning(string message) { throw new NotSupportedException(); }
        public void ShowWarning(string title, string message) { throw new NotSupportedException(); }
        public MessageBoxResult ShowWarning(string title, MessageBoxButtons buttons) { throw new NotSupportedException(); }
        public MessageBoxResult ShowYesNoCancelMessage(string title, string message) { throw new NotSupportedException(); }
        public MessageBoxResult ShowYesNoCancelMessage(string message) { throw new NotSupportedException(); }
        public MessageBoxResult ShowYesNoMessage(string title, string message) { throw new NotSupportedException(); }
        public MessageBoxResult ShowYesNoMessage(string message) { throw new NotSupportedException(); }
        public void ShowMessageBoxWithCloseAction(string msgText, string firstButon, string seconcdButton, EMessageBoxType messageBoxType, Action<int> buttonPressedAction, out Action closeAction) { throw new NotSupportedException(); }
        public void ShowCancelMessageWithCloseAction(string messagText, string cancelText, Action<int> cancelledAction, out Action closeMessageBoxAction) { throw new NotSupportedException(); }
        public void CloseMessageBoxWindow() { throw new NotSupportedException(); }
        public string PopupFolderDialog(string defaultDirectory = "") { throw new NotSupportedException(); }
        public string PopupOpenFileDialog(string title, string defaultExtension, string filter, string defaultDirectory) { throw new NotSupportedException(); }
        public string PopupOpenFileDialog(string title, string defaultExtension, string filter) { throw new NotSupportedException(); }
        public string PopupSaveFileDialog(string title, string defaultExtension, string filter) { throw new NotSupportedException(); }
        public string PopupSaveFileDialog(string title, string defaultExtension, string filter, string defaultDirectory) { throw new NotSupportedException(); }
    }

    /// <summary>
    /// A network check that has already passed (the program's own check asks an outside host).
    /// </summary>
    internal class VerifiedNetwork : INetworkConnVerifier
    {
        /// <summary>
        /// Never raised, since IsVerifying is always false.
        /// </summary>
        public event Action IsVerifyingChanged;
        public bool IsVerifying { get { return false; } }
        /// <summary>
        /// Calls the finish action at once on the caller's thread, so code waiting for the check
        /// continues without delay.
        /// </summary>
        public void BeginVerifyConnection(Action finishAction) { finishAction(); }
        public void ResetVerification() { }
    }

    /// <summary>
    /// The user confirming the registration dialog with the details given.
    /// </summary>
    internal class ConfirmingRegistrationLauncher : IRegistrationLauncher
    {
        private readonly IUserRegistrationInfo _info;
        public ConfirmingRegistrationLauncher(IUserRegistrationInfo info) { _info = info; }
        /// <summary>
        /// Both dialog methods report the dialog as confirmed and return the instance they were
        /// given, so edits a test makes to it, such as a bad e-mail, reach the view model
        /// unchanged.
        /// </summary>
        public IUserRegistrationInfo ShowRegistrationDialog(out bool isCanceled) { isCanceled = false; return _info; }
        public IUserRegistrationInfo ShowRegistrationDialogOnly(out bool isCanceled) { isCanceled = false; return _info; }
    }

    /// <summary>
    /// A registration service that answers with the reply given.
    /// </summary>
    internal class ReplyingRegistration : ProductRegistration
    {
        private readonly string[] _reply;
        public ReplyingRegistration(string[] reply) { _reply = reply; }
        /// <summary>
        /// Every call returns the same array, whatever the arguments.
        /// </summary>
        public override string[] RegisterProduct(string productCode, string version, string fullAUINumber, string cboNumber, string registrationCode, IUserRegistrationInfo userRegistrationInfo) { return _reply; }
    }

    /// <summary>
    /// A licence library that answers every licence key with the result given.
    /// </summary>
    internal class AnsweringXdbmgr : ElevatedXdbmgrWrapper
    {
        private readonly ERegistrationResult _result;
        public AnsweringXdbmgr(ERegistrationResult result) { _result = result; }
        /// <summary>
        /// Only ActivateProduct is overridden; other calls still run ElevatedXdbmgrWrapper's own
        /// code.
        /// </summary>
        public override ERegistrationResult ActivateProduct(string productCode, string licenseKey) { return _result; }
    }

    /// <summary>
    /// A machine-wide file a test writes: its folder is created when missing, and on Dispose the
    /// file is restored as it was and the folders created are removed.
    /// </summary>
    internal class MachineFile : IDisposable
    {
        /// <summary>
        /// Full path of the guarded file; tests read the written file back through this field.
        /// </summary>
        public readonly string Path;
        /// <summary>
        /// Set only when the file already existed; the copy sits beside it with a .test-backup
        /// suffix.
        /// </summary>
        private readonly string _backup;
        /// <summary>
        /// Highest folder on the path that was missing and gets created; null when the file's
        /// folder already existed.
        /// </summary>
        private readonly string _createdRoot;

        public MachineFile(string path)
        {
            Path = path;
            var folder = System.IO.Path.GetDirectoryName(path);
            // Walks up from the file's folder while each level is missing and keeps the last
            // missing one. For folder X/Y/Z where only X exists, it records X/Y/Z, then X/Y, and
            // stops at X, so X/Y is the created root.
            for (var f = folder; !Directory.Exists(f); f = System.IO.Path.GetDirectoryName(f))
            {
                _createdRoot = f;
            }
            // Creates all missing levels at once and does nothing when the folder exists.
            Directory.CreateDirectory(folder);
            if (File.Exists(path))
            {
                _backup = path + ".test-backup";
                // Copies before deleting, so the original is backed up before the file goes; the
                // overwrite flag replaces a backup left by an earlier run.
                File.Copy(path, _backup, true);
                File.Delete(path);
            }
        }

        public void Dispose()
        {
            // File.Delete does nothing when the test never wrote the file, so Dispose works
            // however far the test got.
            File.Delete(Path);
            if (_backup != null)
            {
                // The delete above must come first, because File.Move throws when the target
                // already exists.
                File.Move(_backup, Path);
            }
            if (_createdRoot != null)
            {
                // Removes the created folders recursively, including anything put into them during
                // the test.
                Directory.Delete(_createdRoot, true);
            }
        }
    }
}
