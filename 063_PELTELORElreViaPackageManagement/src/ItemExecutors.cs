/*
 * Two interchangeable ways of acting on an item's target: one really creates, overwrites or
 * deletes it, and the other only simulates those steps. The installer and uninstaller call the
 * same three methods on either one, so a simulated run follows the same decision path as a real
 * run. Both prefer an item's newer interface, which also reports option protection, and fall back
 * to the older one, setting that flag to false.
 */
using System;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.PackageManagement
{
    /// <summary>
    /// Dispose has an empty body, so disposing an executor releases nothing.
    /// </summary>
    internal abstract class AbstractItemExecutor : IDisposable
    {
        #region IDisposable Members
        public void Dispose()
        {
        }
        #endregion
        /// <summary>
        /// Each override must assign both out flags; the caller turns bNeedRestart and
        /// bNeedOptionProtection into the context's restart and option-protection flags.
        /// </summary>
        internal abstract void CreateTarget(IItem item, IPackageInstallationContext context, out bool bNeedRestart, out bool bNeedOptionProtection);
        internal abstract void OverwriteTarget(IItem item, IPackageInstallationContext context, out bool bNeedRestart, out bool bNeedOptionProtection);
        internal abstract void DeleteTarget(IItem item, IPackageInstallationContext context, out bool bNeedRestart, out bool bNeedOptionProtection);
    }

    internal class EffectiveItemExecutor : AbstractItemExecutor
    {
        #region AbstractItemExecutor Members
        /// <summary>
        /// An IItem2 item reports both flags itself; a plain IItem reports only the restart flag.
        /// </summary>
        internal override void CreateTarget(IItem item, IPackageInstallationContext context, out bool bNeedRestart, out bool bNeedOptionProtection)
        {
            if (item is IItem2)
                ((IItem2)item).CreateTarget(context, out bNeedRestart, out bNeedOptionProtection);
            else
            {
                item.CreateTarget(context, out bNeedRestart);
                bNeedOptionProtection = false;
            }
        }

        internal override void OverwriteTarget(IItem item, IPackageInstallationContext context, out bool bNeedRestart, out bool bNeedOptionProtection)
        {
            if (item is IItem2)
                ((IItem2)item).OverwriteTarget(context, out bNeedRestart, out bNeedOptionProtection);
            else
            {
                item.OverwriteTarget(context, out bNeedRestart);
                bNeedOptionProtection = false;
            }
        }

        /// <summary>
        /// Exceptions from the item are not caught here; the caller's try block logs them.
        /// </summary>
        internal override void DeleteTarget(IItem item, IPackageInstallationContext context, out bool bNeedRestart, out bool bNeedOptionProtection)
        {
            if (item is IItem2)
                ((IItem2)item).DeleteTarget(context, out bNeedRestart, out bNeedOptionProtection);
            else
            {
                item.DeleteTarget(context, out bNeedRestart);
                bNeedOptionProtection = false;
            }
        }
        #endregion
    }

    internal class SimulatingItemExecutor : AbstractItemExecutor
    {
        #region AbstractItemExecutor Members
        /// <summary>
        /// The ICheckDuringSimulationItem2 check comes first, so an item implementing both
        /// interfaces uses the one that reports option protection. An item supporting neither is
        /// simulated as a no-op that needs no restart.
        /// </summary>
        internal override void CreateTarget(IItem item, IPackageInstallationContext context, out bool bNeedRestart, out bool bNeedOptionProtection)
        {
            if (item is ICheckDuringSimulationItem2)
                ((ICheckDuringSimulationItem2)item).SimulateCreateTarget(context, out bNeedRestart, out bNeedOptionProtection);
            else if (item is ICheckDuringSimulationItem)
            {
                ((ICheckDuringSimulationItem)item).SimulateCreateTarget(context, out bNeedRestart);
                bNeedOptionProtection = false;
            }
            else
            {
                bNeedRestart = false;
                bNeedOptionProtection = false;
            }
        }

        /// <summary>
        /// The same order of checks applies to overwriting.
        /// </summary>
        internal override void OverwriteTarget(IItem item, IPackageInstallationContext context, out bool bNeedRestart, out bool bNeedOptionProtection)
        {
            if (item is ICheckDuringSimulationItem2)
                ((ICheckDuringSimulationItem2)item).SimulateOverwriteTarget(context, out bNeedRestart, out bNeedOptionProtection);
            else if (item is ICheckDuringSimulationItem)
            {
                ((ICheckDuringSimulationItem)item).SimulateOverwriteTarget(context, out bNeedRestart);
                bNeedOptionProtection = false;
            }
            else
            {
                bNeedRestart = false;
                bNeedOptionProtection = false;
            }
        }

        /// <summary>
        /// And again to deleting, where an item without simulation support reports both flags as
        /// false.
        /// </summary>
        internal override void DeleteTarget(IItem item, IPackageInstallationContext context, out bool bNeedRestart, out bool bNeedOptionProtection)
        {
            if (item is ICheckDuringSimulationItem2)
                ((ICheckDuringSimulationItem2)item).SimulateDeleteTarget(context, out bNeedRestart, out bNeedOptionProtection);
            else if (item is ICheckDuringSimulationItem)
            {
                ((ICheckDuringSimulationItem)item).SimulateDeleteTarget(context, out bNeedRestart);
                bNeedOptionProtection = false;
            }
            else
            {
                bNeedRestart = false;
                bNeedOptionProtection = false;
            }
        }
        #endregion
    }
}
