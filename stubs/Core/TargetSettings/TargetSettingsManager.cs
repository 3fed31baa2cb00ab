// Part of the stand-in for the platform: the target settings manager (SystemInstances.TargetSettingsMgr).
// The settings of a device are those that its installed description carries: Device > ExtendedSettings >
// TargetSettings > section (nested) > setting, the value as its text; "a\b\c" is section a > section b >
// setting c.
using System.Collections.Generic;
using System.Xml;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.Core.TargetSettings
{
    [SystemInterface("PELTELOR.ElreVia.Core.TargetSettings.ITargetSettingsManager")]
    public class TargetSettingsManager : ITargetSettingsManager, ITargetSettingsList
    {
        private readonly Dictionary<string, ITargetSettings> _cache = new Dictionary<string, ITargetSettings>();

        private readonly List<ITargetSettings> _read = new List<ITargetSettings>();

        public int Count
        {
            get { lock (_cache) return _read.Count; }
        }

        public ITargetSettings this[int nIndex]
        {
            get { lock (_cache) return _read[nIndex]; }
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            lock (_cache)
                return _read.ToArray().GetEnumerator();
        }

        public ITargetSettingsList Settings
        {
            get { return this; }
        }

        public void Reload()
        {
            lock (_cache)
            {
                _cache.Clear();
                _read.Clear();
            }
        }

        public ITargetSettings GetTargetSettingsById(IDeviceIdentification deviceId)
        {
            if (deviceId == null)
                return null;
            string stKey = deviceId.Type + "/" + deviceId.Id + "/" + deviceId.Version;
            lock (_cache)
            {
                ITargetSettings settings;
                if (_cache.TryGetValue(stKey, out settings))
                    return settings;
                IDeviceRepository repository = (IDeviceRepository)SystemInstances.Get(typeof(IDeviceRepository).FullName);
                XmlNode device = repository == null ? null : repository.GetXmlDeviceNode(deviceId);
                if (device == null)
                    return null;
                XmlElement root = null;
                foreach (XmlNode extended in device.ChildNodes)
                {
                    if (extended.LocalName != "ExtendedSettings")
                        continue;
                    foreach (XmlNode child in extended.ChildNodes)
                    {
                        if (child.LocalName == "TargetSettings")
                            root = (XmlElement)child;
                    }
                }
                settings = new DescriptionTargetSettings(root, _read.Count + 1, stKey);
                _cache[stKey] = settings;
                _read.Add(settings);
                return settings;
            }
        }

        /// <summary>The settings of one description; a description without any gives the defaults.</summary>
        private class DescriptionTargetSettings : ITargetSettings
        {
            private readonly XmlElement _root;

            internal DescriptionTargetSettings(XmlElement root, int nId, string stName)
            {
                _root = root;
                Id = nId;
                Name = stName;
            }

            public string Name { get; private set; }

            public int Id { get; private set; }

            /// <summary>The descriptions declare no enumeration types of their settings.</summary>
            public string[] GetEnumType(string stTypeName)
            {
                return null;
            }

            private string Find(string stPath)
            {
                XmlNode node = _root;
                string[] names = stPath.Split('\\');
                for (int i = 0; node != null && i < names.Length; i++)
                {
                    string stElement = i < names.Length - 1 ? "section" : "setting";
                    XmlNode found = null;
                    foreach (XmlNode child in node.ChildNodes)
                    {
                        if (child.LocalName == stElement && ((XmlElement)child).GetAttribute("name") == names[i])
                            found = child;
                    }
                    node = found;
                }
                return node == null ? null : node.InnerText.Trim();
            }

            public int GetIntValue(string stPath, int nDefault)
            {
                int nValue;
                return int.TryParse(Find(stPath), out nValue) ? nValue : nDefault;
            }

            public string GetStringValue(string stPath, string stDefault)
            {
                return Find(stPath) ?? stDefault;
            }

            public ITargetSectionList Sections
            {
                get { return TargetSection.FromXml(_root); }
            }

            /// <summary>The text of the setting; empty where there is none.</summary>
            public string GetCDATAValue(string stPath)
            {
                return Find(stPath) ?? string.Empty;
            }

            public bool GetBoolValue(string stPath, bool bDefault)
            {
                string stValue = Find(stPath);
                if (stValue == "1")
                    return true;
                if (stValue == "0")
                    return false;
                bool bValue;
                return bool.TryParse(stValue, out bValue) ? bValue : bDefault;
            }
        }
    }
}
