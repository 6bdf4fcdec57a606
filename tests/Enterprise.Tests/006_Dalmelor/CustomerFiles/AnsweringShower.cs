using System;
using System.Collections.Generic;
using SoldaTix;
using SoldaTix.MessageBox;
using SoldaTix.MessageDialogs;

namespace Enterprise.Tests.Dalmelor.CustomerFiles
{
    /// <summary>
    /// Stands in for the operator at the message boxes: records every message, error and warning,
    /// and answers each question with <see cref="Answer"/>.
    /// </summary>
    internal class AnsweringShower : IMessageShower
    {
        public readonly List<string> Messages = new List<string>();
        public readonly List<string> Errors = new List<string>();
        public readonly List<string> Questions = new List<string>();
        public MessageBoxResult Answer = MessageBoxResult.Yes;

        public void ShowError(string errorMessage) => Errors.Add(errorMessage);
        public void ShowError(string errorMessage, string details) => Errors.Add(errorMessage + ": " + details);
        public void ShowError(string errorMessage, string details, string errorNumber) => Errors.Add(errorMessage + ": " + details);
        public void ShowMessage(string message) => Messages.Add(message);
        public void ShowModelessMessage(string message) => Messages.Add(message);
        public void ShowModelessMessage(string title, string message, string details, MessageBoxButtons buttonOption, EMessageBoxType messageType) => Messages.Add(message);
        public MessageBoxResult ShowMessage(string message, MessageBoxButtons buttons) => Ask(message);
        public void ShowMessage(string title, string message) => Messages.Add(message);
        public MessageBoxResult ShowMessage(string title, string message, MessageBoxButtons buttons) => Ask(message);
        public int ShowMessageWithButtons(string msgText, string firstButton, string secondButton, EMessageBoxType messageBoxType) => (int)Ask(msgText);
        public int ShowMessageWithButtons(string msgText, string firstButton, string secondButton, string thirdButton, EMessageBoxType messageBoxType) => (int)Ask(msgText);
        public void ShowWarning(string message) => Errors.Add(message);
        public void ShowWarning(string title, string message) => Errors.Add(title + ": " + message);
        public MessageBoxResult ShowWarning(string title, MessageBoxButtons buttons) => Ask(title);
        public MessageBoxResult ShowYesNoCancelMessage(string title, string message) => Ask(message);
        public MessageBoxResult ShowYesNoCancelMessage(string message) => Ask(message);
        public MessageBoxResult ShowYesNoMessage(string title, string message) => Ask(message);
        public MessageBoxResult ShowYesNoMessage(string message) => Ask(message);
        public void ShowMessageBoxWithCloseAction(string msgText, string firstButon, string seconcdButton, EMessageBoxType messageBoxType, Action<int> buttonPressedAction, out Action closeAction) => throw new NotSupportedException();
        public void ShowCancelMessageWithCloseAction(string messagText, string cancelText, Action<int> cancelledAction, out Action closeMessageBoxAction) => throw new NotSupportedException();
        public void CloseMessageBoxWindow() => throw new NotSupportedException();
        public string PopupFolderDialog(string defaultDirectory = "") => throw new NotSupportedException();
        public string PopupOpenFileDialog(string title, string defaultExtension, string filter, string defaultDirectory) => throw new NotSupportedException();
        public string PopupOpenFileDialog(string title, string defaultExtension, string filter) => throw new NotSupportedException();
        public string PopupSaveFileDialog(string title, string defaultExtension, string filter) => throw new NotSupportedException();
        public string PopupSaveFileDialog(string title, string defaultExtension, string filter, string defaultDirectory) => throw new NotSupportedException();

        private MessageBoxResult Ask(string question)
        {
            Questions.Add(question);
            return Answer;
        }
    }
}
