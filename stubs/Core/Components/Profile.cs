// Part of the stand-in for the platform: the profiles. Each is a plain file Profiles/<name>.profile
// beside the program that lists one plug-in assembly a line; '#' starts a comment. A line may give
// the plug-in's licence data after a '|', its fields separated by ';'
// (e.g. "CodeMeter;6000105;800101;Firm;Product").
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PELTELOR.ElreVia.Core.Components
{
    [Serializable]
    internal class ProfileEntry
    {
        internal string AssemblyName;
        internal string[] LicenseData;
    }

    /// <summary>Serializable: a project stores the profile that it was saved with.</summary>
    [Serializable]
    public class Profile
    {
        private readonly List<ProfileEntry> _entries;

        internal Profile(string stName, IEnumerable<ProfileEntry> entries)
        {
            Name = stName;
            _entries = entries.ToList();
        }

        public string Name { get; private set; }

        internal IEnumerable<ProfileEntry> Entries
        {
            get { return _entries; }
        }

        internal bool Contains(PlugInInformation plugIn)
        {
            return _entries.Any(e => e.AssemblyName == plugIn.AssemblyName);
        }

        /// <summary>Any version of a plug-in of this profile is accepted; the newest is taken.</summary>
        public VersionConstraint GetVersionConstraint(Guid plugInGuid)
        {
            bool listed = ComponentManager.Singleton.PlugInCache.PlugIns.Any(p => p.Name.Guid == plugInGuid && Contains(p));
            return listed ? new NewestVersionConstraint() : null;
        }

        /// <summary>Null takes the plug-in out of the profile; a constraint puts it in (any version
        /// is taken, the newest).</summary>
        public void SetVersionConstraint(Guid plugInGuid, VersionConstraint constraint)
        {
            PlugInInformation[] plugIns = ComponentManager.Singleton.PlugInCache.PlugIns.Where(p => p.Name.Guid == plugInGuid).ToArray();
            _entries.RemoveAll(e => plugIns.Any(p => p.AssemblyName == e.AssemblyName));
            if (constraint != null && plugIns.Length > 0)
                _entries.Add(new ProfileEntry { AssemblyName = plugIns[0].AssemblyName, LicenseData = plugIns[0].LicenseProtectionData });
        }

        /// <summary>Whether a plug-in was added to the profile as an extension. A profile file here
        /// lists its plug-ins only, none of them as an extension.</summary>
        public bool IsExtension(Guid plugInGuid)
        {
            return false;
        }
    }

    public class ProfileList
    {
        private readonly string _stFolder;

        internal ProfileList(string stFolder)
        {
            _stFolder = stFolder;
        }

        public string[] GetProfiles()
        {
            if (!Directory.Exists(_stFolder))
                return new string[0];
            return Directory.GetFiles(_stFolder, "*.profile").Select(Path.GetFileNameWithoutExtension).OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToArray();
        }

        public Profile GetProfile(string stName)
        {
            if (string.IsNullOrEmpty(stName) || !GetProfiles().Contains(stName))
                return null;
            return new Profile(stName, Read(Path.Combine(_stFolder, stName + ".profile")));
        }

        /// <summary>Writes the profile's plug-ins to Profiles/&lt;name&gt;.profile.</summary>
        public void SaveProfile(string stName, Profile profile)
        {
            Directory.CreateDirectory(_stFolder);
            File.WriteAllLines(Path.Combine(_stFolder, stName + ".profile"), profile.Entries.Select(e =>
                e.LicenseData.Length > 0 ? e.AssemblyName + " | " + string.Join(";", e.LicenseData) : e.AssemblyName));
        }

        internal IEnumerable<ProfileEntry> AllEntries()
        {
            return GetProfiles().SelectMany(p => Read(Path.Combine(_stFolder, p + ".profile")))
                .GroupBy(e => e.AssemblyName).Select(g => g.First());
        }

        private static IEnumerable<ProfileEntry> Read(string stPath)
        {
            foreach (string stRaw in File.ReadAllLines(stPath))
            {
                string stLine = stRaw.Split('#')[0].Trim();
                if (stLine.Length == 0)
                    continue;
                string[] parts = stLine.Split('|');
                yield return new ProfileEntry
                {
                    AssemblyName = parts[0].Trim(),
                    LicenseData = parts.Length > 1 ? parts[1].Split(';').Select(s => s.Trim()).ToArray() : new string[0]
                };
            }
        }
    }

    public class VersionConstraint
    {
        /// <summary>The version that satisfies the constraint, or null.</summary>
        public virtual Version FindVersionFast(IEnumerable<Version> versions)
        {
            return versions == null ? null : versions.OrderByDescending(v => v).FirstOrDefault();
        }
    }

    public class NewestVersionConstraint : VersionConstraint
    {
    }

    /// <summary>Exactly one version of a plug-in.</summary>
    public class ExactVersionConstraint : VersionConstraint
    {
        public ExactVersionConstraint(Version version)
        {
            Version = version;
        }

        public Version Version { get; private set; }

        public override Version FindVersionFast(IEnumerable<Version> versions)
        {
            return versions == null ? null : versions.FirstOrDefault(v => v == Version);
        }
    }
}
