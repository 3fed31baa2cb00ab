/*
 * Finds or creates library-manager objects in a project and adds libraries to them, either as
 * placeholder entries or as direct references to installed managed libraries. AssureLibraryManager
 * scans every object of the project for a manager under the given parent and creates one only when
 * the scan finds none; the pool variant uses Guid.Empty as the parent. The public
 * AddLibraryAsPlaceholder overload may change the version in the display name to "*" and then
 * calls the private overload. The private overload prefers a placeholder item; when it cannot
 * create one, it adds the installed library the same way AddManagedLibrary does. On every path,
 * SetLibraryAttributes marks the new item before it is added.
 */
using System;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.LibManObject;
using System.Diagnostics;


namespace PELTELOR.ElreVia.VisualElemRepository.Profiles
{
    static public class LibraryUtils
    {

        /// <summary>
        /// Returns true for the additional, element and main element usages and false for every
        /// other usage type. lib must not be null, but this is only asserted in debug builds.
        /// </summary>
        public static bool LibraryToInsert(SingleLibraryInformation lib)
        {
            Debug.Assert(lib != null);
            return (lib.UsageType == VisuLibraryUsage.AdditionalLibrary || lib.UsageType == VisuLibraryUsage.ElementLibrary || lib.UsageType == VisuLibraryUsage.MainElementLibrary);
        }

        /// <summary>
        /// The pool manager is the one whose parent GUID is Guid.Empty.
        /// </summary>
        static public void AssurePoolLibraryManager(int nProjectHandle, out Guid gdPoolLibMan)
        {
            AssureLibraryManager(nProjectHandle, Guid.Empty, out gdPoolLibMan);
        }


        static public void AssureLibraryManager(int nProjectHandle, Guid gdParent, out Guid gdLibMan)
        {
            // An existing manager is reused, so repeated calls for the same parent do not create
            // duplicates. gdLibMan is assigned on both paths.
            IMetaObjectStub mo = FindLibMan(nProjectHandle, gdParent);
            if (mo != null)
            {
                gdLibMan = mo.ObjectGuid;
                return;
            }
            gdLibMan = CreateLibMan(nProjectHandle, gdParent);
        }


        /// <summary>
        /// Builds a new object from the library manager factory and registers it under gdParentApp
        /// with a fresh GUID and the name "Library Manager". The GUID that AddObject returns
        /// becomes the manager's GUID.
        /// </summary>
        static Guid CreateLibMan(int nProjectHandle, Guid gdParentApp)
        {
            IObjectFactory factory = (IObjectFactory)ComponentManager.Singleton.CreateInstance(Guids.LibManObjectFactory);
            Guid gdNewGuid = Guid.NewGuid();
            return SystemInstances.ObjectMgr.AddObject(nProjectHandle, gdParentApp, gdNewGuid, factory.Create(), "Library Manager", -1);
        }
        
        
        /// <summary>
        /// Linear scan over all objects of the project. Returns the first object whose type
        /// implements ILibManObject and whose parent GUID equals gdParent, or null when nothing
        /// matches. If several managers match, the enumeration order decides which one is returned.
        /// </summary>
        static IMetaObjectStub FindLibMan(int nProjectHandle, Guid gdParent)
        {
            foreach (Guid gd in SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle))
            {
                IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gd);
                if (typeof(ILibManObject).IsAssignableFrom(mos.ObjectType) && mos.ParentObjectGuid == gdParent)
                    return mos;
            }
            return null;
        }


        /// <summary>
        /// Returns true when a placeholder item was added and false when the installed library was
        /// referenced instead. The placeholder path needs lmo to implement ILibManObject3 and the
        /// created item to implement IPlaceholderLibManItem2. Without both, the display name must
        /// match an installed library or the method throws.
        /// </summary>
        static bool AddLibraryAsPlaceholder(ILibManObject lmo, string stPlaceholderName, string stDisplayName, string stOptNamespace)
        {
            if (lmo == null)
                throw new ArgumentNullException("lmo");
            if (stPlaceholderName == null)
                throw new ArgumentNullException("stPlaceholderName");
            if (stDisplayName == null)
                throw new ArgumentNullException("stDisplayName");

            ILibManObject3 lmo3 = lmo as ILibManObject3;
            if (lmo3 != null)
            {
                IPlaceholderLibManItem2 plh = lmo3.CreatePlaceholderLibManItem(stPlaceholderName, stDisplayName, -1L) as IPlaceholderLibManItem2;
                if (plh != null)
                {
                    LibraryUtils.SetLibraryAttributes(plh, true);
                    plh.ResolverGuid = VisuLibraryResolver.Guid;
                    ((IPlaceholderLibManItem)plh).DefaultResolution = stDisplayName;
                    // The namespace is optional; null leaves the item's namespace as created.
                    if (stOptNamespace != null)
                    {
                        ((ILibManItem)plh).Namespace = stOptNamespace;
                    }
                    lmo.Add(plh);
                    return true;
                }
            }

            IManagedLibraryRepository repAsked;
            // Fallback path: the display name must resolve to an installed library, otherwise the
            // method fails with the localized not-available message.
            IManagedLibrary installedLib = Common.ManagedLibraryManager.FindLibrary(stDisplayName, out repAsked);
            if (installedLib == null)
            {
                throw new Exception(string.Format(Strings.LibraryNotAvailable_Pattern, stDisplayName));
            }

            IManagedLibManItem mlmi = (IManagedLibManItem)lmo.CreateManagedLibManItem(installedLib);
            // Items added on this path are always flagged as system libraries, unlike
            // AddManagedLibrary, where the caller decides.
            LibraryUtils.SetLibraryAttributes(mlmi, true);
            lmo.Add(mlmi);
            return false;
        }



        /// <summary>
        /// Adds an installed library by display name as a direct reference and throws if no
        /// repository returns it. A false bSystemLibrary only skips setting the flag; it never
        /// clears it.
        /// </summary>
        static public void AddManagedLibrary(ILibManObject lmo, string stDisplayName, bool bSystemLibrary)
        {
            IManagedLibraryRepository repAsked;
            IManagedLibrary installedLib = Common.ManagedLibraryManager.FindLibrary(stDisplayName, out repAsked);
            if (installedLib == null)
            {
                throw new Exception(string.Format(Strings.LibraryNotAvailable_Pattern, stDisplayName));
            }

            IManagedLibManItem mlmi = (IManagedLibManItem)lmo.CreateManagedLibManItem(installedLib);
            LibraryUtils.SetLibraryAttributes(mlmi, bSystemLibrary);
            lmo.Add(mlmi);
        }


        /// <summary>
        /// Applies only the attribute interfaces the item supports. Symbols are not published in
        /// the container, and the item stays visible when referenced as a dependency. The system
        /// flag is only ever set to true here.
        /// </summary>
        static void SetLibraryAttributes(ILibManItem lmi, bool bSystemLibrary)
        {
            IExtendedLibManItemAttributes liattr = lmi as IExtendedLibManItemAttributes;
            IExtendedLibManItemAttributes2 liattr2 = lmi as IExtendedLibManItemAttributes2;
            if (liattr != null)
            {
                liattr.PublishSymbolsInContainer = false;
                liattr.HideWhenReferencedAsDependency = false;
            }
            if (liattr2 != null)
            {
                if (bSystemLibrary)
                    liattr2.SystemLibrary = true;
            }
        }

       
        internal static string BuildLibraryDisplayName(string title, string version, string company)
        {
            return String.Format("{0}, {1} ({2})", title, version, company);
        }

        // placeholder resolution will be merged with latest version if available in local library database and flag newestVersionAsDefault is true.
        public static bool AddLibraryAsPlaceholder(ILibManObject lmo, SingleLibraryInformation libInfo, bool newestVersionAsDefault)
        {
            if (lmo == null)
                throw new ArgumentNullException("lmo");
            if (libInfo == null)
                throw new ArgumentNullException("libInfo");

            string stDisplayName = libInfo.DisplayName;
            string stTitle, stVersion, stVendor;
            if (newestVersionAsDefault
                && Common.LibraryLoader3 != null 
                && Common.LibraryLoader3.ParseDisplayName(stDisplayName, out stTitle, out stVersion, out stVendor))
            {
                stDisplayName = BuildLibraryDisplayName(stTitle, "*", stVendor);
            }
            // The placeholder name and namespace pass through unchanged; only the display name may
            // have been rewritten.
            return AddLibraryAsPlaceholder(lmo, libInfo.PlaceholderName, stDisplayName, libInfo.Namespace);
        }

    }
}
