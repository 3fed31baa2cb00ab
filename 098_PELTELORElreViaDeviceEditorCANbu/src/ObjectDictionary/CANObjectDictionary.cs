/*
 * Keeps a CAN device's object dictionary as objects sorted by index and moves it to and from a
 * connector's host parameter set. LoadFromConfig and SaveToConfig take the unsafe path when the
 * module type is the local-device type, and the safety path otherwise. The unsafe load rebuilds
 * all objects from IEC-formatted object and subobject arrays plus offline info. The safety load
 * only attaches IO channel descriptions and SRDO directions to objects already present. Both save
 * paths call UpdateIOChannels, which creates, reuses or removes IO channel parameters per
 * sub-object and drops recorded parameters that no object claims any more; Export writes the
 * objects out as an EDS ini file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditorCANbusDevice.Safety;
using PELTELOR.ElreVia.IniFiles;

namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice.ObjectDictionary
{
    /// <summary>
    /// Is both the collection and its own enumerator. foreach calls GetEnumerator, which returns a
    /// fresh enumerator each time. Calling MoveNext, Current, Reset or Dispose on the instance
    /// itself shares the single cached enumerator held in _enObjects.
    /// </summary>
    public class CANObjectDictionary : IEnumerable<IODObject>, IEnumerator<IODObject>
    {
        /// <summary>
        /// Sorted list of the IODObjects.
        /// </summary>
        private SortedList<UInt32, IODObject> _liObjects = new SortedList<UInt32, IODObject>();

        /// <summary>
        /// Maps each IO channel parameter ID on the unsafe connector to the simple object that
        /// backs it. LoadFromUnsafeConfig and UpdateIOChannels fill it. UpdateIOChannels compares
        /// its previous content with the new one to find parameters to delete.
        /// </summary>
        private Dictionary<long, IODSimpleObject> _dtIoChannelsInConfig = new Dictionary<long, IODSimpleObject>();
        /// <summary>
        /// Safety counterpart of _dtIoChannelsInConfig. LoadFromSafeConfig adds every parameter
        /// that has a channel type, first with a null object, so that any entry it cannot match to
        /// an object is removed by the next UpdateIOChannels.
        /// </summary>
        private Dictionary<long, IODSimpleObject> _dtSafeIoChannelsInConfig = new Dictionary<long, IODSimpleObject>();

        /// <summary>
        /// Maps an SRDO index to its direction. LoadFromSafeConfig replaces the whole instance, so
        /// a reference obtained before a load keeps the old content.
        /// </summary>
        public Dictionary<uint, InformationDirection> dtSRDODirection = new Dictionary<uint, InformationDirection>();

        /// <summary>
        /// Built on first access by SupportedDataTypes and then reused.
        /// </summary>
        private HashSet<DataTypes> _hsSupportedDataTypes;

        /// <summary>
        /// Enumerator over the values of _liObjects, used by the IEnumerator members.
        /// </summary>
        private IEnumerator<IODObject> _enObjects;

        /// <summary>
        /// Creates the shared enumerator lazily, so the instance-level IEnumerator members work
        /// without an explicit Reset. A cached enumerator keeps walking the list it was created
        /// over, even after LoadFromUnsafeConfig replaces _liObjects. Reset or Dispose picks up the
        /// current list.
        /// </summary>
        private IEnumerator<IODObject> ObjectsEnumerator
        {
            get
            {
                if (_enObjects == null)
                {
                    _enObjects = _liObjects.Values.GetEnumerator();
                }
                return _enObjects;
            }
        }

        /// <summary>
        /// Looks up the direction stored for one SRDO index.
        /// </summary>
        public InformationDirection GetSRDODirection(uint uiSRDOIndex)
        {
            InformationDirection eRetDirection = InformationDirection.NONE;
            // On a missing key, TryGetValue writes default(InformationDirection) to the out
            // variable. The result for an unknown index is therefore the enum's zero value,
            // whatever eRetDirection was set to before.
            dtSRDODirection.TryGetValue(uiSRDOIndex, out eRetDirection);
            return eRetDirection;
        }

        /// <summary>
        /// Inserts or overwrites, so repeated calls for the same index never throw.
        /// </summary>
        public void SetSRDODirection(uint uiSRDOIndex, InformationDirection eDirection)
        {
            if (dtSRDODirection.ContainsKey(uiSRDOIndex) == true)
            {
                dtSRDODirection[uiSRDOIndex] = eDirection;
            }
            else
            {
                dtSRDODirection.Add(uiSRDOIndex, eDirection);
            }
        }

        /// <summary>
        /// Add one structured object.
        /// </summary>
        /// <param name="stParameterName">Name of the parameter</param>
        /// <param name="eObjectType">Object type</param>
        /// <returns></returns>
        public IODStructuredObject AddStructuredObject(string stParameterName, UInt32 uiIndex,
            ObjectTypes eObjectType, ObjectOwner owner)   //ObjectTypes.ARRAY oder ObjectTypes.RECORD
        {
            // The index goes in through the constructor, so it is already set when AddObject reads
            // it as the sort key.
            OD_StructuredObject od_stObject = new OD_StructuredObject(stParameterName, uiIndex, eObjectType, owner);
            AddObject(od_stObject);
            return od_stObject;
        }

        /// <summary>
        /// Add one simple onject.
        /// </summary>
        /// <param name="stParameterName">Name of the parameter</param>
        /// <param name="eObjectType">Object type</param>
        /// <param name="eDataType">Data type</param>
        /// <param name="eAccessType">Access type</param>
        /// <returns></returns>
        public IODSimpleObject AddSimpleObject(string stParameterName, UInt32 uiIndex, ObjectTypes eObjectType,
            DataTypes eDataType, AccessTypes eAccessType, ObjectOwner owner)   //ObjectTypes.VAR oder ObjectTypes.value "nothing"
        {
            OD_SimpleObject odSimple = new OD_SimpleObject(stParameterName, eObjectType, eDataType, eAccessType, owner);
            // Index must be set before AddObject, because the sorted list takes its key from Index
            // at insertion; changing Index afterwards would not move the entry.
            odSimple.Index = uiIndex;
            AddObject(odSimple);
            return odSimple;
        }

        /// <summary>
        /// How many Objects are in this Dictionary
        /// </summary>
        public int ObjectCount
        {
            get
            {
                return _liObjects.Count;
            }
        }

        /// <summary>
        /// Adds one object.
        /// </summary>
        /// <param name="obj">object to add</param>
        public void AddObject(IODObject obj)
        {
            // A simple object that already belongs to a structured object's sub-object list cannot
            // also be a top-level entry.
            if (obj is IODSimpleObject && (obj as IODSimpleObject).ParentObject != null)
            {
                throw new Exception("Object is already in a SubObjectList!");
            }
            // SortedList.Add throws ArgumentException for an index that is already present, so
            // each index appears at most once.
            _liObjects.Add(obj.Index, obj);
        }

        /// <summary>
        /// Removes one object.
        /// </summary>
        /// <param name="uiIndex">index of the object to remove</param>
        public void RemoveObject(UInt32 uiIndex)
        {
            // Removing an index that is not present does nothing.
            _liObjects.Remove(uiIndex);
        }

        /// <summary>
        /// Returns null when no object has this index.
        /// </summary>
        public IODObject GetObject(UInt32 uiIndex)
        {
            IODObject odObj = null;
            _liObjects.TryGetValue(uiIndex, out odObj);
            return odObj;
        }

        #region IEnumerator for the SortedList _liObjects
        /// <summary>
        /// Current IODObject
        /// </summary>
        public IODObject Current
        {
            get
            {
                // Reads through the shared enumerator, so the value reflects the last MoveNext on
                // this instance.
                return ObjectsEnumerator.Current;
            }
        }

        /// <summary>
        /// Disposes...
        /// </summary>
        public void Dispose()
        {
            // Nulls the field after disposing, so the next use of ObjectsEnumerator starts a fresh
            // enumeration from the first object.
            ObjectsEnumerator.Dispose();
            _enObjects = null;
        }

        /// <summary>
        /// Current IEnumerator object.
        /// </summary>
        object System.Collections.IEnumerator.Current
        {
            get
            {
                return ObjectsEnumerator.Current;
            }
        }

        /// <summary>
        /// Returns true if still valid entry
        /// </summary>
        /// <returns>true if still valid entry</returns>
        public bool MoveNext()
        {
            // Enumerates values in ascending index order. SortedList's enumerator throws if the
            // list is changed between calls.
            return ObjectsEnumerator.MoveNext();
        }

        /// <summary>
        /// Resets enumeration
        /// </summary>
        public void Reset()
        {
            // Replaces the enumerator instead of resetting the old one, so it also follows a
            // _liObjects that has been replaced.
            _enObjects = _liObjects.Values.GetEnumerator();
        }

        /// <summary>
        /// Gets an enumerator
        /// </summary>
        /// <returns>IEnumerator</returns>
        public IEnumerator<IODObject> GetEnumerator()
        {
            // Independent of _enObjects, so nested or parallel foreach loops do not disturb each
            // other or the instance-level enumeration.
            return _liObjects.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Loads the ObjectDictionary from the connector configuration.
        /// </summary>
        /// <param name="con"></param>
        public void LoadFromConfig(IConnector con)
        {
            // Any exception from either load path is swallowed. A load that fails part way leaves
            // whatever objects and channel maps it had filled by then.
            try
            {
                // Only the exact local-device module type selects the unsafe path; every other
                // module type is treated as a safety device.
                if (con.ModuleType == CANConstants.CAN_LOCALDEVICE_MODULETYPE)
                {
                    LoadFromUnsafeConfig(con);
                }
                else
                {
                    LoadFromSafeConfig(con);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Walks the object array, and for each object reads bySubCnt consecutive entries from the
        /// subobject array. Each object and sub-object is rebuilt with names, types and limits from
        /// the offline info and data types from the arrays. Stored IO channel parameters are
        /// attached as it goes.
        /// </summary>
        private void LoadFromUnsafeConfig(IConnector UnsafeCon)
        {
            //the object dictionary
            IConverterFromIEC ConvFromIEC = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
            IParameter HostParamArrayObjects;
            IParameter HostParamArraySubObjects;

            // Reads the offline info stored on the connector. SaveToUnsafeConfig writes this info
            // back through ODOfflineInfo.SaveToConfig.
            ODOfflineInfo odOfflineInfo = new ODOfflineInfo(UnsafeCon);

            // Starts from empty collections, so a reload replaces rather than merges the previous
            // dictionary and channel map.
            _liObjects = new SortedList<uint, IODObject>();
            _dtIoChannelsInConfig = new Dictionary<long, IODSimpleObject>();

            //get the objects parameters
            HostParamArrayObjects = UnsafeCon.HostParameterSet.
                GetParameter(CANConstants.CAN_DEVICE_OD_OBJECT_ARRAY);
            HostParamArraySubObjects = UnsafeCon.HostParameterSet.
                GetParameter(CANConstants.CAN_DEVICE_OD_SUBOBJECT_ARRAY);

            // With either array missing or empty, the method returns with the dictionary left
            // empty.
            if (HostParamArrayObjects == null || HostParamArrayObjects.HasSubElements == false ||
                HostParamArraySubObjects == null || HostParamArraySubObjects.HasSubElements == false)
            {
                return;
            }

            // Running position in the flat subobject array. Example: objects with 3 and 2
            // sub-objects use subobject elements 0 to 2 and then 3 to 4.
            UInt32 LowestSubObjectIndex = 0;
            foreach (IDataElement objectelem in HostParamArrayObjects.SubElements)
            {
                //parse the object list element
                string CompleteDecl = "dummy:dummytype :=" + objectelem.Value + ";";
                // The element value is a bare structure initializer. Prefixing a dummy declaration
                // and adding a semicolon lets the IEC parser read it as a variable declaration,
                // whose initialization expression holds the named fields.
                IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(CompleteDecl, false, false, false, false);
                IParser3 parser = (IParser3)SystemInstances.LanguageModelMgr.CreateParser(scanner);
                ISequenceStatement s = ((ISequenceStatement)parser.ParseVariableDeclarationList());
                IVariableDeclarationStatement xvd = (IVariableDeclarationStatement)s.Statements[0];
                IStructureInitialization xsi = (IStructureInitialization)xvd.InitializationExpression;

                UInt32 uiObjecteDictIndex = 0;
                UInt32 uiSubObjectCount = 0;
                // Fields are matched by name, ignoring case, and unknown fields are skipped. A
                // missing wIndex or bySubCnt leaves 0.
                foreach (IAssignmentExpression xl in xsi.CompoInits)
                {
                    switch (xl.LValue.ToString().ToLowerInvariant())
                    {
                        case "windex":
                            {
                                object stRight = null;
                                TypeClass tc = default(TypeClass);
                                // GetInteger parses the IEC integer literal text into stRight,
                                // which is then converted to an unsigned value.
                                ConvFromIEC.GetInteger(xl.RValue.ToString(), ref stRight, ref tc);
                                uiObjecteDictIndex = Convert.ToUInt32(stRight);
                            }
                            break;
                        case "bysubcnt":
                            {
                                object stRight = null;
                                TypeClass tc = default(TypeClass);
                                ConvFromIEC.GetInteger(xl.RValue.ToString(), ref stRight, ref tc);
                                uiSubObjectCount = Convert.ToUInt32(stRight);
                                break;
                            }
                    }
                }

                // An index without offline info still consumes its sub-objects, but no structured
                // object is created for it.
                ObjectOfflineInfo odObjOffInfo = odOfflineInfo.GetObjectOfflineInfo(uiObjecteDictIndex);

                IODStructuredObject odStructuredObj = null;
                // When this is skipped, the sub-objects below are added as top-level simple
                // objects under their own offline index.
                if (odObjOffInfo != null)
                {
                    odStructuredObj = AddStructuredObject(odObjOffInfo.stParameterName, odObjOffInfo.uiIndex, odObjOffInfo.eObjectType, odObjOffInfo.eObjectOwner);
                    odStructuredObj.ObjFlags = odObjOffInfo.eObjectFlags;
                }

                // Unsigned difference from the start of this object's range; it runs from 0 to
                // uiSubObjectCount minus 1. Indexing past the array end throws, which
                // LoadFromConfig swallows.
                for (uint j = LowestSubObjectIndex; j - LowestSubObjectIndex < uiSubObjectCount; j++)
                {
                    DataTypes dataType = DataTypes.BOOLEAN;
                    UInt32 uiSubIndex = 0;

                    // The element is parsed the same way as the object entries. Without edatatype
                    // the data type stays BOOLEAN, and without bysubidx the subindex stays 0.
                    IDataElement subObjectelem = HostParamArraySubObjects.SubElements[(int)j];
                    //parse the subobject list element
                    CompleteDecl = "dummy:dummytype :=" + subObjectelem.Value + ";";
                    scanner = SystemInstances.LanguageModelMgr.CreateScanner(CompleteDecl, false, false, false, false);
                    parser = (IParser3)
                        SystemInstances.LanguageModelMgr.CreateParser(scanner);
                    s = ((ISequenceStatement)parser.ParseVariableDeclarationList());
                    xvd = (IVariableDeclarationStatement)s.Statements[0];
                    xsi = (IStructureInitialization)xvd.InitializationExpression;
                    foreach (IAssignmentExpression xl in xsi.CompoInits)
                    {
                        switch (xl.LValue.ToString().ToLowerInvariant())
                        {
                            case "edatatype":
                                {
                                    object stRight = null;
                                    TypeClass tc = default(TypeClass);
                                    ConvFromIEC.GetInteger(xl.RValue.ToString(), ref stRight, ref tc);
                                    dataType = (DataTypes)Convert.ToUInt32(stRight);
                                    break;
                                }
                            case "bysubidx":
                                {
                                    object stRight = null;
                                    TypeClass tc = default(TypeClass);
                                    ConvFromIEC.GetInteger(xl.RValue.ToString(), ref stRight, ref tc);
                                    uiSubIndex = Convert.ToUInt32(stRight);
                                    break;
                                }
                        }
                    }

                    IODSimpleObject odSimpleObj = null;
                    ObjectLimits odLimits = null;
                    // Offline info is looked up by object index and the subindex cast to a byte.
                    // Sub-objects without offline info are skipped but still counted in
                    // LowestSubObjectIndex.
                    SubObjectOfflineInfo odSubObjOffInfo = odOfflineInfo.GetSubObjectOfflineInfo(uiObjecteDictIndex, (byte)uiSubIndex);
                    if (odSubObjOffInfo != null)
                    {
                        // Sub-objects of a known structured object go into its sub-object list.
                        // Otherwise AddSimpleObject puts them at the top level, where a duplicate
                        // index throws.
                        if (odStructuredObj != null)
                        {
                            odSimpleObj = odStructuredObj.SubObjectList.AddSubObject((UInt32)odSubObjOffInfo.bySubIndex, odSubObjOffInfo.stParameterName, odSubObjOffInfo.eObjectType, dataType,
                                                                                      odSubObjOffInfo.eAccessType, odSubObjOffInfo.eObjectOwner);
                        }
                        else
                        {
                            odSimpleObj = AddSimpleObject(odSubObjOffInfo.stParameterName, odSubObjOffInfo.uiIndex, odSubObjOffInfo.eObjectType,      //AddSimpleObject(...) is the same as AddObject()
                                                                                  dataType, odSubObjOffInfo.eAccessType, odSubObjOffInfo.eObjectOwner);
                        }

                        // A range is attached only when at least one of minimum and maximum is
                        // non-blank; otherwise ObjectRange is left untouched.
                        if ((string.IsNullOrWhiteSpace(odSubObjOffInfo.stMinValue)) == false ||
                            (string.IsNullOrWhiteSpace(odSubObjOffInfo.stMaxValue)) == false)
                        {
                            odLimits = new ObjectLimits(odSubObjOffInfo.stMinValue, odSubObjOffInfo.stMaxValue);
                            odSimpleObj.ObjectRange = odLimits;
                        }
                        // These values come straight from offline info. Only the data type comes
                        // from the subobject array.
                        odSimpleObj.IECVariable = odSubObjOffInfo.stIECVariable;
                        odSimpleObj.DefaultValue = odSubObjOffInfo.stDefaultValue;
                        odSimpleObj.PDOMapping = odSubObjOffInfo.bPDOMapping;
                        odSimpleObj.ObjFlags = odSubObjOffInfo.eObjectFlags;

                        // Load IO-Parameters from the old configuration file
                        long lParamId = 0x1000000u + (uiObjecteDictIndex << 8) + (byte)uiSubIndex;
                        // The ID is 0x1000000 plus the object index shifted left by 8 plus the
                        // subindex, the same formula UpdateIOChannel uses for unsafe connectors.
                        // Example: index 0x6000, subindex 2 gives 0x1600002.
                        if (UnsafeCon.HostParameterSet.Contains(lParamId))
                        {
                            IParameter param = UnsafeCon.HostParameterSet.GetParameter(lParamId);

                            IIoChannelDescription desc = IoChannelHelper.ReadChannelDescription(param);
                            if (desc != null)
                            {
                                odSimpleObj.IoChannelDescription = desc;
                            }

                            // Records the parameter as backed by this object, so the next
                            // UpdateIOChannels does not delete it. A second object with the same
                            // ID makes Add throw.
                            _dtIoChannelsInConfig.Add(lParamId, odSimpleObj);
                        }
                        else
                        {
                            // Objects without a stored parameter get channel type None, which
                            // UpdateIOChannel treats as needing no parameter.
                            odSimpleObj.IoChannelDescription.IOChannelType = ChannelType.None;
                        }
                    }
                }
                // Advances past this object's sub-objects, whether or not they were loaded.
                LowestSubObjectIndex += uiSubObjectCount;
            }
        }

        /// <summary>
        /// Does not clear _liObjects. It reads the SRDO direction bits and attaches safety IO
        /// channel descriptions to sub-objects already present. Parameters whose object or
        /// sub-object is not in the dictionary are skipped.
        /// </summary>
        private void LoadFromSafeConfig(IConnector SafeCon)
        {
            IConverterFromIEC ConvFromIEC = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
            // A fresh dictionary, so with no direction parameter all SRDO directions read as
            // unknown afterwards.
            dtSRDODirection = new Dictionary<uint, InformationDirection>();

            // Load direction from config
            IParameter HostParamArrayDirection = SafeCon.HostParameterSet.GetParameter(CANopenSafetyConstants.SRDO_DIRECTION_ID);
            if (HostParamArrayDirection != null)
            {
                // The value is an array initializer of two DWORDs. A dummy declaration of that
                // type lets the IEC parser return an array initialization.
                string CompleteDecl = "dummy : ARRAY [0..1] OF DWORD := " + HostParamArrayDirection.Value + ";";
                IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(CompleteDecl, false, false, false, false);
                IParser3 parser = (IParser3)SystemInstances.LanguageModelMgr.CreateParser(scanner);
                ISequenceStatement s = ((ISequenceStatement)parser.ParseVariableDeclarationList());
                IVariableDeclarationStatement xvd = (IVariableDeclarationStatement)s.Statements[0];
                IArrayInitialization xai = (IArrayInitialization)xvd.InitializationExpression;
                // Bit j of word i describes SRDO index 0x1301 + i*32 + j: set means RX, clear
                // means TX. Example: word 0 equal to 2 makes 0x1302 RX and 0x1301 and 0x1303 to
                // 0x1320 TX.
                for (uint i = 0; i < 2; i++)
                {
                    PELTELOR.ElreVia.Core.LanguageModel.ILiteralExpression xl = (PELTELOR.ElreVia.Core.LanguageModel.ILiteralExpression)xai.InitValues[i];
                    // Change direction for each object
                    System.Collections.BitArray bits = new System.Collections.BitArray(BitConverter.GetBytes(xl.LongValue));
                    // Only the low 32 bits of each word's byte pattern are read, covering 32
                    // indices per word and 64 in all, 0x1301 to 0x1340.
                    for (int j = 0; j < 32; j++)
                    {
                        uint ui = (uint)(0x1301 + (i * 32) + j);
                        InformationDirection eDirection = bits[j] ? InformationDirection.RX : InformationDirection.TX;
                        dtSRDODirection.Add(ui, eDirection);
                    }
                }
            }

            // Load info from SRDO objects
            SRDOInfo SRDO_Info = new SRDOInfo(this);

            _dtSafeIoChannelsInConfig.Clear();
            // Every parameter with a channel type is treated as a safety IO channel and decoded
            // back into object index and subindex.
            foreach (IParameter param in SafeCon.HostParameterSet)
            {
                if (param.ChannelType != ChannelType.None)
                {
                    try
                    {
                        // Added before the channel is resolved, so the ID stays in the map with a
                        // null object if anything below fails or continues. A duplicate ID throws
                        // here and the per-parameter catch skips that parameter.
                        _dtSafeIoChannelsInConfig.Add(param.Id, null);
                        IIoChannelDescription desc = IoChannelHelper.ReadChannelDescription(param);
                        if (desc != null)
                        {
                            IODSimpleObject odSimpleObj = null;

                            // Reverses the safety ID formula in UpdateIOChannel. Example:
                            // 0x11381011 shifted right by 12 and masked gives 0x1381, and shifted
                            // right by 4 and cut to a byte gives 0x01.
                            uint uiObjectIndex = (uint)(param.Id >> 12) & 0xFFFF;
                            byte bySubIndex = (byte)(param.Id >> 4);
                            // The decoded index must name a structured object that holds the
                            // decoded subindex, or the parameter stays unresolved.
                            IODStructuredObject od_stObject = this.GetObject(uiObjectIndex) as IODStructuredObject;
                            if (od_stObject == null)
                            {
                                continue;
                            }
                            odSimpleObj = od_stObject.SubObjectList.GetSubObject(bySubIndex);
                            if (odSimpleObj == null)
                            {
                                continue;
                            }

                            PDOMappingEntry entry = new PDOMappingEntry();
                            // The decoded sub-object is read as a mapping entry. The description
                            // goes to the object it maps to, not to the mapping sub-object itself.
                            entry.ReadFromOD(this, odSimpleObj);

                            // Replaces the null placeholder with the mapped object, so
                            // UpdateIOChannels later treats this ID as owned.
                            _dtSafeIoChannelsInConfig[param.Id] = entry.MappedObj;
                            desc.Safety = true;
                            entry.MappedObj.IoChannelDescription = desc;
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Saves the Objects back to the Config.
        /// 
        /// Strategy: Reuse existing parameters whenever possible, remove mismatches (e.g. new size)
        /// </summary>
        /// <param name="ConToModify"></param>
        public void SaveToConfig(IConnector ConToModify)
        {
            // Exceptions from the safe save are swallowed inside it, so that save can stop part
            // way without notice. Failures of the unsafe save are passed on to the caller.
            try
            {
                // Uses the same module-type test as LoadFromConfig, so a connector is saved the
                // same way it was loaded.
                if (ConToModify.ModuleType == CANConstants.CAN_LOCALDEVICE_MODULETYPE)
                {
                    SaveToUnsafeConfig(ConToModify);
                }
                else
                {
                    SaveToSafeConfig(ConToModify);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Rebuilds all generated array parameters from an IEC definition of the current objects.
        /// It then writes the offline info and updates the IO channel parameters. Exceptions are
        /// passed on to the caller.
        /// </summary>
        private void SaveToUnsafeConfig(IConnector UnsafeConToModify)
        {
            try
            {
                IConverterToIEC convToIEC =
                    SystemInstances.LanguageModelMgr.GetConverterToIEC(
                    true, true, DisplayMode.ASCII);

                // The converter derives array types and element values from this dictionary. A
                // null definition stops the save before anything on the connector is changed.
                OD_IEC_Converter odIEC_Conv = new OD_IEC_Converter(this);
                OD_IEC_Definition neededDef = odIEC_Conv.GetIECDefinition();

                if (neededDef == null)
                {
                    return;
                }

                IParameter attrObjects = null;

                IParameterSet2 PLCParamSet = UnsafeConToModify.HostParameterSet as IParameterSet2;
                IStringTable stringTable = PLCParamSet.StringTable;

                // The object count parameter is reused when present and created only when missing.
                // Its value is set to the number of object array entries.
                attrObjects = UnsafeConToModify.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_OD_NUMBER_OBJECTS);
                if (attrObjects == null)
                {
                    attrObjects = UnsafeConToModify.HostParameterSet.AddParameter(CANConstants.CAN_DEVICE_OD_NUMBER_OBJECTS, "OD_ObjectCount",
                        AccessRight.ReadAccess, AccessRight.ReadAccess, ChannelType.None, "std:UINT");
                }
                attrObjects.Value = convToIEC.GetInteger(neededDef.lObjectArray_Values.Count, TypeClass.UInt);

                //remove the dump first
                UnsafeConToModify.HostParameterSet.RemoveParameter(CANConstants.CAN_DEVICE_OD_OBJECT_ARRAY);
                // Removing before adding lets each array be recreated with the type the definition
                // asks for now, for example a new array size.
                UnsafeConToModify.HostParameterSet.RemoveParameter(CANConstants.CAN_DEVICE_OD_OBJECT_FB_ARRAY);
                UnsafeConToModify.HostParameterSet.RemoveParameter(CANConstants.CAN_DEVICE_OD_SUBOBJECT_ARRAY);
                UnsafeConToModify.HostParameterSet.RemoveParameter(CANConstants.CAN_DEVICE_OD_SUBOBJECT_FB_ARRAY);
                UnsafeConToModify.HostParameterSet.RemoveParameter(CANConstants.CAN_DEVICE_OD_LARGEOBJECTDATA_ARRAY);
                UnsafeConToModify.HostParameterSet.RemoveParameter(CANConstants.CAN_DEVICE_OD_LARGEOBJECTDEFAULTDATA_ARRAY);

                // PDO and heartbeat context arrays are removed too. Below they are only recreated
                // when the definition gives them a non-empty type.
                UnsafeConToModify.HostParameterSet.RemoveParameter(CANConstants.CAN_DEVICE_RPDO_CTX_ARRAY);
                UnsafeConToModify.HostParameterSet.RemoveParameter(CANConstants.CAN_DEVICE_TPDO_CTX_ARRAY);

                UnsafeConToModify.HostParameterSet.RemoveParameter(CANConstants.CAN_DEVICE_HEARTBEATCONSUMING_CTX_ARRAY);

                //create data for objects in IEC format
                attrObjects = UnsafeConToModify.HostParameterSet.AddParameter(CANConstants.CAN_DEVICE_OD_OBJECT_ARRAY, "Objects",
                    AccessRight.ReadAccess, AccessRight.ReadAccess, ChannelType.None, neededDef.stObjectArray_Type);

                // Element values are assigned by position. The definition's value list must have
                // at least as many entries as the new parameter has subelements.
                if (attrObjects.HasSubElements)
                {
                    for (int i = 0; i < attrObjects.SubElements.Count; i++)
                    {
                        attrObjects.SubElements[i].Value = neededDef.lObjectArray_Values[i];
                    }
                }

                // The function block arrays get only a type and the custom item, with no element
                // values.
                attrObjects = UnsafeConToModify.HostParameterSet.AddParameter(CANConstants.CAN_DEVICE_OD_OBJECT_FB_ARRAY, "ObjectFBs",
                    AccessRight.ReadAccess, AccessRight.ReadAccess, ChannelType.None, neededDef.stObjectFBArray_Type);

                (attrObjects.CustomItems as ICustomItemList2).Add("<NO_BLOB_INIT />", -1);

                attrObjects = UnsafeConToModify.HostParameterSet.AddParameter(CANConstants.CAN_DEVICE_OD_SUBOBJECT_ARRAY, "SubObjects",
                    AccessRight.ReadAccess, AccessRight.ReadAccess, ChannelType.None, neededDef.stSubObjectArray_Type);

                if (attrObjects.HasSubElements)
                {
                    for (int i = 0; i < attrObjects.SubElements.Count; i++)
                    {
                        attrObjects.SubElements[i].Value = neededDef.lSubObjectArray_Values[i];
                    }
                }

                attrObjects = UnsafeConToModify.HostParameterSet.AddParameter(CANConstants.CAN_DEVICE_OD_SUBOBJECT_FB_ARRAY, "SubObjectFBs",
                    AccessRight.ReadAccess, AccessRight.ReadAccess, ChannelType.None, neededDef.stSubObjectFBArray_Type);

                (attrObjects.CustomItems as ICustomItemList2).Add("<NO_BLOB_INIT />", -1);

                // Created with its type only, when the type string is non-empty; no values are
                // assigned.
                if (neededDef.stLargeObjectDataImage_Type != null && neededDef.stLargeObjectDataImage_Type.Length > 0)
                    attrObjects = UnsafeConToModify.HostParameterSet.AddParameter(CANConstants.CAN_DEVICE_OD_LARGEOBJECTDATA_ARRAY, "LargeObjectDataArray",
                        AccessRight.ReadAccess, AccessRight.ReadAccess, ChannelType.None, neededDef.stLargeObjectDataImage_Type);

                if (neededDef.stLargeObjectDefaultDataImage_Type != null && neededDef.stLargeObjectDefaultDataImage_Type.Length > 0)
                {
                    attrObjects = UnsafeConToModify.HostParameterSet.AddParameter(CANConstants.CAN_DEVICE_OD_LARGEOBJECTDEFAULTDATA_ARRAY, "LargeObjectDefaultDataArray",
                        AccessRight.ReadAccess, AccessRight.ReadAccess, ChannelType.None, neededDef.stLargeObjectDefaultDataImage_Type);
                    if (attrObjects != null)
                    {
                        // Builds the value as a bracketed, comma-separated list. Example: values
                        // 1, 2 and 3 give "[1,2,3]", and an empty list gives "[]".
                        attrObjects.Value = "[";
                        for (int i = 0; i < neededDef.lLargeObjectDefaultDataImage_Values.Count; i++)
                        {
                            attrObjects.Value += neededDef.lLargeObjectDefaultDataImage_Values[i];
                            if (i < neededDef.lLargeObjectDefaultDataImage_Values.Count - 1)
                                attrObjects.Value += ",";
                        }
                        attrObjects.Value += "]";
                    }
                }

                // The context arrays follow the same pattern: added only when a type string is
                // present, never given a value.
                if (!string.IsNullOrEmpty(neededDef.stRPDOCtx_Type))
                    attrObjects = UnsafeConToModify.HostParameterSet.AddParameter(CANConstants.CAN_DEVICE_RPDO_CTX_ARRAY, "RPDOCtx_Array",
                        AccessRight.ReadAccess, AccessRight.ReadAccess, ChannelType.None, neededDef.stRPDOCtx_Type);

                if (!string.IsNullOrEmpty(neededDef.stTPDOCtx_Type))
                    attrObjects = UnsafeConToModify.HostParameterSet.AddParameter(CANConstants.CAN_DEVICE_TPDO_CTX_ARRAY, "TPDOCtx_Array",
                        AccessRight.ReadAccess, AccessRight.ReadAccess, ChannelType.None, neededDef.stTPDOCtx_Type);

                if (!string.IsNullOrEmpty(neededDef.stHeartbeatConsumerCtx_Type))
                    attrObjects = UnsafeConToModify.HostParameterSet.AddParameter(CANConstants.CAN_DEVICE_HEARTBEATCONSUMING_CTX_ARRAY, "HeartbeatConsumer_Array",
                        AccessRight.ReadAccess, AccessRight.ReadAccess, ChannelType.None, neededDef.stHeartbeatConsumerCtx_Type);

                // The offline info is rebuilt from the current objects. This is what
                // LoadFromUnsafeConfig needs to restore names, types, limits and defaults.
                ODOfflineInfo odOfflineInfo = new ODOfflineInfo();
                odOfflineInfo.LoadInfoFromOD(this);
                odOfflineInfo.SaveToConfig(UnsafeConToModify);

                // Runs last, after the array parameters have been rebuilt, with no SRDO info, as
                // the unsafe path requires.
                UpdateIOChannels(UnsafeConToModify);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Updates the safety IO channel parameters first. It then syncs one configuration
        /// parameter per needed SRDO in 0x1301 to 0x1340 and rewrites the direction bits. Any
        /// exception is swallowed, so a failure can leave the connector half updated.
        /// </summary>
        private void SaveToSafeConfig(IConnector SafeConToModify)
        {
            try
            {
                // One bit per SRDO index, 64 bits for 0x1301 to 0x1340. Bits for SRDOs that are
                // not needed stay clear and are saved as TX.
                System.Collections.BitArray baDirection = new System.Collections.BitArray(64);
                IConverterToIEC convToIEC =
                    SystemInstances.LanguageModelMgr.GetConverterToIEC(
                    true, true, DisplayMode.ASCII);

                // SRDO info is derived from this dictionary. It supplies both the channel mappings
                // and the list of needed SRDOs.
                SRDOInfo SRDO_Info = new SRDOInfo(this);

                // The safety channel IDs are computed from SRDO mappings, so SRDO_Info must be
                // passed here rather than null.
                UpdateIOChannels(SafeConToModify, SRDO_Info);

                // Inclusive bounds, 64 iterations matching the 64 direction bits.
                for (uint ui = 0x1301; ui <= 0x1340; ui++)
                {
                    IParameter param = null;
                    // The SRDO parameter ID is the index shifted left by 12. Example: 0x1301 gives
                    // 0x1301000.
                    Int64 lSRDODataId = (Int64)((UInt64)ui << 12);
                    bool bNeeded = SRDO_Info.lSRDOList.ContainsKey(ui);
                    // Three cases: existing but not needed is removed; existing and needed is
                    // reused; missing but needed is added. A parameter that is neither existing
                    // nor needed stays null and is skipped.
                    if (SafeConToModify.HostParameterSet.Contains(lSRDODataId) == true)
                    {
                        if (bNeeded == false)
                        {
                            SafeConToModify.HostParameterSet.RemoveParameter(lSRDODataId);
                        }
                        else
                        {
                            param = SafeConToModify.HostParameterSet.GetParameter(lSRDODataId);
                        }
                    }
                    else if (bNeeded == true)
                    {
                        param = SafeConToModify.HostParameterSet.AddParameter(lSRDODataId, "SRDO " + convToIEC.GetInteger(ui, TypeClass.Word),
                            AccessRight.ReadAccess, AccessRight.ReadAccess, ChannelType.None, CANopenSafetyConstants.SRDO_CONFIG_TYPE);
                    }

                    if (param == null)
                        continue;

                    // Reached only for needed SRDOs, so the lookup key is present.
                    SRDOObject srdoObj = SRDO_Info.lSRDOList[ui];
                    // The bit position is the offset from 0x1301. Example: 0x1302 sets bit 1 when
                    // its direction is RX.
                    baDirection[(int)(ui - 0x1301)] = srdoObj.AllowedInformationDirection == InformationDirection.RX;

                    if (srdoObj.lMappings.Count > 0)
                    {
                        // Calculate byte size
                        SRDOMapping LastMapping = srdoObj.lMappings[srdoObj.lMappings.Count - 1];
                        // The end of the last mapping is taken as the data length in bits.
                        // Example: start bit 40 and 16 bits give 56 bits, and (56+7)/8 gives 7
                        // bytes; 57 bits would give 8.
                        uint uiBitSize = LastMapping.uiStartBit + LastMapping.MappingPlainObject.byBitSize;
                        uint uiByteSize = (uiBitSize + 7) / 8;

                        // Set byte size
                        if (param.SubElements.Contains(CANopenSafetyConstants.SRDO_CONFIG_LENGTH))
                            param[CANopenSafetyConstants.SRDO_CONFIG_LENGTH].Value = convToIEC.GetInteger(uiByteSize, TypeClass.Byte);
                        if (param.SubElements.Contains(CANopenSafetyConstants.SRDO_CONFIG_CRCSUBINDEX))
                            param[CANopenSafetyConstants.SRDO_CONFIG_CRCSUBINDEX].Value = convToIEC.GetInteger(ui - 0x1300, TypeClass.Byte);   // -0x1300 because submapping index is shifted after 1301
                    }
                }

                // The 64 bits are copied into 8 bytes and split into two DWORDs. Bits 0 to 31
                // (0x1301 to 0x1320) go in dwLow and bits 32 to 63 in dwHigh, the layout
                // LoadFromSafeConfig reads back.
                byte[] baDirectionArray = new byte[8];
                baDirection.CopyTo(baDirectionArray, 0);
                UInt32 dwLow = BitConverter.ToUInt32(baDirectionArray, 0);
                UInt32 dwHigh = BitConverter.ToUInt32(baDirectionArray, 4);

                // Removing first makes sure the direction parameter is recreated with the expected
                // type each time.
                SafeConToModify.HostParameterSet.RemoveParameter(CANopenSafetyConstants.SRDO_DIRECTION_ID);
                IParameter paramDirection = SafeConToModify.HostParameterSet.AddParameter(CANopenSafetyConstants.SRDO_DIRECTION_ID, "SRDO Direction",
                    AccessRight.ReadAccess, AccessRight.ReadAccess, ChannelType.None,
                    CANopenSafetyConstants.SRDO_DIRECTION_TYPE);
                // Written as a two-element array literal, the form the dummy declaration in
                // LoadFromSafeConfig parses.
                paramDirection.Value = "[" + convToIEC.GetInteger(dwLow, TypeClass.DWord) + ", " + convToIEC.GetInteger(dwHigh, TypeClass.DWord) + "]";
            }
            catch
            {
            }
        }

        /// <summary>
        /// Updates IO Channels for ObjectDictionary Entries.
        /// A valid ConfigSetting in conToModify is needed.
        /// </summary>
        public void UpdateIOChannels(IConnector conToModify)
        {
            // Passes no SRDO info. UpdateIOChannel reads SRDO_Info only for safety objects on a
            // safe connector, so this overload fits unsafe connectors.
            UpdateIOChannels(conToModify, null);
        }

        /// <summary>
        /// Updates IO Channels for ObjectDictionary Entries.
        /// A valid ConfigSetting in conToModify is needed.
        /// </summary>
        public void UpdateIOChannels(IConnector conToModify, SRDOInfo SRDO_Info)
        {
            // Only the exact safety module type counts as safe here. This test uses a different
            // constant than LoadFromConfig and SaveToConfig.
            bool bConnectorIsSafe = false;
            if (conToModify.ModuleType == CANopenSafetyConstants.CANOPENSAFETYDEVICE_MODULETYPE)
                bConnectorIsSafe = true;

            // Snapshot of the IDs owned before this run. Each ID still handled below is taken out,
            // and the IDs left at the end are deleted from the connector.
            Dictionary<long, IODSimpleObject> lastUsedIoChannelInConfig = null;
            if (bConnectorIsSafe == true)
            {
                lastUsedIoChannelInConfig = new Dictionary<long, IODSimpleObject>(_dtSafeIoChannelsInConfig);
                _dtSafeIoChannelsInConfig.Clear();
            }
            else
            {
                lastUsedIoChannelInConfig = new Dictionary<long, IODSimpleObject>(_dtIoChannelsInConfig);
                _dtIoChannelsInConfig.Clear();
            }

            // Structured objects contribute each sub-object; every other object is taken as a
            // simple object.
            foreach (IODObject odObj in _liObjects.Values)
            {
                if (odObj is IODStructuredObject)
                {
                    IODStructuredObject odStructObj = (odObj as IODStructuredObject);

                    foreach (IODSimpleObject odSubObj in odStructObj.SubObjectList)
                    {
                        bool bIoChannel, bDeleted;
                        // Returns the parameter ID, whether a channel parameter now exists for it
                        // (bIoChannel), and whether one was just deleted (bDeleted).
                        long lParamId = UpdateIOChannel(conToModify, odSubObj, SRDO_Info, out bIoChannel, out bDeleted);
                        // A deleted ID is removed from the snapshot so the final loop does not try
                        // to remove it again.
                        if (bDeleted == true || bIoChannel == true)
                        {
                            lastUsedIoChannelInConfig.Remove(lParamId);
                        }
                        // The rebuilt map holds only IDs that now have a channel parameter. A
                        // second object yielding the same ID makes Add throw.
                        if (bIoChannel == true)
                        {
                            if (bConnectorIsSafe == true)
                            {
                                _dtSafeIoChannelsInConfig.Add(lParamId, odSubObj);
                            }
                            else
                            {
                                _dtIoChannelsInConfig.Add(lParamId, odSubObj);
                            }
                        }
                    }
                }
                else
                {
                    bool bIoChannel, bDeleted;
                    // Same handling as for sub-objects, applied to a top-level simple object.
                    long lParamId = UpdateIOChannel(conToModify, odObj as IODSimpleObject, SRDO_Info, out bIoChannel, out bDeleted);
                    if (bDeleted == true || bIoChannel == true)
                    {
                        lastUsedIoChannelInConfig.Remove(lParamId);
                    }
                    if (bIoChannel == true)
                    {
                        if (bConnectorIsSafe == true)
                        {
                            _dtSafeIoChannelsInConfig.Add(lParamId, odObj as IODSimpleObject);
                        }
                        else
                        {
                            _dtIoChannelsInConfig.Add(lParamId, odObj as IODSimpleObject);
                        }
                    }
                }
            }
            // These IDs were owned before but no object produced them this time. Their parameters
            // are obsolete and are removed.
            foreach (long lId in lastUsedIoChannelInConfig.Keys)
            {
                conToModify.HostParameterSet.RemoveParameter(lId);
            }
        }

        /// <summary>
        /// Makes sure a single object's IO channel parameter matches its description. It may
        /// create, reuse, recreate or delete the parameter, and returns the ID it works on. Objects
        /// whose safety flag differs from the connector are left alone and give 0.
        /// </summary>
        private long UpdateIOChannel(IConnector conToModify, IODSimpleObject odObj, SRDOInfo SRDO_Info, out bool bIoChannel, out bool bDeleted)
        {
            IParameter10 paramIO = null;
            bool bCreateNew = false;
            bool bConnectorIsSafe = conToModify.ModuleType == CANopenSafetyConstants.CANOPENSAFETYDEVICE_MODULETYPE;
            bDeleted = false;
            bIoChannel = false;

            // Safety objects are handled only on safety connectors and other objects only on the
            // rest. The 0 result with both flags false leaves the caller's maps untouched.
            if (bConnectorIsSafe != odObj.IoChannelDescription.Safety)
            {
                return 0;
            }

            SRDOMapping map = null;
            Int64 lParamId = 0;
            if (bConnectorIsSafe == true)
            {
                // Safety channels are keyed by the SRDO mapping entry rather than the object
                // itself.
                map = SRDO_Info.GetMapping(odObj.Index, (byte)odObj.SubIndex);
                // Example: mapping index 0x1381, subindex 1 gives 0x10000001 + 0x1381000 + 0x10 =
                // 0x11381011, which LoadFromSafeConfig decodes back to 0x1381 and 1.
                lParamId = 0x10000001u +
                    (map.MappingPlainObject.PDOMappingObj.Index << 12) +
                    (map.MappingPlainObject.PDOMappingObj.SubIndex << 4);
            }
            else
            {
                // Same ID formula as LoadFromUnsafeConfig. Example: index 0x6000, subindex 2 gives
                // 0x1600002.
                lParamId = 0x1000000u +
                    (odObj.Index << 8) +
                    (byte)odObj.SubIndex;
            }

            if (conToModify.HostParameterSet.Contains(lParamId))
            {
                // A parameter that exists but is not an IParameter10 yields null and takes the
                // does-not-exist branch below.
                paramIO = conToModify.HostParameterSet.GetParameter(lParamId) as IParameter10;
            }

            // A missing parameter with channel type None needs nothing; the ID is returned with
            // both flags false.
            if (paramIO == null)
            { // Parameter does not exist
                if (odObj.IoChannelDescription.IOChannelType == ChannelType.None)
                {
                    return lParamId;
                }
                else
                {
                    bCreateNew = true;
                }
            }
            else
            {
                // Types are compared in lower case. An empty ParamType falls back to "std:" plus
                // the base type. Example: BaseType "BOOL" gives "std:bool", which matches a
                // description type of "std:BOOL".
                string stDataType = (paramIO.ParamType ?? string.Empty).ToLowerInvariant();
                try
                {
                    if (string.IsNullOrEmpty(paramIO.ParamType))
                        stDataType = "std:" + paramIO.BaseType.ToLowerInvariant();  // Workaround for vendors where paramIO.ParamType is empty/null
                }
                catch { }
                // A parameter whose channel type or data type differs cannot be patched in place.
                // It is removed, then dropped for None or recreated otherwise.
                if (paramIO.ChannelType != odObj.IoChannelDescription.IOChannelType ||
                    odObj.IoChannelDescription.stDataType.ToLowerInvariant().Equals(stDataType) == false)
                { // Parameter does exist, but is of bad ChannelType or Type
                    if (odObj.IoChannelDescription.IOChannelType == ChannelType.None)
                    {
                        conToModify.HostParameterSet.RemoveParameter(lParamId);
                        bDeleted = true;
                        return lParamId;
                    }
                    else
                    {
                        conToModify.HostParameterSet.RemoveParameter(lParamId);
                        bCreateNew = true;
                    }
                }
                else
                { // Parameter does exist and is of good ChannelType and Type, overwrite with new settings
                    // Nothing to do here
                }
            }

            // From here a parameter exists or will be created, so the caller keeps this ID as
            // owned.
            bIoChannel = true;

            IParameterSection iParamSection = null;

            // The description's section chain is recreated or found in the parameter set before
            // the parameter is moved into it below.
            if (odObj.IoChannelDescription.Section != null)
            {
                iParamSection = CreateSection((conToModify.HostParameterSet as IParameterSet2), odObj.IoChannelDescription.Section);
            }

            // Creation uses read/write/store rights. Reused parameters keep the rights they
            // already have.
            if (bCreateNew == true)
            {
                paramIO = conToModify.HostParameterSet.AddParameter(lParamId, odObj.IoChannelDescription.stName,
                    AccessRight.ReadWriteAndStore, AccessRight.ReadWriteAndStore, odObj.IoChannelDescription.IOChannelType,
                    odObj.IoChannelDescription.stDataType) as IParameter10;
            }

            // Name and description are overwritten on every run, so edits in the object's
            // description reach reused parameters too.
            paramIO.SetName((conToModify.HostParameterSet as IParameterSet2).StringTable.CreateStringRef("", "", odObj.IoChannelDescription.stName));
            paramIO.SetDescription((conToModify.HostParameterSet as IParameterSet2).StringTable.CreateStringRef("", "", odObj.IoChannelDescription.stDescription));

            // A variable mapping is added only when the parameter has none. The default variable
            // of the first mapping is refreshed every time.
            if (odObj.IoChannelDescription.VariableMapping != null && string.IsNullOrEmpty(odObj.IoChannelDescription.VariableMapping.stVariable) == false)
            {
                if (paramIO.IoMapping.VariableMappings.Count == 0)      // Only add if not already available
                {
                    paramIO.IoMapping.VariableMappings.AddMapping(odObj.IoChannelDescription.VariableMapping.stVariable, odObj.IoChannelDescription.VariableMapping.bCreateVariable);
                }
                if (paramIO.IoMapping.VariableMappings[0] is IVariableMapping2)
                {
                    (paramIO.IoMapping.VariableMappings[0] as IVariableMapping2).DefaultVariable = odObj.IoChannelDescription.VariableMapping.stDefaultVariable;
                }
            }
            // Sub-element mappings are matched by position. Null entries and sub-elements beyond
            // the list are left as they are.
            if (paramIO.HasSubElements && (odObj.IoChannelDescription.SubVariableMapping != null && odObj.IoChannelDescription.SubVariableMapping.Count > 0))
            {
                int iCurrentIndex = 0;
                foreach (IDataElement subElem in paramIO.SubElements)
                {
                    if (iCurrentIndex < odObj.IoChannelDescription.SubVariableMapping.Count)
                    {
                        VariableMapping variableMapping = odObj.IoChannelDescription.SubVariableMapping[iCurrentIndex];
                        if (variableMapping != null)
                        {
                            if (subElem.IoMapping.VariableMappings.Count == 0)      // Only add if not already available
                            {
                                subElem.IoMapping.VariableMappings.AddMapping(variableMapping.stVariable, variableMapping.bCreateVariable);
                            }
                            if (subElem.IoMapping.VariableMappings[0] is IVariableMapping2)
                            {
                                (subElem.IoMapping.VariableMappings[0] as IVariableMapping2).DefaultVariable = variableMapping.stDefaultVariable;
                            }
                        }
                    }
                    // Counts every sub-element, including skipped ones, so positions stay aligned
                    // with SubVariableMapping.
                    iCurrentIndex++;
                }
            }

            if (iParamSection != null)
            {
                paramIO.MoveToSection(iParamSection);
            }

            // For safety channels the driver-specific value packs the last bit in bits 8 and up
            // and the start bit in the low byte. Example: start bit 8 and 16 bits give (23 << 8) +
            // 8 = 0x1708.
            if (bConnectorIsSafe == true)
            {
                IConverterToIEC convToIEC =
                    SystemInstances.LanguageModelMgr.GetConverterToIEC(
                    true, true, DisplayMode.ASCII);

                IParameter13 param = paramIO as IParameter13;
                UInt32 uiBitOffsetEndianSwitched = map.uiStartBit;
                UInt32 uiComplexValue = ((uiBitOffsetEndianSwitched + map.MappingPlainObject.byBitSize - 1) << 8) + uiBitOffsetEndianSwitched;
                param.DriverSpecific = convToIEC.GetInteger(uiComplexValue, TypeClass.DWord);
            }
            return lParamId;
        }

        /// <summary>
        /// Recreates a section chain in the parameter set, root first. Example: section B with
        /// parent A gets or creates A at top level, then B under A, and returns B.
        /// </summary>
        private IParameterSection CreateSection(IParameterSet2 paramset, IParameterSection section)
        {
            IParameterSection createdSection = null;
            if (section.Section != null)
            {
                createdSection = CreateSection(paramset, section.Section);
            }
            // For a root section the parent passed is null. GetOrCreateSection reuses an existing
            // section of that name under the parent rather than adding a second one.
            createdSection = ConfigHelper.GetOrCreateSection(paramset, createdSection as IParameterSection2, section.Name);
            // The description is set only when the source section has one; an existing description
            // is otherwise left untouched.
            if (section.Description != null)
            {
                (createdSection as IParameterSection3).SetDescription(paramset.StringTable.CreateStringRef("", "", section.Description));
            }
            return createdSection;
        }

        /// <summary>
        /// Provides string description the CANOpen creator string.
        /// </summary>
        /// <returns></returns>
        private string GetCreatorInfo()  //DS301-6.1.4
        {
            // Uses the name and version of the assembly that defines this object's runtime type.
            System.Reflection.Assembly asm = System.Reflection.Assembly.GetAssembly(GetType());
            System.Reflection.AssemblyName asmName = asm.GetName();

            // Yields a fixed prefix, the assembly name, and "V" followed by the assembly version.
            string stCreatorInfo = string.Format("ELREVIA V3.X, {0}, V{1}", asmName.Name, asmName.Version);
            return stCreatorInfo;
        }

        /// <summary>
        /// Export the OD database as an EDS file.
        /// </summary>
        /// <param name="stFileName"></param>
        /// <param name="slaveparams"></param>
        /// <returns></returns>
        public bool Export(string stFileName, CANSlaveParams slaveparams)
        {
            // Builds the EDS content in memory section by section and writes it once at the end.
            // Throws when object 0x1000 or 0x1001 is missing, and returns false only when writing
            // the file fails.
            IniFile iniFile = new IniFile();
            iniFile.Normalize = false;

            string stSectionName = @"Comments";         //5.5.3.1
            iniFile.AddSection(stSectionName);                              //CANopen SpecialSection!
            iniFile.AddEntry(stSectionName, @"Lines", @"0");

            stSectionName = @"FileInfo";                 //5.5.3.2
            iniFile.AddSection(stSectionName);
            iniFile.AddEntry(stSectionName, @"FileName", System.IO.Path.GetFileName(stFileName));
            iniFile.AddEntry(stSectionName, @"FileVersion", "1");
            iniFile.AddEntry(stSectionName, @"FileRevision", "0");
            iniFile.AddEntry(stSectionName, @"EDSVersion", "4.0");
            iniFile.AddEntry(stSectionName, @"Description", slaveparams.stProductName);

            //creation times and dates
            System.DateTime now = System.DateTime.Now;
            // The en-US format info makes the tt designator AM or PM with a 12-hour clock. The
            // date uses the fixed month-day-year pattern with dashes.
            System.Globalization.DateTimeFormatInfo enUSDTZ = new System.Globalization.CultureInfo("en-US", false).DateTimeFormat;
            string CreationTime = now.ToString("hh:mmtt", enUSDTZ);
            string CreationDate = now.ToString("MM-dd-yyyy");
            //...of course just for documentation, not late used elsewhere in EDS
            iniFile.AddEntry(stSectionName, @"CreationTime", CreationTime);
            iniFile.AddEntry(stSectionName, @"CreationDate", CreationDate);
            string stCreatedBy = this.GetCreatorInfo();
            iniFile.AddEntry(stSectionName, @"CreatedBy", stCreatedBy);
            iniFile.AddEntry(stSectionName, @"ModificationTime", CreationTime);  //Initially equal to creation time and date
            iniFile.AddEntry(stSectionName, @"ModificationDate", CreationDate);
            iniFile.AddEntry(stSectionName, @"ModifiedBy", stCreatedBy);

            stSectionName = @"DeviceInfo";               //5.5.3.3
            iniFile.AddSection(stSectionName);
            iniFile.AddEntry(stSectionName, @"VendorName", slaveparams.stVendorName);

            // Vendor, product and revision numbers are read from the identity object built over
            // this dictionary.
            IdentityObject idObj = new IdentityObject(this);

            iniFile.AddEntry(stSectionName, "VendorNumber", EDSHelper.ConvertStringAsHex(idObj.uiVendorID, 4));
            iniFile.AddEntry(stSectionName, @"ProductName", slaveparams.stProductName);
            iniFile.AddEntry(stSectionName, "ProductNumber", EDSHelper.ConvertStringAsHex(idObj.uiProductCode, 4));
            iniFile.AddEntry(stSectionName, "RevisionNumber", EDSHelper.ConvertStringAsHex(idObj.uiRevision, 4));
            iniFile.AddEntry(stSectionName, @"OrderCode", "0");

            iniFile.AddEntry(stSectionName, @"BaudRate_10", "1");       //is Bool
            iniFile.AddEntry(stSectionName, @"BaudRate_20", "1");
            iniFile.AddEntry(stSectionName, @"BaudRate_50", "1");
            iniFile.AddEntry(stSectionName, @"BaudRate_125", "1");
            iniFile.AddEntry(stSectionName, @"BaudRate_250", "1");
            iniFile.AddEntry(stSectionName, @"BaudRate_500", "1");
            iniFile.AddEntry(stSectionName, @"BaudRate_800", "1");
            iniFile.AddEntry(stSectionName, @"BaudRate_1000", "1");
            iniFile.AddEntry(stSectionName, @"DynamicChannelsSupported", "0");
            iniFile.AddEntry(stSectionName, @"GroupMessaging", "0");
            iniFile.AddEntry(stSectionName, @"LSS_Supported", "0");

            iniFile.AddEntry(stSectionName, @"Granularity", "0");
            iniFile.AddEntry(stSectionName, @"SimpleBootUpSlave", "0");
            iniFile.AddEntry(stSectionName, @"SimpleBootUpMaster", "0");

            #region OD_Objects_Handling
            //number of PDOs
            PDOInfo Info = new PDOInfo(slaveparams.OD);
            // PDO counts come from slaveparams.OD, not from this instance, so they can differ when
            // the two are not the same dictionary.
            uint uiNrOfTPDOs = Info.uiNrOfTxPDOs;
            uint uiNrOfRPDOs = Info.uiNrOfRxPDOs;

            iniFile.AddEntry(stSectionName, @"NrOfRXPDO", uiNrOfRPDOs.ToString());

            iniFile.AddEntry(stSectionName, @"NrOfTXPDO", uiNrOfTPDOs.ToString());

            //dummy usage ob objects
            stSectionName = @"DummyUsage";               //5.5.3.6
            iniFile.AddSection(stSectionName);
            iniFile.AddEntry(stSectionName, @"Dummy0001", "0");
            iniFile.AddEntry(stSectionName, @"Dummy0002", "0");
            iniFile.AddEntry(stSectionName, @"Dummy0003", "0");
            iniFile.AddEntry(stSectionName, @"Dummy0004", "0");
            iniFile.AddEntry(stSectionName, @"Dummy0005", "0");
            iniFile.AddEntry(stSectionName, @"Dummy0006", "0");
            iniFile.AddEntry(stSectionName, @"Dummy0007", "0");

            stSectionName = @"MandatoryObjects";        //5.5.3.4, also generated within editor

            iniFile.AddSection(stSectionName);
            // Counts which of 0x1000, 0x1001 and 0x1018 exist. Example: all three give
            // SupportedObjects=3 followed by entries 1=0x1000, 2=0x1001, 3=0x1018.
            uint uiMandatoryCount = 0;

            if (_liObjects.ContainsKey(0x1000))               //Check if the necessary objects are available...
                uiMandatoryCount++;
            if (_liObjects.ContainsKey(0x1001))
                uiMandatoryCount++;
            if (_liObjects.ContainsKey(0x1018))
                uiMandatoryCount++;

            iniFile.AddEntry(stSectionName, @"SupportedObjects", uiMandatoryCount.ToString());

            uint uiIdx = 1;

            // Entries are numbered from 1 in the order added. A missing 0x1000 or 0x1001 throws
            // before the file is written, although the count entry was already added to the
            // in-memory file.
            if (_liObjects.ContainsKey(0x1000))
                //Device type should be available we r not into I/O special functions;-)
                //Derived from ODPanel, otherwise mandantory information is missing...
            {
                iniFile.AddEntry(stSectionName, uiIdx.ToString(), "0x1000");
                uiIdx++;
            }
            else
            {
                // We can not work without this (DSP301-6 chap 4.4.4.1, Table 29)!
                throw new System.Exception("Index 0x1000 is necessary!");
            }

            if (_liObjects.ContainsKey(0x1001))
                //Error register should be available we r not into I/O special functions;-)
                //Derived from ODPanel, otherwise mandantory information is missing...
            {
                iniFile.AddEntry(stSectionName, uiIdx.ToString(), "0x1001");
                uiIdx++;
            }
            else
            {
                // We can not work without this (DSP301-6 chap 4.4.4.1, Table 29)!
                throw new System.Exception("Index 0x1001 is necessary!");
            }

            if (_liObjects.ContainsKey(0x1018))
                //Derived from ODPanel, if not available...
            {
                iniFile.AddEntry(stSectionName, uiIdx.ToString(), "0x1018");
                uiIdx++;
            }

            //Optional list
            uint uiOptionalCount = 0;
            // Counted in a first pass so the SupportedObjects entry can precede the numbered list.
            // The conditions here and in the listing loop must stay identical, or the count will
            // not match the entries.
            foreach (IODObject odObj in _liObjects.Values)
            {
                // And binds tighter than or, so this reads 0x1002 to 0x1FFF or 0x6000 to 0xFFFF.
                // 0x1018 is excluded because it is already listed as mandatory.
                if (odObj.Index >= 0x1002 && odObj.Index <= 0x1FFF ||
                    odObj.Index >= 0x6000 && odObj.Index <= 0xFFFF)
                    if (odObj.Index != 0x1018)
                    {
                        uiOptionalCount++;
                    }
            }


            stSectionName = @"OptionalObjects";
            iniFile.AddSection(stSectionName);
            iniFile.AddEntry(stSectionName, @"SupportedObjects", uiOptionalCount.ToString());

            uiIdx = 1;
            // Listed in ascending index order, because the sorted list enumerates by key.
            foreach (IODObject odObj in _liObjects.Values)
            {
                if (odObj.Index >= 0x1002 && odObj.Index <= 0x1FFF ||
                    odObj.Index >= 0x6000 && odObj.Index <= 0xFFFF)
                    if (odObj.Index != 0x1018)
                    {
                        iniFile.AddEntry(stSectionName, uiIdx.ToString(), EDSHelper.ConvertStringAsHex(odObj.Index, 4));
                        uiIdx++;
                    }
            }

            //manufacturer list
            uint uiManufacturerCount = 0;
            foreach (var odObj in _liObjects.Values)
            {
                // The bound below 0x6000 equals the at-most-0x5FFF test in the listing loop, so
                // count and entries agree for integer indices.
                if (odObj.Index >= 0x2000 && odObj.Index < 0x6000)
                {
                    uiManufacturerCount++;
                }
            }

            stSectionName = @"ManufacturerObjects";
            iniFile.AddSection(stSectionName);
            iniFile.AddEntry(stSectionName, @"SupportedObjects", uiManufacturerCount.ToString());

            uiIdx = 1;
            foreach (IODObject odObj in _liObjects.Values)
            {
                if (odObj.Index >= 0x2000 && odObj.Index <= 0x5FFF)
                { iniFile.AddEntry(stSectionName, uiIdx.ToString(), EDSHelper.ConvertStringAsHex(odObj.Index, 4)); uiIdx++; }
            }

            //object specification
            foreach (IODObject odObj in _liObjects.Values)
            {
                // Each object writes its own section, after all the index lists.
                odObj.Export(iniFile);
            }
            #endregion

            // Only the final write is guarded. Exceptions thrown earlier in Export reach the
            // caller instead of giving false.
            iniFile.WriteFileName(stFileName);
            try
            {
                iniFile.Write(stFileName);
            }
            catch
            {
                return false;
            }
            return true;
        }

        public HashSet<DataTypes> SupportedDataTypes
        {
            get
            {
                // The set is built once and the same mutable instance is returned afterwards, so a
                // caller's additions or removals persist for later callers.
                if (_hsSupportedDataTypes == null)
                {
                    _hsSupportedDataTypes = new HashSet<DataTypes>();
                    _hsSupportedDataTypes.Add(DataTypes.BOOLEAN);
                    _hsSupportedDataTypes.Add(DataTypes.INTEGER8);
                    _hsSupportedDataTypes.Add(DataTypes.INTEGER16);
                    _hsSupportedDataTypes.Add(DataTypes.INTEGER32);
                    _hsSupportedDataTypes.Add(DataTypes.UNSIGNED8);
                    _hsSupportedDataTypes.Add(DataTypes.UNSIGNED16);
                    _hsSupportedDataTypes.Add(DataTypes.UNSIGNED32);
                    _hsSupportedDataTypes.Add(DataTypes.REAL32);

                    _hsSupportedDataTypes.Add(DataTypes.INTEGER24);
                    _hsSupportedDataTypes.Add(DataTypes.REAL64);
                    _hsSupportedDataTypes.Add(DataTypes.INTEGER40);
                    _hsSupportedDataTypes.Add(DataTypes.INTEGER48);
                    _hsSupportedDataTypes.Add(DataTypes.INTEGER56);
                    _hsSupportedDataTypes.Add(DataTypes.INTEGER64);
                    _hsSupportedDataTypes.Add(DataTypes.UNSIGNED24);
                    _hsSupportedDataTypes.Add(DataTypes.UNSIGNED40);
                    _hsSupportedDataTypes.Add(DataTypes.UNSIGNED48);
                    _hsSupportedDataTypes.Add(DataTypes.UNSIGNED56);
                    _hsSupportedDataTypes.Add(DataTypes.UNSIGNED64);
                }
                return _hsSupportedDataTypes;
            }
        }
    }
}
