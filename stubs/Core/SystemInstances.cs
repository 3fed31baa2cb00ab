// Part of the stand-in for the platform: static access to the system instances that the component
// manager created for the active profile.
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.Core
{
    public static class SystemInstances
    {
        public static object Get(string stInterface)
        {
            return ComponentManager.Singleton.InstanceFactory.GetSystemInstance(stInterface);
        }

        /// <summary>The system instance of the interface T, or null.</summary>
        public static T Get<T>() where T : class
        {
            return Get(typeof(T).FullName) as T;
        }

        public static IEngine Engine
        {
            get { return (IEngine)Get("PELTELOR.ElreVia.Core.IEngine"); }
        }

        public static PELTELOR.ElreVia.Core.Objects.IObjectManager ObjectMgr
        {
            get { return (PELTELOR.ElreVia.Core.Objects.IObjectManager)Get("PELTELOR.ElreVia.Core.Objects.IObjectManager"); }
        }

        public static IMessageStorage MessageStorage
        {
            get { return (IMessageStorage)Get("PELTELOR.ElreVia.Core.Messages.IMessageStorage"); }
        }

        public static Online.IOnlineManager OnlineMgr
        {
            get { return (Online.IOnlineManager)Get("PELTELOR.ElreVia.Core.Online.IOnlineManager"); }
        }

        public static Options.IOptionStorage OptionStorage
        {
            get { return (Options.IOptionStorage)Get("PELTELOR.ElreVia.Core.Options.IOptionStorage"); }
        }

        public static LanguageModel.ILanguageModelManager LanguageModelMgr
        {
            get { return (LanguageModel.ILanguageModelManager)Get("PELTELOR.ElreVia.Core.LanguageModel.ILanguageModelManager"); }
        }

        public static TargetSettings.ITargetSettingsManager TargetSettingsMgr
        {
            get { return (TargetSettings.ITargetSettingsManager)Get("PELTELOR.ElreVia.Core.TargetSettings.ITargetSettingsManager"); }
        }

        public static Form FrameForm
        {
            get
            {
                IEngine engine = Engine;
                return engine != null && engine.Frame != null ? engine.Frame.Form : null;
            }
        }
    }
}
