namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
  using System;

  using PELTELOR.ElreVia.Core;
  using PELTELOR.ElreVia.Core.Components;
  using PELTELOR.ElreVia.Core.Objects;
  using PELTELOR.ElreVia.RuntimeStorage;

  /// <summary>
  /// Determines that storage size or record count is unlimited.
  /// </summary>
  [StorageVersion("3.4.3.0")]
  [TypeGuid("{928B4C89-EF73-4200-A9A5-3C2743CEB8B1}")]
  internal sealed class NoLimit : GenericObject2, IFileLimit
  {
    #region Implementation of IFileLimit

    /// <summary>
    /// Gets type of the file limitation. <see cref="FileLimit"/>
    /// </summary>
    public FileLimit Type
    {
      get
      {
        // Default limit of every storage object. It has no fields, so "unlimited" is expressed by
        // the type alone.
        return FileLimit.None;
      }
    }

    #endregion Implementation of IFileLimit
  }
}
