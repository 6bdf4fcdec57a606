using System;
using System.Configuration;

namespace CustomerFiles
{
    /// <summary>
    /// User settings of the periodic customer files backup: when it last ran.
    /// </summary>
    public sealed class AutoBackupSettings : ApplicationSettingsBase
    {
        [UserScopedSetting]
        public DateTime LastBackupTime
        {
            get => (DateTime)this[nameof(LastBackupTime)];
            set => this[nameof(LastBackupTime)] = value;
        }
    }
}
