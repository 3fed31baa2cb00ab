// Part of the stand-in for the platform: the plug-in cache, the loaded plug-in assemblies with the
// types that carry a [TypeGuid]. The platform's own assembly is always in it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace PELTELOR.ElreVia.Core.Components
{
    public class PlugInCache
    {
        private readonly List<PlugInInformation> _plugIns = new List<PlugInInformation>();
        private readonly List<TypeInformation> _types = new List<TypeInformation>();

        /// <summary>The name of the platform's own assembly: no plug-in, but always loaded and in every
        /// profile, so that its objects have a plug-in version too (the archive writer asks for it).</summary>
        internal static readonly PlugInName PlatformName = new PlugInName(PlugInInformation.GuidOf(typeof(PlugInCache).Assembly), typeof(PlugInCache).Assembly.GetName().Version);

        internal PlugInCache()
        {
            AddTypes(typeof(PlugInCache).Assembly, null);
        }

        internal IEnumerable<TypeInformation> Types
        {
            get { lock (_types) return _types.ToList(); }
        }

        internal IEnumerable<PlugInInformation> PlugIns
        {
            get { return _plugIns; }
        }

        /// <summary>Loads the plug-in assembly of a profile entry from the program's folder.</summary>
        internal PlugInInformation Load(string stFolder, ProfileEntry entry)
        {
            PlugInInformation known = _plugIns.FirstOrDefault(p => p.AssemblyName == entry.AssemblyName);
            if (known != null)
                return known;
            string stPath = Path.Combine(stFolder, entry.AssemblyName + ".dll");
            if (!File.Exists(stPath))
            {
                Console.Error.WriteLine("Plug-in not found: " + stPath);
                return null;
            }
            // An assembly that is loaded already (a reference of the program or a test) is used as it is.
            Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == entry.AssemblyName)
                ?? Assembly.LoadFrom(stPath);
            PlugInInformation info = new PlugInInformation(assembly, entry.LicenseData);
            _plugIns.Add(info);
            AddTypes(assembly, info);
            return info;
        }

        internal void Disable(PlugInInformation info)
        {
            _plugIns.Remove(info);
            lock (_types)
                _types.RemoveAll(t => t.PlugIn == info);
        }

        private void AddTypes(Assembly assembly, PlugInInformation plugIn)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }
            lock (_types)
            {
                foreach (Type type in types)
                {
                    TypeGuidAttribute guid = TypeGuidAttribute.FromType(type);
                    object[] itf = type.GetCustomAttributes(typeof(SystemInterfaceAttribute), false);
                    if (guid == null && itf.Length == 0)
                        continue;
                    _types.Add(new TypeInformation(type, guid == null ? Guid.Empty : guid.Guid,
                        itf.Length == 0 ? null : ((SystemInterfaceAttribute)itf[0]).Interface, plugIn));
                }
            }
        }

        public PlugInInformation GetPlugInInformation(PlugInName name)
        {
            return _plugIns.FirstOrDefault(p => p.Name.Equals(name));
        }

        /// <summary>The information that the cache holds of the plug-in (the stand-in keeps its cache in memory).</summary>
        public PlugInInformation GetPlugInInformationFromCacheFile(PlugInName name)
        {
            return GetPlugInInformation(name);
        }

        public PlugInInformation GetPlugInInformation(IPlugInName name)
        {
            return _plugIns.FirstOrDefault(p => p.Name.Guid == name.Guid && Equals(p.Name.Version, name.Version));
        }

        public IEnumerable<Guid> GetPlugInsFast()
        {
            return _plugIns.Select(p => p.Name.Guid).ToList();
        }

        public IEnumerable<Version> GetPlugInVersionsFast(Guid plugInGuid)
        {
            List<Version> versions = _plugIns.Where(p => p.Name.Guid == plugInGuid).Select(p => p.Name.Version).ToList();
            if (plugInGuid == PlatformName.Guid)
                versions.Add(PlatformName.Version);
            return versions;
        }

        /// <summary>The GUIDs of the loaded types that implement or derive from the named type.</summary>
        /// <summary>An array, so that callers can take it as a list of either kind.</summary>
        public Guid[] GetTypesFast(string stInterface, VersionConstraint constraint)
        {
            return ComponentManager.Singleton.ActiveTypes()
                .Where(t => t.TypeGuid != Guid.Empty && t.Implements(stInterface))
                .Select(t => t.TypeGuid).ToArray();
        }

        /// <summary>The GUIDs of all loaded types.</summary>
        public Guid[] GetTypesFast()
        {
            return GetTypesFast(null, null);
        }

        public Guid[] GetTypes()
        {
            return GetTypesFast(null, null);
        }

        /// <summary>The GUIDs of the loaded plug-ins.</summary>
        public Guid[] GetPlugIns()
        {
            return GetPlugInsFast().ToArray();
        }

        public Guid[] GetTypesFast(string stInterface)
        {
            return GetTypesFast(stInterface, null);
        }

        public Guid[] GetTypes(string stInterface, VersionConstraint constraint)
        {
            return GetTypesFast(stInterface, constraint).ToArray();
        }

        public Guid[] GetTypes(string stInterface)
        {
            return GetTypes(stInterface, null);
        }

        public TypeInformation GetTypeInformation(Guid typeGuid)
        {
            return Types.FirstOrDefault(t => t.TypeGuid == typeGuid);
        }

        /// <summary>Every loaded plug-in has one version, so the constraint selects nothing more.</summary>
        public TypeInformation GetTypeInformation(Guid typeGuid, VersionConstraint constraint)
        {
            return GetTypeInformation(typeGuid);
        }
    }

    public class TypeInformation
    {
        internal TypeInformation(Type type, Guid typeGuid, string stSystemItf, PlugInInformation plugIn)
        {
            Type = type;
            TypeGuid = typeGuid;
            SystemItf = stSystemItf;
            PlugIn = plugIn;
        }

        public Type Type { get; private set; }
        public Guid TypeGuid { get; private set; }
        public string SystemItf { get; private set; }
        public string TypeName { get { return Type.FullName; } }
        public string AssemblyName { get { return Type.Assembly.GetName().Name; } }

        /// <summary>The full names of the interfaces that the type implements.</summary>
        public string[] ItfTypes { get { return Type.GetInterfaces().Select(i => i.FullName).ToArray(); } }

        public string[] ItfTypesFast { get { return ItfTypes; } }
        internal PlugInInformation PlugIn { get; private set; }

        /// <summary>The plug-in that holds the type, or null for a type of the platform.</summary>
        public OwningComponent OwningComponent
        {
            get { return PlugIn == null ? null : new OwningPlugInComponent(PlugIn.Name); }
        }

        internal bool Implements(string stTypeName)
        {
            if (stTypeName == null)
                return true;
            if (Type.GetInterfaces().Any(i => i.FullName == stTypeName))
                return true;
            for (Type t = Type; t != null; t = t.BaseType)
                if (t.FullName == stTypeName)
                    return true;
            return false;
        }
    }
}
