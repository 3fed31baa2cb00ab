// Part of the stand-in for the platform: the name and the information of a loaded plug-in.
using System;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace PELTELOR.ElreVia.Core.Components
{
    public class PlugInName : IPlugInName
    {
        public PlugInName(Guid guid, Version version)
        {
            Guid = guid;
            Version = version;
        }

        public Guid Guid { get; private set; }
        public Version Version { get; private set; }

        public override bool Equals(object obj)
        {
            PlugInName other = obj as PlugInName;
            return other != null && other.Guid == Guid && Equals(other.Version, Version);
        }

        public override int GetHashCode()
        {
            return Guid.GetHashCode();
        }

        public override string ToString()
        {
            return Guid.ToString("B") + " " + Version;
        }
    }

    public class PlugInInformation : IPlugInInformation
    {
        internal PlugInInformation(Assembly assembly, string[] licenseData)
        {
            AssemblyName = assembly.GetName().Name;
            Name = new PlugInName(GuidOf(assembly), assembly.GetName().Version);
            AssemblyTitleAttribute title = assembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), false).OfType<AssemblyTitleAttribute>().FirstOrDefault();
            AssemblyDescriptionAttribute description = assembly.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false).OfType<AssemblyDescriptionAttribute>().FirstOrDefault();
            AssemblyCompanyAttribute company = assembly.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false).OfType<AssemblyCompanyAttribute>().FirstOrDefault();
            Title = title != null && title.Title.Length > 0 ? title.Title : AssemblyName;
            Description = description != null ? description.Description : string.Empty;
            Company = company != null ? company.Company : string.Empty;
            LicenseProtectionData = licenseData ?? new string[0];
            _stLocation = assembly.Location;
        }

        private readonly string _stLocation;

        /// <summary>The invariant culture and each culture with a satellite assembly of the plug-in
        /// (a culture folder beside the assembly holding AssemblyName.resources.dll).</summary>
        public System.Globalization.CultureInfo[] CulturesFast
        {
            get
            {
                System.Collections.Generic.List<System.Globalization.CultureInfo> cultures = new System.Collections.Generic.List<System.Globalization.CultureInfo> { System.Globalization.CultureInfo.InvariantCulture };
                string stDirectory = string.IsNullOrEmpty(_stLocation) ? null : System.IO.Path.GetDirectoryName(_stLocation);
                if (stDirectory != null && System.IO.Directory.Exists(stDirectory))
                {
                    foreach (string stSubDirectory in System.IO.Directory.GetDirectories(stDirectory))
                    {
                        if (!System.IO.File.Exists(System.IO.Path.Combine(stSubDirectory, AssemblyName + ".resources.dll")))
                            continue;
                        try
                        {
                            cultures.Add(System.Globalization.CultureInfo.GetCultureInfo(System.IO.Path.GetFileName(stSubDirectory)));
                        }
                        catch (System.Globalization.CultureNotFoundException)
                        {
                        }
                    }
                }
                return cultures.ToArray();
            }
        }

        IPlugInName IPlugInInformation.Name
        {
            get { return Name; }
        }

        /// <summary>An MD5 over the assembly file's bytes and/or the plug-in's name and version, as
        /// the flags say.</summary>
        public string CalculateChecksum(CalculateChecksumFlags flags)
        {
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                if ((flags & CalculateChecksumFlags.HashOnlyAssemblyFile) != 0 && !string.IsNullOrEmpty(_stLocation) && System.IO.File.Exists(_stLocation))
                {
                    byte[] file = System.IO.File.ReadAllBytes(_stLocation);
                    ms.Write(file, 0, file.Length);
                }
                if ((flags & CalculateChecksumFlags.HashOnlyVersionInfo) != 0)
                {
                    byte[] name = Encoding.UTF8.GetBytes(Name.ToString());
                    ms.Write(name, 0, name.Length);
                }
                using (MD5 md5 = MD5.Create())
                    return BitConverter.ToString(md5.ComputeHash(ms.ToArray()));
            }
        }

        /// <summary>The assembly's [PlugInGuid], else its [Guid], else a GUID made from its name.</summary>
        internal static Guid GuidOf(Assembly assembly)
        {
            object[] plugInGuids = assembly.GetCustomAttributes(typeof(PlugInGuidAttribute), false);
            if (plugInGuids.Length > 0)
                return ((PlugInGuidAttribute)plugInGuids[0]).Guid;
            object[] attrs = assembly.GetCustomAttributes(typeof(System.Runtime.InteropServices.GuidAttribute), false);
            if (attrs.Length > 0)
                return new Guid(((System.Runtime.InteropServices.GuidAttribute)attrs[0]).Value);
            return NameGuid(assembly.GetName().Name);
        }

        /// <summary>The GUID made from an assembly's name.</summary>
        internal static Guid NameGuid(string stAssemblyName)
        {
            using (MD5 md5 = MD5.Create())
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(stAssemblyName)));
        }

        public PlugInName Name { get; private set; }
        public string AssemblyName { get; private set; }
        public string Title { get; private set; }
        public string Description { get; private set; }
        public string Company { get; private set; }
        public string[] LicenseProtectionData { get; private set; }

        /// <summary>The [TypeGuid] types of the plug-in as the cache holds them.</summary>
        public TypeInformation[] TypeInfos
        {
            get { return ComponentManager.Singleton.PlugInCache.Types.Where(t => t.PlugIn == this).ToArray(); }
        }
    }
}
