/*
 * Shows periodic purge reminders for dispensers. The two-argument constructor builds a coordinator
 * holding per-dispenser instances for indices 0 to 3, and ReActivatePurgeReminderTimer forwards to
 * one of them by index. Each per-dispenser instance runs a DispatcherTimer only when its interval
 * and protocol settings are both set, the protocol contains "Direct" and the interval is a
 * positive whole number of hours. The time of the last reminder is kept in settings as seconds
 * since 1970 UTC. An overdue reminder is shown as soon as the timer is activated, and each
 * reminder updates the stored time.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Threading;
using SoldaTix;

namespace Dalmelor.Housekeeping.Dispenser
{
    class DispenserPurgeReminder
    {
        private readonly int _dispenserNum;
        private readonly IMessageShower _messageShower;
        private bool _isMessageActive;
        private readonly ISettingsWrapper _settingsWrapper;
        private const int SecondsPerHour = 3600;
        private readonly List<DispenserPurgeReminder> _dispenserList;
        private readonly DispatcherTimer _reminderTimer;

        public DispenserPurgeReminder(int dispenserNum, ISettingsWrapper settingsWrapper, IMessageShower messageShower)
        {
            _dispenserNum = dispenserNum;
            _messageShower = messageShower;
            _settingsWrapper = settingsWrapper;
            _reminderTimer = new DispatcherTimer();
            _reminderTimer.Tick += PurgeDispenserReminder;
            ActivatePurgeReminderTimer(dispenserNum);
        }

        public DispenserPurgeReminder(ISettingsWrapper settingsWrapper, IMessageShower messageBoxShower)
        {
            _dispenserList = new List<DispenserPurgeReminder>();
            for (int i = 0; i < 4; i++)
                _dispenserList.Add(new DispenserPurgeReminder(i, settingsWrapper, messageBoxShower));
        }

        public void ReActivatePurgeReminderTimer(int dispenserNum)
        {
            _dispenserList[dispenserNum].ActivatePurgeReminderTimer(dispenserNum);
        }

        public void ActivatePurgeReminderTimer(int dispenserNum)
        {
            // Stopping first makes a reactivation restart the full interval. If any check below
            // fails, the timer stays stopped.
            if (_reminderTimer.IsEnabled)
                _reminderTimer.Stop();

            if (!string.IsNullOrEmpty(_settingsWrapper.DispenserPurgeInterval[dispenserNum]) && !string.IsNullOrEmpty(_settingsWrapper.DispenserProtocol[dispenserNum]))
            {
                if (_settingsWrapper.DispenserProtocol[dispenserNum].Contains("Direct"))
                {
                    int intervalInHours;
                    if (!Int32.TryParse(_settingsWrapper.DispenserPurgeInterval[dispenserNum], out intervalInHours) || intervalInHours <= 0)
                        return;

                    // Hours converted to seconds, e.g. 8 gives 28800. A failed parse or zero interval starts no timer.
                    var purgeInterval = intervalInHours*SecondsPerHour; // seconds

                    // Seconds since 1970 in UTC, the same scale as the stored reminder time.
                    TimeSpan t = DateTime.UtcNow - new DateTime(1970, 1, 1);
                    double secondsSince1970 = t.TotalSeconds;

                    //Create Last SP Reminder Time variable if not created already
                    var lastSPReminderTime = _settingsWrapper.LastDispenserPurgeReminderTime[dispenserNum];
                    // With no stored time, now is used, so the first activation waits a full
                    // interval instead of reminding at once.
                    if (string.IsNullOrEmpty(lastSPReminderTime))
                        lastSPReminderTime = secondsSince1970.ToString();
                    double lastSPTime;
                    // A stored value that fails to parse becomes 0, which makes any positive
                    // interval overdue.
                    double.TryParse(lastSPReminderTime, out lastSPTime);

                    //Check last sp time
                    if (secondsSince1970 > (lastSPTime + purgeInterval))
                        PurgeDispenserReminder(null, null);

                    // With 8 hours, a last reminder 30000 s ago exceeds 28800, so the reminder
                    // shows now. Either way, the timer then ticks every 28800 s counted from this
                    // activation.
                    _reminderTimer.Interval = new TimeSpan(0, 0, purgeInterval);
                    _reminderTimer.Start();
                }
            }
        }


        private void PurgeDispenserReminder(object sender, EventArgs eventArgs)
        {
            // Blocks a second reminder for this dispenser while a previous call has not yet
            // finished showing its message.
            if(_isMessageActive)
                return;
            
            _isMessageActive = true;

            string dispenserId = _settingsWrapper.DispenserName[_dispenserNum];
            if (string.IsNullOrEmpty(dispenserId))
            {
                // An unnamed dispenser is shown by its 1-based number, so index 0 appears as "1".
                dispenserId = (_dispenserNum + 1).ToString();
            }
            // Invoke is synchronous, so the new reminder time below is stored only after this call
            // returns.
            Dispatcher.CurrentDispatcher.Invoke(new ThreadStart(() => _messageShower.ShowMessage(string.Format(Dalmelor.Properties.Strings.PurgeReminderMessage,dispenserId))));
            TimeSpan t = DateTime.UtcNow - new DateTime(1970, 1, 1);
            var secondsSince1970 = t.TotalSeconds;
            // The next activation's overdue check measures from this moment.
            _settingsWrapper.SetLastDispenserPurgeReminderAt(secondsSince1970.ToString(),_dispenserNum);

            _isMessageActive = false;
        }
    }
}
