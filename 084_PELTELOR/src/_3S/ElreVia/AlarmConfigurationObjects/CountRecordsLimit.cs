namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
  using System;

  using PELTELOR.ElreVia.Core;
  using PELTELOR.ElreVia.Core.Components;
  using PELTELOR.ElreVia.Core.Objects;
  using PELTELOR.ElreVia.RuntimeStorage;

  /// <summary>
  /// Determines that record count is limited and to what value.
  /// </summary>
  [StorageVersion("3.4.3.0")]
  [TypeGuid("{09113B45-ACB8-4910-8ACD-1982334B8CE4}")]
  internal sealed class CountRecordsLimit : GenericObject2, ICountRecordsLimit
  {
    #region Member variables

    /// <summary>
    /// Maximum number of records. There is no range check, so 0 is stored unchanged.
    /// </summary>
    [DefaultSerialization("CountRecords")]
    [StorageVersion("3.4.3.0")]
    [DefaultDuplication(DuplicationMethod.Shallow)]
    private UInt64 _ulCountRecords;

    #endregion Member variables
    #region ICountRecordsLimit

    public UInt64 CountRecords
    {
      get
      {
        return _ulCountRecords;
      }
      set
      {
        _ulCountRecords = value;
      }
    }

    #endregion ICountRecordsLimit

    #region IFileLimit

    /// <summary>
    /// Gets type of the file limitation. <see cref="FileLimit"/>
    /// </summary>
    public RuntimeStorage.FileLimit Type
    {
      get
      {
        // Reports Records so consumers can tell this from a size limit without type checks.
        return FileLimit.Records;
      }
    }

    #endregion IFileLimit
  }
}
