/*
 * Holds the per-slave communication settings as subindex-tagged fields for SDOBuilder. SDOBuilder
 * packs them in ascending subindex order and leaves no space for the unused numbers between 4 and
 * 29 or at 50. Load reads the station address as a top-level parameter and the rest from the slave
 * parameter-data and parameter-set structures. It sets networkFlags, networkPort,
 * parallelAoEServices and c1Timeout to zero.
 */
using System;

using PELTELOR.ElreVia.DeviceEditorProfibus.ModularDevice;
using PELTELOR.ElreVia.DeviceEditorProfibus.Util;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorProfibus.Data
{
    class SlaveCommunication
    {
        [Subindex(1)]
        public UInt16 stationAddress;

        [Subindex(4)]
        public UInt32 identNumber;

        [Subindex(29)]
        public UInt16 networkFlags;

        [Subindex(30)]
        public UInt16 networkPort;

        /// <summary>
        /// Starts as null, so Load has to fill it before the object is serialized. Its length, and
        /// with it the field's slot in the packed block, comes from the reserved component read
        /// there.
        /// </summary>
        [Subindex(31)]
        public Byte[] networkSegmentAddress;

        [Subindex(32)]
        public Byte slFlag;

        [Subindex(33)]
        public Byte slaveType;

        [Subindex(34)]
        public Byte maxDiagDataLen;

        [Subindex(35)]
        public Byte maxAlarmLen;

        [Subindex(36)]
        public Byte maxChannelDataLength;

        [Subindex(37)]
        public Byte diagUdpDelay;

        [Subindex(38)]
        public Byte alarmMode;

        [Subindex(39)]
        public Byte addSLFlag;

        [Subindex(40)]
        public UInt16 c1Timeout;

        [Subindex(41)]
        public Byte numberToleratedDataExchange;

        [Subindex(42)]
        public Byte parallelAoEServices;

        [Subindex(43)]
        public Byte reactionOnNoAnswer;

        [Subindex(44)]
        public Byte restartBehaviourAfterDPfault;

        [Subindex(45)]
        public Byte MasterReactionAfterDPfault;

        [Subindex(46)]
        public Byte ChangesOfDPInputsAfterDPfault;

        [Subindex(47)]
        public Byte PKWsupported;

        [Subindex(48)]
        public Byte FDLonly;

        [Subindex(49)]
        public Byte WatchdogBase1ms;

        /// <summary>
        /// Defaults to one rather than zero. Load leaves this field and every later subindex at
        /// their initial values.
        /// </summary>
        [Subindex(51)]
        public Byte CycleAccessDivider = 1;

        [Subindex(52)]
        public Byte CycleAccessModulo;

        [Subindex(53)]
        public Byte[] VendorSpecificReserved = new Byte[25];

        public void Load(IConnector con)
        {
            ParameterSetAdapter psa = new ParameterSetAdapter(con.HostParameterSet as IParameterSet2);
            StructParameter spPrmDataDefaultValue = psa.ReadStruct(SlaveParams.SlavePrmData.Id);
            StructParameter spPrmSetDefaultValue = psa.ReadStruct(SlaveParams.SlavePrmSet.Id);

            stationAddress = (UInt16)psa.ReadNumber<UInt16>(SlaveParams.StationAddress.Id);
            // The ident number arrives as a byte array that must hold at least two bytes. They are
            // combined high byte first, so {0x12, 0x34} gives 0x1234 (4660).
            Byte[] id = (Byte[])spPrmDataDefaultValue.ReadArray<Byte>(SlavePrmDataComponents.identNumber.Name);
            identNumber = (uint)(id[0] * 256 + id[1]);
            networkFlags = 0;
            networkPort = 0;

            // The array length taken from the host parameter decides how many bytes this field
            // occupies when packed.
            networkSegmentAddress = (Byte[])spPrmSetDefaultValue.ReadArray<Byte>(SlavePrmComponents.reserved.Name);
            slFlag = (byte)spPrmSetDefaultValue.ReadNumber<Byte>(SlavePrmComponents.slFlag.Name);
            slaveType = (byte)spPrmSetDefaultValue.ReadNumber<Byte>(SlavePrmComponents.slaveType.Name);
            maxDiagDataLen = (byte)spPrmSetDefaultValue.ReadNumber<Byte>(SlavePrmComponents.maxDiagDataLen.Name);
            maxAlarmLen = (byte)spPrmSetDefaultValue.ReadNumber<Byte>(SlavePrmComponents.maxAlarmLen.Name);
            maxChannelDataLength = (byte)spPrmSetDefaultValue.ReadNumber<Byte>(SlavePrmComponents.maxChannelDataLen.Name);
            diagUdpDelay = (byte)spPrmSetDefaultValue.ReadNumber<Byte>(SlavePrmComponents.diagUpdDelay.Name);
            alarmMode = (byte)spPrmSetDefaultValue.ReadNumber<Byte>(SlavePrmComponents.alarmMode.Name);
            addSLFlag = (byte)spPrmSetDefaultValue.ReadNumber<Byte>(SlavePrmComponents.addSlFlag.Name);
            parallelAoEServices = 0;
            c1Timeout = 0;
        }
    }
}
