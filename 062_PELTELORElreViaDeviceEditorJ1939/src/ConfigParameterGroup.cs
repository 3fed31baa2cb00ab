using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.DeviceEditorJ1939.Controls.PropertyGridHelper;
using PELTELOR.ElreVia.DeviceEditorJ1939.DAOLayer;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorJ1939
{
    /// <summary>
    /// A parameter group as an ECU's Tx or Rx page configures it: the group, its configured signals,
    /// whether it is enabled, its transmission settings (Tx) or source address (Rx), and the grid
    /// properties that edit them.
    /// </summary>
    public class ConfigParameterGroup : ParameterGroup
    {
        public const uint NAME_ID = 0;
        public const uint DESCRIPTION_ID = 1;
        public const uint PRIORITY_ID = 2;
        public const uint TRANSMISSIONMODE_ID = 3;
        public const uint CYCLETIME_ID = 4;
        public const uint DESTINATION_ID = 5;
        public const uint SOURCEADDRESS_ID = 6;

        private readonly bool _bTx;
        private bool _bHideTxProperties;
        private PropertyContainer _PropertyList = null;

        /// <summary>The group is sent and received (its download state follows the device, see J1939PGConfigHelper).</summary>
        public bool bEnabled = true;

        /// <summary>Destination, mode and cycle time of a transmitted group.</summary>
        public TransmissionSettings TxSettings = new TransmissionSettings();

        /// <summary>The ECU that a peer-to-peer group of a local device is received from.</summary>
        public byte SourceAddress;

        /// <summary>The configured signals, in the order of their parameters.</summary>
        public new List<ConfigSignal> SignalList = new List<ConfigSignal>();

        public ConfigParameterGroup(bool bTx)
        {
            _bTx = bTx;
        }

        /// <summary>A configured copy of a database group, with configured copies of its signals.</summary>
        public ConfigParameterGroup(bool bTx, ParameterGroup pg)
            : this(bTx)
        {
            uiPGN = pg.uiPGN;
            sName = pg.sName;
            sDescription = pg.sDescription;
            usLength = pg.usLength;
            byPriority = pg.byPriority;
            if (pg.SignalList != null)
            {
                foreach (Signal signal in pg.SignalList)
                {
                    SignalList.Add(new ConfigSignal(signal));
                }
            }
        }

        /// <summary>
        /// The I/O channels of the group's signals, seen from the PLC: a local device's Tx groups
        /// are outputs and its Rx groups inputs; the broadcast Tx groups of another ECU are inputs.
        /// Other groups have none (Undefined).
        /// </summary>
        public ChannelType IoChannelType(bool bLocalDevice, bool bTx)
        {
            if (bLocalDevice)
                return bTx ? ChannelType.Output : ChannelType.Input;
            if (bTx && Type == PGType.BROADCAST)
                return ChannelType.Input;
            return ChannelType.Undefined;
        }

        /// <summary>Hides the transmission properties (the group of another ECU is not sent by the PLC).</summary>
        public bool HideTxProperties
        {
            get { return _bHideTxProperties; }
            set
            {
                _bHideTxProperties = value;
                if (_PropertyList != null)
                    SetVisibility();
            }
        }

        /// <summary>The grid properties of the group, made on first use.</summary>
        public PropertyContainer PropertyList
        {
            get
            {
                if (_PropertyList == null)
                    InitializeProperties();
                return _PropertyList;
            }
        }

        private void InitializeProperties()
        {
            _PropertyList = new PropertyContainer();
            _PropertyList.PropertyValueChanged += new PropertyValueChangedHandler(PropertyList_PropertyValueChanged);
            _PropertyList.Add(new StringCustomProperty(NAME_ID, Strings.Name, Strings.PGNameDescription, Strings.GeneralCategory, sName));
            StringCustomProperty description = new StringCustomProperty(DESCRIPTION_ID, Strings.Description, Strings.DescriptionDescription, Strings.GeneralCategory, sDescription);
            description.MultLineEditor = true;
            _PropertyList.Add(description);
            GenericCustomProperty prop = new GenericCustomProperty(PRIORITY_ID, Strings.Priority, Strings.PriorityDescription, Strings.TransmissionCategory, byPriority, typeof(byte));
            prop.SetRange(0, 7);
            _PropertyList.Add(prop);
            StringCustomProperty mode = new StringCustomProperty(TRANSMISSIONMODE_ID, Strings.TransmissionMode, Strings.TransmissionModeDescription, Strings.TransmissionCategory, TxSettings.TransmissionModeString);
            mode.SetDropDownStyle(new string[] { Strings.TransmissionModeCoS, Strings.TransmissionModeTriggered, Strings.TransmissionModeCyclic, Strings.TransmissionModeOnRequest }, false);
            _PropertyList.Add(mode);
            prop = new GenericCustomProperty(CYCLETIME_ID, Strings.CycleTime, Strings.CycleTimeDescription, Strings.TransmissionCategory, TxSettings.uiCycleTimeFactor, typeof(uint));
            prop.SetRange(0, int.MaxValue);
            _PropertyList.Add(prop);
            prop = new GenericCustomProperty(DESTINATION_ID, Strings.DestinationAddress, Strings.DestinationAddressDescription, Strings.TransmissionCategory, TxSettings.byDestination, typeof(byte));
            prop.SetRange(0, 255);
            _PropertyList.Add(prop);
            prop = new GenericCustomProperty(SOURCEADDRESS_ID, Strings.SourceAddress, Strings.SourceAddressDescription, Strings.TransmissionCategory, SourceAddress, typeof(byte));
            prop.SetRange(0, 255);
            _PropertyList.Add(prop);
            SetVisibility();
        }

        /// <summary>Tx groups show the transmission properties (unless hidden), Rx groups the source address.</summary>
        private void SetVisibility()
        {
            bool bTxVisible = _bTx && !_bHideTxProperties;
            _PropertyList[PRIORITY_ID].IsVisible = bTxVisible;
            _PropertyList[TRANSMISSIONMODE_ID].IsVisible = bTxVisible;
            _PropertyList[CYCLETIME_ID].IsVisible = bTxVisible;
            _PropertyList[DESTINATION_ID].IsVisible = bTxVisible && Type == PGType.P2P;
            _PropertyList[SOURCEADDRESS_ID].IsVisible = !_bTx && Type == PGType.P2P;
        }

        private void PropertyList_PropertyValueChanged(object sender, PropertyValueChangedArgs e)
        {
            CustomProperty p = e.ChangedProperty;
            switch (p.Key)
            {
                case NAME_ID:
                    _sName = (string)p.Value;
                    break;
                case DESCRIPTION_ID:
                    _sDescription = (string)p.Value;
                    break;
                case PRIORITY_ID:
                    _byPriority = (byte)p.Value;
                    break;
                case TRANSMISSIONMODE_ID:
                    TxSettings.TransmissionModeString = (string)p.Value;
                    break;
                case CYCLETIME_ID:
                    TxSettings.uiCycleTimeFactor = (uint)p.Value;
                    break;
                case DESTINATION_ID:
                    TxSettings.byDestination = (byte)p.Value;
                    break;
                case SOURCEADDRESS_ID:
                    SourceAddress = (byte)p.Value;
                    break;
            }
        }
    }
}
