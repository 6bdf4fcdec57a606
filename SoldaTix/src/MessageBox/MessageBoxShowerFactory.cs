/*
 * Shows dialogs for view models: message, warning, error, question and custom-button boxes owned
 * by the window passed in, plus Windows Forms folder, open and save pickers. Message boxes are
 * handed to NewMessageBox, ErrorMessage and MessageBoxWithButtonsViewModel together with the
 * stored window. The pickers are created fresh for each call and return the chosen path, or an
 * empty string when the user does not confirm with OK. The factory's create method is virtual, so
 * a subclass can supply another IMessageShower.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using SoldaTix.MessageDialogs;
using SoldaTix.Utility;
using DialogResult = System.Windows.Forms.DialogResult;
using Window = System.Windows.Window;

namespace SoldaTix.MessageBox
{
    public class MessageBoxShowerFactory
    {
        public virtual IMessageShower CreateMessageBoxShower(Window owner)
        {
            return new MessageBoxShower(owner);
        }
    }

    public class MessageBoxShower : IMessageShower, IFileBrowserShower
    {
        /// <summary>
        /// Owner passed to every message box; the file and folder pickers do not receive it.
        /// </summary>
        private readonly Window _mainWindow;

        public MessageBoxShower(Window mainWindow)
        {
            _mainWindow = mainWindow;
        }

        public string PopupFolderDialog(string defaultDirectory = "")
        {
            var dialog = new FolderBrowserDialog();
            // The start folder is set only when StringUtils.IsEmpty reports defaultDirectory as
            // non-empty; otherwise the dialog keeps its own default.
            if (!StringUtils.IsEmpty(defaultDirectory))
                dialog.SelectedPath = defaultDirectory;
            var result = dialog.ShowDialog();
            return result == DialogResult.OK ? dialog.SelectedPath : "";
        }

        public string PopupOpenFileDialog(string title, string defaultExtension, string filter, string defaultDirectory)
        {
            // RestoreDirectory makes the dialog put the process's current directory back after
            // closing, so browsing here does not shift relative paths elsewhere; the overloads
            // without defaultDirectory leave it at its default.
            var dialog = new OpenFileDialog
            {
                Title = title,
                DefaultExt = defaultExtension,
                Filter = filter,
                InitialDirectory = defaultDirectory,
                RestoreDirectory = true
            };
            var result = dialog.ShowDialog();
            return result == DialogResult.OK ? dialog.FileName : "";
        }

        public string PopupOpenFileDialog(string title, string defaultExtension, string filter)
        {
            var dialog = new OpenFileDialog
            {
                Title = title,
                DefaultExt = defaultExtension,
                Filter = filter,
            };
            var result = dialog.ShowDialog();
            return result == DialogResult.OK ? dialog.FileName : "";
        }

        public string PopupSaveFileDialog(string title, string defaultExtension, string filter)
        {
            var dialog = new SaveFileDialog
            {
                Title = title,
                DefaultExt = defaultExtension,
                Filter = filter,
            };
            var result = dialog.ShowDialog();
            return result == DialogResult.OK ? dialog.FileName : "";
        }

        public string PopupSaveFileDialog(string title, string defaultExtension, string filter, string defaultDirectory)
        {
            var dialog = new SaveFileDialog
            {
                Title = title,
                DefaultExt = defaultExtension,
                Filter = filter,
                InitialDirectory = defaultDirectory,
                RestoreDirectory = true,
            };
            var result = dialog.ShowDialog();
            return result == DialogResult.OK ? dialog.FileName : "";
        }

        public void CloseMessageBoxWindow()
        {
            NewMessageBox.CloseMessageBox();
        }

        public void ShowCancelMessageWithCloseAction(string messagText, string cancelText, Action<int> cancelledAction, out Action closeMessageBoxAction)
        {
            // cancelText fills the first button slot and the second and third slots are left
            // empty; the caller gets a close action through the out parameter, and cancelledAction
            // is handed to the dialog.
            MessageBoxWithButtonsViewModel.ShowMessageDialog(_mainWindow, messagText, cancelText, "", "", EMessageBoxType.Information, cancelledAction, out closeMessageBoxAction, false);
        }

        public void ShowError(string errorMessage)
        {
            ErrorMessage.Show(_mainWindow, errorMessage);
        }

        public void ShowError(string errorMessage, string details)
        {
            ErrorMessage.Show(_mainWindow, errorMessage, details);
        }

        public void ShowError(string errorMessage, string details, string errorNumber)
        {
            ErrorMessage.Show(_mainWindow, errorMessage, details, errorNumber);
        }

        public void ShowMessage(string message)
        {
            // Untitled information box with an OK button; the title overload below differs only in
            // its title.
            NewMessageBox.Show(_mainWindow, string.Empty, message, MessageBoxButtons.Ok, EMessageBoxType.Information);
        }

        public void ShowModelessMessage(string message)
        {
            // Shows a modeless Warning-type box with no buttons and with an empty title and empty
            // details.
            NewMessageBox.ShowModeless(_mainWindow, string.Empty, message, string.Empty, MessageBoxButtons.None, EMessageBoxType.Warning);
        }

        public void ShowModelessMessage(string title, string message, string details, MessageBoxButtons buttonOption, EMessageBoxType messageType)
        {
            NewMessageBox.ShowModeless(_mainWindow, title, message, details, buttonOption, messageType);
        }

        public MessageBoxResult ShowMessage(string message, MessageBoxButtons buttons)
        {
            return NewMessageBox.Show(_mainWindow, string.Empty, message, buttons, EMessageBoxType.Information);
        }

        public void ShowMessage(string title, string message)
        {
            NewMessageBox.Show(_mainWindow, title, message, MessageBoxButtons.Ok, EMessageBoxType.Information);
        }

        public MessageBoxResult ShowMessage(string title, string message, MessageBoxButtons buttons)
        {
            return NewMessageBox.Show(_mainWindow, title, message, buttons, EMessageBoxType.Information);
        }

        public void ShowMessageBoxWithCloseAction(string msgText, string firstButon, string seconcdButton, EMessageBoxType messageBoxType,
                                                                Action<int> buttonPressedAction, out Action closeAction)
        {
            // Like ShowCancelMessageWithCloseAction, but with two buttons and a box type chosen by
            // the caller; the third slot stays empty.
            MessageBoxWithButtonsViewModel.ShowMessageDialog(_mainWindow, msgText, firstButon, seconcdButton, "", messageBoxType, buttonPressedAction, out closeAction, false);
        }

        public int ShowMessageWithButtons(String msgText, String firstButton, String secondButton, EMessageBoxType messageBoxType)
        {
            // Passes an empty third button, so this two-button form returns whatever
            // MessageBoxWithButtonsViewModel.ShowMessageDialog reports for the two shown buttons.
            return MessageBoxWithButtonsViewModel.ShowMessageDialog(_mainWindow, msgText, firstButton, secondButton, "", messageBoxType);
        }

        public int ShowMessageWithButtons(String msgText, String firstButton, String secondButton, String thirdButton, EMessageBoxType messageBoxType)
        {
            return MessageBoxWithButtonsViewModel.ShowMessageDialog(_mainWindow, msgText, firstButton, secondButton, thirdButton, messageBoxType);
        }

        /// <summary>
        /// The warning overloads mirror the ShowMessage overloads, with EMessageBoxType.Warning in
        /// place of Information.
        /// </summary>
        public void ShowWarning(string message)
        {
            NewMessageBox.Show(_mainWindow, string.Empty, message, MessageBoxButtons.Ok, EMessageBoxType.Warning);
        }

        public MessageBoxResult ShowWarning(string message, MessageBoxButtons buttons)
        {
            return NewMessageBox.Show(_mainWindow, string.Empty, message, buttons, EMessageBoxType.Warning);
        }

        public void ShowWarning(string title, string message)
        {
            NewMessageBox.Show(_mainWindow, title, message, MessageBoxButtons.Ok, EMessageBoxType.Warning);
        }

        /// <summary>
        /// Question boxes use YesNoCancel or YesNo buttons and return the button result from
        /// NewMessageBox.
        /// </summary>
        public MessageBoxResult ShowYesNoCancelMessage(string title, string message)
        {
            return NewMessageBox.Show(_mainWindow, title, message, MessageBoxButtons.YesNoCancel, EMessageBoxType.Question);
        }

        public MessageBoxResult ShowYesNoCancelMessage(string message)
        {
            return NewMessageBox.Show(_mainWindow, string.Empty, message, MessageBoxButtons.YesNoCancel, EMessageBoxType.Question);
        }

        public MessageBoxResult ShowYesNoMessage(string title, string message)
        {
            return NewMessageBox.Show(_mainWindow, title, message, MessageBoxButtons.YesNo, EMessageBoxType.Question);
        }

        public MessageBoxResult ShowYesNoMessage(string message)
        {
            // Unlike the other untitled overloads, which pass an empty title, this one uses the
            // Confirm resource string as its title.
            return NewMessageBox.Show(_mainWindow, Properties.Resources.Confirm, message, MessageBoxButtons.YesNo, EMessageBoxType.Question);
        }
    }
}
