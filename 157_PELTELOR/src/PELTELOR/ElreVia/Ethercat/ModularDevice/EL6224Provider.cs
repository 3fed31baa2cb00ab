/*
 * Builds the EtherCAT process-data and startup-parameter description of an EL6224 from its
 * configured IO-Link modules. CreateProfile clears and refills two lists held by the instance,
 * which is both the factory and the profile it returns, so PDOList and SDOList reflect the most
 * recent call. It adds two fixed status PDOs, then for each module found on the device's non-child
 * connectors derives input and output bit lengths, adds port PDOs for the nonzero ones, packs a
 * 20-byte port configuration into one SDO and pads the port PDOs to whole words. DictionaryObject,
 * SDO and PDO are the plain data holders for these entries.
 */
using System;
using System.Collections.Generic;
using System.Text;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.EthercatModularDevice;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Ethercat.EL6224;

namespace PELTELOR.ElreVia.Ethercat.ModularDevice
{
    /// <summary>
    /// The lists are handed out by reference, so a second CreateProfile call replaces what an
    /// earlier caller may still be reading through PDOList or SDOList.
    /// </summary>
    [TypeGuid("{C8D66277-913C-4fb3-BF6F-C5B6516ED982}")]
    public class EL6224Provider : IModularDeviceProfileFactory, IModularDeviceProfile
    {
        private List<IPDO> _liPDOs = new List<IPDO>();
        private List<ISDO> _liSDOs = new List<ISDO>();

        public IModularDeviceProfile CreateProfile(IDeviceObject device)
        {
            try
            {
                // Clearing first makes repeated calls start from empty; with no device or no meta
                // object the profile is returned with both lists empty.
                _liPDOs.Clear();
                _liSDOs.Clear();
                if (device == null || device.MetaObject == null)
                {
                    return this;
                }
                PDO pdo;
                DictionaryObject entry;

                #region fixed PDO
                // Fixed 16-bit status PDO 0x1A05. Entries are appended in bit order, and those
                // with index 0 and no name are gaps, so only bit 12 (0xF101:0D) and bit 15
                // (0xF101:10) are mapped: 8+4+1+2+1 = 16 bits.
                pdo = new PDO();
                pdo.Index = 0x1A05;
                pdo.SubIndex = 0;
                pdo.Name = "DeviceState Inputs Device";
                pdo.IOType = EthercatPDOType.RPDO;
                pdo.IsMandatory = true;
                //bit 0-7
                entry = new DictionaryObject();
                entry.Index = 0;
                entry.SubIndex = 0;
                entry.Name = string.Empty;
                entry.BitSize = 8;
                pdo.Entries.Add(entry);
                //bit 8-11
                entry = new DictionaryObject();
                entry.Index = 0;
                entry.SubIndex = 0;
                entry.Name = string.Empty;
                entry.BitSize = 4;
                pdo.Entries.Add(entry);
                //bit 12
                entry = new DictionaryObject();
                entry.Index = 0xF101;
                entry.SubIndex = 0x0D;
                entry.Name = "Device Diag";
                entry.BitSize = 1;
                entry.Type = EthercatType.Boolean;
                pdo.Entries.Add(entry);
                //bit 13-14
                entry = new DictionaryObject();
                entry.Index = 0;
                entry.SubIndex = 0;
                entry.Name = string.Empty;
                entry.BitSize = 2;
                pdo.Entries.Add(entry);
                //bit 15
                entry = new DictionaryObject();
                entry.Index = 0xF101;
                entry.SubIndex = 0x10;
                entry.Name = "Device State";
                entry.BitSize = 1;
                entry.Type = EthercatType.Boolean;
                pdo.Entries.Add(entry);
                _liPDOs.Add(pdo);

                // Fixed 32-bit PDO 0x1A04 with one status byte per channel, 0xF100:01 to
                // 0xF100:04, named "State Ch1" to "State Ch4".
                pdo = new PDO();
                pdo.Index = 0x1A04;
                pdo.SubIndex = 0;
                pdo.Name = "DeviceState Inputs";
                pdo.IOType = EthercatPDOType.RPDO;
                pdo.IsMandatory = true;
                //bit 0-31
                for (int i = 0; i < 4; i++)
                {
                    entry = new DictionaryObject();
                    entry.Index = 0xF100;
                    entry.SubIndex = (ushort)(i + 1);
                    entry.Name = "State Ch" + entry.SubIndex;
                    entry.BitSize = 8;
                    entry.Type = EthercatType.Byte;
                    pdo.Entries.Add(entry);
                }
                _liPDOs.Add(pdo);
                #endregion

                // Empty by default, so a device without adapters yields only the two fixed PDOs
                // and no SDOs.
                Guid[] guidModuleDeviceIdents = new Guid[0];

                foreach (IConnector con in device.Connectors)
                {
                    // find connected IO-Link 
                    if (con.ConnectorRole != ConnectorRole.Child)
                    {
                        foreach (IAdapter adp in con.Adapters)
                        {
                            // Each adapter overwrites the array, so only the module list of the
                            // last adapter on the last non-child connector is used.
                            guidModuleDeviceIdents = adp.Modules;
                        }
                    }
                }
                // setup PDOs
                foreach (Guid guidModuleDeviceIdent in guidModuleDeviceIdents)
                {
                    IMetaObject metaModuleDeviceIdent = SystemInstances.ObjectMgr.GetObjectToRead(device.MetaObject.ProjectHandle, guidModuleDeviceIdent);
                    if (metaModuleDeviceIdent != null && metaModuleDeviceIdent.Object is IDeviceObject)
                    {
                        // found IO-Link
                        int iPortID = metaModuleDeviceIdent.Index;
                        // The module's Index serves as the zero-based port number that offsets
                        // every object index below: port 2 gives PDOs 0x1A02 and 0x1602, entries
                        // 0x6020 and 0x7020, and SDO 0x8020.
                        PDO pdoIn = null;
                        PDO pdoOut = null;
                        // Declared outside the connector loop, so lengths carry from one connector
                        // of the module to the next unless parameters 1011 or 1012 overwrite them;
                        // a failed parse sets them to 0.
                        uint uBitLengthIn = 0;
                        uint uBitLengthOut = 0;

                        IDeviceObject device2 = metaModuleDeviceIdent.Object as IDeviceObject;
                        foreach (PELTELOR.ElreVia.DeviceObject.IConnector con in device2.Connectors)
                        {
                            if (con.HostParameterSet.Contains(1011L))
                                uint.TryParse(con.HostParameterSet.GetParameter(1011L).Value, out uBitLengthIn);
                            if (con.HostParameterSet.Contains(1012L))
                                uint.TryParse(con.HostParameterSet.GetParameter(1012L).Value, out uBitLengthOut);

                            // Without explicit totals, the lengths are summed from the channel
                            // parameters. Each channel's bit count sits in the bitLength
                            // sub-element of the parameter whose Id is one greater; an input
                            // channel of 8 bits and one of 4 bits give 12 input bits.
                            if (uBitLengthOut == 0 && uBitLengthIn == 0)
                            {
                                foreach (IParameter par in con.HostParameterSet)
                                {
                                    if (par.ChannelType != ChannelType.None)
                                    {
                                        uint uNoOfBits = 0;
                                        uint uBitOffset = 0;
                                        IParameter subPar = con.HostParameterSet.GetParameter(par.Id + 1);

                                        if (subPar != null)
                                        {
                                            IDataElement eLen = subPar.SubElements["bitLength"];
                                            if (eLen != null)
                                            {
                                                uint.TryParse(eLen.Value, out uNoOfBits);
                                            }
                                            IDataElement eOff = subPar.SubElements["bitOffset"];
                                            if (eOff != null)
                                            {
                                                uint.TryParse(eOff.Value, out uBitOffset);
                                            }
                                        }

                                        if (par.ChannelType == ChannelType.Input)
                                            uBitLengthIn += uNoOfBits;
                                        if (par.ChannelType == ChannelType.Output)
                                            uBitLengthOut += uNoOfBits;
                                    }
                                }
                            }

                            // Input data gets PDO 0x1A00+port with a single entry
                            // 0x6000+port*0x10:01 spanning all input bits; the name uses the
                            // one-based port, so port 0 reads "IO-Link Port1".
                            if (uBitLengthIn > 0)
                            {
                                pdoIn = new PDO();
                                pdoIn.Index = (uint)(0x1A00 + iPortID);
                                pdoIn.SubIndex = 0;
                                pdoIn.Name = "IO-Link Port" + (iPortID + 1);
                                pdoIn.IOType = EthercatPDOType.RPDO;
                                pdoIn.IsFixed = false;
                                pdoIn.IsMandatory = true;
                                _liPDOs.Add(pdoIn);
                                entry = new DictionaryObject();
                                entry.Index = (uint)(0x6000 + iPortID * 0x10);
                                entry.SubIndex = 0x01;
                                entry.Name = "Process data";
                                entry.BitSize = uBitLengthIn;
                                entry.Type = EthercatType.Boolean;
                                pdoIn.Entries.Add(entry);
                            }
                            // Output data mirrors this with PDO 0x1600+port and entry
                            // 0x7000+port*0x10:01.
                            if (uBitLengthOut > 0)
                            {
                                pdoOut = new PDO();
                                pdoOut.Index = (uint)(0x1600 + iPortID);
                                pdoOut.SubIndex = 0;
                                pdoOut.Name = "IO-Link Port" + (iPortID + 1);
                                pdoOut.IOType = EthercatPDOType.TPDO;
                                pdoOut.IsFixed = false;
                                pdoOut.IsMandatory = true;
                                _liPDOs.Add(pdoOut);
                                entry = new DictionaryObject();
                                entry.Index = (uint)(0x7000 + iPortID * 0x10);
                                entry.SubIndex = 0x01;
                                entry.Name = "Process data";
                                entry.BitSize = uBitLengthOut;
                                entry.Type = EthercatType.Boolean;
                                pdoOut.Entries.Add(entry);
                            }
                        }

                        
                        #region Initial parameters

                        // One complete-access SDO per module at 0x8000+port*0x10, subindex 1,
                        // named after its hex index, e.g. "Object 8010" for port 1. Its 20 bytes
                        // stay all zero when the module has no process data.
                        SDO sdo = new SDO();
                        sdo.Index = (uint)(0x8000 + iPortID * 0x10);
                        sdo.SubIndex = 0x01;
                        sdo.Name = "Object " + sdo.Index.ToString("X");
                        sdo.Type = EthercatType.Byte_Array;

                        byte[] data = new byte[20];

                        if (uBitLengthOut > 0 || uBitLengthIn > 0)
                        {
                            uint uIdentVendorID = 0;
                            uint uIdentDeviceID = 0;
                            // Used when parameter 1003 lacks the sub-element: cycle time 2300,
                            // which becomes 2.3 after division by 1000, and physics 2.
                            uint uCycleTime = 2300;
                            uint uPhysics = 2;
                            bool bSioSupported = false;
                            byte bIoLinkRevision = 0;
                            foreach (IConnector con in device2.Connectors)
                            {
                                if (con.HostParameterSet.Contains(1003L))
                                {
                                    IParameter par = con.HostParameterSet.GetParameter(1003L);
                                    if (par.SubElements.Contains("VendorID"))
                                    {
                                        uint.TryParse(par.SubElements["VendorID"].Value, out uIdentVendorID);
                                    }
                                    if (par.SubElements.Contains("DeviceID"))
                                    {
                                        uint.TryParse(par.SubElements["DeviceID"].Value, out uIdentDeviceID);
                                    }
                                    if (par.SubElements.Contains("CycleTime"))
                                    {
                                        uint.TryParse(par.SubElements["CycleTime"].Value, out uCycleTime);
                                    }
                                    if (par.SubElements.Contains("Physics"))
                                    {
                                        uint.TryParse(par.SubElements["Physics"].Value, out uPhysics);
                                    }
                                    if (par.SubElements.Contains("SioSupported"))
                                    {
                                        bool.TryParse(par.SubElements["SioSupported"].Value, out bSioSupported);
                                    }
                                    // The revision byte is set only for module types 162 and 163;
                                    // any other type leaves it 0 and selects the shorter layout
                                    // below.
                                    if (con.ModuleType == 162)
                                    {
                                        bIoLinkRevision = 0x10;
                                    }
                                    if (con.ModuleType == 163)
                                    {
                                        bIoLinkRevision = 0x11;
                                    }
                                }
                            }
                        
                            if (bIoLinkRevision > 0)
                            {
                                // Full layout: bytes 0-3 hold the device ID and 4-7 the vendor ID
                                // in BitConverter's machine byte order (little-endian on x86 and
                                // x64), byte 8 the revision, byte 9 flags with bit 0 for SIO
                                // support and bit 7 for physics 1, byte 10 the encoded cycle time,
                                // and byte 11 zero.
                                byte[] aryIdentVendorID = BitConverter.GetBytes(uIdentVendorID);
                                byte[] aryIdentDeviceID = BitConverter.GetBytes(uIdentDeviceID);
                                aryIdentDeviceID.CopyTo(data, 0);
                                aryIdentVendorID.CopyTo(data, 4);
                                data[8] = bIoLinkRevision;              //IO-Link Rev
                                if (bSioSupported)
                                {
                                    data[9] |= 0x01;
                                }
                                if (uPhysics == 1)
                                {
                                    data[9] |= 0x80;
                                }
                                decimal dCycleTime = (decimal)uCycleTime / 1000;  //in ms
                                data[10] = EL6224Helper.ConvertCycleTimeToByte(dCycleTime);//addr 10
                                data[11] = 0;                           //addr 11
                                if (uBitLengthIn > 0)
                                {
                                    // Lengths above 31 bits are given in bytes under high bits
                                    // 0xC0, shorter ones in bits under 0x40, each in the low five
                                    // bits: 40 bits gives 0xC0 + (47/8 = 5) = 0xC5, and 12 bits
                                    // gives 0x4C.
                                    if (uBitLengthIn > 31)
                                    {
                                        // Byte gerundet
                                        data[12] = (byte)(0xc0 + (((uBitLengthIn + 7) / 8) & 0x1f)); //addr 12
                                    }
                                    else
                                    {
                                        data[12] = (byte)(0x40 + (uBitLengthIn & 0x1f));           //addr 12
                                    }
                                }
                                if (uBitLengthOut > 0)
                                {
                                    if (uBitLengthOut > 31)
                                    {
                                        // Byte gerundet
                                        data[13] = (byte)(0xc0 + (((uBitLengthOut + 7) / 8) & 0x1f)); //addr 13                                  
                                    }
                                    else
                                    {
                                        data[13] = (byte)(0x40 + (uBitLengthOut & 0x1f));           //addr 13
                                    }
                                }
                                // Byte 18 is 3 in this layout whichever directions carry data.
                                data[18] = 3;                         //addr 18

                            }
                            else
                            {
                                // Shorter layout: only the length bytes and byte 18 are set. Byte
                                // 18 is 1 for input only and 2 whenever output exists, because the
                                // output branch runs second. The mask keeps five bits, so 40 bits
                                // stores 8.
                                if (uBitLengthIn > 0)
                                {
                                    data[12] = (byte)(uBitLengthIn & 0x1f);      //addr 12
                                    data[18] = 1;
                                }
                                if (uBitLengthOut > 0)
                                {
                                    data[13] = (byte)(uBitLengthOut & 0x1f);  //addr 13
                                    data[18] = 2;
                                }
                            }
                        }
                        sdo.Data = data;
                        // 20 bytes give 160 bits through GetBitSize.
                        sdo.BitSize = GetBitSize(sdo);
                        sdo.IsCompleteAccess = true;
                        _liSDOs.Add(sdo);
                        #endregion

                        #region Complete IO-Link Module
                        // Runs after the SDO is packed, so the configuration bytes keep the
                        // unpadded length. The loop takes i = 1 then 2, padding first to a byte
                        // and then to a 16-bit word: for 20 bits, 20%8=4 adds 4 to reach 24, then
                        // 24%16=8 adds 8 to reach 32. Padding goes to pdoIn, the input PDO created
                        // most recently for this module.
                        if (uBitLengthIn > 0)
                        {
                            //complete bits to 1/2 byte
                            for (int i = 1; i <= 2; i = i * 2)
                            {
                                uint addBits = (uint)(i * 8);
                                if (uBitLengthIn % addBits > 0)
                                {
                                    entry = new DictionaryObject();
                                    entry.Index = 0;
                                    entry.SubIndex = 0;
                                    entry.Name = string.Empty;
                                    entry.BitSize = addBits - uBitLengthIn % addBits;
                                    uBitLengthIn += entry.BitSize;
                                    pdoIn.Entries.Add(entry);
                                }
                            }
                        }
                        // Same padding for outputs: 12 bits gets 4 to reach 16, which is already a
                        // whole word, so the second pass adds nothing.
                        if (uBitLengthOut > 0)
                        {
                            //complete bits to 1/2 byte
                            for (int i = 1; i <= 2; i = i * 2)
                            {
                                uint addBits = (uint)(i * 8);
                                if (uBitLengthOut % addBits > 0)
                                {
                                    entry = new DictionaryObject();
                                    entry.Index = 0;
                                    entry.SubIndex = 0;
                                    entry.Name = string.Empty;
                                    entry.BitSize = addBits - uBitLengthOut % addBits;
                                    uBitLengthOut += entry.BitSize;
                                    pdoOut.Entries.Add(entry);
                                }
                            }
                        }


                        #endregion


                    }
                }
            }
            catch
            {
            }
            // Exceptions are swallowed above, so the returned profile may hold only the entries
            // added before a failure.
            return this;
        }

        /// <summary>
        /// Byte arrays are sized by length, e.g. 20 bytes gives 160 bits, so Data must be a byte[]
        /// for that type or the cast throws; other types use the fixed table.
        /// </summary>
        private uint GetBitSize(ISDO sdo)
        {
            if (sdo.Type == EthercatType.Byte_Array)
            {
                return (uint)((byte[])sdo.Data).Length * 8;
            }
            return this.GetBitSize(sdo.Type);
        }

        /// <summary>
        /// Bit and Boolean count 1 bit; Byte_Array and any unlisted type throw, so array SDOs must
        /// be sized through the ISDO overload.
        /// </summary>
        private uint GetBitSize(EthercatType ethercatType)
        {
            switch (ethercatType)
            {
                case EthercatType.Bit:
                    return 1;
                case EthercatType.Boolean:
                    return 1;
                case EthercatType.Byte:
                    return 8;
                case EthercatType.Word:
                    return 16;
                case EthercatType.Dword:
                    return 32;
                default:
                    throw new Exception("Unkown datatype");
            }
        }
        #region ModularDeviceProfile Members

        public List<IPDO> PDOList
        {
            get { return _liPDOs; }
        }

        public List<ISDO> SDOList
        {
            get { return _liSDOs; }
        }

        #endregion
    }    

    /// <summary>
    /// Settable record for one object-dictionary entry; CreateProfile uses index 0, subindex 0 and
    /// an empty name for padding gaps.
    /// </summary>
    internal class DictionaryObject : IDictionaryObject
    {
        private uint index;
        private ushort subIndex;
        private EthercatType type;
        private uint bitSize;
        private string name;

        public DictionaryObject()
        {
        }

        public DictionaryObject(uint index, ushort subIndex)
        {
            this.index = index;
            this.subIndex = subIndex;
        }

        #region IDictionaryObject Members

        public uint Index
        {
            get { return index; }
            set { index = value; }
        }

        public ushort SubIndex
        {
            get { return subIndex; }
            set { subIndex = value; }
        }

        public EthercatType Type
        {
            get { return type; }
            set { type = value; }
        }

        public uint BitSize
        {
            get { return bitSize; }
            set { bitSize = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        #endregion
    }

    /// <summary>
    /// Adds the raw payload and the complete-access flag; for Byte_Array entries Data holds the
    /// byte[] that GetBitSize measures.
    /// </summary>
    internal class SDO : DictionaryObject, ISDO
    {        
        private bool isCompleteAccess = false;
        private object data;

        public SDO()
        {
        }

        public SDO(uint index, ushort subIndex)
            : base(index, subIndex)
        {
        }
        #region ISDO Members

        public bool IsCompleteAccess
        {
            get { return isCompleteAccess; }
            set { isCompleteAccess = value; }
        }

        public object Data
        {
            get { return data; }
            set { data = value; }
        }

        #endregion
    }
    /// <summary>
    /// A PDO is a dictionary entry with its own index plus an ordered list of mapped entries; it
    /// starts fixed and mandatory, and CreateProfile marks port PDOs as not fixed.
    /// </summary>
    internal class PDO : DictionaryObject, IPDO2
    {
        private EthercatPDOType ioType;
        private List<IDictionaryObject> entries = new List<IDictionaryObject>();
        private bool _bIsFixed = true;
        private bool _bIsMandatory = true;

        public PDO()
        {
        }

        /// <summary>
        /// Sets only the index; the subindex stays 0.
        /// </summary>
        public PDO(uint index)
        {
            this.Index = index;
        }

        //unused with this device
        public void CreateEntry(uint index, ushort subindex, string name, System.Type dataType)
        {
        }

        public List<IDictionaryObject> Entries
        {
            get { return entries; }
            set { entries = value; }
        }

        public EthercatPDOType IOType
        {
            get { return ioType; }
            set { ioType = value; }
        }

        public bool IsFixed
        {
            get { return _bIsFixed; }
            set { _bIsFixed = value; }
        }

        public bool IsMandatory
        {
            get { return _bIsMandatory; }
            set { _bIsMandatory = value; }
        }
    }
}
