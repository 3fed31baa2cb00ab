/*
 * Builds a CAN object dictionary from an EDS file, which is loaded either from a path or from the
 * EDS file attached to a device. GetObjectDictionary first walks every supported object index and
 * adds plain objects, or structured objects with their subentries, through AddObject. Indexes that
 * fail are collected as hex labels. It then works through the transmit PDO, receive PDO and SRDO
 * mappings: it trims entries, locks mapping entries as constant, fills in subentry 0 counts and
 * creates IO channels for the mapped objects. Indexes of PDOs and SRDOs with usable mappings are
 * collected in one shared set, and the final pass removes every other object in the PDO and SRDO
 * index ranges. EDSConstants builds the key used to find the EDS file among the device's
 * additional files.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.IO;
using System.Resources;

using PELTELOR.ElreVia.EdsFiles;

using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice.ObjectDictionary
{
    /// <summary>
    /// Wraps one parsed EDS file and turns it into a CANObjectDictionary; every object read is
    /// owned by ObjectOwner.EDS.
    /// </summary>
    class EDSImport
    {
        /// <summary>
        /// Stays null when the device has no EDS reference, in which case GetObjectDictionary
        /// returns null.
        /// </summary>
        private CanEdsFile _EdsFile = null;
        /// <summary>
        /// Only the device constructor sets this, and it is read only inside that constructor.
        /// </summary>
        private IDeviceObject _device;

        public EDSImport(string stFilePath)
        {
            _EdsFile = new CanEdsFile(stFilePath);
        }
        public EDSImport(IDeviceObject device)
        {
            _device = device;

            // The key resolves to "Common.File.EDS.NativeDescription" from EDSConstants below.
            IRepositoryFileReference reference = _device.DeviceInfo.AdditionalFiles[EDSConstants.FILEKEY_COMMON_EDS];
            if (reference != null)
            {
                // The using block disposes the stream as soon as the CanEdsFile constructor
                // returns, so CanEdsFile has to read everything it needs from the stream during
                // construction.
                using (System.IO.FileStream edsFileStream = reference.OpenFileStream() as System.IO.FileStream)
                {
                    this._EdsFile = new CanEdsFile(edsFileStream, edsFileStream.Name);
                }
            }
        }

        public string ProductName
        {
            get
            {
                return _EdsFile.GetProductName();
            }
        }
        public string VendorName
        {
            get
            {
                return _EdsFile.GetVendorName();
            }
        }

        /// <summary>
        /// Reads the data of an EDS File and creates the corresponding structure of an Object dictionary
        /// </summary>
        public CANObjectDictionary GetObjectDictionary(out List<string> SkippedObjects)
        {
            // Created before the null check so callers always receive a list, even when null is
            // returned.
            SkippedObjects = new List<string>();

            if (_EdsFile == null)
            {
                return null;
            }
            CANObjectDictionary CANOD = new CANObjectDictionary();

            //Create objects
            //Detect all objects
            for (int iObjCount = 1; iObjCount <= _EdsFile.nSupportedObjects; iObjCount++)
            {
                // The counter runs from 1 to nSupportedObjects and is passed as the position to
                // GetObjectIndexInRange across the full 0x0000 to 0xFFFF range.
                uint iIndex = (uint)_EdsFile.GetObjectIndexInRange(0, 0xFFFF, iObjCount);
                // A result of 0 means the index is treated as a plain object; any other value n
                // makes it structured, with subindexes 0 to n-1 tried.
                int iSubNumber = _EdsFile.GetSubNumber((int)iIndex, true);

                //Create structured object in od
                if (iSubNumber == 0)
                {
                    // Subindex -1 addresses the object itself rather than one of its subentries.
                    if (_EdsFile.HasObject((int)iIndex, -1))
                    {
                        try
                        {
                            AddObject(CANOD, null, (int)iIndex, -1);
                        }
                        catch
                        {
                            // Labels use the 16# hex form, e.g. index 0x2000 becomes "16#2000".
                            SkippedObjects.Add("16#" + iIndex.ToString("X"));
                        }
                    }
                }
                else
                {
                    //Reading the type of the structured object
                    string stStruct = _EdsFile.GetObjectName((int)iIndex, -1);
                    // The EDS object type number is cast straight to ObjectTypes when the
                    // structure is created.
                    int iType = _EdsFile.GetObjectType((int)iIndex, -1);

                    try
                    {
                        // If creating the structure throws, the whole index is recorded once and
                        // none of its subentries are added.
                        IODStructuredObject Struct = CANOD.AddStructuredObject(stStruct, iIndex, (ObjectTypes)iType, ObjectOwner.EDS);

                        // Subindexes the EDS does not define are skipped by HasObject, e.g. with
                        // iSubNumber 3 only those of 0, 1 and 2 that exist are added.
                        for (int y = 0; y < iSubNumber; y++)
                        {
                            if (_EdsFile.HasObject((int)iIndex, y))
                            {
                                try
                                {
                                    AddObject(CANOD, Struct, (int)iIndex, y);
                                }
                                catch
                                {
                                    // Example label: index 0x1600, subindex 2 gives
                                    // "16#1600sub16#2".
                                    SkippedObjects.Add("16#" + iIndex.ToString("X") + "sub16#" + y.ToString("X"));
                                }
                            }
                        }
                    }
                    catch 
                    {
                        SkippedObjects.Add("16#" + iIndex.ToString("X"));
                    }
                }
            }

            //Detect all Pdo objects (rx and tx) and pdomapping values
            PDOInfo pdos = new PDOInfo(CANOD);

            IList<PDOObject> PDOs = null; //RX and TX PDO
            // Holds the communication and mapping indexes of every PDO and SRDO with a valid
            // mapping; the removal pass at the end keeps exactly these within the PDO and SRDO
            // ranges.
            var mappedPdos = new HashSet<uint>();
            // Pass 0 handles transmit PDOs, whose mapped objects get OUTPUT channels; pass 1
            // handles receive PDOs, which get INPUT channels.
            for (int i = 0; i < 2; i++)
            {
                ChannelType channelType = ChannelType.NONE;
                switch (i)
                {
                    case 0: //TPDO
                        PDOs = pdos.lTxPDOList.Values;
                        channelType = ChannelType.OUTPUT;
                        break;
                    case 1: //RPDO
                        PDOs = pdos.lRxPDOList.Values;
                        channelType = ChannelType.INPUT;
                        break;
                    default:
                        break;
                }

                foreach (PDOObject pdo in PDOs)
                {
                    // Collects the objects that get an IO channel if the whole PDO maps cleanly.
                    List<IODSimpleObject> lIO = new List<IODSimpleObject>();

                    int iMappedObjectCounter = 0;
                    bool hasMappingError = false;
                    bool hasMappingTermination = false;

                    // The first entry with mapped index 0 switches on termination, and that entry
                    // and every later one are removed from the mapping object. For entries 0x6000,
                    // 0, 0x6001, only the first is kept and the counter ends at 1.
                    foreach (PDOMappingEntry entry in pdo.lMappings)
                    {
                        if (entry.uiMappedIndex == 0 || hasMappingTermination == true)
                        {
                            hasMappingTermination = true;
                            //remove current entry from MappingObject
                            pdo.MappingObject.SubObjectList.RemoveSubObject(entry.PDOMappingObj.SubIndex);
                        }
                        else
                        {
                            // A null MappedObj stops the loop, so later entries are left untouched
                            // and the PDO gets no channels.
                            if (entry.MappedObj != null)
                            {
                                // Valid mapping entries become constant so the mapping itself
                                // cannot be changed.
                                entry.PDOMappingObj.AccessType = AccessTypes.ACCESS_CONST;
                                lIO.Add(entry.MappedObj);
                                iMappedObjectCounter++;
                            }
                            else
                            {
                                hasMappingError = true;
                                break;
                            }
                        }
                    }

                    //Set for PDO Mapping Object the correct count
                    if (pdo.MappingObject.SubObjectList.Count > 0)
                    {   //Get Subentry 0, if exists
                        IODSimpleObject NumberOfMappingEntry = null;
                        NumberOfMappingEntry = pdo.MappingObject.SubObjectList[0]; //Subentry 0 must exists
                        if (NumberOfMappingEntry != null)
                        {
                            // A nonzero count taken from the EDS is kept; only a zero is replaced.
                            // For example, three mapped entries with 0 read here give DefaultValue
                            // "3".
                            uint iValue = ODValueConverter.GetUIntValue(NumberOfMappingEntry, 0);

                            //Only set the correct value to the mapping object if we have a count value in eds file for the subindex 0 (it is not max value)
                            if (iValue == 0)
                            {
                                //set value to mapping object
                                NumberOfMappingEntry.DefaultValue = iMappedObjectCounter.ToString();
                            }
                            // Subentry 0 is made constant whether or not its value was replaced.
                            NumberOfMappingEntry.AccessType = AccessTypes.ACCESS_CONST;
                        }
                    }

                    //Set the object channel
                    if (hasMappingError == false && pdo.lMappings.Count != 0 && lIO.Count != 0)
                    {
                        // Both indexes are added so the removal pass keeps the communication
                        // object as well as the mapping object.
                        mappedPdos.Add(pdo.MappingObject.Index); //add mapping object
                        mappedPdos.Add(pdo.ComObj.Index); //add communication object

                        // PDO channels pass false as the second argument, while SRDO channels
                        // below pass true.
                        foreach (IODSimpleObject simpleObj in lIO)
                        {
                            //Set PDO Channel if valid comobject and mapping object (mandatory for PDO mapping)
                            simpleObj.CreateDefaultIoChannel(channelType, false);
                        }
                    }
                }
            }

            //Detect all Srdo objects and Srdo mapping values
            SRDOInfo srdos = new SRDOInfo(CANOD);
            // SRDOs use the same trim, count and channel steps as PDOs, but each mapping is a
            // plain and inverse pair.
            foreach (SRDOObject srdo in srdos.lSRDOList.Values)
            {
                List<IODSimpleObject> lIO = new List<IODSimpleObject>();

                bool hasMappingError = false;

                ChannelType channelType = ChannelType.NONE;

                if (srdo.InformationDirection == InformationDirection.RX) //receive SRDO
                {
                    channelType = ChannelType.INPUT;
                }
                else if (srdo.InformationDirection == InformationDirection.TX)//transmit SRDO
                {
                    channelType = ChannelType.OUTPUT;
                }
                else
                {
                    // An SRDO with neither RX nor TX direction is skipped entirely, so its objects
                    // in the SRDO ranges are removed at the end.
                    continue;
                }

                // The direction is recorded before the mappings are checked, so it is stored even
                // if the mappings later fail.
                CANOD.SetSRDODirection(srdo.uiIndex, srdo.InformationDirection);

                int iMappedObjectCounter = 0;
                bool hasMappingTermination = false;

                //Iterate over all mappings (PlainObject and InverseObject have the same Sub number -> 1 Mapping = 2 Mapping Entries (plain and inverse value)
                foreach (SRDOMapping mapping in srdo.lMappings)
                {
                    // A pair missing either half counts as a mapping error and stops the loop.
                    if ((mapping.MappingPlainObject != null) && (mapping.MappingInverseObject != null))
                    {
                        // A zero index in either half terminates the mapping, and both subentries
                        // of that pair and all later pairs are removed.
                        if (mapping.MappingInverseObject.uiMappedIndex == 0 || mapping.MappingPlainObject.uiMappedIndex == 0 || hasMappingTermination == true)
                        {
                            hasMappingTermination = true;
                            //remove current entry from MappingObject
                            srdo.MappingObject.SubObjectList.RemoveSubObject(mapping.MappingInverseObject.PDOMappingObj.SubIndex);
                            srdo.MappingObject.SubObjectList.RemoveSubObject(mapping.MappingPlainObject.PDOMappingObj.SubIndex);
                        }
                        else
                        {
                            if (mapping.MappingPlainObject.MappedObj != null && mapping.MappingInverseObject.MappedObj != null)
                            {
                                mapping.MappingPlainObject.PDOMappingObj.AccessType = AccessTypes.ACCESS_CONST;
                                mapping.MappingInverseObject.PDOMappingObj.AccessType = AccessTypes.ACCESS_CONST;
                                // The assignment replaces any flags already set on the object with
                                // exactly these two.
                                mapping.MappingPlainObject.MappedObj.ObjFlags  = ObjectFlags.REFUSE_WRITE | ObjectFlags.REFUSE_READ; //SRDO Object must be always a No-Rwr-Obj
                                mapping.MappingInverseObject.MappedObj.ObjFlags = ObjectFlags.REFUSE_WRITE | ObjectFlags.REFUSE_READ;  //SRDO Object must be always a No-Rwr-Obj

                                // Only the plain object is collected, so the inverse object never
                                // receives an IO channel.
                                lIO.Add(mapping.MappingPlainObject.MappedObj);

                                // Each pair counts as two mapping entries, e.g. two valid pairs
                                // give a count of 4.
                                iMappedObjectCounter = iMappedObjectCounter + 2; //one mapping count for plain and inversed number
                            }
                            else
                            {
                                hasMappingError = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        hasMappingError = true;
                        break;
                    }
                }

                //Set for SRDO Mapping Object the correct count
                if (srdo.MappingObject.SubObjectList.Count > 0)
                {   //Get Subentry 0, if exists
                    IODSimpleObject NumberOfMappingEntry = null;
                    NumberOfMappingEntry = srdo.MappingObject.SubObjectList[0]; //Subentry 0 must exists
                    if (NumberOfMappingEntry != null)
                    {
                        uint iValue = ODValueConverter.GetUIntValue(NumberOfMappingEntry, 0);

                        //Only set the correct value to the mapping object if we have a count value in eds file for the subindex 0 (it is not max value)
                        if (iValue == 0)
                        {
                            //set value to mapping object
                            NumberOfMappingEntry.DefaultValue = iMappedObjectCounter.ToString();
                        }
                        NumberOfMappingEntry.AccessType = AccessTypes.ACCESS_CONST;
                    }
                }


                //Set the object channel
                if (hasMappingError == false && srdo.lMappings.Count != 0 && lIO.Count != 0)
                {
                    mappedPdos.Add(srdo.ComObj.Index); //add communication object
                    mappedPdos.Add(srdo.MappingObject.Index); //add mapping object

                    foreach (IODSimpleObject simpleObj in lIO)
                    {
                        //Set SRDO Channel if valid comobject and mapping object (mandatory for SRDO mapping)
                        simpleObj.CreateDefaultIoChannel(channelType, true);
                    }
                }
            }

            //remove all unmapped PDOs from object dictionary
            #region remove unmapped pdos
            var unmappedPdos = new HashSet<uint>();
            // 0x1301 to 0x1340 and 0x1381 to 0x13C0 are the CANopen safety SRDO communication and
            // mapping ranges, and 0x1400 to 0x1BFF spans the RPDO and TPDO communication and
            // mapping objects.
            foreach (IODObject obj in CANOD)
            {
                if ((obj.Index >= 0x1301u && obj.Index <= 0x1340u) ||
                    (obj.Index >= 0x1381u && obj.Index <= 0x13C0u) ||
                    (obj.Index >= 0x1400u && obj.Index <= 0x1BFFu))
                {
                    if (!mappedPdos.Contains(obj.Index))
                    {
                        unmappedPdos.Add(obj.Index);
                    }
                }
            }
            // Indexes are gathered first and removed in a second loop so CANOD is not changed
            // while it is being enumerated.
            foreach (var index in unmappedPdos)
            {
                CANOD.RemoveObject(index);
            }
            #endregion

            return CANOD;
        }


        /// <summary>
        /// Creating single object with ValueRange
        /// </summary>
        private void AddObject(CANObjectDictionary OD, IODStructuredObject parent, int iIndex, int iSubIndex)
        {
            // Every exception is swallowed here, so a failure after the object was created leaves
            // it in the dictionary with only the fields set so far.
            try
            {
                string strName = _EdsFile.GetObjectName(iIndex, iSubIndex);
                AccessTypes objAccesstype = AccessTypesExtension.ParseString(_EdsFile.GetAccessTypeString(iIndex, iSubIndex));
                DataTypes type = (DataTypes)_EdsFile.GetDataTypeIndex(iIndex, iSubIndex);
                int iObjType = _EdsFile.GetObjectType(iIndex, iSubIndex);

                // Objects of unsupported data types are dropped silently and do not appear in
                // SkippedObjects.
                if (!OD.SupportedDataTypes.Contains(type))
                {
                    return;
                }

                IODSimpleObject SimpleObject = null;

                //Create simple object in od or sub object in struct
                if (parent != null)
                {
                    // With a parent, the subindex becomes the entry's key inside the structure;
                    // without one, the object is added at the top level under its index.
                    SimpleObject = parent.SubObjectList.AddSubObject((uint)iSubIndex, strName, (ObjectTypes)iObjType, type, objAccesstype);
                }
                else
                {
                    SimpleObject = OD.AddSimpleObject(strName, (uint)iIndex, (ObjectTypes)iObjType, type, objAccesstype, ObjectOwner.EDS);
                }

                // Owner is set explicitly because AddSubObject, unlike AddSimpleObject, takes no
                // owner argument.
                SimpleObject.Owner = ObjectOwner.EDS;

                SimpleObject.PDOMapping = _EdsFile.GetPDOMapping(iIndex, iSubIndex);
                SimpleObject.DefaultValue = _EdsFile.GetDefaultValue(iIndex, iSubIndex);

                string stMinVal = _EdsFile.GetLowLimitString(iIndex, iSubIndex, -1, false);
                string stMaxVal = _EdsFile.GetHighLimitString(iIndex, iSubIndex, -1, false);

                // A range is stored only when both limits are non-blank; a limit on one side only
                // is ignored.
                if (!string.IsNullOrWhiteSpace(stMinVal) && !string.IsNullOrWhiteSpace(stMaxVal))
                {
                    SimpleObject.ObjectRange = new ObjectLimits(stMinVal, stMaxVal);
                }
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Constants for locating the EDS file among a device's additional files.
    /// </summary>
    public class EDSConstants
    {
        public static readonly string PREFIX_COMMON = "Common";
        public static readonly string INTERFACE_EDS = "EDS";

        public static readonly string FILEID_NATIVEDESCRIPTION = "NativeDescription";
        /// <summary>
        /// Static initializers run in textual order, so the three parts above must stay declared
        /// before this line. Otherwise they would still be null here and the key would come out as
        /// ".File..".
        /// </summary>
        public static readonly string FILEKEY_COMMON_EDS = PREFIX_COMMON + ".File." + INTERFACE_EDS + "." + FILEID_NATIVEDESCRIPTION;
    }
}
