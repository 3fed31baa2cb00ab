/*
 * Resolves which libraries a visualization library relies on. Placeholder names of the form
 * Company_Title are mapped to concrete library display names and kept in a
 * LibraryPlaceholderDefinitions list, where the first entry added for each placeholder wins.
 * LibrariesInformationUtil fills such lists from a library's project info attributes, its
 * dependencies, a visualization profile or repository content. Display names are split through
 * ILibraryLoader3.ParseDisplayName. It also reads plugin-related properties and dependent-library
 * lists from the project info object of a library project that is already loaded. Those values are
 * found by matching the display name against the ids of library projects.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualElemRepository.Profiles;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.Controls;
using System.Windows.Forms;
using PELTELOR.ElreVia.ProjectInfoObject;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.POUImage;
using PELTELOR.ElreVia.PInvoke;

namespace PELTELOR.ElreVia.VisualElemRepository
{
    /// <summary>
    /// Ordered list of placeholder-to-display-name pairs. Placeholders are unique when compared
    /// case-insensitively, and the resolution of the first occurrence is kept. MainLibDisplayName
    /// names the library the list was built for and is never part of the list itself.
    /// </summary>
    internal class LibraryPlaceholderDefinitions : IEnumerable<LibraryPlaceholderDefinition>
    {
        private string _stMainLibDisplayName;
        private List<LibraryPlaceholderDefinition> _list = new List<LibraryPlaceholderDefinition>();

        public LibraryPlaceholderDefinitions(string stMainLibDisplayName)
        {
            if (stMainLibDisplayName == null)
                throw new ArgumentNullException("stMainLibDisplayName");

            _stMainLibDisplayName = stMainLibDisplayName;
        }

        /// <summary>
        /// Adds only the profile libraries used as element libraries. A null profile leaves the
        /// list empty. Their placeholders are built from title and company, and each resolves to
        /// that library's display name.
        /// </summary>
        public LibraryPlaceholderDefinitions(string stMainLibDisplayName, VisualizationProfile profile)
            : this(stMainLibDisplayName)
        {
            if (profile != null)
            {
                foreach (SingleLibraryInformation info in profile.ProfileInfo.Libraries._Libraries)
                {
                    if (info.UsageType == VisuLibraryUsage.ElementLibrary)
                        AddIfNew(LibrariesInformationUtil.VisuLibraryPlaceholderName(info.Title, info.Company)
                                , info.DisplayName);
                }
            }
        }
        
        /// <summary>
        /// Adds one entry per distinct installation library of the repository elements. Each name
        /// must parse as a display name, otherwise the placeholder helper throws.
        /// </summary>
        public LibraryPlaceholderDefinitions(string stMainLibDisplayName, IRepositoryContent content)
            : this(stMainLibDisplayName)
        {
            Debug.Assert(content != null, "content != null");

            foreach (IVisualElementIdentification sign in content.Elements)
            {
                AddIfNew(LibrariesInformationUtil.VisuLibraryPlaceholderName(sign.InstallationLibrary), sign.InstallationLibrary);                
            }
        }

        public string MainLibDisplayName
        {
            get { return _stMainLibDisplayName; }
        }

        #region IEnumerable Members

        public IEnumerator<LibraryPlaceholderDefinition> GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _list.GetEnumerator();
        }
        /// <summary>
        /// Linear, case-insensitive check, so "Vendor_Lib" and "VENDOR_LIB" count as the same
        /// placeholder. A duplicate is silently ignored rather than replacing the earlier
        /// resolution.
        /// </summary>
        public void AddIfNew(string stPlaceholder, string stResolution)
        {
            foreach (LibraryPlaceholderDefinition def in _list)
            {
                if (def.Placeholder.Equals(stPlaceholder, StringComparison.OrdinalIgnoreCase))
                    return;
            }
            
            _list.Add(new LibraryPlaceholderDefinition(stPlaceholder, stResolution));
        }
        #endregion

        public int Count
        {
            get { return _list.Count; }
        }

        /// <summary>
        /// Runs through AddIfNew, so entries already present keep their resolution and only
        /// placeholders that are new here are appended in their original order.
        /// </summary>
        internal void Merge(LibraryPlaceholderDefinitions placeholdersToMerge)
        {
            Debug.Assert(placeholdersToMerge != null, "placeholdersToMerge != null");

            foreach (LibraryPlaceholderDefinition def in placeholdersToMerge._list)
            {
                AddIfNew(def.Placeholder, def.Resolution);
            }
        }
    }

    internal static class LibrariesInformationUtil
    {
        /// <summary>
        /// Creates from the titles the placeholder name.
        /// </summary>
        /// <param name="stTitle">Can't be null.</param>
        /// <param name="stCompany">Can't be null.</param>
        /// <returns></returns>
        public static string VisuLibraryPlaceholderName(string stTitle, string stCompany)
        {
            if (stTitle == null)
                throw new ArgumentNullException("stTitle");
            if (stCompany == null)
                throw new ArgumentNullException("stCompany");

            // The company comes first. Title "Lib" with company "Vendor" gives "Vendor_Lib", the
            // same shape as the display-name overload produces.
            return string.Format("{0}_{1}", stCompany, stTitle);
        }

        /// <summary>
        /// Creates the placeholder name from a library display name.
        /// </summary>
        /// <param name="stDisplayName">Can't be null.</param>        
        /// <returns></returns>
        public static string VisuLibraryPlaceholderName(string stDisplayName)
        {
            if (stDisplayName == null)
                throw new ArgumentNullException("stDisplayName");

            // Unlike the other callers in this class, this overload cannot skip the work when the
            // loader is missing, so it fails loudly with an exception.
            ILibraryLoader3 libLoader = Common.LibraryLoader3;
            if (libLoader == null)
            {
                Debug.Fail("ILibraryLoader3 not supported");
                throw new InvalidOperationException("Visu repository requires ILibraryLoader3");
            }

            string stTitle;
            string stVersion;
            string stCompany;

            // Only the title and company parts of the display name go into the placeholder. Two
            // versions of the same library therefore map to the same name.
            if (libLoader.ParseDisplayName(stDisplayName, out stTitle, out stVersion, out stCompany))
            {
                return string.Format("{0}_{1}", stCompany, stTitle);
            }
            else
            {
                throw new ArgumentException("No valid library display name", "stDisplayName");
            }
            
        }

        /// <summary>
        /// Reads plugin-related attributes from the project info of the loaded library project. Any
        /// attribute that is absent keeps its initial value: false, Guid.Empty or null. If the
        /// library has no project info object, all defaults are returned.
        /// </summary>
        public static LibraryPropertiesInformation GetLibraryPropertyInformation(string stLibDisplayName)
        {
            bool bUsedDevicePlaceholders = false;
            bool bVisuDoIecCodeConversion = false;
            Guid updatesGuid = Guid.Empty;
            string stVersionConstraint = null;           //init values                                                               
            string stNecessaryChangesVisu = null;        //init values                                                               
            string stNecessaryChangesLibs = null;        //init values                                                               
            string stLanguageModelVersion = null;

            // The library has to be loaded as a project already. The lookup matches the display
            // name against the project id, and the result is used without a further null check.
            IProject project = GetProjectByLibDisplayName(stLibDisplayName);
            Debug.Assert(project != null);

            IProjectInfoObject proInfo = GetProjectInfoObjectIfAvailable(project.Handle);
            
            if (proInfo != null)
            {

                //PluginVersionConstraint
                stVersionConstraint = (string)proInfo.GetValue("PluginVersionConstraint");

                // UsesDevicePlaceholders
                bUsedDevicePlaceholders = proInfo.ContainsValue("UsesDevicePlaceholders");

                // VisuDoIecCodeConversion
                bVisuDoIecCodeConversion = proInfo.ContainsValue("VisuDoIecCodeConversion") &&
                    proInfo.GetValue("VisuDoIecCodeConversion") is bool && (bool)proInfo.GetValue("VisuDoIecCodeConversion");

                //VisuUpdatesProviderGuid
                if (proInfo.ContainsValue("VisuUpdatesProviderGuid"))
                {
                    try
                    {
                        // A GUID string that cannot be parsed is wrapped in
                        // InvalidUpdateProviderGuid, so callers see one specific exception type
                        // instead of a format error.
                        updatesGuid = new Guid((string)proInfo.GetValue("VisuUpdatesProviderGuid"));
                    }
                    catch (Exception e)
                    {
                        throw new InvalidUpdateProviderGuid(e);
                    }
                }

                //PropertyNameNecessaryChanges
                stNecessaryChangesVisu = (string)proInfo.GetValue("VisuUpdatesNecessaryChanges");
                stNecessaryChangesLibs = (string)proInfo.GetValue("LibraryUpdatesNecessaryChanges");

                //LanguageModelVersion
                if (proInfo.ContainsValue("LanguageModelVersion"))
                {
                    stLanguageModelVersion = (string)proInfo.GetValue("LanguageModelVersion");
                }
            }

            return new PELTELOR.ElreVia.VisualElemRepository.LibraryPropertiesInformation(bUsedDevicePlaceholders, stVersionConstraint,
                updatesGuid, stNecessaryChangesVisu, stNecessaryChangesLibs, bVisuDoIecCodeConversion, stLanguageModelVersion);
        }

        /// <summary>
        /// Checks if for this library Visu Library Description meta object is set and valid.
        /// </summary>
        /// <param name="lib">Can't be null.</param>
        /// <returns>Null if the libarary provied no Visu base libraries definitions.</returns>
        public static LibraryPlaceholderDefinitions CreateVisuLibraryPlaceholderDefinitionsIf(IManagedLibrary lib)
        {
            // Returns null when no placeholder was found at all, so callers can tell a library
            // without visualization base libraries from one that has them.
            if (lib == null)
                throw new ArgumentNullException("lib");
            
            Debug.Assert(lib.ProjectInfo != null);
            Debug.Assert(lib.Dependencies != null);

            LibraryPlaceholderDefinitions ret =
                new LibraryPlaceholderDefinitions(lib.DisplayName);

            #region search for the VisuBaseLibrariesAsUsed attribute

            // VisuBaseLibrariesAsUsed holds library titles only. Each title is resolved against
            // the library's own dependencies, and every dependency with a matching title and a
            // parseable name is added. The library itself is added only on this path, after its
            // dependencies.
            if (lib.ProjectInfo.ContainsValue("VisuBaseLibrariesAsUsed"))
            {
                // get all titles.
                string[] titles = LibraryTitlesFromProjectInfo(lib.ProjectInfo
                    , "VisuBaseLibrariesAsUsed");

                foreach (string title in titles)
                {
                    string stTrimmedTitle = title.Trim();
                    //search for matching library for title
                    foreach (string stReferencedLib in lib.Dependencies)
                    {
                        ILibraryLoader3 libLoader = Common.LibraryLoader3;
                        if (libLoader != null)
                        {
                            string stTitle;
                            string stVersion;
                            string stCompany;
                            if (libLoader.ParseDisplayName(stReferencedLib, out stTitle, out stVersion, out stCompany))
                            {
                                // The match is on title alone, compared case-insensitively, so
                                // version and company come from the dependency that matched.
                                if (stTitle.Equals(stTrimmedTitle, StringComparison.OrdinalIgnoreCase))
                                {
                                    ret.AddIfNew(VisuLibraryPlaceholderName(stTitle
                                        , stCompany)
                                        , stReferencedLib);
                                }
                            }
                        }
                    }
                }
                // Add the own library
                ret.AddIfNew(VisuLibraryPlaceholderName(lib.Title, lib.Company)
                    , lib.DisplayName);
            }

            #endregion
                                    
            // Exact entries are added after the as-used entries. Because AddIfNew keeps the first
            // entry, an as-used match wins over an exact entry that has the same placeholder.
            AddExactlyReferencedBaseLibraries(ret, lib.ProjectInfo);

            if (ret.Count == 0)
                return null;
            else
                return ret;
        }

        /// <summary>
        /// Throws LibraryNotInstalledException when the display name does not resolve to a library,
        /// rather than returning null.
        /// </summary>
        public static LibraryPlaceholderDefinitions CreateVisuLibraryPlaceholderDefinitionsIf(string stLibDisplayName)
        {
            if (stLibDisplayName == null)
                throw new ArgumentNullException("stLibDisplayName");

            IManagedLibrary lib = Utilities.FindLibraryByDisplayName(stLibDisplayName);
            if (lib == null)
            {
                throw new LibraryNotInstalledException(stLibDisplayName);
            }

            return CreateVisuLibraryPlaceholderDefinitionsIf(lib);
        }

        /// <summary>
        /// VisuBaseLibrariesExact holds full display names. Each one resolves to itself with no
        /// lookup in the dependencies. Entries that do not parse are skipped, and nothing is added
        /// when the loader is unavailable.
        /// </summary>
        private static void AddExactlyReferencedBaseLibraries(LibraryPlaceholderDefinitions ret
            , IProjectInfoObject proInfo)
        {
            if (proInfo.ContainsValue("VisuBaseLibrariesExact"))
            {
                string[] titles = LibraryTitlesFromProjectInfo(proInfo
                    , "VisuBaseLibrariesExact");

                ILibraryLoader3 libLoader = Common.LibraryLoader3;
                if (libLoader != null)
                {
                    foreach (string stTitle in titles)
                    {
                        string stTrimmedTitle = stTitle.Trim();
                        string stTitle2;
                        string stVersion;
                        string stCompany;
                        if (libLoader.ParseDisplayName(stTrimmedTitle, out stTitle2, out stVersion, out stCompany))
                        {
                            ret.AddIfNew(VisuLibraryPlaceholderName(stTitle2
                                        , stCompany)
                                        , stTrimmedTitle);
                        }
                    }  
                }
                
            }            
        }

        /// <summary>
        /// Returns an empty array when the attribute value is null. Otherwise the text is split on
        /// ';' without trimming, so every caller trims each entry itself.
        /// </summary>
        private static string[] LibraryTitlesFromProjectInfo(IProjectInfoObject projectInfo
            , string stAttribute)
        {
            object value = projectInfo.GetValue(stAttribute);
            if (value == null)
                return new string[0];                

            return value.ToString().Split(';');
        }

        /// <summary>
        /// Searches the project's referenced libraries for one whose title matches
        /// case-insensitively and returns the first matching display name. stCompany then holds
        /// that library's company. When nothing matches, or the loader is missing, both the result
        /// and stCompany are null.
        /// </summary>
        private static string GetDisplayNameByReferencedLibraryAndTitleIfAvailable(int iProjectHandle, string stTitleToSearch
            , out string stCompany)
        {
            Debug.Assert(stTitleToSearch != null);

            ILibraryLoader3 libLoader = Common.LibraryLoader3;
            if (libLoader != null)
            {
                string[] retLibs = libLoader.GetReferencedLibraries(iProjectHandle, Guid.Empty, null, null);
                foreach (string stRetLib in retLibs)
                {
                    string stTitle;
                    string stVersion;
                    if (libLoader.ParseDisplayName(stRetLib, out stTitle, out stVersion, out stCompany))
                    {
                        if (String.Compare(stTitle, stTitleToSearch, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // we have found the library
                            return stRetLib;
                        }
                    }
                }
            }

            stCompany = null;
            return null;
        }

        /// <summary>
        /// Returns null when the project has no project info object, so every caller has to handle
        /// a missing object.
        /// </summary>
        public static IProjectInfoObject GetProjectInfoObjectIfAvailable(int iProjectHandle)
        {
            if (SystemInstances.ObjectMgr.ExistsObject(iProjectHandle,Guids.ProjectInfoObject))
            {
                IMetaObject proInfoMetaObj = SystemInstances.ObjectMgr.GetObjectToRead(iProjectHandle
                                                                                    , Guids.ProjectInfoObject);
                return (IProjectInfoObject)proInfoMetaObj.Object;
            }
            else
            {
                return null;
            }
        }    

        /// <summary>
        /// Only library projects are considered, with ids compared case-insensitively. The first
        /// match is returned, or null when there is none.
        /// </summary>
        private static IProject GetProjectByLibDisplayName(string stLibDisplayName)
        {
            // get the needed lib
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
            {
                if (project.Library &&
                    string.Compare(project.Id, stLibDisplayName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return project;
                }
            }

            return null;
        }

        /// <summary>
        /// AdditionalLibsToLoadAsUsed wins over AdditionalLibsToLoad when both are set. The as-used
        /// form lists titles that are turned into referenced display names, and the plain form
        /// returns its trimmed names unchanged. With neither attribute, or without project info,
        /// the result is an empty array.
        /// </summary>
        public static string[] GetDependantLibrariesFromLoadedLib(string stLibDisplayName)
        {
            IProject project = GetProjectByLibDisplayName(stLibDisplayName);
            Debug.Assert(project != null);

            IProjectInfoObject proInfo = GetProjectInfoObjectIfAvailable(project.Handle);
            if (proInfo != null)
            {
                // give preference to plugin properties as used
                if (proInfo.ContainsValue("AdditionalLibsToLoadAsUsed"))
                {
                    string[] stDisplayNames = proInfo.GetValue("AdditionalLibsToLoadAsUsed").ToString().Split(';');

                    // trim the names
                    for (int iDisplayNames = 0; iDisplayNames < stDisplayNames.Length; iDisplayNames++)
                    {
                        stDisplayNames[iDisplayNames] = stDisplayNames[iDisplayNames].Trim();
                    }

                    List<string> displayNamesReferenceLibs = new List<string>();
                    foreach (string stDisplayName in stDisplayNames)
                    {
                        // compare them to the dependencies
                        string stCompany;
                        // Titles that match no referenced library are dropped, so the result can
                        // be shorter than the attribute list.
                        string stFoundDisplayName = GetDisplayNameByReferencedLibraryAndTitleIfAvailable(
                            project.Handle, stDisplayName, out stCompany);

                        if (stFoundDisplayName != null)
                        {
                            displayNamesReferenceLibs.Add(stFoundDisplayName);
                        }
                    }
                    return displayNamesReferenceLibs.ToArray();
                }
                else if (proInfo.ContainsValue("AdditionalLibsToLoad"))
                {
                    // These entries are not checked against the references, and empty entries from
                    // stray separators stay in the result.
                    string[] stDisplayNames = proInfo.GetValue("AdditionalLibsToLoad").ToString().Split(';');

                    // trim the names
                    for (int iDisplayNames = 0; iDisplayNames < stDisplayNames.Length; iDisplayNames++)
                    {
                        stDisplayNames[iDisplayNames] = stDisplayNames[iDisplayNames].Trim();
                    }                    
                    return stDisplayNames;
                }
                
            }

            // An empty array rather than null, so callers can loop over the result without a
            // check.
            return new string[0];
        }
    }
}
