/*
 * Holds the bus-wide DP master parameters as fields tagged with subindexes, which SDOBuilder
 * reflects over to pack them into one block in subindex order. Load copies fifteen of them from
 * the master parameter structure of the connector's host parameter set and zeroes alarmMax and
 * maxUserGlobal. The remaining subindexed fields keep whatever values they held before Load ran.
 */
using System;

using PELTELOR.ElreVia.DeviceEditorProfibus.ModularDevice;
using PELTELOR.ElreVia.DeviceEditorProfibus.Util;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorProfibus.Data
{
    class DPBusParameterSet
    {
        /// <summary>
        /// Each field's CLR type fixes its width in the packed block: Byte takes one byte, UInt16
        /// two, UInt32 four, and a byte array its current length. Subindex order, not declaration
        /// order, sets the position.
        /// </summary>
        [Subindex(1)]
        public Byte stationAddress;

        [Subindex(2)]
        public Byte dataRate;

        [Subindex(3)]
        public UInt16 tsl;

        [Subindex(4)]
        public UInt16 minTSDR;

        [Subindex(5)]
        public UInt16 maxTSDR;

        [Subindex(6)]
        public Byte tQui;

        [Subindex(7)]
        public Byte tSetup;

        [Subindex(8)]
        public UInt32 ttr;

        [Subindex(9)]
        public Byte g;

        [Subindex(10)]
        public Byte hsa;

        [Subindex(11)]
        public Byte maxRetryLimit;

        [Subindex(12)]
        public Byte bpFlag;

        [Subindex(13)]
        public UInt16 minSlaveInterval;

        [Subindex(14)]
        public UInt16 pollTimeout;

        [Subindex(15)]
        public UInt16 dataControlTime;

        [Subindex(16)]
        public Byte alarmMax;

        [Subindex(17)]
        public Byte maxUserGlobal;

        [Subindex(18)]
        public Byte max_retry_limit;

        [Subindex(19)]
        public Byte sendSetPrmUnlock;

        [Subindex(20)]
        public Byte autoClearMode;

        [Subindex(21)]
        public Byte operateDelay;

        [Subindex(22)]
        public UInt16 safetyTime;

        [Subindex(23)]
        public UInt16 flags;

        /// <summary>
        /// The 26-element array reserves a 26-byte slot. SDOBuilder.LoadData reads back exactly as
        /// many bytes as the array currently holds, so its length must stay 26 for a round trip.
        /// </summary>
        [Subindex(24)]
        public Byte[] vendorConfig = new Byte[26];

        public void Load(IConnector con)
        {
            ParameterSetAdapter psa = new ParameterSetAdapter(con.HostParameterSet as IParameterSet2);
            // The master structure is read once, and every assignment below pulls one named
            // component out of it.
            StructParameter spPrmSetDefaultValue = psa.ReadStruct(MasterParams.MasterPrmSet.Id);

            stationAddress = (byte)spPrmSetDefaultValue.ReadNumber<byte>(MasterPrmComponents.fdlAdd.Name);
            dataRate = (byte)spPrmSetDefaultValue.ReadNumber<byte>(MasterPrmComponents.baudrate.Name);
            tsl = (ushort)spPrmSetDefaultValue.ReadNumber<ushort>(MasterPrmComponents.tSlot.Name);
            minTSDR = (ushort)spPrmSetDefaultValue.ReadNumber<ushort>(MasterPrmComponents.minTsdr.Name);
            maxTSDR = (ushort)spPrmSetDefaultValue.ReadNumber<ushort>(MasterPrmComponents.maxTsdr.Name);
            tQui = (byte)spPrmSetDefaultValue.ReadNumber<byte>(MasterPrmComponents.tQui.Name);
            tSetup = (byte)spPrmSetDefaultValue.ReadNumber<byte>(MasterPrmComponents.tSetup.Name);
            ttr = (uint)spPrmSetDefaultValue.ReadNumber<uint>(MasterPrmComponents.ttr.Name);
            g = (byte)spPrmSetDefaultValue.ReadNumber<byte>(MasterPrmComponents.g.Name);
            hsa = (byte)spPrmSetDefaultValue.ReadNumber<byte>(MasterPrmComponents.hsa.Name);
            maxRetryLimit = (byte)spPrmSetDefaultValue.ReadNumber<byte>(MasterPrmComponents.maxRetryLimit.Name);
            bpFlag = (byte)spPrmSetDefaultValue.ReadNumber<byte>(MasterPrmComponents.bpFlag.Name);
            minSlaveInterval = (ushort)spPrmSetDefaultValue.ReadNumber<ushort>(MasterPrmComponents.minSlaveInterval.Name);
            pollTimeout = (ushort)spPrmSetDefaultValue.ReadNumber<ushort>(MasterPrmComponents.pollTimeout.Name);
            dataControlTime = (ushort)spPrmSetDefaultValue.ReadNumber<ushort>(MasterPrmComponents.dataControlTime.Name);
            // These two values are not taken from the host set; every Load resets them to zero.
            alarmMax = 0;
            maxUserGlobal = 0;
        }
    }
}
