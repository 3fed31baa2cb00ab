// Part of the stand-in for the platform: the component manager. It reads the profiles shipped beside
// the program (Profiles/<name>.profile, one plug-in assembly a line), loads the listed plug-ins,
// creates instances by [TypeGuid] and one system instance for each [SystemInterface] class.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using PELTELOR.ElreVia.Core.Licensing;

namespace PELTELOR.ElreVia.Core.Components
{
    public delegate void CreateSystemInstancesCallback(PlugInName name, Guid typeGuid, int nCurrentType, int nTotalTypes);

    public delegate void InitializePlugInCacheCallback(string stPlugIn, int nCurrent, int nTotal);

    public partial class ComponentManager
    {
        private static ComponentManager s_singleton;
        private readonly ProfileList _profiles;
        private readonly PlugInCache _cache = new PlugInCache();
        private readonly InstanceFactory _factory;
        private Profile _activeProfile;

        public ComponentManager()
        {
            s_singleton = this;
            SameStartupCultureAsOS = true;
            SpecificStartupCulture = CultureInfo.CurrentUICulture;
            _profiles = new ProfileList(Path.Combine(RootFolder, "Profiles"));
            _factory = new InstanceFactory(this);
            NativeStandIns.Load(RootFolder);
            Printing.StandInPrinter.Start();
        }

        public static ComponentManager Singleton
        {
            get { return s_singleton; }
        }

        /// <summary>The program's folder, where the plug-ins and the profiles lie.</summary>
        public string RootFolder
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        /// <summary>The per-user file of the plug-in cache of the installation in the root folder:
        /// ~/.local/share/ElreVia/PlugInCache/&lt;hash of the root's full path&gt;.cache. The stand-in
        /// keeps its cache in memory and writes no such file; DeletePlugInCache (part 035) deletes it.</summary>
        public static string CalculatePlugInCacheFile(string stRootFolder, bool bCreateDirectory)
        {
            string stRoot = Path.GetFullPath(stRootFolder).TrimEnd(Path.DirectorySeparatorChar);
            string stHash;
            using (System.Security.Cryptography.SHA1 sha = System.Security.Cryptography.SHA1.Create())
                stHash = BitConverter.ToString(sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(stRoot))).Replace("-", "");
            string stFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ElreVia", "PlugInCache");
            if (bCreateDirectory)
                Directory.CreateDirectory(stFolder);
            return Path.Combine(stFolder, stHash + ".cache");
        }

        /// <summary>The folder of the platform's common assemblies: the program's folder here.</summary>
        public string CommonFolder
        {
            get { return RootFolder; }
        }

        /// <summary>The folder of the plug-ins: the program's folder here.</summary>
        public string PlugInsFolder
        {
            get { return RootFolder; }
        }

        public ProfileList ProfileList
        {
            get { return _profiles; }
        }

        /// <summary>The profiles of other installations that are known for information only (folder
        /// InformationalProfiles beside the program; none where it doesn't exist).</summary>
        public ProfileList InformationalProfileList
        {
            get { return _informationalProfiles ?? (_informationalProfiles = new ProfileList(Path.Combine(RootFolder, "InformationalProfiles"))); }
        }

        private ProfileList _informationalProfiles;

        public PlugInCache PlugInCache
        {
            get { return _cache; }
        }

        public IInstanceFactory InstanceFactory
        {
            get { return _factory; }
        }

        public Profile ActiveProfile
        {
            get { return _activeProfile; }
        }

        /// <summary>Setting an unknown name throws an ArgumentException.</summary>
        public string ActiveProfileName
        {
            get { return _activeProfile == null ? null : _activeProfile.Name; }
            set
            {
                Profile profile = _profiles.GetProfile(value);
                if (profile == null)
                    throw new ArgumentException("Unknown profile: " + value);
                _activeProfile = profile;
            }
        }

        private bool _bSameStartupCultureAsOS;
        private CultureInfo _specificStartupCulture;
        private CultureInfo _cultureOverride;

        public bool SameStartupCultureAsOS
        {
            get { return _bSameStartupCultureAsOS; }
            set { ChangeCulture(() => _bSameStartupCultureAsOS = value); }
        }

        public CultureInfo SpecificStartupCulture
        {
            get { return _specificStartupCulture; }
            set { ChangeCulture(() => _specificStartupCulture = value); }
        }

        public CultureInfo CultureOverride
        {
            get { return _cultureOverride; }
            set { ChangeCulture(() => _cultureOverride = value); }
        }

        /// <summary>Raised when the culture that the program runs with (EffectiveCulture) changes.</summary>
        public event EventHandler EffectiveCultureChanged;

        private void ChangeCulture(Action change)
        {
            CultureInfo old = EffectiveCulture;
            change();
            if (!Equals(old, EffectiveCulture) && EffectiveCultureChanged != null)
                EffectiveCultureChanged(this, EventArgs.Empty);
        }

        public event UnhandledExceptionEventHandler UnhandledException;

        /// <summary>
        /// Loads every plug-in that a profile lists and asks the reporter about those that carry
        /// licence data. Those without a licence are disabled when the reporter says so.
        /// </summary>
        public void InitializePlugInCache(InitializePlugInCacheCallback callback, ILicensingInitializationReporter reporter, out bool bExit)
        {
            bExit = false;
            List<ProfileEntry> entries = _profiles.AllEntries().ToList();
            List<PlugInInformation> unlicensed = new List<PlugInInformation>();
            for (int i = 0; i < entries.Count; i++)
            {
                if (callback != null)
                    callback(entries[i].AssemblyName, i, entries.Count);
                PlugInInformation info = _cache.Load(RootFolder, entries[i]);
                if (info != null && info.LicenseProtectionData.Length > 0 && reporter != null && !reporter.CheckLicense(info))
                    unlicensed.Add(info);
            }
            if (unlicensed.Count > 0 && reporter != null && reporter.ReportMissingLicenses(unlicensed))
            {
                foreach (PlugInInformation info in unlicensed)
                    _cache.Disable(info);
            }
        }

        /// <summary>Makes a profile that the program brings along (not a file of Profiles/) the active one
        /// under the name, loading its plug-ins that no profile file lists.</summary>
        public void SetActiveProfile(string stName, Profile profile)
        {
            foreach (ProfileEntry entry in profile.Entries)
                _cache.Load(RootFolder, entry);
            profile.Name = stName;
            _activeProfile = profile;
        }

        /// <summary>Loads the plug-ins of the profiles without a licensing reporter.</summary>
        public void InitializePlugInCache(InitializePlugInCacheCallback callback)
        {
            bool bExit;
            InitializePlugInCache(callback, null, out bExit);
        }

        /// <summary>Creates one instance of each [SystemInterface] class of the active profile.</summary>
        public void CreateSystemInstances(CreateSystemInstancesCallback callback)
        {
            List<TypeInformation> types = GetSystemTypes().ToList();
            for (int i = 0; i < types.Count; i++)
            {
                if (callback != null)
                    callback(types[i].PlugIn == null ? null : types[i].PlugIn.Name, types[i].TypeGuid, i, types.Count);
                _factory.GetSystemInstance(types[i].SystemItf);
            }
            if (callback != null)
                callback(null, Guid.Empty, types.Count, types.Count);
            AllSystemInstancesCreated?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler AllSystemInstancesCreated;

        /// <summary>The system types of the platform and of the active profile's plug-ins.</summary>
        public IEnumerable<TypeInformation> GetSystemTypes()
        {
            return ActiveTypes().Where(t => t.SystemItf != null);
        }

        internal IEnumerable<TypeInformation> ActiveTypes()
        {
            return ActiveTypes(t => true);
        }

        /// <summary>The active types that pass the filter (asked first: the profile is the slower test).</summary>
        internal IEnumerable<TypeInformation> ActiveTypes(Func<TypeInformation, bool> filter)
        {
            return _cache.Types.Where(t => filter(t) && (t.PlugIn == null || _activeProfile == null || _activeProfile.Contains(t.PlugIn)));
        }

        public object CreateInstance(Guid typeGuid)
        {
            TypeInformation info = ActiveTypes(t => t.TypeGuid == typeGuid).FirstOrDefault();
            if (info == null)
                throw new TypeNotFoundException("No type with the GUID " + typeGuid.ToString("B") + " is loaded.");
            return Activator.CreateInstance(info.Type, true);
        }

        /// <summary>Whether a loaded plug-in has the type; the plug-in's name in plugInName.</summary>
        public bool IsPlugInTypeExisting(Guid typeGuid, ref PlugInName plugInName)
        {
            TypeInformation info = ActiveTypes(t => t.TypeGuid == typeGuid).FirstOrDefault();
            if (info == null)
                return false;
            if (info.PlugIn != null)
                plugInName = info.PlugIn.Name;
            return true;
        }

        public Type GetPlugInType(Guid typeGuid)
        {
            TypeInformation info = ActiveTypes(t => t.TypeGuid == typeGuid).FirstOrDefault();
            return info == null ? null : info.Type;
        }

        /// <summary>Like GetPlugInType(Guid); an unknown GUID throws an ArgumentException if bThrowIfMissing.</summary>
        public Type GetPlugInType(Guid typeGuid, bool bThrowIfMissing)
        {
            Type type = GetPlugInType(typeGuid);
            if (type == null && bThrowIfMissing)
                throw new ArgumentException("No type with the GUID " + typeGuid.ToString("B") + " is loaded.");
            return type;
        }

        public void NotifyUnhandledException(UnhandledExceptionEventArgs e)
        {
            UnhandledException?.Invoke(this, e);
        }
    }

    public class ComponentManager3 : ComponentManager
    {
        /// <summary>Reports each plug-in of the profile of which no loaded version meets the profile's constraint.</summary>
        public void CheckProfile(Profile profile, IProfileCheckReporter reporter)
        {
            foreach (Guid plugInGuid in profile.GetEntries())
            {
                VersionConstraint constraint = profile.GetVersionConstraint(plugInGuid);
                if (constraint == null || constraint.FindVersionFast(PlugInCache.GetPlugInVersionsFast(plugInGuid)) == null)
                    reporter.ReportMissingPlugIn(plugInGuid, constraint);
            }
        }
    }

    public class ComponentManager4 : ComponentManager3
    {
    }

    public class ComponentManager5 : ComponentManager4
    {
    }
}
