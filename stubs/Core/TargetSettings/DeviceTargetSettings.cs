// Part of the stand-in for the platform: the target settings of one device, as the device description
// gives them: values by their paths ("codegenerator\fpu"), the default where a path has none.
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Core.TargetSettings
{
    public class DeviceTargetSettings : ITargetSettings
    {
        /// <summary>Settings of one device kept apart from the manager's list have no number there.</summary>
        public int Id
        {
            get { return 0; }
        }

        public string Name
        {
            get { return string.Empty; }
        }

        public string[] GetEnumType(string stTypeName)
        {
            return null;
        }

        private readonly Dictionary<string, string> m_values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Sets the value of the setting at the path.</summary>
        public void Set(string stPath, object value)
        {
            m_values[stPath] = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        public int GetIntValue(string stPath, int nDefault)
        {
            string st;
            int n;
            return m_values.TryGetValue(stPath, out st) && int.TryParse(st, out n) ? n : nDefault;
        }

        public string GetStringValue(string stPath, string stDefault)
        {
            string st;
            return m_values.TryGetValue(stPath, out st) ? st : stDefault;
        }

        public ITargetSectionList Sections
        {
            get { return TargetSection.FromPaths(m_values); }
        }

        /// <summary>The text of the setting; empty where there is none.</summary>
        public string GetCDATAValue(string stPath)
        {
            return GetStringValue(stPath, string.Empty);
        }

        public bool GetBoolValue(string stPath, bool bDefault)
        {
            string st;
            bool b;
            return m_values.TryGetValue(stPath, out st) && bool.TryParse(st, out b) ? b : bDefault;
        }
    }
}
