/*
 * Two helpers write configuration ranges into a CAN object dictionary. Each one first removes
 * every object whose owner marks it as coming from its kind of range, so saving again replaces
 * those objects rather than adding more. IoRangeHelper needs CreatePDOMappings before SaveToOD:
 * the PDO lists start empty, and SaveToOD called first only removes the old I/O range objects.
 * SdoRangeHelper builds its records directly from the parameter ranges. Both keep the dictionary
 * and the range list handed to their constructors by reference.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.DeviceEditorCANbusDevice.ObjectDictionary;
using PELTELOR.ElreVia.DeviceEditorCANbusDevice.OldImplementation;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice
{
    /// <summary>
    /// Writes the I/O ranges into the object dictionary: CreatePDOMappings lays them out into PDOs
    /// (an object index for each range, PDOs of at most 64 bits, inputs and outputs apart);
    /// SaveToOD replaces the objects that earlier ranges made with the ranges' objects and PDOs.
    /// </summary>
    internal class IoRangeHelper
    {
        private readonly CANObjectDictionary _od;
        private readonly List<IORange> _liIoRange;
        /// <summary>
        /// These lists stay empty until CreatePDOMappings runs. The out parameters there replace
        /// both lists on every call, so mappings from earlier calls never pile up.
        /// </summary>
        private ArrayList _arPDOInputs = new ArrayList();
        private ArrayList _arPDOOutputs = new ArrayList();

        public IoRangeHelper(CANObjectDictionary od, List<IORange> liIoRange)
        {
            _od = od;
            _liIoRange = liIoRange;
        }

        public void CreatePDOMappings()
        {
            // A fresh parameter set carries only the I/O ranges; its other settings keep whatever
            // CANSlaveParams starts with.
            CANSlaveParams slaveparams = new CANSlaveParams();
            slaveparams.liIoRange = _liIoRange;
            ConfigHelperSimpleSlave.CreatePDOMapping(false, slaveparams, out _arPDOInputs, out _arPDOOutputs);
        }

        public void SaveToOD()
        {
            // ToList collects the indexes before any removal, so the dictionary is not changed
            // while the query is still enumerating it.
            foreach (uint uiIndex in _od.Where(o => o.Owner == ObjectOwner.IORange).Select(o => o.Index).ToList())
            {
                _od.RemoveObject(uiIndex);
            }
            // Inputs are written before outputs.
            SimpleSlaveODCreator.CreateMapping(_od, _arPDOInputs);
            SimpleSlaveODCreator.CreateMapping(_od, _arPDOOutputs);
        }
    }

    /// <summary>
    /// Writes the SDO parameter ranges into the object dictionary: each range a record at its
    /// index, sub-index 0 its count, then its entries (readable ranges read-only).
    /// </summary>
    internal class SdoRangeHelper
    {
        private readonly CANObjectDictionary _od;
        private readonly List<SDOParameter> _liSdoRange;

        public SdoRangeHelper(CANObjectDictionary od, List<SDOParameter> liSdoRange)
        {
            _od = od;
            _liSdoRange = liSdoRange;
        }

        public void SaveToOD()
        {
            foreach (uint uiIndex in _od.Where(o => o.Owner == ObjectOwner.SDORange).Select(o => o.Index).ToList())
            {
                _od.RemoveObject(uiIndex);
            }
            foreach (SDOParameter range in _liSdoRange)
            {
                // A readable range gives read-only entries with channel type Output. Any other
                // access type gives read-write entries with channel type Input.
                bool bReadable = range.accessType == SDOAccessType.Readable;
                IODStructuredObject structObj = _od.AddStructuredObject(range.stRangeName, range.uiIndex, ObjectTypes.RECORD, ObjectOwner.SDORange);
                IODSimpleObject subObj = structObj.SubObjectList.AddSubObject(0, "Number of Entries", ObjectTypes.VAR, DataTypes.UNSIGNED8, AccessTypes.ACCESS_RO);
                subObj.DefaultValue = EDSHelper.ConvertStringAsHex((uint)range.nCount, 2);
                DataTypes dataType;
                ulong ulMinimum, ulMaximum;
                SimpleSlaveODCreator.GetDataType(range.stDatatype, out dataType, out ulMinimum, out ulMaximum);
                // Entries take subindexes 1 to nCount, after the count at 0. A count of 0 leaves
                // only sub-index 0. AddSubObject throws at subindex 255, so a count above 254
                // stops partway.
                for (int i = 0; i < range.nCount; i++)
                {
                    subObj = structObj.SubObjectList.AddSubObject((uint)(i + 1), range.stRangeName + "_" + (i + 1), ObjectTypes.VAR, dataType,
                        bReadable ? AccessTypes.ACCESS_RO : AccessTypes.ACCESS_RW);
                    subObj.IoChannelDescription.IOChannelType = bReadable ? ChannelType.Output : ChannelType.Input;
                    subObj.IoChannelDescription.stName = subObj.ParameterName;
                    // For an entry with Index 0x2100 and subindex 5 this gives "16#2100sub005":
                    // the index in hex without padding, the subindex padded to three digits.
                    subObj.IoChannelDescription.stDescription = "16#" + subObj.Index.ToString("X") + "sub" + subObj.SubIndex.ToString().PadLeft(3, '0');
                    subObj.IoChannelDescription.stDataType = "std:" + range.stDatatype;
                    IoChannelSection section = new IoChannelSection();
                    // All entries of one range share a section named after the range's index, with
                    // the prefix chosen by whether the range is readable.
                    section.Name = (bReadable ? "SDORead 16#" : "SDOWrite 16#") + range.uiIndex.ToString("X");
                    subObj.IoChannelDescription.Section = section;
                }
            }
        }
    }
}
