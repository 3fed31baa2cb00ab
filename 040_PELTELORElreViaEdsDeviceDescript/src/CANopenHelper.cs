/*
 * Reads tool settings and the SDO download lists for a CANopen device from INI and EDS/DCF data.
 * GetToolSection collects the numbered tool sections named by the "tools" section. GetSDOTimeout
 * and GetUserSDO then search that list, in list order, for an SDO timeout and for user-supplied
 * SDO strings to send before or after configuration. GetDCFSDOList walks the EDS object dictionary
 * from the manufacturer-specific start upward, then the fixed objects of each module listed in the
 * DCF. It keeps each writable entry for which DCFParameterValueAvailable finds a DCF value that
 * differs from the default.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceObject.DeviceDescriptionBuilder;
using PELTELOR.ElreVia.EdsFiles;
using PELTELOR.ElreVia.IniFiles;

namespace PELTELOR.ElreVia.EdsDeviceDescriptionConverter
{
    public abstract class CANopenHelper
    {
        /// <summary>
        /// Returns the existing sections tool1..toolN, where N is the integer in "items" of the
        /// "tools" section. With items=3 it tries tool1, tool2 and tool3 and drops any that
        /// ReadSection doesn't find, so the list can be shorter than N. A missing "tools" section,
        /// a missing "items" entry, or a non-numeric or negative count gives an empty list.
        /// </summary>
        public static List<IniSection> GetToolSection(IniFile iniFile)
        {
            IniSection section = null;
            List<IniSection> lSections = new List<IniSection>();
            int uiItems = 0;
            if ((section = iniFile.ReadSection("tools")) != null)
            {
                IniSectionEntry entry = section.GetSectionEntry("items");
                if (entry != null)
                {
                    // A failed parse sets uiItems to 0, so the loop below then reads no tool
                    // sections.
                    int.TryParse(entry.GetValue(), out uiItems);
                }
            }

            for (int i = 0; i < uiItems; i++)
            {
                // Section names are 1-based, hence i + 1.
                section = iniFile.ReadSection("tool" + (i + 1).ToString());
                if (section != null)
                {
                    lSections.Add(section);
                }
            }
            return lSections;
        }

        /// <summary>
        /// The first section in list order whose "sdotimeoutus" value parses as a uint decides the
        /// result, and later sections are not read. Missing entries and values that don't parse
        /// (negative, fractional, text) are skipped. With no match it returns false with the
        /// timeout at 0, so callers must check the return value rather than the number.
        /// </summary>
        public static bool GetSDOTimeout(List<IniSection> lToolSection, out uint uiSDOTimeout)
        {
            uiSDOTimeout = 0;
            string stIniEntry = "sdotimeoutus";

            foreach (IniSection section in lToolSection)
            {
                IniSectionEntry entry = section.GetSectionEntry(stIniEntry);
                if (entry != null)
                {
                    uint uiTemp = 0;
                    if (uint.TryParse(entry.GetValue(), out uiTemp))
                    {
                        uiSDOTimeout = uiTemp;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The count comes from "sendbefore" or "sendafter", chosen by bSendBeforeConfig, and the
        /// strings come from that key plus "config" and a decimal number starting at 1. For
        /// sendafter=2 it reads sendafterconfig1 and sendafterconfig2. Strings from all sections
        /// are appended in section order, unparsed, and missing numbered keys are skipped. A null
        /// or empty section list gives an empty list.
        /// </summary>
        public static List<string> GetUserSDO(bool bSendBeforeConfig, List<IniSection> lToolSection)
        {
            List<string> lUserSDOs = new List<string>();

            if (lToolSection != null && lToolSection.Count > 0)
            {
                foreach (IniSection section in lToolSection)
                {
                    string stIniEntry = bSendBeforeConfig ? "sendbefore" : "sendafter";

                    int iNumEntries = 0;
                    IniSectionEntry entry = section.GetSectionEntry(stIniEntry);
                    if (entry != null)
                    {
                        int.TryParse(entry.GetValue(), out iNumEntries);
                    }

                    // A zero, negative or unparsable count leaves this section contributing
                    // nothing.
                    if (iNumEntries > 0)
                    { // User SDO's found
                        for (int i = 1; i <= iNumEntries; i++)
                        {
                            entry = section.GetSectionEntry(stIniEntry + "config" + i.ToString());
                            if (entry != null)
                            {
                                string stConfig = entry.GetValue();
                                lUserSDOs.Add(stConfig);
                            }
                        }
                    }
                }
            }

            return lUserSDOs;
        }

        /// <summary>
        /// Names are lowercase hex without prefix: index 0x2001 with sub-index 0x0A gives
        /// "2001suba", and an object without sub-entries gives "2001". Objects with sub-entries are
        /// checked for sub-indices 0 up to the sub-entry count minus one. The others are checked
        /// once with sub-index -1.
        /// </summary>
        public static List<string> GetDCFSDOList(CanEdsFile edsFile)
        {
            List<string> lDCFSDOs = new List<string>();

            uint uiNumObjects = edsFile.GetNumOfObjectsInRange(0, 0xFFFF);
            // The EDS file is enumerated by 1-based position, and GetObjectIndexInRange turns each
            // position into the object index.
            for (int i = 1; i <= uiNumObjects; i++)
            {
                uint uiIndex = edsFile.GetObjectIndexInRange(0, 0xFFFF, i);
                // Indices below the manufacturer-specific start are never added here; the module
                // loop below has no such lower bound.
                if (uiIndex >= (int)eObject_Dictionary.ObjID_ManufSpecific_Start)   // no items before 0x2000 (manufacturer specific)
                {

                    int iNumOfSubEntries = edsFile.GetSubNumber((int)uiIndex, true);
                    if (iNumOfSubEntries > 0)
                    {
                        for (int iSubIndex = 0; iSubIndex < iNumOfSubEntries; iSubIndex++)
                        {
                            AccessType access = edsFile.GetAccessType((int)uiIndex, iSubIndex);
                            // Only None and ReadOnly are excluded, so every other access type
                            // counts as writable.
                            if (access != AccessType.None && access != AccessType.ReadOnly)
                            {
                                if (DCFParameterValueAvailable(edsFile, (int)uiIndex, iSubIndex))
                                {
                                    lDCFSDOs.Add(uiIndex.ToString("x") + "sub" + iSubIndex.ToString("x"));
                                }
                            }
                        }
                    }
                    else
                    {
                        AccessType access = edsFile.GetAccessType((int)uiIndex, -1);
                        if (access != AccessType.None && access != AccessType.ReadOnly)
                        {
                            if (DCFParameterValueAvailable(edsFile, (int)uiIndex, -1))
                            {
                                lDCFSDOs.Add(uiIndex.ToString("x"));
                            }
                        }
                    }
                }
            }

            if (edsFile.bHasModules == true && edsFile.DCFHasModuleList() == true)
            {
                ushort prevModuleNumber = 0;
                List<ushort> lModulesInDCF = edsFile.DCFGetModuleList();
                // Sorting puts equal module numbers next to each other, so the comparison with the
                // previous number handles each module once. Because prevModuleNumber starts at 0,
                // a module number 0 at the front is treated as already handled.
                lModulesInDCF.Sort();

                foreach (ushort ushModuleNumber in lModulesInDCF)
                {
                    if (prevModuleNumber != ushModuleNumber)
                    {
                        // Fixed objects are requested by 1-based position, and an index of 0 or
                        // less is skipped.
                        int uiNumOfModuleParams = edsFile.GetNrOfFixedObjects(ushModuleNumber);

                        for (int modPara = 1; modPara <= uiNumOfModuleParams; modPara++)
                        {
                            int uiModIndex = edsFile.GetFixedObjectModule(ushModuleNumber, modPara);

                            if (uiModIndex > 0)
                            {
                                int uiModSubIndex = edsFile.GetSubNumber(uiModIndex, true);
                                if (uiModSubIndex > 0x0)
                                {
                                    for (int iModSubIndex = 0; iModSubIndex < uiModSubIndex; iModSubIndex++)
                                    {
                                        AccessType access = edsFile.GetAccessType(uiModIndex, iModSubIndex);

                                        if (access != AccessType.None && access != AccessType.ReadOnly)
                                        {
                                            if (DCFParameterValueAvailable(edsFile, (int)uiModIndex, iModSubIndex))
                                            {
                                                lDCFSDOs.Add(uiModIndex.ToString("x") + "sub" + iModSubIndex.ToString("x"));
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    AccessType access = edsFile.GetAccessType(uiModIndex, -1);
                                    if (access != AccessType.None && access != AccessType.ReadOnly)
                                    {
                                        if (DCFParameterValueAvailable(edsFile, (int)uiModIndex, -1))
                                        {
                                            lDCFSDOs.Add(uiModIndex.ToString("x"));
                                        }
                                    }
                                }
                            }
                        }
                    }


                    prevModuleNumber = ushModuleNumber;
                }
            }

            return lDCFSDOs;
        }

        /// <summary>
        /// Returns true when the DCF holds a parameter value and either there is no default or the
        /// value differs from it. Signed integers are compared as int, Boolean and unsigned types
        /// as uint, and REAL as text. A default on any other type, such as strings, 64-bit values
        /// or domains, gives false even if the values differ. Without a default, any type with a
        /// value gives true.
        /// </summary>
        public static bool DCFParameterValueAvailable(CanEdsFile edsFile, int iIndex, int iSubIdx)
        {
            bool bAddObject = false;

            string stParameterValue = edsFile.GetParameterValue(iIndex, iSubIdx);
            if (!string.IsNullOrEmpty(stParameterValue))
            {
                bAddObject = true;
                string stDefaultValue = edsFile.GetDefaultValue(iIndex, iSubIdx);

                if (!string.IsNullOrEmpty(stDefaultValue))
                { // default value available
                    int iVarType = edsFile.GetDataTypeIndex(iIndex, iSubIdx);

                    switch (iVarType)
                    {
                        case (int)eDatatype_ASN1.ObjType_Integer8:
                        case (int)eDatatype_ASN1.ObjType_Integer16:
                        case (int)eDatatype_ASN1.ObjType_Integer32:
                        case (int)eDatatype_ASN1.ObjType_Integer24: // Integer24 only in Manager available
                        {
                            int iParameter = edsFile.GetParameterIntValue(iIndex, iSubIdx);
                            int iDefault = edsFile.GetDefaultIntValue(iIndex, iSubIdx);
                            if (iParameter == iDefault)
                            {
                                bAddObject = false; // Parameter and Default identically
                            }
                        }
                        break;
                        case (int)eDatatype_ASN1.ObjType_Boolean:
                        case (int)eDatatype_ASN1.ObjType_Unsigned8:
                        case (int)eDatatype_ASN1.ObjType_Unsigned16:
                        case (int)eDatatype_ASN1.ObjType_Unsigned32:
                        case (int)eDatatype_ASN1.ObjType_Unsigned24:// Unsigned24 only in Manager available
                        {
                            uint uiParameter = edsFile.GetParameterUIntValue(iIndex, iSubIdx);
                            uint uiDefault = edsFile.GetDefaultUIntValue(iIndex, iSubIdx);
                            if (uiParameter == uiDefault)
                            {
                                bAddObject = false; // Parameter and Default identically
                            }
                        }
                        break;
                        case (int)eDatatype_ASN1.ObjType_FloatingPoint4:    // Floating point numbers are always strings in the EDS
                        {
                            // Trimming and turning commas into dots makes "1,5" equal "1.5", but
                            // "1.50" and "1.5" still differ because no number is parsed.
                            stDefaultValue = stDefaultValue.Trim();
                            stDefaultValue = stDefaultValue.Replace(',', '.');
                            stParameterValue = stParameterValue.Trim();
                            stParameterValue = stParameterValue.Replace(',', '.');
                            if (stDefaultValue.Equals(stParameterValue))
                            {
                                bAddObject = false; // Parameter and Default identically
                            }
                        }
                        break;
                        default:
                        {
                            bAddObject = false;
                        }
                        break;
                    }
                }
            }
            return bAddObject;
        }


    }
}
