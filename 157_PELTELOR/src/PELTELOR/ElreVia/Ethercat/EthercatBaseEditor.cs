/*
 * Base connector editor shared by EtherCAT module editors. Assigning ConnectorEditorFrame
 * subscribes the virtual login and logout handlers to the online manager, and assigning null
 * unsubscribes them. From the frame and ConnectorId the editor resolves three things: the host
 * device's meta object, the nearest master connector above the slot, and the online state. The
 * online state is found by searching the host's sub-objects for a logged-in application. Derived
 * editors override Pages, Reload, Save and the two handlers; the base versions show no pages and
 * do nothing.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.OnlineUI;
using System;
using System.Windows.Forms;
using OnlineState = PELTELOR.ElreVia.DeviceEditor.OnlineState;

namespace PELTELOR.ElreVia.Ethercat
{
    class EthercatBaseEditor : IConnectorEditor, IBaseDeviceEditor
    {
        #region Members

        private IConnectorEditorFrame _ParentFrame;
        private int _ConnectorId;
        private XMLFileHelper _helper;


        #endregion



        #region IConnectorEditor Members
        public IConnectorEditorFrame ConnectorEditorFrame
        {
            get
            {
                return _ParentFrame;
            }
            set
            {
                // Null detaches both handlers. Removing them with new delegate instances works
                // because delegates to the same method and target compare equal.
                if (value == null)
                {
                    SystemInstances.OnlineMgr.AfterApplicationLogin -= new AfterApplicationLoginEventHandler(OnlineMgr_AfterApplicationLogin);
                    SystemInstances.OnlineMgr.AfterApplicationLogout -= new AfterApplicationLogoutEventHandler(OnlineMgr_AfterApplicationLogout);
                }
                else
                {
                    _ParentFrame = value;
                    // Every non-null assignment adds one more subscription of each handler, and
                    // every null assignment removes one.
                    SystemInstances.OnlineMgr.AfterApplicationLogin += new AfterApplicationLoginEventHandler(OnlineMgr_AfterApplicationLogin);
                    SystemInstances.OnlineMgr.AfterApplicationLogout += new AfterApplicationLogoutEventHandler(OnlineMgr_AfterApplicationLogout);
                }
            }
        }//ConnectorEditorFrame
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
        }//ConnectorId
        public HideParameterDelegate GetParameterFilter()
        {
            return null;
        }// GetParameterFilter()
        public bool HideGenericEditor
        {
            get { return true; }
        }
        public virtual IEditorPage[] Pages
        {
            get
            {
                return new IEditorPage[] { };
            }// EditorPages
        }
        public virtual void Reload()
        {
        }// Reload

        public virtual void Save(bool bCommit)
        { }// Save
        #endregion

        #region IBaseDeviceEditor Members

        internal bool IsOnline
        {
            get
            {
                // Recomputes OnlineState on each read, so every check repeats the whole object
                // search.
                return OnlineState.OnlineApplication != Guid.Empty;
            }
        }

        internal OnlineState OnlineState
        {
            get
            {
                // Searches the host device, then each of its sub-objects, then each of their
                // sub-objects. It returns the GUID of the first object whose type implements
                // IApplicationObject and whose online application is logged in.
                try
                {
                    IMetaObject host = GetHost();
                    if (host != null)
                    {
                        IDeviceObject device = host.Object as IDeviceObject;
                        if (device != null && device.MetaObject != null)
                        {
                            foreach (Guid id in device.MetaObject.SubObjectGuids)
                            {
                                IMetaObjectStub group = SystemInstances.ObjectMgr.GetMetaObjectStub(device.MetaObject.ProjectHandle, id);
                                if (group != null)
                                {
                                    foreach (Guid appId in group.SubObjectGuids)
                                    {
                                        IMetaObjectStub appObject = SystemInstances.ObjectMgr.GetMetaObjectStub(device.MetaObject.ProjectHandle, appId);
                                        if (appObject != null && typeof(PELTELOR.ElreVia.ApplicationObject.IApplicationObject).IsAssignableFrom(appObject.ObjectType))
                                        {
                                            IOnlineApplication onlineApplication = SystemInstances.OnlineMgr.GetApplication(appId);
                                            if (onlineApplication != null && onlineApplication.IsLoggedIn)
                                            {
                                                OnlineState ret = new OnlineState();
                                                ret.OnlineApplication = appId;
                                                return ret;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
                // Reached when there is no host, no logged-in application, or any exception;
                // exceptions during the search are swallowed and treated as nothing found.
                return new OnlineState();
            }
        }//OnlineState
        internal IMetaObject GetHost()
        {
            // Returns null when the frame is missing, when the connector is missing or is not an
            // IConnector3, or when the host device or its meta object is null.
            if (ConnectorEditorFrame == null) return null;
            IConnector3 connector = ConnectorEditorFrame.GetConnector(ConnectorId, false) as IConnector3;
            if (connector == null) { return null; }

            IDeviceObject host = connector.GetHost();
            if (host == null || host.MetaObject == null) { return null; }
            return host.MetaObject;
        }//GetHost()

        /// <summary>
        /// Virtual no-op; a derived editor overrides it to react after an application logs in, once
        /// a frame has been assigned.
        /// </summary>
        internal virtual void OnlineMgr_AfterApplicationLogin(object sender, OnlineEventArgs e)
        {

        }//OnlineMgr_AfterApplicationLogin()

        /// <summary>
        /// Virtual no-op counterpart for logout, subscribed and unsubscribed together with the
        /// login handler.
        /// </summary>
        internal virtual void OnlineMgr_AfterApplicationLogout(object sender, OnlineEventArgs e)
        {

        }//OnlineMgr_AfterApplicationLogout()

        #endregion


        #region public function


        /// <summary>
        /// XMLヘルパー取得
        /// </summary>
        public XMLFileHelper XmlHelper
        {
            get { return _helper; }
            set { _helper = value; }
        }

        /// <summary>
        /// Master設定取得
        /// </summary>
        /// <returns></returns>
        internal IConnector GetConnectorMaster()
        {
            // Unlike GetHost, this method does not test ConnectorEditorFrame for null, so the
            // frame must be assigned first.
            IConnector deviceConnector = ConnectorEditorFrame.GetConnector(ConnectorId, false);
            if (deviceConnector == null)//configureできるのは、slotにPLCが入っている時のみ
            {
                return null;
            }

            // Climbs the Parent chain from the slot's connector and returns the first ancestor
            // connector of ETCConstants.MASTER_TYPE, or null at the root. This is the same walk
            // that gives the EL6224 factory its match.
            IIoProvider node = (deviceConnector as IIoProvider).Parent;
            while (node != null)
            {
                if (node is IConnector && (node as IConnector).ModuleType == ETCConstants.MASTER_TYPE)
                {
                    return node as IConnector;
                }
                node = node.Parent;
            }

            return null;
        }


        #endregion
    }// class EthercatBaseEditor : IConnectorEditor, IBaseDeviceEditor
}
