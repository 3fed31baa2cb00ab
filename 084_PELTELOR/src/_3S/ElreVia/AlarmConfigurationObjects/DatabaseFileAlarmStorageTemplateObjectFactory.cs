namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
  using System;
  using System.Drawing;

  using PELTELOR.ElreVia.Core;
  using PELTELOR.ElreVia.Core.Components;
  using PELTELOR.ElreVia.Core.Objects;

  /// <summary>
  /// Factory for <see cref="DatabaseFileAlarmStorageTemplateObject"/> objects.
  /// </summary>
  [TypeGuid("{CED79666-9336-424E-87AA-8CBA5B280036}")]
  internal sealed class DatabaseFileAlarmStorageTemplateObjectFactory : AlarmConfigurationTemplateObjectFactory
  {
    #region Implementation of IObjectFactory

    /// <summary>
    /// Gets the GUID of the object that is created by this factory.
    /// </summary>
    public Guid Namespace
    {
      get
      {
        // Must stay equal to the namespace reported by DatabaseFileAlarmStorageTemplateObject,
        // which uses the same constant.
        return Guids.ALARM_STORAGE_TEMPLATE_NAMESPACE;
      }
    }

    /// <summary>
    /// Gets the name of this object factory.
    /// </summary>
    public string Name
    {
      get
      {
        return Strings.DatabaseFileAlarmStorageTemplateObjectName;
      }
    }

    /// <summary>
    /// Gets a description of this object factory.
    /// </summary>
    public string Description
    {
      get
      {
        return Strings.DatabaseFileAlarmStorageTemplateObjectDescription;
      }
    }

    /// <summary>
    /// Gets a small icon of the object that is created by this factory.
    /// </summary>
    public override Icon SmallIcon
    {
      get
      {
        // This is the manifest resource name of the embedded icon, so it must be updated if the
        // resource file or its namespace changes.
        return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.AlarmConfigurationObjects.Resources.AlarmStorageTemplateSmall.ico");
      }
    }

    /// <summary>
    /// Gets the base name part of the new object name.
    /// </summary>
    public string ObjectBaseName
    {
      get
      {
        return "AlarmStorageTemplate";
      }
    }

    /// <summary>
    /// Creates a new object.
    /// </summary>
    public override IObject Create()
    {
      return new DatabaseFileAlarmStorageTemplateObject();
    }

    /// <summary>
    /// Gets the type of the object that is created by this factory.
    /// </summary>
    public Type ObjectType
    {
      get
      {
        return typeof(DatabaseFileAlarmStorageTemplateObject);
      }
    }

    /// <summary>
    /// Allows for additional filtering if the passed object is an object to add as a child of a project. This method will only get called for container objects.
    /// </summary>
    public override bool AcceptsParentObject(IObject parentObject)
    {
      // Templates are only accepted at the project root, never under another object. The template
      // object enforces the same rule in its own AcceptsParentObject, and the two must agree.
      return null == parentObject; // Only alow that the template object is a root object in the object manager
    }
    #endregion Implementation of IObjectFactory
  }
}
