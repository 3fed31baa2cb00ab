/*
 * Keeps a Modbus slave connector's input and output process data as two parameters, IDs 1000 and
 * 2000, each an array of WORDs whose length is the assembly size. When a size changes, the I/O
 * mappings and descriptions of the parameter, each register and each of its 16 bits are captured.
 * The parameter is then removed and rebuilt, and the captured values are copied onto the new one.
 */
using System;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorModbusTCPSlave
{
  internal class IOParameterUtil2
  {
    internal const int inputID = 1000;
    internal const int outputID = 2000;

    internal static void AdjustInputSize(IConnector con, ushort inputSize)
    {
      IParameterSet2 pset = con.HostParameterSet as IParameterSet2;
      IParameter input = pset.GetParameter(inputID);
      if (input == null)
      {
        CreateInputParameter(inputSize, pset);
        return;
      }

      // Bit size divided by 16 gives the current word count. For example, an ARRAY[0..3] OF WORD
      // is 64 bits, so 4, and a requested size of 4 leaves the parameter and its mappings
      // untouched.
      if (input.GetBitSize() / 16 != inputSize)
      {
        // The snapshot is taken before RemoveParameter because it reads the old parameter; the
        // removal frees ID 1000 for the rebuilt parameter.
        RegisterIOMapping mapping = GetRegisterMapping(input);
        pset.RemoveParameter(inputID);
        input = CreateInputParameter(inputSize, pset);
        ApplyMapping(input, pset, mapping);
      }
    }

    internal static void AdjustOutputSize(IConnector con, ushort outputSize)
    {
      IParameterSet2 pset = con.HostParameterSet as IParameterSet2;
      IParameter output = pset.GetParameter(outputID);
      if (output == null)
      {
        CreateOutputParameter(outputSize, pset);
        return;
      }

      // Same word-count check as for the inputs, applied to parameter 2000.
      if (output.GetBitSize() / 16 != outputSize)
      {
        RegisterIOMapping mapping = GetRegisterMapping(output);
        pset.RemoveParameter(outputID);
        output = CreateOutputParameter(outputSize, pset);
        ApplyMapping(output, pset, mapping);
      }
    }

    internal static IParameter CreateInputParameter(ushort inputSize, IParameterSet2 pset)
    {
      IStringRef name = pset.StringTable.CreateStringRef("", "", "Inputs");
      IStringRef description = pset.StringTable.CreateStringRef("", "", "");
      // Array bounds are zero based, so a size of 8 gives "std:ARRAY[0..7] OF WORD".
      string type = string.Format("std:ARRAY[0..{0}] OF WORD", inputSize - 1);
      IParameter param = pset.AddParameter(inputID, name, description, AccessRight.ReadWrite, AccessRight.ReadWrite, ChannelType.Input, type, null);
      ApplyDescription(param, pset.StringTable, Strings.InputsDescription);
      return param;
    }

    internal static IParameter CreateOutputParameter(ushort outputSize, IParameterSet2 pset)
    {
      IStringRef name = pset.StringTable.CreateStringRef("", "", "Outputs");
      IStringRef description = pset.StringTable.CreateStringRef("", "", "");
      string type = string.Format("std:ARRAY[0..{0}] OF WORD", outputSize - 1);
      IParameter param = pset.AddParameter(outputID, name, description, AccessRight.ReadWrite, AccessRight.ReadWrite, ChannelType.Output, type, null);
      ApplyDescription(param, pset.StringTable, Strings.OutputsDescription);
      return param;
    }

    /// <summary>
    /// Only elements implementing IDataElement4 take a description; others are left as they are. A
    /// null or empty text becomes an empty string reference.
    /// </summary>
    private static void ApplyDescription(IDataElement dataElement, IStringTable stringtable, string desc)
    {
      if (dataElement is IDataElement4)
      {
        IDataElement4 element = dataElement as IDataElement4;
        IStringRef descRef = string.IsNullOrEmpty(desc) ? stringtable.CreateStringRef("", "", string.Empty) : stringtable.CreateStringRef("", "", desc);
        element.SetDescription(descRef);
      }
    }

    internal static void ApplyMapping(IParameter ioParam, IParameterSet2 pset, RegisterIOMapping mapping)
    {
      ApplyIOMapping(ioParam, mapping.mapping);
      ApplyDescription(ioParam, pset.StringTable, mapping.desc);

      // Restores only as many registers as both layouts have. Shrinking from 8 to 4 registers
      // keeps the first 4 entries and drops the rest, while growing from 2 to 4 leaves registers 2
      // and 3 as the new parameter created them.
      int count = Math.Min(mapping.registerCount, ioParam.SubElements.Count);
      for (int i = 0; i < count; i++)
      {
        ApplyIOMapping(ioParam.SubElements[i], mapping.registerMapping[i]);
        ApplyDescription(ioParam.SubElements[i], pset.StringTable, mapping.registerDesc[i]);
        // Each register is expected to have 16 bit sub-elements, matching the 16 columns of the
        // arrays in RegisterIOMapping.
        for (int j = 0; j < 16; j++)
        {
          ApplyIOMapping(ioParam.SubElements[i].SubElements[j], mapping.bitMapping[i, j]);
          ApplyDescription(ioParam.SubElements[i].SubElements[j], pset.StringTable, mapping.bitDesc[i, j]);
        }
      }
    }

    /// <summary>
    /// A null mapping leaves the element as created. With automatic IEC addressing, only the first
    /// variable mapping is carried over; otherwise the fixed IEC address is copied.
    /// </summary>
    internal static void ApplyIOMapping(IDataElement dataElement, IIoMapping mapping)
    {
      if (mapping != null)
      {
        dataElement.IoMapping.AutomaticIecAddress = mapping.AutomaticIecAddress;
        if (mapping.AutomaticIecAddress)
        {
          if (mapping.VariableMappings.Count > 0)
          {
            dataElement.IoMapping.VariableMappings.AddMapping(mapping.VariableMappings[0].Variable, mapping.VariableMappings[0].CreateVariable);
          }
        }
        else
        {
          dataElement.IoMapping.IecAddress = mapping.IecAddress;
        }
      }
    }

    /// <summary>
    /// Records the IoMapping and description of the parameter, of each register and of each of its
    /// 16 bits, indexed as [register, bit].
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

      for (int i = 0; i < mapping.registerCount; i++)
      {
        mapping.registerMapping[i] = ioParam.SubElements[i].IoMapping;
        mapping.registerDesc[i] = ioParam.SubElements[i].Description;
        for (int j = 0; j < 16; j++)
        {
          mapping.bitMapping[i, j] = ioParam.SubElements[i].SubElements[j].IoMapping;
          mapping.bitDesc[i, j] = ioParam.SubElements[i].SubElements[j].Description;
        }
      }

      return mapping;
    }
  }

  /// <summary>
  /// Snapshot of one I/O array, with one entry for the whole parameter, one per WORD register and
  /// one per bit (16 columns per register). In ApplyMapping, a null mapping entry keeps the
  /// element's own mapping, while a null description clears it to empty.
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
