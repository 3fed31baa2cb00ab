/*
 * Provides static helpers for the task configuration editor. They fetch localized strings and the
 * online UI service, and decide whether a task configuration's parent application is logged in.
 * They also walk up the primary project's object tree to find the enclosing device or application.
 * The remaining helpers rename objects, check identifiers and find nodes in the devices structured
 * view. Every tree walk starts from the primary project handle and from the parent of the given
 * object, so the object itself is never a match.
 */
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.DeviceObject;
using System.Reflection;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.OnlineUI;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.TaskConfigEditor
{
public static class Helper
{

    /// <summary>
    /// Looks up the key in the Resources table and calls string.Format only when arguments are
    /// passed, so a text without arguments keeps any braces as they are; for example, a text "Max
    /// {0}" with argument 4 becomes "Max 4".
    /// </summary>
    public static string I18N(string st, params object[] args)
    {
        if (args == null || args.Length == 0)
            return SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), st);
        else
            return string.Format(SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), st), args);
    }

    /// <summary>
    /// Asks the instance factory for the service on every access and yields null when that instance
    /// does not implement IOnlineUIServices2.
    /// </summary>
    public static IOnlineUIServices2 OnlineUIManager
    {
        get
        {
            IOnlineUIServices onlineUIMgr = (IOnlineUIServices)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IOnlineUIServices).FullName);
            return onlineUIMgr as IOnlineUIServices2;
        }
    }

    /// <summary>
    /// Returns false early when the object manager can tell that the task configuration's project
    /// is gone; otherwise it treats the object's parent as the application and is true only when
    /// the online manager knows it and it is logged in.
    /// </summary>
    public static bool IsOnline(ITaskConfigObject tco)
    {
        if (SystemInstances.ObjectMgr is IObjectManager8)
        {
            if (!(SystemInstances.ObjectMgr as IObjectManager8).ExistsProject(tco.MetaObject.ProjectHandle))
            {
                return false;
            }
        }
        IOnlineApplication app = SystemInstances.OnlineMgr.GetApplication(tco.MetaObject.ParentObjectGuid);
        return app != null && app.IsLoggedIn;
    }

    /// <summary>
    /// Starts at the parent of the given object and loads each ancestor for reading until one holds
    /// an IDeviceObject; yields null when the object has no stub, when the root is reached (empty
    /// parent GUID) or when an ancestor cannot be loaded.
    /// </summary>
    public static IDeviceObject FindDeviceObject(Guid guid)
    {
        int nPrimaryProjHndl = SystemInstances.Engine.Projects.PrimaryProject.Handle;
        IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(nPrimaryProjHndl, guid);
        if (stub != null)
        {
            Guid parentGuid = stub.ParentObjectGuid;
            while (parentGuid != Guid.Empty)
            {
                IMetaObject meta = SystemInstances.ObjectMgr.GetObjectToRead(nPrimaryProjHndl, parentGuid);
                if (null == meta) //primary project has been closed!
                    return null;

                if (meta.Object is IDeviceObject)
                    return meta.Object as IDeviceObject;
                else
                    parentGuid = meta.ParentObjectGuid;
            }
        }
        return null;
    }

    public static IDeviceObject FindDeviceObject(IMetaObject mo)
    {
        return FindDeviceObject(mo.ObjectGuid);
    }

    /// <summary>
    /// Same ancestor walk as FindDeviceObject, but stops at the first ancestor holding an
    /// IApplicationObject.
    /// </summary>
    public static IApplicationObject FindApplicationObject(Guid guid)
    {
        int nPrimaryProjHndl = SystemInstances.Engine.Projects.PrimaryProject.Handle;
        IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(nPrimaryProjHndl, guid);
        if (stub != null)
        {
            Guid parentGuid = stub.ParentObjectGuid;
            while (parentGuid != Guid.Empty)
            {
                IMetaObject meta = SystemInstances.ObjectMgr.GetObjectToRead(nPrimaryProjHndl, parentGuid);
                if (null == meta) //primary project has been closed!
                    return null;

                if (meta.Object is IApplicationObject)
                    return meta.Object as IApplicationObject;
                else
                    parentGuid = meta.ParentObjectGuid;
            }
        }
        return null;
    }

    public static IApplicationObject FindApplicationObject(IMetaObject mo)
    {
        return FindApplicationObject(mo.ObjectGuid);
    }

    /// <summary>
    /// Walks the ancestors using only stubs and their ObjectType, so no object is loaded; yields
    /// Guid.Empty when a stub is missing or no ancestor's type is assignable to IApplicationObject.
    /// </summary>
    public static Guid GetApplicationGuid(IMetaObject mo)
    {
        int nPrimaryProjHndl = SystemInstances.Engine.Projects.PrimaryProject.Handle;
        IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(nPrimaryProjHndl, mo.ObjectGuid);
        if (stub != null)
        {
            Guid parentGuid = stub.ParentObjectGuid;
            while (parentGuid != Guid.Empty)
            {
                IMetaObjectStub parentStub = SystemInstances.ObjectMgr.GetMetaObjectStub(nPrimaryProjHndl, parentGuid);
                if(parentStub == null)
                    return Guid.Empty;
                
                if (typeof(IApplicationObject).IsAssignableFrom(parentStub.ObjectType))
                    return parentStub.ObjectGuid;

                parentGuid = parentStub.ParentObjectGuid;
            }
        }
        return Guid.Empty;
    }

    /// <summary>
    /// Builds a "device.application." prefix, for example "PLC.App." for application "App" under
    /// device "PLC", and yields "." when the device or the application stub is not found.
    /// </summary>
    public static string GetDeviceAppPath(Guid guidApplication)
    {
        IDeviceObject deviceObj = Helper.FindDeviceObject(guidApplication);
        if (deviceObj != null)
        {
            int nPrimaryProjHndl = SystemInstances.Engine.Projects.PrimaryProject.Handle;
            IMetaObjectStub stubApp = SystemInstances.ObjectMgr.GetMetaObjectStub(nPrimaryProjHndl, guidApplication);
            if(stubApp != null)
            {
                return deviceObj.MetaObject.Name + "." + stubApp.Name + ".";
            }
        }
        return ".";
    }

    /// <summary>
    /// Any exception from the object manager is swallowed and reported only as false.
    /// </summary>
    public static bool RenameObject(Guid objectGuid, string stNewName)
    {
        try
        {
            SystemInstances.ObjectMgr.RenameObject(SystemInstances.Engine.Projects.PrimaryProject.Handle, objectGuid, stNewName);
            return true;
        }
        catch
        {
        }
        return false;
    }

    /// <summary>
    /// True when the scanner created over the text reports a positive match count for an identifier
    /// token.
    /// </summary>
    public static bool CheckIdentifier(string stText)
    {
        IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stText, true, true, true, true);
        System.Diagnostics.Debug.Assert(scanner != null);
        IToken token;
        if (scanner.Match(TokenType.Identifier, true, out token) > 0)
            return true;
        else
            return false;
    }

    #region SV-Nodes

    /// <summary>
    /// Key of the structured view that GetSVNode queries.
    /// </summary>
    public static readonly Guid GUID_SVDEVICES = new Guid("{D9B2B2CC-EA99-4c3b-AA42-1E5C49E65B84}");	

    /// <summary>
    /// Looks the object up in the devices structured view of the given project, not the primary
    /// one.
    /// </summary>
    public static ISVNode GetSVNode(int nProjectHandle, Guid objectGuid)
    {
        IStructuredView sv = SystemInstances.ObjectMgr.GetStructuredView(nProjectHandle, GUID_SVDEVICES);
        System.Diagnostics.Debug.Assert(sv != null);
        return sv.GetNode(objectGuid);
    }
    #endregion
}
}
