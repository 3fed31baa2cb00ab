// Part of the stand-in for the platform: what the component manager does for the package engine
// (part 063): profile files, plug-in information read from a file, satellite assemblies of plug-ins
// and interfaces (copied into a culture folder beside them), and the library manager's instance.
// There is no global assembly cache here to install into.
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using PELTELOR.ElreVia.LibManObject;

namespace PELTELOR.ElreVia.Core.Components
{
    public partial class ComponentManager
    {
        private static readonly Guid GUID_MANAGEDLIBRARYMANAGER = new Guid("{2846AD45-4AB1-4511-8FB7-FA0376C588D6}");

        /// <summary>Loads the plug-ins of the profiles; the stand-in keeps its cache in memory, so it is
        /// never a cache that can only be read (bUseOnlyReadableCache false).</summary>
        public void InitializePlugInCache(InitializePlugInCacheCallback callback, out bool bUseOnlyReadableCache)
        {
            InitializePlugInCache(callback);
            bUseOnlyReadableCache = false;
        }

        /// <summary>The user interface culture that the program runs with.</summary>
        public CultureInfo EffectiveCulture
        {
            get { return CultureOverride ?? (SameStartupCultureAsOS ? CultureInfo.CurrentUICulture : SpecificStartupCulture); }
        }

        /// <summary>The folder of the profile files.</summary>
        public string ProfilesFolder
        {
            get { return Path.Combine(RootFolder, "Profiles"); }
        }

        /// <summary>The profile in a profile file, named after the file.</summary>
        public Profile GetProfileFromFile(string stFile)
        {
            return ProfileList.FromFile(stFile);
        }

        /// <summary>The information of the plug-in assembly in a file; a file that is no assembly
        /// throws FileIsNotAPlugInException.</summary>
        public PlugInInformation GetPlugInInformation(string stAssemblyFile)
        {
            try
            {
                return new PlugInInformation(Assembly.LoadFrom(stAssemblyFile), null);
            }
            catch (BadImageFormatException e)
            {
                throw new FileIsNotAPlugInException(stAssemblyFile, e);
            }
        }

        public void UninstallPlugIn(IPlugInName name)
        {
            UninstallPlugIn(new PlugInName(name.Guid, name.Version));
        }

        /// <summary>Copies the satellite assembly of an installed plug-in into the culture's folder
        /// below the plug-ins folder.</summary>
        public void InstallPlugInSatelliteAssembly(string stFile, IPlugInName plugInName, CultureInfo culture)
        {
            string stFolder = Path.Combine(PlugInsFolder, culture.Name);
            Directory.CreateDirectory(stFolder);
            File.Copy(stFile, Path.Combine(stFolder, Path.GetFileName(stFile)), true);
        }

        /// <summary>Deletes the satellite assembly (&lt;assembly&gt;.resources.dll) of the plug-in in the
        /// culture's folder; nothing where the plug-in is unknown.</summary>
        public void UninstallPlugInSatelliteAssembly(IPlugInName plugInName, CultureInfo culture)
        {
            PlugInInformation info = PlugInCache.GetPlugInInformation(plugInName);
            if (info == null)
                return;
            string stFile = Path.Combine(Path.Combine(PlugInsFolder, culture.Name), info.AssemblyName + ".resources.dll");
            if (File.Exists(stFile))
                File.Delete(stFile);
        }

        /// <summary>Copies the satellite assembly of an interface assembly into the culture's folder
        /// below the common folder.</summary>
        public void InstallInterfaceSatelliteAssembly(string stFile, CultureInfo culture)
        {
            string stFolder = Path.Combine(CommonFolder, culture.Name);
            Directory.CreateDirectory(stFolder);
            File.Copy(stFile, Path.Combine(stFolder, Path.GetFileName(stFile)), true);
        }

        public void InstallGACAssembly(string stFile)
        {
            throw new NotSupportedException("There is no global assembly cache to install '" + stFile + "' into.");
        }

        /// <summary>The managed library manager (part 027's), or an exception where it is not loaded.</summary>
        public IManagedLibraryManager CreateInstanceOfManagedLibraryManager()
        {
            return (IManagedLibraryManager)CreateInstance(GUID_MANAGEDLIBRARYMANAGER);
        }
    }
}
