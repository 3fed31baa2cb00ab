using System;
using System.Collections.Generic;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.Ethercat
{
    /// <summary>A message about an EtherCAT device (the object and position it refers to, in the primary project).</summary>
    public class EtherCATMessage : IMessage
    {
        private readonly string _stText;
        private readonly Severity _severity;
        private readonly Guid _objectGuid;
        private readonly long _lPosition;

        public EtherCATMessage(string stText, Severity severity, Guid objectGuid, long lPosition)
        {
            _stText = stText ?? string.Empty;
            _severity = severity;
            _objectGuid = objectGuid;
            _lPosition = lPosition;
        }

        public string Text
        {
            get { return _stText; }
        }

        public Severity Severity
        {
            get { return _severity; }
        }

        public int ProjectHandle
        {
            get
            {
                IProject project = SystemInstances.Engine.Projects.PrimaryProject;
                return (_objectGuid == Guid.Empty || project == null) ? -1 : project.Handle;
            }
        }

        public Guid ObjectGuid
        {
            get { return _objectGuid; }
        }

        public long Position
        {
            get { return _lPosition; }
        }

        public short Length
        {
            get { return 0; }
        }
    }

    /// <summary>The message category of the EtherCAT configuration.</summary>
    [TypeGuid("{3B0F8F20-6C3E-4E0B-8F7E-5A9D2C6E1B71}")]
    public class EtherCATMessageCategory : IMessageCategory
    {
        public static readonly IMessageCategory Instance = new EtherCATMessageCategory();

        public string Text
        {
            get { return Strings.EtherCATMessageCategory; }
        }
    }

    /// <summary>The message category of the import of EtherCAT descriptions (ESI files).</summary>
    [TypeGuid("{9E2C4D71-0A5B-4C3F-B8E6-1D7F3A2B5C94}")]
    public class ESIMessageCategory : IMessageCategory
    {
        public static readonly IMessageCategory Instance = new ESIMessageCategory();

        public string Text
        {
            get { return Strings.ESIMessageCategory; }
        }
    }

    /// <summary>Finds or makes parameter sections by name.</summary>
    public static class SectionHelper
    {
        /// <summary>
        /// The section of that name among the top-level sections (subsection null) or the direct
        /// subsections of subsection; made where there is none. Null where none is found and the
        /// parameter set has no string table to make one with.
        /// </summary>
        public static IParameterSection2 GetOrCreateSection(IParameterSet2 param, IParameterSection2 subsection, string stName)
        {
            IParameterSection2[] sections = subsection == null
                ? Array.ConvertAll(param.GetTopLevelSections(), s => (IParameterSection2)s)
                : subsection.SubSections;
            foreach (IParameterSection2 section in sections)
            {
                if (section.Name == stName)
                    return section;
            }
            if (param.StringTable == null)
                return null;
            IStringTable stringTable = param.StringTable;
            if (subsection == null)
                return (IParameterSection2)param.AddParameterSection(stringTable.CreateStringRef("", "", stName), stringTable.CreateStringRef("", "", stName), -1);
            return subsection.AddSubSection(stringTable.CreateStringRef("", "", stName), stringTable.CreateStringRef("", "", stName), -1);
        }
    }

    /// <summary>The CANopen data type codes of dictionary objects (CiA 301).</summary>
    public enum CanDataType
    {
        BOOL = 0x01,
        INTEGER8 = 0x02,
        INTEGER16 = 0x03,
        INTEGER32 = 0x04,
        UNSIGNED8 = 0x05,
        UNSIGNED16 = 0x06,
        UNSIGNED32 = 0x07,
        REAL32 = 0x08
    }

    /// <summary>The access bits of an FMMU.</summary>
    [Flags]
    public enum MMUAccessFlags : byte
    {
        READ = 0x01,
        WRITE = 0x02
    }

    /// <summary>A copy of FSoE process data between two process images (instance, byte offset, length).</summary>
    public class CopyFSoEData
    {
        public uint uiSrcInstance;
        public uint uiDstInstance;
        public uint uiSrcOffset;
        public uint uiDstOffset;
        public uint uiByteLength;
    }

    /// <summary>A Sercos IDN with its parameter set (IDN bit 12 to 14) and number (bits 0 to 11).</summary>
    public class IDN
    {
        public ushort Bin;

        public ushort usParamSet
        {
            get { return (ushort)((Bin >> 12) & 0x7); }
        }

        public ushort uiIDN
        {
            get { return (ushort)(Bin & 0xFFF); }
        }
    }

    /// <summary>Which options the master and slave pages show.</summary>
    public static class EtherCATAdaption
    {
        public static bool AutoRestartSlavesVisible = true;
        public static bool MessagePerTaskVisible = true;
        public static bool SlaveOptionalVisible = true;
        public static bool SlaveDCCyclicControlVisible = true;
        /// <summary>Whether the network description counts the fill bits between the variables.</summary>
        public static bool IncludeFillBitsInENI = false;
    }

    /// <summary>The device categories of the descriptions that the converter makes.</summary>
    internal static class Category
    {
        internal const int module = (int)ETCConstants.MODULE_TYPE;
    }

    /// <summary>
    /// Reads the FMMUs of a slave from its connector: the count at ETC_FMMUPARAADR, the FMMUs at
    /// ETC_FMMUPARAADR + 1 and following, each with its length, start address, access and bits.
    /// </summary>
    public static class FMMU
    {
        public static int GetNumberofFMMUs(IConnector conn)
        {
            int iCount = 0;
            if (conn != null && conn.HostParameterSet.Contains(ETCConstants.ETC_FMMUPARAADR))
                int.TryParse(conn.HostParameterSet.GetParameter(ETCConstants.ETC_FMMUPARAADR).Value, out iCount);
            return iCount;
        }

        /// <summary>Writes length, start and end bit of the FMMU (0 based) back to its parameter.</summary>
        public static void EditFMMUInDevice(ETCStructMMUChannel mmu, int nFmmu, IConnector conn)
        {
            if (conn == null || !conn.HostParameterSet.Contains(ETCConstants.ETC_FMMUPARAADR + nFmmu + 1))
                return;
            IParameter parameter = conn.HostParameterSet.GetParameter(ETCConstants.ETC_FMMUPARAADR + nFmmu + 1);
            parameter.SubElements[ETCConstants.ETC_PARAMETER_MMU_LENGTH].Value = mmu.uiLength.ToString();
            parameter.SubElements[ETCConstants.ETC_PARAMETER_MMU_STARTBIT].Value = mmu.byStartBit.ToString();
            parameter.SubElements[ETCConstants.ETC_PARAMETER_MMU_ENDBIT].Value = mmu.byEndBit.ToString();
        }

        public static ETCStructMMUChannel[] GetFMMUsFromDevice(IConnector conn)
        {
            IConverterFromIEC converter = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
            List<ETCStructMMUChannel> fmmus = new List<ETCStructMMUChannel>();
            int iCount = GetNumberofFMMUs(conn);
            for (int i = 1; i <= iCount; i++)
            {
                if (!conn.HostParameterSet.Contains(ETCConstants.ETC_FMMUPARAADR + i))
                    continue;
                IParameter parameter = conn.HostParameterSet.GetParameter(ETCConstants.ETC_FMMUPARAADR + i);
                ETCStructMMUChannel mmu = new ETCStructMMUChannel();
                ConvertHelper.ConvertToUInt32(converter, parameter.SubElements[ETCConstants.ETC_PARAMETER_MMU_LENGTH].Value, out mmu.uiLength);
                ConvertHelper.ConvertToUInt32(converter, parameter.SubElements[ETCConstants.ETC_PARAMETER_MMU_PHYSSTARTADR].Value, out mmu.uiPhysStartAdr);
                ConvertHelper.ConvertToByte(converter, parameter.SubElements[ETCConstants.ETC_PARAMETER_MMU_ACCESS].Value, out mmu.byAccess);
                ConvertHelper.ConvertToByte(converter, parameter.SubElements[ETCConstants.ETC_PARAMETER_MMU_STARTBIT].Value, out mmu.byStartBit);
                ConvertHelper.ConvertToByte(converter, parameter.SubElements[ETCConstants.ETC_PARAMETER_MMU_ENDBIT].Value, out mmu.byEndBit);
                if (parameter.SubElements.Contains(ETCConstants.ETC_PARAMETER_MMU_FLAGS))
                    ConvertHelper.ConvertToUInt32(converter, parameter.SubElements[ETCConstants.ETC_PARAMETER_MMU_FLAGS].Value, out mmu.dwFlags);
                fmmus.Add(mmu);
            }
            return fmmus.ToArray();
        }
    }

    /// <summary>
    /// Reads the sync managers of a slave from its connector: the count at ETC_SYNCMANPARAADR, the sync
    /// managers at ETC_SYNCMANPARAADR + 1 and following.
    /// </summary>
    public static class SyncManager
    {
        public static int GetNumberofSyncManagers(IConnector conn)
        {
            int iCount = 0;
            if (conn != null && conn.HostParameterSet.Contains(ETCConstants.ETC_SYNCMANPARAADR))
                int.TryParse(conn.HostParameterSet.GetParameter(ETCConstants.ETC_SYNCMANPARAADR).Value, out iCount);
            return iCount;
        }

        public static ETCStructSyncChannel[] GetSyncManagersFromDevice(IConnector conn)
        {
            IConverterFromIEC converter = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
            List<ETCStructSyncChannel> syncs = new List<ETCStructSyncChannel>();
            int iCount = GetNumberofSyncManagers(conn);
            for (int i = 1; i <= iCount; i++)
            {
                if (!conn.HostParameterSet.Contains(ETCConstants.ETC_SYNCMANPARAADR + i))
                    continue;
                IParameter parameter = conn.HostParameterSet.GetParameter(ETCConstants.ETC_SYNCMANPARAADR + i);
                ETCStructSyncChannel sm = new ETCStructSyncChannel();
                ConvertHelper.ConvertToUInt32(converter, parameter.SubElements[ETCConstants.ETC_PARAMETER_SYNC_PHYSADDR].Value, out sm.uiPhysStartAdr);
                ConvertHelper.ConvertToUInt32(converter, parameter.SubElements[ETCConstants.ETC_PARAMETER_SYNC_LENGTH].Value, out sm.uiLength);
                ConvertHelper.ConvertToByte(converter, parameter.SubElements[ETCConstants.ETC_PARAMETER_SYNC_TYPE].Value, out sm.byType);
                ConvertHelper.ConvertToByte(converter, parameter.SubElements[ETCConstants.ETC_PARAMETER_SYNC_FLAGCTRL].Value, out sm.byFlagCtrl);
                syncs.Add(sm);
            }
            return syncs.ToArray();
        }
    }
}
