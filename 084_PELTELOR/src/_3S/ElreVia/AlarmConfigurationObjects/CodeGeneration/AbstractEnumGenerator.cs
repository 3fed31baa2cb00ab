namespace PELTELOR.ElreVia.AlarmConfigurationObjects.CodeGeneration
{
  using PELTELOR.ElreVia.ApplicationObject;
  using PELTELOR.ElreVia.Core;
  using PELTELOR.ElreVia.Core.Objects;
  using PELTELOR.ElreVia.DeviceObject;

  internal abstract class AbstractEnumGenerator
  {
    private IObject _obj;
    private string _stPrefix;

    internal AbstractEnumGenerator(IObject obj, string stPrefix)
    {
      _stPrefix = stPrefix;
      _obj = obj;
    }

    /// <summary>
    /// A prefix marks code generation for a data source. A null prefix and an empty prefix both
    /// mean none.
    /// </summary>
    protected bool CodegenerationForDataSource
    {
      get 
      {
        return !string.IsNullOrEmpty(_stPrefix);
      }
    }

    protected string FullyQualifiedApplicationName
    {
      get
      {
        // Both lookups must find an owner. A device "PLC" with application "App" gives "PLC_App".
        IMetaObjectStub deviceMos = AlarmCommon.ObjectManagerUtilities.FindOwningObject(_obj.MetaObject.ProjectHandle, _obj.MetaObject.ObjectGuid, typeof(IDeviceObject));
        IMetaObjectStub applMos = AlarmCommon.ObjectManagerUtilities.FindOwningObject(_obj.MetaObject.ProjectHandle, _obj.MetaObject.ObjectGuid, typeof(IApplicationObject));
        return string.Format(
          "{0}_{1}", 
          deviceMos.Name, 
          applMos.Name);
      }
    }

    /// <summary>
    /// Gets the enum identifying attribute used as flag, if specified better content assist via 'generated_intellisense_item' attribute is supported.
    /// </summary>
    /// <param name="stImplementingClassGuid">Implementing class GUID of the enum.</param>
    /// <returns>Either empty string, if an older ELREVIA compiler version is used, or the final identifying attribute string.</returns>
    protected string GetEnumIdentifyingAttribute(string stImplementingClassGuid)
    {
      string stEnumIdentifyingAttribute = string.Empty;
      // Older compilers get an empty string, so callers can insert the result unconditionally.
      // Otherwise the result looks like {attribute 'generated_intellisense_item' := '<guid>'}; the
      // doubled braces produce literal braces.
      if (CompilerVersions.GE_V35_3)
      {
        stEnumIdentifyingAttribute = string.Format(@"{{attribute '{0}' := '{1}'}}", "generated_intellisense_item", stImplementingClassGuid);
      }

      return stEnumIdentifyingAttribute;
    }
  }
}
