/*
 * Provides three test doubles for the screens. RecordingMessageShower implements IMessageShower by
 * appending each call's texts to a locked list and returning a settable answer, and its file
 * dialogs return the given default directory or an empty string. RecordingBusyIndicator counts how
 * many times it has been hidden. Both use Monitor.Wait and PulseAll on their lock, so a test can
 * block, with a 30-second deadline, until work on another thread has shown enough messages or
 * hidden the indicator. SettingsSnapshot copies every settings property on construction and, on
 * Dispose, writes back the ones that differ, copying string collections item by item.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Threading;
using SoldaTix;
using SoldaTix.BusyIndicator;
using SoldaTix.MessageBox;
using SoldaTix.MessageDialogs;
using DalmelorSettings = Dalmelor.Properties.Settings;

namespace Enterprise.Tests.Dalmelor
{
    /// <summary>
    /// Stands in for the message boxes a screen opens: records each text shown and gives the answer
    /// the test chose for every question.
    /// </summary>
    public class RecordingMessageShower : IMessageShower
    {
        private readonly List<string> _shown = new List<string>();

        /// <summary>
        /// Every question-style method returns this value, Yes by default. The int-returning button
        /// methods return it cast to int.
        /// </summary>
        public MessageBoxResult Answer { get; set; } = MessageBoxResult.Yes;

        /// <summary>Each message as "kind: text|details...", kind being Error, Message, Warning or Question.</summary>
        public IList<string> Shown
        {
            // Returns an array copied under the lock, so a caller can enumerate it while another
            // thread records. Later messages do not appear in it.
            get { lock (_shown) return _shown.ToArray(); }
        }

        private MessageBoxResult Record(string kind, params string[] texts)
        {
            lock (_shown)
            {
                // For example, Record("Message", "T", "M") stores "Message: T|M".
                _shown.Add(kind + ": " + string.Join("|", texts));
                // Wakes any thread blocked in WaitFor so it re-checks the count.
                Monitor.PulseAll(_shown);
            }
            return Answer;
        }

        /// <summary>Waits until at least <paramref name="count"/> messages were shown.</summary>
        public IList<string> WaitFor(int count)
        {
            lock (_shown)
            {
                // The deadline is fixed once. The loop sleeps in one-second slices and re-checks
                // after every pulse or timeout. After 30 seconds it returns whatever was recorded
                // without throwing, so the caller must assert the count.
                var end = DateTime.UtcNow.AddSeconds(30);
                while (_shown.Count < count && DateTime.UtcNow < end)
                {
                    Monitor.Wait(_shown, TimeSpan.FromSeconds(1));
                }
                return _shown.ToArray();
            }
        }

        public void ShowError(string errorMessage) => Record("Error", errorMessage);
        public void ShowError(string errorMessage, string details) => Record("Error", errorMessage, details);
        public void ShowError(string errorMessage, string details, string errorNumber) => Record("Error", errorMessage, details, errorNumber);
        public void ShowMessage(string message) => Record("Message", message);
        public void ShowModelessMessage(string message) => Record("Message", message);
        /// <summary>
        /// Only the texts are recorded. The button option and message type are dropped.
        /// </summary>
        public void ShowModelessMessage(string title, string message, string details, MessageBoxButtons buttonOption, EMessageBoxType messageType) => Record("Message", title, message, details);
        public MessageBoxResult ShowMessage(string message, MessageBoxButtons buttons) => Record("Question", message);
        public void ShowMessage(string title, string message) => Record("Message", title, message);
        public MessageBoxResult ShowMessage(string title, string message, MessageBoxButtons buttons) => Record("Question", title, message);
        /// <summary>
        /// No button is pressed, so the answer's numeric value stands as the chosen button index
        /// for both overloads.
        /// </summary>
        public int ShowMessageWithButtons(string msgText, string firstButton, string secondButton, EMessageBoxType messageBoxType) => (int)Record("Question", msgText);
        public int ShowMessageWithButtons(string msgText, string firstButton, string secondButton, string thirdButton, EMessageBoxType messageBoxType) => (int)Record("Question", msgText);
        public void ShowWarning(string message) => Record("Warning", message);
        public void ShowWarning(string title, string message) => Record("Warning", title, message);
        /// <summary>
        /// Only the title is recorded, because this overload takes no message text.
        /// </summary>
        public MessageBoxResult ShowWarning(string title, MessageBoxButtons buttons) => Record("Warning", title);
        public MessageBoxResult ShowYesNoCancelMessage(string title, string message) => Record("Question", title, message);
        public MessageBoxResult ShowYesNoCancelMessage(string message) => Record("Question", message);
        public MessageBoxResult ShowYesNoMessage(string title, string message) => Record("Question", title, message);
        public MessageBoxResult ShowYesNoMessage(string message) => Record("Question", message);

        public void ShowMessageBoxWithCloseAction(string msgText, string firstButon, string seconcdButton, EMessageBoxType messageBoxType, Action<int> buttonPressedAction, out Action closeAction)
        {
            Record("Question", msgText);
            // The returned close action does nothing, since no window was opened.
            closeAction = () => { };
        }

        public void ShowCancelMessageWithCloseAction(string messagText, string cancelText, Action<int> cancelledAction, out Action closeMessageBoxAction)
        {
            Record("Message", messagText);
            closeMessageBoxAction = () => { };
        }

        public void CloseMessageBoxWindow()
        {
        }

        /// <summary>
        /// No dialog is shown. The overloads that take a default directory return it unchanged, and
        /// the rest return an empty string.
        /// </summary>
        public string PopupFolderDialog(string defaultDirectory = "") => defaultDirectory;
        public string PopupOpenFileDialog(string title, string defaultExtension, string filter, string defaultDirectory) => defaultDirectory;
        public string PopupOpenFileDialog(string title, string defaultExtension, string filter) => "";
        public string PopupSaveFileDialog(string title, string defaultExtension, string filter) => "";
        public string PopupSaveFileDialog(string title, string defaultExtension, string filter, string defaultDirectory) => defaultDirectory;
    }

    /// <summary>
    /// Stands in for the busy indicator of the main window: lets a test wait until the work a
    /// command started in the background has hidden it again.
    /// </summary>
    public class RecordingBusyIndicator : IBusyIndicator
    {
        private readonly object _lock = new object();
        /// <summary>
        /// Counts hide calls since construction and is never reset, so WaitHidden(times) compares
        /// against a running total.
        /// </summary>
        private int _hidden;

        public event CancelCommandEventHandler CancelClicked;

        public bool IsVisible { get; private set; }

        /// <summary>
        /// Delegates to the full overload with no description.
        /// </summary>
        public void SetBusyIndicatorVisible(bool isVisible) => SetBusyIndicatorVisible(isVisible, null);

        public void SetBusyIndicatorVisible(bool isVisible, string description, bool isCancelable = false)
        {
            lock (_lock)
            {
                IsVisible = isVisible;
                if (!isVisible)
                {
                    // Only hiding is counted. Showing the indicator again does not lower the
                    // count.
                    _hidden++;
                    Monitor.PulseAll(_lock);
                }
            }
        }

        /// <summary>Waits until the indicator has been hidden <paramref name="times"/> times in all.</summary>
        public void WaitHidden(int times = 1)
        {
            lock (_lock)
            {
                var end = DateTime.UtcNow.AddSeconds(30);
                // Same pattern as WaitFor: one-second waits until the count is reached or 30
                // seconds pass, then a silent return.
                while (_hidden < times && DateTime.UtcNow < end)
                {
                    Monitor.Wait(_lock, TimeSpan.FromSeconds(1));
                }
            }
        }
    }

    /// <summary>
    /// The program's settings as they were before a test; Dispose puts them back (in memory, the
    /// way the fixture set them), so the settings a screen saved stay in this test.
    /// </summary>
    public sealed class SettingsSnapshot : IDisposable
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public SettingsSnapshot()
        {
            foreach (SettingsProperty property in DalmelorSettings.Default.Properties)
            {
                // Copy keeps later in-place edits to a live StringCollection from altering the
                // saved value.
                _values[property.Name] = Copy(DalmelorSettings.Default[property.Name]);
            }
        }

        public void Dispose()
        {
            foreach (var value in _values)
            {
                // Writes back only the values that differ according to Same, which compares string
                // collections by content.
                if (!Same(value.Value, DalmelorSettings.Default[value.Key]))
                {
                    DalmelorSettings.Default[value.Key] = Copy(value.Value);
                }
            }
        }

        private static bool Same(object before, object now)
        {
            var strings = before as StringCollection;
            var nowStrings = now as StringCollection;
            // If either side is not a StringCollection, the static Equals decides, and it treats
            // two nulls as equal.
            if (strings == null || nowStrings == null)
            {
                return Equals(before, now);
            }
            if (strings.Count != nowStrings.Count)
            {
                return false;
            }
            // Compares item by item with ordinal string equality. For example, two separate
            // collections holding "a","b" count as the same, while "a","b" and "b","a" do not.
            for (var index = 0; index < strings.Count; index++)
            {
                if (strings[index] != nowStrings[index])
                {
                    return false;
                }
            }
            return true;
        }

        private static object Copy(object value)
        {
            var strings = value as StringCollection;
            if (strings == null)
            {
                // Values that are not string collections are kept as given.
                return value;
            }
            var copy = new StringCollection();
            foreach (var text in strings)
            {
                copy.Add(text);
            }
            return copy;
        }
    }
}
