namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
  using System;

  using PELTELOR.ElreVia.Core;
  using PELTELOR.ElreVia.Core.Components;
  using PELTELOR.ElreVia.Core.Objects;
  using PELTELOR.ElreVia.RuntimeStorage;

  /// <summary>
  /// Determines that storage size is limited and to what size.
  /// </summary>
  [StorageVersion("3.4.3.0")]
  [TypeGuid("{64BF5F12-0BF6-4934-8BE1-BC454DB759EB}")]
  internal sealed class StorageSizeLimit : GenericObject2, IStorageSizeLimit
  {
    #region Member variables

    /// <summary>
    /// Size has no unit of its own and is read together with Unit. With the default kByte, 512
    /// means 512 kByte. Zero is stored without checks.
    /// </summary>
    [DefaultSerialization("Size")]
    [StorageVersion("3.4.3.0")]
    [DefaultDuplication(DuplicationMethod.Shallow)]
    private UInt64 _ulSize;

    [DefaultSerialization("Unit")]
    [StorageVersion("3.4.3.0")]
    [DefaultDuplication(DuplicationMethod.Shallow)]
    private StorageSizeUnit _unit = StorageSizeUnit.kByte;

    #endregion Member variables
    #region IStorageSizeLimit

    public UInt64 Size
    {
      get
      {
        return _ulSize;
      }
      set
      {
        _ulSize = value;
      }
    }

    /// <summary>
    /// Affects the interpretation of <see cref="Size"/>. <see cref="StorageSizeUnit"/>
    /// </summary>
    public StorageSizeUnit Unit
    {
      get
      {
        return _unit;
      }
      set
      {
        _unit = value;
      }
    }

    #endregion IStorageSizeLimit

    #region IFileLimit

    /// <summary>
    /// Gets type of the file limitation. <see cref="FileLimit"/>
    /// </summary>
    public RuntimeStorage.FileLimit Type
    {
      get
      {
        // A size limit reports FileLimit.File. Consumers switch on this value, not on the class.
        return FileLimit.File;
      }
    }

    #endregion IFileLimit
  }
}
