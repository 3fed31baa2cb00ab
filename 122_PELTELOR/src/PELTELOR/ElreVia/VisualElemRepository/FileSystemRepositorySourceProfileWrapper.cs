/*
 * Reads and writes one visualization profile's folder inside a repository source on disk. Reading
 * builds a RepositoryContent from the repository info, inputs and texts files, then loads each
 * registered element from its own subfolder with its description and icons; any failure yields
 * empty content. Updating goes the other way: it recomputes profile information from the libraries
 * the content uses, rewrites the repository files and element folders, and runs code conversion.
 * Every change made while updating goes through an UndoManager action, so the whole update can be
 * rolled back. All paths come from ProfileRelativePath, which depends on the profile kind.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.IECCodeConverter;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.VisualElemRepository.Profiles;
using PELTELOR.ElreVia.VisualElemRepository.VisuCodeConverter;


namespace PELTELOR.ElreVia.VisualElemRepository
{
    public class FileSystemRepositorySourceProfileWrapper
    {
        /// <summary>
        /// Name pattern for the boot project file; BootprojectPath fills {0} with the application
        /// name derived from the source name, giving for example "name.app".
        /// </summary>
        public const string BootprojectFilePattern = "{0}.app";
        /// <summary>
        /// Fixed file and folder names inside the profile folder; description and the icon bases
        /// are also used to recognise element folders while reading.
        /// </summary>
        public const string CompileInfoFileName = "compileinfo";
        public const string ElementDescriptionFileName = "description";
        public const string RepositoryInfoFileName = "repositoryinfo";
        public const string SmallIconBase = "smallicon";
        public const string LargeIconBase = "largeicon";
        public const string IconExtension = "bmp";
        public const string InputsFileName = "inputs";
        public const string PersistantTextsTable = "translatedtexts";


        /// <summary>
        /// Major format versions: WriteFormatInfo writes MAJOR_VERSION_WITHWEBVISU_CLIENT as
        /// producer version for Java output and MAJOR_VERSION_RECENT otherwise.
        /// </summary>
        public const int MAJOR_VERSION_OFFLINEPAINTINGBYRUNTIME = 1;
        public const int MAJOR_VERSION_WITHWEBVISU_CLIENT = 2; 
        public const int MAJOR_VERSION_RECENT = 3;


        public const int MINOR_VERSION_INITIAL = 0;
        public const int MINOR_VERSION_OFFLINEPAINTINGBYRUNTIME_WITHCONVERTEDCODE = 1;
        public const int MINOR_VERSION_INTERFACEVERSIONINFO= 2;
        public const int MINOR_VERSION_LOCALIZEDTEXTS = 3;

        /// <summary>
        /// Repository source whose RootFolder anchors every path this wrapper builds.
        /// </summary>
        IRepositorySource _mySrc;
        VisualizationProfile _profile;
        /// <summary>
        /// Only set by the public constructor; ForReading leaves it null, so such instances can
        /// read but not Update.
        /// </summary>
        RepositoryProfile _reposProfile;

        /// <summary>
        /// Creates a wrapper for updating; the visualization profile is taken from the repository
        /// profile, so both fields refer to the same profile.
        /// </summary>
        public FileSystemRepositorySourceProfileWrapper(IRepositorySource src, RepositoryProfile profile)
        {
            Debug.Assert(src != null);
            Debug.Assert(profile != null);

            _mySrc = src;
            _profile = profile._Profile;
            _reposProfile = profile;
        }

        /// <summary>
        /// Used only by ForReading, which fills the fields through an object initializer.
        /// </summary>
        FileSystemRepositorySourceProfileWrapper()
        { }

        /// <summary>
        /// Creates a wrapper with just the source and profile set, enough for LoadPreProfile and
        /// ReadRepositoryProfile but not for Update, which asserts on the repository profile.
        /// </summary>
        public static FileSystemRepositorySourceProfileWrapper ForReading(IRepositorySource src, VisualizationProfile profile)
        {
            Debug.Assert(src != null);
            Debug.Assert(profile != null);
            return new FileSystemRepositorySourceProfileWrapper() { _mySrc = src, _profile = profile };
        }


        /// <summary>
        /// Wraps the profile with content that has no elements and no inputs, without touching the
        /// disk.
        /// </summary>
        public RepositoryProfile LoadPreProfile()
        {
            return new RepositoryProfile(_profile, new RepositoryContent(_mySrc, new IVisualElementIdentification[0], new IVisualElementInputInformation[0]));
        }


        public bool BootprojectAvailable
        {
            // Checks the disk on each access, so the value reflects the current file state.
            get { return File.Exists(this.BootprojectPath); }
        }

        /// <summary>
        /// Builds content in stages: repository info gives types map, registered element paths,
        /// drawing mode and categories; inputs and the texts table are optional and leave defaults
        /// when their file is missing or unreadable. Elements are read only for registered paths,
        /// so stray folders on disk are ignored. Any exception thrown on the way replaces
        /// everything with RepositoryContent.GetEmpty.
        /// </summary>
        public RepositoryContent ReadRepositoryProfile()
        {
            try
            {
                RepositoryContent ret = new RepositoryContent(_mySrc, new IVisualElementIdentification[0], new IVisualElementInputInformation[0]);
                RepositoryPersistentInfo repositoryInfo = ReadRepositoryInfo();
                // Stays empty when no repository info could be read, so no elements are loaded in
                // that case.
                string[] strRegisteredPaths = new string[0];

                if (repositoryInfo != null)
                {
                    ret.TypesMap = new CodegenerationTypesMap(repositoryInfo.TypesMap);
                    strRegisteredPaths = repositoryInfo.ElementsIndex.RegisteredTypeNames;
                    ret.ConvertedCodeDrawingMode = repositoryInfo.ConvertedCodeDrawingMode;
                    ret.CategoriesMap = new PredefinedPropertiesCategoriesMap(repositoryInfo.CategoriesMap, repositoryInfo.CategoryDefaultValues);
                }

                AllInputsPersistentInfo allInputsInfo = ReadInputsInfo();

                if (allInputsInfo != null)
                {
                    ret.Inputs = allInputsInfo.AllInputs;
                }

                PersistantTextsTable texts = ReadTextsTable();
                if (texts != null)
                {
                    ret.PersistantTexts = texts;
                }

                ArrayList registeredElements = new ArrayList();
                foreach (string strPath in strRegisteredPaths)
                {
                    // Registered names are resolved against the profile folder; the folder must
                    // exist and contain only element files, otherwise it is skipped silently.
                    string stAbsolutePathToElement = ProfileRelativePath(strPath);
                    if (Directory.Exists(stAbsolutePathToElement) && IsElementFolder(stAbsolutePathToElement))
                    {
                        VisualElementIdentification element = ReadElementFromFolder(stAbsolutePathToElement);
                        if (element != null)
                        {
                            // Inputs must be read before elements so that each element can be
                            // linked to the input list.
                            element.AssignInputs(ret.Inputs);
                            registeredElements.Add(element);
                        }
                    }
                }

                IVisualElementIdentification[] elements = new IVisualElementIdentification[registeredElements.Count];
                registeredElements.CopyTo(elements);
                ret.Elements = elements;
                return ret;
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
                return RepositoryContent.GetEmpty(_mySrc);
            }
        }

        /// <summary>
        /// Looks only at the first library marked as main element library; for example 3.3 gives
        /// false, 3.4 or 3.4.1 gives true. Without any main library the result is false.
        /// </summary>
        bool UsesSupportedLibraryVersions(VisualizationProfile profile)
        {
            System.Diagnostics.Debug.Assert(profile != null);
            foreach (SingleLibraryInformation sli in profile.ProfileInfo.Libraries._Libraries)
            {
                if (sli.UsageType == VisuLibraryUsage.MainElementLibrary)
                {
                    return sli.Version >= new Version(3, 4);
                }
            }
            return false;
        }

        /// <summary>
        /// Writes the content of the repository profile into the profile folder. An empty element
        /// list clears the folder and writes empty profile information; otherwise the steps run in
        /// a fixed order and the placeholder definitions stay active on the installation resolver
        /// until the finally block resets them, even on exception. Progress values go through a
        /// SplitPercentageHelper, so each reported value is divided by iNumChanged.
        /// </summary>
        internal void Update(UndoManager undoMan, PercentageLongRunningCallback callback, int iNumChanged, LibraryPlaceholderDefinitions placeHolders, bool bConvertToJava, bool bExtension, string stProfilePathToLink)
        {
            Debug.Assert(undoMan != null);
            Debug.Assert(_reposProfile != null);
            Debug.Assert(_reposProfile._Content != null);

            // A no-op callback keeps the later callback calls free of null checks.
            if (callback == null)
                callback = new PercentageLongRunningCallback(Dummy);

            SplitPercentageHelper sph = new SplitPercentageHelper(callback, iNumChanged);
            callback = new PercentageLongRunningCallback(sph.Callback);

            if (!Directory.Exists(ProfileRootPath))
            {
                undoMan.DoAction(new CreateFolderAction(ProfileRootPath));
            }

            // With no elements nothing is converted, and the format info is written with the
            // producer version for non-Java output.
            if (_reposProfile.Content.Elements.Length == 0)
            {
                // empty repository
                this.ClearRepository(undoMan);
                this.WriteFormatInfo(undoMan, false);
                this.WriteTimestamp(undoMan);

                ProfileInformation profInfo = ProfileInformation.CreateEmpty();
                undoMan.DoAction(new AssignProfileInformationAction(_profile, profInfo));
                WriteProfileInformation(profInfo, undoMan);
            }
            else
            {   // NOT an empty repository
                undoMan.DoAction(new LoadNeededLibrariesAction(_reposProfile.Content, placeHolders));

                callback(20);

                // Old files and folders of elements no longer in the content are removed before
                // anything new is written.
                FileUtilities.DeleteOldFiles(ProfileRootPath, undoMan);
                this.DeleteNonElementFolders(undoMan);

                callback(22);

                bool bDoCodeConversion;

                this.UpdateAndWriteProfileInformation(_reposProfile.Content, undoMan, placeHolders, out bDoCodeConversion);

                // Checked only after the profile information step has run, which assigns new
                // profile information to the profile; the update aborts unless the main library is
                // at least 3.4 and at least one used library asks for code conversion.
                if (!this.UsesSupportedLibraryVersions(_profile) || !bDoCodeConversion)
                {
                    throw new ProfileOnlyWithNewerLibrariesException();
                }

                callback(24);

                try
                {
                    if (placeHolders != null)
                        VisuRepositoryInstallationResolver.Singleton.DefinePlaceholders(placeHolders);

                    this.FillSpecialTablesFromLibraries(undoMan);
                    callback(10);

                    this.WriteInputInformation(undoMan);
                    callback(15);

                    this.WriteElementFolders(undoMan);
                    callback(17);


                    // Fixed to true; the same value is stored in the repository info file and
                    // assigned to the content so both agree.
                    bool bConvertedCodeDrawingMode = true;
                    this.WriteRepositoryInfo(undoMan, bConvertedCodeDrawingMode);
                    callback(18);

                    undoMan.DoAction(new AssignUseConvertedCodeAction(_reposProfile._Content, bConvertedCodeDrawingMode));

                    this.WriteTimestamp(undoMan);
                    callback(19);

                    this.WriteFormatInfo(undoMan, bConvertToJava);
                    callback(20);

                    this.WritePersistantTexts(undoMan);
                    callback(25);

                    // code conversion
                    String stInterfaceVersion;

                    // Code conversion runs last because it produces the interface version, which
                    // is then assigned to the profile and written to its own file.
                    this.DoCodeConversion(undoMan, callback, bExtension, bConvertToJava, stProfilePathToLink, out stInterfaceVersion);
                    undoMan.DoAction(new AssignInterfaceVersionAction(_profile, stInterfaceVersion));
                    WriteInterfaceVersionInfo(undoMan, stInterfaceVersion);
                }
                finally
                {
                    VisuRepositoryInstallationResolver.Singleton.Reset();
                }
            }
            this.AfterUpdate();
        }



        /// <summary>
        /// Starts from a fixed set of conversion flags; for extensions one flag is added and two
        /// are removed. The generator receives element instances, inputs, the profile folder and
        /// extension name, and returns the interface version; the generated Guid is discarded.
        /// </summary>
        private void DoCodeConversion(UndoManager undoMan, PercentageLongRunningCallback callback, bool bGenerateExtension, bool bGenerateForJava, string stProfilePathToLink, out string stInterfaceVersion)
        {
            ConversionFlags cfAll = (ConversionFlags)0x70000F5F56L;
            ConversionFlags cf = cfAll;
            if (bGenerateExtension)
            {
                cf |= (ConversionFlags)0x4000L;
                cf &= ~(ConversionFlags)0x2000000000L;
                cf &= ~(ConversionFlags)0x4000000000L;
            }

            ConversionApplicationGenerator gen = new ConversionApplicationGenerator(undoMan);
            Guid dummy = Guid.Empty;
            gen.Generate(InstallableVisualElement.CreateInstances(_reposProfile.Content), _reposProfile.Content.Inputs, ProfileRootPath, ExtensionName, stProfilePathToLink, callback, true, bGenerateForJava, cf, true, true, false, out dummy, out stInterfaceVersion);
        }



        /// <summary>
        /// Collects every library the content depends on, derives the profile information from
        /// their properties and writes it. bDoCodeConversion becomes true as soon as one library
        /// asks for code conversion.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification="Plan B for unloaded library / does not make sense one level above.")]
        private void UpdateAndWriteProfileInformation(IRepositoryContent2 content, UndoManager undoMan, LibraryPlaceholderDefinitions placeholdersToDefine, out bool bDoCodeConversion)
        {
            Debug.Assert(content != null, "content != null");
            Debug.Assert(undoMan != null, "undoMan != null");
            Debug.Assert(placeholdersToDefine != null, "placeholdersToDefine != null");

            bDoCodeConversion = false;

            // Keys are library display names compared case-insensitively; values list the type
            // names of elements from that library, or null for libraries reached only through
            // inputs or as main library.
            Dictionary<string, List<string>> consumedLibs = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            List<string> specialElements;

            foreach (IVisualElementIdentification elem in content.Elements)
            {
                if (!consumedLibs.TryGetValue(elem.InstallationLibrary, out specialElements))
                {
                    specialElements = new List<string>();
                    consumedLibs.Add(elem.InstallationLibrary, specialElements);
                }
                specialElements.Add(elem.TypeName);
            }

            foreach (IVisualElementInputInformation inputInfo in content.Inputs)
            {
                // A library that provides only inputs must already be open, otherwise the update
                // stops with UpdateAnythingNecessaryException.
                if (!consumedLibs.ContainsKey(inputInfo.InstallationLibrary))
                {
                    int dummy;
                    if (!Utilities.ProjectHandleIfOpened(inputInfo.InstallationLibrary, out dummy))
                        throw new UpdateAnythingNecessaryException(Strings.InputLibraryNotLoaded);
                    consumedLibs[inputInfo.InstallationLibrary] = null;
                }
            }

            // The main library is always included even when no element or input comes from it.
            if (placeholdersToDefine != null && !consumedLibs.ContainsKey(placeholdersToDefine.MainLibDisplayName))
            {
                consumedLibs.Add(placeholdersToDefine.MainLibDisplayName, null);
            }
          
            {

                PluginConstraintHelper consHelper = new PluginConstraintHelper();


                ProfileGlobalUpdatesAttributeHelper globalUpdateHelper = new ProfileGlobalUpdatesAttributeHelper();


                VisualElementUpdatesHelper elementUpdateHelper = new VisualElementUpdatesHelper();



                ProfileSwitchUpdateInformation upi = new ProfileSwitchUpdateInformation();

                {
                    ILibraryLoader3 ll3 = Common.LibraryLoader3;

                    bool bUsesPlaceholders = false;
                    string stLmVersion = null;

                    // Device placeholder use is true if any library uses them; the language model
                    // version comes from the first library in enumeration order that has one.
                    foreach (KeyValuePair<string, List<string>> kvpLib in consumedLibs)
                    {
                        string stLibDisplayName = kvpLib.Key;
                        LibraryPropertiesInformation libPropInfo = LibrariesInformationUtil.GetLibraryPropertyInformation(stLibDisplayName);

                        Debug.Assert(libPropInfo != null);

                        if (!bUsesPlaceholders)
                        {
                            bUsesPlaceholders = libPropInfo.DevicePlaceholdersUsed;
                        }

                        if ((stLmVersion == null) && (libPropInfo.LanguageModelVersion != null))
                        {
                            stLmVersion = libPropInfo.LanguageModelVersion;
                        }

                        if (libPropInfo.DoCodeConversion)
                        {
                            bDoCodeConversion = true;
                        }

                        // Update providers are evaluated only for libraries that declare one; the
                        // display name is split into name, version and vendor, and its version
                        // must parse as System.Version or the constructor throws.
                        if (libPropInfo.UpdateProviderGuid != Guid.Empty)
                        {   // evaluate updateprovider

                            if (ll3 == null)
                                throw new InvalidOperationException("There must be an implementation for ILibaryLoader3");

                            string stLibName;
                            string stLibVersion;
                            string stLibVendor;

                            if (!ll3.ParseDisplayName(stLibDisplayName, out stLibName, out stLibVersion, out stLibVendor))
                                throw new ArgumentException("invalid library display name", "kvpLib.Key");

                            upi.AddProvider(stLibName, stLibVendor, libPropInfo.UpdateProviderGuid);

                            Version vLib = new Version(stLibVersion);

                            globalUpdateHelper.AddUpdatesFromAttribute(stLibName, stLibVendor, vLib, libPropInfo.NecessaryVisuUpdates, libPropInfo.NecessaryLibUpdates);

                            // Element-level updates are collected per type name, so libraries
                            // entered with a null list contribute only global updates.
                            List<string> libTypeNames = kvpLib.Value;
                            if (libTypeNames != null)
                            {
                                foreach (string stTypeName in libTypeNames)
                                {
                                    ISignature sign = Utilities.FindSignatureInLibrary(stLibDisplayName, stTypeName);
                                    Debug.Assert(sign != null);
                                    elementUpdateHelper.AddUpdatesFromSignature(stLibName, stLibVendor, vLib, sign);
                                }
                            }
                        }

                        consHelper.AddConstraintsFromAttribute(libPropInfo.VersionConstraintsAttributeValue);
                    }


                    List<KeyValuePair<string, VisuLibraryUsage>> foundLibs = new List<KeyValuePair<string, VisuLibraryUsage>>();

                    // Every consumed library is listed as element library, except the one matching
                    // the main library name, which is marked as main element library.
                    foreach (string stLibDisplayName in consumedLibs.Keys)
                    {
                        VisuLibraryUsage usage = VisuLibraryUsage.ElementLibrary;
                        if (string.Equals(stLibDisplayName, placeholdersToDefine.MainLibDisplayName, StringComparison.OrdinalIgnoreCase))
                        {
                            usage = VisuLibraryUsage.MainElementLibrary;
                        }
                        foundLibs.Add(new KeyValuePair<string, VisuLibraryUsage>(stLibDisplayName, usage));
                    }
                    // Placeholder resolutions not already consumed are added as replacement
                    // libraries; a resolution that is consumed keeps its element or main usage.
                    foreach (LibraryPlaceholderDefinition def in placeholdersToDefine)
                    {
                        string stLibDisplayName = def.Resolution;
                        if (!consumedLibs.ContainsKey(stLibDisplayName))
                        {
                            foundLibs.Add(new KeyValuePair<string, VisuLibraryUsage>(stLibDisplayName, VisuLibraryUsage.PlaceholderReplacementLibrary));
                        }
                    }

                    LibrariesInformation libInfo = new LibrariesInformation();
                    foreach (KeyValuePair<string, VisuLibraryUsage> envData in foundLibs)
                    {
                        libInfo.Add(new SingleLibraryInformation(envData.Key, envData.Value));
                    }

                    foreach (ProfileSwitchGlobalChangeDescription desc in globalUpdateHelper.ResultingUpdates)
                    {
                        upi.AddNecessaryUpdate(desc);
                    }

                    foreach (ProfileSwitchElementChangeDescription desc in elementUpdateHelper.ResultingElementUpdates)
                    {
                        upi.AddNecessaryUpdate(desc);
                    }

                    ProfileInformation profInfo = new ProfileInformation(libInfo, upi, consHelper.ResultingConstraints);
                    profInfo.DevicePlaceholdersUsed = bUsesPlaceholders;
                    if (stLmVersion != null)
                        profInfo.LanguageModelVersionInfo = new VersionInfo(stLmVersion);

                    // Profile information is assigned to the profile and written to the
                    // profileinfo file, both as undoable actions.
                    undoMan.DoAction(new AssignProfileInformationAction(_profile, profInfo));
                    WriteProfileInformation(profInfo, undoMan);
                }
            }
        }

        /// <summary>
        /// Writes to the profileinfo file in the profile folder through an undoable action.
        /// </summary>
        void WriteProfileInformation(ProfileInformation profileInfo, UndoManager undoMan)
        {
            Debug.Assert(profileInfo != null);
            Debug.Assert(undoMan != null);
            undoMan.DoAction(new WriteProfileInfoFileAction(ProfileRelativePath("profileinfo"), profileInfo));
        }

        /// <summary>
        /// Rebuilds the codegeneration types map and the predefined categories map from signature
        /// comments in the element libraries and all their dependencies, and assigns both to the
        /// content through undoable actions.
        /// </summary>
        private void FillSpecialTablesFromLibraries(UndoManager undoMan)
        {
            Debug.Assert(undoMan != null);
            Debug.Assert(_reposProfile != null);
            Debug.Assert(_reposProfile.Content != null);


            // Distinct installation libraries of all elements; this dictionary compares names
            // case-sensitively.
            Dictionary<string, object> involvedLibs = new Dictionary<string, object>();
            foreach (IVisualElementIdentification elem in _reposProfile.Content.Elements)
            {
                if (!involvedLibs.ContainsKey(elem.InstallationLibrary))
                {
                    involvedLibs.Add(elem.InstallationLibrary, null);
                }
            }

            Dictionary<string, object> libsToCollect = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            IManagedLibraryRepository dummy;
            foreach (KeyValuePair<string, object> envData in involvedLibs)
            {
                // Libraries not found by the manager add nothing themselves, but their
                // dependencies are still collected.
                IManagedLibrary lib = Common.ManagedLibraryManager.FindLibrary(envData.Key, out dummy);
                if (lib != null)
                {
                    if (!libsToCollect.ContainsKey(lib.DisplayName))
                    {
                        libsToCollect.Add(lib.DisplayName, null);
                    }
                }
                
                foreach (IManagedLibrary libDep in LibraryCollector.CollectDependantLibraries(new IManagedLibrary[1] { lib }))
                {
                    if (libDep != null)
                    {
                        if (!libsToCollect.ContainsKey(libDep.DisplayName))
                        {
                            libsToCollect.Add(libDep.DisplayName, null);
                        }
                    }
                }
            }


            List<KeyValuePair<string, string>> typesMappingComments = new List<KeyValuePair<string, string>>();
            List<KeyValuePair<ISignature, string>> categoryMappingComments = new List<KeyValuePair<ISignature, string>>();

            // Only precompile contexts whose library path is in the collected set are scanned.
            foreach (IPreCompileContext comCon in SystemInstances.LanguageModelMgr.AllPreCompileContexts(false, true))
            {
                if (libsToCollect.ContainsKey(comCon.LibraryPath))
                {
                    foreach (ISignature sig in comCon.AllSignatures)
                    {
                        // A signature needs the table attribute and a comment; one carrying both
                        // table attributes goes only to the types map because of the else branch.
                        if (sig.HasAttribute("VisuTypesTable") && sig.HasAttribute(CompileAttributes.ATTRIBUTE_COMMENT))
                        {
                            typesMappingComments.Add(new KeyValuePair<string, string>(sig.OrgName, sig.GetAttributeValue(CompileAttributes.ATTRIBUTE_COMMENT)));
                        }
                        else if (sig.HasAttribute("VisuCategoryTable") && sig.HasAttribute(CompileAttributes.ATTRIBUTE_COMMENT))
                        {
                            categoryMappingComments.Add(new KeyValuePair<ISignature, string>(sig, sig.GetAttributeValue(CompileAttributes.ATTRIBUTE_COMMENT)));
                        }
                    }
                }
            }

            {
                CodegenerationTypesMap map = new CodegenerationTypesMap();
                map.LoadFromComments(typesMappingComments);
                // The delegate performs the assignment, while the action also receives the current
                // map so the old value can be restored on undo.
                undoMan.DoAction(new AssignGenericAction<CodegenerationTypesMap>(_reposProfile._Content, _reposProfile._Content.TypesMap, map, new AssignGenericAction<CodegenerationTypesMap>.AssignmentDelegate(delegate(RepositoryContent content, CodegenerationTypesMap typesMap) { content.TypesMap = typesMap; })));
            }

            {
                PredefinedPropertiesCategoriesMap map = new PredefinedPropertiesCategoriesMap();
                map.LoadFromComments(categoryMappingComments);
                undoMan.DoAction(new AssignGenericAction<PredefinedPropertiesCategoriesMap>(_reposProfile._Content, _reposProfile._Content.CategoriesMap, map, new AssignGenericAction<PredefinedPropertiesCategoriesMap>.AssignmentDelegate(delegate(RepositoryContent content, PredefinedPropertiesCategoriesMap categoriesMap) { content.CategoriesMap = categoriesMap; })));
            }
        }

        /// <summary>
        /// Copies a file through the undo manager unless both paths normalize to the same path or
        /// the destination exists with the same last write time. An invalid path throws
        /// ArgumentException.
        /// </summary>
        private void AssureFileInDestination(string stPathSource, string stPathDestination, UndoManager undoMan)
        {
            bool bValid;
            string stSource = Utilities.NormalizePath(stPathSource, out bValid);
            if (!bValid)
                throw new ArgumentException("stPathSource");
            string stDestination = Utilities.NormalizePath(stPathDestination, out bValid);
            if (!bValid)
                throw new ArgumentException("stPathDestination");

            if (stSource == stDestination)
                return;
            if (File.Exists(stDestination) && File.GetLastWriteTime(stSource) == File.GetLastWriteTime(stDestination))
                return;

            FileCopyAction fca = new FileCopyAction(stSource, stDestination);
            undoMan.DoAction(fca);
        }

        private void AfterUpdate()
        {
        }

        /// <summary>
        /// Writes one folder per element under the profile folder; the undo manager is passed in as
        /// well so each action can record its own nested steps.
        /// </summary>
        private void WriteElementFolders(UndoManager undoMan)
        {
            Debug.Assert(_reposProfile != null);
            Debug.Assert(_reposProfile.Content != null);
            Debug.Assert(_mySrc != null);

            foreach (IVisualElementIdentification elem in _reposProfile.Content.Elements)
            {
                undoMan.DoAction(new WriteElementFolderAction(ProfileRootPath, elem, undoMan));
            }
        }


        /// <summary>
        /// The second value written is always MAJOR_VERSION_RECENT; only the producer version
        /// depends on Java conversion, for example 2 with Java and 3 without.
        /// </summary>
        private void WriteFormatInfo(UndoManager undoMan, bool convertToJava)
        {
            int producerVersion = convertToJava ? MAJOR_VERSION_WITHWEBVISU_CLIENT : MAJOR_VERSION_RECENT;
            undoMan.DoAction(new WriteFormatInfoFileAction(ProfileRelativePath("formatinfo"), producerVersion, MAJOR_VERSION_RECENT));
        }

        void WriteInterfaceVersionInfo(UndoManager undoMan, string stVersion)
        {
            undoMan.DoAction(new WriteInterfaceVersionInfoFileAction(ProfileRelativePath("interfaceversioninfo"), stVersion));
        }


        private void WriteTimestamp(UndoManager undoMan)
        {
            // Stores the local current time as ticks in the timestamp file.
            undoMan.DoAction(new WriteTimeStampFileAction(ProfileRelativePath("timestamp"), DateTime.Now.Ticks));
        }

        private void WriteRepositoryInfo(UndoManager undoMan, bool bConvertedCodeDrawingMode)
        {
            Debug.Assert(_reposProfile != null);
            Debug.Assert(_reposProfile.Content != null);
            
            undoMan.DoAction(new WriteRepositoryInfoAction(RepositoryInfoFile, _reposProfile.Content, bConvertedCodeDrawingMode));
        }

        private void WriteInputInformation(UndoManager undoMan)
        {
            Debug.Assert(_reposProfile != null);
            Debug.Assert(_reposProfile.Content != null);
            undoMan.DoAction(new WriteInputInformationAction(InputsFile, _reposProfile.Content));
        }

        /// <summary>
        /// Looks up the signature and its precompile context in the given library and lets a
        /// LocalizationChecker add texts needed by that type to the table.
        /// </summary>
        private void CheckForNecessaryTexts(PersistantTextsTable texts, ITypeNodeTree tnt, string stTypeName, string stLibraryId)
        {
            Debug.Assert(texts != null, "texts != null");
            Debug.Assert(tnt != null, "tnt != null");
            Debug.Assert(stTypeName != null, "stTypeName != null");
            Debug.Assert(stLibraryId != null, "stLibraryId != null");

            IPreCompileContext comCon;
            ISignature sign = Utilities.FindSignatureInLibrary(stLibraryId, stTypeName, out comCon);
            Debug.Assert(sign != null, "sign != null");
            Debug.Assert(comCon != null, "comcon != null");
            LocalizationChecker lc = new LocalizationChecker(tnt, stLibraryId, sign, comCon);
            lc.CheckForNecessaryTexts(texts);
        }

        /// <summary>
        /// Builds a new texts table from all elements and inputs, assigns it to the content as an
        /// undoable step, and then writes the texts file from that same content object.
        /// </summary>
        private void WritePersistantTexts(UndoManager undoMan)
        {
            Debug.Assert(_reposProfile != null);
            Debug.Assert(_reposProfile.Content != null);

            PersistantTextsTable pt_content = new PersistantTextsTable();

            foreach (IVisualElementIdentification elem in _reposProfile.Content.Elements)
            {
                CheckForNecessaryTexts(pt_content, elem.GenericElementTree, elem.TypeName, elem.InstallationLibrary);
            }

            foreach (IVisualElementInputInformation ip in _reposProfile.Content.Inputs)
            {
                CheckForNecessaryTexts(pt_content, ip.GenericInputTree, ip.TypeName, ip.InstallationLibrary);
            }

            // FillTable runs once after all types have been checked.
            pt_content.FillTable();

            undoMan.DoAction(new AssignGenericAction<PersistantTextsTable>(_reposProfile._Content, _reposProfile._Content.PersistantTexts, pt_content,
                            new AssignGenericAction<PersistantTextsTable>.AssignmentDelegate(delegate(RepositoryContent content, PersistantTextsTable textsToAssign)
                            {
                                content.PersistantTexts = textsToAssign;
                            })));

            undoMan.DoAction(new WritePersistantTextsAction(this.PersistentTextsFile, _reposProfile._Content));
        }

        // removes all subfolders from the root directory that is not an element folder
        private void DeleteNonElementFolders(UndoManager undoMan)
        {
            Debug.Assert(_reposProfile != null);
            Debug.Assert(_reposProfile.Content != null);

            // Element type names double as folder names and are compared case-insensitively.
            Hashtable elementDirs = new CaseInsensitiveHashtable();
            foreach (IVisualElementIdentification elem in _reposProfile.Content.Elements)
            {
                elementDirs[elem.TypeName] = null;
            }

            string[] subfolders = Directory.GetDirectories(ProfileRootPath);
            foreach (string subfolder in subfolders)
            {
                if (!elementDirs.Contains(Path.GetFileName(subfolder)))
                {
                    // folder is not needed for new profile
                    undoMan.DoAction(new DeleteFolderAction(ProfileRelativePath(subfolder)));
                }
            }
        }

        /// <summary>
        /// A folder counts as an element folder only if it has no subfolders and every file is the
        /// description file or starts with one of the icon bases; an empty folder also passes. The
        /// description name is matched case-insensitively, the icon prefixes with StartsWith.
        /// </summary>
        private bool IsElementFolder(string stElementFolder)
        {
            DirectoryInfo dirInfo = new DirectoryInfo(stElementFolder);
            if (dirInfo.GetDirectories().Length > 0)
                return false;

            FileInfo[] files = dirInfo.GetFiles();

            foreach (FileInfo fileInfo in files)
            {
                string stFile = fileInfo.Name;
                if (string.Compare(stFile, ElementDescriptionFileName, StringComparison.OrdinalIgnoreCase) == 0)
                    continue;
                if (stFile.StartsWith(SmallIconBase))
                    continue;
                if (stFile.StartsWith(LargeIconBase))
                    continue;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns null when the file is missing or cannot be loaded; the exception is swallowed
        /// and the stream is closed in the finally block.
        /// </summary>
        private RepositoryPersistentInfo ReadRepositoryInfo()
        {
            if (File.Exists(this.RepositoryInfoFile))
            {
                FileStream fs = new FileStream(this.RepositoryInfoFile, FileMode.Open, FileAccess.Read);
                try
                {
                    return (RepositoryPersistentInfo)LoadSaveHelper.LoadObject(fs);
                }
                catch
                {
                }
                finally
                {
                    if (fs != null) fs.Close();
                }
            }
            return null;
        }

        /// <summary>
        /// Same pattern as ReadRepositoryInfo for the inputs file: null when missing or unreadable.
        /// </summary>
        private AllInputsPersistentInfo ReadInputsInfo()
        {
            if (File.Exists(this.InputsFile))
            {
                FileStream fs = new FileStream(this.InputsFile, FileMode.Open, FileAccess.Read);
                try
                {
                    return (AllInputsPersistentInfo)LoadSaveHelper.LoadObject(fs);
                }
                catch
                {
                }
                finally
                {
                    if (fs != null) fs.Close();
                }
            }
            return null;
        }

        /// <summary>
        /// Null when the texts file is missing or cannot be deserialized; the using block closes
        /// the stream.
        /// </summary>
        private PersistantTextsTable ReadTextsTable()
        {
            if (File.Exists(this.PersistentTextsFile) == true)
            {
                using (FileStream fs = new FileStream(this.PersistentTextsFile, FileMode.Open, FileAccess.Read))
                {
                    try
                    {
                        return (PersistantTextsTable)LoadSaveHelper.LoadObject(fs);
                    }
                    catch
                    {
                        return null;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The folder name becomes the type name; the element is dropped (null) when its
        /// description cannot be read.
        /// </summary>
        private VisualElementIdentification ReadElementFromFolder(string stElementFolder)
        {
            Debug.Assert(IsElementFolder(stElementFolder));
            VisualElementIdentification element = new VisualElementIdentification();
            element.Source = _mySrc;
            element.TypeName = Path.GetFileName(stElementFolder);

            VisualElementPersistentInfo info = this.ReadElementPersistentInfo(element);
            if (info != null)
                element.ForPersistency = info;
            else
                return null;

            // read icons
            int iNumSubElements = (element.SubElementTypes.Length == 0) ? 1 : element.SubElementTypes.Length;
            element.SmallIcons = new Icon[iNumSubElements];
            element.LargeIcons = new Icon[iNumSubElements];
            for (int iIndex = 0; iIndex < iNumSubElements; iIndex++)
            {
                try
                {
                    using (Bitmap tempSmallIcon = new Bitmap(this.SmallIconFileName(element, iIndex)))
                    {
                        element.SmallIcons[iIndex] = ImageHelper.IconFromBitmap(tempSmallIcon);
                    }
                }
                catch
                {
                    element.SmallIcons[iIndex] = Common.Icons.VisualElemSmall;
                }

                try
                {
                    using (Bitmap tempLargeIcon = new Bitmap(this.LargeIconFileName(element, iIndex)))
                    {
                        element.LargeIcons[iIndex] = ImageHelper.IconFromBitmap(tempLargeIcon);
                    }
                }
                catch
                {
                    element.LargeIcons[iIndex] = Common.Icons.VisualElemLarge;
                }
            }
            return element;
        }

        /// <summary>
        /// Loads the description file from the element folder; null when missing or unreadable.
        /// </summary>
        private VisualElementPersistentInfo ReadElementPersistentInfo(IVisualElementIdentification info)
        {
            if (File.Exists(GetDescriptionFileName(info)))
            {
                FileStream fs = new FileStream(GetDescriptionFileName(info), FileMode.Open, FileAccess.Read);
                try
                {
                    return (VisualElementPersistentInfo)LoadSaveHelper.LoadObject(fs);
                }
                catch
                {
                }
                finally
                {
                    if (fs != null) fs.Close();
                }
            }
            return null;
        }

        /// <summary>
        /// Deletes every file and subfolder directly in the profile folder, each as a separate
        /// undoable action; the folder itself stays.
        /// </summary>
        private void ClearRepository(UndoManager undoMan)
        {
            DirectoryInfo dirInfo = new DirectoryInfo(ProfileRootPath);
            // delete all files
            FileInfo[] files = dirInfo.GetFiles();
            foreach (FileInfo fileInfo in files)
            {
                undoMan.DoAction(new DeleteFileAction(fileInfo.FullName));
            }
            // delete all folders
            DirectoryInfo[] subFolders = dirInfo.GetDirectories();
            foreach (DirectoryInfo subFolder in subFolders)
            {
                undoMan.DoAction(new DeleteFolderAction(subFolder.FullName));
            }
        }

        private string CompileInfoPath
        {
            get { return ProfileRelativePath(CompileInfoFileName); }
        }

        private string BootprojectPath
        {
            get { return ProfileRelativePath(String.Format(BootprojectFilePattern, Utilities.RepositoryApplicationName(_mySrc.Name))); }
        }

        private String RepositoryInfoFile
        {
            get { return ProfileRelativePath(RepositoryInfoFileName); }
        }

        private String InputsFile
        {
            get { return ProfileRelativePath(InputsFileName); }
        }

        private string PersistentTextsFile
        {
            get { return ProfileRelativePath(FileSystemRepositorySourceProfileWrapper.PersistantTextsTable); }
        }

        /// <summary>
        /// Combining with an empty name yields the profile folder itself.
        /// </summary>
        private string ProfileRootPath
        {
            get { return ProfileRelativePath(""); }
        }

        private String ProfileRelativePath(String stFileName)
        {
            return ProfileRelativePath(_mySrc, _profile, stFileName);
        }

        /// <summary>
        /// Extensions use their profile name; other profiles get an empty string.
        /// </summary>
        private string ExtensionName
        {
            get
            {
                if (_profile is IVisualizationExtension)
                    return _profile.Name;
                else
                    return string.Empty;
            }
        }


        /// <summary>
        /// Default progress callback used by Update when none is given.
        /// </summary>
        void Dummy(int x)
        {
            // do nothing
        }


        /// <summary>
        /// Legacy profiles live directly in the source root; extensions in
        /// extensions/Company/Name/Version; other profiles in profiles/Name. The file name is
        /// appended last, for example profiles/Name/timestamp.
        /// </summary>
        internal static string ProfileRelativePath(IRepositorySource src, IVisualizationProfile profile, String stFileName)
        {
            Debug.Assert(profile != null);
            Debug.Assert(src != null);


            string stProfileFolder;

            if (profile is LegacyProfile)
            {
                stProfileFolder = src.RootFolder;
            }
            else
            {
                string stBasePath;
                if (profile is IVisualizationExtension)
                {
                    IVisualizationExtension ext = (IVisualizationExtension)profile;
                    stBasePath = Path.Combine(src.RootFolder, "extensions");
                    stBasePath = Path.Combine(stBasePath, ext.Company);
                    stBasePath = Path.Combine(stBasePath, ext.Name);
                    stProfileFolder = Path.Combine(stBasePath, ext.Version);
                }
                else
                {
                    stBasePath = Path.Combine(src.RootFolder, "profiles");
                    stProfileFolder = Path.Combine(stBasePath, profile.Name);
                }

            }

            return Path.Combine(stProfileFolder, stFileName);
        }



        String ElementRelativePath(IVisualElementIdentification elem, String stPath)
        {
            string stElementFolder = ElementFolder(elem);
            return Path.Combine(stElementFolder, stPath);
        }

        private string GetDescriptionFileName(IVisualElementIdentification elem)
        {
            return ElementRelativePath(elem, ElementDescriptionFileName);
        }

        /// <summary>
        /// Each element folder is named after its type name inside the profile folder; null
        /// elements throw ArgumentNullException.
        /// </summary>
        private string ElementFolder(IVisualElementIdentification elem)
        {
            if (elem == null)
                throw new ArgumentNullException("elem");

            return ProfileRelativePath(elem.TypeName);
        }

        private string SmallIconFileName(IVisualElementIdentification elem, int iIndex)
        {
            return ElementRelativePath(elem, IconFileName(iIndex, true));
        }

        private string LargeIconFileName(IVisualElementIdentification elem, int iIndex)
        {
            return ElementRelativePath(elem, IconFileName(iIndex, false));
        }

        /// <summary>
        /// Appends the index and the bmp extension, for example index 2 small gives smallicon2.bmp.
        /// </summary>
        private static string IconFileName(int iIndex, bool bSmall)
        {
            string stFileName = String.Format("{0}{1}", bSmall ? SmallIconBase : LargeIconBase, iIndex);
            return Path.ChangeExtension(stFileName, IconExtension);
        }


        /// <summary>
        /// The static WritingOnly methods build paths from the element's own installation profile
        /// and source, so they need no wrapper instance.
        /// </summary>
        public static String GetDescriptionFileNameWritingOnly(IVisualElementIdentification elem)
        {
            if (elem == null)
                throw new ArgumentNullException("elem");

            return Path.Combine(ElementFolderWritingOnly(elem), ElementDescriptionFileName);
        }

        /// <summary>
        /// Requires the element to implement IVisualElementIdentification4 with an installation
        /// profile; this is only asserted.
        /// </summary>
        public static String ElementFolderWritingOnly(IVisualElementIdentification elem)
        {
            if (elem == null)
                throw new ArgumentNullException("elem");
            IVisualElementIdentification4 el4 = elem as IVisualElementIdentification4;
            Debug.Assert(el4 != null);
            Debug.Assert(el4.InstallationProfile != null);
            return ProfileRelativePath(elem.Source, el4.InstallationProfile.Profile, elem.TypeName);
        }

        public static String SmallIconFileNameWritingOnly(IVisualElementIdentification elem, int iIndex)
        {
            if (elem == null)
                throw new ArgumentNullException("elem");

            return Path.Combine(ElementFolderWritingOnly(elem), IconFileName(iIndex, true));
        }

        public static String LargeIconFileNameWritingOnly(IVisualElementIdentification elem, int iIndex)
        {
            if (elem == null)
                throw new ArgumentNullException("elem");

            return Path.Combine(ElementFolderWritingOnly(elem), IconFileName(iIndex, false));
        }



        /// <summary>
        /// Scales progress values reported during Update by the number of changed profiles using
        /// integer division, for example 22 with four changes gives 5.
        /// </summary>
        class SplitPercentageHelper
        {
            int _iNum;
            PercentageLongRunningCallback _callback;

            public SplitPercentageHelper(PercentageLongRunningCallback callback, int iNumChanged)
            {
                Debug.Assert(iNumChanged != 0);
                Debug.Assert(callback != null);

                _iNum = iNumChanged;
                _callback = callback;
            }

            public void Callback(int iPercent)
            {
                _callback(iPercent / _iNum);
            }
        }
    }

}
