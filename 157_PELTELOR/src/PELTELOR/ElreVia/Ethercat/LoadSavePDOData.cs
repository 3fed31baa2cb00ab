/*
 * Keeps a list of PDOITEM objects in step with the PDO parameters that an EtherCAT connector
 * stores in its host parameter set. LoadDataFromConfig reads every RX and then every TX PDO, with
 * its excludes and entries, into the list through AddData. AddPDOItem, EditPDOItem and the delete
 * methods write changes back through AddConfigData, UpdateExcludes or DeleteExcludes, and
 * AddAndUpdateEntries. After entries change, SaveMappingToConfig rebuilds the I/O channel
 * parameters of one direction and recalculates sync manager and FMMU lengths from the summed entry
 * sizes. Each PDO sits at a base key from its type plus config index times ETX_RXPDO_INCREMENT,
 * with excludes at base + 1, entries from base + 2 and matching info parameters under the
 * INFOENTRIES keys.
 */
using System;
using System.Collections;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Ethercat.ModularDevice;

namespace PELTELOR.ElreVia.Ethercat
{
	/// <summary>
	/// Has no fields: every method works only on the PDOItems list and connector it is given, so
	/// one instance can serve any connector.
	/// </summary>
	public class LoadSavePDOData
	{
		/// <summary>
		/// Bare IEC type names used to build parameter type strings; StdTypes adds the "std:"
		/// prefix to them.
		/// </summary>
		internal abstract class BaseTypes
		{
			public static readonly string UInt = "UINT";
			public static readonly string Array = "ARRAY";

			protected BaseTypes() { }
		}

		/// <summary>
		/// Type strings with the "std:" prefix in the form AddParameter takes, e.g. UInt is
		/// "std:UINT".
		/// </summary>
		internal abstract class StdTypes
		{
			private static readonly string PREFIX_STD = "std:";

			/// <summary>
			/// PREFIX_STD must stay declared above these fields: static fields initialize in
			/// textual order, and if it came later it would still be null here, giving plain "UINT"
			/// and "ARRAY".
			/// </summary>
			public static readonly string UInt = StdTypes.PREFIX_STD + BaseTypes.UInt;
			public static readonly string Array = StdTypes.PREFIX_STD + BaseTypes.Array;

			/// <summary>
			/// Builds an array type over indices 0 to nLength - 1, prefixing only the ARRAY
			/// keyword. Example: BuildArrayType("UINT", 3) gives "std:ARRAY[0..2] OF UINT". A
			/// length of 0 passes the check and gives the range [0..-1].
			/// </summary>
			public static string BuildArrayType(string stBaseType, int nLength)
			{
				if (nLength < 0)
					throw new ArgumentOutOfRangeException("nLength", nLength, "Length has to be >= 0");

				return String.Format( "{0}[0..{1}] OF {2}", Array, nLength - 1, stBaseType );
			}
			
			protected StdTypes() { }
		}
		
		/// <summary>
		/// Looks up a sub-element of father by identifier. It returns null both when father has no
		/// sub-elements and when the lookup throws, so a caller cannot tell an unknown identifier
		/// from an element-less father; only a null father raises an exception.
		/// </summary>
		public IDataElement GetComponent(IDataElement father, string identifier)
        {
			if (father == null) {
				throw new ArgumentNullException("father");
			}
			if (father.HasSubElements) {
                try
                {
				    return father.SubElements[identifier];
                }
                catch
                {
                }
			}
			return null;
		}

        /// <summary>
        /// Builds one PDOITEM from PDOParams and from the connector keys derived from lId (exclude
        /// list at lId + 1, entries from lId + 2) and lInfoID (entry names and types from lInfoID +
        /// 2), then appends it to PDOItems. The whole body sits in a catch-all, so an item whose
        /// values do not convert, fall outside 0..0xFFFF or lack a sub-element is left out without
        /// any report. iIndex becomes iConfigIndex and is not adjusted when an item is dropped.
        /// </summary>
        private void AddData(ArrayList PDOItems, IParameter PDOParams, PDOTYPE type, IConnector con, int iIndex, long lId, long lInfoID)
        {
            if (con == null)
            {
                return;
            }
            try
            {
                PDOITEM item = new PDOITEM();
                uint iNumberOfExcludes = 0;
                uint iNumberOfEntries = 0;
                // TryParse leaves 0 on unreadable text, so a bad exclude count means no exclude
                // words are split out and a bad entry count means no entries are read.
                uint.TryParse(PDOParams.SubElements[ETCConstants.ETC_PARAMETER_PDO_NUMBEROFEXCLUDES].Value, out iNumberOfExcludes);
                uint.TryParse(PDOParams.SubElements[ETCConstants.ETC_PARAMETER_PDO_NUMBEROFENTRIES].Value, out iNumberOfEntries);
                IConverterFromIEC conv = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
                item.iPdoEntryCount = (int)iNumberOfEntries;
                item.Type = type;
                item.iConfigIndex = iIndex;
                // AddConfigData writes the index with the hexadecimal IEC converter, so it is read
                // back through the IEC converter rather than with a plain parse.
                string stValue = PDOParams.SubElements[ETCConstants.ETC_PARAMETER_PDO_INDEX].Value;
                object parsedValue = null;
                TypeClass typeClass = default(TypeClass);
                conv.GetInteger(stValue, ref parsedValue, ref typeClass);
                // Convert.ToUInt64 throws for a negative value, which the catch-all turns into a
                // dropped item just like an index above 0xFFFF.
                ulong uiValue = Convert.ToUInt64(parsedValue); 
                if ((uiValue < 0x0000) || (uiValue > 0xffff))
                {
                    throw new FormatException();
                }
                item.uiIndex = (uint)uiValue;

                item.sName = PDOParams.SubElements[ETCConstants.ETC_PARAMETER_PDO_NAME].Value;
                // Names are stored wrapped in single quotes by AddConfigData; every quote is
                // stripped here, including any inside the name itself.
                item.sName = item.sName.Replace("'","");

                stValue = PDOParams.SubElements[ETCConstants.ETC_PARAMETER_PDO_FIXED].Value;
                // Boolean.TryParse sets false on text it cannot read, so a malformed flag loads as
                // false.
                Boolean.TryParse(stValue, out item.bFixed);

                stValue = PDOParams.SubElements[ETCConstants.ETC_PARAMETER_PDO_MANDATORY].Value;
                Boolean.TryParse(stValue, out item.bMandatory);

                stValue = PDOParams.SubElements[ETCConstants.ETC_PARAMETER_PDO_VIRTUAL].Value;
                Boolean.TryParse(stValue, out item.bVirtual);

                stValue = PDOParams.SubElements[ETCConstants.ETC_PARAMETER_PDO_SM].Value;
                // An unreadable SM value leaves iSm at 0, so the PDO then counts as assigned to
                // the first sync manager.
                Int32.TryParse(stValue, out item.iSm);

                // iExpectedSm starts from the SM default value; SetExcpectedSyncMan refines it
                // later, and the FMMU code in SaveMappingToConfig sums PDO sizes by it.
                stValue = PDOParams.SubElements[ETCConstants.ETC_PARAMETER_PDO_SM].DefaultValue;
                Int32.TryParse(stValue, out item.iExpectedSm);

                stValue = PDOParams.SubElements[ETCConstants.ETC_PARAMETER_PDO_SU].Value;
                Int32.TryParse(stValue, out item.iSyncUnit);

                // A missing sub-element counts as true, while one that is present but unreadable
                // counts as false through TryParse.
                if (PDOParams.SubElements.Contains(ETCConstants.ETC_PARAMETER_PDO_DEPENDONSLOT))
                    Boolean.TryParse(PDOParams.SubElements[ETCConstants.ETC_PARAMETER_PDO_DEPENDONSLOT].Value, out item.bDependOnSlot);
                else
                    item.bDependOnSlot = true;//by default

                if (PDOParams.SubElements.Contains(ETCConstants.ETC_PARAMETER_PDO_DEPENDONSLOTGROUP))
                    Boolean.TryParse(PDOParams.SubElements[ETCConstants.ETC_PARAMETER_PDO_DEPENDONSLOTGROUP].Value, out item.bDependOnSlotGroup);
                else
                    item.bDependOnSlotGroup = true;//by default

                // The exclude list sits at the key right after the PDO parameter; UpdateExcludes
                // writes it either as one value or as a bracketed, comma-separated list.
                if (con.HostParameterSet.Contains(lId + 1))
                {
                    IParameter excludeParam = con.HostParameterSet.GetParameter(lId + 1);
                    string excludes = excludeParam.Value;
                    char[] stringSeparators = " ,".ToCharArray();
                    string[] words =null;
                    excludes = excludes.Replace("[","");
                    excludes = excludes.Replace("]","");
                    // Split is capped at the stored exclude count: a count of 0 yields no words
                    // even when the parameter exists, and with a count of n the nth word keeps the
                    // rest of the text. Example: "1,2,3" with a count of 2 gives "1" and "2,3".
                    words = excludes.Split(stringSeparators, (int)iNumberOfExcludes);
                    foreach (string word in words)
                    {
                        // Each word goes through the same IEC integer conversion and 0..0xFFFF
                        // check as the PDO index, so one bad word drops the whole item.
                        conv.GetInteger(word, ref parsedValue, ref typeClass);
                        uiValue = Convert.ToUInt64(parsedValue); 
                        if ((uiValue < 0x0000) || (uiValue > 0xffff))
                        {
                            throw new FormatException();
                        }
                        item.Exclude.Add((uint)uiValue);
                    }
                }
                
                // iIndexCount is the key offset of the current entry, which differs from i once
                // the 0xFE skip below has fired.
                Int32 iIndexCount = 0;
                for (int i = 0; i < iNumberOfEntries; i++)
                {
                    // Offsets within one 0x10000 block stop at 0xFD, so keys reach at most base +
                    // 0xFF; on reaching 0xFE the offset jumps to the start of the next block.
                    // Example: after 254 entries iIndexCount is 0xFE and becomes 0x10000, so entry
                    // 255 is read from lId + 2 + 0x10000. AddAndUpdateEntries applies the same
                    // rule when writing.
                    if ((iIndexCount & 0xffff) == 0xfe)
                        iIndexCount = (iIndexCount & 0xffff00) + 0x10000;
                    PDOITEMENTRY entry = new PDOITEMENTRY();
                    // The info parameter supplies name and data type; if it is missing the entry
                    // keeps its default name and type but is still added when the entry parameter
                    // exists.
                    IParameter Parameter = con.HostParameterSet.GetParameter(lInfoID + 2 + iIndexCount);
                    if (Parameter != null)
                    {
                        entry.sName = Parameter.SubElements[ETCConstants.ETC_PARAMETER_ENTRY_NAME].Value;
                        entry.sName = entry.sName.Replace("'","");
                        entry.sDataType = Parameter.SubElements[ETCConstants.ETC_PARAMETER_ENTRY_DATATYPE].Value;
                        entry.sDataType = entry.sDataType.Replace("'", "");
                    }
                    // The entry parameter supplies index, subindex, size and slot flags. The entry
                    // joins item.Entry only when this parameter exists, so Entry.Count can end
                    // below iPdoEntryCount while the key offset still advances.
                    Parameter = con.HostParameterSet.GetParameter(lId + 2 + iIndexCount);
                    if (Parameter != null)
                    {
                        if (Parameter.SubElements.Contains(ETCConstants.ETC_PARAMETER_ENTRY_INDEX))
                        {
                            stValue = Parameter.SubElements[ETCConstants.ETC_PARAMETER_ENTRY_INDEX].Value;
                            conv.GetInteger(stValue, ref parsedValue, ref typeClass);
                            uiValue = Convert.ToUInt64(parsedValue); 
                            if ((uiValue < 0x0000) || (uiValue > 0xffff))
                            {
                                throw new FormatException();
                            }
                            entry.uiIndex = (uint)uiValue;
                        }
                        if (Parameter.SubElements.Contains(ETCConstants.ETC_PARAMETER_ENTRY_SUBINDEX))
                        {
                            stValue = Parameter.SubElements[ETCConstants.ETC_PARAMETER_ENTRY_SUBINDEX].Value;
                            // An empty subindex leaves usSubIndex at its default instead of
                            // failing the item.
                            if (!string.IsNullOrEmpty(stValue))
                            {
                                conv.GetInteger(stValue, ref parsedValue, ref typeClass);
                                uiValue = Convert.ToUInt64(parsedValue); 
                                if ((uiValue < 0x0000) || (uiValue > 0xffff))
                                {
                                    throw new FormatException();
                                }
                                entry.usSubIndex =(ushort)uiValue;
                            }
                        }
                        if (Parameter.SubElements.Contains(ETCConstants.ETC_PARAMETER_ENTRY_SIZE))
                        {
                            stValue = Parameter.SubElements[ETCConstants.ETC_PARAMETER_ENTRY_SIZE].Value;
                            conv.GetInteger(stValue, ref parsedValue, ref typeClass);
                            uiValue = Convert.ToUInt64(parsedValue); 
                            if ((uiValue < 0x0000) || (uiValue > 0xffff))
                            {
                                throw new FormatException();
                            }
                            // uiSize is in bits: PDOSize sums it, and the sync manager and FMMU
                            // code round the sums up to bytes.
                            entry.uiSize = (uint)uiValue;
                        }
                        if (Parameter.SubElements.Contains(ETCConstants.ETC_PARAMETER_ENTRY_DEPENDONSLOT))
                            Boolean.TryParse(Parameter.SubElements[ETCConstants.ETC_PARAMETER_ENTRY_DEPENDONSLOT].Value, out entry.bDependOnSlot);
                        else
                            entry.bDependOnSlot = true;//by default

                        if (Parameter.SubElements.Contains(ETCConstants.ETC_PARAMETER_ENTRY_DEPENDONSLOTGROUP))
                            Boolean.TryParse(Parameter.SubElements[ETCConstants.ETC_PARAMETER_ENTRY_DEPENDONSLOTGROUP].Value, out entry.bDependOnSlotGroup);
                        else
                            entry.bDependOnSlotGroup = true;//by default

                        // Only PDOs on a sync manager and not flagged bNoChannels own I/O
                        // channels, the same filter SaveMappingToConfig uses, so only they look up
                        // a mapped variable.
                        if(item.Type == PDOTYPE.RX &&
                           item.iSm >= 0 &&
                           !item.bNoChannels){
                            int iVarCount = 0;
                            // The channels of all earlier RX items in PDOItems are counted first,
                            // which matches SaveMappingToConfig only while PDOItems holds the PDOs
                            // in config order as LoadDataFromConfig adds them.
                            foreach (PDOITEM pdoItem in PDOItems){
                                if (pdoItem.iSm >= 0 && pdoItem.Type == item.Type && !pdoItem.bNoChannels){
                                    CalcInOutParamCount(pdoItem, ref iVarCount);
                                }
                            }
                            CalcInOutParamCount(item, ref iVarCount);
                            
                            // item.Entry does not hold the current entry yet, and PDOItems does
                            // not hold item yet. So iVarCount is the number of output channels
                            // before this entry, and + 1 gives the key of its first channel, the
                            // same numbering SaveMappingToConfig uses (ETC_OUT + count + 1).
                            // Example: earlier untyped entries of 16, 8 and 12 bits give 1 + 1 + 12 = 14
                            // channels, so this entry's mapping is read from ETC_OUT + 15.
                            long lKey = ETCConstants.ETC_OUT + iVarCount + 1;
                            IParameter IOParameter = null;
                            if (con.HostParameterSet.Contains(lKey))
                            {
                                IOParameter = con.HostParameterSet.GetParameter(lKey);
                                 if (IOParameter.IoMapping != null && 
                                     IOParameter.IoMapping.VariableMappings != null && 
                                     IOParameter.IoMapping.VariableMappings.Count > 0)
                                {
                                    // Only the first variable mapping of the channel is taken;
                                    // SaveMappingToConfig writes it back as the first mapping of
                                    // the same channel key.
                                    entry.stMappingVariable = IOParameter.IoMapping.VariableMappings[0].Variable;
                                }
                            }
                        }
                        else if (item.Type == PDOTYPE.TX &&
                                item.iSm >= 0 &&
                                !item.bNoChannels)
                        {
                            int iVarCount = 0;
                            foreach (PDOITEM pdoItem in PDOItems)
                            {
                                if (pdoItem.iSm >= 0 && pdoItem.Type == item.Type && !pdoItem.bNoChannels){
                                    CalcInOutParamCount(pdoItem, ref iVarCount);
                                }
                            }
                            CalcInOutParamCount(item, ref iVarCount);

                            // Same lookup as the RX branch, counted over earlier TX items and
                            // keyed from ETC_INP, the input channel base SaveMappingToConfig uses
                            // for TX PDOs.
                            long lKey = ETCConstants.ETC_INP + iVarCount + 1;
                            IParameter IOParameter = null;
                            if (con.HostParameterSet.Contains(lKey))
                            {
                                IOParameter = con.HostParameterSet.GetParameter(lKey);
                                if (IOParameter.IoMapping != null && IOParameter.IoMapping.VariableMappings != null && IOParameter.IoMapping.VariableMappings.Count > 0)
                                {
                                    entry.stMappingVariable = IOParameter.IoMapping.VariableMappings[0].Variable;
                                }
                            }
                        }

                        item.Entry.Add(entry);
                    }
                    // Advances for every declared entry, even one whose parameter is missing, so
                    // later entries are still read from their own keys.
                    iIndexCount++;
                }
                // Reached only if nothing above threw; the item goes after all earlier items, and
                // the channel numbering of the next AddData call counts it.
                PDOItems.Add(item);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Adds onto iCount the number of I/O channels one PDO occupies, as SaveMappingToConfig
        /// creates them. A BIT or BOOL type wider than one bit counts one channel per bit, and any
        /// other entry with a data type and a non-zero index one channel. Otherwise sizes of 1, 8, 16 and
        /// 32 bits count as one channel each, and any other size counts one bit channel per bit. For
        /// example, an untyped 12-bit entry adds 12 and a 0-bit entry adds nothing. AddData derives channel
        /// keys from this count.
        /// </summary>
        private void CalcInOutParamCount(PDOITEM item, ref int iCount)
        {
            foreach (PDOITEMENTRY entry in item.Entry)
            {
                // A null data type counts as empty and so falls through to the size rules below.
                string stType = entry.sDataType != null ? entry.sDataType.ToUpperInvariant() : "";
                // Matching is on the upper-cased type, so "bool" or "Bit4" count as well; a BIT or
                // BOOL entry of size 1 falls through to the later rules and adds one channel.
                if ((stType.StartsWith("BIT") || stType == "BOOL") && entry.uiSize > 1)
                {
                    iCount = iCount + (int)entry.uiSize;
                    continue;
                }
                if (stType != "" && entry.uiIndex != 0)
                {
                    iCount++;
                    continue;
                }
                switch (entry.uiSize)
                {
                    case 1:
                    case 8:
                    case 16:
                    case 32:
                        iCount++;
                        break;
                    default:
                        iCount = iCount + (int)entry.uiSize;
                        break;
                }
            }
        }

        /// <summary>
        /// Appends every RX PDO and then every TX PDO found on con to PDOItems without clearing it
        /// first. Each direction is scanned at its ENTRIES key plus n times ETX_RXPDO_INCREMENT for
        /// n = 0, 1, 2 and stops at the first missing key, so a gap hides every PDO after it. The
        /// ordinal n becomes the item's config index.
        /// </summary>
        public void LoadDataFromConfig(ArrayList PDOItems, IConnector con)
        {
            if (con == null)
            {
                return;
            }
            int iIndex = 0;
            int iNumber = 0;
            while(con.HostParameterSet.Contains(ETCConstants.ETC_RXPDO_ENTRIES + iNumber)){
                IParameter PDOParams = con.HostParameterSet.GetParameter(ETCConstants.ETC_RXPDO_ENTRIES + iNumber);
                AddData(PDOItems, PDOParams, PDOTYPE.RX, con, iIndex, ETCConstants.ETC_RXPDO_ENTRIES + iNumber, ETCConstants.ETC_RXPDO_INFOENTRIES + iNumber);
                iNumber = iNumber + (int)ETCConstants.ETX_RXPDO_INCREMENT;
                iIndex++;
            }
            // Both directions step by ETX_RXPDO_INCREMENT, the same stride that SaveSMToConfig,
            // AddPDOItem and the delete methods use for TX keys.
            iNumber = 0;
            iIndex = 0;
            while (con.HostParameterSet.Contains(ETCConstants.ETC_TXPDO_ENTRIES + iNumber))
            {
                IParameter PDOParams = con.HostParameterSet.GetParameter(ETCConstants.ETC_TXPDO_ENTRIES + iNumber);
                AddData(PDOItems, PDOParams, PDOTYPE.TX, con, iIndex, ETCConstants.ETC_TXPDO_ENTRIES + iNumber, ETCConstants.ETC_TXPDO_INFOENTRIES + iNumber);
                iNumber = iNumber + (int)ETCConstants.ETX_RXPDO_INCREMENT;
                iIndex++;
            }
        }

        /// <summary>
        /// Sets iExpectedSm on every item of the given type from liSyncs, which must hold boxed int
        /// sync manager numbers. With exactly one entry every item gets it. Otherwise an assigned
        /// iSm wins, then a value already loaded from the SM default, then liSyncs[iSyncUnit] when
        /// that index exists. A second pass lets still-unset items take the expected sync manager
        /// of a PDO they exclude and finally falls back to liSyncs[0]; with an empty list they stay
        /// at -1.
        /// </summary>
        public void SetExcpectedSyncMan(ArrayList PDOItems, PDOTYPE type, ArrayList liSyncs)
        {
            foreach (PDOITEM pdoitem in PDOItems)
            {
                if (pdoitem.Type == type)
                {
                    if (liSyncs.Count == 1)
                    {
                        pdoitem.iExpectedSm = (int)liSyncs[0];
                    }
                    else
                    {
                        if (pdoitem.iSm >= 0)
                        {
                            pdoitem.iExpectedSm = pdoitem.iSm;
                        }
                        if (pdoitem.iExpectedSm == -1)
                        {
                            // Example: liSyncs {2, 3} with iSm -1, iExpectedSm -1 and iSyncUnit 1
                            // gives 3; an iSyncUnit of 2 is out of range and leaves -1 for the
                            // second pass.
                            if (liSyncs.Count > pdoitem.iSyncUnit)
                            {
                               pdoitem.iExpectedSm = (int)liSyncs[pdoitem.iSyncUnit];
                            }
                        }
                    }
                }
            }
            // The second pass starts only after every item has its first-pass value, so an exclude
            // partner later in the list can still pass on its sync manager.
            foreach (PDOITEM pdoitem in PDOItems) 
            {
                if (pdoitem.Type == type)
                {
                    if (pdoitem.iExpectedSm == -1)
                    {
                        foreach (uint uiExclude in pdoitem.Exclude)
                        {
                            // Partners are searched over all items regardless of type, and when
                            // several match, the last one found wins.
                            foreach (PDOITEM pdoCompareitem in PDOItems)
                            {
                                if (pdoCompareitem.uiIndex == uiExclude && pdoCompareitem.iExpectedSm != -1)
                                {
                                    pdoitem.iExpectedSm = pdoCompareitem.iExpectedSm;
                                }
                            }
                        }
                    }
                    if (pdoitem.iExpectedSm == -1)
                    {
                        if (liSyncs.Count > 0)
                        {
                            pdoitem.iExpectedSm = (int)liSyncs[0];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the size of the item at iIndex in bits by summing uiSize over its first
        /// iPdoEntryCount entries; the Count check skips declared entries that were never loaded.
        /// Example: entries of 16, 8 and 1 bits give 25.
        /// </summary>
        private uint PDOSize(ArrayList PDOItems, int iIndex)
        {
            uint uiIndex = 0;
            PDOITEM item = (PDOITEM)PDOItems[iIndex];
            for (int i = 0; i < item.iPdoEntryCount; i++)
            {
                if (i < item.Entry.Count)
                {
                    PDOITEMENTRY entry = item.Entry[i];
                    uiIndex += entry.uiSize;
                }
            }
            return uiIndex;
        }

        /// <summary>
        /// Rebuilds every I/O channel of item's direction from all of PDOItems, not just item's
        /// own, then resizes the sync managers of that direction and the matching FMMUs. item
        /// supplies the direction and its sync manager, which SaveSMToConfig stores first. Channels
        /// are numbered consecutively over the qualifying PDOs in list order, the numbering AddData
        /// and CalcInOutParamCount follow when loading mappings.
        /// </summary>
        public void SaveMappingToConfig(ArrayList PDOItems, PDOITEM item, IConnector con)
        {
            // Modular devices are handed to PDOMappingData entirely; none of the code below runs
            // for them.
            bool isModularDevice = ModularDeviceManager.Instance.CheckModularDevice(con.GetDeviceObject());
            if (isModularDevice)
            {
                PDOMappingData pdoMappingData = new PDOMappingData();
                pdoMappingData.SaveMappingToConfig(PDOItems, item, con);
                return;
            }

            if (con == null)
            {
                return;
            }
            IParameterSet2 parameterSet = null;
            IStringTable StringTable = null;
            try
            {
                // StringTable stays null if the parameter set is not an IParameterSet2; renaming a
                // channel then falls back to removing and recreating it.
                parameterSet = (IParameterSet2)con.HostParameterSet;
                StringTable = parameterSet.StringTable;
            }
            catch
            {
            }
            IConverterFromIEC conv = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
            string stValue = "";
            
            SaveSMToConfig(item, con);

            UInt32 iLength;
            string stDataType;
            bool fixedChannel = false;
            IDeviceObject dev = con.GetDeviceObject();
            // Scans the device's child objects; if any child device has identification type 2051,
            // channels created below get AlwaysMapping set.
            if (dev != null && dev.MetaObject != null && dev.MetaObject.SubObjectGuids != null)
            {
                foreach (Guid guidSub in dev.MetaObject.SubObjectGuids)
                {
                    IMetaObject oMetaSub = SystemInstances.ObjectMgr.GetObjectToRead(dev.MetaObject.ProjectHandle, guidSub);
                    if (oMetaSub != null && typeof(IDeviceObject).IsAssignableFrom(oMetaSub.Object.GetType()))
                    {
                        IDeviceObject oDevSub = (IDeviceObject)oMetaSub.Object;
                        if (oDevSub.DeviceIdentification.Type == 2051)
                        {
                            fixedChannel = true;
                        }
                    }
                }
            }

            if (item.Type == PDOTYPE.RX)
            {
                int iLastChannelNumber = 0;

                // The channel count written by the previous call bounds the cleanup loop after the
                // rebuild.
                if (con.HostParameterSet.Contains(ETCConstants.ETC_MAPNUMBEROFOUTPUTS))
                {
                    Int32.TryParse(con.HostParameterSet.GetParameter(ETCConstants.ETC_MAPNUMBEROFOUTPUTS).Value, out iLastChannelNumber);
                }

                int iCount = 0;
                foreach (PDOITEM pdoItem in PDOItems)
		        {
                    // Same filter as in AddData: only PDOs on a sync manager without bNoChannels
                    // get channels, and PDOs of the other direction are skipped.
                    if (pdoItem.iSm >= 0 && pdoItem.Type == item.Type && !pdoItem.bNoChannels)
                    {
                        foreach (PDOITEMENTRY entry in pdoItem.Entry)
                        {
                            stDataType = "";
                            if (entry.sDataType != null)
                            {
                                stDataType = entry.sDataType.ToUpperInvariant();
                            }
                            // Device description type names are mapped to the IEC names used in
                            // the channel type, e.g. FLOAT and REAL32 both become REAL.
                            switch (stDataType)
                            {
                                case "BOOL": stDataType = "BIT";
                                    break;
                                case "FLOAT": stDataType = "REAL";
                                    break;
                                case "REAL32": stDataType = "REAL";
                                    break;
                                case "REAL64": stDataType = "LREAL";
                                    break;
                            }
                            iLength = 1;
                            AccessRight AccessMapRight = AccessRight.ReadWrite;
                            bool bDefaultNotParameter = false;
                            // PDOs with "fsoe" anywhere in the name, in any case, get channels
                            // with no access right and are marked as logical parameters below.
                            if (pdoItem.sName.ToLowerInvariant().Contains("fsoe"))
                            {
                                bDefaultNotParameter = true;
                                AccessMapRight = AccessRight.None;
                            }
                            // A multi-bit BIT type is split into uiSize single BIT channels, e.g.
                            // an entry of type BIT4 and size 4 gives four channels.
                            if (stDataType.StartsWith("BIT") && entry.uiSize > 1) 
                            {
                                stDataType = "BIT";
                                iLength = entry.uiSize;
                            }
                            // An entry without a data type or with index 0 gets channels with no
                            // access right, typed by size: 1, 8, 16 and 32 bits map to BIT, USINT,
                            // INT and DWORD, and any other size to one BIT channel per bit.
                            // Example: an untyped 12-bit entry yields 12 BIT channels.
                            if (stDataType == "" || entry.uiIndex == 0)
                            {
                                AccessMapRight = AccessRight.None;
                                switch (entry.uiSize)
                                {
                                    case 1: stDataType = "BIT";
                                        break;
                                    case 8: stDataType = "USINT";
                                        break;
                                    case 16: stDataType = "INT";
                                        break;
                                    case 32: stDataType = "DWORD";
                                        break;
                                    default:
                                        stDataType = "BIT";
                                        iLength = entry.uiSize;
                                        break;
                                }
                            }
                            //zunächst eine Zeile für jede einzelne exestierende Variable
                            for (int i = 0; i < iLength; i++)
                            {
                                // Keys start at ETC_OUT + 1 and rise by one per channel across all
                                // entries and PDOs, e.g. the third channel is ETC_OUT + 3.
                                long lKey = ETCConstants.ETC_OUT + iCount + 1;

                                IParameter10 IOParameter = null;
                                if (con.HostParameterSet.Contains(lKey))
                                {
                                    IOParameter = con.HostParameterSet.GetParameter(lKey) as IParameter10;
                                    string stDevice = EthercatDeviceDescriptionConverter.BuildIecIdentifier(stDataType);
                                    // An existing channel is kept only if the type after the colon
                                    // in its ParamType equals the new type as written or as
                                    // rebuilt by BuildIecIdentifier; a ParamType without a colon
                                    // is never removed by this check.
                                    string[] stDevices = IOParameter.ParamType.Split(':');
                                    if(stDevices.Length > 1 && stDevices[1] != stDataType && stDevices[1]!=stDevice)
                                    {
                                        con.HostParameterSet.RemoveParameter(lKey);
                                        IOParameter = null;
                                    }
                                    // A renamed entry is renamed in place when a string table is
                                    // available, so the channel and its mapping stay; without one
                                    // the channel is removed and recreated.
                                    if (IOParameter != null && IOParameter.VisibleName != entry.sName)
                                    {
                                        if (IOParameter != null && StringTable != null)
                                        {
                                            IStringRef stringName = StringTable.CreateStringRef("", "", entry.sName);
                                            IStringRef stringDescription = StringTable.CreateStringRef("", "", entry.sName);
                                            IOParameter.SetName(stringName);
                                            IOParameter.SetDescription(stringDescription);
                                        }
                                        else
                                        {
                                            con.HostParameterSet.RemoveParameter(lKey);
                                            IOParameter = null;

                                        }
                                    }
                                    // A changed access right, such as a PDO that gains or loses
                                    // "fsoe" in its name, is handled by recreating the channel.
                                    if (IOParameter != null && IOParameter.GetAccessRight(false) != AccessMapRight)
                                    {
                                        con.HostParameterSet.RemoveParameter(lKey);
                                        IOParameter = null;
                                    }
                                }
                                if (IOParameter == null)
                                {
                                    try
                                    {
                                        // If AddParameter itself fails, IOParameter stays null and
                                        // the channel is skipped for this call.
                                        IOParameter = con.HostParameterSet.AddParameter(lKey, entry.sName, AccessMapRight, AccessMapRight, ChannelType.Output, "std:" + stDataType) as IParameter10;
                                        IStringRef stringDescription = StringTable.CreateStringRef("", "", entry.sName);
                                        IOParameter.SetDescription(stringDescription);
                                    }
                                    catch
                                    {
                                    }
                                    // AlwaysMapping is set only on channels created here; reused
                                    // channels keep their earlier setting.
                                    IParameter5 p5 = IOParameter;
                                    if (p5 != null)
                                    {
                                        p5.AlwaysMapping = fixedChannel;
                                    }
                                }
                                if (IOParameter != null)
                                {
                                    if (bDefaultNotParameter && IOParameter is IParameter14)
                                    {
                                        (IOParameter as IParameter14).SetLogicalParameter(true);
                                    }
                                    // Every channel of a multi-bit entry receives the same mapping
                                    // variable, since stMappingVariable belongs to the entry.
                                    IVariableMappingCollection VariableMappings = IOParameter.IoMapping.VariableMappings;
                                    if (!string.IsNullOrEmpty(entry.stMappingVariable))
                                    {
                                        // The first mapping is added or overwritten;
                                        // CreateVariable is set only for names without a dot.
                                        if (VariableMappings.Count == 0)
                                        {
                                            VariableMappings.AddMapping(entry.stMappingVariable, !entry.stMappingVariable.Contains("."));// show mapping view when mapping on connector 
                                        }
                                        else
                                        {
                                            VariableMappings[0].Variable = entry.stMappingVariable;
                                            VariableMappings[0].CreateVariable = !entry.stMappingVariable.Contains(".");
                                        }
                                    }
                                    else if (VariableMappings.Count > 0)
                                    {
                                        // With no variable on the entry, only the first mapping is
                                        // removed.
                                        VariableMappings.RemoveAt(0);
                                    }
                                }
                                // iCount advances even when no channel could be created, so the
                                // numbering stays the same as in CalcInOutParamCount.
                                iCount++;
                            }
                        }
                    }
                }

                //Alle restlichen überlüssigen Parameter entfernen
                for (int i = iCount; i <= iLastChannelNumber; i++)
                {
                    // Removes keys from ETC_OUT + iCount + 1 up to ETC_OUT + old count + 1.
                    // Example: an old count of 20 and a new one of 14 removes ETC_OUT + 15 through
                    // ETC_OUT + 21 where present.
                    if (con.HostParameterSet.Contains(ETCConstants.ETC_OUT + (int)i + 1))
                    {
                        con.HostParameterSet.RemoveParameter(ETCConstants.ETC_OUT + (int)i + 1);
                    }
                }
                //die Anzahl die hier für notwendig ist wird geschrieben
                iLastChannelNumber = iCount;
                // The same count goes into both the outputs and the output-infos parameters, each
                // created as a DWORD on first use.
                stValue = iLastChannelNumber.ToString();
                if(!con.HostParameterSet.Contains(ETCConstants.ETC_MAPNUMBEROFOUTPUTS))
                {
                    con.HostParameterSet.AddParameter(ETCConstants.ETC_MAPNUMBEROFOUTPUTS, ETCConstants.ETC_NAME_MAPNUMBEROFOUTPUTS, AccessRight.ReadWrite, AccessRight.ReadWrite, ChannelType.None, "std:DWORD");
                }
                con.HostParameterSet.GetParameter(ETCConstants.ETC_MAPNUMBEROFOUTPUTS).Value = stValue;

                if(!con.HostParameterSet.Contains(ETCConstants.ETC_MAPNUMBEROFOUTPUTINFOS))
                {
                    con.HostParameterSet.AddParameter(ETCConstants.ETC_MAPNUMBEROFOUTPUTINFOS, ETCConstants.ETC_NAME_NUMBEROFOUTPUTINFO, AccessRight.ReadWrite, AccessRight.ReadWrite, ChannelType.None, "std:DWORD");
                }
                con.HostParameterSet.GetParameter(ETCConstants.ETC_MAPNUMBEROFOUTPUTINFOS).Value = stValue;
            }

            // The TX branch mirrors the RX branch, with input channels keyed from ETC_INP and
            // counted in ETC_MAPNUMBEROFINPUTS and ETC_MAPNUMBEROFINPUTSINFOS.
            if (item.Type == PDOTYPE.TX)
            {
                int iLastChannelNumber = 0;

                if (con.HostParameterSet.Contains(ETCConstants.ETC_MAPNUMBEROFINPUTS))
                {
                    Int32.TryParse(con.HostParameterSet.GetParameter(ETCConstants.ETC_MAPNUMBEROFINPUTS).Value, out iLastChannelNumber);
                }

                int iCount = 0;
                foreach (PDOITEM pdoItem in PDOItems)
                {
                    if (pdoItem.iSm >= 0 && pdoItem.Type == item.Type && !pdoItem.bNoChannels)
                    {
                        foreach (PDOITEMENTRY entry in pdoItem.Entry)
                        {
                            // A null type becomes empty here and is then typed by size below, as
                            // in the RX branch.
                            stDataType = entry.sDataType != null ? entry.sDataType.ToUpperInvariant() : "";
                            {
                                switch (stDataType)
                                {
                                    case "BOOL": stDataType = "BIT";
                                        break;
                                    case "FLOAT": stDataType = "REAL";
                                        break;
                                    case "REAL32": stDataType = "REAL";
                                        break;
                                    case "REAL64": stDataType = "LREAL";
                                        break;
                                }
                                iLength = 1;
                                AccessRight AccessMapRight = AccessRight.ReadWrite;
                                bool bDefaultNotParameter = false;
                                if (pdoItem.sName.ToLowerInvariant().Contains("fsoe"))
                                {
                                    bDefaultNotParameter = true;
                                    AccessMapRight = AccessRight.None;
                                }
                                if (stDataType.StartsWith("BIT") && entry.uiSize > 1)
                                {
                                    stDataType = "BIT";
                                    iLength = entry.uiSize;
                                }
                                if (stDataType == "" || entry.uiIndex == 0)
                                {
                                    AccessMapRight = AccessRight.None;
                                    switch (entry.uiSize)
                                    {
                                        case 1: stDataType = "BIT";
                                            break;
                                        case 8: stDataType = "USINT";
                                            break;
                                        case 16: stDataType = "INT";
                                            break;
                                        case 32: stDataType = "DWORD";
                                            break;
                                        default:
                                            stDataType = "BIT";
                                            iLength = entry.uiSize;
                                            break;
                                    }
                                }
                                //zunächst eine Zeile für jede einzelne exestierende Variable
                                for (int i = 0; i < iLength; i++)
                                {
                                    // Input keys are renumbered from ETC_INP + 1 on every call, so
                                    // removing or resizing an entry shifts the keys of all later
                                    // input channels and the checks below replace any whose type,
                                    // name or access no longer fits.
                                    long lKey = ETCConstants.ETC_INP + iCount + 1;

                                    IParameter10 IOParameter = null;
                                    if (con.HostParameterSet.Contains(lKey))
                                    {
                                        IOParameter = con.HostParameterSet.GetParameter(lKey) as IParameter10;
                                        string stDevice = EthercatDeviceDescriptionConverter.BuildIecIdentifier(stDataType);
                                        string[] stDevices = IOParameter.ParamType.Split(':');
                                        if (stDevices.Length > 1 && stDevices[1] != stDataType && stDevices[1] != stDevice)
                                        {
                                            con.HostParameterSet.RemoveParameter(lKey);
                                            IOParameter = null;
                                        }
                                        if (IOParameter != null && IOParameter.VisibleName != entry.sName )
                                        {
                                            if (IOParameter != null && StringTable != null)
                                            {
                                                IStringRef stringName = StringTable.CreateStringRef("", "", entry.sName);
                                                IStringRef stringDescription = StringTable.CreateStringRef("", "", entry.sName);
                                                IOParameter.SetName(stringName);
                                                IOParameter.SetDescription(stringDescription);
                                            }
                                            else
                                            {
                                                con.HostParameterSet.RemoveParameter(lKey);
                                                IOParameter = null;

                                            }
                                        }
                                        if (IOParameter != null && IOParameter.GetAccessRight(false) != AccessMapRight)
                                        {
                                            con.HostParameterSet.RemoveParameter(lKey);
                                            IOParameter = null;
                                        }
                                    }
                                    if (IOParameter == null)
                                    {
                                        try
                                        {
                                            IOParameter = con.HostParameterSet.AddParameter(lKey, entry.sName, AccessMapRight, AccessMapRight, ChannelType.Input, "std:" + stDataType) as IParameter10;
                                            IStringRef stringDescription = StringTable.CreateStringRef("", "", entry.sName);
                                            IOParameter.SetDescription(stringDescription);
                                        }
                                        catch
                                        {
                                        }
                                        IParameter5 p5 = IOParameter;
                                        if (p5 != null)
                                        {
                                            p5.AlwaysMapping = fixedChannel;
                                        }
                                    }
                                    if (IOParameter != null)
                                    {
                                        if (bDefaultNotParameter && IOParameter is IParameter14)
                                        {
                                            (IOParameter as IParameter14).SetLogicalParameter(true);
                                        }
                                        IVariableMappingCollection VariableMappings = IOParameter.IoMapping.VariableMappings;
                                        if (!string.IsNullOrEmpty(entry.stMappingVariable))
                                        {
                                            if (VariableMappings.Count == 0)
                                            {
                                                VariableMappings.AddMapping(entry.stMappingVariable, !entry.stMappingVariable.Contains("."));// show mapping view when mapping on connector 
                                            }
                                            else
                                            {
                                                VariableMappings[0].Variable = entry.stMappingVariable;
                                                VariableMappings[0].CreateVariable = !entry.stMappingVariable.Contains(".");
                                            }
                                        }
                                        else if (VariableMappings.Count > 0)
                                        {
                                            VariableMappings.RemoveAt(0);
                                        }
                                    }
                                    iCount++;
                                }
                            }
                        }
                    }
                }

                //Alle restlichen überlüssigen Parameter entfernen
                for (int i = iCount; i <= iLastChannelNumber; i++)
                {
                    // Clears leftover input channels above the new count, as the RX branch does
                    // for outputs.
                    if (con.HostParameterSet.Contains(ETCConstants.ETC_INP + (int)i + 1))
                    {
                        con.HostParameterSet.RemoveParameter(ETCConstants.ETC_INP + (int)i + 1);
                    }
                }
                //die Anzahl die hier für notwendig ist wird geschrieben
                iLastChannelNumber = iCount;
                stValue = iLastChannelNumber.ToString();
                if (!con.HostParameterSet.Contains(ETCConstants.ETC_MAPNUMBEROFINPUTS))
                {
                    con.HostParameterSet.AddParameter(ETCConstants.ETC_MAPNUMBEROFINPUTS, ETCConstants.ETC_NAME_MAPNUMBEROFINPUTS , AccessRight.ReadWrite, AccessRight.ReadWrite, ChannelType.None, "std:DWORD");
                }
                con.HostParameterSet.GetParameter(ETCConstants.ETC_MAPNUMBEROFINPUTS).Value = stValue;
                if (!con.HostParameterSet.Contains(ETCConstants.ETC_MAPNUMBEROFINPUTSINFOS))
                {
                    con.HostParameterSet.AddParameter(ETCConstants.ETC_MAPNUMBEROFINPUTSINFOS, ETCConstants.ETC_NAME_NUMBEROFINPUTINFO, AccessRight.ReadWrite, AccessRight.ReadWrite, ChannelType.None, "std:DWORD");
                }
                con.HostParameterSet.GetParameter(ETCConstants.ETC_MAPNUMBEROFINPUTSINFOS).Value = stValue;
            }
            //*************************************
            //Hier wird die SM und FMMU der Geräte beschrieben
            //*************************************
            uint uiPhysStartAddress = 0;
            //SM
            int smCount = 0;
            // ETC_SYNCMANPARAADR holds the number of sync managers, whose parameters follow at + 1
            // to + count; a missing or unreadable count also leaves the FMMU loop below with no
            // sync managers to scan.
            if (con.HostParameterSet.Contains(ETCConstants.ETC_SYNCMANPARAADR))
            {
                stValue = con.HostParameterSet.GetParameter(ETCConstants.ETC_SYNCMANPARAADR).Value;
                Int32.TryParse(stValue, out smCount);
                for (UInt32 i = 1; i <= smCount; i++)
                {
                    // Sync manager keys count from 1 while iSm counts from 0, so key + i belongs
                    // to PDOs with iSm == i - 1.
                    IParameter parameter = con.HostParameterSet.GetParameter(ETCConstants.ETC_SYNCMANPARAADR + i);
                    ETCStructSyncChannel smValue = new ETCStructSyncChannel();
                    ushort usValue;
                    
                    stValue = parameter.SubElements[ETCConstants.ETC_PARAMETER_SYNC_PHYSADDR].Value;
                    ConvertHelper.ConvertToUInt16(conv, stValue, out usValue);
                    smValue.uiPhysStartAdr = usValue;

                    stValue = parameter.SubElements[ETCConstants.ETC_PARAMETER_SYNC_LENGTH].Value;
                    ConvertHelper.ConvertToUInt16(conv, stValue, out usValue);
                    smValue.uiLength = usValue;

                    stValue = parameter.SubElements[ETCConstants.ETC_PARAMETER_SYNC_TYPE].Value;
                    ConvertHelper.ConvertToByte(conv, stValue, out smValue.byType);

                    //smValue.byType == 1: SM-Typ==out; parameter=RX-PDO
                    //smValue.byType == 0: SM-Typ==in; parameter=TX-PDO
                    if ((smValue.byType == 1 && item.Type == PDOTYPE.RX) || (smValue.byType == 0 && item.Type == PDOTYPE.TX))
                    {
                        uiPhysStartAddress = smValue.uiPhysStartAdr;
                        UInt32 uiBC = 0;

                        // Sums the bits of every PDO assigned to this sync manager, whatever its
                        // type, and stores the length rounded up to whole bytes with the control
                        // flag 1. Example: 25 bits give (25 + 7) / 8 = 4 bytes.
                        for (int j = 0; j < PDOItems.Count; j++)
                        {
                            PDOITEM pdoitem = (PDOITEM)PDOItems[j];
                            if (pdoitem.iSm == i - 1)
                            {
                                uiBC += PDOSize(PDOItems, j);
                            }
                        }

                        // A sync manager with no assigned bits gets length 0 and control flag 0.
                        if (uiBC == 0)
                        {
                            Int32 iValue = 0;
                            parameter.SubElements[ETCConstants.ETC_PARAMETER_SYNC_FLAGCTRL].Value = iValue.ToString();
                            parameter.SubElements[ETCConstants.ETC_PARAMETER_SYNC_LENGTH].Value = iValue.ToString();
                        }
                        else
                        {
                            Int32 iValue = 1;

                            parameter.SubElements[ETCConstants.ETC_PARAMETER_SYNC_FLAGCTRL].Value = iValue.ToString();
                            parameter.SubElements[ETCConstants.ETC_PARAMETER_SYNC_LENGTH].Value = ((uiBC + 7) / 8).ToString();
                        }
                    }
                }
            }

            //FMMU
            if (con.HostParameterSet.Contains(ETCConstants.ETC_FMMUPARAADR))
            {
                // The FMMU count sits at ETC_FMMUPARAADR and each FMMU at + 1 to + count; FMMUs
                // whose parameter is missing are skipped.
                stValue = con.HostParameterSet.GetParameter(ETCConstants.ETC_FMMUPARAADR).Value;
                Int32.TryParse(stValue, out int fmmuCount);
                for (int i = 1; i <= fmmuCount; i++)
                {
                    IParameter fmmu = con.HostParameterSet.GetParameter(ETCConstants.ETC_FMMUPARAADR + i);
                    ETCStructMMUChannel fmmuValue = new ETCStructMMUChannel();
                    if (fmmu != null)
                    {
                        ushort usValue;

                        stValue = fmmu.SubElements[ETCConstants.ETC_PARAMETER_MMU_LENGTH].Value;
                        ConvertHelper.ConvertToUInt16(conv, stValue, out usValue);
                        fmmuValue.uiLength = usValue;

                        stValue = fmmu.SubElements[ETCConstants.ETC_PARAMETER_MMU_PHYSSTARTADR].Value;
                        ConvertHelper.ConvertToUInt16(conv, stValue, out usValue);
                        fmmuValue.uiPhysStartAdr = usValue;

                        stValue = fmmu.SubElements[ETCConstants.ETC_PARAMETER_MMU_ACCESS].Value;
                        ConvertHelper.ConvertToByte(conv, stValue, out fmmuValue.byAccess);

                        stValue = fmmu.SubElements[ETCConstants.ETC_PARAMETER_MMU_STARTBIT].Value;
                        ConvertHelper.ConvertToByte(conv, stValue, out fmmuValue.byStartBit);

                        stValue = fmmu.SubElements[ETCConstants.ETC_PARAMETER_MMU_ENDBIT].Value;
                        ConvertHelper.ConvertToByte(conv, stValue, out fmmuValue.byEndBit);

                        uint uiBC = 0;
                        uint uiExcBC = 0;

                        // Walks the sync managers in order and matches those that start where the
                        // FMMU starts, or where the sync managers matched so far end by their
                        // expected-size bytes, so one FMMU can cover several consecutive sync
                        // managers.
                        for (int j = 1; j <= smCount; j++)
                        {
                            IParameter sm = con.HostParameterSet.GetParameter(ETCConstants.ETC_SYNCMANPARAADR + j);


                            stValue = sm.SubElements[ETCConstants.ETC_PARAMETER_SYNC_PHYSADDR].Value;
                            ConvertHelper.ConvertToUInt16(conv, stValue, out ushort phaddr);
                            // uiPhysStartAddress is reloaded from each sync manager here, so its
                            // value from the sync manager loop above plays no part in the FMMU
                            // code.
                            uiPhysStartAddress = phaddr;

                            stValue = sm.SubElements[ETCConstants.ETC_PARAMETER_SYNC_TYPE].Value;
                            ConvertHelper.ConvertToByte(conv, stValue, out byte smType);

                            //wenn die Startadresse der FMMU bei SM-i oder folgend über mehrere SMs liegt
                            if (uiPhysStartAddress == fmmuValue.uiPhysStartAdr ||
                                uiPhysStartAddress == (fmmuValue.uiPhysStartAdr + (uiExcBC / 8)))
                            {
                                // uiBC sums the bits of PDOs whose iSm is this sync manager and
                                // uiExcBC those whose iExpectedSm is; uiExcBC only moves the start
                                // address expected of the next sync manager.
                                for (int pdoIndex = 0; pdoIndex < PDOItems.Count; pdoIndex++)
                                {
                                    PDOITEM pdoitem = (PDOITEM)PDOItems[pdoIndex];
                                    if (pdoitem.iSm == j - 1 && j != -1)
                                    {
                                        uiBC += PDOSize(PDOItems, pdoIndex);
                                    }
                                    if (pdoitem.iExpectedSm == j - 1 && j != -1)
                                    {
                                        uiExcBC += PDOSize(PDOItems, pdoIndex);
                                    }
                                }
                                // For sync manager type 5 the stored sync manager length, in
                                // bytes, replaces the summed bits instead of adding to them.
                                if (smType == 5)
                                {
                                    stValue = sm.SubElements[ETCConstants.ETC_PARAMETER_SYNC_LENGTH].Value;
                                    ConvertHelper.ConvertToUInt16(conv, stValue, out ushort synclen);
                                    uiBC = synclen * 8u;
                                }

                                // The FMMU is rewritten after each matched sync manager, so its
                                // final values come from the running total at the last match; with
                                // no bits it gets flags, length and end bit 0.
                                if (uiBC == 0)
                                {
                                    Int32 iValue = 0;
                                    fmmu.SubElements[ETCConstants.ETC_PARAMETER_MMU_FLAGS].Value = iValue.ToString();
                                    fmmu.SubElements[ETCConstants.ETC_PARAMETER_MMU_LENGTH].Value = iValue.ToString();
                                    fmmu.SubElements[ETCConstants.ETC_PARAMETER_MMU_ENDBIT].Value = iValue.ToString();
                                }
                                else
                                {
                                    Int32 iValue = 1;
                                    fmmu.SubElements[ETCConstants.ETC_PARAMETER_MMU_FLAGS].Value = iValue.ToString();
                                    // Length and end bit count from the FMMU start bit. Example:
                                    // start bit 0 with 25 bits gives length (0 + 25 + 7) / 8 = 4
                                    // and end bit (0 + 25 - 1) % 8 = 0; start bit 3 with 5 bits
                                    // gives length 1 and end bit 7.
                                    fmmu.SubElements[ETCConstants.ETC_PARAMETER_MMU_LENGTH].Value = ((fmmuValue.byStartBit + uiBC + 7) / 8).ToString();
                                    fmmu.SubElements[ETCConstants.ETC_PARAMETER_MMU_ENDBIT].Value = ((fmmuValue.byStartBit + uiBC - 1) % 8).ToString();
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Writes item.iSm into the SM sub-element of the item's PDO parameter, found from its
        /// direction and config index; it does nothing if con is null or that parameter is not
        /// present.
        /// </summary>
        public void SaveSMToConfig(PDOITEM item, IConnector con)
        {
            if (con != null)
            {
                if (item.Type == PDOTYPE.RX && 
                    con.HostParameterSet.Contains(ETCConstants.ETC_RXPDO_ENTRIES + (item.iConfigIndex * ETCConstants.ETX_RXPDO_INCREMENT)))
                {
                    IParameter Parameter = con.HostParameterSet.GetParameter(ETCConstants.ETC_RXPDO_ENTRIES + (item.iConfigIndex * ETCConstants.ETX_RXPDO_INCREMENT));
                    Parameter.SubElements[ETCConstants.ETC_PARAMETER_PDO_SM].Value = item.iSm.ToString();
                }
                if (item.Type == PDOTYPE.TX && 
                    con.HostParameterSet.Contains(ETCConstants.ETC_TXPDO_ENTRIES + (item.iConfigIndex * ETCConstants.ETX_RXPDO_INCREMENT)))
                {
                    IParameter Parameter = con.HostParameterSet.GetParameter(ETCConstants.ETC_TXPDO_ENTRIES + (item.iConfigIndex * ETCConstants.ETX_RXPDO_INCREMENT));
                    Parameter.SubElements[ETCConstants.ETC_PARAMETER_PDO_SM].Value = item.iSm.ToString();
                }
            }
        }

        /// <summary>
        /// Rewrites the exclude parameter at the PDO's base key + 1 from item.Exclude, which must
        /// hold at least one value because the single-value branch reads Exclude[0]. AddConfigData
        /// calls DeleteExcludes instead when the list is empty.
        /// </summary>
        public void UpdateExcludes(PDOITEM item, IConnector con)
        {
            if (con == null)
            {
                return;
            }
            // The hexadecimal converter writes values in a form the IEC converter in AddData reads
            // back.
            IConverterToIEC conv = SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, DisplayMode.Hexadecimal);
            IParameter Parameter = null;
            // The old parameter is removed first because the new one, possibly of a different
            // type, is added at the same key.
            DeleteExcludes(item.Type, item.iConfigIndex, con);
            int iValue;
            if (item.Type == PDOTYPE.RX)
            {
                iValue = (int)ETCConstants.ETC_RXPDO_ENTRIES;
            }
            else
            {
                iValue = (int)ETCConstants.ETC_TXPDO_ENTRIES;
            }
            IParameterSection2 Section = null;
            IParameterSet2 parameterSet = null;
            IStringTable StringTable = null;
            try
            {
                parameterSet = (IParameterSet2)con.HostParameterSet;
                StringTable = parameterSet.StringTable;
            }
            catch
            {
            }

            string stSection;
            if (item.Type == PDOTYPE.RX)
            {
                stSection = "RxPDO";
            }
            else
            {
                stSection = "TxPDO";
            }
            // Sections are found or created by name: "RxPDO" or "TxPDO", then a subsection
            // numbered from 1, e.g. config index 0 gives "RxPDO1".
            Section = SectionHelper.GetOrCreateSection(parameterSet, null, stSection);
            if (Section != null)
            {
                IStringRef strName = StringTable.CreateStringRef("", "", "");
                IStringRef strDescription = StringTable.CreateStringRef("", "", ETCConstants.ETC_PARAMETER_PDO_EXCLUDE);
                IParameterSection2 SubSection = SectionHelper.GetOrCreateSection(parameterSet, Section, stSection + (item.iConfigIndex + 1).ToString());
                if (SubSection != null)
                {
                    // Two or more excludes are stored as a UINT array of exactly that length, with
                    // a value such as [a,b,c], the bracketed form AddData strips and splits.
                    if (item.Exclude.Count > 1)
                    {
                        string stType = null;
                        // BaseTypes.UInt is passed without prefix because BuildArrayType prefixes
                        // only the ARRAY keyword, giving e.g. "std:ARRAY[0..1] OF UINT".
                        stType = StdTypes.BuildArrayType(BaseTypes.UInt, item.Exclude.Count);
                        // This key is the same as lId + 1 in AddData and the key DeleteExcludes
                        // removes.
                        Parameter = parameterSet.AddParameter(iValue + ((long)item.iConfigIndex * ETCConstants.ETX_RXPDO_INCREMENT + 1), strDescription, strName, AccessRight.ReadWrite, AccessRight.ReadWrite, ChannelType.None, stType, SubSection);
                        if (Parameter != null)
                        {
                            string stValue = "[";
                            for (int i = 0; i < item.Exclude.Count; i++)
                            {
                                // Each exclude goes through the hexadecimal converter and the
                                // values are joined with commas and no spaces.
                                string stString = conv.GetInteger(item.Exclude[i], TypeClass.Int);
                                stValue += stString;
                                if (item.Exclude.Count > i + 1)
                                {
                                    stValue += ",";
                                }
                            }
                            stValue += "]";
                            Parameter.Value = stValue;
                        }
                    }
                    else
                    {
                        // A single exclude is stored as a plain std:UINT value.
                        Parameter = parameterSet.AddParameter(iValue + ((long)item.iConfigIndex * ETCConstants.ETX_RXPDO_INCREMENT + 1), strDescription, strName, AccessRight.ReadWrite, AccessRight.ReadWrite, ChannelType.None, StdTypes.UInt, SubSection);
                        if (Parameter != null)
                        {
                            string stValue = conv.GetInteger(item.Exclude[0], TypeClass.Int);
                            Parameter.Value = stValue;
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Removes the exclude parameter of the PDO with config index iIndex in the given
        /// direction, if there is one.
        /// </summary>
        public void DeleteExcludes(PDOTYPE type, int iIndex, IConnector con)
        {
            if (con == null)
            {
                return;
            }
            if (type == PDOTYPE.RX && con.HostParameterSet.Contains(ETCConstants.ETC_RXPDO_ENTRIES + ((long)iIndex * ETCConstants.ETX_RXPDO_INCREMENT + 1)))
            {
                con.HostParameterSet.RemoveParameter(ETCConstants.ETC_RXPDO_ENTRIES + ((long)iIndex * ETCConstants.ETX_RXPDO_INCREMENT + 1));
            }
            if (type == PDOTYPE.TX && con.HostParameterSet.Contains(ETCConstants.ETC_TXPDO_ENTRIES + ((long)iIndex * ETCConstants.ETX_RXPDO_INCREMENT + 1)))
            {
                con.HostParameterSet.RemoveParameter(ETCConstants.ETC_TXPDO_ENTRIES + ((long)iIndex * ETCConstants.ETX_RXPDO_INCREMENT + 1));
            }
        }

        /// <summary>
        /// Writes item's entries as pairs of entry and info parameters under the PDO's subsection,
        /// reusing a pair whose visible name matches and replacing it otherwise. It then removes
        /// stale keys after the last entry and, for a PDO on a sync manager, rebuilds the channels
        /// through SaveMappingToConfig.
        /// </summary>
        public void AddAndUpdateEntries(ArrayList PDOItems, PDOITEM item, IConnector con)
        {
            if (con == null)
            {
                return;
            }
            IConverterToIEC conv = SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, DisplayMode.Hexadecimal);
            IParameter PDOParameter = null;
            IParameter InfoParameter = null;
            IParameterSection2 Section = null;
            IParameterSet2 parameterSet = null;
            IStringTable StringTable = null;
            try
            {
                parameterSet = (IParameterSet2)con.HostParameterSet;
                StringTable = parameterSet.StringTable;
            }
            catch
            {
            }
            string stSection;
            if (item.Type == PDOTYPE.RX)
            {
                stSection = "RxPDO";
            }
            else
            {
                stSection = "TxPDO";
            }
            Section = SectionHelper.GetOrCreateSection(parameterSet, null, stSection);
            if (Section != null)
            {
                IParameterSection2 SubSection = SectionHelper.GetOrCreateSection(parameterSet, Section, stSection + (item.iConfigIndex + 1).ToString());
                if (SubSection != null)
                {
                    int iCount = 0;
                    // Only entries present in item.Entry are written, and iCount counts just
                    // those.
                    for (int i = 0; i < item.iPdoEntryCount; i++)
                    {
                        if (i < item.Entry.Count)
                        {
                            PDOITEMENTRY entry = item.Entry[i];
                            string stPara = entry.sName;
                            // Unnamed entries share the default section and parameter name
                            // ETC_PARAMETER_PDO_ENTRY.
                            if (stPara == null || stPara == "")
                            {
                                stPara = ETCConstants.ETC_PARAMETER_PDO_ENTRY;
                            }
                            IParameterSection2 EntrySection = SectionHelper.GetOrCreateSection(parameterSet, SubSection, stPara);
                            if (EntrySection != null)
                            {
                                IStringRef strName = StringTable.CreateStringRef("", "", "");
                                IStringRef strDescription = StringTable.CreateStringRef("", "", stPara);

                                long lEntryIndex = 0;
                                long lInfoIndex = 0;
                                // The offset skip must stay the same as in AddData so each entry
                                // is read back from the key it was written to.
                                if ((iCount & 0xffff) == 0xfe)
                                    iCount = (iCount & 0xffff00) + 0x10000;
                                if (item.Type == PDOTYPE.RX)
                                {
                                    lEntryIndex = ETCConstants.ETC_RXPDO_ENTRIES + ((long)item.iConfigIndex * ETCConstants.ETX_RXPDO_INCREMENT) + 2 + iCount;
                                    lInfoIndex = ETCConstants.ETC_RXPDO_INFOENTRIES + ((long)item.iConfigIndex * ETCConstants.ETX_RXPDO_INCREMENT) + 2 + iCount;
                                }
                                if (item.Type == PDOTYPE.TX)
                                {
                                    lEntryIndex = ETCConstants.ETC_TXPDO_ENTRIES + ((long)item.iConfigIndex * ETCConstants.ETX_RXPDO_INCREMENT) + 2 + iCount;
                                    lInfoIndex = ETCConstants.ETC_TXPDO_INFOENTRIES + ((long)item.iConfigIndex * ETCConstants.ETX_RXPDO_INCREMENT) + 2 + iCount;
                                }
                                PDOParameter = null;
                                if (con.HostParameterSet.Contains(lEntryIndex))
                                {
                                    PDOParameter = con.HostParameterSet.GetParameter(lEntryIndex);
                                    // A key held by a parameter with another visible name, for
                                    // example after entries were reordered, is removed and
                                    // recreated for this entry.
                                    if (PDOParameter.VisibleName != stPara)
                                    {
                                        con.HostParameterSet.RemoveParameter(lEntryIndex);
                                        PDOParameter = null;
                                    }
                                }
                                if (PDOParameter == null)
                                {
                                    // New entry and info parameters use the localTypes structure
                                    // types whose sub-elements are filled below.
                                    PDOParameter = parameterSet.AddParameter(lEntryIndex, strDescription, strName, AccessRight.ReadWrite, AccessRight.ReadWrite, ChannelType.None, "localTypes:" + ETCConstants.ETC_PARAMETER_PDO_ENTRY, EntrySection);
                                }
                                InfoParameter = null;
                                if (con.HostParameterSet.Contains(lInfoIndex))
                                {
                                    InfoParameter = con.HostParameterSet.GetParameter(lInfoIndex);
                                    if (InfoParameter.VisibleName != stPara)
                                    {
                                        con.HostParameterSet.RemoveParameter(lInfoIndex);
                                        InfoParameter = null;
                                    }
                                }
                                if (InfoParameter == null)
                                {
                                    InfoParameter = parameterSet.AddParameter(lInfoIndex, strDescription, strName, AccessRight.None, AccessRight.ReadWrite, ChannelType.None, "localTypes:" + ETCConstants.ETC_PARAMETER_PDO_INFO, EntrySection);
                                }
                                if (PDOParameter != null)
                                {
                                    // The index is written as a hexadecimal IEC literal and
                                    // subindex, size and offset as decimal strings; AddData reads
                                    // index, subindex and size back through the IEC converter and
                                    // does not read the offset.
                                    string stValue = conv.GetInteger(entry.uiIndex, TypeClass.Int);
                                    PDOParameter.SubElements[ETCConstants.ETC_PARAMETER_ENTRY_INDEX].Value = stValue;
                                    PDOParameter.SubElements[ETCConstants.ETC_PARAMETER_ENTRY_SUBINDEX].Value = entry.usSubIndex.ToString();
                                    PDOParameter.SubElements[ETCConstants.ETC_PARAMETER_ENTRY_SIZE].Value = entry.uiSize.ToString();
                                    PDOParameter.SubElements[ETCConstants.ETC_PARAMETER_ENTRY_OFFSET].Value = entry.uiOffs.ToString();
                                    // Slot flags are written only where the parameter has those
                                    // sub-elements; where they are absent AddData loads them as
                                    // true.
                                    if (PDOParameter.SubElements.Contains(ETCConstants.ETC_PARAMETER_ENTRY_DEPENDONSLOT))
                                        PDOParameter.SubElements[ETCConstants.ETC_PARAMETER_ENTRY_DEPENDONSLOT].Value = entry.bDependOnSlot.ToString();

                                    if (PDOParameter.SubElements.Contains(ETCConstants.ETC_PARAMETER_ENTRY_DEPENDONSLOTGROUP))
                                        PDOParameter.SubElements[ETCConstants.ETC_PARAMETER_ENTRY_DEPENDONSLOTGROUP].Value = entry.bDependOnSlotGroup.ToString();
                                }
                                if (InfoParameter != null)
                                {
                                    // Name and type are wrapped in single quotes, which AddData
                                    // strips when loading.
                                    InfoParameter.SubElements[ETCConstants.ETC_PARAMETER_ENTRY_NAME].Value = '\'' + entry.sName + '\'';
                                    InfoParameter.SubElements[ETCConstants.ETC_PARAMETER_ENTRY_DATATYPE].Value = '\'' + entry.sDataType + '\'';
                                    InfoParameter.SubElements[ETCConstants.ETC_PARAMETER_ENTRY_DEFAULT].Value = "''";
                                    InfoParameter.SubElements[ETCConstants.ETC_PARAMETER_ENTRY_COMMENT].Value = "''";
                                }
                            }
                            iCount++;
                        }
                    }
                }
            }
            // Removes entry keys left from a longer list, starting right after the count and
            // stopping at the first gap. Example: shrinking from 5 to 3 entries removes offsets 2
            // + 3 and 2 + 4, then stops at 2 + 5.
            if (item.Type == PDOTYPE.RX)
            {
                int iCount = item.iPdoEntryCount;
                while (con.HostParameterSet.Contains(ETCConstants.ETC_RXPDO_ENTRIES + (item.iConfigIndex * ETCConstants.ETX_RXPDO_INCREMENT) + 2 + iCount))
                {
                    con.HostParameterSet.RemoveParameter(ETCConstants.ETC_RXPDO_ENTRIES + (item.iConfigIndex * ETCConstants.ETX_RXPDO_INCREMENT) + 2 + iCount);
                    iCount++;
                }
                iCount = item.iPdoEntryCount;
                while (con.HostParameterSet.Contains(ETCConstants.ETC_RXPDO_INFOENTRIES + (item.iConfigIndex * ETCConstants.ETX_RXPDO_INCREMENT) + 2 + iCount))
                {
                    con.HostParameterSet.RemoveParameter(ETCConstants.ETC_RXPDO_INFOENTRIES + (item.iConfigIndex * ETCConstants.ETX_RXPDO_INCREMENT) + 2 + iCount);
                    iCount++;
                }
            }
            if (item.Type == PDOTYPE.TX)
            {
                int iCount = item.iPdoEntryCount;
                while (con.HostParameterSet.Contains(ETCConstants.ETC_TXPDO_ENTRIES + (item.iConfigIndex * ETCConstants.ETX_RXPDO_INCREMENT) + 2 + iCount))
                {
                    con.HostParameterSet.RemoveParameter(ETCConstants.ETC_TXPDO_ENTRIES + (item.iConfigIndex * ETCConstants.ETX_RXPDO_INCREMENT) + 2 + iCount);
                    iCount++;
                }
                iCount = item.iPdoEntryCount;
                while (con.HostParameterSet.Contains(ETCConstants.ETC_TXPDO_INFOENTRIES + (item.iConfigIndex * ETCConstants.ETX_RXPDO_INCREMENT) + 2 + iCount))
                {
                    con.HostParameterSet.RemoveParameter(ETCConstants.ETC_TXPDO_INFOENTRIES + (item.iConfigIndex * ETCConstants.ETX_RXPDO_INCREMENT) + 2 + iCount);
                    iCount++;
                }
            }
            // Only a PDO on a sync manager triggers the channel rebuild; for others the channels
            // of the direction are left as they are.
            if (item.iSm > -1)
            {
                SaveMappingToConfig(PDOItems, item, con);
            }
        }

        /// <summary>
        /// Removes the entry and info parameters of item's declared entries, then empties item
        /// itself, so the caller's object no longer holds entries. For a PDO on a sync manager it
        /// calls SaveMappingToConfig with an empty list, which on a non-modular device removes
        /// every channel of that direction, writes a channel count of 0 and sets that direction's
        /// sync managers to length 0.
        /// </summary>
        public void DeleteAllEntries(ArrayList PDOItems, PDOITEM item, IConnector con)
        {
            if (con == null)
            {
                return;
            }
            if (item.Type == PDOTYPE.RX)
            {
                for (int i = 0; i < item.iPdoEntryCount; i++)
                {
                    if (con.HostParameterSet.Contains(ETCConstants.ETC_RXPDO_ENTRIES + (item.iConfigIndex * ETCConstants.ETX_RXPDO_INCREMENT) + 2 + i))
                    {
                        con.HostParameterSet.RemoveParameter(ETCConstants.ETC_RXPDO_ENTRIES + (item.iConfigIndex * ETCConstants.ETX_RXPDO_INCREMENT) + 2 + i);
                    }
                }
                for (int i = 0; i < item.iPdoEntryCount; i++)
                {
                    if (con.HostParameterSet.Contains(ETCConstants.ETC_RXPDO_INFOENTRIES + (item.iConfigIndex * ETCConstants.ETX_RXPDO_INCREMENT) + 2 + i))
                    {
                        con.HostParameterSet.RemoveParameter(ETCConstants.ETC_RXPDO_INFOENTRIES + (item.iConfigIndex * ETCConstants.ETX_RXPDO_INCREMENT) + 2 + i);
                    }
                }
            }
            if (item.Type == PDOTYPE.TX)
            {
                for (int i = 0; i < item.iPdoEntryCount; i++)
                {
                    if (con.HostParameterSet.Contains(ETCConstants.ETC_TXPDO_ENTRIES + (item.iConfigIndex * ETCConstants.ETX_RXPDO_INCREMENT) + 2 + i))
                    {
                        con.HostParameterSet.RemoveParameter(ETCConstants.ETC_TXPDO_ENTRIES + (item.iConfigIndex * ETCConstants.ETX_RXPDO_INCREMENT) + 2 + i);
                    }
                }
                for (int i = 0; i < item.iPdoEntryCount; i++)
                {
                    if (con.HostParameterSet.Contains(ETCConstants.ETC_TXPDO_INFOENTRIES + (item.iConfigIndex * ETCConstants.ETX_RXPDO_INCREMENT) + 2 + i))
                    {
                        con.HostParameterSet.RemoveParameter(ETCConstants.ETC_TXPDO_INFOENTRIES + (item.iConfigIndex * ETCConstants.ETX_RXPDO_INCREMENT) + 2 + i);
                    }
                }
            }
            item.Entry.Clear();
            item.iPdoEntryCount = 0;
            if (item.iSm > -1)
            {
                SaveMappingToConfig(new ArrayList(), item, con);
            }
        }

        /// <summary>
        /// Copies every PDO-level field of item into rxtxpdo, then writes excludes and entries. The
        /// exclude count is stored because AddData uses it to cap the split of the exclude list;
        /// the name goes in single quotes and the index as a hexadecimal IEC literal, the forms
        /// AddData reads back.
        /// </summary>
        public void AddConfigData(IParameter rxtxpdo, ArrayList PDOItems, PDOITEM item, IConnector con)
        {
            if (con == null)
            {
                return;
            }
            IConverterToIEC conv = SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, DisplayMode.Hexadecimal);
            rxtxpdo.SubElements[ETCConstants.ETC_PARAMETER_PDO_NUMBEROFEXCLUDES].Value = item.Exclude.Count.ToString();
            rxtxpdo.SubElements[ETCConstants.ETC_PARAMETER_PDO_NUMBEROFENTRIES].Value = item.iPdoEntryCount.ToString();
            string stValue = conv.GetInteger(item.uiIndex, TypeClass.Int);
            rxtxpdo.SubElements[ETCConstants.ETC_PARAMETER_PDO_INDEX].Value = stValue;
            rxtxpdo.SubElements[ETCConstants.ETC_PARAMETER_PDO_NAME].Value = '\'' + item.sName + '\'';
            rxtxpdo.SubElements[ETCConstants.ETC_PARAMETER_PDO_FIXED].Value = item.bFixed.ToString();
            rxtxpdo.SubElements[ETCConstants.ETC_PARAMETER_PDO_MANDATORY].Value = item.bMandatory.ToString();
            rxtxpdo.SubElements[ETCConstants.ETC_PARAMETER_PDO_VIRTUAL].Value = item.bVirtual.ToString();
            rxtxpdo.SubElements[ETCConstants.ETC_PARAMETER_PDO_SM].Value = item.iSm.ToString();
            rxtxpdo.SubElements[ETCConstants.ETC_PARAMETER_PDO_SU].Value = item.iSyncUnit.ToString();

            if (rxtxpdo.SubElements.Contains(ETCConstants.ETC_PARAMETER_PDO_DEPENDONSLOT))
                rxtxpdo.SubElements[ETCConstants.ETC_PARAMETER_PDO_DEPENDONSLOT].Value = item.bDependOnSlot.ToString();
            if (rxtxpdo.SubElements.Contains(ETCConstants.ETC_PARAMETER_PDO_DEPENDONSLOTGROUP))
                rxtxpdo.SubElements[ETCConstants.ETC_PARAMETER_PDO_DEPENDONSLOTGROUP].Value = item.bDependOnSlotGroup.ToString();

            // An empty exclude list deletes the parameter instead, since UpdateExcludes needs at
            // least one value.
            if (item.Exclude.Count > 0)
            {
                UpdateExcludes(item, con);
            }
            else
            {
                DeleteExcludes(item.Type, item.iConfigIndex, con);
            }
            AddAndUpdateEntries(PDOItems, item, con);
        }

        /// <summary>
        /// Appends item as the next PDO of its direction: the stored PDO count becomes its config
        /// index, its parameter is created or reused in subsection n + 1, the count rises by one
        /// and AddConfigData fills the parameter. Example: a stored RX count of 2 gives config
        /// index 2, subsection "RxPDO3" and a new count of 3. ETC_NORXPDO or ETC_NOTXPDO is read
        /// without a Contains check.
        /// </summary>
        public void AddPDOItem(ArrayList PDOItems, PDOITEM item, IConnector con)
        {
            if (con == null)
            {
                return;
            }
            IParameter Parameter = null;
            IParameterSection2 Section = null;
            IParameterSet2 parameterSet = null;
            IStringTable StringTable = null;
            try
            {
                parameterSet = (IParameterSet2)con.HostParameterSet;
                StringTable = parameterSet.StringTable;
            }
            catch
            {
            }
            string stSection;
            int index = 0;
            int txIndex = 0;
            if (item.Type == PDOTYPE.RX)
            {
                stSection = "RxPDO";
                Int32.TryParse(con.HostParameterSet.GetParameter(ETCConstants.ETC_NORXPDO).Value, out index);
                item.iConfigIndex = index;
            }
            else
            {
                stSection = "TxPDO";
                Int32.TryParse(con.HostParameterSet.GetParameter(ETCConstants.ETC_NOTXPDO).Value, out txIndex);
                item.iConfigIndex = txIndex;
            }
            Section = SectionHelper.GetOrCreateSection(parameterSet, null, stSection);
            if (Section != null)
            {
                IParameterSection2 SubSection = SectionHelper.GetOrCreateSection(parameterSet, Section, stSection + (item.iConfigIndex + 1).ToString());
                if (SubSection != null)
                {
                    IStringRef strName = StringTable.CreateStringRef("", "", "");
                    IStringRef strDescription = StringTable.CreateStringRef("", "", ETCConstants.ETC_PARAMETER_PDO_TYPE_RXTX);
                    if (item.Type == PDOTYPE.RX)
                    {
                        // An existing parameter at the key is reused, so appending over leftover
                        // keys rewrites them.
                        if (!con.HostParameterSet.Contains(ETCConstants.ETC_RXPDO_ENTRIES + (index * ETCConstants.ETX_RXPDO_INCREMENT)))
                        {
                            Parameter = parameterSet.AddParameter(ETCConstants.ETC_RXPDO_ENTRIES + (index * ETCConstants.ETX_RXPDO_INCREMENT), strDescription, strName, AccessRight.ReadWrite, AccessRight.ReadWrite, ChannelType.None, "localTypes:" + ETCConstants.ETC_PARAMETER_PDO_TYPE_RXTX, SubSection);
                        }
                        else
                        {
                            Parameter = con.HostParameterSet.GetParameter(ETCConstants.ETC_RXPDO_ENTRIES + (index * ETCConstants.ETX_RXPDO_INCREMENT));
                        }
                        item.iConfigIndex = index;
                        index++;
                        // The raised count makes the next AddPDOItem of this direction take the
                        // following key.
                        con.HostParameterSet.GetParameter(ETCConstants.ETC_NORXPDO).Value = index.ToString();
                    }
                    if (item.Type == PDOTYPE.TX)
                    {
                        if (!con.HostParameterSet.Contains(ETCConstants.ETC_TXPDO_ENTRIES + (txIndex * ETCConstants.ETX_RXPDO_INCREMENT)))
                        {
                            Parameter = parameterSet.AddParameter(ETCConstants.ETC_TXPDO_ENTRIES + (txIndex * ETCConstants.ETX_RXPDO_INCREMENT), strDescription, strName, AccessRight.ReadWrite, AccessRight.ReadWrite, ChannelType.None, "localTypes:" + ETCConstants.ETC_PARAMETER_PDO_TYPE_RXTX, SubSection);
                        }
                        else
                        {
                            Parameter = con.HostParameterSet.GetParameter(ETCConstants.ETC_TXPDO_ENTRIES + (txIndex * ETCConstants.ETX_RXPDO_INCREMENT));
                        }
                        item.iConfigIndex = txIndex;
                        txIndex++;
                        con.HostParameterSet.GetParameter(ETCConstants.ETC_NOTXPDO).Value = txIndex.ToString();
                    }
                }
            }
            // If the sections could not be created nothing is written and the count stays the
            // same, although item already carries the new config index.
            if (Parameter != null)
            {
                AddConfigData(Parameter, PDOItems, item, con);
            }
        }

        /// <summary>
        /// Rewrites the PDO parameter at item's current config index in place; the PDO count and
        /// the keys of other PDOs stay unchanged, and if no parameter is returned nothing is
        /// written.
        /// </summary>
        public void EditPDOItem(ArrayList PDOItems, PDOITEM item, IConnector con)
        {
            if (con == null)
            {
                return;
            }
            IParameter Parameter = null;
            if (item.Type == PDOTYPE.RX)
            {
                Parameter = con.HostParameterSet.GetParameter(ETCConstants.ETC_RXPDO_ENTRIES + (item.iConfigIndex * ETCConstants.ETX_RXPDO_INCREMENT));
            }
            if (item.Type == PDOTYPE.TX)
            {
                Parameter = con.HostParameterSet.GetParameter(ETCConstants.ETC_TXPDO_ENTRIES + (item.iConfigIndex * ETCConstants.ETX_RXPDO_INCREMENT));
            }
            if (Parameter != null)
            {
                AddConfigData(Parameter, PDOItems, item, con);
            }
        }

        /// <summary>
        /// Removes the PDO, exclude and entry parameters of every PDO, resets the PDO counts to 0
        /// and removes all channels of each direction present in PDOItems. It works on clones, so
        /// DeleteAllEntries empties the copies while the items in PDOItems keep their entries.
        /// </summary>
        public void DeleteAllPdos(IConnector con, ArrayList PDOItems)
        {
            if (con == null)
            {
                return;
            }
            ArrayList ItemsCopy = new ArrayList();
            foreach (PDOITEM item in PDOItems)
            {
                PDOITEM newItem = new PDOITEM();

                newItem.Clone(item);
                ItemsCopy.Add(newItem);
            }
            // The loop runs once per item, but the first item of a direction does all the work: it
            // sets the stored count to 0, so later items of that direction find nothing left to
            // remove.
            foreach (PDOITEM item in ItemsCopy)
            {
                if (item.Type == PDOTYPE.RX)
                {
                    Int32.TryParse(con.HostParameterSet.GetParameter(ETCConstants.ETC_NORXPDO).Value, out int rxIndex);
                    for (int i = 0; i < rxIndex; i++)
                    {
                        con.HostParameterSet.RemoveParameter(ETCConstants.ETC_RXPDO_ENTRIES + (i * ETCConstants.ETX_RXPDO_INCREMENT));
                        DeleteExcludes(item.Type, i, con);
                        foreach (PDOITEM entryItem in ItemsCopy)
                        {
                            // Entries are deleted through the clone whose config index matches;
                            // DeleteAllEntries sets its entry count to 0, so a later pass skips
                            // it.
                            if (entryItem.Type == item.Type && entryItem.iConfigIndex == i && entryItem.iPdoEntryCount > 0)
                                DeleteAllEntries(PDOItems, entryItem, con);
                        }
                    }
                    con.HostParameterSet.GetParameter(ETCConstants.ETC_NORXPDO).Value = "0";
                    int iLastChannelNumber = 0;
                    if (con.HostParameterSet.Contains(ETCConstants.ETC_MAPNUMBEROFOUTPUTS))
                    {
                        Int32.TryParse(con.HostParameterSet.GetParameter(ETCConstants.ETC_MAPNUMBEROFOUTPUTS).Value, out iLastChannelNumber);
                        //Alle restlichen überlüssigen Parameter entfernen
                        for (int i = 0; i <= iLastChannelNumber; i++)
                        {
                            // Removes channel keys ETC_OUT + 1 through ETC_OUT + old count + 1
                            // where present.
                            if (con.HostParameterSet.Contains(ETCConstants.ETC_OUT + (int)i + 1))
                            {
                                con.HostParameterSet.RemoveParameter(ETCConstants.ETC_OUT + (int)i + 1);
                            }
                        }
                        //die Anzahl die hier für notwendig ist wird geschrieben
                        con.HostParameterSet.GetParameter(ETCConstants.ETC_MAPNUMBEROFOUTPUTS).Value = "0";
                    }
                }
                if (item.Type == PDOTYPE.TX)
                {
                    Int32.TryParse(con.HostParameterSet.GetParameter(ETCConstants.ETC_NOTXPDO).Value, out int txIndex);
                    for (int i = 0; i < txIndex; i++)
                    {
                        con.HostParameterSet.RemoveParameter(ETCConstants.ETC_TXPDO_ENTRIES + (i * ETCConstants.ETX_RXPDO_INCREMENT));
                        DeleteExcludes(item.Type, i, con);
                        foreach (PDOITEM entryItem in ItemsCopy)
                        {
                            if (entryItem.Type == item.Type && entryItem.iConfigIndex == i && entryItem.iPdoEntryCount > 0)
                                DeleteAllEntries(PDOItems, entryItem, con);
                        }
                    }
                    con.HostParameterSet.GetParameter(ETCConstants.ETC_NOTXPDO).Value = "0";
                    int iLastChannelNumber = 0;
                    if (con.HostParameterSet.Contains(ETCConstants.ETC_MAPNUMBEROFINPUTS))
                    {
                        Int32.TryParse(con.HostParameterSet.GetParameter(ETCConstants.ETC_MAPNUMBEROFINPUTS).Value, out iLastChannelNumber);
                        //Alle restlichen überlüssigen Parameter entfernen
                        for (int i = 0; i <= iLastChannelNumber; i++)
                        {
                            if (con.HostParameterSet.Contains(ETCConstants.ETC_INP + (int)i + 1))
                            {
                                con.HostParameterSet.RemoveParameter(ETCConstants.ETC_INP + (int)i + 1);
                            }
                        }
                        //die Anzahl die hier für notwendig ist wird geschrieben
                        con.HostParameterSet.GetParameter(ETCConstants.ETC_MAPNUMBEROFINPUTS).Value = "0";
                    }
                }
            }
        }

        /// <summary>
        /// Deletes item from the stored configuration. Deleting the PDO with the highest config
        /// index only removes its keys and lowers the count. Any other position removes the
        /// parameters of every PDO of that direction, sets the count to 0 and re-adds every other
        /// PDO of that direction through AddPDOItem in PDOItems order, which reassigns consecutive
        /// config indices. Example: RX PDOs 0, 1 and 2 with 1 deleted are re-added as 0 and 1.
        /// </summary>
        public void DeletePDOItem(ArrayList PDOItems, PDOITEM item, IConnector con)
        {
            if (con == null)
            {
                return;
            }
            if (item.Type == PDOTYPE.RX)
            {
                int index = 0;
                Int32.TryParse(con.HostParameterSet.GetParameter(ETCConstants.ETC_NORXPDO).Value, out index);
                int iConfigIndex = item.iConfigIndex;
                // A config index one below the count marks the last PDO of its direction, whose
                // removal moves no other keys.
                if ((iConfigIndex + 1) == index)
                {
                    con.HostParameterSet.RemoveParameter(ETCConstants.ETC_RXPDO_ENTRIES + (iConfigIndex * ETCConstants.ETX_RXPDO_INCREMENT));
                    DeleteExcludes(item.Type, iConfigIndex, con);
                    if (item.iPdoEntryCount > 0)
                    {
                        DeleteAllEntries(PDOItems, item, con);
                    }
                    index--;
                    con.HostParameterSet.GetParameter(ETCConstants.ETC_NORXPDO).Value = index.ToString();
                }
                else
                {
                    int preindex = 0;
                    int pdoIndex = 0;
                    for (preindex = 0; preindex < index; preindex++)
                    {
                        con.HostParameterSet.RemoveParameter(ETCConstants.ETC_RXPDO_ENTRIES + (preindex * ETCConstants.ETX_RXPDO_INCREMENT));
                        DeleteExcludes(item.Type, preindex, con);
                        // Finds the next RX item in PDOItems and deletes its entries through a
                        // clone, so the item in PDOItems keeps the entries that AddPDOItem writes
                        // back below.
                        PDOITEM preitem = (PDOITEM)PDOItems[pdoIndex];
                        while (preitem.Type != PDOTYPE.RX && pdoIndex < PDOItems.Count)
                        {
                            pdoIndex++;
                            preitem = (PDOITEM)PDOItems[pdoIndex];
                        }
                        if (preitem.iPdoEntryCount > 0 && preitem.Type == PDOTYPE.RX)
                        {
                            PDOITEM delItem = new PDOITEM();
                            delItem.Clone(preitem);
                            DeleteAllEntries(PDOItems, delItem, con);
                            pdoIndex++;
                        }
                    }
                    preindex = 0;
                    con.HostParameterSet.GetParameter(ETCConstants.ETC_NORXPDO).Value = preindex.ToString();
                    // AddPDOItem gives each re-added item the next free config index and rewrites
                    // all its data, excludes and entries included; the deleted item is recognised
                    // by its old config index.
                    foreach (PDOITEM preitem in PDOItems)
                    {
                        if (preitem.Type == PDOTYPE.RX && preitem.iConfigIndex != iConfigIndex)
                        {
                            AddPDOItem(PDOItems, preitem, con);
                        }
                    }
                }
            }
            // The TX branch follows the RX branch, with bounds checks while searching PDOItems for
            // the next TX item.
            if (item.Type == PDOTYPE.TX)
            {
                int txIndex = 0;
                Int32.TryParse(con.HostParameterSet.GetParameter(ETCConstants.ETC_NOTXPDO).Value, out txIndex);
                int iConfigIndex = item.iConfigIndex;
                if ((iConfigIndex + 1) == txIndex)
                {
                    con.HostParameterSet.RemoveParameter(ETCConstants.ETC_TXPDO_ENTRIES + (iConfigIndex * ETCConstants.ETX_RXPDO_INCREMENT));
                    DeleteExcludes(item.Type, iConfigIndex, con);
                    if (item.iPdoEntryCount > 0)
                    {
                        DeleteAllEntries(PDOItems, item, con);
                    }
                    txIndex--;
                    con.HostParameterSet.GetParameter(ETCConstants.ETC_NOTXPDO).Value = txIndex.ToString();
                }
                else
                {
                    int preindex = 0;
                    int pdoIndex = 0;
                    for (preindex = 0; preindex < txIndex; preindex++)
                    {
                        con.HostParameterSet.RemoveParameter(ETCConstants.ETC_TXPDO_ENTRIES + (preindex * ETCConstants.ETX_RXPDO_INCREMENT));
                        DeleteExcludes(item.Type, preindex, con);
                        if (pdoIndex < PDOItems.Count)
                        {
                            PDOITEM preitem = (PDOITEM)PDOItems[pdoIndex];
                            while (preitem.Type != PDOTYPE.TX && pdoIndex < PDOItems.Count)
                            {
                                pdoIndex++;
                                if (pdoIndex < PDOItems.Count)
                                {
                                    preitem = (PDOITEM)PDOItems[pdoIndex];
                                }
                            }
                            if (preitem.iPdoEntryCount > 0 && preitem.Type == PDOTYPE.TX)
                            {
                                PDOITEM delItem = new PDOITEM();
                                delItem.Clone(preitem);
                                DeleteAllEntries(PDOItems, delItem, con);
                                pdoIndex++;
                            }
                        }
                    }
                    preindex = 0;
                    con.HostParameterSet.GetParameter(ETCConstants.ETC_NOTXPDO).Value = preindex.ToString();
                    foreach (PDOITEM preitem in PDOItems)
                    {
                        if (preitem.Type == PDOTYPE.TX && preitem.iConfigIndex != iConfigIndex)
                        {
                            AddPDOItem(PDOItems, preitem, con);
                        }
                    }
                }
            }
        }
	}
}
