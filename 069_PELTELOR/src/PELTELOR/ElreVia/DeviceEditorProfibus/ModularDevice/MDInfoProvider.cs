/*
 * Builds a modular-device profile for a Profibus master found under the given device, turning its
 * bus and slave configuration into a list of SDOs and a list of PDOs. CreateProfile first locates
 * the master, then emits bus-level SDOs per DP master connector, then per enabled slave emits a
 * parameter-set SDO, a PrmData SDO, a CfgData SDO, an input/output PDO pair and a status byte, and
 * finally appends a diagnostic-flag PDO and the status PDO. Both lists are instance fields that
 * CreateProfile fills and returns through this same object as the IModularDeviceProfile.
 */
using System.Collections.Generic;
using PELTELOR.ElreVia.EthercatModularDevice;
using PELTELOR.ElreVia.DeviceObject;
using DeviceEditorProfibus = PELTELOR.ElreVia.DeviceEditorProfibus.ModularDevice;
using System;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceEditorProfibus.Data;
using System.IO;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.DeviceEditorProfibus.ModularDevice
{
    [TypeGuid("{06689729-B4B7-4562-8D2C-745C904BA88B}")]
    public class MDInfoProvider : IModularDeviceProfileFactory, IModularDeviceProfile
    {
        /// <summary>
        /// CreateProfile doesn't clear these lists, so a second call on the same instance appends
        /// to what the first call added.
        /// </summary>
        private List<IPDO> PDOs = new List<IPDO>();
        private List<ISDO> SDOs = new List<ISDO>();

        #region IModularDeviceProfileFactory Members

        /// <summary>
        /// Returns this once populated, or null when no matching master is found, in which case the
        /// lists are left untouched.
        /// </summary>
        public IModularDeviceProfile CreateProfile(IDeviceObject device)
        {
            IDeviceObject profibusMaster = GetProfibusMaster(device);

            if (profibusMaster != null)
            {
                ProfibusData profibusData = new ProfibusData();

                foreach (IConnector connector in profibusMaster.Connectors)
                {
                    // Every connector that matches adds its own copy of the SM 2, SM 3 and
                    // bus-parameter SDOs.
                    if(connector.ModuleType == ModuleTypeIds.DpMaster && connector.ConnectorRole == ConnectorRole.Parent)
                    {
                        // The fixed 12-byte payload is sent as a complete-access octet string,
                        // giving a bit size of 96.
                        SDO sm_2 = new SDO(0x1C62, 0x00);
                        sm_2.Data = new byte[] { 0x03, 0x00, 0x01, 0x00, 0x00, 0x09, 0x3D, 0x00, 0x00, 0x00, 0x00, 0x00 };
                        sm_2.IsCompleteAccess = true;
                        sm_2.Type = EthercatType.Octet_String;
                        sm_2.BitSize = GetBitSize(sm_2);
                        sm_2.Name = "SM 2";
                        SDOs.Add(sm_2);

                        SDO sm_3 = new SDO(0x1C63, 0x00);
                        sm_3.Data = new byte[] { 0x03, 0x00, 0x22, 0x00, 0x00, 0x00, 0x00, 0x00 ,0x00 ,0x00 ,0x00, 0x00 };
                        sm_3.IsCompleteAccess = true;
                        sm_3.Type = EthercatType.Octet_String;
                        sm_3.BitSize = GetBitSize(sm_3);
                        sm_3.Name = "SM 3";
                        SDOs.Add(sm_3);


                        // The loaded bus parameters are adjusted before serialisation: the lowest
                        // bit of bpFlag is set and pollTimeout is zeroed.
                        DPBusParameterSet busParameter = profibusData.LoadBusParameters(connector);
                        busParameter.bpFlag |= 0x01;
                        busParameter.pollTimeout = 0;
                        SDO busParamSet = SDOBuilder.CreateSDO(0xF800, busParameter, "DP Bus parameter set");
                        SDOs.Add(busParamSet);
                    }
                }

                // Filled with one status byte per enabled slave inside the loop and added to PDOs
                // only after the diagnostic PDO, so it follows it in the list.
                PDO statusSlaves = new PDO(0x1A84);
                statusSlaves.Name = "Status DP Slaves";
                statusSlaves.IOType = EthercatPDOType.INPUT;

                List<SlaveConfig> slaveConfigs = profibusData.LoadSlaves(profibusMaster, true);

                // Counts enabled slaves only, so disabled slaves consume no index and the object
                // indices of enabled slaves stay contiguous.
                uint stIdx = 0;                
                foreach (SlaveConfig config in slaveConfigs)
                {
                    if (config.enabled)
                    {
                        // Subindex is one above the slave counter, so slave 0 maps to subindex 1;
                        // the name is zero-padded, e.g. slave 7 gives "Status Data Slave 007".
                        DictionaryObject statusVariables = new DictionaryObject(0xF102, (ushort)(stIdx+1));
                        statusVariables.Name = string.Format("Status Data Slave {0:000}", stIdx);
                        statusVariables.Type = EthercatType.BYTE;
                        statusVariables.BitSize = 8;
                        statusSlaves.Entries.Add(statusVariables);

                        config.comParameters.slaveType = 0x00;
                        config.comParameters.addSLFlag = 0x01;
                        config.comParameters.networkSegmentAddress = new byte[6];
                        config.comParameters.diagUdpDelay = 0x0000;
                        config.comParameters.parallelAoEServices = 0x0005;
                        config.comParameters.c1Timeout = 1000;
                        // Each slave gets a block of 0x10 indices: slave 2 gets 0x8020 for this
                        // set, 0x8021 for PrmData and 0x8022 for CfgData.
                        SDO comParams = SDOBuilder.CreateSDO((uint)(0x8000 + stIdx * 0x10), config.comParameters, string.Format("DP Slave Parameter Set Slave {0:000}", stIdx));

                        // The array returned by Data is the one stored in the SDO, so overwriting
                        // its first byte changes the SDO that is added next.
                        byte[] nullByte = (byte[])comParams.Data;
                        nullByte[0] = 0x33;
                        SDOs.Add(comParams);

                        SDO prmData = new SDO((uint)(0x8001 + stIdx * 0x10), 0);
                        MemoryStream prmMemory = new MemoryStream();
                        BinaryWriter prmWriter = new BinaryWriter(prmMemory);
                        BigEndianBinaryWriter beWriter = new BigEndianBinaryWriter(prmWriter);
                        // Fields are written in this fixed order, and any ushort or uint among
                        // them goes out big-endian via BigEndianBinaryWriter.
                        beWriter.Write(config.slavePrmData.stationStatus);
                        beWriter.Write(config.slavePrmData.wdFact1);
                        beWriter.Write(config.slavePrmData.wdFact2);
                        beWriter.Write(config.slavePrmData.minTsdr);
                        beWriter.Write(config.slavePrmData.identNumber);
                        beWriter.Write(config.slavePrmData.group);
                        beWriter.Write(config.slavePrmData.userPrmData);
                        // Module user parameters are appended in module order after the slave's
                        // own user data; modules with null userParam contribute nothing.
                        foreach (ModuleDevice modDev in config.modules)
                        {
                            if (modDev.module.userParam != null)
                            {
                                beWriter.Write(modDev.module.userParam);
                            }
                        }
                        prmData.Data = prmMemory.ToArray();
                        prmData.IsCompleteAccess = true;
                        prmData.Type = EthercatType.Octet_String;
                        prmData.BitSize = GetBitSize(prmData);
                        prmData.Name = string.Format("DP PrmData Slave {0:000}", stIdx);
                        SDOs.Add(prmData);

                        // Concatenates every module's ioConfig bytes in module order; unlike
                        // userParam there is no null check here.
                        MemoryStream confMemory = new MemoryStream();
                        foreach (ModuleDevice modDev in config.modules)
                        {
                            confMemory.Write(modDev.module.ioConfig, 0, modDev.module.ioConfig.Length);
                        }
                        SDO confData = new SDO((uint)(0x8002 + stIdx * 0x10), 0);
                        confData.Data = confMemory.ToArray();
                        confData.IsCompleteAccess = true;
                        confData.Type = EthercatType.Octet_String;
                        confData.BitSize = GetBitSize(confData);
                        confData.Name = string.Format("DP CfgData Slave {0:000}", stIdx);
                        SDOs.Add(confData);

                        // Must run before stIdx is incremented, since the PDO indices are derived
                        // from the current slave counter.
                        CreateSlavePDO(config, stIdx);
                        stIdx++;
                    }
                }

                PDO diagsSlaves = new PDO(0x1A83);
                diagsSlaves.Name = "DP Slaves Diag Flags";
                diagsSlaves.IOType = EthercatPDOType.INPUT;

                // The first entry is a 1-bit placeholder, which is why the padding below counts
                // stIdx+1 bits.
                DictionaryObject unused = new DictionaryObject();
                unused.Name = "---";
                unused.Type = EthercatType.BOOL;
                unused.BitSize = 1;
                diagsSlaves.Entries.Add(unused);
                // One BIT entry per enabled slave at 0xF103, with subindex i+1 matching the status
                // byte subindexing.
                for (int i=0; i<stIdx; i++)
                {
                    DictionaryObject diag = new DictionaryObject(0xF103, (ushort)(i+1));
                    diag.Name = "DP Slave " + i + " Diag Flag";
                    diag.Type = EthercatType.BIT;
                    diag.BitSize = GetBitSize(diag.Type);
                    diagsSlaves.Entries.Add(diag);
                }
                // Pads to a multiple of 16 bits, counting the placeholder. 3 slaves use 4 bits, so
                // 12 padding bits are added. 15 slaves use 16 bits, so offset is 0 and no
                // padding is added.
                int offset = (16 - (int)(stIdx+1) % 16) % 16;
                if (offset > 0)
                {
                    DictionaryObject unused2 = new DictionaryObject();
                    unused2.Name = "---";
                    unused2.Type = EthercatType.BOOL;
                    unused2.BitSize = (uint)offset;
                    diagsSlaves.Entries.Add(unused2);
                }

                PDOs.Add(diagsSlaves);

                // The status PDO holds one byte per enabled slave; an odd count gets a filler byte
                // so its size is a whole number of 16-bit words, e.g. 3 slaves give 3+1 = 4 bytes.
                if (stIdx % 2 == 1)
                {
                    DictionaryObject offsetOctet = new DictionaryObject();
                    offsetOctet.Name = string.Format("---", stIdx);
                    offsetOctet.Type = EthercatType.BYTE;
                    offsetOctet.BitSize = 8;
                    statusSlaves.Entries.Add(offsetOctet);
                }

                PDOs.Add(statusSlaves);

                return this;
            }
            return null;
        }

        #endregion
        #region IModularDeviceProfile Members

        public List<IPDO> PDOList
        {
            get
            {
                return this.PDOs;
            }
        }

        public List<ISDO> SDOList
        {
            get
            {
                return this.SDOs;
            }
        }

        #endregion
        #region Helpers
        /// <summary>
        /// Searches the device's parent connectors with module type 257, then every adapter module
        /// on them, and returns the first device whose identification matches the type and id
        /// tested here; returns null if none matches.
        /// </summary>
        private IDeviceObject GetProfibusMaster(IDeviceObject device)
        {
            int projectHandle = device.MetaObject.ProjectHandle;
            foreach (IConnector connector in device.Connectors)
            {
                if(connector.ModuleType == 257 && connector.ConnectorRole == ConnectorRole.Parent)
                {
                    IAdapterList adapters = connector.Adapters;
                    foreach (IAdapter adapter in adapters)
                    {
                        foreach(System.Guid guid in adapter.Modules)
                        {
                            IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(projectHandle, guid);
                            IDeviceObject3 dev3 = DeviceUtil.GetDevice(mos) as IDeviceObject3;
                              // Devices that don't implement IDeviceObject3 can't carry this
                              // identification and are skipped via the null check.
                              if (dev3 != null && dev3.DeviceIdentification.Type == 32 && dev3.DeviceIdentification.Id == "0000 0666")
                              {
                                IDeviceObject dev = dev3 as IDeviceObject;
                                return dev;
                              }
                            }
                        }
                    }
            }
            return null;
        }

        /// <summary>
        /// Builds up to one input PDO at 0x1A00+slaveIndex and one output PDO at 0x1600+slaveIndex,
        /// each created and added to PDOs only when the first module with that direction is seen.
        /// </summary>
        private void CreateSlavePDO(SlaveConfig slaveConfig, uint slaveIndex)
        {
            // Advances for every module, including those with neither inputs nor outputs, so
            // subindices follow module position and can have gaps.
            ushort subIndex = 1;
            PDO inPDO = null;
            PDO outPDO = null;
            uint inPDOSize = 0;
            uint outPDOSize = 0;
            foreach (ModuleDevice modDev in slaveConfig.modules)
            {
                ModuleConfig mc = modDev.module;
                if (mc.inputSize > 0)
                {
                    if (inPDO == null)
                    {
                        inPDO = new PDO((uint)(0x1A00 + slaveIndex));
                        inPDO.Name = slaveConfig.name;
                        inPDO.IOType = EthercatPDOType.INPUT;
                        PDOs.Add(inPDO);
                    }
                    // Entries use the module's inputSize directly as their bit size and sit at
                    // 0x6000+slaveIndex*0x10, e.g. slave 1 uses 0x6010.
                    DictionaryObject obj = new DictionaryObject((uint)(0x6000 + slaveIndex * 0x10), subIndex);
                    obj.Name = modDev.name;
                    obj.Type = EthercatType.Octet_String;
                    obj.BitSize = mc.inputSize;
                    inPDO.Entries.Add(obj);
                    inPDOSize += obj.BitSize;
                }

                if (mc.outputSize > 0)
                {
                    if (outPDO == null)
                    {
                        outPDO = new PDO((uint)(0x1600 + slaveIndex));
                        outPDO.Name = slaveConfig.name;
                        outPDO.IOType = EthercatPDOType.OUTPUT;
                        PDOs.Add(outPDO);
                    }
                    DictionaryObject obj = new DictionaryObject((uint)(0x7000 + slaveIndex * 0x10), subIndex);
                    obj.Name = modDev.name;
                    obj.Type = EthercatType.Octet_String;
                    obj.BitSize = mc.outputSize;
                    outPDO.Entries.Add(obj);
                    outPDOSize += obj.BitSize;
                }
                subIndex++;
            }
            // A nonzero size here implies inPDO was created, because the size only grows after
            // creation; the filler is a single byte, so a 24-bit PDO becomes 32 bits.
            if(inPDOSize%16 > 0)
            {
                DictionaryObject dummyObj = new DictionaryObject(0, 0);
                dummyObj.Name = "---";
                dummyObj.Type = EthercatType.BYTE;
                dummyObj.BitSize = 8;
                inPDO.Entries.Add(dummyObj);
            }
            if(outPDOSize%16 > 0)
            {
                DictionaryObject dummyObj = new DictionaryObject(0, 0);
                dummyObj.Name = "---";
                dummyObj.Type = EthercatType.BYTE;
                dummyObj.BitSize = 8;
                outPDO.Entries.Add(dummyObj);
            }
        }

        /// <summary>
        /// Octet strings are sized from the byte array in Data, e.g. 12 bytes give 96 bits; other
        /// types fall through to the fixed size table.
        /// </summary>
        private uint GetBitSize(ISDO sdo)
        {
            if(sdo.Type == EthercatType.Octet_String)
            {
                return ((uint)(sdo.Data as byte[]).Length * 8);
            }
            return GetBitSize(sdo.Type);
        }

        /// <summary>
        /// Only BIT, BOOL, BYTE, WORD and DWORD have sizes here; any other type throws, which
        /// aborts CreateProfile.
        /// </summary>
        private uint GetBitSize(EthercatType ethercatType)
        {
            switch (ethercatType)
            {
                case PELTELOR.ElreVia.EthercatModularDevice.EthercatType.BIT:
                    return 1;
                case PELTELOR.ElreVia.EthercatModularDevice.EthercatType.BOOL:
                    return 1;
                case EthercatType.BYTE:
                    return 8;
                case EthercatType.WORD:
                    return 16;
                case EthercatType.DWORD:
                    return 32;
                default:
                    throw new System.Exception("Unkomw dataytew");
            }
        }
        #endregion
    }
}
