/*
 * Keeps the port number of IO-Link devices in step with their position under the parent master
 * whenever a device is plugged or updated. The service waits until the device manager system
 * instance exists, then subscribes to its DevicePlugged and DeviceUpdated events; both go through
 * one handler. That handler picks an IO-Link device or SIO connector, reloads the editor pages for
 * non-SIO connectors through a temporary editor frame, writes the child index into the port number
 * parameter, and saves. IoLinkTempEditor is that headless frame: it caches a single meta object,
 * swaps a read copy for a modifiable one when asked, and writes it back on Save.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Objects;
using System.Drawing;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceEditorIOLink.Editor;

namespace PELTELOR.ElreVia.DeviceEditorIOLink
{
    [TypeGuid("{370216ce-19fb-4f4e-986f-5c70001126dd}")]
    [SystemInterface("PELTELOR.ElreVia.DeviceEditorIOLink.I_IOLinkDevicePlugService")]
    public class IOLinkDevicePlugService : I_IOLinkDevicePlugService
    {
        /// <summary>
        /// Set only on the deferred path, so that path runs Init at most once even if
        /// SystemInstanceCreated fires again before the handler is removed.
        /// </summary>
        private bool initialized = false;
        private IDeviceManager deviceManager;
        /// <summary>
        /// Buffer of devices that CheckIsMaster accepts. Init fills it and the property setter can
        /// replace it.
        /// </summary>
        private IDeviceManagerBuffer masterGuids;
        public IOLinkDevicePlugService()
        {
            // If the device manager is already registered, initialize now. Otherwise defer until a
            // system instance is created.
            if (CheckForSystemInstances())
            {
                Init();
            }
            else
            {
                // Stays subscribed through every SystemInstanceCreated event until one of them
                // finds the device manager available.
                ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated += new EventHandler(CreateInvokerAndConnectionPointSync_OnSystemInstanceCreated);
            }
        }

        private void CreateInvokerAndConnectionPointSync_OnSystemInstanceCreated(object sender, EventArgs e)
        {
            if (CheckForSystemInstances())
            {
                if(!initialized)
                {
                    Init();
                    initialized = true;
                }
                // A new delegate instance still unsubscribes the original, because delegates
                // compare equal by target and method.
                ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated -= new EventHandler(CreateInvokerAndConnectionPointSync_OnSystemInstanceCreated);
            }
        }

        private bool CheckForSystemInstances()
        {
            // The lookup uses the full type name of IDeviceManager as the key.
            return ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IDeviceManager).FullName);
        }

        public IDeviceManager DeviceManager
        {
            get { return deviceManager; }
        }

        /// <summary>
        /// Definition of all known IO-Link masters
        /// </summary>
        public IDeviceManagerBuffer MasterGuids
        {
            get { return masterGuids; }
            set { masterGuids = value; }
        }

        /// <summary>
        /// A device counts as a master when it has at least one connector of the master connector
        /// type.
        /// </summary>
        private bool CheckIsMaster(IDeviceManagerInfo deviceInfo)
        {
            return deviceInfo.FindConnectors(Constants.CT_IOLINK_MASTER, null).Count > 0;
        }

        private void Init()
        {
            deviceManager = (IDeviceManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceManager).FullName);
            masterGuids = deviceManager.CreateDeviceBuffer(this.CheckIsMaster);
            if (deviceManager != null)
            {
                // Both events lead to DevicePluggedOrUpdated. They differ only in the bUpdate
                // flag, which controls whether the process data id is cleared.
                deviceManager.DevicePlugged += new DeviceEventHandler(DevicePlugged);
                deviceManager.DeviceUpdated += new DeviceEventHandler(DeviceUpdated);
            }
        }

        void DeviceUpdated(object sender, DeviceEventArgs e)
        {
            DevicePluggedOrUpdated(sender, e, true);
        }

        void DevicePlugged(object sender, DeviceEventArgs e)
        {
            DevicePluggedOrUpdated(sender, e, false);
        }

        private void DevicePluggedOrUpdated(object sender, DeviceEventArgs e, bool bUpdate)
        {
            // Events that carry no device identification are ignored.
            if (e.DeviceIdentification == null)
                return;
            // Any exception ends processing without reaching the event source, and edits not yet
            // saved are dropped. The exception is written to the trace output.
            try
            {
                IMetaObject device = SystemInstances.ObjectMgr.GetObjectToRead(e.ProjectHandle, e.ObjectGuid);
                if (device.Object is IDeviceObject)
                {
                    IDeviceObject dev = (IDeviceObject)device.Object;
                    IConnector conn = null;
                    // The break leaves only the inner loop, so a later connector type overrides an
                    // earlier match. For example, a device with both a 0xA2 and a 0xB0 connector
                    // ends up with the 0xB0 (SIO) connector selected.
                    foreach (int conn_ch in new int[] { Constants.CT_IOLINK_DEVICE_101, Constants.CT_IOLINK_DEVICE_11, Constants.CT_IOLINK_SIO })
                    {
                        foreach (IConnector conn_tmp in dev.Connectors)
                        {
                            if (conn_tmp.ModuleType == conn_ch)
                            {
                                conn = conn_tmp;
                                break;
                            }
                        }
                    }
                    // Only connectors that already have a port number host parameter are handled.
                    // All further changes go through the temporary editor, because `device` was
                    // opened for reading only.
                    if (conn != null && conn.HostParameterSet.Contains(Constants.PORTNUMBER))
                    {
                        // The temporary editor opens the same object by project handle and guid,
                        // separately from `device`.
                        IoLinkTempEditor temporaryEditor = new IoLinkTempEditor(e.ProjectHandle, e.ObjectGuid);
                        if (conn.ModuleType != Constants.CT_IOLINK_SIO)
                        {
                            IOLinkEditorPages pages = new IOLinkEditorPages(dev, conn, null);
                            pages.ConnectorEditorFrame = temporaryEditor;
                            pages.ConnectorId = conn.ConnectorId;
                            if (bUpdate)
                            {
                                // On an update, the process data id parameter is removed from the
                                // modifiable connector before Reload runs, so Reload works on a
                                // connector without it.
                                IConnector currConnector = pages.ConnectorEditorFrame.GetConnector(pages.ConnectorId, true);
                                if (currConnector != null)
                                    currConnector.HostParameterSet.RemoveParameter(Constants.PROCESSDATAID);
                            }
                            pages.Reload();
                        }
                        // The connector is fetched again for modification. For SIO connectors this
                        // is the first time the object is opened as modifiable.
                        IConnector ioconn = temporaryEditor.GetConnector(conn.ConnectorId, true);
                        if (ioconn != null)
                        {
                            IParameter param = ioconn.HostParameterSet.GetParameter(Constants.PORTNUMBER);
                            if (param != null)
                            {
                                // The port number becomes the device's position among its parent's
                                // ordered children, as returned by GetChildIndex and converted
                                // with ToString. The parent must be both a device object and an
                                // ordered sub-object container.
                                IMetaObject master = SystemInstances.ObjectMgr.GetObjectToRead(e.ProjectHandle, device.ParentObjectGuid);
                                if (master != null && master.Object is IDeviceObject && master.Object is IOrderedSubObjects)
                                {
                                    IOrderedSubObjects subobjects = (IOrderedSubObjects)master.Object;
                                    param.Value = subobjects.GetChildIndex(device.ObjectGuid).ToString();
                                }
                            }
                        }
                        // Writes back only if the editor actually holds a modifiable object.
                        // Otherwise nothing is saved.
                        temporaryEditor.Save();
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is swallowed here, so event sources never see it.
                System.Diagnostics.Trace.WriteLine(ex.ToString());
            }
        }        
    }

    /// <summary>
    /// Implementation of IConnectorEditorFrame
    /// </summary>
    public class IoLinkTempEditor : IConnectorEditorFrame
    {
        /// <summary>
        /// A negative handle stops GetObjectToModify from fetching anything. GetObjectToRead still
        /// uses the handle.
        /// </summary>
        private int _nProjectHandle;
        private Guid _objectGuid;
        /// <summary>
        /// A single cache shared by read and modify access. Whichever call loaded it last decides
        /// whether it is modifiable.
        /// </summary>
        private IMetaObject _metaObject;

        public IoLinkTempEditor(int nProjectHandle, Guid objectGuid)
        {
            _nProjectHandle = nProjectHandle;
            _objectGuid = objectGuid;
        }

        /// <summary>
        /// Clears the cache after saving, so the next access loads a fresh copy from the object
        /// manager.
        /// </summary>
        public void Save()
        {
            if (_metaObject != null && _metaObject.IsToModify)
            {
                SystemInstances.ObjectMgr.SetObject(_metaObject, true, null);
                _metaObject = null;
            }
        }

        /// <summary>
        /// A cached read-only object is replaced by a modifiable one. If fetching fails, the method
        /// returns null but leaves the old cache in place. With a negative handle, it returns
        /// whatever is cached, which may be read-only or null.
        /// </summary>
        public IMetaObject GetObjectToModify()
        {
            if (_nProjectHandle >= 0)
            {
                if (_metaObject == null || !_metaObject.IsToModify)
                {
                    try
                    {
                        _metaObject = SystemInstances.ObjectMgr.GetObjectToModify(_nProjectHandle, _objectGuid);
                    }
                    catch
                    {
                        return null;
                    }
                }
            }
            return _metaObject;
        }

        /// <summary>
        /// Returns the cached object even when it is modifiable, so reads after an edit see the
        /// unsaved changes.
        /// </summary>
        public IMetaObject GetObjectToRead()
        {
            if (_metaObject == null)
                _metaObject = SystemInstances.ObjectMgr.GetObjectToRead(_nProjectHandle, _objectGuid);
            return _metaObject;
        }

        /// <summary>
        /// The meta object's content is cast directly to IDeviceObject. Null comes back only when
        /// no meta object could be obtained.
        /// </summary>
        public IDeviceObject GetDeviceObject(bool bToModify)
        {
            IMetaObject metaObject = null;
            if (bToModify)
                metaObject = this.GetObjectToModify();
            else
                metaObject = this.GetObjectToRead();
            if (metaObject == null)
                return null;

            return (IDeviceObject)metaObject.Object;
        }

        /// <summary>
        /// Linear search by connector id. It returns the first match, or null if the device or the
        /// connector is missing.
        /// </summary>
        public IConnector GetConnector(int nConnectorId, bool bToModify)
        {
            IDeviceObject dev = this.GetDeviceObject(bToModify);
            if (dev == null)
                return null;

            foreach (IConnector conn in dev.Connectors)
            {
                if (conn.ConnectorId == nConnectorId)
                    return conn;
            }

            return null;
        }

        public IDeviceObject GetAssociatedDeviceObject(bool bToModify)
        {
            return GetDeviceObject(bToModify);
        }

        /// <summary>
        /// Raised only through OnlineStatechange, and only when a handler is attached.
        /// </summary>
        public event EventHandler OnlineStateChanged;

        /// <summary>
        /// This frame has no user interface. Editor, Control, Panes and the icons return null, the
        /// captions return empty strings, and the mark, select and command members do nothing or
        /// report zero or false.
        /// </summary>
        public PELTELOR.ElreVia.Core.Objects.IEditor Editor
        {
            get { return null; }
        }

        public void Mark(long nPosition, int nLength, object tag)
        {
        }

        public void UnmarkAll(object tag)
        {
        }

        public void Select(long nPosition, int nLength)
        {
        }

        public void GetSelection(out long nPosition, out int nLength)
        {
            nPosition = 0;
            nLength = 0;
        }

        public int ComparePositions(long nPosition1, long nPosition2)
        {
            return 0;
        }

        public void OnlineStatechange()
        {
            if (OnlineStateChanged != null)
                OnlineStateChanged(this, System.EventArgs.Empty);
        }

        public Control Control
        {
            get { return null; }
        }

        public Control[] Panes
        {
            get { return null; }
        }

        public string Caption
        {
            get { return string.Empty; }
        }

        public string Description
        {
            get { return string.Empty; }
        }

        public Icon SmallIcon
        {
            get { return null; }
        }

        public Icon LargeIcon
        {
            get { return null; }
        }

        public bool CanExecuteStandardCommand(Guid commandGuid)
        {
            return false;
        }

        public void ExecuteStandardCommand(Guid commandGuid)
        {
        }

        /// <summary>
        /// Both docking properties report only the associated position.
        /// </summary>
        public PELTELOR.ElreVia.Core.Views.DockingPosition DefaultDockingPosition
        {
            get { return PELTELOR.ElreVia.Core.Views.DockingPosition.Associated; }
        }

        public PELTELOR.ElreVia.Core.Views.DockingPosition PossibleDockingPositions
        {
            get { return PELTELOR.ElreVia.Core.Views.DockingPosition.Associated; }
        }

        /// <summary>
        /// The three parameter events keep their handlers in these fields through CombineUnique and
        /// Remove. Nothing in this class raises them.
        /// </summary>
        private PELTELOR.ElreVia.Utilities.WeakMulticastDelegate _ehParameterChanged;
        private PELTELOR.ElreVia.Utilities.WeakMulticastDelegate _ehParameterAdded;
        private PELTELOR.ElreVia.Utilities.WeakMulticastDelegate _ehParameterRemoved;

        public event PELTELOR.ElreVia.DeviceObject.ParameterChangedEventHandler ParameterChanged
        {
            add
            {
                _ehParameterChanged = PELTELOR.ElreVia.Utilities.WeakMulticastDelegate.CombineUnique(_ehParameterChanged, value);
            }
            remove
            {
                _ehParameterChanged = PELTELOR.ElreVia.Utilities.WeakMulticastDelegate.Remove(_ehParameterChanged, value);
            }
        }

        public event PELTELOR.ElreVia.DeviceObject.ParameterEventHandler ParameterAdded
        {
            add
            {
                _ehParameterAdded = PELTELOR.ElreVia.Utilities.WeakMulticastDelegate.CombineUnique(_ehParameterAdded, value);
            }
            remove
            {
                _ehParameterAdded = PELTELOR.ElreVia.Utilities.WeakMulticastDelegate.Remove(_ehParameterAdded, value);
            }
        }

        public event PELTELOR.ElreVia.DeviceObject.ParameterEventHandler ParameterRemoved
        {
            add
            {
                _ehParameterRemoved = PELTELOR.ElreVia.Utilities.WeakMulticastDelegate.CombineUnique(_ehParameterRemoved, value);
            }
            remove
            {
                _ehParameterRemoved = PELTELOR.ElreVia.Utilities.WeakMulticastDelegate.Remove(_ehParameterRemoved, value);
            }
        }
    }
}
