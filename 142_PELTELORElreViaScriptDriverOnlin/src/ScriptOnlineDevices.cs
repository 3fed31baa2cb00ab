/*
 * Gives a script one online device, either found from a project device object or built from an
 * existing online device, and manages a shared connection to it. Connecting once calls
 * SharedConnect and records the instance in OnlineInstanceRegister under the script's execution
 * args. DisposeAll can then disconnect everything a script left open when that execution ends.
 * Other members cover forced disconnect with a reset of the logged-on user, user management, and
 * source upload and download. These run through component instances created by GUID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.ScriptEngine;
using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.ScriptDriverOnline
{
    internal class ScriptOnlineDevice : IScriptOnlineDevice3, IEquatable<ScriptOnlineDevice>
    {
        internal readonly IExtendedObject<IScriptObject> ScriptObject;
        internal readonly IOnlineDevice7 OnlineDevice;
        internal readonly ScriptExecutionEventArgs ExecutionArgs;
        private bool _bConnected;

        internal ScriptOnlineDevice(IExtendedObject<IScriptObject> device, ScriptExecutionEventArgs args)
        {
            ExecutionArgs = args;
            ScriptObject = device;
            // The online device is looked up by the project object's guid and must support at
            // least IOnlineDevice7, or construction fails.
            OnlineDevice = SystemInstances.OnlineMgr.GetOnlineDevice(device.BaseObject.guid) as IOnlineDevice7;

            if (OnlineDevice == null)
                throw new InvalidOperationException(Resources.ThisOperationNeedsAtLeastIOnlineDevice7);
        }

        /// <summary>
        /// Several operations need IOnlineDevice10. This turns a missing interface into an
        /// InvalidOperationException with a message instead of a null reference.
        /// </summary>
        internal IOnlineDevice10 CastAndCheck(IOnlineDevice onlineDevice)
        {
            var onlineDevice2 = onlineDevice as IOnlineDevice10;
            if (onlineDevice2 == null)
                throw new InvalidOperationException(Resources.ThisOperationNeedsAtLeastIOnlineDevice10);
            return onlineDevice2;
        }

        /// <summary>
        /// Builds the script object from the device object guid that the online device reports,
        /// inside the primary script project.
        /// </summary>
        internal ScriptOnlineDevice(IOnlineDevice onlineDevice, ScriptExecutionEventArgs args)
        {
            ExecutionArgs = args;
            var onlineDevice2 = CastAndCheck(onlineDevice);
            var guid = onlineDevice2.DeviceObjectGuid;
            var primaryScriptProject = ScriptOnline.Projects.PrimaryScriptProject;

            ScriptObject = ScriptOnline.Projects.CreateScriptObject(primaryScriptProject, guid);
            OnlineDevice = onlineDevice2;
        }

        public void reset_origin()
        {
            EnsureConnection();
            OnlineDevice.ResetOrigin();
        }

        /// <summary>
        /// Connects and registers only on the first call for this instance. Later calls do nothing
        /// until EnsureDisconnect clears the flag.
        /// </summary>
        private void EnsureConnection()
        {
            if (!_bConnected)
            {
                OnlineDevice.SharedConnect(this);
                OnlineInstanceRegister.Register(ExecutionArgs, this);
                _bConnected = true;
            }
        }

        public IExtendedObject<IScriptObject> device
        {
            get { return ScriptObject; }
        }

        #region IDisposable Members

        public void Dispose()
        {
            EnsureDisconnect();
        }

        /// <summary>
        /// Unregisters before disconnecting, so the register never holds an instance whose shared
        /// connection is already released.
        /// </summary>
        private void EnsureDisconnect()
        {
            if (_bConnected)
            {
                OnlineInstanceRegister.Unregister(ExecutionArgs, this);
                OnlineDevice.SharedDisconnect(this);
                _bConnected = false;
            }
        }

        #endregion

        #region IEquatable<ScriptOnlineDevice> Members

        public override bool Equals(object obj)
        {
            return Equals(obj as ScriptOnlineDevice);
        }

        public bool Equals(ScriptOnlineDevice other)
        {
            // Two wrappers are equal when they wrap the same script object, and GetHashCode
            // follows the same rule.
            return other != null && ScriptObject.Equals(other.ScriptObject);
        }

        public override int GetHashCode()
        {
            return ScriptObject.GetHashCode();
        }

        #endregion

        #region IScriptOnlineDevice2 Members

        public void connect()
        {
            EnsureConnection();
        }

        public void disconnect()
        {
            EnsureDisconnect();
        }

        /// <summary>
        /// Needs two device capabilities. The forced disconnect runs first, so a device without the
        /// user-reset function is already disconnected when the second exception is thrown.
        /// </summary>
        public void forced_disconnect()
        {
            IOnlineDevice11 onlineDevice11 = OnlineDevice as IOnlineDevice11;

            if (onlineDevice11 != null)
            {
                onlineDevice11.ForceDisconnect();
            }
            else
            {
                throw new InvalidOperationException(Resources.Error_OnlineDeviceDoesNotSupportForcedDisconnect);
            }

            if (OnlineDevice is IGenericInterfaceExtensionProvider &&
                ((IGenericInterfaceExtensionProvider)OnlineDevice).IsFunctionAvailable("ResetLoggedOnUser"))
            {
                // The reset function is called with a document holding only an empty Input
                // element.
                var input = new System.Xml.XmlDocument();
                input.AppendChild(input.CreateElement("Input"));
                ((IGenericInterfaceExtensionProvider)OnlineDevice).CallFunction("ResetLoggedOnUser", input);
            }
            else
            {
                throw new InvalidOperationException(Resources.Error_OnlineDeviceDoesNotSupportUserReset);
            }
        }

        public string current_logged_on_username
        {
            get { return OnlineDevice.LoggedOnUsername; }
        }

        /// <summary>
        /// Each call creates a new management object with its own IDeviceUserManagement. Passing
        /// true fills it from the project's stored data before it is returned.
        /// </summary>
        public IScriptDeviceUserManagement create_user_management(bool bLoadFromProject)
        {
            var mgmt = new ScriptDeviceUserManagement(this);

            if (bLoadFromProject)
                mgmt.reload_from_project();

            return mgmt;
        }

        /// <summary>
        /// Reports whether this instance holds a connection, while shared_connected asks the device
        /// itself, whoever made that connection.
        /// </summary>
        public bool connected
        {
            get { return _bConnected; }
        }

        public bool shared_connected
        {
            get { return OnlineDevice.IsConnected; }
        }

        #endregion

        #region IScriptOnlineDevice Members

        private static readonly Guid GUID_UPLOAD =
            new Guid("{C9F93965-9879-49D7-B46C-A2E7A8F097AC}");

        public void upload_source(string stOutputPath)
        {
            // Creates the newest available version of the component registered under this GUID and
            // casts it to the upload interface.
            var sourceUpload = (OnlineCommands.ISourceUpload)
                Core.Components.ComponentManager.Singleton.InstanceFactory.CreateInstance(
                    GUID_UPLOAD,
                    new Core.Components.NewestVersionConstraint());

            sourceUpload.UploadWithParameters(CastAndCheck(OnlineDevice), stOutputPath);
        }

        public void download_source(bool bCompact, params IScriptProjectArchiveCategory[] additional_items)
        {
            DownloadSource(bCompact, additional_items);
        }

        public void download_source(params IScriptProjectArchiveCategory[] additional_items)
        {
            DownloadSource(false, additional_items);
        }

        public void download_source(bool bCompact, IEnumerable<IScriptProjectArchiveCategory> additional_items)
        {
            DownloadSource(bCompact, additional_items);
        }

        public void download_source(IEnumerable<IScriptProjectArchiveCategory> additional_items)
        {
            DownloadSource(false, additional_items);
        }

        /// <summary>
        /// Chooses the extra archive items. Null or the 'none' category object means none, and a
        /// non-empty set means exactly those guids. An empty set means the project's default
        /// categories, so download_source() with no arguments gets the defaults.
        /// </summary>
        private void DownloadSource(bool bcompact, IEnumerable<IScriptProjectArchiveCategory> categories)
        {
            Guid[] additionalItems;

            var archs = (IScriptDriverProjects2)ScriptOnline.Projects;
            if (categories == null || ReferenceEquals(categories, archs.ArchiveCategories.none))
            {
                additionalItems = null;
            }
            else if (categories.Any())
            {
                additionalItems = categories.Select(x => x.guid).ToArray();
            }
            else
            {
                additionalItems = archs.ArchiveCategories.@default.Select(x => x.guid).ToArray();
            }

            var sourceDownload = (OnlineCommands.ISourceDownload2)
                Core.Components.ComponentManager.Singleton.InstanceFactory.CreateInstance(
                    GUID_DOWNLOAD,
                    new Core.Components.NewestVersionConstraint());
            
            // The target is identified by the guid and handle of this device's project object.
            sourceDownload.DownloadWithParameters(CastAndCheck(OnlineDevice), bcompact, true, device.BaseObject.guid, device.BaseObject.handle, additionalItems);
        }

        private static readonly Guid GUID_DOWNLOAD =
         new Guid("{A196E6A7-B6D7-4BDC-A64C-D6EDD8166153}");
        #endregion
    }

    /// <summary>
    /// Tracks, per script execution, every object that still holds a connection, so they can all be
    /// disposed when that execution ends.
    /// </summary>
    internal static class OnlineInstanceRegister
    {
        /// <summary>
        /// Identity comparers make both keys and set members match by reference. Two
        /// ScriptOnlineDevice instances that are Equals are still registered separately.
        /// </summary>
        private static readonly Dictionary<ScriptExecutionEventArgs, HashSet<IDisposable>> S_DICT =
            new Dictionary<ScriptExecutionEventArgs, HashSet<IDisposable>>(IdentityComparer<ScriptExecutionEventArgs>.Instance);

        internal static void Register(ScriptExecutionEventArgs eventArgs, IDisposable obj)
        {
            HashSet<IDisposable> hs;

            lock (S_DICT)
            {
                if (!S_DICT.TryGetValue(eventArgs, out hs))
                {
                    // A set for an execution is created on its first registration and then reused
                    // for that execution.
                    hs = new HashSet<IDisposable>(IdentityComparer<IDisposable>.Instance);
                    S_DICT[eventArgs] = hs;
                }

                hs.Add(obj);
            }
        }

        internal static void Unregister(ScriptExecutionEventArgs eventArgs, IDisposable obj)
        {
            HashSet<IDisposable> hs;

            lock (S_DICT)
            {
                if (S_DICT.TryGetValue(eventArgs, out hs))
                    hs.Remove(obj);
            }
        }

        internal static void DisposeAll(ScriptExecutionEventArgs eventArgs)
        {
            HashSet<IDisposable> hs;

            lock (S_DICT)
            {
                if (S_DICT.TryGetValue(eventArgs, out hs))
                {
                    // Iterates over a copy because Dispose calls Unregister, which removes from
                    // this same set. The lock is reentrant on the same thread, so that nested call
                    // does not block.
                    foreach (var d in hs.ToArray())
                        try
                        {
                            d.Dispose();
                        }
                        catch (Exception e)
                        {
                            // A failing Dispose does not stop the rest. The error is reported as a
                            // script message only when the args carry an executor, and otherwise
                            // it is dropped.
                            var args = eventArgs as ScriptExecutionEventArgs2;
                            if (args != null)
                                args.Executor.AddScriptMessage(
                                    Core.Messages.Severity.Error,
                                    string.Format(Resources.ExceptionDuringDisposalOfX0X1, d, e.Message));
                        }

                    // Removing the entry lets a later registration under the same args start with
                    // a fresh set.
                    S_DICT.Remove(eventArgs);
                }
            }
        }
    }
}
