// Part of the stand-in for the platform: the INI file reader and writer of the platform (sections of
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

        public string GetKey()
        {
            return Key;
        }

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

        public IniSection()
        {
        }

        public void SetSectionName(string stName)
        {
            Name = stName;
        }

        public int GetCount()
        {
            return _entries.Count;
        }

        /// <summary>The entry at the 1-based position, null for none.</summary>
        public IniSectionEntry GetSectionEntry(int nPosition)
        {
            return nPosition >= 1 && nPosition <= _entries.Count ? _entries[nPosition - 1] : null;
        }

        public void AddSectionEntry(string stKey, string stValue)
        {
            _entries.Add(new IniSectionEntry(stKey.Trim(), stValue.Trim()));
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

        public void AddSection(IniSection section)
        {
            _sections.Add(section);
        }

        /// <summary>Adds an empty section of the name (an EDS writer's way), or nothing where it exists.</summary>
        public void AddSection(string stName)
        {
            if (ReadSection(stName) == null)
                _sections.Add(new IniSection(stName));
        }

        /// <summary>Adds the entry to the section of the name (made where missing).</summary>
        public void AddEntry(string stSection, string stKey, string stValue)
        {
            AddSection(stSection);
            ReadSection(stSection).Add(new IniSectionEntry(stKey, stValue ?? string.Empty));
        }

        /// <summary>The platform's normalising of names on writing; the stand-in writes names as given either way.</summary>
        public bool Normalize { get; set; }

        /// <summary>The file that Write() writes to.</summary>
        public string FileName { get; private set; }

        public void WriteFileName(string stFile)
        {
            FileName = stFile;
        }

        /// <summary>Writes the sections in their order, each as "[name]" and its "key=value" lines.</summary>
        public void Write(string stFile)
        {
            using (StreamWriter writer = new StreamWriter(stFile ?? FileName))
            {
                foreach (IniSection section in _sections)
                {
                    writer.Write("[" + section.Name + "]\r\n");
                    for (int i = 1; i <= section.GetCount(); i++)
                        writer.Write(section.GetSectionEntry(i).Key + "=" + section.GetSectionEntry(i).GetValue() + "\r\n");
                    writer.Write("\r\n");
                }
            }
        }

        /// <summary>The section of the name, null for none.</summary>
        public IniSection Find(string stName)
        {
            return ReadSection(stName);
        }

        public string ReadString(string stSection, string stKey, string stDefault)
        {
            IniSection section = ReadSection(stSection);
            IniSectionEntry entry = section != null ? section.GetSectionEntry(stKey) : null;
            return entry != null ? entry.GetValue() : stDefault;
        }

        /// <summary>The entry as a number (decimal, or hex with "0x"), the default where it is none.</summary>
        public int ReadInt(string stSection, string stKey, int nDefault)
        {
            string stValue = ReadString(stSection, stKey, null);
            if (stValue == null)
                return nDefault;
            stValue = stValue.Trim();
            int nValue;
            if (stValue.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                return int.TryParse(stValue.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out nValue) ? nValue : nDefault;
            return int.TryParse(stValue, out nValue) ? nValue : nDefault;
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
