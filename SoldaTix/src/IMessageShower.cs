/*
 * Declares a message presenter that also extends IFileBrowserShower. Errors, messages and warnings
 * take a title, text, details or an error number; some overloads return a MessageBoxResult for the
 * chosen button set, and ShowMessageWithButtons returns an int for two or three named buttons.
 */
namespace SoldaTix
{
    using System;
    using MessageBox;
    using MessageDialogs;

    public interface IMessageShower : IFileBrowserShower
    {
        void ShowError(string errorMessage);

        void ShowError(string errorMessage, string details);

        void ShowError(string errorMessage, string details, string errorNumber);

        void ShowMessage(string message);

        /// <summary>
        /// Modeless variants return void, so the caller gets no pressed button from them.
        /// </summary>
        void ShowModelessMessage(string message);

        void ShowModelessMessage(string title, string message, string details, MessageBoxButtons buttonOption, EMessageBoxType messageType);

        MessageBoxResult ShowMessage(string message, MessageBoxButtons buttons);

        void ShowMessage(string title, string message);

        MessageBoxResult ShowMessage(string title, string message, MessageBoxButtons buttons);

        int ShowMessageWithButtons(string msgText, string firstButton, string secondButton, EMessageBoxType messageBoxType);

        int ShowMessageWithButtons(string msgText, string firstButton, string secondButton, string thirdButton, EMessageBoxType messageBoxType);

        void ShowWarning(string message);

        void ShowWarning(string title, string message);

        MessageBoxResult ShowWarning(string title, MessageBoxButtons buttons);

        MessageBoxResult ShowYesNoCancelMessage(string title, string message);

        MessageBoxResult ShowYesNoCancelMessage(string message);

        MessageBoxResult ShowYesNoMessage(string title, string message);

        MessageBoxResult ShowYesNoMessage(string message);

        /// <summary>
        /// Each of these two hands back an out Action the caller can invoke to close the box, and
        /// reports the pressed or cancel button through an Action&lt;int&gt;.
        /// </summary>
        void ShowMessageBoxWithCloseAction(string msgText, string firstButon, string seconcdButton, EMessageBoxType messageBoxType, Action<int> buttonPressedAction, out Action closeAction);
        void ShowCancelMessageWithCloseAction(string messagText, string cancelText, Action<int> cancelledAction, out Action closeMessageBoxAction);
        void CloseMessageBoxWindow();
    }
}
