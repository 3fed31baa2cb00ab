namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
  using System;

  using PELTELOR.ElreVia.Core;
  using PELTELOR.ElreVia.Core.Components;
  using PELTELOR.ElreVia.Core.Objects;

  /// <summary>
  /// Template object for IDatabaseFileAlarmStorageObject. Allows e.g. predefined storage objects to be bound to archives within Alarm Event Logging settings.
  /// </summary>
  [StorageVersion("3.5.4.0")]
  [TypeGuid("{5E465C76-4920-42CC-8A86-697EF82A0F6D}")]
  internal sealed class DatabaseFileAlarmStorageTemplateObject : AbstractAlarmStorageObject, IDatabaseFileAlarmStorageTemplateObject
  {
    #region IDatabaseFileAlarmStorageTemplateObject members

    /// <summary>
    /// The new storage receives the subdirectory, the circular-buffer flag and the same limit
    /// instance. Its language model data starts fresh, because Copy does not transfer it.
    /// </summary>
    public IDatabaseFileAlarmStorageObject CreateAlarmStorage()
    {
      DatabaseFileAlarmStorageObject newObj = new DatabaseFileAlarmStorageObject();

      Copy(this, newObj);

      return newObj;
    }

    #endregion IDatabaseFileAlarmStorageTemplateObject members 

    #region IObject implementation

    public override bool AcceptsParentObject(IObject parentObject)
    {
      // Root-only, matching the rule in DatabaseFileAlarmStorageTemplateObjectFactory.
      return null == parentObject;// only allow that this object is a root object in the object manager
    }

    #endregion IObject implementation

    #region IGenericObject

    /// <summary>
    /// Gets the namespace of this object.
    /// </summary>
    public override Guid Namespace
    {
      get
      {
        // Differs from ALARM_STORAGE_NAMESPACE, which keeps templates apart from real storage
        // objects.
        return Guids.ALARM_STORAGE_TEMPLATE_NAMESPACE;
      }
    }

    #endregion IGenericObject
  }
}
