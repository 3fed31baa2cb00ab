/*
 * Keeps a connector's input and output I/O parameters, each an array of 16-bit WORD registers at a
 * fixed ID, at a requested register count. When the count changes, the mapping and descriptions of
 * the array, of each register and of each of its 16 bits are captured into a RegisterIOMapping.
 * The parameter is then removed and recreated with the new array type, and the captured values are
 * put back on the registers present in both sizes. ModbusSerialDeviceUpdate reuses the create and
 * apply steps.
 */
using PELTELOR.ElreVia.DeviceObject;


namespace PELTELOR.ElreVia.DeviceEditorModbusSerialSlave
{
    internal class IOParameterUtil2
    {
        /// <summary>
        /// Fixed IDs of the input and output arrays in the host parameter set.
        /// </summary>
        internal const int inputID = 1000;
        internal const int outputID = 2000;

        /// <summary>
        /// A missing parameter is created fresh with nothing to restore; an existing one whose size
        /// already matches is left untouched.
        /// </summary>
        internal static void AdjustInputSize(IConnector con, ushort inputSize)
        {
            IParameterSet2 pset = (IParameterSet2)con.HostParameterSet;
            IParameter ioParam = pset.GetParameter(inputID);
            if (ioParam == null)
            {
                CreateInputParameter(inputSize, pset);
            }
            else if (ioParam.GetBitSize() / 16 != inputSize)
            {
                // GetBitSize()/16 is the current register count, so 160 bits means 10 WORDs. The
                // snapshot must be taken before removal, since it reads the old parameter, and
                // removal must precede creation because both use the same ID.
                RegisterIOMapping mapping = GetRegisterMapping(ioParam);
                pset.RemoveParameter(inputID);
                ioParam = CreateInputParameter(inputSize, pset);
                ApplyMapping(ioParam, pset, mapping);
            }
        }

        /// <summary>
        /// Same steps as AdjustInputSize, applied to the output array.
        /// </summary>
        internal static void AdjustOutputSize(IConnector con, ushort outputSize)
        {
            IParameterSet2 pset = (IParameterSet2)con.HostParameterSet;
            IParameter ioParam = pset.GetParameter(outputID);
            if (ioParam == null)
            {
                CreateOutputParameter(outputSize, pset);
            }
            else if (ioParam.GetBitSize() / 16 != outputSize)
            {
                RegisterIOMapping mapping = GetRegisterMapping(ioParam);
                pset.RemoveParameter(outputID);
                ioParam = CreateOutputParameter(outputSize, pset);
                ApplyMapping(ioParam, pset, mapping);
            }
        }

        internal static IParameter CreateInputParameter(ushort inputSize, IParameterSet2 pset)
        {
            IStringRef name = pset.StringTable.CreateStringRef("", "", "Inputs");
            IStringRef desc = pset.StringTable.CreateStringRef("", "", "");
            // Bounds run 0..size-1, so inputSize 4 gives std:ARRAY[0..3] OF WORD.
            string typeInfo = string.Format("std:ARRAY[0..{0}] OF WORD", inputSize - 1);
            IParameter ioParam = pset.AddParameter(inputID, name, desc, AccessRight.Read | AccessRight.Write, AccessRight.Read | AccessRight.Write, ChannelType.Input, typeInfo, null);
            ApplyDescription(ioParam, pset.StringTable, Strings.InputsDescription);
            return ioParam;
        }

        internal static IParameter CreateOutputParameter(ushort outputSize, IParameterSet2 pset)
        {
            IStringRef name = pset.StringTable.CreateStringRef("", "", "Outputs");
            IStringRef desc = pset.StringTable.CreateStringRef("", "", "");
            string typeInfo = string.Format("std:ARRAY[0..{0}] OF WORD", outputSize - 1);
            IParameter ioParam = pset.AddParameter(outputID, name, desc, AccessRight.Read | AccessRight.Write, AccessRight.Read | AccessRight.Write, ChannelType.Output, typeInfo, null);
            ApplyDescription(ioParam, pset.StringTable, Strings.OutputsDescription);
            return ioParam;
        }


        private static void ApplyDescription(IDataElement dataElement, IStringTable stringtable, string desc)
        {
            // Elements without IDataElement4 keep their description; a null or empty text is
            // stored as an empty string.
            if (dataElement is IDataElement4)
            {
                IDataElement4 de = dataElement as IDataElement4;
                IStringRef descRef = string.IsNullOrEmpty(desc) ? stringtable.CreateStringRef("", "", string.Empty) : stringtable.CreateStringRef("", "", desc);
                de.SetDescription(descRef);
            }
        }
        internal static void ApplyMapping(IParameter ioParam, IParameterSet2 pset, RegisterIOMapping mapping)
        {
            ApplyIOMapping(ioParam, mapping.mapping);
            ApplyDescription(ioParam, pset.StringTable, mapping.desc);
            // Only registers present in both arrays are restored. Shrinking from 8 to 5 restores
            // registers 0..4, while growing from 3 to 5 leaves registers 3 and 4 as created. Each
            // register is expected to have 16 bit sub-elements.
            int regCount = mapping.registerCount < ioParam.SubElements.Count ? mapping.registerCount : ioParam.SubElements.Count;
            for (int nreg = 0; nreg < regCount; nreg++)
            {
                ApplyIOMapping(ioParam.SubElements[nreg], mapping.registerMapping[nreg]);
                ApplyDescription(ioParam.SubElements[nreg], pset.StringTable, mapping.registerDesc[nreg]);
                for (int nbit = 0; nbit < 16; nbit++)
                {
                    ApplyIOMapping(ioParam.SubElements[nreg].SubElements[nbit], mapping.bitMapping[nreg, nbit]);
                    ApplyDescription(ioParam.SubElements[nreg].SubElements[nbit], pset.StringTable, mapping.bitDesc[nreg, nbit]);
                }
            }
        }

        internal static void ApplyIOMapping(IDataElement dataElement, IIoMapping mapping)
        {
            // A null mapping leaves the element as created, which is how gaps in a snapshot are
            // skipped.
            if (mapping != null)
            {
                dataElement.IoMapping.AutomaticIecAddress = mapping.AutomaticIecAddress;
                // With an automatic address only the first variable mapping is carried over;
                // otherwise the fixed IEC address is copied.
                if (mapping.AutomaticIecAddress)
                {
                    if (mapping.VariableMappings.Count > 0)
                        dataElement.IoMapping.VariableMappings.AddMapping(mapping.VariableMappings[0].Variable, mapping.VariableMappings[0].CreateVariable);
                }
                else
                {
                    dataElement.IoMapping.IecAddress = mapping.IecAddress;
                }
            }
        }

        /// <summary>
        /// Captures values indexed [register, bit], in the layout ApplyMapping reads back.
        /// </summary>
        private static RegisterIOMapping GetRegisterMapping(IParameter ioParam)
        {
            RegisterIOMapping mapping = new RegisterIOMapping();
            mapping.mapping = ioParam.IoMapping;
            mapping.registerCount = ioParam.SubElements.Count;
            mapping.registerMapping = new IIoMapping[mapping.registerCount];
            mapping.bitMapping = new IIoMapping[mapping.registerCount, 16];
            mapping.desc = ioParam.Description;
            mapping.registerDesc = new string[mapping.registerCount];
            mapping.bitDesc = new string[mapping.registerCount, 16];

            for (int nreg = 0; nreg < mapping.registerCount; nreg++)
            {
                mapping.registerMapping[nreg] = ioParam.SubElements[nreg].IoMapping;
                mapping.registerDesc[nreg] = ioParam.SubElements[nreg].Description;
                for (int nbit = 0; nbit < 16; nbit++)
                {
                    mapping.bitMapping[nreg, nbit] = ioParam.SubElements[nreg].SubElements[nbit].IoMapping;
                    mapping.bitDesc[nreg, nbit] = ioParam.SubElements[nreg].SubElements[nbit].Description;
                }
            }

            return mapping;
        }
    }

    /// <summary>
    /// The arrays have registerCount rows; bitMapping and bitDesc have 16 columns, one per bit.
    /// </summary>
    internal class RegisterIOMapping
    {
        internal int registerCount;
        internal IIoMapping mapping;
        internal IIoMapping[] registerMapping;
        internal IIoMapping[,] bitMapping;

        internal string desc;
        internal string[] registerDesc;
        internal string[,] bitDesc;
    }


}
