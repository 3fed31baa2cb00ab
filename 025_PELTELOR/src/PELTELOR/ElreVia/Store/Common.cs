/*
 * Decides whether package installation needs administrator rights up front and whether the current
 * Windows user has them. Download refuses to start when the first answer is true and the second is
 * false.
 */
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.PackageManagement;
using System.Security.Principal;

namespace PELTELOR.ElreVia.Store
{
    internal static class Common
    {
        internal static bool NeedsToBeAdministratorAPriori()
        {
            IPackageEngine5 engine
                = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IPackageEngine).FullName)
                    as IPackageEngine5;
            if (engine == null)
            {
                // No engine, or one that does not implement IPackageEngine5, so UAC support cannot
                // be asked and administrator rights are required.
                return true;
            }
            return !engine.SupportsUAC();
        }

        internal static bool IsAdministrator()
        {
            try
            {
                WindowsIdentity identity = WindowsIdentity.GetCurrent();
                WindowsPrincipal principal = (identity == null) ? null : new WindowsPrincipal(identity);
                return ((principal != null) && principal.IsInRole(WindowsBuiltInRole.Administrator));
            }
            catch
            {
                // Any failure while reading the identity counts as not being an administrator.
                return false;
            }
        }
    }
}
