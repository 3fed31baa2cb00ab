// Part of the stand-in for the platform: the component manager's installation of plug-ins (used by
// part 038, IPMCLI). A plug-in is installed by copying its assembly (and the files beside it of the same
// name: .pdb, .xml, .dll.config) into the plug-ins folder and loading it into the plug-in cache; it is
// uninstalled by taking it out of the cache and deleting its assembly there. The references of a plug-in
// are resolved from its own folder, the plug-ins folder, the additional search folders and the GAC.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace PELTELOR.ElreVia.Core.Components
{
    public partial class ComponentManager
    {
        private readonly List<string> _additionalGacSearchPathes = new List<string>();

        /// <summary>Further folders in which an installation looks for referenced assemblies.</summary>
        public List<string> AdditionalGacSearchPathesDuringInstall
        {
            get { return _additionalGacSearchPathes; }
        }

        /// <summary>An unresolved reference whose assembly is in the GAC in another version doesn't stop an installation.</summary>
        public bool PermitUnresolvedAssembliesIfPresentInGAC { get; set; }

        /// <summary>An installation doesn't check the references.</summary>
        public bool DisableReferenceChecksDuringInstall { get; set; }

        public class RelatedFile
        {
            internal RelatedFile(string stType, string stRelPath)
            {
                Type = stType;
                RelPath = stRelPath;
            }

            /// <summary>The file's kind: its extension without the dot, e.g. "pdb".</summary>
            public string Type { get; private set; }

            /// <summary>The file's name, relative to the assembly's folder.</summary>
            public string RelPath { get; private set; }
        }

        public class ReferencedAssembly
        {
            public enum AssemblyResolutionType
            {
                CurrentPlugIn,
                ExtraInterface,
                Gac,
                ResolveFailed_ExistsInGAC,
                ResolveFailed_DoesNotExist
            }

            internal ReferencedAssembly(string stFullName, AssemblyResolutionType type, string stLocation, string stExplanation)
            {
                FullName = stFullName;
                ResolutionType = type;
                Location = stLocation;
                Explanation = stExplanation;
                RelatedFiles = new List<RelatedFile>();
                if (stLocation != null && File.Exists(stLocation))
                {
                    string stName = Path.GetFileName(stLocation);
                    string stBase = Path.GetFileNameWithoutExtension(stLocation);
                    foreach (string stFile in Directory.GetFiles(Path.GetDirectoryName(stLocation), stBase + ".*"))
                    {
                        string stRel = Path.GetFileName(stFile);
                        if (stRel != stName)
                            RelatedFiles.Add(new RelatedFile(Path.GetExtension(stFile).TrimStart('.'), stRel));
                    }
                }
            }

            public string FullName { get; private set; }
            public AssemblyResolutionType ResolutionType { get; private set; }
            /// <summary>The assembly's file, or null where it was not found.</summary>
            public string Location { get; private set; }
            /// <summary>Why the reference could not be resolved, or null.</summary>
            public string Explanation { get; private set; }
            public List<RelatedFile> RelatedFiles { get; private set; }
        }

        /// <summary>The plug-in assembly and its references (not those of the framework); the files of
        /// the references found outside the GAC in interfaces.</summary>
        public ICollection<ReferencedAssembly> ResolvePluginDependencies(string stPlugInFile, out ICollection<string> interfaces)
        {
            string stPath = Path.GetFullPath(stPlugInFile);
            AssemblyName main = AssemblyName.GetAssemblyName(stPath);
            List<ReferencedAssembly> result = new List<ReferencedAssembly>();
            result.Add(new ReferencedAssembly(main.FullName, ReferencedAssembly.AssemblyResolutionType.CurrentPlugIn, stPath, null));
            interfaces = new List<string>();
            string[] folders = new[] { Path.GetDirectoryName(stPath), PlugInsFolder }.Concat(_additionalGacSearchPathes.Where(p => p.Length > 0)).ToArray();
            foreach (AssemblyName reference in Assembly.LoadFrom(stPath).GetReferencedAssemblies())
            {
                string stFile = folders.Select(f => Path.Combine(f, reference.Name + ".dll")).FirstOrDefault(File.Exists);
                Assembly inGac = TryLoad(reference.FullName);
                if (inGac != null && (inGac.GlobalAssemblyCache || stFile == null))
                {
                    result.Add(new ReferencedAssembly(reference.FullName, ReferencedAssembly.AssemblyResolutionType.Gac, inGac.Location, null));
                }
                else if (stFile != null)
                {
                    result.Add(new ReferencedAssembly(reference.FullName, ReferencedAssembly.AssemblyResolutionType.ExtraInterface, stFile, null));
                    interfaces.Add(stFile);
                }
                else
                {
                    Assembly other = TryLoad(reference.Name);
                    if (other != null && other.GlobalAssemblyCache)
                        result.Add(new ReferencedAssembly(reference.FullName, ReferencedAssembly.AssemblyResolutionType.ResolveFailed_ExistsInGAC, null, "The GAC holds the version " + other.GetName().Version + " only."));
                    else
                        result.Add(new ReferencedAssembly(reference.FullName, ReferencedAssembly.AssemblyResolutionType.ResolveFailed_DoesNotExist, null, "The assembly was not found."));
                }
            }
            return result;
        }

        private static Assembly TryLoad(string stName)
        {
            try
            {
                return Assembly.Load(stName);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>Installs the plug-in assembly into the plug-ins folder and loads it; an unresolved
        /// reference throws unless the checks are off (or it is in the GAC in another version and that is
        /// permitted).</summary>
        public PlugInInformation InstallPlugIn(string stPlugInFile)
        {
            ICollection<string> interfaces;
            ICollection<ReferencedAssembly> references = ResolvePluginDependencies(stPlugInFile, out interfaces);
            if (!DisableReferenceChecksDuringInstall)
            {
                ReferencedAssembly failed = references.FirstOrDefault(r => r.ResolutionType == ReferencedAssembly.AssemblyResolutionType.ResolveFailed_DoesNotExist
                    || (r.ResolutionType == ReferencedAssembly.AssemblyResolutionType.ResolveFailed_ExistsInGAC && !PermitUnresolvedAssembliesIfPresentInGAC));
                if (failed != null)
                    throw new InvalidOperationException("The reference " + failed.FullName + " can't be resolved: " + failed.Explanation);
            }
            string stSource = Path.GetFullPath(stPlugInFile);
            string stFolder = Path.GetFullPath(PlugInsFolder);
            ReferencedAssembly main = references.First();
            System.Diagnostics.Trace.WriteLine("Installing " + main.FullName + " into " + stFolder);
            if (!string.Equals(Path.GetDirectoryName(stSource), stFolder.TrimEnd(Path.DirectorySeparatorChar)))
            {
                File.Copy(stSource, Path.Combine(stFolder, Path.GetFileName(stSource)), true);
                foreach (RelatedFile file in main.RelatedFiles)
                    File.Copy(Path.Combine(Path.GetDirectoryName(stSource), file.RelPath), Path.Combine(stFolder, file.RelPath), true);
            }
            return PlugInCache.Load(stFolder, new ProfileEntry { AssemblyName = Path.GetFileNameWithoutExtension(stSource), LicenseData = new string[0] });
        }

        /// <summary>Takes the plug-in out of the cache and deletes its assembly from the plug-ins folder.</summary>
        public void UninstallPlugIn(PlugInName name)
        {
            PlugInInformation info = PlugInCache.GetPlugInInformation(name);
            if (info == null)
                throw new ArgumentException("The plug-in " + name + " is not installed.");
            PlugInCache.Disable(info);
            File.Delete(Path.Combine(PlugInsFolder, info.AssemblyName + ".dll"));
        }
    }
}
