using System.Xml.Schema;
using System.Xml.XPath;
using System.Windows.Forms;
using System.Resources;

using _3S.ElreVia.DeviceObject;
using _3S.ElreVia.DeviceScan;
using _3S.ElreVia.DeviceEditor;
using _3S.ElreVia.Core;
using _3S.ElreVia.Core.Device;
using _3S.ElreVia.Core.TargetSettings;

using _3S.ElreVia.Controls.Controls;
using _3S.ElreVia.Core.LanguageModel;
using _3S.ElreVia.Core.SystemServices;
using _3S.ElreVia.Core.IO;
using _3S.ElreVia.Utilities;
using _3S.ElreVia.Core.History;

using _3S.ElreVia.Core.Components;
using _3S.ElreVia.Core.ApplicationObject;

#pragma warning disable 168

namespace _3S.ElreVia.Ethercat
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

            ITargetSettings ts = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(deviceObject.DeviceIdentification);
            if (ts == null)
            {
                return false;
            }
            else
            {
                return ts.GetBoolValue(@"online\customizedonlinemgr", false);
            }
        }
    }
}
