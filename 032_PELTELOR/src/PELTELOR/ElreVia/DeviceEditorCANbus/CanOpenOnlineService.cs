/*
 * Supplies an online-services panel for the status page of CANopen remote devices. GetMatch
 * accepts only child connectors of type REMOTE_DEVICE. It also requires that the plug-in type
 * keyed by CANFDTConstants.FTD_GUID resolves and that the device's CANopen manager is a DTM
 * device. Any exception during these checks counts as no match. GetAddtionalControl returns a
 * fresh CANopenStatusPageAdditionalControl, whose GetControl builds an OnlineServices control
 * around it.
 */
using System;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceObject;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
    [TypeGuid("{0396FBEA-8532-4312-B4CC-C05BBB1D6229}")]
    public class CanOpenOnlineService : IStatusPageAdditionalControlFactory
    {
        #region IStatusPageAdditionalControlFactory Members

        public bool GetMatch(IDeviceObject deviceObject, IConnector connector)
	    {
            if (connector.ModuleType == CANConstants.REMOTE_DEVICE && connector.ConnectorRole == ConnectorRole.Child)
            {
                try
                {
                    Type fdtInterface = ComponentManager.Singleton.GetPlugInType(CANFDTConstants.FTD_GUID, false);
                    if (fdtInterface != null)
                    {
                        IDeviceObject canOpenMaster = CANHelper.GetCanOpenManagerDevice(deviceObject);
					    return CANHelper.IsDTMDevice(canOpenMaster);
				    }
                }
                catch { }
			}

			return false;
	    }

	    public IStatusPageAdditionalControl GetAddtionalControl(IDeviceObject deviceObject, IConnector connector)
	    {
		    return new CANopenStatusPageAdditionalControl();
	    }

        #endregion
    }
    


    public class CANopenStatusPageAdditionalControl : IStatusPageAdditionalControl
    {
        #region IStatusPageAdditionalControl Members

        IConnectorEditorFrame _ParentFrame;
        int _ConnectorId;

        public int ConnectorId
        {
            get
            {
                return _ConnectorId;
            }
            set
            {
                _ConnectorId = value;
            }
        }

        public IConnectorEditorFrame ConnectorEditorFrame
        {
            get
            {
                return _ParentFrame;
            }
            set
            {
                _ParentFrame = value;
            }
        }

        /// <summary>
        /// Each call creates a new OnlineServices control and passes this object to it, which gives
        /// the control the ConnectorId and ConnectorEditorFrame stored here.
        /// </summary>
        public System.Windows.Forms.UserControl GetControl()
        {
            PELTELOR.ElreVia.DeviceEditorCANbus.Controls.OnlineServices control = new PELTELOR.ElreVia.DeviceEditorCANbus.Controls.OnlineServices(this);
            return control;
        }

        #endregion


    }
}
