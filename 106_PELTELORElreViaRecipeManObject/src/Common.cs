/*
 * Static helpers that recipe manager and recipe definition objects use to decide where they may
 * sit in the project tree, to climb that tree to applications and devices, and to make sure the
 * recipe management library is referenced. Placement checks combine a feature setting, which
 * applies only to new objects, with the owning device's target settings and with the parent's type
 * and the recipe managers it already holds. Tree walks read ObjectMgr meta-object stubs by project
 * handle and guid and follow ParentObjectGuid until a matching type or the root is reached.
 * Library insertion resolves a display name, from the resolver or an OEM override, and compares it
 * by title and company with the libraries already referenced. It loads the library only when no
 * version of it is present, as a placeholder where the compiler version allows and otherwise as a
 * system library.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Collections.Generic;
using System.Reflection;

//ElreVia.Core
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.RepositoryElementsResolver;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.ApplicationObject;

//ElreVia.Utilities
using PELTELOR.ElreVia.Utilities;

//ElreVia.Controls
using PELTELOR.ElreVia.Controls;

//ElreVia.ApplicationObject
using PELTELOR.ElreVia.ApplicationObject;

//ElreVia.LibManObject
using PELTELOR.ElreVia.LibManObject;

// ElreVia.RepositoryElementsResolver

//ElreVia.DeviceObject
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.RecipeManObject
{
    /// <summary>
    /// Access to recipe man objects without reference to the recipe man component itself. 
    /// </summary>
    public abstract class Common
    {
        /// <summary>
        /// Placeholder name handed to LoadPlaceholderLibrary by TryToInsertRecipeManagementLibrary,
        /// alongside the default display name.
        /// </summary>
        public const string RecipeManagementPlaceholder = "RecipeManagement";

        /// <summary>
        /// Returns 0 when the relationship holds and -1 otherwise; a null parent also gives -1.
        /// </summary>
        public static int CheckRelationShipRecipeMan(IObject parentObject, IObject[] childObjects)
        {
            if (parentObject != null)
            {
                // The count must be exactly 1 here, while AcceptsParentObjectRecipeMan demands 0
                // before insertion, so one recipe manager per application is the rule. The
                // interface test goes by the interface's full name string.
                if (!ReflectionHelper.CheckImplementsInterface(parentObject, typeof(IApplicationObject).FullName) || GetRecipeManCount(parentObject) != 1)
                {
                    return -1;
                }
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// Returns 0 only when the parent implements IRecipeManObject by full type name, else -1;
        /// null parent gives -1.
        /// </summary>
        public static int CheckRelationShipRecipeDefinition(IObject parentObject, IObject[] childObjects)
        {
            if (parentObject != null)
            {
                if (!ReflectionHelper.CheckImplementsInterface(parentObject, typeof(IRecipeManObject).FullName))
                {
                    return -1;
                }
                return 0;
            }
            return -1;
        }

        public static bool IsValidIdentifier(string st)
        {
            // The four true flags are passed straight to the language model's scanner factory.
            IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(st, true, true, true, true);
            System.Diagnostics.Debug.Assert(!(scanner == null));
            IToken token;
            // A positive match count from the scanner is taken as st being an identifier.
            return scanner.Match(TokenType.Identifier, true, out token) > 0;
        }

        /// <summary>
        /// Checks run from cheapest to costliest and stop at the first failure: null parent,
        /// feature setting, device support, then parent type and count.
        /// </summary>
        public static bool AcceptsParentObjectRecipeMan(IObject parentObject, bool bObjectIsAlreadyExisting)
        {
            if (parentObject == null)
            {
                return false;
            }
            // The feature setting only blocks creating new objects; an already existing object
            // skips it, so it is still accepted under the same parent.
            if (!bObjectIsAlreadyExisting && !Common.SupportsRecipeManager)
            {
                return false;
            }
            if (!Common.SupportsRecipeManagerByDevice(parentObject.MetaObject))
            {
                return false;
            }
            // Zero existing recipe managers are required, so a second recipe manager is refused
            // under the same application.
            return typeof(IApplicationObject).IsAssignableFrom(parentObject.GetType()) && Common.GetRecipeManCount(parentObject) == 0;
        }

        public static bool AcceptsParentObjectRecipeDef(IObject parentObject, bool bObjectIsAlreadyExisting)
        {
            if (parentObject == null)
            {
                return false;
            }
            if (!bObjectIsAlreadyExisting && !Common.SupportsRecipeManager)
            {
                return false;
            }
            if (!Common.SupportsRecipeManagerByDevice(parentObject.MetaObject))
            {
                return false;
            }
            // Unlike the recipe manager, a recipe definition has no count limit under its recipe
            // manager.
            return typeof(IRecipeManObject).IsAssignableFrom(parentObject.GetType());
        }

        private static bool SupportsRecipeManager
        {
            get
            {
                // When no feature settings manager is registered, recipe managers are allowed by
                // default.
                if (!ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IFeatureSettingsManager).FullName))
                {
                    return true;
                }
                IFeatureSettingsManager featureSettingsManager = (IFeatureSettingsManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IFeatureSettingsManager).FullName);
                // The setting defaults to true when the manager has no value for it.
                return featureSettingsManager.GetFeatureSettingValue("create-object", "recipe-manager", true);
            }
        }

        /// <summary>
        /// Returns the nearest strict ancestor whose object type is assignable to typeToFind, or
        /// null if the root is reached. The start object itself is never tested. Example: recipe
        /// manager under an application under a device: the loop skips the application and returns
        /// the device stub.
        /// </summary>
        private static IMetaObjectStub FindOwningObject(int nProjectHandle, Guid guidObjectChild, Type typeToFind)
        {
            IMetaObjectStub metaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guidObjectChild);
            IMetaObjectStub result = null;
            while (metaObjectStub.ParentObjectGuid != Guid.Empty)
            {
                metaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, metaObjectStub.ParentObjectGuid);
                System.Diagnostics.Debug.Assert(!(metaObjectStub == null));
                if (typeToFind.IsAssignableFrom(metaObjectStub.ObjectType))
                {
                    result = metaObjectStub;
                    break;
                }
            }
            return result;
        }

        public static IMetaObjectStub GetOwningDevice(int nProjectHandle, Guid guidObject)
        {
            return FindOwningObject(nProjectHandle, guidObject, typeof(IDeviceObject));
        }

        /// <summary>
        /// Devices without target settings support, or objects with no owning device at all, fall
        /// back to permitting recipe management.
        /// </summary>
        public static bool SupportsRecipeManagerByDevice(IMetaObject mo)
        {
            IMetaObjectStub owningDevice = Common.GetOwningDevice(mo.ProjectHandle, mo.ObjectGuid);
            if (owningDevice != null)
            {
                Targetsettings targetsettings = new Targetsettings(owningDevice);
                return targetsettings.SupportedByPlc;
            }
            return true;
        }

        /// <summary>
        /// Counts only direct sub-objects, not deeper descendants, whose stub type is assignable to
        /// IRecipeManObject.
        /// </summary>
        public static int GetRecipeManCount(IObject parentObject)
        {
            System.Diagnostics.Debug.Assert(parentObject != null && parentObject.MetaObject != null);
            int nCount = 0;
            Guid[] subObjectGuids = parentObject.MetaObject.SubObjectGuids;
            for (int i = 0; i < subObjectGuids.Length; i++)
            {
                Guid objectGuid = subObjectGuids[i];
                IMetaObjectStub metaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(parentObject.MetaObject.ProjectHandle, objectGuid);
                if (typeof(IRecipeManObject).IsAssignableFrom(metaObjectStub.ObjectType))
                {
                    nCount++;
                }
            }
            return nCount;
        }

        /// <summary>
        /// Throws when the recipe manager is null or has no parent; returns null when no device
        /// lies above it.
        /// </summary>
        public static IDeviceObject GetParentDevice(IRecipeManObject parent)
        {
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }
            if (parent.MetaObject == null || parent.MetaObject.ParentObjectGuid == Guid.Empty)
            {
                throw new ArgumentException("Invalid location of recipe manager", "parent");
            }
            // The search starts at the parent guid, so the recipe manager's own type is not
            // considered.
            Guid parentObjectOfType = Common.GetParentObjectOfType(parent.MetaObject.ProjectHandle, parent.MetaObject.ParentObjectGuid, typeof(IDeviceObject));
            if (parentObjectOfType == Guid.Empty)
            {
                return null;
            }
            // The device object is fetched read-only.
            IMetaObject @object = SystemInstances.ObjectMgr.GetObjectToRead(parent.MetaObject.ProjectHandle, parentObjectOfType);
            return (IDeviceObject)@object.Object;
        }

        /// <summary>
        /// Unlike FindOwningObject, the starting object itself counts, so an application guid
        /// returns itself.
        /// </summary>
        public static Guid GetApplicationGuid(int nProjectHandle, Guid guidObject)
        {
            return Common.GetParentObjectOfType(nProjectHandle, guidObject, typeof(IApplicationObject));
        }

        /// <summary>
        /// Climbs from gdObject through its parents and returns the first guid whose type is
        /// assignable to t, or Guid.Empty once a parentless object fails the test.
        /// </summary>
        private static Guid GetParentObjectOfType(int nProjectHandle, Guid gdObject, Type t)
        {
            IMetaObjectStub metaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdObject);
            while (!t.IsAssignableFrom(metaObjectStub.ObjectType))
            {
                if (metaObjectStub.ParentObjectGuid == Guid.Empty)
                {
                    return Guid.Empty;
                }
                metaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(metaObjectStub.ProjectHandle, metaObjectStub.ParentObjectGuid);
            }
            return metaObjectStub.ObjectGuid;
        }

        /// <summary>
        /// Returns true when no exception was raised; that does not mean a library was added, since
        /// an existing version suppresses loading.
        /// </summary>
        public static bool TryToInsertRecipeLibrary(int nProjectHandle, Guid objectGuid)
        {
            try
            {
                ILibraryLoader libraryLoader = (ILibraryLoader)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ILibraryLoader).FullName);
                ILibraryLoader3 libraryLoader2 = libraryLoader as ILibraryLoader3;
                // Resolver default first; an OEM customization value under
                // RecipeManager/LibraryNameWithVersion overrides it when the engine exposes
                // IEngine3.
                string oemCustomizationValue = Common.DefaultRecipeManLibrary;
                IEngine3 engine = SystemInstances.Engine as IEngine3;
                if (engine != null)
                {
                    IOEMCustomization oEMCustomization = engine.OEMCustomization;
                    if (oEMCustomization.HasValue("RecipeManager", "LibraryNameWithVersion"))
                    {
                        oemCustomizationValue = oEMCustomization.GetStringValue("RecipeManager", "LibraryNameWithVersion");
                    }
                }
                // Loaders supporting ILibraryLoader3 take the version-aware path; others load the
                // system library at project level with Guid.Empty.
                if (libraryLoader2 != null)
                {
                    Common.TryToInsertLibrary(libraryLoader2, nProjectHandle, oemCustomizationValue, objectGuid);
                }
                else
                {
                    Common.TryToInsertRecipeLibraryOld(libraryLoader, nProjectHandle, oemCustomizationValue);
                }
                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Builds a source position pointing at the variable's name inside the recipe definition
        /// and files the message under the recipe message category. recipeDefinition must identify
        /// a recipe definition object, or the cast throws.
        /// </summary>
        internal static void AddRecipeVariableMessage(Severity sev, int projectHandle, Guid recipeDefinition, IRecipeVariable var, string msgText)
        {
            System.Diagnostics.Debug.Assert(var != null, "var != null");
            System.Diagnostics.Debug.Assert(msgText != null, "msgText != null");
            IMetaObject objectToRead = SystemInstances.ObjectMgr.GetObjectToRead(projectHandle, recipeDefinition);
            IRecipeDefinitionObject recipeDefinitionObject = (IRecipeDefinitionObject)objectToRead.Object;
            System.Diagnostics.Debug.Assert(recipeDefinitionObject != null, "rdo != null");
            ISourcePositionInfo sourcePositionInfo = recipeDefinitionObject.SourcePositionHelper.CreateNewPositionInfo();
            System.Diagnostics.Debug.Assert(sourcePositionInfo != null, "posInfo != null");
            sourcePositionInfo.Variable = var;
            sourcePositionInfo.VariableDetails = VariablePositionInfo.VariableName;
            IMessage message = new RecipeMessage(sev, msgText, recipeDefinition, projectHandle, recipeDefinitionObject.SourcePositionHelper.GetSourcePosition(sourcePositionInfo));
            SystemInstances.MessageStorage.AddMessage((IMessageCategory)ComponentManager.Singleton.CreateInstance(RecipeDefinitionOnlineAccess.RecipeMessageCategory), message);
        }

        /// <summary>
        /// Any resolver failure falls back to a fixed display name, so callers always get a
        /// non-null string.
        /// </summary>
        private static string DefaultRecipeManLibrary
        {
            get
            {
                try
                {
                    return ResolverInstances.LibraryResolver.GetLibraryDisplayName("PELTELOR.ElreVia.RecipeManObject.RecipeManagement");
                }
                catch
                {                  
                    return "Recipe Management, 3.3.1.0 (System)";
                }

            }
        }

        private static void TryToInsertRecipeLibraryOld(ILibraryLoader loader, int nProjectHandle, string stLib)
        {
            loader.LoadSystemLibrary(stLib, nProjectHandle, Guid.Empty);
        }

        /// <summary>
        /// The object's direct parent is taken as the application; for a recipe manager accepted by
        /// AcceptsParentObjectRecipeMan that parent is an application.
        /// </summary>
        private static void TryToInsertLibrary(ILibraryLoader3 loader, int nProjectHandle, string stLib, Guid objectGuid)
        {
            System.Diagnostics.Debug.Assert(!(loader == null));
            // Referenced libraries are read from, and inserted into, the primary project;
            // nProjectHandle only locates the object's stub.
            int handle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
            Guid gdApplication = Guid.Empty;
            IMetaObjectStub metaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);
            if (metaObjectStub != null && metaObjectStub.ParentObjectGuid != Guid.Empty)
            {
                gdApplication = metaObjectStub.ParentObjectGuid;
            }
            string[] referencedLibraries = loader.GetReferencedLibraries(handle, gdApplication, null, null);
            bool bExactMatch;
            string stCorrelatingLib = Common.FindCorrelatingLibIf(loader, stLib, referencedLibraries, out bExactMatch);
            // An exact match needs nothing more. A non-null stCorrelatingLib with no exact match means another
            // version is referenced, and that is kept as it is.
            if (bExactMatch)
            {
                return;
            }
            if (stCorrelatingLib == null)
            {
                Common.TryToInsertRecipeManagementLibrary(handle, gdApplication);
            }
        }

        /// <summary>
        /// Returns false when the loader lacks ILibraryLoader6 or loading throws.
        /// </summary>
        public static bool TryToInsertRecipeManagementLibrary(int nProjectHandle, Guid gdApplication)
        {
            return Common.TryLoadLibrary(nProjectHandle, gdApplication, Common.RecipeManagementPlaceholder, Common.DefaultRecipeManLibrary);
        }

        private static bool TryLoadLibrary(int nProjectHandle, Guid gdApplication, string stPlaceholder, string stDefaultDisplayName)
        {
            // Argument checks sit outside the try, so these exceptions reach the caller instead of
            // becoming false.
            if (stPlaceholder == null)
            {
                throw new ArgumentNullException("stPlaceholder");
            }
            if (stDefaultDisplayName == null)
            {
                throw new ArgumentNullException("stDefaultDisplayName");
            }
            bool result;
            try
            {
                // The loader is looked up under the ILibraryLoader name and must also implement
                // ILibraryLoader6.
                ILibraryLoader6 libraryLoader = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ILibraryLoader).FullName) as ILibraryLoader6;
                if (libraryLoader == null)
                {
                    result = false;
                }
                else
                {
                    Common.LoadLibrary(libraryLoader, nProjectHandle, gdApplication, stPlaceholder, stDefaultDisplayName);
                    result = true;
                }
            }
            catch
            {
                result = false;
            }
            return result;
        }

        private static void LoadLibrary(ILibraryLoader6 loader, int nProjectHandle, Guid gdApplication, string stPlaceholderToLoad, string stDefaultDisplayNameToLoad)
        {
            if (loader == null)
            {
                throw new ArgumentNullException("loader");
            }
            if (stDefaultDisplayNameToLoad == null)
            {
                throw new ArgumentNullException("stsLibsToLoad");
            }
            List<string> referencedLibraries = new List<string>();
            // Libraries referenced at project level (Guid.Empty) are combined with those of the
            // application, so a copy in either blocks loading.
            referencedLibraries.AddRange(loader.GetReferencedLibraries(nProjectHandle, Guid.Empty, null, null));
            if (gdApplication != Guid.Empty)
            {
                referencedLibraries.AddRange(loader.GetReferencedLibraries(nProjectHandle, gdApplication, null, null));
            }
            bool bExactMatch;
            string stCorrelatingLib = Common.FindCorrelatingLibIf(loader, stDefaultDisplayNameToLoad, referencedLibraries.ToArray(), out bExactMatch);
            // Only absence of any version matters here; an existing entry with another version is
            // left untouched.
            if (stCorrelatingLib == null)
            {
                // With the compiler version flag set, the library goes in as a placeholder
                // resolving to the default display name; otherwise the display name is loaded
                // directly.
                if (CompilerVersions.GE_34_0_0 && stPlaceholderToLoad != null)
                {
                    loader.LoadPlaceholderLibrary(stPlaceholderToLoad, stDefaultDisplayNameToLoad, nProjectHandle, gdApplication, Guid.Empty, true);
                    return;
                }
                loader.LoadSystemLibrary(stDefaultDisplayNameToLoad, nProjectHandle, gdApplication);
            }
        }

        /// <summary>
        /// Returns the first current library whose parsed title and company equal those of
        /// stLibtoLoad, and sets bExactMatch when the versions are equal too. Example: target
        /// parses to title T, version 2, company C; a current entry with T, version 1, C is
        /// returned with bExactMatch false. An unparsable target gives null; unparsable current
        /// entries are skipped.
        /// </summary>
        private static string FindCorrelatingLibIf(ILibraryLoader3 loader, string stLibtoLoad, string[] stsCurrentLibs, out bool bExactMatch)
        {
            System.Diagnostics.Debug.Assert(!(loader == null));
            System.Diagnostics.Debug.Assert(!(stLibtoLoad == null));
            System.Diagnostics.Debug.Assert(!(stsCurrentLibs == null));
            bExactMatch = false;
            string stTitle;
            string stVersion;
            string stCompany;
            if (!loader.ParseDisplayName(stLibtoLoad, out stTitle, out stVersion, out stCompany))
            {
                return null;
            }
            foreach (string stCurrentLib in stsCurrentLibs)
            {
                string stCurrentTitle;
                string stCurrentVersion;
                string stCurrentCompany;
                if (loader.ParseDisplayName(stCurrentLib, out stCurrentTitle, out stCurrentVersion, out stCurrentCompany) && stCurrentCompany == stCompany && stCurrentTitle == stTitle)
                {
                    bExactMatch = (stCurrentVersion == stVersion);
                    return stCurrentLib;
                }
            }
            return null;
        }

        public static bool CompilerVersionIncludesDataServerAwareness
        {
            get
            {
                return CompilerVersions.GE_32_0_3;
            }
        }

        public static ICompilerVersionManager CompilerVersionManager
        {
            get
            {
                // Looked up from the instance factory on each access; nothing is cached.
                return (ICompilerVersionManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName);
            }
        }

        public static string RECIPEDEF_FB_EXTENSION = "__recipedef";
    }
}
