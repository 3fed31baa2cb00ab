using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Composer;
using PELTELOR.ElreVia.STObject;

namespace ApplicationComposerDeviceDiagnosis
{
  public static class OH
  {
    public static readonly Guid GUID_SVDEVICES = new Guid(@"{D9B2B2CC-EA99-4c3b-AA42-1E5C49E65B84}");
    public static readonly Guid GUID_FOLDER = new Guid(@"{738BEA1E-99BB-4f04-90BB-A7A567E74E3A}");
    public static readonly Guid GUID_GVL = new Guid(@"{FFBFA93A-B94D-45fc-A329-229860183B1D}");
    public static readonly Guid GUID_POU = new Guid(@"{6F9DAC99-8DE1-4efc-8465-68AC443B7D08}");
    public static readonly Guid GUID_STIMPLOBJ = new Guid(@"{3B83B776-FB25-43b8-99F2-3C507C9143FC}");
    public static IStructuredView SVDevices(int nProj)
    {
      return GH.OM.GetStructuredView(nProj, GUID_SVDEVICES);
    }
    public static T CreateObj<T>(int nProj, Guid gdParent, string stName, Guid gdType)
    {
      // Rejects T types that cannot be cast to IObject later, before anything is created.
      if (!typeof(IObject).IsAssignableFrom(typeof(T)))
        return default(T);

      // The parent guid must be a node of the devices view. Any other parent yields default(T).
      ISVNode parent = SVDevices(nProj).GetNode(gdParent);
      if (parent == null)
        return default(T);

      T o = default(T);
      try {
        o = GH.CreateInstance<T>(gdType);
        Guid gd = Guid.NewGuid();
        parent.AddObject(gd, (IObject)(object)o, stName, -1);
        // The object is read again by its new guid, and then AddAutoGenProperty replaces it with
        // yet another fresh read.
        o = GH.Resolve<T>(nProj, gd);
        o = CH.AddAutoGenProperty<T>((IObject)(object)o);
      }
      catch { throw; }
      return o;
    }
    public static T AddObjToFolder<T>(int nProj, Guid gdParent, string stName, T o)
    {
      if (!typeof(IObject).IsAssignableFrom(typeof(T)))
        return default(T);

      ISVNode parent = SVDevices(nProj).GetNode(gdParent);
      if (parent == null)
        return default(T);

      T t = default(T);
      try {
        Guid gd = Guid.NewGuid();
        // Unlike CreateObj, this inserts an instance the caller has already built. The instance
        // passed in is not the one returned.
        parent.AddObject(gd, (IObject)(object)o, stName, -1);
        t = GH.Resolve<T>(nProj, gd);
        t = CH.AddAutoGenProperty<T>((IObject)(object)t);
      }
      catch { throw; }
      return t;
    }
    public static ISTImplementationObject CreateSTImplementation()
    {
      // Yields null if the component created for GUID_STIMPLOBJ is not an ISTImplementationObject.
      return GH.CreateInstance<ISTImplementationObject>(GUID_STIMPLOBJ);
    }
  }
}
