/*
 * Decides whether a device's target settings turn on customized online handling, by finding the
 * device's target settings and reading one boolean from them.
 */
using System.Xml.Schema;
using System.Xml.XPath;
using System.Windows.Forms;
using System.Resources;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceScan;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.TargetSettings;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;

using PELTELOR.ElreVia.Core.Components;

#pragma warning disable 168

namespace PELTELOR.ElreVia.Ethercat
{
    class CustomizedOnlineHelper
    {
        /// <summary>
        /// Check if Customized Settings in targetsetting-xml are used.
        /// If no, CDS provides the Standard settings if found.
        /// </summary>
        public static bool HasCustomizedOnlineFunctionality(IDeviceObject deviceObject)
        {
            if (deviceObject == null)
                return false;

            // Target settings are found by the device identification; a null result means there
            // are none for it, which counts as not customized.
            ITargetSettings ts = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(deviceObject.DeviceIdentification);
            if (ts == null)
            {
                return false;
            }
            else
            {
                // The path names the customizedonlinemgr setting inside the online section; if the
                // setting is absent, the default false is returned.
                return ts.GetBoolValue(@"online\customizedonlinemgr", false);
            }
        }
    }
}
