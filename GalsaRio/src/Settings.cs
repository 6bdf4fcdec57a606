using System.ComponentModel;
using System.Configuration;
using System.Runtime.CompilerServices;

namespace GalsaRio
{
    /// <summary>
    /// The user part of the settings class; the two handlers are empty and do nothing.
    /// </summary>
    public sealed partial class Settings
    {
        public Settings()
        {
        }
        
        private void SettingChangingEventHandler(object sender, SettingChangingEventArgs e)
        {
        }
        
        private void SettingsSavingEventHandler(object sender, CancelEventArgs e)
        {
        }

    }
}
