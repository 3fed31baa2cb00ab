/*
 * Static helpers for library-manager objects. They enforce placement rules that allow at most one
 * such object at the project root or under an application. They also normalise names and paths,
 * parse display names and versions, and resolve placeholder libraries. Several services are looked
 * up lazily through the component manager and kept in static fields without locking, and the
 * resolver cache and the mapping-provider flag keep negative results too. Placeholder resolution
 * first consults a LibraryResolutionContext cache, then asks the library loader, and writes the
 * loader's answer back into that context.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using PELTELOR.ElreVia.Compression.Checksums;
using __CC = PELTELOR.ElreVia.Core.Components;
using __DO = PELTELOR.ElreVia.Core.Device;
using __LM = PELTELOR.ElreVia.Core.LanguageModel;
using __OB = PELTELOR.ElreVia.Core.Objects;
using __SI = PELTELOR.ElreVia.Core.SystemInstances;
using _DO = PELTELOR.ElreVia.DeviceObject;
using _PL = PELTELOR.ElreVia.PlcLogicObject;
using _AO = PELTELOR.ElreVia.ApplicationObject;
using _UT = PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.LibManObject
{
  internal abstract class Common
  {
    public static bool AcceptsChildObject(Type childObjectType)
    {
      return false;
    }

    public static bool AcceptsParentObject(int nProjectHandle, __OB.IObject parentObject)
    {
      // A null parent stands for the project root, which GetLibManObjectCount matches through
      // Guid.Empty. The object is accepted only where no library-manager object exists yet under
      // that parent.
      return (parentObject == null || parentObject is _AO.IApplicationObject) && GetLibManObjectCount(nProjectHandle, (parentObject != null) ? parentObject.MetaObject.ObjectGuid : Guid.Empty) == 0;
    }

    /// <summary>
    /// Counts objects whose direct parent is the given GUID and whose type implements
    /// ILibManObject, by scanning every object in the project.
    /// </summary>
    private static int GetLibManObjectCount(int nProjectHandle, Guid parentObjectGuid)
    {
      int count = 0;
      Guid[] allObjects = __SI.ObjectMgr.GetAllObjects(nProjectHandle);
      Debug.Assert(!(allObjects == null));
      foreach (Guid guid in allObjects)
      {
        __OB.IMetaObjectStub metaObjectStub = __SI.ObjectMgr.GetMetaObjectStub(nProjectHandle, guid);
        Debug.Assert(!(metaObjectStub == null));
        if (metaObjectStub.ParentObjectGuid == parentObjectGuid && typeof(ILibManObject).IsAssignableFrom(metaObjectStub.ObjectType))
          ++count;
      }
      return count;
    }

    public static int CheckRelationships(int nProjectHandle, __OB.IObject parentObject, __OB.IObject[] childObjects)
    {
      // Returns -1 for a parent of any other type. Returns 0 when the parent has no children and
      // exactly one library-manager object, and 1 otherwise. Unlike AcceptsParentObject, this
      // check also lets PLC logic parents through.
      if (parentObject == null || parentObject is _PL.IPlcLogicObject || parentObject is _AO.IApplicationObject)
      {
        if ((childObjects == null || childObjects.Length == 0) && GetLibManObjectCount(nProjectHandle, (parentObject != null) ? parentObject.MetaObject.ObjectGuid : Guid.Empty) == 1)
          return 0;
        return 1;
      }
      return -1;
    }

    public static string GetDefaultNamespace(IManagedLibrary manlib)
    {
      string namespaceName = MakeValidIdentifier(manlib.DefaultNamespace);
      string title = MakeValidIdentifier(manlib.Title);
      string result;
      // Example: a null DefaultNamespace and the title "My Lib 2" give "My_Lib_2". An empty
      // cleaned namespace also falls through to the title.
      if (namespaceName != null && namespaceName.Length > 0)
        result = namespaceName;
      else if (title != null)
        result = title;
      else
        result = string.Empty;
      return result;
    }

    /// <summary>
    /// Replaces each character that is not a Unicode letter or digit with an underscore, and
    /// prefixes an underscore when the result starts with a digit, so "3D-Lib" becomes "_3D_Lib".
    /// Null stays null and an empty string stays empty.
    /// </summary>
    public static string MakeValidIdentifier(string st)
    {
      if (st == null)
        return null;
      _UT.LStringBuilder stringBuilder = new _UT.LStringBuilder();
      foreach (char c in st)
      {
        if (char.IsLetterOrDigit(c))
          stringBuilder.Append(c);
        else
          stringBuilder.Append('_');
      }
      if (stringBuilder.Length > 0 && char.IsDigit(stringBuilder[0]))
        stringBuilder.Insert(0, "_");
      return stringBuilder.ToString();
    }

    /// <summary>
    /// Ids come from a CRC-32 of a fresh GUID, so they are random rather than sequential, and as
    /// 32-bit checksums two calls can produce the same id.
    /// </summary>
    public static long CreateItemId()
    {
      Crc32 crc32 = new Crc32();
      crc32.Update(Guid.NewGuid().ToByteArray());
      return crc32.Value;
    }

    public static LibraryLoader LibraryLoader
    {
      get
      {
        // Registered under the interface's full name, cast to the concrete LibraryLoader class,
        // and cached after the first lookup.
        if (s_libraryLoader == null)
          s_libraryLoader = (LibraryLoader) __CC.ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof (ILibraryLoader).FullName);
        Debug.Assert(!(s_libraryLoader == null));
        return s_libraryLoader;
      }
    }

    /// <summary>
    /// Expects "Title, version (Company)": the title runs to the first comma, the version text to
    /// the next '(' and the company to the next ')'. Example: "Util, 3.5.* (Vendor)" gives "Util",
    /// NewestVersion(3, 5) and "Vendor", because Parse trims the spaces around the version.
    /// </summary>
    public static bool ParseDisplayName(string stDisplayName, out string stTitle, out AbstractVersion version, out string stCompany)
    {
      Debug.Assert(!(stDisplayName == null));
      int index = 0;
      _UT.LStringBuilder titleBuilder = new _UT.LStringBuilder();
      _UT.LStringBuilder versionBuilder = new _UT.LStringBuilder();
      _UT.LStringBuilder companyBuilder = new _UT.LStringBuilder();
      while (index < stDisplayName.Length && stDisplayName[index] != ',')
        titleBuilder.Append(stDisplayName[index++]);
      // Each skip may step past the end when a separator is missing. The later loops then read
      // nothing, which leaves an empty version that Parse rejects.
      ++index;
      while (index < stDisplayName.Length && stDisplayName[index] != '(')
        versionBuilder.Append(stDisplayName[index++]);
      ++index;
      while (index < stDisplayName.Length && stDisplayName[index] != ')')
        companyBuilder.Append(stDisplayName[index++]);
      try
      {
        stTitle = titleBuilder.ToString();
        version = AbstractVersion.Parse(versionBuilder.ToString());
        stCompany = companyBuilder.ToString();
        // Returns true only when the title has non-blank text. Any parse failure resets all three
        // outputs to null and returns false.
        return stTitle.Trim().Length > 0;
      }
      catch
      {
        stTitle = null;
        version = null;
        stCompany = null;
        return false;
      }
    }

    /// <summary>
    /// Splits on both separators, drops ".", collapses "x/.." pairs, lowercases the other segments
    /// where file names ignore case (Windows) and joins with the system's separator, e.g. "C:/Libs/./A/../B.lib"
    /// gives "c:\libs\b.lib" on Windows, "/Libs/./A/../B.lib" gives "/Libs/B.lib" here. Empty segments from
    /// doubled separators are kept.
    /// </summary>
    public static string CanonicalizePath(string stPath)
    {
      if (stPath == null)
        return null;
      _UT.LList<string> segments = new _UT.LList<string>(stPath.Split(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar));
      // After a ".." pair is removed, the index drops by two so that the loop's increment resumes
      // at the segment that followed the pair. For example, "a/b/../../c" collapses step by step
      // to "c". A leading "..", or one directly after another "..", is kept.
      for (int index = 0; index < segments.Count; ++index)
      {
        if (segments[index] == ".")
        {
          segments.RemoveAt(index);
          --index;
        }
        else if (segments[index] == ".." && index > 0 && segments[index - 1] != "..")
        {
          segments.RemoveAt(index);
          segments.RemoveAt(index - 1);
          index -= 2;
        }
        else if (Path.DirectorySeparatorChar == '\\')
          segments[index] = segments[index].ToLowerInvariant();
      }
      return string.Join(Path.DirectorySeparatorChar.ToString(), segments.ToArray());
    }

    internal static object GetResolver(Guid resolverGuid)
    {
      object cachedResolver;
      // Failed creations are cached as null too, so a resolver GUID that cannot be instantiated is
      // not retried and keeps returning null.
      if (s_resolvers.TryGetValue(resolverGuid, out cachedResolver))
        return cachedResolver;
      object resolver;
      try
      {
        resolver = __CC.ComponentManager.Singleton.CreateInstance(resolverGuid);
      }
      catch
      {
        resolver = null;
      }
      s_resolvers[resolverGuid] = resolver;
      return resolver;
    }

    public static string ResolvePlaceholderLibrary(ILibraryResolutionContext ctx, int nRootLibManProjectHandle, Guid rootLibManObjectGuid, string stPlaceholderName, string stDefaultResolution, bool bConsiderRedirection, Guid resolverGuid, out string stResolutionInfo, out bool bHasBeenRedirected)
    {
      string effectiveResolution;
      // Only the concrete LibraryResolutionContext caches results, keyed by the full argument set.
      // Other context implementations, or null, always go to the loader.
      if (ctx is LibraryResolutionContext && ((LibraryResolutionContext) ctx).GetResolvePlaceholderLibraryResult(nRootLibManProjectHandle, rootLibManObjectGuid, stPlaceholderName, stDefaultResolution, bConsiderRedirection, resolverGuid, out effectiveResolution, out stResolutionInfo, out bHasBeenRedirected))
        return effectiveResolution;
      // The loader resolves relative to the root object's parent. Guid.Empty is passed when that
      // object does not exist or sits at the project root.
      Guid containerGuid = Guid.Empty;
      if (__SI.ObjectMgr.ExistsObject(nRootLibManProjectHandle, rootLibManObjectGuid))
      {
        __OB.IMetaObjectStub metaObjectStub = __SI.ObjectMgr.GetMetaObjectStub(nRootLibManProjectHandle, rootLibManObjectGuid);
        if (metaObjectStub.ParentObjectGuid != Guid.Empty)
          containerGuid = metaObjectStub.ParentObjectGuid;
      }
      try
      {
        string stManLibPath = LibraryLoader.ResolvePlaceholderLibrary(nRootLibManProjectHandle, containerGuid, stPlaceholderName, stDefaultResolution, bConsiderRedirection, resolverGuid, out stResolutionInfo, out bHasBeenRedirected);
        if (ctx is LibraryResolutionContext)
          ((LibraryResolutionContext) ctx).PutResolvePlaceholderLibraryResult(nRootLibManProjectHandle, rootLibManObjectGuid, stPlaceholderName, stDefaultResolution, bConsiderRedirection, resolverGuid, stManLibPath, stResolutionInfo, bHasBeenRedirected);
        return stManLibPath;
      }
      catch
      {
        // Any loader exception is swallowed and reported as an unresolved placeholder with unknown
        // info. Such failures are not stored in the context, so the next call asks the loader
        // again.
        bHasBeenRedirected = false;
        stResolutionInfo = Strings.ResolutionInfoUnknown;
        return null;
      }
    }

    internal static __OB.IMetaObjectStub GetParentDeviceObject(int nProjectHandle, Guid objectGuid)
    {
      // The walk starts with the given object itself, so a device object returns its own stub.
      // Null comes back once the root is reached without a match.
      while (objectGuid != Guid.Empty)
      {
        __OB.IMetaObjectStub metaObjectStub = __SI.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);
        Debug.Assert(!(metaObjectStub == null));
        if (typeof (_DO.IDeviceObject).IsAssignableFrom(metaObjectStub.ObjectType))
          return metaObjectStub;
        objectGuid = metaObjectStub.ParentObjectGuid;
      }
      return null;
    }

    internal static __OB.IMetaObjectStub GetParentApplicationObject(int nProjectHandle, Guid objectGuid)
    {
      while (objectGuid != Guid.Empty)
      {
        __OB.IMetaObjectStub metaObjectStub = __SI.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);
        Debug.Assert(!(metaObjectStub == null));
        if (typeof (_AO.IApplicationObject).IsAssignableFrom(metaObjectStub.ObjectType))
          return metaObjectStub;
        objectGuid = metaObjectStub.ParentObjectGuid;
      }
      return null;
    }

    internal static __DO.IDeviceIdentification GetDeviceIdentification(__OB.IMetaObjectStub mos)
    {
      if (mos == null)
        return null;
      // A device property on the stub answers without loading the object; otherwise the object is
      // read in full.
      foreach (__OB.IObjectProperty prop in mos.Properties)
      {
        if (prop is _DO.IDeviceProperty)
          return ((_DO.IDeviceProperty) prop).DeviceIdentification;
      }
      __OB.IMetaObject objectToRead = __SI.ObjectMgr.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid);
      // IDeviceObject5 is tested first, so objects implementing it report the identification
      // without simulation rather than the plain one.
      if (objectToRead.Object is _DO.IDeviceObject5)
        return ((_DO.IDeviceObject5) objectToRead.Object).DeviceIdentificationNoSimulation;
      if (objectToRead.Object is _DO.IDeviceObject)
        return ((_DO.IDeviceObject) objectToRead.Object).DeviceIdentification;
      return null;
    }

    internal static __LM.ICompilerVersionManager CompilerVersionManager
    {
      get
      {
        // Looked up again on each access rather than cached.
        return (__LM.ICompilerVersionManager) __CC.ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof (__LM.ICompilerVersionManager).FullName);
      }
    }

    internal static bool TreatManagedLibManItemsAsPlaceholders
    {
      get
      {
        return ExistsAnyLibraryMappingProvider && CompilerVersionManager.CompilerVersionToUse() >= V3320;
      }
    }

    private static bool ExistsAnyLibraryMappingProvider
    {
      get
      {
        if (!s_nbExistsAnyLibraryMappingProvider.HasValue)
        {
          // Set to false before scanning and to true on the first plug-in type found. It is
          // computed once per process, so providers registered later are not seen.
          s_nbExistsAnyLibraryMappingProvider = false;
          foreach (Guid typesFast in __CC.ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof (ILibraryMappingProvider).FullName, (__CC.VersionConstraint) null))
          {
            s_nbExistsAnyLibraryMappingProvider = true;
            break;
          }
        }
        return s_nbExistsAnyLibraryMappingProvider.Value;
      }
    }

    internal static IManagedLibraryManager ManagedLibraryMgr
    {
      get
      {
        // Created on first use through the component manager from the GUID below, then reused.
        if (s_managedLibraryMgr == null)
          s_managedLibraryMgr = (IManagedLibraryManager) __CC.ComponentManager.Singleton.CreateInstance(GUID_MANAGEDLIBRARYMANAGER);
        return s_managedLibraryMgr;
      }
    }

    internal static InterprocessReliableRepositoryEvents InterprocessReliableRepositoryEvents
    {
      get
      {
        if (s_interprocessReliableRepositoryEvents == null)
          s_interprocessReliableRepositoryEvents = new InterprocessReliableRepositoryEvents();
        return s_interprocessReliableRepositoryEvents;
      }
    }

    internal static DongleWatcher DongleWatcher
    {
      get
      {
        if (s_dongleWatcher == null)
          s_dongleWatcher = new DongleWatcher();
        return s_dongleWatcher;
      }
    }

    /// <summary>
    /// The class is abstract with a protected constructor, so it cannot be instantiated directly.
    /// </summary>
    protected Common()
    {
    }

    public static readonly Guid GUID_PROJECTINFOOBJECT = new Guid("{11C0FC3A-9BCF-4dd8-AC38-EFB93363E521}");
    private static readonly Guid GUID_MANAGEDLIBRARYMANAGER = new Guid("{2846AD45-4AB1-4511-8FB7-FA0376C588D6}");
    /// <summary>
    /// Compiler version thresholds; V3320 gates TreatManagedLibManItemsAsPlaceholders.
    /// </summary>
    internal static readonly Version V3320 = new Version(3, 3, 2, 0);
    internal static readonly Version V3410 = new Version(3, 4, 1, 0);
    private static LibraryLoader s_libraryLoader;
    private static IManagedLibraryManager s_managedLibraryMgr;
    private static InterprocessReliableRepositoryEvents s_interprocessReliableRepositoryEvents;
    private static DongleWatcher s_dongleWatcher;
    /// <summary>
    /// Maps resolver GUIDs to created instances, including null for failed creations. All callers
    /// share it without locking.
    /// </summary>
    private static _UT.LDictionary<Guid, object> s_resolvers = new _UT.LDictionary<Guid, object>();
    /// <summary>
    /// Null until the provider scan runs, then holds the cached answer.
    /// </summary>
    private static bool? s_nbExistsAnyLibraryMappingProvider;
  }
}
