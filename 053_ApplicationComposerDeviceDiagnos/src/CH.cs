/*
 * Holds the composer helper that callers hand in, along with its module helpers seen as
 * IModuleHelpers3. It also tags a project object with a new property created from GUID_AUTOGENPROP
 * and returns a fresh copy of that object. Helper must be set before MH or AddAutoGenProperty are
 * used.
 */
using System;
using PELTELOR.ElreVia.Composer;
using PELTELOR.ElreVia.Core.Objects;

namespace ApplicationComposerDeviceDiagnosis
{
  public static class CH
  {
    static IComposerHelper s_Helper;
    public static IComposerHelper Helper
    {
      get
      {
        return s_Helper;
      }
      // The setter reads value.ModuleHelpers at once, so value must not be null. MH is refreshed
      // on every set and is null where the module helpers do not implement IModuleHelpers3.
      set
      {
        s_Helper = value;
        s_MH = s_Helper.ModuleHelpers as IModuleHelpers3;
      }
    }
    static IModuleHelpers3 s_MH;
    public static IModuleHelpers3 MH
    {
      get
      {
        return s_MH;
      }
    }
    public static readonly Guid GUID_AUTOGENPROP = new Guid(@"{464CA9FA-12AB-4a3d-8A6D-E610F055506B}");
    public static readonly Guid GUID_COMPILEINFOBUFFERD = new Guid(@"{3BEF9749-733E-47A2-9958-A1FAFC68F8EB}");

    public static T AddAutoGenProperty<T>(IObject o)
    {
      // Handle and guid are taken before the change, because the object is read again by them
      // afterwards.
      int nProj = o.MetaObject.ProjectHandle;
      Guid gdObj = o.MetaObject.ObjectGuid;
      IObjectProperty prop = GH.CreateInstance<IObjectProperty>(GUID_AUTOGENPROP);
      using (ModifyObjectWrapper<IObject> w = new ModifyObjectWrapper<IObject>(o))
        w.Obj.MetaObject.AddProperty(prop);
      // The returned object is read anew through GH.Resolve, not the instance that was passed in;
      // it is default(T) if the stored object is not a T.
      return GH.Resolve<T>(nProj, gdObj);
    }
  }
}
