/*
 * Base for package items that change the frame configuration. The first constructor call whose
 * environment exposes an IFrame7 frame builds one FrameConfigurationCache. That cache is held
 * statically, and every later instance reuses it. AssertEnvironmentPrerequisites reports a missing
 * cache as a returned exception rather than throwing it. FinalizeFrameConfiguration either queues
 * the finalization step on a context that supports queuing or runs it at once.
 */
using System;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.PackageManagement
{
    [Serializable]
    abstract class AbstractFrameConfigurationItem : AbstractItem, IItemRequiresEnvironmentPrerequisites
    {
        public Exception AssertEnvironmentPrerequisites()
        {
            if (s_cache == null)
                return new NotImplementedException(Properties.Resources.MissingFrameConfiguration);
            return null;
        }

        protected void FinalizeFrameConfiguration(IPackageInstallationContext context, FinalizationDelegate finalizationDelegate, object finalizationData, out bool bNeedRestart)
        {
            // A context that supports queued finalization receives the delegate and its data for
            // later, and no restart is reported now. Otherwise the delegate runs immediately and
            // sets bNeedRestart itself.
            if (context is IPackageInstallationContext2)
            {
                IPackageInstallationContext2 context2 = (IPackageInstallationContext2)context;
                context2.EnqueueFinalization(this, finalizationDelegate, finalizationData);
                bNeedRestart = false;
            }
            else
            {
                finalizationDelegate(finalizationData, out bNeedRestart);
            }
        }
        public virtual bool AcceptsChild(object child)
        {
            return false;
        }

        protected AbstractFrameConfigurationItem(IEnvironment env)
        {
            if (env == null)
                throw new ArgumentNullException("env");
            _env = env;
            // The cache is built only once. It stays null if the engine's frame does not implement
            // IFrame7, and AssertEnvironmentPrerequisites then returns an exception.
            if (s_cache == null)
            {
                IFrame7 frame = _env.SystemInstances.Engine.Frame as IFrame7;
                if (frame != null)
                    s_cache = new FrameConfigurationCache(frame.Configuration);
            }
        }

        //! Used by Deserialize only
        protected AbstractFrameConfigurationItem()
        {
            _env = new EnvironmentImpl();
        }
        protected override bool NeedOptionProtection(IPackageInstallationContext context)
        {
            return true;
        }
        protected IEnvironment _env;
        protected static FrameConfigurationCache s_cache;
    }
}
