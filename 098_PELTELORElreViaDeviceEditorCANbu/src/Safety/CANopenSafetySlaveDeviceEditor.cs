/*
 * A CANopen safety slave editor that shows no pages of its own and works through the
 * CANBusLocalDeviceEditor of the same device object. Setting ConnectorEditorFrame registers this
 * instance in Exchange.dtSafeEditorByGuid under the device's object GUID. UnsafeEditor finds the
 * matching local editor in Exchange.dtUnsafeEditorByGuid by that same GUID. Reload and
 * SaveSafetyConfig hand the connector to that editor's object dictionary for loading or saving.
 * For that to happen, the frame must be set and the local editor must be registered.
 */
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice.Safety
{
    public class CANopenSafetySlaveDeviceEditor : IConnectorEditor, IBaseDeviceEditor
    {
        private int _nConnectorID;
        private IConnectorEditorFrame _frame;

        /// <summary>
        /// The lookup is repeated on every access rather than cached, so it follows the current
        /// registration. It returns null when the device object, its meta object or the
        /// registration is missing.
        /// </summary>
        private CANBusLocalDeviceEditor UnsafeEditor
        {
            get
            {
                CANBusLocalDeviceEditor d = null;
                IDeviceObject deviceObject = ConnectorEditorFrame.GetAssociatedDeviceObject(false);
                if (deviceObject != null && deviceObject.MetaObject != null)
                {
                    Exchange.dtUnsafeEditorByGuid.TryGetValue(deviceObject.MetaObject.ObjectGuid, out d);
                }
                return d;
            }
        }

        public CANopenSafetySlaveDeviceEditor()
        {
        }

        public HideParameterDelegate GetParameterFilter()
        {
            return null;
        }

        public int ConnectorId
        {
            get { return _nConnectorID; }
            set { _nConnectorID = value; }
        }

        public IConnectorEditorFrame ConnectorEditorFrame
        {
            get { return _frame; }
            set
            {
                if (value != null)
                {
                    IDeviceObject deviceObject = value.GetAssociatedDeviceObject(false);
                    if (deviceObject != null && deviceObject.MetaObject != null)
                    {
                        // The existing entry is overwritten instead of calling Add, which throws
                        // on a duplicate key, so the latest editor for a device replaces the
                        // earlier one.
                        if (Exchange.dtSafeEditorByGuid.ContainsKey(deviceObject.MetaObject.ObjectGuid))
                        {
                            Exchange.dtSafeEditorByGuid[deviceObject.MetaObject.ObjectGuid] = this;
                        }
                        else
                        {
                            Exchange.dtSafeEditorByGuid.Add(deviceObject.MetaObject.ObjectGuid, this);
                        }
                    }
                }
                _frame = value;
            }
        }

        public bool HideGenericEditor
        {
            get { return true; }
        }

        public IEditorPage[] Pages
        {
            get { return new IEditorPage[0]; }
        }

        public void Reload()
        {
            IConnector connector = ConnectorEditorFrame.GetConnector(ConnectorId, false);
            if (connector != null && UnsafeEditor != null)
            {
                UnsafeEditor.SlaveParameter.OD.LoadFromConfig(connector);
            }
        }

        /// <summary>
        /// Does nothing; the object dictionary is written only through SaveSafetyConfig, and only
        /// when bCommit is true.
        /// </summary>
        public void Save(bool bCommit)
        {
        }

        public void SaveSafetyConfig(bool bCommit)
        {
            if (bCommit)
            {
                IConnector connector = ConnectorEditorFrame.GetConnector(ConnectorId, true);
                if (connector != null && UnsafeEditor != null)
                {
                    UnsafeEditor.SlaveParameter.OD.SaveToConfig(connector);
                }
            }
        }
    }
}
