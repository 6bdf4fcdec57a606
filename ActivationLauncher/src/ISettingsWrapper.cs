namespace ActivationLauncher {
    /// <summary>
    /// The activation program's own user settings.
    /// </summary>
    public interface ISettingsWrapper {
        string CurrentCulture { get; }
        bool RegisterReminderEnabled { get; set; }
        bool HideRegisterReminder { get; set; }
    }
}
