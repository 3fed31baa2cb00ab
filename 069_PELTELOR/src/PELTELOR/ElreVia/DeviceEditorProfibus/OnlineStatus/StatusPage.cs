/*
 * Adds diagnostics to a device status page for Profibus slaves. A factory decides which connectors
 * get an extra control and builds it. StatusPageControl is a user control whose button reads the
 * slave's station address from the connector's parameters. It finds the master device through the
 * device manager and sends an asynchronous Profibus diagnosis read through the master.
 * RequestFinished reports service errors when the request completes. Helper methods resolve the
 * online device of the topmost object above the master and connect to or disconnect from it,
 * trying a shared connection first.
 */
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.DeviceEditorProfibus.Util;
using PELTELOR.ElreVia.FdtCommunicationManager;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.DeviceEditorProfibus.OnlineStatus
{
    [AdditionalControlFactory()]

    class StatusPageControlFactory : IStatusPageAdditionalControlFactory
    {
        #region IStatusPageAdditionalControlFactory Members

        /// <summary>
        /// Only a connector that is a DP slave module and also has the Child role matches. A DP
        /// slave connector with any other role gets no extra control.
        /// </summary>
        public bool GetMatch(IDeviceObject deviceObject, IConnector connector)
        {
            if (connector.ModuleType == ModuleTypeIds.DpSlave && connector.ConnectorRole == ConnectorRole.Child)
            {
             return true;
            }
            return false;
        }

        /// <summary>
        /// Register runs before the Disposed hook is attached, so Unregister is tied to the
        /// control's disposal only after a successful registration. If Register throws, the
        /// exception is dropped and the control is still returned, without that hook.
        /// </summary>
        public IStatusPageAdditionalControl GetAddtionalControl(IDeviceObject deviceObject, IConnector connector)
        {
            DiagMessageControl diagControl = new DiagMessageControl();
            try
            {
                diagControl.Register(deviceObject, connector);            
                diagControl.Disposed += (c, e) => diagControl.Unregister();
            }
            catch (Exception)
            {
            }

            return diagControl;
        }

        #endregion
    }

    public partial class StatusPageControl : UserControl, IStatusPageAdditionalControl
    {
        public StatusPageControl()
        {
            InitializeComponent();
        }

      



        /// <summary>
        /// The connector is looked up by this control's ConnectorId through the editor frame. The
        /// master is the connector's parent in the device manager, and the request is sent through
        /// the master's online service with RequestFinished as its callback. Any exception along
        /// the way is shown to the user as an error message with its full text.
        /// </summary>
        void ReadDiagButton_Click(object sender, EventArgs e)
        {
            try
            {
                IConnector myConnector = this.ConnectorEditorFrame.GetConnector(this.ConnectorId, false);
                IDeviceObject master = GetMaster(myConnector);
                ParameterSetAdapter myParam = new ParameterSetAdapter(myConnector.HostParameterSet as IParameterSet2);
                Byte SlaveAdress = (Byte)myParam.ReadNumber<Byte>(SlaveParams.StationAddress.Id);

                // A new Guid is created on every click and passed along with that request.
                Guid guid = Guid.NewGuid();
                ProfibusOnlineService mys = new ProfibusOnlineService(master);
                mys.ProfibusReadRequestDiagnosis(SlaveAdress, guid, new AsyncCallback(RequestFinished));
            }
            catch (Exception ex)
            {
                SystemInstances.Engine.MessageService.Error(ex.ToString());
            }
        }

		
        #region Helper Methods

        /// <summary>
        /// The device manager is fetched from the component manager by its interface's full type
        /// name. The returned master is null when the parent object is not an IDeviceObject.
        /// </summary>
        IDeviceObject GetMaster(IConnector con)
        {
            //Get master dev
            IDeviceManager devMgr = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceManager).FullName) as IDeviceManager;

            IDeviceManagerInfo mInfo = devMgr.GetParent(con);

            return mInfo.Object as IDeviceObject;
        }

        /// <summary>
        /// A master with no parent uses its own online device. Otherwise the code climbs
        /// ParentObjectGuid links until it reaches an object with an empty parent and uses that
        /// object's online device. For example, a master whose parent is a root object gives the
        /// root's online device. A null master gives null.
        /// </summary>
        IOnlineDevice GetOnlineDevice(IDeviceObject masterDevice)
        {
            if (masterDevice != null)
            {
                //Get master meta object
                if (masterDevice.MetaObject.ParentObjectGuid == Guid.Empty)
                {
                    return SystemInstances.OnlineMgr.GetOnlineDevice(masterDevice.MetaObject.ObjectGuid);
                }
                else
                {
                    //Get top most meta object (PLC)
                    IMetaObjectStub plc = SystemInstances.ObjectMgr.GetMetaObjectStub(masterDevice.MetaObject.ProjectHandle, masterDevice.MetaObject.ParentObjectGuid);

                    while (plc.ParentObjectGuid != Guid.Empty)
                    {
                        plc = SystemInstances.ObjectMgr.GetMetaObjectStub(plc.ProjectHandle, plc.ParentObjectGuid);
                    }

                    return SystemInstances.OnlineMgr.GetOnlineDevice(plc.ObjectGuid);

                }
            }

            return null;
        }

        /// <summary>
        /// Returns at once if the device is already connected, and only IOnlineDevice3 devices are
        /// handled. A shared connect with _connectObject is tried first and marks _bShared. If the
        /// device is still not connected, an exclusive Connect follows and clears the flag.
        /// Exceptions from either attempt are ignored.
        /// </summary>
        void Connect()
        {
            if (_onlineDevice.IsConnected)
            {
                return;
            }

            IOnlineDevice3 onlineDevice3 = _onlineDevice as IOnlineDevice3;
            if (onlineDevice3 != null)
            {
                try
                {
                    if (!onlineDevice3.IsConnected)
                    {
                        onlineDevice3.SharedConnect(_connectObject);
                        _bShared = true;
                    }
                    if (!onlineDevice3.IsConnected)
                    {
                        _bShared = false;
                        onlineDevice3.Connect();
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// When _connectObject is set and the device is an IOnlineDevice3, only this control's
        /// share is released with SharedDisconnect. A plain Disconnect happens only when
        /// _connectObject is null and the connection was not shared.
        /// </summary>
        void Disconnect()
        {
            if (!_onlineDevice.IsConnected)
            {
                return;
            }

            if (_connectObject != null)
            {
                IOnlineDevice3 onlineDevice3 = _onlineDevice as IOnlineDevice3;
                if (onlineDevice3 != null)
                {
                    onlineDevice3.SharedDisconnect(_connectObject);
                    return;
                }
            }
            else if (!_bShared)
            {
                _onlineDevice.Disconnect();
            }
        }

        /// <summary>
        /// AsyncState is expected to carry the IFdtService that ran the request. Only the
        /// UnknownService and NoLicense results produce a message; any other result, and a null
        /// result or state, end silently.
        /// </summary>
        public void RequestFinished(IAsyncResult result)
        {
            if (result != null)
            {
                IFdtService service = result.AsyncState as IFdtService;
                if (service != null)
                {
                    if (service.ServiceResult == FdtServiceResults.UnknownService)
                    {
                        SystemInstances.Engine.MessageService.Error(Strings.Error_Unkown_service);
                        return;
                    }
                    if (service.ServiceResult == FdtServiceResults.NoLicense)
                    {
                        SystemInstances.Engine.MessageService.Error(Strings.Error_NoLicense);
                        return;
                    }
                }
            }
        }

        #region IStatusPageAdditionalControl Members

        public int ConnectorId
        {
            get
            {
                return this._ConnectorId;
            }
            set
            {
                this._ConnectorId = value;
            }
        }

        public IConnectorEditorFrame ConnectorEditorFrame
        {
            get
            {
                return this._ParentFrame;
            }
            set
            {
                this._ParentFrame = value;
            }
        }

        /// <summary>
        /// The host embeds this control itself as the additional control.
        /// </summary>
        public UserControl GetControl()
        {
            return this;
        }



        #endregion

        #endregion

    }
}
