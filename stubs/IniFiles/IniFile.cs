// Part of the stand-in for the platform: the INI file reader of the platform (sections of
// "key=value" entries; ';' starts a comment line; section names and keys ignore case).
using System;
using System.Collections.Generic;
using System.IO;

namespace PELTELOR.ElreVia.IniFiles
{
    public class IniSectionEntry
    {
        private readonly string _stValue;

        internal IniSectionEntry(string stKey, string stValue)
        {
            Key = stKey;
            _stValue = stValue;
        }

        public string Key { get; private set; }

        public string GetValue()
        {
            return _stValue;
        }
    }

    public class IniSection
    {
        private readonly List<IniSectionEntry> _entries = new List<IniSectionEntry>();

        internal IniSection(string stName)
        {
            Name = stName;
        }

        public string Name { get; private set; }

        internal void Add(IniSectionEntry entry)
        {
            _entries.Add(entry);
        }

        /// <summary>The first entry of the key, null for none.</summary>
        public IniSectionEntry GetSectionEntry(string stKey)
        {
            foreach (IniSectionEntry entry in _entries)
            {
                if (string.Equals(entry.Key, stKey, StringComparison.OrdinalIgnoreCase))
                    return entry;
            }
            return null;
        }
    }

    public class IniFile
    {
        private readonly List<IniSection> _sections = new List<IniSection>();

        public void Load(string stFile)
        {
            using (StreamReader reader = new StreamReader(stFile))
                Load(reader);
        }

        public void Load(TextReader reader)
        {
            _sections.Clear();
            IniSection section = null;
            string stLine;
            while ((stLine = reader.ReadLine()) != null)
            {
                stLine = stLine.Trim();
                if (stLine.Length == 0 || stLine.StartsWith(";"))
                    continue;
                if (stLine.StartsWith("[") && stLine.EndsWith("]"))
                {
                    section = new IniSection(stLine.Substring(1, stLine.Length - 2).Trim());
                    _sections.Add(section);
                    continue;
                }
                int nEquals = stLine.IndexOf('=');
                if (section == null || nEquals < 0)
                    continue;
                section.Add(new IniSectionEntry(stLine.Substring(0, nEquals).Trim(), stLine.Substring(nEquals + 1).Trim()));
            }
        }

        /// <summary>The section of the name, null for none.</summary>
        public IniSection ReadSection(string stName)
        {
            foreach (IniSection section in _sections)
            {
                if (string.Equals(section.Name, stName, StringComparison.OrdinalIgnoreCase))
                    return section;
            }
            return null;
        }
    }
}
