/*
 * Caches metadata about the objects and sub-objects of a CAN object dictionary, so it can be
 * stored in a device's host parameter set and read back without the dictionary itself. The cache
 * is filled either from a dictionary by LoadInfoFromOD or from two array parameters by
 * LoadFromConfig, and SaveToConfig rewrites those two array parameters from the cache. Each field
 * is converted to and from IEC literal text by the language-model converters. Structured objects
 * go into one list keyed by index, while simple objects and sub-objects go into a two-level list
 * keyed by index and then by subindex. The file also defines a structured object that exports
 * itself as an INI section, plus plain holders for IO channel descriptions and sections.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.IniFiles;



namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice.ObjectDictionary
{
    #region classes ObjectOfflineInfo and SubObjectOfflineInfo for offline info stored in the device

    /// <summary>
    /// Record for one structured object: its name, index, type, owner and flags, with no
    /// per-subindex data.
    /// </summary>
    class ObjectOfflineInfo
    {
        public string stParameterName;
        public UInt32 uiIndex;
        public ObjectTypes eObjectType;
        public ObjectOwner eObjectOwner;
        public ObjectFlags eObjectFlags;
    }
 

    /// <summary>
    /// Record for one simple object or sub-object. Its index and bySubIndex together form its key
    /// in ODOfflineInfo.lSubObjectOfflineInfo, and its limits, default value and IEC variable are
    /// kept as text.
    /// </summary>
    class SubObjectOfflineInfo
    {
        public string stParameterName;
        public UInt32 uiIndex;
        public Byte bySubIndex;
        public bool bPDOMapping;
        public ObjectTypes eObjectType;
        public String stDefaultValue;
        public String stMinValue;
        public String stMaxValue;
        public String stIECVariable;
        public AccessTypes eAccessType;
        public ObjectOwner eObjectOwner;
        public ObjectFlags eObjectFlags;
    }

    #endregion

    #region ODOfflineInfo : Cache for offline info

    /// <summary>
    /// Both lists stay null until LoadInfoFromOD or LoadFromConfig runs, so one of these must be
    /// called before the Get functions or SaveToConfig are used.
    /// </summary>
    class ODOfflineInfo
    {

        /// <summary>
        /// Holds only structured objects, keyed by index. Because the list is sorted, its Values
        /// order is ascending index, and SaveObjectParams writes array elements in that order.
        /// </summary>
        public SortedList<UInt32, ObjectOfflineInfo> lObjectOfflineInfo;
        /// <summary>
        /// Holds sub-objects of structured objects and also top-level simple objects, each filed
        /// under its own index and then its subindex.
        /// </summary>
        public SortedList<UInt32, SortedList<Byte, SubObjectOfflineInfo>> lSubObjectOfflineInfo;

        // Converter Objects
        IConverterFromIEC _convFromIEC = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
        /// <summary>
        /// Both converters are created once, when the instance is constructed, and every load and
        /// save method shares them.
        /// </summary>
        IConverterToIEC3 _convToIEC = (IConverterToIEC3)SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, (DisplayMode)2);

        #region LoadInfoFromOD(): Loading the ODOfflineInfo out of the OD
     
        /// <summary>
        /// Replaces both lists and then walks the dictionary. A structured object adds one header
        /// record, plus one record for each of its sub-objects. Any other object is handled as a
        /// simple object. A repeated index, or a repeated index and subindex pair, makes
        /// SortedList.Add throw an ArgumentException, and that stops the load part way through.
        /// </summary>
        public void LoadInfoFromOD(CANObjectDictionary OD)
        {
            lObjectOfflineInfo = new SortedList<uint, ObjectOfflineInfo>();
            lSubObjectOfflineInfo = new SortedList<uint, SortedList<byte, SubObjectOfflineInfo>>();

            foreach (IODObject obj in OD)
            {
                if (obj is IODStructuredObject)
                {
                    IODStructuredObject structuredObject = obj as IODStructuredObject;
                    AddStructuredObject(structuredObject);

                    foreach (IODSimpleObject subObject in structuredObject.SubObjectList)
                    {
                        AddSimpleObject(subObject);
                    }
                }
                else
                    AddSimpleObject(obj  as IODSimpleObject);
            }
        }

        /// <summary>
        /// Copies only the header fields. The index must not already be in lObjectOfflineInfo, or
        /// Add throws.
        /// </summary>
        private void AddStructuredObject(IODStructuredObject obj)
        {
            ObjectOfflineInfo objectInfoToAdd = new ObjectOfflineInfo();
            objectInfoToAdd.uiIndex = obj.Index;
            objectInfoToAdd.stParameterName = obj.ParameterName;
            objectInfoToAdd.eObjectType = obj.ObjectType;
            objectInfoToAdd.eObjectOwner = obj.Owner;
            objectInfoToAdd.eObjectFlags = obj.ObjFlags;

            lObjectOfflineInfo.Add(obj.Index, objectInfoToAdd);
        }

        /// <summary>
        /// Copies one simple object's fields into a new record and files it under its index,
        /// creating the inner subindex list the first time that index appears. Example: entries
        /// 0x1018/1 and 0x1018/2 end up in one inner list holding keys 1 and 2.
        /// </summary>
        private void AddSimpleObject(IODSimpleObject obj)
        {
            SortedList<byte, SubObjectOfflineInfo> subObjDictionary = null;

            SubObjectOfflineInfo objectInfoToAdd = new SubObjectOfflineInfo();

            objectInfoToAdd.uiIndex = obj.Index;
            objectInfoToAdd.stParameterName = obj.ParameterName;
            objectInfoToAdd.eObjectOwner = obj.Owner;
            // When there is no range, both limits are set to String.Empty rather than left null,
            // so records built here always carry text for the save step to convert.
            if (obj.ObjectRange != null)
            {
                objectInfoToAdd.stMinValue = obj.ObjectRange.LowLimit;
                objectInfoToAdd.stMaxValue = obj.ObjectRange.HighLimit;
            }
            else
            {
                objectInfoToAdd.stMinValue = String.Empty;
                objectInfoToAdd.stMaxValue = String.Empty;
            }
            objectInfoToAdd.stIECVariable = obj.IECVariable;
            objectInfoToAdd.stDefaultValue = obj.DefaultValue;
            objectInfoToAdd.eObjectType = obj.ObjectType;
            objectInfoToAdd.eAccessType = obj.AccessType;
            // The subindex is cast to byte to match the key type of the inner list.
            objectInfoToAdd.bySubIndex = (byte)obj.SubIndex;
            objectInfoToAdd.bPDOMapping = obj.PDOMapping;
            objectInfoToAdd.eObjectFlags = obj.ObjFlags;

            // For an index not seen before, TryGetValue leaves subObjDictionary null, which sends
            // the code into the branch that creates the inner list.
            lSubObjectOfflineInfo.TryGetValue(objectInfoToAdd.uiIndex, out subObjDictionary);

            if (subObjDictionary == null)
            {
                subObjDictionary = new SortedList<byte, SubObjectOfflineInfo>();
                lSubObjectOfflineInfo.Add(objectInfoToAdd.uiIndex, subObjDictionary);
            }
            
            // Throws if this subindex is already present under the same index.
            subObjDictionary.Add(objectInfoToAdd.bySubIndex, objectInfoToAdd);
            
        }

        #endregion

        #region LoadFromConfig(): Loading the ODOfflineInfo out of the parameters

        /// <summary>
        /// Rebuilds both lists from the connector's stored array parameters. Each loader starts
        /// with a fresh list, so anything cached earlier is discarded.
        /// </summary>
        public void LoadFromConfig(IConnector con)
        {
            LoadObjectInfo(con);
            LoadSubObjectInfo(con);
        }

        /// <summary>
        /// Each array element becomes one record. The name comes from the element's visible name,
        /// and the other fields come from member elements matched by identifier; identifiers that
        /// are not recognised are skipped. If the parameter is missing or has no elements, the list
        /// stays empty.
        /// </summary>
        private void LoadObjectInfo(IConnector con)
        {
            lObjectOfflineInfo = new SortedList<uint, ObjectOfflineInfo>();

            IParameter paramObjArray = con.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_OD_OBJECT_OFFLINEINFO_ARRAY);
            if (paramObjArray != null && paramObjArray.HasSubElements)
            {
                foreach (IDataElement objElement in paramObjArray.SubElements)
                {
                    ObjectOfflineInfo objInfo = new ObjectOfflineInfo();
                    objInfo.stParameterName = objElement.VisibleName;
                    if (objElement.HasSubElements)
                    {
                        foreach (IDataElement objSubElement in objElement.SubElements)
                        {
                            Object value = null;
                            TypeClass tcType = default(TypeClass);

                            // Member values are IEC literal text. GetInteger parses the text into
                            // value, and Convert then narrows it to the field's type. For example,
                            // an ObjectOwner value above 255 makes Convert.ToByte throw an
                            // OverflowException.
                            switch (objSubElement.Identifier)
                            {
                                case "ObjectType":
                                    _convFromIEC.GetInteger(objSubElement.Value, ref value, ref tcType);
                                    objInfo.eObjectType = (ObjectTypes)(UInt32)Convert.ToUInt32(value);
                                    break;
                                case "Index":
                                    _convFromIEC.GetInteger(objSubElement.Value, ref value, ref tcType);
                                    objInfo.uiIndex = Convert.ToUInt32(value);
                                    break;
                                case "ObjectOwner":
                                    _convFromIEC.GetInteger(objSubElement.Value, ref value, ref tcType);
                                    objInfo.eObjectOwner = (ObjectOwner)(Byte)Convert.ToByte(value);
                                    break;
                                case "ObjectFlags":
                                    _convFromIEC.GetInteger(objSubElement.Value, ref value, ref tcType);
                                    objInfo.eObjectFlags = (ObjectFlags)(UInt32)Convert.ToUInt32(value);
                                    break;
                                default: break;
                            }
                        }
                        // Only elements that have members are added. An element with no "Index"
                        // member keeps uiIndex at 0, so two such elements would collide on key 0
                        // and Add would throw.
                        lObjectOfflineInfo.Add(objInfo.uiIndex, objInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as LoadObjectInfo, but for the flat sub-object array, whose
        /// elements are regrouped here into per-index lists.
        /// </summary>
        private void LoadSubObjectInfo(IConnector con)
        {
            lSubObjectOfflineInfo = new SortedList<uint, SortedList<byte, SubObjectOfflineInfo>>();

            IParameter paramObjArray = con.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_OD_SUBOBJECT_OFFLINEINFO_ARRAY);
            if (paramObjArray != null && paramObjArray.HasSubElements)
            {
                foreach (IDataElement objElement in paramObjArray.SubElements)
                {
                    SubObjectOfflineInfo subInfo = new SubObjectOfflineInfo();
                    subInfo.stParameterName = objElement.VisibleName;
                    if (objElement.HasSubElements)
                    {
                        foreach (IDataElement objSubElement in objElement.SubElements)
                        {
                            Object value = null;
                            TypeClass tcType = default(TypeClass);

                            switch (objSubElement.Identifier)
                            {
                                case "Index":
                                    _convFromIEC.GetInteger(objSubElement.Value, ref value, ref tcType);
                                    subInfo.uiIndex = Convert.ToUInt32(value);
                                    break;
                                case "SubIndex":
                                    _convFromIEC.GetInteger(objSubElement.Value, ref value, ref tcType);
                                    subInfo.bySubIndex = Convert.ToByte(value);
                                    break;
                                case "PDOMapping":
                                    subInfo.bPDOMapping = (Boolean)_convFromIEC.GetBoolean(objSubElement.Value);
                                    break;
                                case "ObjectType":
                                    _convFromIEC.GetInteger(objSubElement.Value, ref value, ref tcType);
                                    subInfo.eObjectType = (ObjectTypes)(UInt32)Convert.ToUInt32(value);
                                    break;
                                case "DefaultValue":
                                    // Only DefaultValue is trimmed before conversion; the limits
                                    // and the IEC variable are converted exactly as stored.
                                    subInfo.stDefaultValue = _convFromIEC.GetSingleByteString(objSubElement.Value.Trim());
                                    break;
                                case "MinValue":
                                    subInfo.stMinValue = _convFromIEC.GetSingleByteString(objSubElement.Value);
                                    break;
                                case "MaxValue":
                                    subInfo.stMaxValue = _convFromIEC.GetSingleByteString(objSubElement.Value);
                                    break;
                                case "IECVariable":
                                    subInfo.stIECVariable = _convFromIEC.GetSingleByteString(objSubElement.Value);
                                    break;
                                case "AccessType":
                                    String stAccesType = (String)_convFromIEC.GetSingleByteString(objSubElement.Value);
                                    // The access type is stored as text and mapped back to the
                                    // enum by ParseString, which is the counterpart of the
                                    // GetEDSString call in SaveSubObjectParams.
                                    subInfo.eAccessType = AccessTypesExtension.ParseString(stAccesType);
                                    break;
                                case "ObjectOwner":
                                    _convFromIEC.GetInteger(objSubElement.Value, ref value, ref tcType);
                                    subInfo.eObjectOwner = (ObjectOwner)(Byte)Convert.ToByte(value);
                                    break;
                                case "ObjectFlags":
                                    _convFromIEC.GetInteger(objSubElement.Value, ref value, ref tcType);
                                    subInfo.eObjectFlags = (ObjectFlags)(UInt32)Convert.ToUInt32(value);
                                    break;
                                default: break;
                            }
                        }

                        // The order of elements in the array does not matter, because each inner
                        // list sorts by subindex. A repeated index and subindex pair makes Add
                        // throw.
                        SortedList<Byte, SubObjectOfflineInfo> subList;
                        lSubObjectOfflineInfo.TryGetValue(subInfo.uiIndex, out subList);
                        if (subList == null)
                        {
                            subList = new SortedList<Byte, SubObjectOfflineInfo>();
                            lSubObjectOfflineInfo.Add(subInfo.uiIndex, subList);
                        }
                        subList.Add(subInfo.bySubIndex, subInfo);
                    }
                }
            }
        }
        #endregion


        #region SaveToConfig(): Saving the ODOfflineInfo to the parameters
        /// <summary>
        /// Writes the cache back as two array parameters, replacing any that already exist. Neither
        /// list may be null when this runs.
        /// </summary>
        public void SaveToConfig(IConnector conToModify)
        {
 
            SaveObjectParams(conToModify);
            SaveSubObjectParams(conToModify);
        }

        private void SaveObjectParams(IConnector conToModify)
        {
            // The "scope:type" location is split on ':' into a scope prefix and a struct name, and
            // these two parts are used to build the array type string below.
            String stLocation = "localTypes:Struct_ODObjectInfo";
            String[] stAssembledDataType;
            stAssembledDataType = stLocation.Split(new Char[]{':'});


            IParameter4 paramObjArray;
            IStringTable stringtableDev = ((IParameterSet2)conToModify.HostParameterSet).StringTable;
            String dataType;
            // The old parameter is removed before the count is checked, so an empty cache leaves
            // no parameter at all, and LoadObjectInfo then returns an empty list.
            conToModify.HostParameterSet.RemoveParameter(CANConstants.CAN_DEVICE_OD_OBJECT_OFFLINEINFO_ARRAY);
            if (lObjectOfflineInfo.Values.Count == 0)
                return;
            // Example: three records give "localTypes:ARRAY [0..2] OF Struct_ODObjectInfo", which
            // is one array element per record.
            dataType = stAssembledDataType[0] + ":ARRAY [0.." + (lObjectOfflineInfo.Values.Count - 1).ToString() + "] OF " + stAssembledDataType[1];

            paramObjArray = conToModify.HostParameterSet.AddParameter(CANConstants.CAN_DEVICE_OD_OBJECT_OFFLINEINFO_ARRAY, "ObjectsOfflineInfo", AccessRight.Read, AccessRight.Read, ChannelType.None, dataType) as IParameter4;
            paramObjArray.SetDownload(false );
            int i = 0;
            // Array elements are paired with records by position. Since Values is sorted, element
            // i receives the record with the i-th smallest index, and the element count matches
            // the bound used in the type string.
            foreach(IDataElement4 objElement in paramObjArray.SubElements)
            {
                ObjectOfflineInfo objInfo = lObjectOfflineInfo.Values[i++];
                // The record's name becomes the element's name, and LoadObjectInfo reads it back
                // through VisibleName.
                objElement.SetName(stringtableDev.CreateStringRef("", "", objInfo.stParameterName));
                // A member is written only if the struct type declares it. A member missing from
                // the type is skipped here, so that field comes back with its default value on the
                // next load.
                if(objElement.SubElements.Contains("Index") == true)
                {
                    objElement.SubElements["Index"].Value = _convToIEC.GetInteger(objInfo.uiIndex, TypeClass.UDInt);
                }
                if(objElement.SubElements.Contains("ObjectType") == true)
                {
                    objElement.SubElements["ObjectType"].Value = _convToIEC.GetInteger((UInt32)objInfo.eObjectType, TypeClass.UDInt);
                }
                if(objElement.SubElements.Contains("ObjectOwner") == true)
                {
                    // The owner is written as USInt and the type and flags as UDInt, which matches
                    // the Convert.ToByte and Convert.ToUInt32 calls used when loading.
                    objElement.SubElements["ObjectOwner"].Value = _convToIEC.GetInteger((Byte)objInfo.eObjectOwner, TypeClass.USInt);
                }
                if(objElement.SubElements.Contains("ObjectFlags") == true)
                {
                    objElement.SubElements["ObjectFlags"].Value = _convToIEC.GetInteger((UInt32)objInfo.eObjectFlags, TypeClass.UDInt);
                }
            }
        }

        /// <summary>
        /// The array length is the total number of records across all indexes. Example: one index
        /// with three subindexes and another with two give ARRAY [0..4].
        /// </summary>
        private void SaveSubObjectParams(IConnector conToModify)
        {
            IParameter4 paramObjArray;
            String dataType;
            int iArrayLength = 0;
            String stLocation = "localTypes:Struct_ODSubObjectInfo";
            String[] stAssembledDataType;
            stAssembledDataType = stLocation.Split(new Char[]{':'});

            IStringTable stringtableDev = ((IParameterSet2)conToModify.HostParameterSet).StringTable;
            foreach (SortedList<Byte, SubObjectOfflineInfo> sub in lSubObjectOfflineInfo.Values)
            {
                iArrayLength = iArrayLength + sub.Count;
            }
            conToModify.HostParameterSet.RemoveParameter(CANConstants.CAN_DEVICE_OD_SUBOBJECT_OFFLINEINFO_ARRAY);
            if (iArrayLength == 0)
                return;
            dataType = stAssembledDataType[0] + ":ARRAY [0.." + (iArrayLength-1).ToString() + "] OF " + stAssembledDataType[1];


            paramObjArray = conToModify.HostParameterSet.AddParameter(CANConstants.CAN_DEVICE_OD_SUBOBJECT_OFFLINEINFO_ARRAY, "SubObjectsOfflineInfo", AccessRight.Read, AccessRight.Read, ChannelType.None, dataType) as IParameter4;
            paramObjArray.SetDownload(false );

            int i = 0;
            foreach (SortedList<Byte, SubObjectOfflineInfo> sub in lSubObjectOfflineInfo.Values)
            {
                foreach(SubObjectOfflineInfo subInfo in sub.Values)
                {
                    // The single counter i walks the array elements while the loops visit indexes
                    // in ascending order and, within each index, subindexes in ascending order.
                    // This flattens the two-level list into one array in that order.
                    IDataElement4 objElement = ((paramObjArray.SubElements[i++])) as IDataElement4;
                    objElement.SetName(stringtableDev.CreateStringRef("", "", subInfo.stParameterName));
                    if (objElement.SubElements.Contains("Index") == true)
                    {
                        objElement.SubElements["Index"].Value = _convToIEC.GetInteger(subInfo.uiIndex, TypeClass.UDInt);
                    }
                    if (objElement.SubElements.Contains("SubIndex") == true)
                    {
                        objElement.SubElements["SubIndex"].Value = _convToIEC.GetInteger((UInt32)subInfo.bySubIndex, TypeClass.Byte);
                    }
                    if (objElement.SubElements.Contains("PDOMapping") == true)
                    {
                        objElement.SubElements["PDOMapping"].Value = _convToIEC.GetBoolean(subInfo.bPDOMapping);
                    }
                    if (objElement.SubElements.Contains("ObjectType") == true)
                    {
                        objElement.SubElements["ObjectType"].Value = _convToIEC.GetInteger((UInt32)subInfo.eObjectType, TypeClass.UDInt);
                    }
                    // Text fields are written with GetSingleByteString, and the loader reverses
                    // this with the matching GetSingleByteString call on the converter from IEC.
                    if (objElement.SubElements.Contains("MinValue") == true)
                    {
                        objElement.SubElements["MinValue"].Value = _convToIEC.GetSingleByteString (subInfo.stMinValue, true );
                    }
                    if (objElement.SubElements.Contains("MaxValue") == true)
                    {
                        objElement.SubElements["MaxValue"].Value = _convToIEC.GetSingleByteString (subInfo.stMaxValue, true);
                    }
                    if (objElement.SubElements.Contains("IECVariable") == true)
                    {
                        objElement.SubElements["IECVariable"].Value = _convToIEC.GetSingleByteString (subInfo.stIECVariable , true );
                    }
                    if (objElement.SubElements.Contains("DefaultValue") == true)
                    {
                        objElement.SubElements["DefaultValue"].Value = _convToIEC.GetSingleByteString (subInfo.stDefaultValue ,true );
                    }
                    if (objElement.SubElements.Contains("AccessType") == true)
                    {
                        // The access type is saved as its EDS text and parsed back into the enum
                        // by ParseString on load.
                        objElement.SubElements["AccessType"].Value = _convToIEC.GetSingleByteString (AccessTypesExtension.GetEDSString(subInfo.eAccessType), true);
                    }
                    if (objElement.SubElements.Contains("ObjectOwner") == true)
                    {
                        objElement.SubElements["ObjectOwner"].Value = _convToIEC.GetInteger((Byte)subInfo.eObjectOwner, TypeClass.USInt);
                    }
                    if (objElement.SubElements.Contains("ObjectFlags") == true)
                    {
                        objElement.SubElements["ObjectFlags"].Value = _convToIEC.GetInteger((UInt32)subInfo.eObjectFlags, TypeClass.UDInt);
                    }
                }
                
            }
        }

        #endregion

        #region Get functions

        /// <summary>
        /// Returns null when no structured object has this index.
        /// </summary>
        public ObjectOfflineInfo GetObjectOfflineInfo(UInt32 uiIndex)
        {
            ObjectOfflineInfo objInfo = null;
            lObjectOfflineInfo.TryGetValue(uiIndex, out objInfo);
            return objInfo;
        }

        /// <summary>
        /// Returns null when either the index or the subindex is absent. The subindex lookup only
        /// runs once the index has been found.
        /// </summary>
        public SubObjectOfflineInfo GetSubObjectOfflineInfo(UInt32 uiIndex, Byte bySubIndex)
        {
            SubObjectOfflineInfo subInfo = null;
            SortedList<Byte, SubObjectOfflineInfo> subInfoList;
            if (lSubObjectOfflineInfo.TryGetValue(uiIndex,out subInfoList) == true)
                subInfoList.TryGetValue(bySubIndex, out subInfo);

            return subInfo;
        }

        #endregion

        #region constructor for loading from config

        /// <summary>
        /// Builds the cache straight from the connector's stored array parameters.
        /// </summary>
        public ODOfflineInfo(IConnector con)
        {
            LoadFromConfig(con);
        }

        #endregion
        /// <summary>
        /// Leaves both lists null, so LoadInfoFromOD or LoadFromConfig must be called before the
        /// instance is used.
        /// </summary>
        public ODOfflineInfo()
        {
        }
    }
    #endregion

    /// <summary>
    /// A structured dictionary object whose sub-objects are kept in _liSubIndex, keyed by subindex.
    /// Its object type is limited to DEFSTRUCT, ARRAY or RECORD.
    /// </summary>
    public class OD_StructuredObject : IODStructuredObject
    {
        #region PrivateFields

        private String _stParameterName = String.Empty;
        private UInt32 _uiIndex;
        /// <summary>
        /// Because the list is sorted by subindex, Export writes the sub-objects in ascending
        /// subindex order.
        /// </summary>
        private SortedList <UInt32,OD_SimpleObject> _liSubIndex = new SortedList<UInt32,OD_SimpleObject >();
        private ObjectTypes _eObjectType;
        private ObjectFlags _eObjFlags;
        private ObjectOwner _Owner;
        #endregion
        #region PublicProperties
        public String ParameterName
        {
            get { return _stParameterName; }
            set { _stParameterName = value; }
        }

        public UInt32 Index
        {
            get { return _uiIndex; }
            set { _uiIndex = value; }
        }

        public ObjectTypes ObjectType
        {
            get { return _eObjectType; }
            set
            {
                // Any other type throws. This applies in the constructor too, because the
                // constructor assigns through this setter.
                if (value == ObjectTypes.DEFSTRUCT || value == ObjectTypes.ARRAY || value == ObjectTypes.RECORD)
                    _eObjectType = value;
                else
                    throw new Exception("No valid Object Type!");
            }
        }

        public ObjectFlags ObjFlags
        {
            get { return _eObjFlags; }
            set { _eObjFlags = value; }
        }

        public ObjectOwner Owner
        {
            get { return _Owner; }
            set { _Owner = value; }
        }

        #endregion
        #region PublicMethodes
        /// <summary>
        /// A new OD_SubObjectList is built on every access, from this object and _liSubIndex.
        /// </summary>
        public IODSubObjectList SubObjectList
        {
            get
            {
                return new OD_SubObjectList(this, _liSubIndex);
            }
        }

        public OD_StructuredObject(String stParameterName, UInt32 uiIndex, ObjectTypes eObjectType, ObjectOwner owner)
        {
            this.ParameterName = stParameterName;
            this.Index = uiIndex;
            this.ObjectType = eObjectType;
            this.Owner = owner;
        }

        /// <summary>
        /// Writes the object as an INI section named by its index in uppercase hex with no prefix;
        /// for example, index 4120 gives section "1018". It then writes SubNumber, ParameterName
        /// and ObjectType, adds ObjFlags only when the flags are non-zero, and finally has each
        /// sub-object export itself.
        /// </summary>
        public void Export(IniFile iniFile)
        {
            String stSection =  _uiIndex.ToString("X");
            iniFile.AddSection(stSection);
            // SubNumber is the number of sub-objects held in _liSubIndex; for example, three
            // entries give "3".
            iniFile.AddEntry(stSection, "SubNumber",_liSubIndex.Count.ToString());
            iniFile.AddEntry(stSection, "ParameterName", ParameterName);
            iniFile.AddEntry(stSection, "ObjectType", EDSHelper.ConvertStringAsHex((UInt32)ObjectType, 2));
            if (ObjFlags != 0)
            {
                iniFile.AddEntry(stSection, "ObjFlags", ((UInt32)ObjFlags).ToString());
            }
            foreach (OD_SimpleObject obj in _liSubIndex.Values)
            {
                obj.Export(iniFile);
            }
        }
        #endregion
    }
    #region class IoChannelDescription

    /// <summary>
    /// Plain data holder for one IO channel: a safety flag, channel type, name, description, data
    /// type, owning section and variable mappings. No value is checked when it is set.
    /// </summary>
    public class IoChannelDescription : IIoChannelDescription
    {
        #region OPC-Interface fields
        private Boolean _bSafety;
        private ChannelType _channelType;
        private String _stName;
        private String _stDescription;
        private String _stDataType;
        private IParameterSection _section;
        private VariableMapping _VariableMapping;
        /// <summary>
        /// Null until the SubVariableMapping setter assigns a list.
        /// </summary>
        private List<VariableMapping> _SubVariableMapping;
        #endregion


        #region public properties

        public Boolean Safety
        {
            get { return  _bSafety; }
            set { _bSafety = value; }
        }
        public ChannelType IOChannelType
        {
            get { return _channelType; }
            set { _channelType = value; }
        }

        public String stName
        {
            get { return _stName; }
            set { _stName = value; }
        }

        public String stDescription
        {
            get { return _stDescription; }
            set { _stDescription = value; }
        }

        public String stDataType
        {
            get { return _stDataType; }
            set { _stDataType = value; }
        }

        public IParameterSection Section
        {
            get { return _section; }
            set { _section = value; }
        }
        #endregion

        public VariableMapping VariableMapping
        {
            get { return _VariableMapping; }
            set { _VariableMapping = value; }
        }

        public List<VariableMapping> SubVariableMapping
        {
            get { return _SubVariableMapping; }
            set { _SubVariableMapping = value; }
        }
    }
    #endregion

    #region class IoChannelSection
        /// <summary>
        /// Named section whose parent section is exposed through the Section property.
        /// </summary>
        public class IoChannelSection : IParameterSection
        {
            #region OPC-Interface Fields
            private String _stName;
            private String _stDescription;
            private IoChannelSection _parent;
            #endregion

            #region public properties

            public String Name
            {
                get { return _stName; }
                set { _stName = value; }
            }

            public String Description
            {
                get { return _stDescription; }
                set { _stDescription = value; }
            }

            public IParameterSection Section
            {
                get { return _parent; }
                // The value is kept only if it is an IoChannelSection. Any other IParameterSection
                // implementation is stored as null, so the getter then returns null.
                set { _parent = value as IoChannelSection; }
            }
            #endregion
        }
    #endregion

}
