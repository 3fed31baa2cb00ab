// Part of the stand-in for the platform: the profiles. Each is a plain file Profiles/<name>.profile
// beside the program that lists one plug-in assembly a line; '#' starts a comment. A line may give
// the plug-in's licence data after a '|', its fields separated by ';'
// (e.g. "CodeMeter;6000105;800101;Firm;Product"). A line "feature: <group>\<setting>" names a feature
// setting that the profile turns on (read by the feature settings manager).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace PELTELOR.ElreVia.Core.Components
{
    [Serializable]
    internal class ProfileEntry
    {
        internal string AssemblyName;
        internal string[] LicenseData;
        internal string Feature;
    }

    /// <summary>Serializable: a project stores the profile that it was saved with.</summary>
    [Serializable]
    public class Profile : IProfile
    {
        private readonly List<ProfileEntry> _entries;

        internal Profile(string stName, IEnumerable<ProfileEntry> entries)
        {
            Name = stName;
            _entries = entries.ToList();
            _features = _entries.Where(e => e.Feature != null).Select(e => e.Feature).ToArray();
            _entries.RemoveAll(e => e.Feature != null);
        }

        /// <summary>The feature settings that the profile turns on, each "group\setting".</summary>
        public string[] Features
        {
            get { return _features ?? new string[0]; }
        }

        [OptionalField]
        private string[] _features;

        public string Name { get; internal set; }

        /// <summary>The profile that a stream of the profile format holds (a program's embedded profile).</summary>
        public static Profile FromStream(Stream stream)
        {
            return new Profile(null, ProfileList.Read(stream));
        }

        /// <summary>The GUIDs of the profile's plug-ins: a loaded plug-in's own, else the one made from the
        /// assembly name.</summary>
        public Guid[] GetEntries()
        {
            PlugInInformation[] loaded = ComponentManager.Singleton.PlugInCache.PlugIns.ToArray();
            return _entries.Select(e => loaded.Where(p => p.AssemblyName == e.AssemblyName).Select(p => p.Name.Guid).DefaultIfEmpty(PlugInInformation.NameGuid(e.AssemblyName)).First()).ToArray();
        }

        internal IEnumerable<ProfileEntry> Entries
        {
            get { return _entries; }
        }

        internal bool Contains(PlugInInformation plugIn)
        {
            return _entries.Any(e => e.AssemblyName == plugIn.AssemblyName);
        }

        /// <summary>Any version of a plug-in of this profile (or of the platform, in every profile) is
        /// accepted; the newest is taken.</summary>
        public VersionConstraint GetVersionConstraint(Guid plugInGuid)
        {
            bool listed = plugInGuid == PlugInCache.PlatformName.Guid || ComponentManager.Singleton.PlugInCache.PlugIns.Any(p => p.Name.Guid == plugInGuid && Contains(p));
            return listed ? new NewestVersionConstraint() : null;
        }

        /// <summary>Null takes the plug-in out of the profile; a constraint puts it in (any version
        /// is taken, the newest).</summary>
        public void SetVersionConstraint(Guid plugInGuid, VersionConstraint constraint)
        {
            PlugInInformation[] plugIns = ComponentManager.Singleton.PlugInCache.PlugIns.Where(p => p.Name.Guid == plugInGuid).ToArray();
            _entries.RemoveAll(e => plugIns.Any(p => p.AssemblyName == e.AssemblyName) || PlugInInformation.NameGuid(e.AssemblyName) == plugInGuid);
            if (constraint != null && plugIns.Length > 0)
                _entries.Add(new ProfileEntry { AssemblyName = plugIns[0].AssemblyName, LicenseData = plugIns[0].LicenseProtectionData });
            else if (constraint != null)
                _entries.AddRange(Directory.GetFiles(ComponentManager.Singleton.PlugInsFolder, "*.dll").Select(f => Path.GetFileNameWithoutExtension(f))
                    .Where(n => PlugInInformation.NameGuid(n) == plugInGuid).Take(1).Select(n => new ProfileEntry { AssemblyName = n, LicenseData = new string[0] }));
        }

        /// <summary>Whether a plug-in was added to the profile as an extension. A profile file here
        /// lists its plug-ins only, none of them as an extension (only SetExtension marks one).</summary>
        public bool IsExtension(Guid plugInGuid)
        {
            return _extensions != null && _extensions.Contains(plugInGuid);
        }

        /// <summary>Marks a plug-in as an extension for this profile object; the profile file doesn't
        /// keep the mark.</summary>
        public void SetExtension(Guid plugInGuid, bool bExtension)
        {
            if (_extensions == null)
                _extensions = new HashSet<Guid>();
            if (bExtension)
                _extensions.Add(plugInGuid);
            else
                _extensions.Remove(plugInGuid);
        }

        [NonSerialized]
        private HashSet<Guid> _extensions;

        IVersionConstraint IProfile.GetVersionConstraint(Guid plugInGuid)
        {
            return GetVersionConstraint(plugInGuid);
        }

        /// <summary>The version of a plug-in that an installed package (the originator) added to
        /// this profile object as an extension, or null; kept with the profile object only.</summary>
        public Version GetControlledExtension(string stOriginator, Guid plugInGuid)
        {
            Version version;
            return _controlledExtensions != null && _controlledExtensions.TryGetValue(stOriginator + "|" + plugInGuid, out version) ? version : null;
        }

        public void AddControlledExtension(string stOriginator, Guid plugInGuid, Version version)
        {
            if (_controlledExtensions == null)
                _controlledExtensions = new Dictionary<string, Version>();
            _controlledExtensions[stOriginator + "|" + plugInGuid] = version;
            SetExtension(plugInGuid, true);
        }

        public void RemoveControlledExtension(string stOriginator, Guid plugInGuid)
        {
            if (_controlledExtensions != null && _controlledExtensions.Remove(stOriginator + "|" + plugInGuid))
                SetExtension(plugInGuid, false);
        }

        [NonSerialized]
        private Dictionary<string, Version> _controlledExtensions;

        /// <summary>Profiles are equal by name and plug-ins: a project read back holds a copy of the profile
        /// that it was saved with.</summary>
        public override bool Equals(object obj)
        {
            Profile other = obj as Profile;
            return other != null && other.Name == Name && new HashSet<string>(_entries.Select(e => e.AssemblyName)).SetEquals(other._entries.Select(e => e.AssemblyName));
        }

        public override int GetHashCode()
        {
            return Name == null ? 0 : Name.GetHashCode();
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
                e.LicenseData.Length > 0 ? e.AssemblyName + " | " + string.Join(";", e.LicenseData) : e.AssemblyName).Concat(profile.Features.Select(f => "feature: " + f)));
        }

        /// <summary>Copies a profile file into the folder; its name is the file's name without extension.</summary>
        public void ImportProfile(string stFile)
        {
            Directory.CreateDirectory(_stFolder);
            File.Copy(stFile, Path.Combine(_stFolder, Path.GetFileNameWithoutExtension(stFile) + ".profile"), true);
        }

        /// <summary>Deletes Profiles/&lt;name&gt;.profile; an unknown name does nothing.</summary>
        public void DeleteProfile(string stName)
        {
            string stFile = Path.Combine(_stFolder, stName + ".profile");
            if (File.Exists(stFile))
                File.Delete(stFile);
        }

        /// <summary>The profile in a file of the profile format, named after the file.</summary>
        internal static Profile FromFile(string stFile)
        {
            return new Profile(Path.GetFileNameWithoutExtension(stFile), Read(stFile));
        }

        /// <summary>The profile in a stream of the profile format (a program's embedded profile); it has
        /// no name until it is made the active profile.</summary>
        internal static IEnumerable<ProfileEntry> Read(Stream stream)
        {
            List<string> lines = new List<string>();
            using (StreamReader reader = new StreamReader(stream))
            {
                for (string stLine = reader.ReadLine(); stLine != null; stLine = reader.ReadLine())
                    lines.Add(stLine);
            }
            return Parse(lines);
        }

        public void SaveProfile(string stName, IProfile profile)
        {
            SaveProfile(stName, (Profile)profile);
        }

        internal IEnumerable<ProfileEntry> AllEntries()
        {
            return GetProfiles().SelectMany(p => Read(Path.Combine(_stFolder, p + ".profile"))).Where(e => e.Feature == null)
                .GroupBy(e => e.AssemblyName).Select(g => g.First());
        }

        private static IEnumerable<ProfileEntry> Read(string stPath)
        {
            return Parse(File.ReadAllLines(stPath));
        }

        private static IEnumerable<ProfileEntry> Parse(IEnumerable<string> lines)
        {
            foreach (string stRaw in lines)
            {
                string stLine = stRaw.Split('#')[0].Trim();
                if (stLine.Length == 0)
                    continue;
                if (stLine.StartsWith("feature:", StringComparison.OrdinalIgnoreCase))
                {
                    yield return new ProfileEntry { Feature = stLine.Substring(8).Trim() };
                    continue;
                }
                string[] parts = stLine.Split('|');
                yield return new ProfileEntry
                {
                    AssemblyName = parts[0].Trim(),
                    LicenseData = parts.Length > 1 ? parts[1].Split(';').Select(s => s.Trim()).ToArray() : new string[0]
                };
            }
        }
    }

    public class VersionConstraint : IVersionConstraint
    {
        /// <summary>The version that satisfies the constraint, or null.</summary>
        public virtual Version FindVersionFast(IEnumerable<Version> versions)
        {
            return versions == null ? null : versions.OrderByDescending(v => v).FirstOrDefault();
        }

        /// <summary>Constraints are equal by kind (and version): the package engine's checksum of a
        /// profile holds their hash codes.</summary>
        public override bool Equals(object obj)
        {
            return obj != null && obj.GetType() == GetType();
        }

        public override int GetHashCode()
        {
            return 0;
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

        public override bool Equals(object obj)
        {
            return obj is ExactVersionConstraint && Equals(((ExactVersionConstraint)obj).Version, Version);
        }

        public override int GetHashCode()
        {
            return Version == null ? 0 : Version.GetHashCode();
        }
    }
}
