namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
  using System;
  using System.Drawing;

  using PELTELOR.ElreVia.Core;
  using PELTELOR.ElreVia.Core.Components;
  using PELTELOR.ElreVia.Core.Objects;
  using PELTELOR.ElreVia.DeviceObject;

  /// <summary>
  /// Factory for <see cref="DatabaseFileAlarmStorageObject"/> objects.
  /// </summary>
  [TypeGuid("{788ACBC5-13A2-4365-90A8-B9757D27E5EE}")]
  internal sealed class DatabaseFileAlarmStorageObjectFactory : AlarmConfigurationChildObjectFactory
  {
    #region Implementation of IObjectFactory

    /// <summary>
    /// Gets the GUID of the object that is created by this factory.
    /// </summary>
    public Guid Namespace
    {
      get
      {
        // Must match DatabaseFileAlarmStorageObject.Namespace, which uses the same constant.
        return Guids.ALARM_STORAGE_NAMESPACE;
      }
    }

    /// <summary>
    /// Gets the name of this object factory.
    /// </summary>
    public string Name
    {
      get
      {
        return Strings.DatabaseFileAlarmStorageObjectName;
      }
    }

    /// <summary>
    /// Gets a description of this object factory.
    /// </summary>
    public string Description
    {
      get
      {
        return Strings.DatabaseFileAlarmStorageObjectDescription;
      }
    }

    /// <summary>
    /// Gets a small icon of the object that is created by this factory.
    /// </summary>
    public override Icon SmallIcon
    {
      get
      {
        // Manifest resource name of the embedded icon. It has to follow any rename of the
        // resource.
        return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.AlarmConfigurationObjects.Resources.AlarmStorageFilesystemSmall.ico");
      }
    }

    /// <summary>
    /// Gets the base name part of the new object name.
    /// </summary>
    public string ObjectBaseName
    {
      get
      {
        return "AlarmStorage";
      }
    }

    /// <summary>
    /// Creates a new object.
    /// </summary>
    public override IObject Create()
    {
      return new DatabaseFileAlarmStorageObject();
    }

    /// <summary>
    /// Gets the type of the object that is created by this factory.
    /// </summary>
    public Type ObjectType
    {
      get
      {
        return typeof(DatabaseFileAlarmStorageObject);
      }
    }

    /// <summary>
    /// Allows for additional filtering if the passed object is an object to add as a child of a project. This method will only get called for container objects.
    /// </summary>
    public override bool AcceptsParentObject(IObject parentObject)
    {
      // Three checks apply in order: the base rule, then no existing database storage under the
      // parent, then the target setting alarmmanager\storage.
      bool bResult = base.AcceptsParentObject(parentObject);
      if (bResult)
      {
        // Any existing database storage child blocks adding a second one, so a parent holds at
        // most one.
        int iCount = AlarmCommon.ObjectManagerUtilities.GetChildObjectCount(parentObject, typeof(IDatabaseFileAlarmStorageObject));
        bResult = (0 == iCount);
      }

      if (bResult)
      {
        bResult = AlarmCommon.IsTargetSettingKeySet(parentObject, @"alarmmanager\storage", false);
      }

      return bResult;
    }
    #endregion Implementation of IObjectFactory
  }
}
