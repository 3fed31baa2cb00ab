using System;
using System.ComponentModel;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceEditorCANbusDevice.EditorPages;
using PELTELOR.ElreVia.DeviceEditorCANbusDevice.ObjectDictionary;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceEditorCANbusDevice.OldImplementation;

namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice
{
    public class CANBusLocalDeviceEditor : IConnectorEditor, IBaseDeviceEditor
    {
       

        private int _nConnectorID;
        private IConnectorEditorFrame _frame;
        private GeneralConfigurationPage _configPage;
        /// <summary>
        /// Non-null only after a Reload that took the older-version path; Pages and Save use it to
        /// tell which layout and which save helper apply.
        /// </summary>
        private OldImplementation.EditorPages.GeneralConfigurationPage _configpageold;

        private ObjectDictionaryPage _ODPage;
        private PDOPage _RxPDOPage;
        private PDOPage _TxPDOPage;

        /// <summary>
        /// Looks up the safety editor stored in Exchange.dtSafeEditorByGuid under this device's
        /// meta-object GUID; the result is null when the frame has no associated device, the device
        /// has no meta object or no entry exists.
        /// </summary>
        private Safety.CANopenSafetySlaveDeviceEditor SafetyEditor
        {
            get
            {
                Safety.CANopenSafetySlaveDeviceEditor editor = null;
                IDeviceObject dev = ConnectorEditorFrame.GetAssociatedDeviceObject(false);
                if (dev != null && dev.MetaObject != null)
                    Exchange.dtSafeEditorByGuid.TryGetValue(dev.MetaObject.ObjectGuid, out editor);
                return editor;
            }
        }

        #region relevant parameters
        /// <summary>
        /// Returns the same instance as SlaveParams, but can also replace it; the pages receive the
        /// instance during Reload, so a replacement reaches them only at the next Reload.
        /// </summary>
        public CANSlaveParams SlaveParameter 
        {
            get { return _slaveParams;}
            set { _slaveParams = value;}
        }
        public CANSlaveParams SlaveParams
        {
            get {return _slaveParams;}
        }
        private CANSlaveParams _slaveParams = new CANSlaveParams();
        #endregion

        /// <summary>
        /// A null filter hides no parameters.
        /// </summary>
        public HideParameterDelegate GetParameterFilter()
        {
            return null;
        }

        public int ConnectorId 
        {
            get {return _nConnectorID;}
            set { _nConnectorID = value;}
        }
        public IConnectorEditorFrame ConnectorEditorFrame 
        {
            get { return _frame; }
            set
            {
                if (value != null)
                {
                    IDeviceObject device = value.GetAssociatedDeviceObject(false);
                    if (device != null && device.MetaObject != null)
                    {
                        // Registers this editor under the device GUID in the shared table,
                        // replacing an editor stored earlier for the same GUID.
                        if (Exchange.dtUnsafeEditorByGuid.ContainsKey(device.MetaObject.ObjectGuid))
                            Exchange.dtUnsafeEditorByGuid[device.MetaObject.ObjectGuid] = this;
                        else
                            Exchange.dtUnsafeEditorByGuid.Add(device.MetaObject.ObjectGuid, this);
                    }
                }
                // Pages still hold the frame from their last assignment, so the new value is
                // passed on before the field changes; on null each page is handed null as well.
                if (_configPage != null)
                    _configPage.ConnectorEditorFrame = value;
                if (_configpageold != null)
                    _configpageold.ConnectorEditorFrame = value;
                if (_ODPage != null)
                    _ODPage.ConnectorEditorFrame = value;
                if (_RxPDOPage != null)
                    _RxPDOPage.ConnectorEditorFrame = value;
                if (_TxPDOPage != null)
                    _TxPDOPage.ConnectorEditorFrame = value;
                // On null the handler is detached from the frame stored before, if any, and the
                // field is cleared.
                if (value == null)
                {
                    // Removing a freshly created delegate works because delegates compare equal by
                    // target and method, so the handler added in the else branch is the one
                    // detached.
                    if (_frame != null)
                        ((IParameterSetEditorFrame)_frame).ParameterChanged -= new ParameterChangedEventHandler(_frame_ParameterChanged);
                    _frame = null;
                }
                else
                {
                    // The cast requires the frame to implement IParameterSetEditorFrame, or the
                    // assignment throws InvalidCastException.
                    _frame = value;
                    ((IParameterSetEditorFrame)_frame).ParameterChanged += new ParameterChangedEventHandler(_frame_ParameterChanged);
                }
            }
        }
        public Boolean HideGenericEditor { get { return true; } }
        public IEditorPage[] Pages
        {
            get
            {
                // The older page is shown alone. Otherwise the four pages come in a fixed order,
                // and they exist only after Reload has created them.
                if (_configpageold != null)
                {
                    return new IEditorPage[] { _configpageold };
                }
                return new IEditorPage[] {_configPage,
                                          _ODPage,
                                          _RxPDOPage,
                                          _TxPDOPage};
            }
        }


        public void Reload()
        {
            // Requests the connector with false, while Save passes true when it writes.
            IConnector conn = ConnectorEditorFrame.GetConnector(ConnectorId, false);

            IDeviceObject device = conn.GetDeviceObject();
            Version loadedVersion = ConfigVersionManager.GetConfigVersion(device);
            if(loadedVersion != null  && loadedVersion >= new Version ("3.5.4.0"))
                {   
            // Parameters are read before any page reloads, so every page shows the values just
            // loaded.
            ConfigHelper.ReadConfig(conn, this.SlaveParams);
            if (SafetyEditor != null)
                SafetyEditor.Reload(); 


            //readout SlaveParams
            if (_configPage == null)
            {
                _configPage = new GeneralConfigurationPage();
            }
            _configPage.ConnectorEditorFrame = ConnectorEditorFrame;
            _configPage.ConnectorId = ConnectorId;
            _configPage.Editor = this;
   
            _configPage.Reload();

            if (_ODPage == null)
            {
                _ODPage = new ObjectDictionaryPage();
            }
            _ODPage.ConnectorEditorFrame = ConnectorEditorFrame;
            _ODPage.ConnectorId = ConnectorId;
            _ODPage.Editor = this;
            // The object dictionary and both PDO pages receive the shared parameter instance
            // directly, so an edit on one page is seen by the others and by Save.
            _ODPage.SlaveParams = this._slaveParams;
        

            _ODPage.Reload();

            if (_RxPDOPage == null)
            {
                _RxPDOPage = new PDOPage(PDOType.RxPDO);
            }
            _RxPDOPage.ConnectorEditorFrame = ConnectorEditorFrame;
            _RxPDOPage.ConnectorId = ConnectorId;
            _RxPDOPage.Editor = this;
            _RxPDOPage.SlaveParams = this._slaveParams;
        

            _RxPDOPage.Reload();

            if (_TxPDOPage == null)
            {
                _TxPDOPage = new PDOPage(PDOType.TxPDO);
            }
            _TxPDOPage.ConnectorEditorFrame = ConnectorEditorFrame;
            _TxPDOPage.ConnectorId = ConnectorId;
            _TxPDOPage.Editor = this;
            _TxPDOPage.SlaveParams = this._slaveParams;


            _TxPDOPage.Reload();
             
                }
            else
            {
                
                ConfigHelperSimpleSlave.ReadConfig(conn, this.SlaveParams);
                // The older page is created anew on every Reload rather than reused.
                _configpageold = new OldImplementation.EditorPages.GeneralConfigurationPage();
                _configpageold.ConnectorEditorFrame = ConnectorEditorFrame;
                _configpageold.ConnectorId = ConnectorId;
                _configpageold.Editor = this;
                _configpageold.Reload();
            }

        }
        public void Save(Boolean bCommit)
        {
            // Nothing is written unless the call commits and a page has set bChanged; example:
            // Save(false) skips this block and only reloads.
            if (bCommit && this.SlaveParams.bChanged)
            {
                IConnector connector = ConnectorEditorFrame.GetConnector(ConnectorId, true);
                if (connector != null)
                {
                    // The helper must match the one Reload used to read, and _configpageold
                    // records that choice.
                    if (_configpageold != null)
                    {
                        ConfigHelperSimpleSlave.SaveConfig(connector, this.SlaveParams);
                    }
                    else ConfigHelper.SaveConfig(connector, this.SlaveParams);
                }

                // The safety configuration is saved after the connector configuration and inside
                // the same commit-and-changed condition.
                if (SafetyEditor != null)
                    SafetyEditor.SaveSafetyConfig(bCommit);

                // Clearing the flag means a second Save(true) with no new edits writes nothing.
                this.SlaveParams.bChanged = false;
            }
            // Reloads in every case, so the pages are rebuilt from the stored configuration even
            // when nothing was saved.
            this.Reload();
        }


        void _frame_ParameterChanged(object sender, ParameterChangedEventArgs e)
        {
            
        }


    }
}
