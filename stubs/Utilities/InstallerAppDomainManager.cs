// Part of the stand-in for the platform: the AppDomain manager of the installer's AppDomain
// (part 060, CoreInstallerSupport), which dumps the plug-in information of an assembly: one line per
// [TypeGuid] type, "{type guid} type name" and its system interface where it has one.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.Utilities
{
    public class InstallerAppDomainManager : AppDomainManager
    {
        /// <summary>Writes the assembly's types to the out file; false, with the reason in the result
        /// file, where the assembly can't be read. The job file and the GAC paths are the installer's
        /// own, not read here; reference checks are not made.</summary>
        public bool DumpPlugInInfo(string stJobFile, string stOutFile, string stAssembly, string stResultFile, string[] gacAssemblyPaths, bool bDisableReferenceChecks)
        {
            Type[] types;
            try
            {
                types = Assembly.LoadFrom(stAssembly).GetTypes();
            }
            catch (Exception e)
            {
                File.WriteAllText(stResultFile, e.Message);
                return false;
            }
            using (StreamWriter writer = new StreamWriter(stOutFile))
            {
                foreach (Type type in types)
                {
                    TypeGuidAttribute guid = TypeGuidAttribute.FromType(type);
                    if (guid == null)
                        continue;
                    SystemInterfaceAttribute itf = type.GetCustomAttributes(typeof(SystemInterfaceAttribute), false).OfType<SystemInterfaceAttribute>().FirstOrDefault();
                    writer.WriteLine(guid.Guid.ToString("B") + " " + type.FullName + (itf == null ? "" : " " + itf.Interface));
                }
            }
            return true;
        }
    }
}
