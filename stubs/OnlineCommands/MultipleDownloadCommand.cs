// Part of the stand-in for the platform: the online command "multiple download" (by GUID, used by the
// script driver of part 142 for its logins). Its batch arguments: the application as
// "<device>.<application>", then options (online-change=try|force|never, delete-old-apps,
// stay-logged-in, omit-result-dialog). It logs in to the application as the frame's Login does (the code
// generated, downloaded where the device does not have it or has other code; the online change option only
// chooses how changed code goes there, and the stand-in device has no online change), then tells the online
// user interface (stubs/OnlineUI).
using System;
using System.Drawing;
using System.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.OnlineUI;

namespace PELTELOR.ElreVia.OnlineCommands
{
    [TypeGuid("{FE09B175-5F71-413a-B5ED-253520184B64}")]
    public class MultipleDownloadCommand : IStandardCommand
    {
        private static readonly Guid GUID_ONLINECATEGORY = new Guid("{8DDBE3C7-5966-4A0B-8F5C-2B0B0B0B3E51}");

        public Guid Category { get { return GUID_ONLINECATEGORY; } }
        public string Name { get { return "Multiple Download..."; } }
        public string Description { get { return "Logs in to applications, downloading them where needed."; } }
        public string ToolTipText { get { return Name; } }
        public Icon SmallIcon { get { return null; } }
        public Icon LargeIcon { get { return null; } }

        public bool Enabled
        {
            get { return SystemInstances.Engine.Projects.PrimaryProject != null; }
        }

        public string[] BatchCommand { get { return new[] { "online", "multipledownload" }; } }

        /// <summary>From the Online menu: the primary project's active application.</summary>
        public string[] CreateBatchArguments()
        {
            IProject project = SystemInstances.Engine.Projects.PrimaryProject;
            IMetaObjectStub active = project != null && project.ActiveApplication != Guid.Empty ? SystemInstances.ObjectMgr.GetMetaObjectStub(project.Handle, project.ActiveApplication) : null;
            return active == null ? new string[0] : new[] { DevicePrefixedName(project.Handle, active) };
        }

        public void ExecuteBatch(string[] arguments)
        {
            if (arguments == null || arguments.Length == 0)
                throw new BatchTooFewArgumentsException(BatchCommand, arguments == null ? 0 : arguments.Length, 1);
            Guid applicationGuid = FindApplication(arguments[0]);

            IOnlineApplication application = SystemInstances.OnlineMgr.GetApplication(applicationGuid);
            if (application.IsLoggedIn)
                return;
            // As the frame's Login: the device's code is kept where it is the project's.
            LoginCommand.Login(application);
        }

        /// <summary>The application of the primary project whose device-prefixed name ("PLC.Application") is given.</summary>
        private static Guid FindApplication(string stName)
        {
            int nHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
            foreach (Guid guid in SystemInstances.ObjectMgr.GetAllObjects(nHandle))
            {
                IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(nHandle, guid);
                if (typeof(IApplicationObject).IsAssignableFrom(stub.ObjectType) && DevicePrefixedName(nHandle, stub) == stName)
                    return guid;
            }
            throw new ArgumentException("No application " + stName + " in the primary project.");
        }

        internal static string DevicePrefixedName(int nHandle, IMetaObjectStub stub)
        {
            string stName = stub.Name;
            for (Guid parent = stub.ParentObjectGuid; parent != Guid.Empty; parent = stub.ParentObjectGuid)
            {
                stub = SystemInstances.ObjectMgr.GetMetaObjectStub(nHandle, parent);
                if (typeof(IApplicationObject).IsAssignableFrom(stub.ObjectType) || typeof(IDeviceObject).IsAssignableFrom(stub.ObjectType))
                    stName = stub.Name + "." + stName;
            }
            return stName;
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
}
