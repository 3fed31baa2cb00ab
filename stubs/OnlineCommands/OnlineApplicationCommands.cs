// Part of the stand-in for the platform: the online commands of the frame on the active application
// (the online commands' plug-in is not in the source): Login, Logout, Start, Stop, Write Values, Force Values,
// Unforce Values, each enabled where the online manager (153) gives the application the state it acts on
// (the values: the values prepared in the editors, the forced values of the device). Login downloads the project's code
// where the device lacks the application or holds other code (the stand-in has no online change), then
// tells the online user interface (stubs/OnlineUI), as a script's login does.
using System;
using System.Drawing;
using PELTELOR.ElreVia.Breakpoints;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.OnlineUI;

namespace PELTELOR.ElreVia.OnlineCommands
{
    public abstract class OnlineApplicationCommand : IStandardCommand
    {
        private static readonly Guid GUID_ONLINECATEGORY = new Guid("{8DDBE3C7-5966-4A0B-8F5C-2B0B0B0B3E51}");

        public Guid Category { get { return GUID_ONLINECATEGORY; } }
        public abstract string Name { get; }
        public abstract string Description { get; }
        public string ToolTipText { get { return Name; } }
        public Icon SmallIcon { get { return null; } }
        public Icon LargeIcon { get { return null; } }
        public abstract string[] BatchCommand { get; }

        /// <summary>The online application of the primary project's active application, null where there is none.</summary>
        protected static IOnlineApplication ActiveApplication
        {
            get
            {
                IProject project = SystemInstances.Engine.Projects.PrimaryProject;
                if (project == null || project.ActiveApplication == Guid.Empty || SystemInstances.OnlineMgr == null)
                    return null;
                return SystemInstances.OnlineMgr.GetApplication(project.ActiveApplication);
            }
        }

        public bool Enabled
        {
            get
            {
                IOnlineApplication application = ActiveApplication;
                return application != null && IsEnabledFor(application);
            }
        }

        protected abstract bool IsEnabledFor(IOnlineApplication application);

        protected abstract void Execute(IOnlineApplication application);

        public string[] CreateBatchArguments()
        {
            return new string[0];
        }

        public void ExecuteBatch(string[] arguments)
        {
            IOnlineApplication application = ActiveApplication;
            if (application == null)
                throw new InvalidOperationException("There is no active application.");
            Execute(application);
        }

        public void AddedToUI()
        {
        }

        public void RemovedFromUI()
        {
        }

        public bool IsVisible(bool bContextMenu)
        {
            return !bContextMenu;
        }
    }

    [TypeGuid("{3A1F6C20-8E4B-4D7A-9B52-0C6E1D2F3A41}")]
    public class LoginCommand : OnlineApplicationCommand
    {
        public override string Name { get { return "Login"; } }
        public override string Description { get { return "Logs in to the active application on its device."; } }
        public override string[] BatchCommand { get { return new[] { "online", "login" }; } }

        protected override bool IsEnabledFor(IOnlineApplication application)
        {
            return !application.IsLoggedIn;
        }

        protected override void Execute(IOnlineApplication application)
        {
            Login(application);
        }

        /// <summary>The login of the frame and of Multiple Download.</summary>
        internal static void Login(IOnlineApplication application)
        {
            Guid applicationGuid = application.ApplicationGuid;
            // The code is generated before the login, so that the login's listeners (the breakpoints kept
            // with the project) find its positions.
            bool bGenerated = SystemInstances.LanguageModelMgr.GenerateCode(applicationGuid, false, false);
            try
            {
                if (!application.Login(false))
                {
                    // The device lacks the application: it is created there, logged in to, and downloaded.
                    ((IOnlineApplication15)application).CreateAppOnDevice(null);
                    if (!application.Login(false))
                        throw new InvalidOperationException("The device refused the login.");
                    Download(application);
                }
                else if (!bGenerated || application.CodeId != SystemInstances.LanguageModelMgr.GetDownloadInfo(applicationGuid, false, false).CodeId)
                    Download(application);
                else // The device holds the code generated now (as after Close Project and reopen): it is the reference context.
                    SystemInstances.LanguageModelMgr.UpdateDownloadContext(applicationGuid);
            }
            catch (GenerateCodeFailedException)
            {
                // Code that can't be generated is not downloaded: the login stops with the download's message.
                if (application.IsLoggedIn)
                    application.Logout();
                throw;
            }
            ((IOnlineUIServices3)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IOnlineUIServices).FullName)).Login(applicationGuid);
        }

        /// <summary>Downloads the code; the download clears the device's breakpoints, so the application's
        /// breakpoints that the login enabled are set again.</summary>
        private static void Download(IOnlineApplication application)
        {
            application.Download(false);
            IBPManager bpMgr = (IBPManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IBPManager).FullName);
            if (bpMgr != null)
                foreach (IBP bp in bpMgr.GetBreakpoints(application.ApplicationGuid))
                    if (bp.IsEnabled)
                        bpMgr.EnableBreakpoint(bp);
        }
    }

    [TypeGuid("{3A1F6C20-8E4B-4D7A-9B52-0C6E1D2F3A42}")]
    public class LogoutCommand : OnlineApplicationCommand
    {
        public override string Name { get { return "Logout"; } }
        public override string Description { get { return "Logs out of the active application."; } }
        public override string[] BatchCommand { get { return new[] { "online", "logout" }; } }

        protected override bool IsEnabledFor(IOnlineApplication application)
        {
            return application.IsLoggedIn;
        }

        protected override void Execute(IOnlineApplication application)
        {
            application.Logout();
        }
    }

    [TypeGuid("{3A1F6C20-8E4B-4D7A-9B52-0C6E1D2F3A43}")]
    public class StartCommand : OnlineApplicationCommand
    {
        public override string Name { get { return "Start"; } }
        public override string Description { get { return "Starts the active application on its device (or lets it go on from a breakpoint)."; } }
        public override string[] BatchCommand { get { return new[] { "online", "start" }; } }

        protected override bool IsEnabledFor(IOnlineApplication application)
        {
            return application.IsLoggedIn && application.ApplicationState != ApplicationState.Run;
        }

        protected override void Execute(IOnlineApplication application)
        {
            application.Start();
        }
    }

    [TypeGuid("{3A1F6C20-8E4B-4D7A-9B52-0C6E1D2F3A44}")]
    public class StopCommand : OnlineApplicationCommand
    {
        public override string Name { get { return "Stop"; } }
        public override string Description { get { return "Stops the active application on its device."; } }
        public override string[] BatchCommand { get { return new[] { "online", "stop" }; } }

        protected override bool IsEnabledFor(IOnlineApplication application)
        {
            return application.IsLoggedIn && (application.ApplicationState == ApplicationState.Run || application.ApplicationState == ApplicationState.Breakpoint);
        }

        protected override void Execute(IOnlineApplication application)
        {
            ((IOnlineApplication5)application).Stop();
        }
    }

    [TypeGuid("{3A1F6C20-8E4B-4D7A-9B52-0C6E1D2F3A45}")]
    public class WriteValuesCommand : OnlineApplicationCommand
    {
        public override string Name { get { return "Write Values"; } }
        public override string Description { get { return "Writes the values prepared in the editors into the active application."; } }
        public override string[] BatchCommand { get { return new[] { "online", "writevalues" }; } }

        protected override bool IsEnabledFor(IOnlineApplication application)
        {
            return application.IsLoggedIn && application.PreparedVarRefs.Length > 0;
        }

        protected override void Execute(IOnlineApplication application)
        {
            application.WriteVariables(application.PreparedVarRefs);
        }
    }

    [TypeGuid("{3A1F6C20-8E4B-4D7A-9B52-0C6E1D2F3A46}")]
    public class ForceValuesCommand : OnlineApplicationCommand
    {
        public override string Name { get { return "Force Values"; } }
        public override string Description { get { return "Forces the values prepared in the editors in the active application."; } }
        public override string[] BatchCommand { get { return new[] { "online", "forcevalues" }; } }

        protected override bool IsEnabledFor(IOnlineApplication application)
        {
            return application.IsLoggedIn && application.PreparedVarRefs.Length > 0;
        }

        protected override void Execute(IOnlineApplication application)
        {
            application.ForceVariables(application.PreparedVarRefs);
        }
    }

    [TypeGuid("{3A1F6C20-8E4B-4D7A-9B52-0C6E1D2F3A47}")]
    public class UnforceValuesCommand : OnlineApplicationCommand
    {
        public override string Name { get { return "Unforce Values"; } }
        public override string Description { get { return "Releases the forced values of the active application."; } }
        public override string[] BatchCommand { get { return new[] { "online", "unforcevalues" }; } }

        protected override bool IsEnabledFor(IOnlineApplication application)
        {
            return application.IsLoggedIn;
        }

        protected override void Execute(IOnlineApplication application)
        {
            if (!((IOnlineApplication5)application).ReleaseForceValues())
                throw new InvalidOperationException("The device kept forced values.");
        }
    }
}
