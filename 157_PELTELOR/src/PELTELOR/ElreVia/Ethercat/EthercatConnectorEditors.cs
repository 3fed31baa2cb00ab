using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Ethercat.ModularDevice;

namespace PELTELOR.ElreVia.Ethercat
{
    /// <summary>
    /// Supplies the connector editors of the EtherCAT master and of the EtherCAT slaves.
    /// </summary>
    [TypeGuid("{7C1E3A52-6B0D-4F1E-9D8A-3E5B2C4A1F60}")]
    public class EthercatEditorFactory : IConnectorEditorFactory
    {
        /// <summary>Master and slave connectors are claimed with 1000, any other with -1.</summary>
        public int GetMatch(IDeviceObject deviceObject, IConnector connector)
        {
            if (connector.ModuleType == ETCConstants.MASTER_TYPE || connector.ModuleType == ETCConstants.SLAVE_TYPE)
                return 1000;
            return -1;
        }

        public IConnectorEditor Create(IDeviceObject deviceObject, IConnector connector, HideParameterDelegate paramFilter)
        {
            if (connector.ModuleType == ETCConstants.MASTER_TYPE)
                return new EthercatMasterConnectorEditor();
            if (connector.ModuleType == ETCConstants.SLAVE_TYPE)
                return new EthercatSlaveConnectorEditor();
            return null;
        }

        /// <summary>
        /// The network adapters of the controller behind the gateway device, to choose the master's
        /// adapter from. The gateway of this installation has no service that lists them, so the list
        /// is empty and the address is typed in.
        /// </summary>
        internal static NetworkAdapter[] GetAdapters(IOnlineDevice onlineDevice)
        {
            return new NetworkAdapter[0];
        }
    }

    /// <summary>A network adapter of the controller: its name and MAC address (twelve hex digits).</summary>
    public class NetworkAdapter
    {
        public string stName = string.Empty;
        public string stMacAddress = string.Empty;

        public override string ToString()
        {
            return stName + " (" + stMacAddress + ")";
        }
    }

    /// <summary>The editor of the master's connector: the master page.</summary>
    class EthercatMasterConnectorEditor : EthercatBaseEditor
    {
        private EthercatMasterEditorPage _page;

        public override IEditorPage[] Pages
        {
            get { return _page == null ? new IEditorPage[0] : new IEditorPage[] { _page }; }
        }

        /// <summary>The page is made on the first reload and reloaded on each; errors go to the message service.</summary>
        public override void Reload()
        {
            try
            {
                if (_page == null)
                {
                    _page = new EthercatMasterEditorPage();
                    _page.Editor = this;
                    _page.ConnectorEditorFrame = ConnectorEditorFrame;
                    _page.ConnectorId = ConnectorId;
                }
                _page.Reload();
            }
            catch (Exception ex)
            {
                SystemInstances.Engine.MessageService.Error(ex.ToString());
            }
        }

        public override void Save(bool bCommit)
        {
            if (_page != null)
                _page.Save(bCommit);
        }
    }

    /// <summary>
    /// The editor of a slave's connector: the general page, the start-up parameters where the slave
    /// has a mailbox protocol for them (CoE or SoE), the EoE settings where the slave has EoE, and the
    /// online page. It registers with the modular device manager, which has it apply pending updates.
    /// </summary>
    class EthercatSlaveConnectorEditor : EthercatBaseEditor
    {
        private EthercatSlaveEditorPage _slavePage;
        private EtherCATSDOPage _sdoPage;
        private EOESettingsPage _eoePage;
        private EtherCATOnlinePage _onlinePage;
        private Guid _deviceGuid = Guid.Empty;

        public override IEditorPage[] Pages
        {
            get
            {
                List<IEditorPage> pages = new List<IEditorPage>();
                if (_slavePage != null)
                    pages.Add(_slavePage);
                if (_sdoPage != null && XmlHelper != null && (XmlHelper.HasCanOpen() || XmlHelper.HasSercos()))
                    pages.Add(_sdoPage);
                if (_eoePage != null && XmlHelper != null && XmlHelper.HasEoE())
                    pages.Add(_eoePage);
                if (_onlinePage != null)
                    pages.Add(_onlinePage);
                return pages.ToArray();
            }
        }

        public override void Reload()
        {
            try
            {
                IDeviceObject device = ConnectorEditorFrame.GetAssociatedDeviceObject(false);
                if (XmlHelper == null)
                    XmlHelper = new XMLFileHelper(device);
                if (_slavePage == null)
                {
                    _slavePage = new EthercatSlaveEditorPage();
                    _slavePage.Editor = this;
                    _slavePage.ConnectorEditorFrame = ConnectorEditorFrame;
                    _slavePage.ConnectorId = ConnectorId;

                    _sdoPage = new EtherCATSDOPage();
                    _sdoPage.Editor = this;
                    _sdoPage.ConnectorEditorFrame = ConnectorEditorFrame;
                    _sdoPage.ConnectorId = ConnectorId;

                    _eoePage = new EOESettingsPage();
                    _eoePage.Editor = this;
                    _eoePage.ConnectorEditorFrame = ConnectorEditorFrame;
                    _eoePage.ConnectorId = ConnectorId;

                    _onlinePage = new EtherCATOnlinePage();
                    _onlinePage.Editor = this;
                    _onlinePage.ConnectorEditorFrame = ConnectorEditorFrame;
                    _onlinePage.ConnectorId = ConnectorId;

                    if (device != null && device.MetaObject != null)
                    {
                        _deviceGuid = device.MetaObject.ObjectGuid;
                        ModularDeviceManager.AddEditor(_deviceGuid, this);
                        _slavePage.Disposed += delegate { ModularDeviceManager.RemoveEditor(_deviceGuid); };
                    }
                }
                _slavePage.Reload();
                if (XmlHelper.HasCanOpen() || XmlHelper.HasSercos())
                    _sdoPage.Reload();
                if (XmlHelper.HasEoE())
                    _eoePage.Reload();
                _onlinePage.Reload();
            }
            catch (Exception ex)
            {
                SystemInstances.Engine.MessageService.Error(ex.ToString());
            }
        }

        public override void Save(bool bCommit)
        {
            foreach (IEditorPage page in Pages)
            {
                if (page == _slavePage)
                    _slavePage.Save(bCommit);
                else if (page == _sdoPage)
                    _sdoPage.Save(bCommit);
                else if (page == _eoePage)
                    _eoePage.Save(bCommit);
                else if (page == _onlinePage)
                    _onlinePage.Save(bCommit);
            }
        }

        /// <summary>Applies the pending update of the modular device to the edited device and shows the result.</summary>
        internal void PerformPendingUpdate()
        {
            IDeviceObject device = ConnectorEditorFrame.GetAssociatedDeviceObject(true);
            if (device != null && ModularDeviceManager.Instance.PerformPendingUpdate(device))
                Reload();
        }
    }
}
