/*
 * Static helpers over the engine's object manager, used by the composer and OH code to find, read,
 * create and name project objects. Most lookups take a project handle plus an object guid. Resolve
 * and ResolveW return default(T) when the object is missing or of another type, so callers check
 * for null rather than catching. EnumChildrenOfType and EnumAllOfType check each object's stub
 * type before they load it, and they yield lazily, so they do no work until enumerated. A single
 * MD5 instance is created on first use and shared by the hashing helpers.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Composer;
using System.Security.Cryptography;

namespace ApplicationComposerDeviceDiagnosis
{
  public static class GH
  {
    public static readonly Guid GUID_TOPLEVELEDITOR = new Guid(@"{3BFE57EC-4FFD-4618-83CB-CAA14B6C6FED}");

    static MD5 s_MD5Hasher = null;
    public static MD5 MD5Hasher
    {
      get
      {
        if (s_MD5Hasher == null)
          s_MD5Hasher = MD5.Create();
        return s_MD5Hasher;
      }
    }
    public static int PrimaryProjectHandle
    {
      get
      {
        // Returns -1 when no primary project is open.
        IProject prj = SystemInstances.Engine.Projects.PrimaryProject;
        if (prj == null)
          return -1;
        return prj.Handle;
      }
    }
    public static int? TryToParseInt(string stText)
    {
      try {
        // "42" gives 42, while "abc" (FormatException) and "99999999999" (OverflowException) give
        // null. A null string raises ArgumentNullException, which is not caught.
        int n = int.Parse(stText);
        return n;
      }
      catch (FormatException ) {
      }
      catch (OverflowException ) {
      }
      return null;
    }
    public static byte[] BytesFromInt(params int[] integers)
    {
      // With no arguments, the one-byte seed array is returned unhashed.
      byte[] bytes = new byte[1];
      foreach (int i in integers) {
        // Each int is split into its four bytes, lowest first, so 0x01020304 gives {04,03,02,01}.
        // The running result is then rehashed together with them, which chains the ints in order
        // into one 16-byte MD5 value.
        byte[] bs = new byte[] { (byte)((i & 0x000000ff)), (byte)((i & 0x0000ff00) >> 8), (byte)((i & 0x00ff0000) >> 16), (byte)((i & 0xff000000) >> 24), };
        bytes = CombinedHash(bytes, bs);
      }
      return bytes;
    }
    public static byte[] CombinedHash(params IEnumerable<byte>[] lists)
    {
      // The lists are joined in argument order into one array before hashing, so swapping
      // arguments changes the hash.
      return MD5Hasher.ComputeHash(Fun.ToArr<byte>(Fun.Join<byte>(lists)));
    }
    public static void RemoveObject(int nProj, Guid gd)
    {
      SystemInstances.ObjectMgr.RemoveObject(nProj, gd);
    }
    public static T Resolve<T>(int nProj, Guid gd)
    {
      // Read access. ResolveW below is the same except that it asks the manager for the object to
      // modify.
      IMetaObject meta = SystemInstances.ObjectMgr.GetObjectToRead(nProj, gd);
      if (meta == null)
        return default(T);
      if (!(meta.Object is T))
        return default(T);
      return (T)(object)(meta.Object);
    }
    public static T ResolveW<T>(int nProj, Guid gd)
    {
      IMetaObject meta = SystemInstances.ObjectMgr.GetObjectToModify(nProj, gd);
      if (meta == null)
        return default(T);
      if (!(meta.Object is T))
        return default(T);
      return (T)(object)(meta.Object);
    }
    public static void Commit(IObject o)
    {
      SystemInstances.ObjectMgr.SetObject(o.MetaObject, true, null);
    }
    public static bool StrEqIC(string str1, string str2)
    {
      return String.Compare(str1, str2, StringComparison.InvariantCultureIgnoreCase) == 0;
    }
    public static IEnumerable<IModuleInstance> FilterForDeviceDiagnosis(IEnumerable<IModuleInstance> instances)
    {
      return Fun.Filter<IModuleInstance>(IsDDGInstance, instances);
    }
    public static bool IsDDGInstance(IModuleInstance mi)
    {
      DPath path = new DPath(mi.ModulePath, '.');
      // Only the last dot-separated part of the module path counts, compared case-insensitively:
      // "Lib.Sub.devicediagnosis" matches, "DeviceDiagnosis.Lib" does not.
      return StrEqIC(path.Components[path.NumComponents - 1], "DeviceDiagnosis");
    }
    public static IObjectManager13 OM
    {
      get
      {
        // Null if the object manager does not implement IObjectManager13. EnumChildrenOfType,
        // EnumAllOfType and MakeNameUnique depend on it.
        return SystemInstances.ObjectMgr as IObjectManager13;
      }
    }
    public static IDeviceObject FindToplevelDeviceOfObject(IObject o)
    {
      int nProj = o.MetaObject.ProjectHandle;
      // An object counts as top-level only if it is a device and has no parent. The search returns
      // the root ancestor when that root is a device, and null when the root is not a device.
      if ((o is IDeviceObject) && o.MetaObject.ParentObjectGuid == Guid.Empty)
        return o as IDeviceObject;
      // search parent:
      Guid gdParent = o.MetaObject.ParentObjectGuid;
      while (gdParent != Guid.Empty) {
        IObject parent = Resolve<IObject>(nProj, gdParent);
        if ((parent is IDeviceObject) && parent.MetaObject.ParentObjectGuid == Guid.Empty)
          return parent as IDeviceObject;
        gdParent = parent.MetaObject.ParentObjectGuid;
      }
      return null;
    }
    public static IEnumerable<T> EnumChildrenOfType<T>(int nProj, Guid gd)
    {
      IObject o = Resolve<IObject>(nProj, gd);
      if (o == null) {
        // An unresolvable guid yields an empty sequence instead of null.
        return new List<T>();
      }
      return EnumChildrenOfType<T>(o);
    }
    public static IEnumerable<T> EnumChildrenOfType<T>(IObject o)
    {
      int nProj = o.MetaObject.ProjectHandle;
      foreach (Guid gd in o.MetaObject.SubObjectGuids) {
        IMetaObjectStub stub = OM.GetMetaObjectStub(nProj, gd);
        // The stub's type is checked first, so only children assignable to T are fully read.
        // Results follow SubObjectGuids order.
        if (typeof(T).IsAssignableFrom(stub.ObjectType)) {
          T t = Resolve<T>(nProj, gd);
          yield return t;
        }
      }
    }
    public static IEnumerable<T> EnumAllOfType<T>(int nProj)
    {
      foreach (Guid gd in OM.GetAllObjects(nProj)) {
        IMetaObjectStub stub = OM.GetMetaObjectStub(nProj, gd);
        if (typeof(T).IsAssignableFrom(stub.ObjectType)) {
          T t = Resolve<T>(nProj, gd);
          yield return t;
        }
      }
    }
    public static T CreateInstance<T>(Guid gd)
    {
      object o = ComponentManager.Singleton.CreateInstance(gd);
      if (!(o is T))
        return default(T);
      return (T)o;
    }
    public static string MakeNameUnique(int nProj, Guid gdParent, string stName)
    {
      IMetaObject meta = OM.GetObjectToRead(nProj, gdParent);
      if (meta == null)
        return stName;
      // Takes the names of every existing child of the parent.
      IList<string> names = new List<string>(Fun.Map<Guid, string>((Guid gd) => OM.GetObjectToRead(nProj, gd).Name, meta.SubObjectGuids));
      return UniqueName(stName, names);
    }
    public static string UniqueName(string stName, IList<string> names)
    {
      int n = 1;
      string stOrg = stName;
      // The match is case-sensitive, and the suffix is always added to the original name: "Foo"
      // among {"Foo","Foo_1"} becomes "Foo_2".
      while (names.Contains(stName)) {
        stName = stOrg + "_" + n;
        n++;
      }
      return stName;
    }
    /// <summary>
    /// A device package (an object that holds a device's visualization): the name and guid of the
    /// first visualization in it, null where it holds none.
    /// </summary>
    public static Tuple<string, Guid> GetDevicePackage(int nProj, Guid gdPackage)
    {
      IObject o = Resolve<IObject>(nProj, gdPackage);
      if (o == null)
        return null;
      // Only the first visualization child, in SubObjectGuids order, is used. The loop returns on
      // its first pass.
      foreach (PELTELOR.ElreVia.VisualObject.IVisualObject vo in EnumChildrenOfType<PELTELOR.ElreVia.VisualObject.IVisualObject>(o))
        return Tuple.Create(vo.MetaObject.Name, vo.MetaObject.ObjectGuid);
      return null;
    }
    public static IProject GetProjectFromHandle(int nProj)
    {
      return Fun.Find<IProject>((IProject prj) => prj.Handle == nProj, SystemInstances.Engine.Projects.Projects);
    }
    public static T GetSystemInstance<T>()
    {
      IInstanceFactory factory = ComponentManager.Singleton.InstanceFactory;
      // The instance is looked up by the full name of T. The cast throws if the registered
      // instance is of another type.
      return (T)(object)(factory.GetSystemInstance(typeof(T).FullName));
    }
  }
}
