/*
 * Reads a slave's parameter data from the host parameter set into a new object, or returns null
 * when the parameter-data structure does not exist. Besides the fixed header values, it takes the
 * user parameter bytes when that nested structure and array exist. It keeps both the current value
 * and the default declared on the parameter; otherwise both stay empty arrays.
 */
using System;

using PELTELOR.ElreVia.DeviceEditorProfibus.Util;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditorProfibus.ModularDevice;

namespace PELTELOR.ElreVia.DeviceEditorProfibus.Data
{
    class SlavePrmData
    {
        public byte stationStatus;
        public byte wdFact1;
        public byte wdFact2;
        public byte minTsdr;
        public ushort identNumber;
        public byte group;

        public static SlavePrmData Load(IConnector con)
        {
            ParameterSetAdapter psa = new ParameterSetAdapter(con.HostParameterSet as IParameterSet2);
            StructParameter psPrmDataDefaultValue = psa.ReadStruct(SlaveParams.SlavePrmData.Id);
            if (psPrmDataDefaultValue.Exists)
            {
                 SlavePrmData value = new SlavePrmData();
                byte[] data = (Byte[])psPrmDataDefaultValue.ReadArray<byte>(SlavePrmDataComponents.identNumber.Name);
                // With fewer than two bytes, identNumber stays zero. Otherwise the first two bytes
                // form it high byte first, e.g. {0x00, 0x0B} gives 11.
                if (data.Length >= 2) 
                    value.identNumber = (ushort)(data[0] * 256 + data[1]);
                value.minTsdr = (byte)psPrmDataDefaultValue.ReadNumber<Byte>(SlavePrmDataComponents.minTsdr.Name);
                value.wdFact1 = (byte)psPrmDataDefaultValue.ReadNumber<Byte>(SlavePrmDataComponents.wdFact1.Name);
                value.wdFact2 = (byte)psPrmDataDefaultValue.ReadNumber<Byte>(SlavePrmDataComponents.wdFact2.Name);
                value.stationStatus = (byte)psPrmDataDefaultValue.ReadNumber<Byte>(SlavePrmDataComponents.stationStatus.Name);
                value.group = (byte)psPrmDataDefaultValue.ReadNumber<Byte>(SlavePrmDataComponents.group.Name);

                StructParameter userPrmDataSP = psPrmDataDefaultValue.ReadStruct(SlavePrmDataComponents.userPrmData.Name);
                if (userPrmDataSP.Exists)
                {
                    ArrayParameter<byte> userParameterDefault = userPrmDataSP.ReadArray<byte>(UsrPrmDataComponents.userParameter.Name);
                    if (userParameterDefault.Exists)
                    {
                        // The explicit conversion takes the array's current value, while the next
                        // line builds a separate array from the parameter's DefaultValue.
                        value.userPrmData = (byte[])userParameterDefault;
                        bool outOfRange;
                        value.defaultUserPrmData = ParamUtil.CreateNumericArray<byte>(userParameterDefault.Parameter.DefaultValue, out outOfRange);
                    }
                }
                return value;
            }
            return null;
        }

        /// <summary>
        /// Empty rather than null, so callers get an array even when no user parameters exist.
        /// </summary>
        public byte[] userPrmData = new byte[0];
        public byte[] defaultUserPrmData = new byte[0];
    }
}
