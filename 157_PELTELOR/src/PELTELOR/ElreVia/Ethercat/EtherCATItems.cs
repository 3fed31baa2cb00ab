using System;
using System.Collections;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Ethercat
{
    /// <summary>Direction of a process data object: RX is written by the master, TX read.</summary>
    public enum PDOTYPE
    {
        RX,
        TX,
        RxPDO = RX,
        TxPDO = TX
    }

    /// <summary>Kinds of pending change kept per object until the current compound action ends.</summary>
    internal enum EndCompoundType
    {
        MasterChange,
        LogicalDeviceChange,
        ModularChange
    }

    /// <summary>A process data object of a slave: its index, assignment and entries.</summary>
    public class PDOITEM
    {
        public PDOTYPE Type;
        public uint uiIndex;
        public string sName = string.Empty;
        /// <summary>Position of the PDO in the slave's configuration (the parameter range it is stored in).</summary>
        public int iConfigIndex;
        /// <summary>Sync manager the PDO is assigned to (-1: none).</summary>
        public int iSm = -1;
        /// <summary>Sync manager the description expects for the PDO's direction.</summary>
        public int iExpectedSm = -1;
        public int iSyncUnit;
        public int iPdoEntryCount;
        public bool bFixed;
        public bool bMandatory;
        public bool bVirtual;
        public bool bNoChannels;
        public bool bDependOnSlot;
        public bool bDependOnSlotGroup;
        public List<PDOITEMENTRY> Entry = new List<PDOITEMENTRY>();
        /// <summary>Indexes of the PDOs that can't be assigned together with this one.</summary>
        public List<uint> Exclude = new List<uint>();

        /// <summary>Takes over all values of the other PDO, with copies of its entries.</summary>
        public void Clone(PDOITEM other)
        {
            Type = other.Type;
            uiIndex = other.uiIndex;
            sName = other.sName;
            iConfigIndex = other.iConfigIndex;
            iSm = other.iSm;
            iExpectedSm = other.iExpectedSm;
            iSyncUnit = other.iSyncUnit;
            iPdoEntryCount = other.iPdoEntryCount;
            bFixed = other.bFixed;
            bMandatory = other.bMandatory;
            bVirtual = other.bVirtual;
            bNoChannels = other.bNoChannels;
            bDependOnSlot = other.bDependOnSlot;
            bDependOnSlotGroup = other.bDependOnSlotGroup;
            Entry = new List<PDOITEMENTRY>();
            foreach (PDOITEMENTRY entry in other.Entry)
                Entry.Add(entry.Clone());
            Exclude = new List<uint>(other.Exclude);
        }

        /// <summary>True where both PDOs have the same index, direction, assignment and entries.</summary>
        public bool IsEqual(PDOITEM other)
        {
            if (other == null || Type != other.Type || uiIndex != other.uiIndex || iSm != other.iSm || Entry.Count != other.Entry.Count)
                return false;
            for (int i = 0; i < Entry.Count; i++)
            {
                if (!Entry[i].IsEqual(other.Entry[i]))
                    return false;
            }
            return true;
        }
    }

    /// <summary>A mapped object of a PDO.</summary>
    public class PDOITEMENTRY
    {
        public uint uiIndex;
        public ushort usSubIndex;
        /// <summary>Size in bits.</summary>
        public uint uiSize;
        /// <summary>Bit offset of the entry in its PDO.</summary>
        public uint uiOffs;
        public string sName = string.Empty;
        public string sDataType = string.Empty;
        /// <summary>The variable the entry is mapped to (empty: none).</summary>
        public string stMappingVariable = string.Empty;
        public bool bDependOnSlot;
        public bool bDependOnSlotGroup;

        public PDOITEMENTRY Clone()
        {
            return (PDOITEMENTRY)MemberwiseClone();
        }

        public bool IsEqual(PDOITEMENTRY other)
        {
            return other != null && uiIndex == other.uiIndex && usSubIndex == other.usSubIndex && uiSize == other.uiSize
                && sName == other.sName && sDataType == other.sDataType;
        }
    }

    /// <summary>A service data object of a slave: an object of its dictionary or a start-up command.</summary>
    public class SDOITEM
    {
        /// <summary>Line of the start-up command (1 based).</summary>
        public uint uiLine;
        public uint uiIndex;
        public ushort usSubIndex;
        /// <summary>Size in bytes.</summary>
        public uint uiSize;
        public uint uiBitSize;
        public uint uiStartBit;
        public uint uiEndBit;
        public string sName = string.Empty;
        public string sValue = string.Empty;
        public string sDefault = string.Empty;
        public string sDataType = string.Empty;
        public string sComment = string.Empty;
        /// <summary>Access flags of the object as the description gives them (e.g. "rw").</summary>
        public string sFlags = string.Empty;
        /// <summary>The state transitions the command is sent in (e.g. "PS").</summary>
        public string sTransition = string.Empty;
        public bool bCompleteAccess;
        public bool bAbortWhenError;
        public bool bJumpLineWhenError;
        public uint uiJumpLine;
        public bool bReadOnly;
        public bool bIsWritable;
        public bool bIsMappable;
        public bool bIsSafetyMapping;
        public bool bIsSercos3;
        public int iSercosChannel;
        public bool bDependsOnSlot;
        public bool bDependsOnSlotGroup;
        /// <summary>Texts of the enumeration values of the object's type (value to text), or null.</summary>
        public Hashtable htEnumTexts;
    }

    /// <summary>Writes the PDO mapping of a modular device to its connector.</summary>
    public class PDOMappingData
    {
        /// <summary>
        /// A modular device's PDOs and their entries are made by its profile (ModularDeviceManager
        /// rebuilds them from it), so its mapping is not kept in the connector's configuration: there
        /// is nothing to write.
        /// </summary>
        public void SaveMappingToConfig(ArrayList PDOItems, PDOITEM item, PELTELOR.ElreVia.DeviceObject.IConnector con)
        {
        }
    }

    /// <summary>An FMMU of a slave as its parameters give it.</summary>
    public class ETCStructMMUChannel
    {
        public uint dwGlobStartAdr;
        public uint uiLength;
        public byte byStartBit;
        public byte byEndBit;
        public byte byLogicalStartBit;
        public uint uiPhysStartAdr;
        /// <summary>1: read (inputs), 2: write (outputs).</summary>
        public byte byAccess;
        public uint dwFlags;
    }

    /// <summary>A sync manager of a slave as its parameters give it.</summary>
    public class ETCStructSyncChannel
    {
        public uint uiPhysStartAdr;
        public uint uiLength;
        public byte byType;
        public byte byFlagCtrl;
        public byte byFlagEvent;
        public byte byFlagTypeDir;
        public byte byVirtual;
    }

    /// <summary>An operation mode of the distributed clocks of a slave (Dc/OpMode of its description).</summary>
    public class DistributedClockItem
    {
        public string stName = string.Empty;
        public string stDescription = string.Empty;
        public bool bDCEnabled;
        public bool bSync0Enabled;
        public bool bSync1Enabled;
        public byte byCyclicUnitControl;
        public int iSync0Factor;
        public int iSync1Factor;
        public bool bSync0FactorSpecified;
        public bool bSync1FactorSpecified;
        public int iCycleTimeSync0Factor;
        public int iCycleTimeSync1Factor;
        public int iShiftTimeSync0;
        public int iShiftTimeSync1;
        public int iShiftTimeSync0Factor;
        public int iShiftTimeSync1Factor;
        public bool bShiftTime0FactorSpecified;
        public bool bShiftTime1FactorSpecified;
        public List<DistributedClockSm> liSm = new List<DistributedClockSm>();
    }

    /// <summary>A sync manager of a distributed clocks operation mode with the PDOs it takes.</summary>
    public class DistributedClockSm
    {
        public int iNumber;
        public List<DistributedClockSmPdo> liSmPdo = new List<DistributedClockSmPdo>();
    }

    /// <summary>A PDO of a distributed clocks sync manager with its oversampling.</summary>
    public class DistributedClockSmPdo
    {
        public int iPdo;
        /// <summary>Oversampling factor: the PDOs iPdo up to iPdo + iPdoOsFac - 1 (-1: iPdo only).</summary>
        public int iPdoOsFac = -1;
        public int iPdoOsMin;
        public int iPdoOsMax;
    }

    /// <summary>A cycle time factor of a sync signal, shown as its text ("x 2", "/ 4").</summary>
    public class IDistributedClockFactor : IComparable<IDistributedClockFactor>
    {
        private readonly int _iFactor;
        private readonly string _stText;

        public IDistributedClockFactor(int iFactor, string stText)
        {
            _iFactor = iFactor;
            _stText = stText;
        }

        public int Factor
        {
            get { return _iFactor; }
        }

        /// <summary>Multipliers first, greatest first, then dividers.</summary>
        public int CompareTo(IDistributedClockFactor other)
        {
            return other._iFactor.CompareTo(_iFactor);
        }

        public override bool Equals(object obj)
        {
            IDistributedClockFactor other = obj as IDistributedClockFactor;
            return other != null && other._iFactor == _iFactor;
        }

        public override int GetHashCode()
        {
            return _iFactor;
        }

        public override string ToString()
        {
            return _stText;
        }
    }

    /// <summary>The command types of a cyclic frame command (logical read, write, read-write).</summary>
    public enum CyclicDataCmdType
    {
        CmdTypeLRD = 10,
        CmdTypeLWR = 11,
        CmdTypeLRW = 12
    }

    /// <summary>A group of module PDOs whose indexes are aligned.</summary>
    public class ModulePdoGroup
    {
        public uint uiAlignment;
        public ushort usRxPdo;
        public ushort usTxPdo;
    }

    /// <summary>The slot increments of a modular slave (Slots element of its description).</summary>
    public class SlotsData
    {
        public uint uiMaxSlotCount;
        public uint uiMaxSlotGroupCount;
        public uint uiSlotPdoIncrement;
        public uint uiSlotGroupPdoIncrement;
        public uint uiSlotIndexIncrement;
        public uint uiSlotGroupIndexIncrement;
    }

    /// <summary>One slot of a modular slave.</summary>
    public class SlotData
    {
        public uint uiMinInstances;
        public uint uiMaxInstances;
        /// <summary>Slot group (0xFFFFFFFF: none).</summary>
        public uint uiSlotGroup = 0xFFFFFFFF;
        public uint uiSlotPdoIncrement;
        public uint uiSlotGroupPdoIncrement;
        public uint uiSlotIndexIncrement;
        public uint uiSlotGroupIndexIncrement;
    }
}
