/*
 * Base class for installable package items. Subclasses implement the create, overwrite and delete
 * steps, and the overloads with a third output run that step and then ask NeedOptionProtection for
 * the extra flag.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace PELTELOR.ElreVia.PackageManagement
{
    [Serializable()]
    internal abstract class AbstractItem : AbstractAnnotation, IItem2
    {
        #region IItem members

        /// <summary>
        /// Reports whether handling this item in the given installation context needs elevated
        /// rights.
        /// </summary>
        public abstract bool RequiresElevation(IPackageInstallationContext context);

        protected abstract bool NeedOptionProtection(IPackageInstallationContext context);

        [Browsable(false)]
        public abstract ItemKind Kind
        {
            get;
        }

        public abstract String GetKindText();

        public abstract String GetDataText();

        public abstract String GetDataId(IPackageInstallationContext context);

        public abstract String GetSourceChecksum(IPackageInstallationContext context);

        public abstract String GetTargetChecksum(IPackageInstallationContext context);

        public abstract void CreateTarget(IPackageInstallationContext context, out bool bNeedRestart);

        public abstract void OverwriteTarget(IPackageInstallationContext context, out bool bNeedRestart);

        public abstract void DeleteTarget(IPackageInstallationContext context, out bool bNeedRestart);

        /// <summary>
        /// Of the three wrappers, only this one is virtual. NeedOptionProtection is evaluated after
        /// the step has run, and if the step throws it is not called at all.
        /// </summary>
        public virtual void CreateTarget(IPackageInstallationContext context, out bool bNeedRestart, out bool bNeedOptionProtection)
        {
            CreateTarget(context, out bNeedRestart);
            bNeedOptionProtection = NeedOptionProtection(context);
        }

        public void OverwriteTarget(IPackageInstallationContext context, out bool bNeedRestart, out bool bNeedOptionProtection)
        {
            OverwriteTarget(context, out bNeedRestart);
            bNeedOptionProtection = NeedOptionProtection(context);
        }

        public void DeleteTarget(IPackageInstallationContext context, out bool bNeedRestart, out bool bNeedOptionProtection)
        {
            DeleteTarget(context, out bNeedRestart);
            bNeedOptionProtection = NeedOptionProtection(context);
        }

        #endregion
    }
}
