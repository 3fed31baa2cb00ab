/*
 * Persistent record of where and how one traced value is located: address flags, area, offset,
 * address, type class, size, bit offset, parameter, module and instance identifiers, plus two
 * byte-code payloads. Every property is a plain getter and setter over its field, with no checks,
 * and is marked for deep duplication. Several fields start at all-ones or negative values rather
 * than zero, so an unassigned field reads differently from one set to zero.
 */
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.TraceObject
{
  [TypeGuid("{D76BB3DD-C9FD-4ad7-9F75-9D9AC6387A89}")]
  [StorageVersion("3.3.0.0")]
  public class TraceMgrInfo : GenericObject2, ITraceMgrInfo3
  {
    /// <summary>
    /// VarOnlineChangeable until a caller assigns other flags.
    /// </summary>
    private AddressFlags _afAddressFlags = AddressFlags.VarOnlineChangeable;
    private uint _uiOffset;
    /// <summary>
    /// Starts at 0xFFFF, the largest ushort, rather than 0.
    /// </summary>
    private ushort _usArea = 0xFFFF;
    private uint _uiAddress;
    private TypeClass _tcTypeClass = TypeClass.None;
    /// <summary>
    /// Starts at 0x0FFFFFFF, below the uint maximum used by the identifier fields.
    /// </summary>
    private uint _uiSize = 0x0FFFFFFF;
    /// <summary>
    /// Starts at -1; a value of 0 or more appears only once assigned.
    /// </summary>
    private int _nBitOffset = -1;
    private uint _uiParameterId = 0xFFFFFFFF;
    private uint _uiModuleType = 0xFFFFFFFF;
    private uint _uiInstance = 0xFFFFFFFF;
    /// <summary>
    /// Null until assigned, and the getter returns the stored array itself, so a caller writing
    /// into it changes this object's content.
    /// </summary>
    private byte[] _monitoringService;
    /// <summary>
    /// Null until assigned; like the array above, it is handed out by reference.
    /// </summary>
    private LList<byte> _monitoring2ByteCode;

    #region ITraceMgrInfo Members

    [DefaultDuplication(DuplicationMethod.Deep)]
    public AddressFlags afAddressFlags
    {
      get { return this._afAddressFlags; }
      set { this._afAddressFlags = value; }
    }

    [DefaultDuplication(DuplicationMethod.Deep)]
    public uint uiOffset
    {
      get { return this._uiOffset; }
      set { this._uiOffset = value; }
    }

    [DefaultDuplication(DuplicationMethod.Deep)]
    public ushort usArea
    {
      get { return this._usArea; }
      set { this._usArea = value; }
    }

    [DefaultDuplication(DuplicationMethod.Deep)]
    public uint uiAddress
    {
      get { return this._uiAddress; }
      set { this._uiAddress = value; }
    }

    [DefaultDuplication(DuplicationMethod.Deep)]
    public TypeClass tcTypeClass
    {
      get { return this._tcTypeClass; }
      set { this._tcTypeClass = value; }
    }

    [DefaultDuplication(DuplicationMethod.Deep)]
    public uint uiSize
    {
      get { return this._uiSize; }
      set { this._uiSize = value; }
    }

    [DefaultDuplication(DuplicationMethod.Deep)]
    public int nBitOffset
    {
      get { return this._nBitOffset; }
      set { this._nBitOffset = value; }
    }

    [DefaultDuplication(DuplicationMethod.Deep)]
    public uint uiParameterId
    {
      get { return this._uiParameterId; }
      set { this._uiParameterId = value; }
    }

    [DefaultDuplication(DuplicationMethod.Deep)]
    public uint uiModuleType
    {
      get { return this._uiModuleType; }
      set { this._uiModuleType = value; }
    }

    [DefaultDuplication(DuplicationMethod.Deep)]
    public uint uiInstance
    {
      get { return this._uiInstance; }
      set { this._uiInstance = value; }
    }

    #endregion

    #region ITraceMgrInfo2 Members

    [DefaultDuplication(DuplicationMethod.Deep)]
    public byte[] MonitoringService
    {
      get { return this._monitoringService; }
      set { this._monitoringService = value; }
    }

    #endregion

    #region ITraceMgrInfo3 Members

    [DefaultDuplication(DuplicationMethod.Deep)]
    public LList<byte> Monitoring2ByteCode
    {
      get { return this._monitoring2ByteCode; }
      set { this._monitoring2ByteCode = value; }
    }

    #endregion
  }
}
