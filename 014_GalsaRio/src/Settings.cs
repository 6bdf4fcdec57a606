using System.ComponentModel;
using System.Configuration;
using System.Runtime.CompilerServices;

namespace GalsaRio
{
    /// <summary>
    /// Has no settings; the two handlers are empty and do nothing.
    /// </summary>
    public sealed class Settings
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
