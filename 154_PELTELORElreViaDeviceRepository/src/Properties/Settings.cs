/*
 * Declares an internal sealed settings class with an empty constructor and two private handlers,
 * for a setting change and a settings save, whose bodies do nothing.
 */
using System.ComponentModel;
using System.Configuration;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.DeviceRepository.Properties
{
    internal sealed class Settings {
        
        public Settings() {
        }

        private void SettingChangingEventHandler(object sender, System.Configuration.SettingChangingEventArgs e)
        {
        }

        private void SettingsSavingEventHandler(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        
    }
}
