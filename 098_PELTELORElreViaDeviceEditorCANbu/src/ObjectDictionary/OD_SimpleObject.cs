/*
 * Holds one object dictionary entry: its name, object, data and access type, default value, PDO
 * flag, limits and flags. The entry stands alone or sits under a structured object through Parent,
 * which OD_SubObjectList sets and clears. Export writes the entry as one INI section, and
 * CreateDefaultIoChannel fills in I/O channel data from the same values. While a parent is set,
 * Index comes from the parent, and both methods name the parent's index and sub-index.
 */
using System;
using PELTELOR.ElreVia.IniFiles;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice.ObjectDictionary {
  public class OD_SimpleObject : IODSimpleObject 

  {
    #region IODSimpleObject Members

    private   string              _stParameterName    = String.Empty;
    private   ObjectTypes         _eObjectType;
    private   DataTypes           _DataType           = DataTypes.BOOLEAN;
    private   AccessTypes         _AccessType         = 0;
    private   string              _stDefaultValue     = String.Empty;
    private   bool                _bPdoMapping        = false;
    /// <summary>
    /// Null means Export writes no LowLimit or HighLimit entries.
    /// </summary>
    public    ObjectLimits        _ObjectRange        = null;
    /// <summary>
    /// Zero means Export writes no ObjFlags entry.
    /// </summary>
    public    ObjectFlags         _eObjectFlags;

    #region ODSimpleObject
    private uint _uiIndex = 0;
    /// <summary>
    /// Set by OD_SubObjectList.AddSubObject and cleared by RemoveSubObject; while set, Index
    /// follows the parent and Export adds "sub" to the section name.
    /// </summary>
    public OD_StructuredObject Parent;
    private uint _uiSubIndex = 0;
    private ObjectOwner _Owner;


    #region ODBaseObject

    public string ParameterName {
      get {
        return _stParameterName;
      }
      set {
        _stParameterName = value;
      }
    }

    public ObjectTypes ObjectType {
      get {
        return _eObjectType;
      }
      set {
        // Only DEFTYPE, VAR and DOMAIN are accepted; any other value throws, including when passed
        // to the constructor.
        switch (value) {
          case ObjectTypes.DEFTYPE:
          case ObjectTypes.VAR:
          case ObjectTypes.DOMAIN:
            _eObjectType = value;
            break;
          default:
            throw new Exception("No valid Object Type!");
        }
      }
    }

    public DataTypes DataType {
      get {
        return _DataType;
      }
      set {
        _DataType = value;
      }
    }

    public AccessTypes AccessType {
      get {
        return _AccessType;
      }
      set {
        _AccessType = value;
      }
    }

    public string DefaultValue {
      get {
        return _stDefaultValue;
      }
      set {
        _stDefaultValue = value;
      }
    }

    public bool PDOMapping {
      get {
        return _bPdoMapping;
      }
      set {
        _bPdoMapping = value;
      }
    }

    public ObjectLimits ObjectRange {
      get {
        return _ObjectRange;
      }
      set {
        _ObjectRange = value;
      }
    }

    public ObjectFlags ObjFlags {
      get {
        return _eObjectFlags;
      }
      set {
        _eObjectFlags = value;
      }
    }

    public OD_SimpleObject(string stParameterName, ObjectTypes eObjectType, DataTypes eDataType, AccessTypes eAccessType, ObjectOwner owner) {
      ParameterName = stParameterName;
      // Set through the property, so an invalid object type throws before the data type, access
      // type and owner are stored.
      ObjectType = eObjectType;
      DataType = eDataType;
      AccessType = eAccessType;
      Owner = owner;
    }

    public uint Index {
      get {
        // While parented, the stored _uiIndex is ignored; RemoveSubObject copies the parent's
        // index into it before detaching.
        if (ParentObject != null)
          return ParentObject.Index;
        else
          return _uiIndex;
      }
      set {
        _uiIndex = value;
      }
    }
    #endregion ODBaseObject

    public uint SubIndex {
      get {
        return _uiSubIndex;
      }
      set {
        _uiSubIndex = value;
      }
    }
    #endregion ODSimpleObject

    public IODObject ParentObject {
      get {
        return Parent;
      }
    }
    #endregion IODSimpleObject Members

    #region EDS

    /// <summary>
    /// INI entry for this object.
    /// </summary>
    /// <param name="iniFile">reference to EDS file</param>
    public void Export(IniFile iniFile) {
      // Hex without padding, so Index 0x1018 gives "1018" for a standalone entry and "1018sub2"
      // for sub-index 2.
      string stSection = Index.ToString("X");
      if (ParentObject != null)
        stSection += "sub" + SubIndex.ToString("X");
      iniFile.AddSection(stSection);

      iniFile.AddEntry(stSection, "ParameterName", ParameterName);
      // The object type is written as hex padded to at least two digits after "0x".
      iniFile.AddEntry(stSection, "ObjectType", EDSHelper.ConvertStringAsHex((uint)ObjectType, 2));
      iniFile.AddEntry(stSection, "DataType", EDSHelper.ConvertDataTypeclass(DataType));
      iniFile.AddEntry(stSection, "AccessType", EDSHelper.ConvertAccessType(AccessType));
      // An empty default value is left out of the section.
      if (DefaultValue != String.Empty)
        iniFile.AddEntry(stSection, "DefaultValue", DefaultValue);
      // PDOMapping is written every time, as "1" or "0".
      if (PDOMapping)
        iniFile.AddEntry(stSection, "PDOMapping", "1");
      else
        iniFile.AddEntry(stSection, "PDOMapping", "0");
      if (ObjectRange != null) {
        // Upper-casing turns the hex prefix into "0X", and the Replace makes it lower case again,
        // so "0xff" is written as "0xFF".
        iniFile.AddEntry(stSection, "LowLimit", ObjectRange.LowLimit.ToUpperInvariant().Replace("X", "x"));
        iniFile.AddEntry(stSection, "HighLimit", ObjectRange.HighLimit.ToUpperInvariant().Replace("X", "x"));
      }
      // The flags are written as a decimal number.
      if (ObjFlags != 0)
        iniFile.AddEntry(stSection, "ObjFlags", ((uint)ObjFlags).ToString());
    }
    #endregion EDS

    #region IoChannelDescription

    private string _stIECVariable = string.Empty;
    public string IECVariable {
      get {
        return _stIECVariable;
      }
      set {
        _stIECVariable = value;
      }
    }

    /// <summary>
    /// Created once; the setter copies fields into this instance, so a reference taken from the
    /// getter stays current.
    /// </summary>
    private IoChannelDescription _channeldescription = new IoChannelDescription();
    public IIoChannelDescription IoChannelDescription {
      get {
        return _channeldescription;
      }
      set {
        // Null throws instead of clearing the description.
        if (value != null) {
          _channeldescription.IOChannelType = value.IOChannelType;
          _channeldescription.Section = value.Section;
          _channeldescription.stDataType = value.stDataType;
          _channeldescription.stDescription = value.stDescription;
          _channeldescription.stName = value.stName;
          _channeldescription.SubVariableMapping = value.SubVariableMapping;
          _channeldescription.VariableMapping = value.VariableMapping;
          _channeldescription.Safety = value.Safety;
        } else
          throw new Exception("IoChannel Description should not be null.");
      }
    }

    public void CreateDefaultIoChannel(ChannelType IoChannelType, bool bSafety) {
      // The assignment copies a fresh description's default fields into the existing instance,
      // which resets it; the lines below then edit that same instance through the getter.
      IoChannelDescription = new IoChannelDescription();
      IoChannelDescription.IOChannelType = IoChannelType;
      IoChannelDescription.stName = ParameterName;
      IoChannelDescription.stDescription = String.Empty;
      IoChannelDescription.Safety = bSafety;
      // The safety flag picks the safe IEC type mapping for the data type.
      if (bSafety)
        IoChannelDescription.stDataType = DataTypesExtension.GetSafeIECType(DataType);
      else
        IoChannelDescription.stDataType = DataTypesExtension.GetIECType(DataType);

      IoChannelSection IoSection = new IoChannelSection();
      // Input gives "Rx" and every other channel type gives "Tx"; e.g. a safe input at Index
      // 0x6000 starts as "Safe Rx Object 16#6000: ".
      if (bSafety)
        if (IoChannelType == ChannelType.Input)
          IoSection.Name = "Safe Rx Object 16#" + Index.ToString("X") + ": ";
        else
          IoSection.Name = "Safe Tx Object 16#" + Index.ToString("X") + ": ";
      else
        if (IoChannelType == ChannelType.Input)
          IoSection.Name = "Rx Object 16#" + Index.ToString("X") + ": ";
        else
          IoSection.Name = "Tx Object 16#" + Index.ToString("X") + ": ";
      // A sub-entry takes its parent's name, so all sub-entries of one object share the same
      // section name.
      if (ParentObject != null)
        IoSection.Name += ParentObject.ParameterName;
      else
        IoSection.Name += ParameterName;
      IoSection.Description = "16#" + Index.ToString("X");
      IoChannelDescription.Section = IoSection;

      // Overwrites the empty description set above; e.g. Index 0x6000, SubIndex 1 gives
      // "16#6000:16#1".
      IoChannelDescription.stDescription = "16#" + Index.ToString("X") + ":16#" + SubIndex.ToString("X");
    }
    #endregion IoChannelDescription

    #region Owner

    public ObjectOwner Owner {
      get {
        return _Owner;
      }
      set {
        _Owner = value;
      }
    }
    #endregion Owner
  }
}
