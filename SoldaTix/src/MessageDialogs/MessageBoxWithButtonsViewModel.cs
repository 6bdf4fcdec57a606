/*
 * Builds and shows the three-button MessageBoxWithButtons window for several dialog APIs.
 * CreateWindow is the shared step: it sets the owner and text, hides buttons without text, and
 * wires each button to close the window and then report its index. It also shows only the graphic
 * of the given message type. MessageBoxWithButtonsViewModel returns or reports that raw index, and
 * NewMessageBox maps it to a MessageBoxResult through the button set's result list. ErrorMessage
 * builds on NewMessageBox, which also keeps at most one modeless box in a static field.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SoldaTix.MessageBox;
using MessageBoxResult = SoldaTix.MessageBox.MessageBoxResult;

namespace SoldaTix.MessageDialogs
{
    /// <summary>
    /// Shows a MessageBoxWithButtons window: the message, up to three buttons (an empty text hides
    /// a button) and the graphic of the message type. Buttons are numbered 0, 1, 2; closing the
    /// window without a button gives -1.
    /// </summary>
    public class MessageBoxWithButtonsViewModel
    {
        public static int ShowMessageDialog(Window owner, string message, string firstButton, string secondButton, string thirdButton,
            EMessageBoxType messageBoxType)
        {
            int pressedButton = -1;
            // ShowDialog blocks until the window closes, so by the time pressedButton is returned
            // the callback has already set it, if a button was pressed.
            CreateWindow(owner, string.Empty, message, new[] { firstButton, secondButton, thirdButton }, messageBoxType,
                button => pressedButton = button).ShowDialog();
            return pressedButton;
        }

        /// <summary>
        /// The pressed button goes to buttonPressedAction; closeAction closes the window from any thread.
        /// </summary>
        public static void ShowMessageDialog(Window owner, string message, string firstButton, string secondButton, string thirdButton,
            EMessageBoxType messageBoxType, Action<int> buttonPressedAction, out Action closeAction, bool isModal)
        {
            var window = CreateWindow(owner, string.Empty, message, new[] { firstButton, secondButton, thirdButton }, messageBoxType,
                button => buttonPressedAction?.Invoke(button));
            closeAction = () => window.Dispatcher.Invoke(window.Close);
            // With isModal true this call blocks until the window closes. With false it returns at
            // once, and the window stays open until a button or closeAction closes it.
            if (isModal)
            {
                window.ShowDialog();
            }
            else
            {
                window.Show();
            }
        }

        internal static MessageBoxWithButtons CreateWindow(Window owner, string title, string message, string[] buttonTexts,
            EMessageBoxType messageBoxType, Action<int> buttonPressed)
        {
            var window = new MessageBoxWithButtons { Title = title ?? string.Empty };
            // An owner that is null or not visible is ignored, since WPF rejects an owner window
            // that has not been shown. The box is then unowned and uses its default startup
            // position.
            if (owner != null && owner.IsVisible)
            {
                window.Owner = owner;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            window.Message.Text = message;

            Button[] buttons = { window.FirstButton, window.SecondButton, window.ThirdButton };
            for (int index = 0; index < buttons.Length; index++)
            {
                // The loop variable is copied so each click handler captures its own index; a
                // for-loop variable is shared across iterations in C#.
                int buttonIndex = index;
                // A shorter buttonTexts array leaves the remaining buttons without text, so they
                // are collapsed; texts past the third are ignored.
                string text = index < buttonTexts.Length ? buttonTexts[index] : null;
                buttons[index].Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;
                buttons[index].Content = text;
                buttons[index].Click += (sender, e) =>
                {
                    // The window closes before the callback runs, so a callback that opens another
                    // dialog does so after this one has closed.
                    window.Close();
                    buttonPressed(buttonIndex);
                };
            }

            // For a known type exactly one of the four graphics is shown; any other
            // EMessageBoxType collapses all four.
            window.InformationCanvas.Visibility = Visible(messageBoxType == EMessageBoxType.Information);
            window.QuestionCanvas.Visibility = Visible(messageBoxType == EMessageBoxType.Question);
            window.ErrorCanvas.Visibility = Visible(messageBoxType == EMessageBoxType.Error);
            window.WarningCanvas.Visibility = Visible(messageBoxType == EMessageBoxType.Warning);
            return window;
        }

        private static Visibility Visible(bool isVisible)
        {
            return isVisible ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Message boxes with the standard button sets; closing the window without a button gives
    /// MessageBoxResult.Close.
    /// </summary>
    public static class NewMessageBox
    {
        /// <summary>
        /// Holds the single modeless box so CloseMessageBox can reach it; ShowModeless closes any
        /// previous box before replacing it.
        /// </summary>
        private static Window _modelessMessageBox;

        public static MessageBoxResult Show(Window owner, string title, string message, MessageBoxButtons buttons, EMessageBoxType messageBoxType)
        {
            // results[i] is the result of button i, so a button's index maps straight back to its
            // result. For example, with YesNoCancel, pressing the third button (index 2) gives
            // Cancel.
            MessageBoxResult[] results = ResultsFor(buttons);
            var result = MessageBoxResult.Close;
            MessageBoxWithButtonsViewModel.CreateWindow(owner, title, message, results.Select(ButtonText).ToArray(), messageBoxType,
                button => result = results[button]).ShowDialog();
            return result;
        }

        /// <summary>
        /// Shows the box without waiting; CloseMessageBox closes it.
        /// </summary>
        public static void ShowModeless(Window owner, string title, string message, string details, MessageBoxButtons buttons,
            EMessageBoxType messageBoxType)
        {
            CloseMessageBox();
            _modelessMessageBox = MessageBoxWithButtonsViewModel.CreateWindow(owner, title, WithDetails(message, details),
                ResultsFor(buttons).Select(ButtonText).ToArray(), messageBoxType, button => { });
            _modelessMessageBox.Show();
        }

        public static void CloseMessageBox()
        {
            if (_modelessMessageBox != null)
            {
                // Close is dispatched to the box's own thread, so this can be called from any
                // thread. The field is cleared afterwards, so a second call finds it null and does
                // nothing.
                _modelessMessageBox.Dispatcher.Invoke(_modelessMessageBox.Close);
                _modelessMessageBox = null;
            }
        }

        internal static string WithDetails(string message, string details)
        {
            // The details follow one blank line. For example, "Failed" with details "Timeout"
            // gives Failed, two line breaks, then Timeout.
            return string.IsNullOrEmpty(details) ? message : message + Environment.NewLine + Environment.NewLine + details;
        }

        private static MessageBoxResult[] ResultsFor(MessageBoxButtons buttons)
        {
            switch (buttons)
            {
                case MessageBoxButtons.YesNo:
                    return new[] { MessageBoxResult.Yes, MessageBoxResult.No };
                case MessageBoxButtons.YesNoCancel:
                    return new[] { MessageBoxResult.Yes, MessageBoxResult.No, MessageBoxResult.Cancel };
                case MessageBoxButtons.OkCancel:
                    return new[] { MessageBoxResult.Ok, MessageBoxResult.Cancel };
                case MessageBoxButtons.OkClose:
                    return new[] { MessageBoxResult.Ok, MessageBoxResult.Close };
                case MessageBoxButtons.Ok:
                    return new[] { MessageBoxResult.Ok };
                case MessageBoxButtons.Close:
                    return new[] { MessageBoxResult.Close };
                case MessageBoxButtons.Cancel:
                    return new[] { MessageBoxResult.Cancel };
                default:
                    // An unknown button set gives no buttons, so the box can only be dismissed
                    // with the window's own close control, which gives Close.
                    return new MessageBoxResult[0];
            }
        }

        private static string ButtonText(MessageBoxResult result)
        {
            switch (result)
            {
                case MessageBoxResult.Yes:
                    return "Yes";
                case MessageBoxResult.No:
                    return "No";
                case MessageBoxResult.Ok:
                    return "OK";
                case MessageBoxResult.Cancel:
                    return "Cancel";
                default:
                    // Close, and any result not listed above, is labelled Close.
                    return "Close";
            }
        }
    }

    /// <summary>
    /// An error box: the message, its details and the error number in the title.
    /// </summary>
    public static class ErrorMessage
    {
        public static void Show(Window owner, string errorMessage, string details = null, string errorNumber = null)
        {
            // With errorNumber "E12" the title is "Error E12"; a null or empty number gives just
            // "Error".
            string title = string.IsNullOrEmpty(errorNumber) ? "Error" : "Error " + errorNumber;
            // The box's result is discarded because it only ever has an OK button.
            NewMessageBox.Show(owner, title, NewMessageBox.WithDetails(errorMessage, details), MessageBoxButtons.Ok, EMessageBoxType.Error);
        }
    }
}
