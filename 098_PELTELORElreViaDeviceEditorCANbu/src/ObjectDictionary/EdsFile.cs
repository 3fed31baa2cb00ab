using System;
using System.Collections.Generic;
using System.Windows.Forms;

using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice.ObjectDictionary
{
    #region Common

    public class VariableMapping
    {
        /// <summary>
        /// Flag indicating if the variable shall be created.
        /// This is created, only if the Flag is set
        /// </summary>
        public bool bCreateVariable;

        /// <summary>
        /// Name of the variable to be mapped from the custom object range.
        /// </summary>
        public string stVariable;

        /// <summary>
        /// The default name of the variable that can be mapped from the custom object.
        /// </summary>
        public string stDefaultVariable;
    }

    /// <summary>
    /// Holds the bounds as the text written into the EDS, e.g. "0x0" and "0xFFFFFFFF".
    /// </summary>
    public class ObjectLimits
    {
        /// <summary>
        /// The lower limit.
        /// </summary>
        public string LowLimit = "";

        /// <summary>
        /// The high limit.
        /// </summary>
        public string HighLimit = "";

        public ObjectLimits(string LowLimit, string HighLimit)
        {
            this.LowLimit = LowLimit;
            this.HighLimit = HighLimit;
        }
    }

    #endregion

    /// <summary>
    /// This static class provides some methods to convert a DataTypes value to a string
    /// that is needed for the DeviceData objects
    /// </summary>
    public static class DataTypesExtension
    {
        #region public static string GetIECType(this DataTypes dt)

        /// <summary>
        /// Returns the IEC string for a DataTypes object
        /// </summary>
        /// <param name="dt">The data type object</param>
        /// <returns>The corresponding IEC string</returns>
        public static string GetIECType(this DataTypes dt)
        {
            // The switch uses GetTypeClass, so a CANopen type arrives here already widened. For
            // example, INTEGER24 arrives as INT32 and yields "std:DINT".
            switch (dt.GetTypeClass())
            {
                case Core.LanguageModel.TypeClass.BOOL:
                    return "std:BOOL";
                case Core.LanguageModel.TypeClass.BIT:
                    return "std:BIT";
                case Core.LanguageModel.TypeClass.INT8:
                    return "std:SINT";
                case Core.LanguageModel.TypeClass.INT16:
                    return "std:INT";
                case Core.LanguageModel.TypeClass.INT32:
                    return "std:DINT";
                case Core.LanguageModel.TypeClass.UINT8:
                    return "std:USINT";
                case Core.LanguageModel.TypeClass.UINT16:
                    return "std:UINT";
                case Core.LanguageModel.TypeClass.UINT32:
                    return "std:UDINT";
                case Core.LanguageModel.TypeClass.UINT64:
                    return "std:ULINT";
                case Core.LanguageModel.TypeClass.REAL32:
                    return "std:REAL";
                case Core.LanguageModel.TypeClass.REAL64:
                    return "std:LREAL";
                case Core.LanguageModel.TypeClass.INT64:
                    return "std:LINT";
                case Core.LanguageModel.TypeClass.LWORD:
                    return "std:LWORD";
                case Core.LanguageModel.TypeClass.TOD:
                    return "std:TIME_OF_DAY";
                case Core.LanguageModel.TypeClass.STRING:
                    return "std:STRING";
                case Core.LanguageModel.TypeClass.WSTRING:
                    return "std:WSTRING";

                // Type classes without an IEC name give an empty string, so callers have to test
                // for it. These include USERDEF (TIME_OF_DAY, TIME_DIFFERENCE) and ERROR (unknown
                // values).
                default:
                    return String.Empty;
            }
        }

        #endregion

        #region public static string GetSafeIECType(this DataTypes dt)

        /// <summary>
        /// Returns the IEC string for a DataTypes object if the device is a safety device
        /// </summary>
        /// <param name="dt">The data type object</param>
        /// <returns>The corresponding IEC string</returns>
        public static string GetSafeIECType(this DataTypes dt)
        {
            // Same lookup as GetIECType but with safety types. BOOL and BIT both become
            // "std:SAFEBOOL".
            switch (dt.GetTypeClass())
            {
                case Core.LanguageModel.TypeClass.BOOL:
                    return "std:SAFEBOOL";
                case Core.LanguageModel.TypeClass.BIT:
                    return "std:SAFEBOOL";
                case Core.LanguageModel.TypeClass.INT8:
                    return "std:SAFESINT";
                case Core.LanguageModel.TypeClass.INT16:
                    return "std:SAFEINT";
                case Core.LanguageModel.TypeClass.INT32:
                    return "std:SAFEDINT";
                case Core.LanguageModel.TypeClass.UINT8:
                    return "std:SAFEUSINT";
                case Core.LanguageModel.TypeClass.UINT16:
                    return "std:SAFEUINT";
                case Core.LanguageModel.TypeClass.UINT32:
                    return "std:SAFEUDINT";
                case Core.LanguageModel.TypeClass.UINT64:
                    return "std:SAFEULINT";
                case Core.LanguageModel.TypeClass.REAL32:
                    return "std:SAFEREAL";
                case Core.LanguageModel.TypeClass.REAL64:
                    return "std:SAFELREAL";
                case Core.LanguageModel.TypeClass.INT64:
                    return "std:SAFELINT";
                case Core.LanguageModel.TypeClass.LWORD:
                    return "std:SAFELWORD";

                // Strings and user-defined types have no safety type here, so they also return an
                // empty string.
                default:
                    return String.Empty;
            }
        }

        #endregion

        #region public static Core.LanguageModel.TypeClass GetTypeClass(this DataTypes dt)

        /// <summary>
        /// Returns the PLC type for a DataTypes object
        /// </summary>
        /// <param name="dt">The data type object</param>
        /// <returns>The corresponding PLC type</returns>
        public static Core.LanguageModel.TypeClass GetTypeClass(this DataTypes dt)
        {
            // Odd-width integers widen to the next PLC type: 24 bits to 32, and 40, 48 and 56 bits
            // to 64. All three string kinds share STRING.
            switch (dt)
            {
                case DataTypes.BOOLEAN:
                    return Core.LanguageModel.TypeClass.BOOL;
                case DataTypes.INTEGER8:
                    return Core.LanguageModel.TypeClass.INT8;
                case DataTypes.INTEGER16:
                    return Core.LanguageModel.TypeClass.INT16;
                case DataTypes.INTEGER32:
                    return Core.LanguageModel.TypeClass.INT32;
                case DataTypes.UNSIGNED8:
                    return Core.LanguageModel.TypeClass.UINT8;
                case DataTypes.UNSIGNED16:
                    return Core.LanguageModel.TypeClass.UINT16;
                case DataTypes.UNSIGNED32:
                    return Core.LanguageModel.TypeClass.UINT32;
                case DataTypes.REAL32:
                    return Core.LanguageModel.TypeClass.REAL32;
                case DataTypes.VISIBLE_STRING:
                    return Core.LanguageModel.TypeClass.STRING;
                case DataTypes.OCTET_STRING:
                    return Core.LanguageModel.TypeClass.STRING;
                case DataTypes.UNICODE_STRING:
                    return Core.LanguageModel.TypeClass.STRING;
                case DataTypes.TIME_OF_DAY:
                    return Core.LanguageModel.TypeClass.USERDEF;
                case DataTypes.TIME_DIFFERENCE:
                    return Core.LanguageModel.TypeClass.USERDEF;
                case DataTypes.INTEGER24:
                    return Core.LanguageModel.TypeClass.INT32;
                case DataTypes.REAL64:
                    return Core.LanguageModel.TypeClass.REAL64;
                case DataTypes.INTEGER40:
                    return Core.LanguageModel.TypeClass.INT64;
                case DataTypes.INTEGER48:
                    return Core.LanguageModel.TypeClass.INT64;
                case DataTypes.INTEGER56:
                    return Core.LanguageModel.TypeClass.INT64;
                case DataTypes.INTEGER64:
                    return Core.LanguageModel.TypeClass.INT64;
                case DataTypes.UNSIGNED24:
                    return Core.LanguageModel.TypeClass.UINT32;
                case DataTypes.UNSIGNED40:
                    return Core.LanguageModel.TypeClass.UINT64;
                case DataTypes.UNSIGNED48:
                    return Core.LanguageModel.TypeClass.UINT64;
                case DataTypes.UNSIGNED56:
                    return Core.LanguageModel.TypeClass.UINT64;
                case DataTypes.UNSIGNED64:
                    return Core.LanguageModel.TypeClass.UINT64;
                default:
                    return Core.LanguageModel.TypeClass.ERROR;
            }
        }

        #endregion

        #region public static uint GetDataTypeSize(this DataTypes dt)

        /// <summary>
        /// Byte size of the PLC type the value is held in, not its bus width, matching the widening
        /// in GetTypeClass. For example, INTEGER24 gives 4 and UNSIGNED40 gives 8. Strings, time
        /// types and unknown values give 0.
        /// </summary>
        public static uint GetDataTypeSize(this DataTypes dt)
        {
            switch (dt)
            {
                case DataTypes.BOOLEAN:
                    return 1;
                case DataTypes.INTEGER8:
                    return 1;
                case DataTypes.INTEGER16:
                    return 2;
                case DataTypes.INTEGER32:
                    return 4;
                case DataTypes.UNSIGNED8:
                    return 1;
                case DataTypes.UNSIGNED16:
                    return 2;
                case DataTypes.UNSIGNED32:
                    return 4;
                case DataTypes.REAL32:
                    return 4;
                case DataTypes.VISIBLE_STRING:
                    return 0;
                case DataTypes.OCTET_STRING:
                    return 0;
                case DataTypes.UNICODE_STRING:
                    return 0;
                case DataTypes.TIME_OF_DAY:
                    return 0;
                case DataTypes.TIME_DIFFERENCE:
                    return 0;
                case DataTypes.INTEGER24:
                    return 4;
                case DataTypes.REAL64:
                    return 8;
                case DataTypes.INTEGER40:
                    return 8;
                case DataTypes.INTEGER48:
                    return 8;
                case DataTypes.INTEGER56:
                    return 8;
                case DataTypes.INTEGER64:
                    return 8;
                case DataTypes.UNSIGNED24:
                    return 4;
                case DataTypes.UNSIGNED40:
                    return 8;
                case DataTypes.UNSIGNED48:
                    return 8;
                case DataTypes.UNSIGNED56:
                    return 8;
                case DataTypes.UNSIGNED64:
                    return 8;
                default:
                    return 0;
            }
        }

        #endregion
    }

    /// <summary>
    /// This static class provides some methods to convert an AccessType object
    /// into an EDS string
    /// </summary>
    public static class AccessTypesExtension
    {
        /// <summary>
        /// Converts an AccessTypes object to an EDS string
        /// </summary>
        /// <param name="access">The value to convert</param>
        /// <returns>The EDS string of the access type</returns>
        public static string GetEDSString(this AccessTypes access)
        {
            // Inverse of ParseString. Any value outside the six listed throws.
            switch (access)
            {
                case AccessTypes.ACCESS_CONST:
                    return "const";
                case AccessTypes.ACCESS_RO:
                    return "ro";
                case AccessTypes.ACCESS_RW:
                    return "rw";
                case AccessTypes.ACCESS_RWR:
                    return "rwr";
                case AccessTypes.ACCESS_RWW:
                    return "rww";
                case AccessTypes.ACCESS_WO:
                    return "wo";
                default:
                    throw new Exception("Unknown AccessType!");
            }
        }

        /// <summary>
        /// Tries to convert a string into a AccessTypes enum value
        /// </summary>
        /// <param name="stValue">The string value to parse</param>
        /// <returns>The assoziated AccessTypes enum value</returns>
        public static AccessTypes ParseString(string stValue)
        {
            // Trims and lower-cases first, so " RW " parses as ACCESS_RW. A null string throws on
            // Trim, and unknown text throws below.
            switch (stValue.Trim().ToLowerInvariant())
            {
                case "const":
                    return AccessTypes.ACCESS_CONST;
                case "ro":
                    return AccessTypes.ACCESS_RO;
                case "rw":
                    return AccessTypes.ACCESS_RW;
                case "rwr":
                    return AccessTypes.ACCESS_RWR;
                case "rww":
                    return AccessTypes.ACCESS_RWW;
                case "wo":
                    return AccessTypes.ACCESS_WO;
                default:
                    throw new Exception("Unknown Access Type!");
            }
        }
    }

    /// <summary>
    /// This class is for the required minimum Identity Object entries and their default values.
    /// </summary>
    public class IdentityObject
    {
        /// <summary>
        /// The vendor id
        /// </summary>
        public uint uiVendorID = 0;

        /// <summary>
        /// The VendorID od object
        /// </summary>
        public IODSimpleObject VendorObj;

        /// <summary>
        /// The product code
        /// </summary>
        public uint uiProductCode = 0;

        /// <summary>
        /// The ProductCode od object
        /// </summary>
        public IODSimpleObject ProductObj;

        /// <summary>
        /// The device revision
        /// </summary>
        public uint uiRevision = 0;

        /// <summary>
        /// The RevisionNumber od object
        /// </summary>
        public IODSimpleObject RevisionObj;

        /// <summary>
        /// Initializes a new IdentityObject instance
        /// </summary>
        /// <param name="OD">The parent CANObjectDictionary</param>
        public IdentityObject(CANObjectDictionary OD)
        {
            // Vendor, product code and revision come from subindices 1 to 3 of 0x1018. If the
            // record or a subindex is missing, that object stays null and its number stays 0.
            IODStructuredObject identityObject = OD.GetObject(0x1018) as IODStructuredObject;
            if (identityObject != null)
            {
                VendorObj = identityObject.SubObjectList.GetSubObject(1);
                if (VendorObj != null)
                {
                    uiVendorID = ODValueConverter.GetUIntValue(VendorObj, 0);
                }

                ProductObj = identityObject.SubObjectList.GetSubObject(2);
                if (ProductObj != null)
                {
                    uiProductCode = ODValueConverter.GetUIntValue(ProductObj, 0);
                }

                RevisionObj = identityObject.SubObjectList.GetSubObject(3);
                if (RevisionObj != null)
                {
                    uiRevision = ODValueConverter.GetUIntValue(RevisionObj, 0);
                }
            }
        }
    }

    #region PDO objects

    /// <summary>
    /// This class represents the COB-ID
    /// </summary>
    public class PDOCOBID
    {
        #region private members

        /// <summary>
        /// Flag indicating if this is an formula
        /// </summary>
        private bool _bIsFormula = false;

        /// <summary>
        /// The cob id object
        /// </summary>
        private uint _uiCOBID = 0;

        #endregion
        /// <summary>
        /// Gets or sets a flag indicating if this entry is a formula
        /// </summary>
        public bool bIsFormula
        {
            get { return _bIsFormula; }
            set { _bIsFormula = value; }
        }

        /// <summary>
        /// Gets or sets the COB-ID
        /// </summary>
        public uint uiCOBID
        {
            get { return _uiCOBID; }
            set { _uiCOBID = value; }
        }

        /// <summary>
        /// Gets or sets a flag indicating if this object is enabled
        /// </summary>
        public bool bEnabled
        {
            // Bit 31 set means disabled, so enabled means bit 31 is clear. Example: 0x80000180 is
            // disabled, and enabling it gives 0x180.
            get { return uiCOBID >> 31 == 0; }
            set
            {
                // Only bit 31 changes; the rest of the COB-ID is kept.
                if (value)
                {
                    uiCOBID &= 0x7FFFFFFF;
                }
                else
                {
                    uiCOBID |= 0x80000000;
                }
            }
        }

        /// <summary>
        /// Gets or sets the flag stored in bit 29 of the COB-ID
        /// </summary>
        public bool b29BitFrame
        {
            get { return ((uiCOBID >> 29) & 0x01) == 1; }
            set
            {
                if (value)
                {
                    uiCOBID |= 0x20000000;
                }
                else
                {
                    uiCOBID &= 0xDFFFFFFF;
                }
            }
        }

        /// <summary>
        /// Gets the CANID
        /// </summary>
        public uint uiCANID
        {
            get { return uiCOBID & 0x1FFF; }
        }
    }

    /// <summary>
    /// This is the container for one PDO entry in the object dictionary, including the mapped objects
    /// </summary>
    public class PDOObject
    {
        /// <summary>
        /// The index in OD of this PDO
        /// </summary>
        public uint uiIndex;

        /// <summary>
        /// The owner of this object
        /// </summary>
        public ObjectOwner eOwner;

        /// <summary>
        /// The communication object for this PDO
        /// </summary>
        public IODStructuredObject ComObj;

        /// <summary>
        /// The inhibit time
        /// </summary>
        private uint _uiInhibitTime;

        /// <summary>
        /// The event timer
        /// </summary>
        private uint _uiEventTime;

        /// <summary>
        /// The container for the COB-ID object
        /// </summary>
        private PDOCOBID _COBID = new PDOCOBID();

        /// <summary>
        /// The mapping container
        /// </summary>
        public IODStructuredObject MappingObject;


        /// <summary>
        /// The transmission type. Valid values are 0, 1-240, 252-254 and 255
        /// </summary>
        private byte _byTransmissionType = 0xFF;

        /// <summary>
        /// Flag indicating if the Inhibit-Time is supported.
        /// This is sent as Subindex 3 in the communication object
        /// </summary>
        private bool _bInhibitTimeSupported = true;

        /// <summary>
        /// Flag indicating if the Event-Timer is supported.
        /// This is sent as Subindex 5 in the communication object
        /// </summary>
        private bool _bEventTimeSupported = true;

        /// <summary>
        /// Contains the list of mappings of this PDO
        /// </summary>
        public List<PDOMappingEntry> lMappings = new List<PDOMappingEntry>();

        /// <summary>
        /// Initializes a new PDOObject instance
        /// </summary>
        public PDOObject()
        {
        }

        #region method Read/Save

        /// <summary>
        /// Reads the PDO and all mapping object with the specified index from the object dictionary
        /// </summary>
        /// <param name="OD">The CANopen object dicitonary</param>
        /// <param name="uiIndex">The index of the PDO</param>
        /// <returns> true if successfull, otherwise false</returns>
        public bool ReadFromOD(CANObjectDictionary OD, uint uiIndex)
        {
            // Any exception in this block makes the method return false. By then uiIndex, ComObj,
            // eOwner and lMappings may already hold new values.
            try
            {
                this.uiIndex = uiIndex;
                ComObj = OD.GetObject(uiIndex) as IODStructuredObject;
                if (ComObj == null)
                {
                    return false;
                }

                eOwner = ComObj.Owner;
                // The mapping record sits 0x200 above the communication record: 0x1400 pairs with
                // 0x1600, and 0x1800 with 0x1A00.
                MappingObject = OD.GetObject(uiIndex + 512) as IODStructuredObject;
                // Replacing the list drops the mappings of an earlier read, even if this read
                // fails later.
                lMappings = new List<PDOMappingEntry>();
                if (MappingObject != null)
                {
                    // Subindex 0 holds the entry count, not a mapping, so it is skipped.
                    foreach (IODSimpleObject subObj in MappingObject.SubObjectList)
                    {
                        // Now read the mapped object references
                        if (subObj.SubIndex != 0)
                        {
                            // read param:
                            PDOMappingEntry mappingEntry = new PDOMappingEntry();
                            // The entry is kept even when its mapped object is not in the
                            // dictionary. Its raw value is still read, so SaveToOD writes it back
                            // unchanged.
                            mappingEntry.ReadFromOD(OD, subObj);

                            lMappings.Add(mappingEntry);
                        }
                    }
                }

                // COBID
                bool bIsFormula;
                _COBID.uiCOBID = ODValueConverter.GetUIntValue(ComObj.SubObjectList[1], 0, out bIsFormula);
                _COBID.bIsFormula = bIsFormula;

                // Transmission Type
                byTransmissionType = (byte)ODValueConverter.GetUIntValue(ComObj.SubObjectList[2], 0);

                // Inhibit Time
                InhibitTimeSupported = ComObj.SubObjectList.Contains(3);
                // Subindices 3 and 5 are optional. Their presence sets the supported flags, and a
                // missing one reads as a time of 0.
                if (InhibitTimeSupported)
                {
                    uiInhibitTime = ODValueConverter.GetUIntValue(ComObj.SubObjectList[3], 0);
                }
                else
                {
                    uiInhibitTime = 0;
                }

                // Event Time
                EventTimeSupported = ComObj.SubObjectList.Contains(5);
                if (EventTimeSupported)
                {
                    uiEventTime = ODValueConverter.GetUIntValue(ComObj.SubObjectList[5], 0);
                }
                else
                {
                    uiEventTime = 0;
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Removes the pdo Communication object from the object dictionary (but not from this object)
        /// </summary>
        /// <param name="OD">The object dictionary</param>
        public void DeleteCOMObject(CANObjectDictionary OD)
        {
            // Removing an absent object is allowed here: any exception is swallowed, and ComObj is
            // cleared either way.
            try
            {
                OD.RemoveObject(uiIndex);
            }
            catch
            { }

            ComObj = null;
        }

        /// <summary>
        /// Removes the pdo mapping object from the object dictionary (but not from this object)
        /// </summary>
        /// <param name="OD">The object dictionary</param>
        public void DeleteMappingObjects(CANObjectDictionary OD)
        {
            // Failures are ignored as in DeleteCOMObject. lMappings is kept so that SaveToOD can
            // write the entries again.
            try
            {
                OD.RemoveObject(uiIndex + 512);
            }
            catch
            { }

            MappingObject = null;
        }

        /// <summary>
        /// Writes the content of this object into the object dictionary
        /// </summary>
        /// <param name="OD">The object dictionary</param>
        /// <returns>true, if successfull</returns>
        public bool SaveToOD(CANObjectDictionary OD)
        {
            string stName;
            uint uiNrOfEntries;
            // Name numbers are 1-based: 0x1400 gives "Receive PDO Communication Parameter 1", and
            // 0x1800 gives "Transmit PDO Communication Parameter 1".
            if (uiIndex >= 0x1400 && uiIndex <= 0x15FF)
            {
                // Receive PDO

                stName = String.Format("Receive PDO Communication Parameter {0}", (uiIndex - 0x13FF));
                // Receive PDOs always get two entries; inhibit time and event timer are not
                // written for them, whatever the flags say.
                uiNrOfEntries = 2;
            }
            else if (uiIndex >= 0x1800 && uiIndex <= 0x19FF)
            {
                // Transmit PDO

                stName = String.Format("Transmit PDO Communication Parameter {0}", (uiIndex - 0x17FF));
                // Subindices are written contiguously up to the count. Event timer support (5)
                // therefore also writes inhibit time (3) and reserved subindex 4, even when
                // inhibit time is flagged unsupported.
                if (EventTimeSupported)
                {
                    uiNrOfEntries = 5;
                }
                else if (InhibitTimeSupported)
                {
                    uiNrOfEntries = 3;
                }
                else
                {
                    uiNrOfEntries = 2;
                }
            }
            else
            {
                // This throws before anything is deleted, so an invalid index leaves the
                // dictionary unchanged.
                throw new Exception("No valid PDO index");
            }

            // Delete the object first
            DeleteCOMObject(OD);

            // delete also the mapping objects
            DeleteMappingObjects(OD);

            // Both records were deleted just above and are rebuilt from this object's state. Only
            // the mapping entries below recreate the mapping record, so an empty lMappings leaves
            // no mapping record at all.
            ComObj = OD.AddStructuredObject(stName, uiIndex, ObjectTypes.RECORD, eOwner);

            // Number of Entries
            IODSimpleObject subObject = ComObj.SubObjectList.AddSubObject(0, "Number of Entries", ObjectTypes.VAR, DataTypes.UNSIGNED8, AccessTypes.ACCESS_RO);
            // Example: five entries give "0x5".
            subObject.DefaultValue = "0x" + uiNrOfEntries.ToString("X");
            subObject.ObjectRange = new ObjectLimits("0x2", "0x5");

            // COB-ID
            subObject = ComObj.SubObjectList.AddSubObject(1, "COB-ID", ObjectTypes.VAR, DataTypes.UNSIGNED32, AccessTypes.ACCESS_RW);

            subObject.DefaultValue = "0x" + _COBID.uiCOBID.ToString("X");
            if (_COBID.bIsFormula)
            {
                // A formula COB-ID is written relative to the node ID, e.g. "$NODEID+0x180".
                subObject.DefaultValue = "$NODEID+" + subObject.DefaultValue;
            }

            subObject.ObjectRange = new ObjectLimits("0x1", "0xFFFFFFFF");

            // Transmission Type
            subObject = ComObj.SubObjectList.AddSubObject(2, "Transmission Type", ObjectTypes.VAR, DataTypes.UNSIGNED8, AccessTypes.ACCESS_RW);
            subObject.DefaultValue = EDSHelper.ConvertStringAsHex(byTransmissionType, 2);
            subObject.ObjectRange = new ObjectLimits("0x0", "0xFF");

            if (uiNrOfEntries > 2)
            {
                subObject = ComObj.SubObjectList.AddSubObject(3, "Inhibit Time", ObjectTypes.VAR, DataTypes.UNSIGNED16, AccessTypes.ACCESS_RW);
                subObject.DefaultValue = "0x" + _uiInhibitTime.ToString("X");
            }

            if (uiNrOfEntries > 3)
            {
                subObject = ComObj.SubObjectList.AddSubObject(4, "Reserved", ObjectTypes.VAR, DataTypes.UNSIGNED8, AccessTypes.ACCESS_RW);
                subObject.DefaultValue = "0x0";
            }

            if (uiNrOfEntries > 4)
            {
                subObject = ComObj.SubObjectList.AddSubObject(5, "Event Timer", ObjectTypes.VAR, DataTypes.UNSIGNED16, AccessTypes.ACCESS_RW);
                subObject.DefaultValue = "0x" + _uiEventTime.ToString("X");
            }

            // Mappings are appended in list order. Each PDOMappingEntry.SaveToOD adds the next
            // subindex to the record at uiIndex + 0x200 and creates that record on the first call.
            int nr = 0;
            foreach (PDOMappingEntry entry in lMappings)
            {
                nr++;
                entry.SaveToOD(OD, (uint)(uiIndex + 512), (byte)nr);
            }

            return true;
        }

        #endregion

        #region public properties

        /// <summary>
        /// Gets or sets the COB-ID
        /// </summary>
        public PDOCOBID COBID
        {
            get { return _COBID; }
            set
            {
                _COBID = value;
            }
        }

        /// <summary>
        /// Gets or sets the transmission type
        /// </summary>
        public byte byTransmissionType
        {
            get { return _byTransmissionType; }
            set
            {
                _byTransmissionType = value;
            }
        }

        /// <summary>
        /// Gets or sets a flag indicating if inhibit time is supported
        /// </summary>
        public bool InhibitTimeSupported
        {
            get { return _bInhibitTimeSupported; }
            set
            {
                _bInhibitTimeSupported = value;
            }
        }

        /// <summary>
        /// Gets or sets the inhibit time
        /// </summary>
        public uint uiInhibitTime
        {
            get { return _uiInhibitTime; }
            set
            {
                _uiInhibitTime = value;
            }
        }

        /// <summary>
        /// Gets or sets a flag indicating if the event time is supported
        /// </summary>
        public bool EventTimeSupported
        {
            get { return _bEventTimeSupported; }
            set
            {
                _bEventTimeSupported = value;
            }
        }

        /// <summary>
        /// Gets or sets the event time
        /// </summary>
        public uint uiEventTime
        {
            get { return _uiEventTime; }
            set
            {
                _uiEventTime = value;
            }
        }

        /// <summary>
        /// Returns the byte length of the mapped objects
        /// </summary>
        public uint uiByteSize
        {
            get
            {
                // Each mapping is rounded up to whole bytes on its own, so bits are never packed
                // together. Three 1-bit entries count as 3 bytes, and a 12-bit entry as 2.
                uint size = 0;
                foreach (PDOMappingEntry mapping in lMappings)
                {
                    // Round bit size up to byte
                    size += (uint)((mapping.byBitSize + 7) / 8);
                }
                return size;
            }
        }

        #endregion

        #region public Methods

        /// <summary>
        /// Fills this PDO-Object with sensible default values, depening on it's index
        /// </summary>
        public void SetDefaultSettings()
        {
            // uiIndex has to be set before this call. For an index outside both PDO ranges, only
            // the COB-ID is reset to 0 and the transmission type set to 0xFF.
            _COBID = new PDOCOBID();

            if (uiIndex >= 0x1400 && uiIndex <= 0x15FF)
            {
                // Receive PDO

                uint uiID = uiIndex - 0x1400;
                // The first four receive PDOs get the node-ID-relative defaults 0x200, 0x300,
                // 0x400 and 0x500. Any later one is disabled with no formula, which leaves the
                // COB-ID at 0x80000000.
                _COBID.bIsFormula = true;
                _COBID.b29BitFrame = false;
                // uiCOBID is assigned before bEnabled because the assignment replaces the whole
                // value, bit 31 included.
                switch (uiID)
                {
                    case 0:
                        _COBID.uiCOBID = 0x200;
                        _COBID.bEnabled = true;
                        break;
                    case 1:
                        _COBID.uiCOBID = 0x300;
                        _COBID.bEnabled = true;
                        break;
                    case 2:
                        _COBID.uiCOBID = 0x400;
                        _COBID.bEnabled = true;
                        break;
                    case 3:
                        _COBID.uiCOBID = 0x500;
                        _COBID.bEnabled = true;
                        break;
                    default:
                        _COBID.uiCOBID = 0x0;
                        _COBID.bIsFormula = false;
                        _COBID.bEnabled = false;
                        break;
                }

                // Receive PDOs get neither timer and transmit PDOs get both; all times start at 0.
                EventTimeSupported = false;
                uiEventTime = 0;
                InhibitTimeSupported = false;
                uiInhibitTime = 0;
            }
            else if (uiIndex >= 0x1800 && uiIndex <= 0x19FF)
            {
                // Transmit PDO

                uint uiID = uiIndex - 0x1800;
                // The first four transmit PDOs default to 0x180, 0x280, 0x380 and 0x480 relative
                // to the node ID. Any later one is disabled as on the receive side.
                _COBID.bIsFormula = true;
                _COBID.b29BitFrame = false;
                switch (uiID)
                {
                    case 0:
                        _COBID.uiCOBID = 0x180;
                        _COBID.bEnabled = true;
                        break;
                    case 1:
                        _COBID.uiCOBID = 0x280;
                        _COBID.bEnabled = true;
                        break;
                    case 2:
                        _COBID.uiCOBID = 0x380;
                        _COBID.bEnabled = true;
                        break;
                    case 3:
                        _COBID.uiCOBID = 0x480;
                        _COBID.bEnabled = true;
                        break;
                    default:
                        _COBID.uiCOBID = 0x0;
                        _COBID.bIsFormula = false;
                        _COBID.bEnabled = false;
                        break;
                }

                EventTimeSupported = true;
                uiEventTime = 0;
                InhibitTimeSupported = true;
                uiInhibitTime = 0;
            }

            byTransmissionType = 0xFF;

        }

        #endregion
    }

    /// <summary>
    /// This class is the container for one mapping entry of a pdo.
    /// This class contains the entry in the mapping object dictionary. This object contains
    /// the index of the mapped object and the size in the mapping entry.
    /// </summary>
    public class PDOMappingEntry
    {
        /// <summary>
        /// The object that contains the mapping info in it's value
        /// </summary>
        public IODSimpleObject PDOMappingObj;

        /// <summary>
        /// The object that is mapped
        /// </summary>
        public IODSimpleObject MappedObj;

        /// <summary>
        /// The owner of this mapping entry
        /// </summary>
        public ObjectOwner eOwner;

        /// <summary>
        /// The entry value
        /// </summary>
        private uint _uiValue;

        /// <summary>
        /// Initializes a new PDOMappingEntry instance 
        /// </summary>
        public PDOMappingEntry()
        {
        }

        /// <summary>
        /// Reads the value from the dictionary and assigns the variables in this object.
        /// </summary>
        /// <param name="OD">The CANObjectDictionary object</param>
        /// <param name="PDOMappingObj">The object in the object dictionary that contains the mapping information</param>
        /// <returns>true if the mapped object exists, otherwise false</returns>
        public bool ReadFromOD(CANObjectDictionary OD, IODSimpleObject PDOMappingObj)
        {
            this.PDOMappingObj = PDOMappingObj;
            // The raw value is stored before the mapped object is looked up, so it is kept even
            // when the method returns false.
            _uiValue = ODValueConverter.GetUIntValue(PDOMappingObj, 0);

            IODObject mappedObj = OD.GetObject(uiMappedIndex);
            if (mappedObj != null)
            {
                eOwner = mappedObj.Owner;
                // A structured object resolves the subindex, while a simple object only resolves
                // subindex 0; otherwise MappedObj stays null. eOwner always comes from the mapped
                // object.
                if (mappedObj is IODStructuredObject)
                {
                    // structured object mapped
                    MappedObj = (mappedObj as IODStructuredObject).SubObjectList.GetSubObject(byMappedSubIdx);
                }
                else
                {
                    // simple object mapped
                    if (byMappedSubIdx == 0)
                    {
                        MappedObj = mappedObj as IODSimpleObject;
                    }
                }

                uiValue = ODValueConverter.GetUIntValue(PDOMappingObj, 0);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Saves this object's content to the object dictionary
        /// </summary>
        /// <param name="OD">The destination object dictionary</param>
        /// <param name="uiMappingIndex">The mapping index</param>
        /// <param name="byMappingSubIdx">The mapping subindex</param>
        /// <returns>true if successfull, otherwise false</returns>
        public bool SaveToOD(CANObjectDictionary OD, uint uiMappingIndex, byte byMappingSubIdx)
        {
            string stName;

            IODSimpleObject subObject = null;

            // Valid mapping indices are 0x1600 to 0x17FF for receive and 0x1A00 to 0x1BFF for
            // transmit. Anything else throws before the dictionary is touched.
            if (
                    uiMappingIndex < 0x1600 ||
                    (uiMappingIndex > 0x17FF && uiMappingIndex < 0x1A00) ||
                    uiMappingIndex > 0x1BFF
                )
            {
                throw new Exception("No valid Mapping Index!");
            }

            // Name numbers are 1-based, e.g. 0x1600 gives "Receive PDO Mapping Parameter 1".
            if (uiMappingIndex >= 0x1600 && uiMappingIndex <= 0x17FF)
            {
                // Receive PDO Mapping
                stName = String.Format("Receive PDO Mapping Parameter {0}", (uiMappingIndex - 0x15FF));

            }
            else
            {
                // Transmit PDO Mapping
                stName = String.Format("Transmit PDO Mapping Parameter {0}", (uiMappingIndex - 0x19FF));

            }

            IODStructuredObject mappingObj = OD.GetObject(uiMappingIndex) as IODStructuredObject;
            if (mappingObj == null)
            {
                // A new record takes the owner of the entry saved first. Subindex 0 allows 0 to
                // 0x40 entries.
                mappingObj = OD.AddStructuredObject(stName, uiMappingIndex, ObjectTypes.RECORD, eOwner);

                subObject = mappingObj.SubObjectList.AddSubObject(0, "Number of Entries", ObjectTypes.VAR, DataTypes.UNSIGNED8, AccessTypes.ACCESS_CONST);
                subObject.ObjectRange = new ObjectLimits("0x0", "0x40");
            }

            // Fill in number of entries
            if (subObject == null)
            {
                subObject = mappingObj.SubObjectList.GetSubObject(0);
            }
            // Count includes subindex 0 but not the entry added next, so it equals the entry count
            // after the add. Example: a new record has Count 1, subindex 0 is set to 1, and the
            // entry goes to subindex 1.
            subObject.DefaultValue = EDSHelper.ConvertStringAsHex((ulong)mappingObj.SubObjectList.Count, 2);

            // The subindex comes from Count, so entries land in call order. This relies on the
            // record holding subindices without gaps.
            subObject = mappingObj.SubObjectList.AddSubObject((uint)mappingObj.SubObjectList.Count, "Mapping Entry", ObjectTypes.VAR, DataTypes.UNSIGNED32, AccessTypes.ACCESS_CONST);
            subObject.DefaultValue = EDSHelper.ConvertStringAsHex((ulong)uiValue, 8);
            subObject.ObjectRange = new ObjectLimits("0x0", "0xFFFFFFFF");

            return true;
        }

        #region public properties
        /// <summary>
        /// Gets or sets the value
        /// </summary>
        public uint uiValue
        {
            get
            {
                return _uiValue;
            }
            set
            {
                _uiValue = value;
            }
        }

        /// <summary>
        /// Represents the first two bytes of the entry
        /// </summary>
        public uint uiMappedIndex
        {
            // Value layout: bits 31-16 hold the mapped index, bits 15-8 the subindex and bits 7-0
            // the bit length. Example: 0x60000208 maps index 0x6000, subindex 2, 8 bits.
            get { return uiValue >> 16; }
            // Only the low 16 bits of value survive the shift; subindex and bit length are kept.
            set { uiValue = (uiValue & 0xFFFF) | (value << 16); }
        }

        /// <summary>
        /// Represents bits 8-15 of the entry
        /// </summary>
        public byte byMappedSubIdx
        {
            get { return (byte)(uiValue >> 8); }
            set { uiValue = (uiValue & 0xFFFF00FF) | (uint)(value << 8); }
        }

        /// <summary>
        /// Represents the last byte of the entry (bits 0-7)
        /// This is the length in bits of the mapped object
        /// </summary>
        public byte byBitSize
        {
            get { return (byte)uiValue; }
            set { uiValue = (uiValue & 0xFFFFFF00) | value; }
        }

        #endregion
    }

    #endregion

    /// <summary>
    /// This class contains all Safety Release Data Objects of one Node.
    /// </summary>
    public class SRDOInfo
    {
        /// <summary>
        /// The number of SRDOs in this OD
        /// </summary>
        public uint uiNrOfSRDOS;

        /// <summary>
        /// The number of SRDOs in this OD including holes
        /// </summary>
        public uint uiNrOfSRDOSWithGaps;

        /// <summary>
        /// The SortedList with all mappings
        /// </summary>
        public SortedList<uint, SRDOObject> lSRDOList;

        /// <summary>
        /// A dictionary containing references to the mappings.
        /// This dictionary is a hash-lookup table.
        /// The key is calculated by (uiMappedIndex &lt;&lt; 8) + byMappedSubIdx,
        /// the value is the SRDOMapping itself
        /// </summary>
        private Dictionary<uint, SRDOMapping> _dtSRDOMappingLookup = new Dictionary<uint, SRDOMapping>();

        /// <summary>
        /// Initialize a new SRDOInfo instance
        /// </summary>
        /// <param name="OD">The CANObjectDictionary with all SRDOs</param>
        public SRDOInfo(CANObjectDictionary OD)
        {
            uiNrOfSRDOS = 0;
            uiNrOfSRDOSWithGaps = 0;
            lSRDOList = new SortedList<uint, SRDOObject>();

            // SRDO communication records are searched at the 64 indices 0x1301 to 0x1340. A record
            // whose ReadFromOD fails is left out of lSRDOList.
            for (uint iter = 0x1301; iter <= 0x1340; iter++)
            {
                if (OD.GetObject(iter) != null)
                {
                    // Parse the srdo object now
                    SRDOObject sdro = new SRDOObject();
                    if (sdro.ReadFromOD(OD, iter))
                    {
                        // Now add all mappings to our lookup dictionary
                        foreach (SRDOMapping mapping in sdro.lMappings)
                        {
                            // calculate the key:
                            uint key = (mapping.MappingPlainObject.uiMappedIndex << 8) + mapping.MappingPlainObject.byMappedSubIdx;
                            // The key is the index shifted left by 8 plus the subindex, e.g.
                            // 0x6000 subindex 2 gives 0x600002. Plain and inverse objects both
                            // point to the same SRDOMapping. If an object is mapped twice,
                            // Dictionary.Add throws out of the constructor.
                            _dtSRDOMappingLookup.Add(key, mapping);
                            // calculate the key:
                            key = (mapping.MappingInverseObject.uiMappedIndex << 8) + mapping.MappingInverseObject.byMappedSubIdx;
                            _dtSRDOMappingLookup.Add(key, mapping);
                        }

                        lSRDOList.Add(iter, sdro);
                        uiNrOfSRDOS++;
                    }
                }
                // This runs for every scanned index, present or not, so the count ends at 64
                // whenever at least one SRDO was read.
                uiNrOfSRDOSWithGaps++;
            }

            // Cross check when no SRDOs are present
            if (uiNrOfSRDOS == 0)
            {
                uiNrOfSRDOSWithGaps = 0;
            }
        }

        /// <summary>
        /// Gets an SRDO mapping that is specified by uiMappedIndex subIdx from the existing mappings.
        /// </summary>
        /// <param name="uiMappedIndex">The index of an object.</param>
        /// <param name="byMappedSubIndex">The sub index of the same object.</param>
        /// <returns>The assoziated SRDOMapping object or null if the object was not found</returns>
        public SRDOMapping GetMapping(uint uiMappedIndex, byte byMappedSubIndex)
        {
            // Same key as built in the constructor. Null is returned when no mapping uses this
            // object.
            uint key = (uiMappedIndex << 8) + byMappedSubIndex;
            SRDOMapping mapping;

            _dtSRDOMappingLookup.TryGetValue(key, out mapping);

            return mapping;
        }

    }
}
