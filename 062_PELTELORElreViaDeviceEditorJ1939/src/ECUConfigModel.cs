/*
 * Holds the editable J1939 ECU settings of one connector (preferred address, local-device flag and
 * the 64-bit name) and converts them to and from the connector's host parameters. LoadData reads
 * each parameter that is present through the IEC converter and sets whether its control may be
 * edited from the parameter's write access. SaveData writes the values back and renames the
 * function block instances of the connector's required libraries to match the local or remote
 * choice. The name is stored only in _ulName, and the field properties are views that read and
 * write bit ranges of it through ulName. Changes are reported through the base class's
 * PropertyChanged event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.DeviceEditor.Util;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceObject;
using System.Windows.Forms;
using LanguageModel = PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.DeviceEditorJ1939
{
    class ECUConfigModel : AbstractViewModel
    {
        /// <summary>
        /// The three control-enabled flags start true, so a control stays editable when LoadData
        /// finds no matching parameter.
        /// </summary>
        private bool _bAddressCtrlEnabled = true;
        private bool _bLocalDeviceCtrlEnabled = true;
        private bool _bNameCtrlEnabled = true;

        byte _byAddress;
        /// <summary>
        /// The setter raises "byAddress" only on an actual change, so LoadData assigning the same
        /// value again does not notify.
        /// </summary>
        public byte byAddress
        { 
            get { return _byAddress; }
            set { if (_byAddress != value) { _byAddress = value; NotifyPropertyChanged("byAddress"); } }
        }
        public bool bAddressCtrlEnabled
        {
            get { return _bAddressCtrlEnabled; }
            // EnableEvents is false while NotifyPropertyChanged runs, and that method checks it,
            // so no PropertyChanged event is raised for this flag. Afterwards EnableEvents is set
            // to true whatever its earlier value was. The other CtrlEnabled setters work the same
            // way.
            set { if (_bAddressCtrlEnabled != value) { _bAddressCtrlEnabled = value; EnableEvents = false; NotifyPropertyChanged("bAddressCtrlEnabled"); EnableEvents = true; } }
        }
        bool _bLocalDevice;
        public bool bLocalDevice
        {
            get { return _bLocalDevice; }
            set { if (_bLocalDevice != value) { _bLocalDevice = value; NotifyPropertyChanged("bLocalDevice"); } }
        }
        public bool bLocalDeviceCtrlEnabled
        {
            get { return _bLocalDeviceCtrlEnabled; }
            set { if (_bLocalDeviceCtrlEnabled != value) { _bLocalDeviceCtrlEnabled = value; EnableEvents = false; NotifyPropertyChanged("bLocalDeviceCtrlEnabled"); EnableEvents = true; } }
        }

        /// <summary>
        /// This is the only storage for the name; every field property below derives its value from
        /// it.
        /// </summary>
        ulong _ulName;
        public ulong ulName
        {
            get { return _ulName; }
            // Assigning ulName raises only "ulName". Listeners bound to a field property such as
            // byFunction are not told when the whole name is replaced, for example by LoadData.
            set { if (_ulName != value) { _ulName = value; NotifyPropertyChanged("ulName"); } }
        }
        public bool bNameCtrlEnabled
        {
            get { return _bNameCtrlEnabled; }
            set { if (_bNameCtrlEnabled != value) { _bNameCtrlEnabled = value; EnableEvents = false; NotifyPropertyChanged("bNameCtrlEnabled"); EnableEvents = true; } }
        }
        /// <summary>
        /// bArbitraryAddress - bit 63
        /// </summary>
        public bool bArbitraryAddress
        {
            // The top bit is shifted down and masked: 0x8000000000000000 gives 1, so the property
            // reads true.
            get { return Convert.ToBoolean((_ulName >> 63) & 1); }
            // Each field setter clears its bits and ORs in the new bits, assigning the result
            // through ulName, so the ulName event fires whenever the name changes.
            set { if (this.bArbitraryAddress != value) { ulName = (_ulName & 0x7FFFFFFFFFFFFFFF) | ((ulong)(value ? 1 : 0) << 63); NotifyPropertyChanged("bArbitraryAddress"); } }
        }
        /// <summary>
        /// byIndustryGroup - bit 60..62
        /// </summary>
        public byte byIndustryGroup
        {
            // Example: for _ulName 0x2000000000000000, shifting right by 60 gives 2, and the mask
            // 7 keeps three bits, so the group is 2.
            get { return (byte)((_ulName >> 60) & 7); }
            // The mask 0x8FFFFFFFFFFFFFFF clears bits 60 to 62 but keeps bit 63, the
            // arbitrary-address flag. The getter comparison first means an equal value changes
            // nothing and raises no event.
            set { if (this.byIndustryGroup != value) { ulName = (_ulName & 0x8FFFFFFFFFFFFFFF) | ((ulong)value << 60); NotifyPropertyChanged("byIndustryGroup"); } }
        }
        /// <summary>
        /// byVehicleSystemInstance - bit 56..59
        /// </summary>
        public byte byVehicleSystemInstance
        {
            get { return (byte)((_ulName >> 56) & 15); }
            // The mask 0xF0FFFFFFFFFFFFFF clears only bits 56 to 59 before the new instance is
            // ORed in.
            set { if (this.byVehicleSystemInstance != value) { ulName = (_ulName & 0xf0FFFFFFFFFFFFFF) | ((ulong)value << 56); NotifyPropertyChanged("byVehicleSystemInstance"); } }
        }
        /// <summary>
        /// byVehicleSystem - 49..55
        /// </summary>
        public byte byVehicleSystem
        {
            get { return (byte)((_ulName >> 49) & 127); }
            // The mask 0xFF01FFFFFFFFFFFF clears bits 49 to 55 and keeps bit 48, the reserved bit,
            // so the two fields do not overwrite each other.
            set { if (this.byVehicleSystem != value) { ulName = (_ulName & 0xFF01FFFFFFFFFFFF) | ((ulong)value << 49); NotifyPropertyChanged("byVehicleSystem"); } }
        }
        /// <summary>
        /// ucReserved - bit 48
        /// </summary>
        public bool bReserved
        {
            get { return Convert.ToBoolean((_ulName >> 48) & 1); }
            set { if (this.bReserved != value) { ulName = (_ulName & 0xFFFEFFFFFFFFFFFF) | ((ulong)(value ? 1 : 0) << 48); NotifyPropertyChanged("bReserved"); } }
        }
        /// <summary>
        /// byFunction - bit 40..47
        /// </summary>
        public byte byFunction
        {
            get { return (byte)((_ulName >> 40) & 255); }
            // Example: with _ulName 0, setting byFunction to 0x81 gives ulName 0x0000810000000000
            // and raises "ulName" and then "byFunction".
            set { if (this.byFunction != value) { ulName = (_ulName & 0xFFFF00FFFFFFFFFF) | ((ulong)value << 40); NotifyPropertyChanged("byFunction"); } }
        }
        /// <summary>
        /// byFunctionInstance - bit 35..39
        /// </summary>
        public byte byFunctionInstance
        {
            get { return (byte)((_ulName >> 35) & 31); }
            // The mask 0xFFFFFF07FFFFFFFF clears bits 35 to 39; the getter's mask 31 reads back
            // the same five bits.
            set { if (this.byFunctionInstance != value) { ulName = (_ulName & 0xFFFFFF07FFFFFFFF) | ((ulong)value << 35); NotifyPropertyChanged("byFunctionInstance"); } }
        }
        /// <summary>
        /// byECUInstance - bit 32..34
        /// </summary>
        public byte byECUInstance
        {
            get { return (byte)((_ulName >> 32) & 7); }
            set { if (this.byECUInstance != value) { ulName = (_ulName & 0xFFFFFFF8FFFFFFFF) | ((ulong)value << 32); NotifyPropertyChanged("byECUInstance"); } }
        }
        /// <summary>
        /// usManufacturerCode - bit 21..31
        /// </summary>
        public ushort usManufacturerCode
        {
            // 2047 is eleven set bits, which matches the width of bits 21 to 31.
            get { return (ushort)((_ulName >> 21) & 2047); }
            set { if (this.usManufacturerCode != value) { ulName = (_ulName & 0xFFFFFFFF001FFFFF) | ((ulong)value << 21); NotifyPropertyChanged("usManufacturerCode"); } }
        }
        /// <summary>
        /// ulIdentityNumber - bit 0..20
        /// </summary>
        public uint uiIdentityNumber
        {
            get { return (uint)(_ulName & 0x1FFFFF); }
            // The identity number starts at bit 0, so after the low 21 bits are cleared the value
            // is ORed in without a shift.
            set { if (this.uiIdentityNumber != value) { ulName = (_ulName & 0xFFFFFFFFFFE00000) | value; NotifyPropertyChanged("uiIdentityNumber"); } }
        }

        /// <summary>
        /// The list is built on first read and then cached for the model's lifetime.
        /// </summary>
        List<KeyValuePair<byte, string>> _IndustryGroupList;
        /// <summary>
        /// The keys are the three-bit group values 0 to 7, the full range of byIndustryGroup.
        /// </summary>
        public List<KeyValuePair<byte, string>> IndustryGroupList
        {
            get 
            {
                if (_IndustryGroupList == null)
                {
                    _IndustryGroupList = new List<KeyValuePair<byte,string>>();
                    _IndustryGroupList.Add(new KeyValuePair<byte, string>(0, "0: " + Strings.IndustryGroup0));
                    _IndustryGroupList.Add(new KeyValuePair<byte, string>(1, "1: " + Strings.IndustryGroup1));
                    _IndustryGroupList.Add(new KeyValuePair<byte, string>(2, "2: " + Strings.IndustryGroup2));
                    _IndustryGroupList.Add(new KeyValuePair<byte, string>(3, "3: " + Strings.IndustryGroup3));
                    _IndustryGroupList.Add(new KeyValuePair<byte, string>(4, "4: " + Strings.IndustryGroup4));
                    _IndustryGroupList.Add(new KeyValuePair<byte, string>(5, "5: " + Strings.IndustryGroup5));
                    // Groups 6 and 7 share one display string; the number prefix keeps the two
                    // entries apart.
                    _IndustryGroupList.Add(new KeyValuePair<byte, string>(6, "6: " + Strings.IndustryGroup67));
                    _IndustryGroupList.Add(new KeyValuePair<byte, string>(7, "7: " + Strings.IndustryGroup67));
                }
                return _IndustryGroupList;
            }
        }
        /// <summary>
        /// A parameter is handled only if the connector's host parameter set contains it. A missing
        /// parameter leaves its property and its enabled flag unchanged.
        /// </summary>
        public override void LoadData(IConnector con)
        {
            try
            {
                LanguageModel.IConverterFromIEC con2 = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
                object convertedValue = null;
                // eType is only an out target for GetInteger and is not read afterwards.
                LanguageModel.TypeClass eType = LanguageModel.TypeClass.ARR_DIMENSIONS;

                if (con != null && con.HostParameterSet != null)
                {
                    if (con.HostParameterSet.Contains(J1939Constants.ECU_PREFERRED_ADDRESS))
                    {
                        IParameter param = con.HostParameterSet.GetParameter(J1939Constants.ECU_PREFERRED_ADDRESS);
                        con2.GetInteger(((IDataElement)param).Value, out convertedValue, out eType);
                        // Convert.ToByte throws for a value above 255. The empty catch below then
                        // ends loading without a message, so the later parameters are not read.
                        this.byAddress = Convert.ToByte(convertedValue);
                        AccessRight access = param.GetAccessRight(false);
                        // The control is editable only when the access right has the arWrite bit
                        // set.
                        bAddressCtrlEnabled = (((int)access & (int)AccessRight.arWrite) != 0);
                    }
                    if (con.HostParameterSet.Contains(J1939Constants.ECU_LOCALDEVICE))
                    {
                        IParameter param = con.HostParameterSet.GetParameter(J1939Constants.ECU_LOCALDEVICE);
                        bLocalDevice = con2.GetBoolean(((IDataElement)param).Value);
                        AccessRight access = param.GetAccessRight(false);
                        bLocalDeviceCtrlEnabled = (((int)access & (int)AccessRight.arWrite) != 0);
                    }
                    if (con.HostParameterSet.Contains(J1939Constants.ECU_NAME))
                    {
                        IParameter param = con.HostParameterSet.GetParameter(J1939Constants.ECU_NAME);
                        con2.GetInteger(((IDataElement)param).Value, out convertedValue, out eType);
                        // The converted integer goes through ulName, so only "ulName" is raised
                        // and the field properties are not notified.
                        ulName = Convert.ToUInt64(convertedValue);
                        AccessRight access = param.GetAccessRight(false);
                        bNameCtrlEnabled = (((int)access & (int)AccessRight.arWrite) != 0);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Unlike LoadData, SaveData does not touch the enabled flags, and it reports errors
        /// through the engine's message service.
        /// </summary>
        public override void SaveData(IConnector con)
        {
            try
            {
                // The converter is requested with HEX display mode; the same converter serves the
                // address, the flag and the name.
                LanguageModel.IConverterToIEC converter = SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, LanguageModel.DisplayMode.HEX);

                if (con != null && con.HostParameterSet != null)
                {
                    if (con.HostParameterSet.Contains(J1939Constants.ECU_PREFERRED_ADDRESS))
                    {
                        IParameter param = con.HostParameterSet.GetParameter(J1939Constants.ECU_PREFERRED_ADDRESS);
                        ((IDataElement)param).Value = converter.GetInteger(byAddress, LanguageModel.TypeClass.T_FSINT);
                    }
                    if (con.HostParameterSet.Contains(J1939Constants.ECU_LOCALDEVICE))
                    {
                        IParameter param = con.HostParameterSet.GetParameter(J1939Constants.ECU_LOCALDEVICE);
                        ((IDataElement)param).Value = converter.GetBoolean(bLocalDevice);
                    }

                    // The function block name follows the saved local-device flag: true selects
                    // J1939LocalECU and false selects J1939RemoteECU.
                    string fbName = bLocalDevice ? "J1939LocalECU" : "J1939RemoteECU";
                    IConnector9 connector = con as IConnector9;
                    if (connector.DriverInfo != null && connector.DriverInfo.RequiredLibs != null)
                    {
                        // Every function block instance of every required library gets the same
                        // name.
                        foreach (IRequiredLib3 lib in connector.DriverInfo.RequiredLibs)
                        {
                            foreach (IFbInstance2 fb in lib.FbInstances)
                            {
                                fb.SetFbName(fbName);
                            }
                        }
                    }

                    // The name is written after the renaming loop, so an exception raised there
                    // leaves the name parameter unwritten.
                    if (con.HostParameterSet.Contains(J1939Constants.ECU_NAME))
                    {
                        IParameter param = con.HostParameterSet.GetParameter(J1939Constants.ECU_NAME);
                        ((IDataElement)param).Value = converter.GetInteger(ulName, LanguageModel.TypeClass.T_MAXBIT); 
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is shown; nothing is rethrown, so the caller sees
                // SaveData return normally.
                SystemInstances.Engine.MessageService.Error(ex.Message);
            }
        }

        /// <summary>
        /// A parameter change whose Id is 0x1000000 or more never triggers a reload; every other
        /// change defers to the base, which returns true.
        /// </summary>
        public override bool CheckReload(object sender, ParameterChangedEventArgs e)
        {
            if (e.Parameter.Id >= 0x1000000L)
                return false;
            return base.CheckReload(sender, e);
        }
    }
}
