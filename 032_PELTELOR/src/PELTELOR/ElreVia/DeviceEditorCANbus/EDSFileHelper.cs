/*
 * Builds a CANopen object dictionary for a device from its EDS data, for use by the device editor.
 * The EDS file is taken from the first pass over plug-in factories that accept the device, or else
 * parsed from the device's common EDS attachment through the shared EDSBuffer cache.
 * CreateObjectDirectory walks the EDS objects and their subindices into SDO entries, converting
 * EDS data types to IEC types and hex or octal literals to IEC notation. When the EDS describes
 * modules, it also adds each configured module's fixed objects and packs each module's share of
 * extended objects into bit ranges. ObjectDictionary stores these per-index SDO lists and caches
 * the last list looked up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Collections;
using System.Diagnostics;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.EdsFiles;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.CanEds;

namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
    /// <summary>
    /// Per-device helper whose EDS file and object dictionary are loaded lazily and then kept for
    /// the helper's lifetime; call OpenEdsFile or read EDSFile before building the dictionary.
    /// </summary>
    public class EDSFileHelper : SubModuleHelper
    {
        /// <summary>
        /// Meta object the device was read from; its project handle and GUID are used to read the
        /// device again when the held object is no longer attached.
        /// </summary>
        IMetaObject _deviceMetaObj;
        IDeviceObject _device;

        /// <summary>
        /// Dictionary built by CreateObjectDirectory; once set, later calls return it unchanged.
        /// </summary>
        ObjectDictionary _OD;
        /// <summary>
        /// Loaded EDS file, or null until a load succeeds.
        /// </summary>
        ICanEdsFile _EdsFile;
        /// <summary>
        /// Set while OpenEdsFile runs and left true when no file was found, so the EDSFile getter
        /// does not retry the search on every read.
        /// </summary>
        bool _bFileMissing;

        public IDeviceObject Device
        {
            get
            {
                // A device object whose MetaObject is gone is treated as stale, and a fresh copy
                // is read by the stored project handle and GUID.
                if (_device.MetaObject == null)
                {
                    _deviceMetaObj = SystemInstances.ObjectMgr.GetObjectToRead(_deviceMetaObj.ProjectHandle, _deviceMetaObj.ObjectGuid);
                    _device = _deviceMetaObj.Object as IDeviceObject;
                }
                return _device;
            }
        }

        /// <summary>
        /// Reads the device again through the object manager rather than keeping the caller's meta
        /// object, so the helper holds its own read copy.
        /// </summary>
        public EDSFileHelper(IMetaObject DeviceMetaObj)
        {
            _deviceMetaObj = SystemInstances.ObjectMgr.GetObjectToRead(DeviceMetaObj.ProjectHandle, DeviceMetaObj.ObjectGuid);
            _device = _deviceMetaObj.Object as IDeviceObject;
        }

        /// <summary>
        /// Hole das EDS-File des Geräts. Falls kein EDS-File gefunden werden kann, wird null
        /// zurückgegeben.
        /// </summary>
        /// <returns>das gefundene EDS-File oder null</returns>
        public ICanEdsFile OpenEdsFile()
        {
            // Marked missing up front and cleared at the end only if a file is held, so a failed
            // search leaves the flag set for the EDSFile getter.
            _bFileMissing = true;
            if (_EdsFile == null)
            {

                // Every registered ICANEdsFactory type is tried, and each matching factory
                // overwrites _EdsFile, so the last match wins. Errors from creating or asking a
                // factory are swallowed and that factory is skipped.
                foreach (Guid typeGuid in ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(ICANEdsFactory).FullName, null))
                {
                    try
                    {
                        ICANEdsFactory fac = (ICANEdsFactory)ComponentManager.Singleton.CreateInstance(typeGuid);

                        if (fac.GetMatch(Device))
                        {
                            _EdsFile = fac.GetEdsFile(Device);
                        }
                    }
                    catch
                    {
                        // ignore
                    }
                }

     
                // Fallback when no factory supplied a file: use the device's attached common EDS
                // file, if the device info lists one.
                if (_EdsFile == null && Device != null && Device.DeviceInfo != null && Device.DeviceInfo.AdditionalFiles != null)
                {
                    // The attachment is looked up by the CAN common EDS key; a null reference
                    // means the device has no such file and the result stays null.
                    IRepositoryFileReference cr = Device.DeviceInfo.AdditionalFiles[CANConstants.FILEKEY_COMMON_EDS];
                    if (cr != null)
                    {
                        // The shared EDSBuffer is checked first, so each attached file is parsed
                        // only once across helpers.
                        _EdsFile = EDSBuffer.GetEDSFile(cr);
                        if (_EdsFile == null)
                        {
                            try
                            {

                                // OpenFileStream is cast to FileStream because the parser is given
                                // the stream together with its file name.
                                using (FileStream edsFileStream = cr.OpenFileStream() as System.IO.FileStream)
                                {
                                    _EdsFile = new PELTELOR.ElreVia.DeviceEditorCANbus.DefaultCanEdsFile();
                                    _EdsFile.CanEdsFile(edsFileStream, edsFileStream.Name);
                                    edsFileStream.Close();
                                }
                                // A newly parsed file is added to the shared buffer so later
                                // lookups for the same reference hit the cache.
                                EDSBuffer.SaveToBuffer(_EdsFile, cr);
                            }
                            catch
                            {
                                // Any failure while opening or parsing is reported to the user
                                // through the message service instead of being thrown.
                                SystemInstances.Engine.MessageService.Error(PELTELOR.ElreVia.DeviceEditorCANbus.Strings.EDSFileNotFound);
                            }
                        }
                    }
                }
            }
            // Also reached when _EdsFile was already loaded before the call, which clears the
            // missing flag again.
            if (_EdsFile != null)
            {
                _bFileMissing = false;
            }
            return _EdsFile;
        }

        /// <summary>
        /// Hole das EDS-File für die angegebene Gerätebeschreibung. Falls kein EDS-File gefunden
        /// werden kann, wird null zurückgegeben.
        /// </summary>
        /// <returns>das gefundene EDS-File oder null</returns>
        public static ICanEdsFile4 OpenEdsFile(IDeviceDescription devdesc)
        {
            // Static variant for a bare device description: no factory search, only the attached
            // common EDS file, and every failure returns null silently.
            IRepositoryFileReference edsFile = devdesc.DeviceInfo.AdditionalFiles[CANConstants.FILEKEY_COMMON_EDS];
            ICanEdsFile4 edsFileObject = null;
            if (edsFile != null)
            {
                // A buffered object that does not implement ICanEdsFile4 counts as a miss, so the
                // file is parsed again and the new object is saved to the buffer.
                edsFileObject = EDSBuffer.GetEDSFile(edsFile) as ICanEdsFile4;
                if (edsFileObject == null)
                {
                    try
                    {
                        // Same parse path as the instance method; a stream that is not a
                        // FileStream makes the Name access throw, which ends in the catch.
                        using (FileStream edsFileStream = edsFile.OpenFileStream() as System.IO.FileStream)
                        {
                            edsFileObject = new PELTELOR.ElreVia.DeviceEditorCANbus.DefaultCanEdsFile();
                            edsFileObject.CanEdsFile(edsFileStream, edsFileStream.Name);
                            edsFileStream.Close();
                        }
                        // The fresh parse is saved to the shared buffer before it is returned.
                        EDSBuffer.SaveToBuffer(edsFileObject, edsFile);
                        return edsFileObject;
                    }
                    catch
                    {
                        // Failures are not reported here; callers only see null.
                        return null;
                    }
                }
                else
                {
                    return edsFileObject;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns true only when the EDS declares modules and lists at least one; false when no
        /// EDS file can be found.
        /// </summary>
        public bool HasModules()
        {
            bool retVal = false;
            // Called for its side effect of loading _EdsFile; the result is read through the
            // EDSFile property.
            OpenEdsFile();
            if (EDSFile != null)
            {
                retVal = EDSFile.HasModules && EDSFile.Modules.Count > 0;
            }
            return retVal;
        }
        /// <summary>
        /// Lazy accessor for the EDS file. It returns null without searching once a search has
        /// failed, or when no device object is held.
        /// </summary>
        public ICanEdsFile EDSFile
        {
            get
            {
                // _bFileMissing starts false, so the first read triggers a search; after a failed
                // search only a direct OpenEdsFile call searches again.
                if ((_EdsFile == null) && _device != null && !_bFileMissing)
                {
                    OpenEdsFile();
                }
                return _EdsFile;
            }
        }

        /// <summary>
        /// Reads the EDS data type of an object and writes the matching IEC type into item:
        /// eDataType for plain types, or uiBitSize plus a type string for odd widths. The returned
        /// string is set here only for the array-shaped, TIME_DIFFERENCE and unknown cases;
        /// otherwise it is whatever sDataType the SDO already holds. Passing null works on a
        /// throwaway SDO, so only the returned string is useful then.
        /// </summary>
        public string GetDataType(SDO item, int iIndex, int iSubIndex, int iModule, bool bExtendedObj)
        {
            int iType;
            // Only ICanEdsFile5 files can resolve a type per module and for extended objects;
            // older files ignore iModule and bExtendedObj.
            if (EDSFile is ICanEdsFile5)
            {
                iType = (EDSFile as ICanEdsFile5).GetDataTypeIndex(iIndex, iSubIndex, iModule, bExtendedObj);
            }
            else
            {
                iType = EDSFile.GetDataTypeIndex(iIndex, iSubIndex);
            }


            if (item == null)
            {
                item = new SDO();
            }

            // Widths with no IEC scalar become byte arrays with an explicit bit size, e.g.
            // INTEGER40 is 40 bits = 5 bytes, giving "ARRAY [1..5] OF SINT" and uiBitSize 40.
            switch (iType)
            {
                case (int)EEdsDataTypes.BOOLEAN:
                    item.eDataType = TypeClass.BOOL;
                    break;
                case (int)EEdsDataTypes.INTEGER8:
                    item.eDataType = TypeClass.SINT;
                    break;
                case (int)EEdsDataTypes.INTEGER16:
                    item.eDataType = TypeClass.INT;
                    break;
                case (int)EEdsDataTypes.INTEGER32:
                    item.eDataType = TypeClass.DINT;
                    break;
                case (int)EEdsDataTypes.INTEGER64:
                    item.eDataType = TypeClass.LINT;
                    break;
                case (int)EEdsDataTypes.UNSIGNED8:
                    item.eDataType = TypeClass.USINT;
                    break;
                case (int)EEdsDataTypes.UNSIGNED16:
                    item.eDataType = TypeClass.UINT;
                    break;
                case (int)EEdsDataTypes.UNSIGNED32:
                    item.eDataType = TypeClass.UDINT;
                    break;
                case (int)EEdsDataTypes.UNSIGNED64:
                    item.eDataType = TypeClass.LWORD;
                    break;
                // A 24-bit value is 3 bytes, so it becomes an array of three SINT or USINT
                // elements.
                case (int)EEdsDataTypes.INTEGER24:
                    item.uiBitSize = 24;
                    item.sDataType = "ARRAY [1..3] OF SINT";
                    break;
                case (int)EEdsDataTypes.UNSIGNED24:
                    item.uiBitSize = 24;
                    item.sDataType = "ARRAY [1..3] OF USINT";
                    break;

                case (int)EEdsDataTypes.REAL32:
                    item.eDataType = TypeClass.REAL;
                    break;
                case (int)EEdsDataTypes.REAL64:
                    item.eDataType = TypeClass.LREAL;
                    break;
                case (int)EEdsDataTypes.INTEGER40:
                    item.uiBitSize = 40;
                    item.sDataType = "ARRAY [1..5] OF SINT";
                    break;
                case (int)EEdsDataTypes.UNSIGNED40:
                    item.uiBitSize = 40;
                    item.sDataType = "ARRAY [1..5] OF USINT";
                    break;
                case (int)EEdsDataTypes.INTEGER48:
                    item.uiBitSize = 48;
                    item.sDataType = "ARRAY [1..6] OF SINT";
                    break;
                case (int)EEdsDataTypes.UNSIGNED48:
                    item.uiBitSize = 48;
                    item.sDataType = "ARRAY [1..6] OF USINT";
                    break;
                case (int)EEdsDataTypes.INTEGER56:
                    item.uiBitSize = 56;
                    item.sDataType = "ARRAY [1..7] OF SINT";
                    break;
                case (int)EEdsDataTypes.UNSIGNED56:
                    item.uiBitSize = 56;
                    item.sDataType = "ARRAY [1..7] OF USINT";
                    break;

                case (int)EEdsDataTypes.TIME_OF_DAY:
                    item.eDataType = TypeClass.TOD;
                    break;
                // TIME_DIFFERENCE is kept as a named 48-bit type rather than an array.
                case (int)EEdsDataTypes.TIME_DIFFERENCE:
                    item.uiBitSize = 48;
                    item.sDataType = "TIME_DIFFERENCE";
                    break;
                // Unknown type indices leave a zero bit size and an empty type string; the module
                // code below skips entries whose bit size is zero.
                default:
                    item.uiBitSize = 0;
                    item.sDataType = "";
                    break;

            }
            // For the plain types this is not written above, so the result depends on what item
            // held on entry.
            return item.sDataType;
        }

        /// <summary>
        /// Builds one SDO from an ICanEdsFile5, scoped to a module (-1 when module is null) and to
        /// extended or normal objects. Without ICanEdsFile5 it falls back to the index/subindex
        /// version, and the module and extended flag are dropped.
        /// </summary>
        private SDO GetItemData(int iIndex, int iSubIndex, RemoteModules module, bool bExtendedObj)
        {
            if (!(EDSFile is ICanEdsFile5))
            {
                return GetItemData(iIndex, iSubIndex);
            }
            ICanEdsFile5 edsFile = EDSFile as ICanEdsFile5;
            SDO retVal = new DeviceEditorCANbus.SDO();
            // -1 is the module id passed to the EDS file when no module is given.
            int moduleID = -1;
            string name = string.Empty;
            if (module != null)
            {
                moduleID = (int)module.uiModuleID;
            }
            // For an extended object the object's own name becomes the group name. For a normal
            // subindex the group is the parent object's name (subindex -1), and a plain parameter
            // (subindex -1) has no group.
            name = edsFile.GetObjectName(iIndex, iSubIndex, moduleID, bExtendedObj);
            if (bExtendedObj)
            {
                retVal.sGroupName = name;
            }
            else
            {
                if (iSubIndex < 0)
                {
                    retVal.sGroupName = null;
                }
                else
                {
                    retVal.sGroupName = edsFile.GetObjectName(iIndex, -1, moduleID, false);
                }
            }
            // Module entries get the module's configuration name appended, e.g. "Status :
            // Module1", so equal object names from different modules stay distinct.
            if (module != null)
            {
                name = name + " : " + module.stConfigName;
            }
            retVal.sName = name;
            retVal.uiIndex = (UInt32)iIndex;
            retVal.bIsMappable = edsFile.GetPDOMapping(iIndex, iSubIndex, moduleID, bExtendedObj);
            retVal.eAccessRights = (AccessType)edsFile.GetAccessType(iIndex, iSubIndex, moduleID, bExtendedObj);

            GetDataType(retVal, iIndex, iSubIndex, moduleID, bExtendedObj);

            retVal.sDefault = edsFile.GetDefaultValue(iIndex, iSubIndex, moduleID, bExtendedObj);

            // An empty default becomes "0". Otherwise C-style literals are turned into IEC ones:
            // "0x1A" becomes "16#1A", and "017" (leading zero then digit) becomes "8#17". "0"
            // alone and already converted "16#" values are left as they are.
            if (string.IsNullOrWhiteSpace(retVal.sDefault))
            {
                retVal.sDefault = "0";
            }
            else
            {
                retVal.sDefault = retVal.sDefault.ToUpperInvariant().Replace("0X", "16#");
                if (retVal.sDefault.StartsWith("0") && retVal.sDefault.Length > 1 && Char.IsNumber(retVal.sDefault[1]))
                {
                    retVal.sDefault = "8#" + retVal.sDefault.Substring(1);
                }

            }
            // Value, low limit and high limit get the same hex and octal conversion, but without
            // the empty-string check.
            retVal.sValue = edsFile.GetValue(iIndex, iSubIndex, moduleID, bExtendedObj).ToUpperInvariant().Replace("0X", "16#");
            if (retVal.sValue.StartsWith("0") && retVal.sValue.Length > 1 && Char.IsNumber(retVal.sValue[1]))
            {
                retVal.sValue = "8#" + retVal.sValue.Substring(1);
            }

            retVal.sLowLimit = edsFile.GetLowLimitString(iIndex, iSubIndex, moduleID, bExtendedObj).ToUpperInvariant().Replace("0X", "16#");
            if (retVal.sLowLimit.StartsWith("0") && retVal.sLowLimit.Length > 1 && Char.IsNumber(retVal.sLowLimit[1]))
            {
                retVal.sLowLimit = "8#" + retVal.sLowLimit.Substring(1);
            }
            retVal.sHighLimit = edsFile.GetHighLimitString(iIndex, iSubIndex, moduleID, bExtendedObj).ToUpperInvariant().Replace("0X", "16#");
            if (retVal.sHighLimit.StartsWith("0") && retVal.sHighLimit.Length > 1 && Char.IsNumber(retVal.sHighLimit[1]))
            {
                retVal.sHighLimit = "8#" + retVal.sHighLimit.Substring(1);
            }
            // A plain parameter addressed as -1 is stored as subindex 0, since usSubIndex is
            // unsigned.
            if (iSubIndex == (int)(-1))
            {
                iSubIndex = 0;
            }
            retVal.usSubIndex = (UInt16)iSubIndex;
            return retVal;
        }

        /// <summary>
        /// Index/subindex-only version for EDS files without module support; names come from
        /// ICanEdsFile2.GetObjectName when available, otherwise from GetParameterName.
        /// </summary>
        private SDO GetItemData(int iIndex, int iSubIndex)
        {
            SDO retVal = new SDO();
            retVal.uiIndex = (UInt32)iIndex;
            // The ICanEdsFile2 check is done once, and the result is used for both the group name
            // and the entry name.
            ICanEdsFile2 edsFile2 = EDSFile as ICanEdsFile2;
            if (edsFile2 != null)
            {
                retVal.sGroupName = edsFile2.GetObjectName(iIndex, -1);
            }
            else
            {
                retVal.sGroupName = EDSFile.GetParameterName(iIndex, -1);
            }
            // Mapping, access, type, default and value are read with the original subindex, so a
            // plain parameter is queried as -1 here.
            retVal.bIsMappable = EDSFile.GetPDOMapping(iIndex, iSubIndex);
            retVal.eAccessRights = (AccessType)EDSFile.GetAccessType(iIndex, iSubIndex);

            GetDataType(retVal, iIndex, iSubIndex, -1, false);

            retVal.sDefault = EDSFile.GetDefaultValue(iIndex, iSubIndex);

            if (string.IsNullOrWhiteSpace(retVal.sDefault))
            {
                retVal.sDefault = "0";
            }
            else
            {
                retVal.sDefault = retVal.sDefault.ToUpperInvariant().Replace("0X", "16#");
                if (retVal.sDefault.StartsWith("0") && retVal.sDefault.Length > 1 && Char.IsNumber(retVal.sDefault[1]))
                {
                    retVal.sDefault = "8#" + retVal.sDefault.Substring(1);
                }

            }
            retVal.sValue = EDSFile.GetValue(iIndex, iSubIndex).ToUpperInvariant().Replace("0X", "16#");
            if (retVal.sValue.StartsWith("0") && retVal.sValue.Length > 1 && Char.IsNumber(retVal.sValue[1]))
            {
                retVal.sValue = "8#" + retVal.sValue.Substring(1);
            }
            if (edsFile2 != null)
            {
                retVal.sName = edsFile2.GetObjectName(iIndex, iSubIndex);
            }
            else
            {
                retVal.sName = EDSFile.GetParameterName(iIndex, iSubIndex);
            }
            // From here a plain parameter counts as subindex 0: its group name is cleared, and the
            // limits below are read at subindex 0 rather than -1.
            if (iSubIndex == (int)(-1))
            {
                iSubIndex = 0;
                retVal.sGroupName = null;
            }
            // Limits come back numeric and are stored with ToString, so they get no IEC prefix
            // conversion.
            retVal.sHighLimit = EDSFile.GetHighLimit(iIndex, iSubIndex).ToString();
            retVal.sLowLimit = EDSFile.GetLowLimit(iIndex, iSubIndex).ToString();
            retVal.usSubIndex = (UInt16)iSubIndex;
            return retVal;
        }

        /// <summary>
        /// Appends one SDO to the list for its index, creating and registering the list on first
        /// use, so all subindices of an index share one list in the order added.
        /// </summary>
        void AddObject(int iIndex, int iSubIndex, RemoteModules module)
        {
            SDO item = GetItemData(iIndex, iSubIndex, module, false);
            // The list is looked up before creating one because ObjectDictionary.AddObject uses
            // Dictionary.Add, which throws on a second list for the same index.
            ArrayList odobj = _OD.GetObject(iIndex);
            if (odobj == null)
            {
                odobj = new ArrayList();
                _OD.AddObject(iIndex, odobj);
            }
            odobj.Add(item);
        }

        /// <summary>
        /// Lese das EDS-File ein, erstelle ein ObjectDictionary aus den relevanten, enthaltenen Daten und
        /// liefere dieses zurück.
        /// </summary>
        /// <returns>das erstellte ObjectDictionary</returns>
        public ObjectDictionary CreateObjectDirectory()
        {
            // Returns null when no EDS file can be loaded, and the already-built dictionary on any
            // later call.
            if (this.EDSFile == null)
            {
                return null;
            }
            if (this._OD != null)
            {
                return this._OD;
            }
            // Modules are loaded only when the EDS declares some. Modules then serves, together
            // with the file, as the key for the shared dictionary cache.
            if (this.EDSFile.HasModules && this.EDSFile.Modules.Count > 0)
            {
                LoadSubModules(_device);
            }
            // A dictionary already built for this EDS file and module set is reused from the
            // buffer, and the building steps are skipped.
            this._OD = EDSBuffer.GetObjectDictionary(this.EDSFile, this.Modules);
            if (this._OD != null)
            {
                return this._OD;
            }
            this._OD = new ObjectDictionary();
            this._OD.EDSFile = this.EDSFile;
            // The new, still empty dictionary is registered in the buffer before it is filled.
            EDSBuffer.SaveToBuffer(this.EDSFile, this.Modules, this._OD);

            // Object positions are 1-based: position i runs from 1 to NbrSupportedObjects and is
            // turned into an object index across the full 0..0xFFFF range.
            for (int i = 1; i <= (int)this.EDSFile.NbrSupportedObjects; i++)
            {
                int iIndex = (int)this.EDSFile.GetObjectIndexInRange(0, 0xFFFF, i);

                // Subindices 0..iSubs-1 that exist in the file become entries; missing ones are
                // skipped, so a list can have gaps.
                int iSubs = this.EDSFile.GetSubNumber(iIndex, true);
                for (int j = 0; j < iSubs; j++)
                {
                    if (EDSFile.HasObject(iIndex, j))
                    {
                        AddObject(iIndex, j, null);
                    }
                }
                //just a simple parameter without subindex
                if (iSubs == 0 && EDSFile.HasObject(iIndex, -1))
                {
                    // An object with no subindices is added as subindex -1 and stored by
                    // GetItemData as subindex 0.
                    AddObject(iIndex, -1, null);
                }
            }


            //start module stuff

            ICanEdsFile5 edsFile5 = this.EDSFile as ICanEdsFile5;
            // Files without ICanEdsFile5 cannot describe modules, so the dictionary holds only the
            // base objects.
            if (edsFile5 == null)
            {
                return this._OD;
            }

            if (edsFile5.HasModules && edsFile5.Modules.Count > 0)
            {
                // Each configured submodule is cast to RemoteModules, and its uiModuleID is used
                // as the module index for all module queries in the EDS file.
                for (int k = 0; k < this.GetSubModuleCount; k++)
                {
                    RemoteModules module = (RemoteModules)this.GetSubModule(k);
                    int iModuleIndex = (int)module.uiModuleID;
                    // Fixed objects are again numbered from 1. Indices of 0 or below, and objects
                    // missing for this module, are skipped.
                    int iFixedObjects = edsFile5.GetNrOfFixedObjects(iModuleIndex);
                    for (int i = 1; i <= iFixedObjects; i++)
                    {
                        int iIndex = edsFile5.GetFixedObjectModule(iModuleIndex, i);
                        if (iIndex > 0 && edsFile5.HasObject(iIndex, -1, iModuleIndex, false))
                        {
                            // A fixed object already in the dictionary, from the base objects or
                            // an earlier module, is not added again, so the first owner's entries
                            // are kept.
                            if (this._OD.GetObject((int)iIndex) != null)
                            {
                                continue;
                            }

                            int iSubs = edsFile5.GetSubNumber((int)iIndex,iModuleIndex, true);
                            if(iSubs > 0)
                            {
                                for (int j = 0; j < iSubs; j++)
                                {
                                    if (edsFile5.HasObject((int)iIndex, j, iModuleIndex,false))
                                    {
                                        AddObject((int)iIndex, j, module);
                                    }
                                }
                            }
                            else
                            {
                                // A fixed object without subindices is added once as a plain
                                // parameter tagged with this module.
                                AddObject((int)iIndex, -1, module);
                            }
                        }
                    }

                    //extended objects
                    int iModulObjects = edsFile5.GetNrOfSupportedObjects(iModuleIndex);
                    // Extended objects are listed per module, and only those present at subindex 1
                    // in extended mode are processed.
                    for (int i = 1; i <= iModulObjects; i++)
                    {
                        int iObjIndex = edsFile5.GetObjectIndexModule(iModuleIndex, i);
                        if (iObjIndex > 0 && edsFile5.HasObject(iObjIndex, 1, iModuleIndex, true))
                        {
                            bool bUnknownSize = false;
                            // The count returned here is the module's share of the object, and
                            // bUnknownSize decides how it is read: below, a true flag makes it a
                            // number of bits to pack, a false flag a number of whole subindex
                            // entries.
                            int iExtObjectsInModule = edsFile5.GetObjectModuleCount(iModuleIndex, iObjIndex, out bUnknownSize);
                            if (iExtObjectsInModule > 0)
                            {
                                /////////////////////////////////////////////
                                /// Add Extended Dummy Object
                                ///
                                SDO extendedObj = null;
                                // Modules share an extended object. If its list exists, filling
                                // continues after its last entry, which holds the previous
                                // module's bits.
                                ArrayList odobj = this._OD.GetObject(iObjIndex);
                                if (odobj != null && odobj.Count > 0)
                                {
                                    extendedObj = odobj[odobj.Count - 1] as SDO;
                                }
                                else
                                {
                                    odobj = new ArrayList();
                                    // The first module to use an extended object creates a header
                                    // entry at subindex 0: not mappable, no access, USINT, and
                                    // empty default and value.
                                    extendedObj = GetItemData(iObjIndex, 0, module, true);
                                    extendedObj.bIsMappable = false;
                                    extendedObj.eAccessRights = AccessType.NONE;
                                    extendedObj.eDataType = TypeClass.USINT;
                                    extendedObj.sDefault = "";
                                    extendedObj.sValue = "";
                                    odobj.Add(extendedObj);
                                    this._OD.AddObject(iObjIndex, odobj);
                                }
                                /////////////////////////////////////////////
                                if (bUnknownSize)
                                {
                                    // Bits still to place for this module; each pass of the loop
                                    // below reduces it until all bits are assigned.
                                    int iModuleSubIndex = iExtObjectsInModule;
                                  

                                        SDO actSDO;
                                        //add only once a dummy sub object
                                        if (extendedObj.IsExtendedObject == false)
                                        {
                                            // While the last entry is still the header, the first
                                            // real subentry is fetched at the next subindex and
                                            // added, only once per object.
                                            actSDO = GetItemData(iObjIndex, extendedObj.usSubIndex+1, module, true);
                                            actSDO.sGroupName = extendedObj.sGroupName;
                                            actSDO.ExtendedObjectInfo = new ExtendedObject();
                                            // An entry with zero bit size cannot hold any bits. It
                                            // raises an assertion in debug builds, and processing
                                            // moves on to the next extended object of the module.
                                            if (actSDO.uiBitSize == 0)
                                            {
                                                Debug.Assert(actSDO.uiBitSize != 0, string.Format("Object dictionary entry with zero length 0x{0:X4}:sub{1:X2}", actSDO.uiIndex, actSDO.usSubIndex));
                                                continue;
                                            }
                                            odobj.Add(actSDO);
                                            extendedObj = actSDO;
                                        }
                                        if (extendedObj.uiBitSize == 0)
                                        {
                                            Debug.Assert(extendedObj.uiBitSize != 0, string.Format("Object dictionary entry with zero length 0x{0:X4}:sub{1:X2}", extendedObj.uiIndex, extendedObj.usSubIndex));
                                            continue;
                                        }
                                        while (true)
                                        {
                                            // Free bits are the entry's width minus the bits
                                            // already used, and the pass takes the smaller of free
                                            // and still needed. E.g. 8 free and 12 needed gives 8
                                            // now, with 4 left for the next subentry.
                                            uint freeBits = extendedObj.uiBitSize - extendedObj.ExtendedObjectInfo.uiCurrentBitSize;
                                            uint currentBits = iModuleSubIndex > freeBits ? freeBits : (uint)iModuleSubIndex;

                                            // A full entry is closed, and the next subindex is
                                            // fetched as the new entry to fill; a zero-width next
                                            // entry ends this module's packing.
                                            if (freeBits == 0)
                                            {
                                                SDO actSDO2 = GetItemData(iObjIndex, extendedObj.usSubIndex+1, module, true);
                                                if (actSDO2.uiBitSize == 0)
                                                {
                                                    Debug.Assert(actSDO2.uiBitSize != 0, string.Format("Object dictionary entry with zero length 0x{0:X4}:sub{1:X2}", actSDO2.uiIndex, actSDO2.usSubIndex));
                                                    break;
                                                }
                                                actSDO2.sGroupName = extendedObj.sGroupName;
                                                actSDO2.ExtendedObjectInfo = new ExtendedObject();
                                                odobj.Add(actSDO2);
                                                extendedObj = actSDO2;
                                            }
                                            else
                                            {
                                                ModuleMappingInfo mInfo = new ModuleMappingInfo();
                                                if (extendedObj.ExtendedObjectInfo.ModuleInfo.Count > 0)
                                                {
                                                    // Ranges follow each other inside an entry: if the
                                                    // last range ended at bit 7 and 4 bits are placed,
                                                    // the new range is bits 8..11. The first range in an
                                                    // entry starts at bit 0.
                                                    mInfo.uiStartBit = extendedObj.ExtendedObjectInfo.ModuleInfo[extendedObj.ExtendedObjectInfo.ModuleInfo.Count - 1].uiEndBit + 1;
                                                    mInfo.uiEndBit = mInfo.uiStartBit + currentBits - 1;
                                                }
                                                else
                                                {
                                                    mInfo.uiStartBit = 0;
                                                    mInfo.uiEndBit = currentBits - 1;
                                                }
                                                mInfo.module = module;
                                                extendedObj.ExtendedObjectInfo.ModuleInfo.Add(mInfo);
                                                // The loop ends when no bits remain; it reads the
                                                // free bits again on each pass, so progress needs
                                                // the entry's current bit size to grow as ranges are
                                                // added.
                                                iModuleSubIndex -= (int)currentBits;
                                            }

                                            if (iModuleSubIndex <= 0)
                                            {
                                                break;
                                            }

                                        }
                                }
                                else
                                {
                                    // Known size: each of the module's entries gets the next
                                    // subindex as a whole, with one range covering its full width
                                    // for this module.
                                    for (int iModuleSubIndex = 0, iCntSub = iExtObjectsInModule; iModuleSubIndex < iCntSub; iModuleSubIndex++)
                                    {
                                       var subSDO = GetItemData(iObjIndex, extendedObj.usSubIndex+1, module, true);
                                        // A zero-width subentry is skipped without moving
                                        // extendedObj on, so the next pass asks for the same
                                        // subindex again.
                                        if (subSDO != null && subSDO.uiBitSize != 0)
                                        {
                                            ModuleMappingInfo mInfo = new ModuleMappingInfo();
                                            mInfo.uiStartBit = 0;
                                            mInfo.uiEndBit = subSDO.uiBitSize - 1;
                                            mInfo.module = module;
                                            subSDO.sGroupName = extendedObj.sGroupName;
                                            subSDO.ExtendedObjectInfo = new ExtendedObject();
                                            subSDO.ExtendedObjectInfo.ModuleInfo.Add(mInfo);
                                            odobj.Add(subSDO);
                                            extendedObj = subSDO;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            //end module stuff


            return this._OD;
        }

        
    }

    /// <summary>
    /// Object dictionary that keeps one SDO list per object index. The same lists are reachable in
    /// insertion order through ObjectList and by index through GetObject.
    /// </summary>
    public class ObjectDictionary
    {
        /// <summary>
        /// Cleared by AddObject, so SortedObjectList sorts again only after a change.
        /// </summary>
        private bool _bSorted = false;
        /// <summary>
        /// Holds the per-index SDO lists, not single SDOs; its entries are the same list instances
        /// as the values in _dOD.
        /// </summary>
        private ArrayList _sdoarray = new ArrayList();
        /// <summary>
        /// Index-to-list map; each index may hold only one list.
        /// </summary>
        private Dictionary<int, ArrayList> _dOD = new Dictionary<int, ArrayList>();
        // Enthält einen "Cache" auf die zuletzt gefundene Objektliste, da i.d.R. im LANLEBEX Configurator beim
        // Zugriff auf SDOs der gleiche Index mehrfach benötigt wird.
        private ArrayList lLastIndex;

        public ObjectDictionary()
        {

        }

        /// <summary>
        /// Returns the live internal list, so a later SortedObjectList call also reorders what
        /// callers got from here.
        /// </summary>
        public System.Collections.ArrayList ObjectList
        {
            get 
            {
                return this._sdoarray;
            }
        }
        /// <summary>
        /// Sorted by index, subindex order
        /// </summary>
        public System.Collections.ArrayList SortedObjectList
        {
            get
            {
                // Sorts the shared list in place with SDOArrayComparer and marks it sorted until
                // the next AddObject.
                if (!this._bSorted)
                {
                    this._sdoarray.Sort(new SDOArrayComparer());
                    this._bSorted = true;
                }
                return this._sdoarray;
            }
        }
        /// <summary>
        /// EDS file the dictionary was built from, set by the builder.
        /// </summary>
        public ICanEdsFile EDSFile;

        /// <summary>
        /// Returns the SDO list for an index, or null if none. It first checks the cached last list
        /// by the uiIndex of its first SDO, then the map.
        /// </summary>
        public ArrayList GetObject(int iIndex)
        {
            ArrayList lResult = null;
            // Im optimalen Fall ist der letzte Zugriff genau diesselbe LIste
            if (lLastIndex != null && lLastIndex[0] is SDO && ((SDO)lLastIndex[0]).uiIndex == iIndex)
                return lLastIndex;
            // Only non-empty lists are cached, since the cache check reads element 0.
            if (_dOD.TryGetValue(iIndex, out lResult))
            {
                if (lResult.Count > 0)
                    lLastIndex = lResult;
                return lResult;
            }
            return null;
        }
        /// <summary>
        /// Finds the SDO with the given subindex in the index's list by linear search. It returns
        /// the first match, or null when the index or subindex is absent.
        /// </summary>
        public SDO GetObject(int iIndex, byte bySubindex)
        {
            ArrayList sdolist;
            // Same cache shortcut as GetObject(int), repeated so a hit skips the extra call.
            if (lLastIndex != null && lLastIndex[0] is SDO && ((SDO)lLastIndex[0]).uiIndex == iIndex)
                sdolist = lLastIndex;
            else
                sdolist = GetObject(iIndex);

            if (sdolist != null)
            {
                if (sdolist.Count > 0)
                    lLastIndex = sdolist;
                // A foreach cast to SDO assumes every element of these lists is an SDO.
                foreach (SDO sdo in sdolist)
                {
                    if (sdo.usSubIndex == bySubindex)
                        return sdo;
                }
            }
            return null;
        }

        /// <summary>
        /// Adding any list marks the sorted view stale.
        /// </summary>
        public void AddObject(int iIndex, ArrayList item)
        {
            this._bSorted = false;
            this._sdoarray.Add(item);
            // Dictionary.Add throws ArgumentException if the index already has a list, so callers
            // look it up first and append to the existing list.
            this._dOD.Add(iIndex, item);
        }

    }

}
