/*
 * Provides helpers shared by the axis commands. They resolve the single selected project tree node
 * to a device object, decide whether a generic DSP402 axis connector may be appended, build the
 * connector XML and add it to the device. GetSelectedDevice and GetRootOfSelectedDevice both build
 * on GetSelectedMetaObjectStub. CanAppendGenericDSP402Axis combines them with a scan of the
 * device's connectors. Callers produce the XML with CreateConnector and then pass it to
 * AddConnector.
 */
using System;
using System.Diagnostics;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.NavigatorControl;
using System.Xml;

namespace PELTELOR.ElreVia.DeviceEditorSoftMotion
{
    class CH
    {
        #region Members
        /// <summary>
        /// IsDeviceTreeActiveView compares this structured view GUID with the GUID of the active
        /// navigator view.
        /// </summary>
        private static readonly Guid GUID_DEVICE_TREE = new Guid(@"{D9B2B2CC-EA99-4c3b-AA42-1E5C49E65B84}");
        public static readonly Guid GUID_DEVICECMDCATEGORY = new Guid("61ACA6D6-F298-47be-972E-99601E7E9410");
        #endregion

        #region Methods
        /// <summary>
        /// Returns a stub only when a primary project exists and exactly one node is selected. No
        /// selection or a multiple selection gives null.
        /// </summary>
        private static IMetaObjectStub GetSelectedMetaObjectStub()
        {
            IProject proj = SystemInstances.Engine.Projects.PrimaryProject;
            if (proj == null)
            {
                return null;
            }
            ISVNode[] nodes = SystemInstances.Engine.Projects.PrimaryProject.SelectedSVNodes;
            if (nodes == null || nodes.Length != 1)
            {
                return null;
            }

            ISVNode node = nodes[0];
            // A selected folder is replaced by its nearest non-folder ancestor, or by the topmost
            // node if every ancestor is a folder. So selecting a folder below a device still
            // resolves to that device.
            while (node.IsFolder && node.Parent != null)
            {
                node = node.Parent;
            }

            return node.GetMetaObjectStub();
        }

        public static IDeviceObject GetSelectedDevice()
        {
            IMetaObjectStub stub = GetSelectedMetaObjectStub();
            // Only stubs whose object type implements IDeviceObject are opened, and only for
            // reading. Any other object yields null.
            if (stub != null && typeof(IDeviceObject).IsAssignableFrom(stub.ObjectType))
            {
                IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(stub.ProjectHandle, stub.ObjectGuid);
                Debug.Assert(metaObject != null);
                return metaObject.Object as IDeviceObject;
            }

            return null;
        }
        /// <summary>
        /// Climbs parent GUIDs from the selection until it reaches an object whose parent is
        /// Guid.Empty. It returns that top-level object only if it is a device; otherwise it
        /// returns null.
        /// </summary>
        public static IDeviceObject GetRootOfSelectedDevice()
        {
            IMetaObjectStub stub = GetSelectedMetaObjectStub();
            while (stub != null && stub.ParentObjectGuid != Guid.Empty)
            {
                stub = SystemInstances.ObjectMgr.GetMetaObjectStub(stub.ProjectHandle, stub.ParentObjectGuid);
            }
            if (stub != null && typeof(IDeviceObject).IsAssignableFrom(stub.ObjectType))
            {
                IMetaObject metaObject = null;
                metaObject = SystemInstances.ObjectMgr.GetObjectToRead(stub.ProjectHandle, stub.ObjectGuid);
                Debug.Assert(metaObject != null);
                return metaObject.Object as IDeviceObject;
            }
            return null;
        }
        public static bool IsDeviceTreeActiveView()
        {
            IFrame f = SystemInstances.Engine.Frame;
            INavigatorControl nav = (f != null ? f.ActiveView as INavigatorControl : null);
            return (nav != null && nav.StructuredViewGuid == GUID_DEVICE_TREE);
        }


        public static bool CanAppendGenericDSP402Axis(bool bContextMenu, bool bNeedsSoftMotionPLC)
        {
            // From a context menu, the command is offered only while the device tree is the active
            // view. Calls with bContextMenu false skip this check.
            if (bContextMenu && !IsDeviceTreeActiveView()) return false;
            IDeviceObject deviceR = CH.GetSelectedDevice();
            if (deviceR == null) return false;
            if (deviceR.DeviceIdentification.Type == SMConstants.ETC_SLAVE_TYPE
                || deviceR.DeviceIdentification.Type == SMConstants.CAN_REMOTE_DEVICE)
            {
                if (bNeedsSoftMotionPLC)
                {
                    IDeviceObject rootDeviceR = CH.GetRootOfSelectedDevice();
                    if (rootDeviceR == null || rootDeviceR.DeviceIdentification.Type != SMConstants.SM_PLC_TYPE)
                            return false;
                }
                // Only parent-role connectors are checked. If either generic DS402 module type (SM
                // or SML) is already present, no second axis is offered, so these commands never
                // give a device two such connectors.
                foreach (IConnector connR in deviceR.Connectors)
                {
                    if (connR.ConnectorRole == ConnectorRole.parent)
                    {
                        if ((connR.ModuleType == SMConstants.SM_DRIVE_DS402_GENERIC) ||
                            (connR.ModuleType == SMConstants.SML_DRIVE_DS402_GENERIC))
                            {
                            return false;
                        }
                    }
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// deviceR must implement IGenericInterfaceExtensionProvider. The callers check this before
        /// calling, because giep is not null-checked here.
        /// </summary>
        public static void AddConnector(IDeviceObject deviceR, string stConnector)
        {
            IGenericInterfaceExtensionProvider giep = deviceR as IGenericInterfaceExtensionProvider;
            XmlDocument doc = new XmlDocument();
            // LoadXml throws XmlException if stConnector is not well-formed XML, and in that case
            // nothing is added.
            doc.LoadXml(stConnector);
            giep.CallFunction("AddConnector", doc);
            // After the extension call, the device is opened for modification so that
            // AlwaysMapping can be set on each of its child-role connectors that implements
            // IConnector6.
            IMetaObject deviceRO = SystemInstances.ObjectMgr.GetObjectToModify(((IObject)deviceR).MetaObject);
            if (deviceRO != null)
            {
                try
                {
                    IDeviceObject devR = deviceRO.Object as IDeviceObject;
                    foreach (IConnector connO in devR.Connectors)
                    {
                        if (connO.ConnectorRole == ConnectorRole.child)
                        {
                            IConnector6 c6 = connO as IConnector6;
                            if (c6 != null)
                            {
                                c6.AlwaysMapping = true;
                            }
                        }
                    }
                }
                finally
                {
                    // This runs in finally so that the object taken by GetObjectToModify is passed
                    // back through SetObject even if the loop throws.
                    SystemInstances.ObjectMgr.SetObject(deviceRO, true, null);
                }
            }
        }
        public static string CreateConnector(int iConnectorId, int iHostPath, string stInterface, int iModuleType, int iDeviceType, Version verDevice)
        {
            string strTmpl =
@"<Connector connectorId=""{0}"" explicit=""false"" hostpath=""{1}"" interface=""{2}"" moduleType=""{3}"" role=""parent"">
      <Slot allowEmpty=""true"" count=""1"">
        <DefaultModule>
          <DeviceIdentification deviceType=""{4}"" deviceId=""0000 0001"" version=""{5}"" />
        </DefaultModule>
      </Slot>
    </Connector>
";
            return String.Format(strTmpl, iConnectorId, iHostPath, stInterface, iModuleType, iDeviceType, verDevice);
        }
        #endregion
    }
}
