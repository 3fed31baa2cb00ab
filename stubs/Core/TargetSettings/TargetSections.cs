// Part of the stand-in for the platform: the target settings of a device as their tree of sections and
// settings ("a\b\c" is section a > section b > setting c), each setting with its type and value.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace PELTELOR.ElreVia.Core.TargetSettings
{
    public enum SettingType
    {
        String,
        Int,
        Bool,
        Enum,
        ST_BOOL = Bool,
        ST_ENUM = Enum,
        // A setting that is an attribute of a property (part 073's visualization target settings).
        PropertyAttribute
    }

    /// <summary>Whether a setting may be changed in the editors.</summary>
    public enum TargetSettingAccess
    {
        A_READONLY,
        A_READWRITE,
        /// <summary>Not shown to the user (and not changed by them).</summary>
        Hidden,
        ReadOnly = A_READONLY
    }

    public interface ITargetSetting
    {
        string Name { get; }

        /// <summary>The settings of a device description can't be changed.</summary>
        TargetSettingAccess Access { get; }

        SettingType Type { get; }

        /// <summary>The type as the description names it ("string", "integer", "boolean").</summary>
        string TypeName { get; }

        /// <summary>The value that the description gives, as its type (string, int, bool).</summary>
        object DefaultValue { get; }
    }

    public interface ITargetSettingList : IEnumerable
    {
        /// <summary>The setting of the name, null where there is none.</summary>
        ITargetSetting this[string stName] { get; }
        ITargetSetting this[int nIndex] { get; }
        int Count { get; }
    }

    public interface ITargetSection
    {
        string Name { get; }

        ITargetSectionList Sections { get; }

        /// <summary>The sections within this one (the same as Sections).</summary>
        ITargetSectionList SubSections { get; }

        ITargetSettingList Settings { get; }
    }

    public interface ITargetSectionList : IEnumerable
    {
        /// <summary>The section of the name, null where there is none.</summary>
        ITargetSection this[string stName] { get; }
        ITargetSection this[int nIndex] { get; }
        int Count { get; }
    }

    /// <summary>A section and its settings, read from a description or made from setting paths.</summary>
    public class TargetSection : ITargetSection
    {
        private readonly TargetSectionList _sections = new TargetSectionList();
        private readonly TargetSettingList _settings = new TargetSettingList();

        public TargetSection(string stName)
        {
            Name = stName;
        }

        public string Name { get; private set; }

        public ITargetSectionList Sections
        {
            get { return _sections; }
        }

        public ITargetSectionList SubSections
        {
            get { return _sections; }
        }

        public ITargetSettingList Settings
        {
            get { return _settings; }
        }

        /// <summary>The sections of a TargetSettings element: its section elements, their setting elements.</summary>
        public static TargetSectionList FromXml(XmlElement root)
        {
            TargetSectionList list = new TargetSectionList();
            if (root != null)
                foreach (XmlNode child in root.ChildNodes)
                {
                    if (child.LocalName == "section")
                        list.Add(FromXmlSection((XmlElement)child));
                }
            return list;
        }

        private static TargetSection FromXmlSection(XmlElement element)
        {
            TargetSection section = new TargetSection(element.GetAttribute("name"));
            foreach (XmlNode child in element.ChildNodes)
            {
                if (child.LocalName == "section")
                    section._sections.Add(FromXmlSection((XmlElement)child));
                else if (child.LocalName == "setting")
                    section._settings.Add(new TargetSetting(((XmlElement)child).GetAttribute("name"), ((XmlElement)child).GetAttribute("type"), child.InnerText.Trim()));
            }
            return section;
        }

        /// <summary>The sections that the paths of the settings name; a value's type is string.</summary>
        public static TargetSectionList FromPaths(IEnumerable<KeyValuePair<string, string>> values)
        {
            TargetSectionList list = new TargetSectionList();
            foreach (KeyValuePair<string, string> value in values)
            {
                string[] names = value.Key.Split('\\');
                if (names.Length < 2)
                    continue;
                TargetSectionList sections = list;
                TargetSection section = null;
                for (int i = 0; i < names.Length - 1; i++)
                {
                    section = (TargetSection)sections[names[i]];
                    if (section == null)
                        sections.Add(section = new TargetSection(names[i]));
                    sections = section._sections;
                }
                section._settings.Add(new TargetSetting(names[names.Length - 1], "string", value.Value));
            }
            return list;
        }
    }

    public class TargetSectionList : ITargetSectionList
    {
        private readonly List<ITargetSection> _list = new List<ITargetSection>();

        public ITargetSection this[string stName]
        {
            get { return _list.Find(s => string.Equals(s.Name, stName, StringComparison.OrdinalIgnoreCase)); }
        }

        public ITargetSection this[int nIndex]
        {
            get { return _list[nIndex]; }
        }

        public int Count
        {
            get { return _list.Count; }
        }

        public void Add(ITargetSection section)
        {
            _list.Add(section);
        }

        public IEnumerator GetEnumerator()
        {
            return _list.GetEnumerator();
        }
    }

    public class TargetSettingList : ITargetSettingList
    {
        private readonly List<ITargetSetting> _list = new List<ITargetSetting>();

        public ITargetSetting this[string stName]
        {
            get { return _list.Find(s => string.Equals(s.Name, stName, StringComparison.OrdinalIgnoreCase)); }
        }

        public ITargetSetting this[int nIndex]
        {
            get { return _list[nIndex]; }
        }

        public int Count
        {
            get { return _list.Count; }
        }

        public void Add(ITargetSetting setting)
        {
            _list.Add(setting);
        }

        public IEnumerator GetEnumerator()
        {
            return _list.GetEnumerator();
        }
    }

    public class TargetSetting : ITargetSetting
    {
        private readonly string _stValue;

        public TargetSetting(string stName, string stTypeName, string stValue)
        {
            Name = stName;
            TypeName = string.IsNullOrEmpty(stTypeName) ? "string" : stTypeName;
            _stValue = stValue;
        }

        public string Name { get; private set; }

        public TargetSettingAccess Access
        {
            get { return TargetSettingAccess.A_READONLY; }
        }

        public string TypeName { get; private set; }

        public SettingType Type
        {
            get
            {
                switch (TypeName.ToLowerInvariant())
                {
                    case "integer": case "int": return SettingType.Int;
                    case "boolean": case "bool": return SettingType.Bool;
                    default: return SettingType.String;
                }
            }
        }

        public object DefaultValue
        {
            get
            {
                int n;
                switch (Type)
                {
                    case SettingType.Int:
                        return int.TryParse(_stValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out n) ? (object)n : null;
                    case SettingType.Bool:
                        return _stValue == "1" || string.Equals(_stValue, "true", StringComparison.OrdinalIgnoreCase);
                    default:
                        return _stValue;
                }
            }
        }
    }
}
