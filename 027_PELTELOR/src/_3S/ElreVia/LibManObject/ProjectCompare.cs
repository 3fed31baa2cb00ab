/*
 * Resolves library placeholder names to concrete library names, keeps two library-management
 * option values, and moves local libraries into and out of project archives. PlaceholderResolution
 * tries, in order, a redirection stored on a library object below an application, the device
 * target settings, plug-in second-level resolvers, the library profile and finally the default
 * library, then turns a known library into its display name and default namespace.
 * MappingResolution asks plug-in mapping providers for a per-application mapping and falls back to
 * the placeholder name itself. LicenseLibPlaceholderResolution answers only the 3SLicense
 * placeholder, choosing a fixed library by compiler version. ProjectArchiveCategory lists open
 * library projects as "name   filename" items, copies their files into the archive, and on extract
 * installs them inside a repository compound operation that FinishArchiveItems ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.LibManObject
{
	#region OptionsHelper

	/// <summary>
	/// Static accessors for two values kept under one fixed sub key of the user option root; being
	/// abstract with only static members, it is used through the type and cannot be instantiated
	/// directly.
	/// </summary>
	internal abstract class OptionsHelper {
		private static readonly string REPOSITORIES = "Repositories";
		private static readonly string UNMANAGED_LIBRARY_MAPPING = "UnmanagedLibraryMapping";
		/// <summary>
		/// Both values live under this sub key, so changing it would hide every value stored under
		/// the old one from these properties.
		/// </summary>
		private static readonly string SUB_KEY = "{743BB663-138C-4141-903E-C0CE1DD0588E}";

        public static System.Collections.ArrayList Repositories
        {
            get
            {
                // The stored value is returned only when it exists with exactly the ArrayList
                // type; anything else yields a new empty list that is not stored, so changes to it
                // persist only if assigned back through the setter.
                if( OptionKey.HasValue( REPOSITORIES, typeof( System.Collections.ArrayList ) ) ) {
                    return (System.Collections.ArrayList)OptionKey[REPOSITORIES];
                }
                return new System.Collections.ArrayList();
            }

            set
            {
                OptionKey[REPOSITORIES] = value;
            }
        }

        public static System.Collections.Hashtable UnmanagedLibraryMapping
        {
            get
            {
                // Same rule as Repositories: a missing or differently typed value gives a fresh,
                // unstored empty Hashtable.
                if( OptionKey.HasValue( UNMANAGED_LIBRARY_MAPPING, typeof( System.Collections.Hashtable ) ) ) {
                    return (System.Collections.Hashtable)OptionKey[UNMANAGED_LIBRARY_MAPPING];
                }
                return new System.Collections.Hashtable();
            }

            set
            {
                OptionKey[UNMANAGED_LIBRARY_MAPPING] = value;
            }
        }

        private static IOptionKey OptionKey
        {
            get
            {
                // The key is fetched again through CreateSubKey on the user root on every access
                // rather than cached, so getter and setter always go through the same sub key.
                return SystemInstances.OptionStorage.GetRootKey( OptionRoot.User ).CreateSubKey( SUB_KEY );
            }
        }
    }

	#endregion
    #region PlaceholderResolution

    [PELTELOR.ElreVia.Core.Components.TypeGuid( "{b303f5ce-75ff-4668-a777-7da8debb449c}" )]
    public class PlaceholderResolution : ILibraryPlaceholderResolution3 {
        /// <summary>
        /// Filled on the first call of Do2ndLevelLibResolution and then reused for the life of the
        /// instance, so resolver plug-ins registered later are not picked up.
        /// </summary>
        private LList<ISecondLevelPlaceholderResolution> _2ndLevelResolvers;

        public string ResolvePlaceholder( ITargetSettings tarset, string stPlaceholderName, string stDefaultLibrary, out string stDefaultNamespace ) {
            // Only a second-level resolver or a library found at the end replaces this empty
            // namespace.
            stDefaultNamespace = string.Empty;    //default

            // 1. target-settings:
            string stPath = string.Format( "library-management\\placeholder-libraries\\{0}", stPlaceholderName );
            string stResolution = null;
            // With a null tarset stResolution stays null, so the chain moves straight on to the
            // dynamic resolvers.
            if( tarset != null ) stResolution = tarset.GetStringValue( stPath, null );

            // 2.dynamic resolution(2nd level resolution):
            if( stResolution == null || stResolution == string.Empty ) {
                string stDefaultNamespace2;
                // A non-null answer from a resolver returns at once, skipping the profile and the
                // managed-library lookup, so the resolver's own string and namespace are used as
                // they are.
                string res = Do2ndLevelLibResolution( tarset, stPlaceholderName, stDefaultLibrary, out stDefaultNamespace2 );
                if( res != null ) {
                    stDefaultNamespace = stDefaultNamespace2;
                    return res;
                }
            }

            // 2.5 library-profile resolution.
            if( string.IsNullOrEmpty( stResolution ) && (System.Version)Common.CompilerVersionManager.CompilerVersionToUse() >= new System.Version( 3, 4, 0, 0 ) ) {
	    		if( Common.ManagedLibraryMgr is IManagedLibraryManager5 && ((IManagedLibraryManager5)Common.ManagedLibraryMgr).LibraryProfileMgr != null ) {
		    		ILibraryProfileEntry entry = ((IManagedLibraryManager5)Common.ManagedLibraryMgr).LibraryProfileMgr.Resolve( stPlaceholderName );
			    	if( entry != null ) {
				    	stResolution = entry.Resolution;
				    }
                }
        	}

            // 3. default-library:
		    if( tarset == null && string.IsNullOrEmpty( stResolution ) ) {
                // Without a tarset this branch always returns here, before the managed-library
                // lookup, so the caller gets no display name and the namespace stays empty.
                stResolution = stDefaultLibrary;
                // We don't have a tarset. stDefaultLibrary could be a wildcard
                // working with the latest placeholder. (So we try to get the latest version.)
                if( (System.Version)Common.CompilerVersionManager.CompilerVersionToUse() >= new System.Version( 3, 5, 2, 0 ) ) {
			        if( Common.ManagedLibraryMgr is IManagedLibraryManager5 && ((IManagedLibraryManager5)Common.ManagedLibraryMgr).LibraryProfileMgr is ILibraryProfileManager3 ) {
	    		        ILibraryProfileEntry entry = ((ILibraryProfileManager3)((IManagedLibraryManager5)Common.ManagedLibraryMgr).LibraryProfileMgr).Resolve( stPlaceholderName, true );
			            if( entry != null ) {
				            stResolution = entry.Resolution;
				        }
                    }
                }
                return stResolution;
            }
            // Any target settings supplied by tarset take priority in resolution.

            if( string.IsNullOrEmpty( stResolution ) ) {
                // When the compiler handles a 'null' and '' difference we use null
                // and therefore recognize that there is no location we should resolve/compile.
                if( (System.Version)Common.CompilerVersionManager.CompilerVersionToUse() >= new System.Version( 3, 3, 1, 0 ) )
                    stResolution = null;
                else
                    return stDefaultLibrary;
            }

            IManagedLibrary managedLib = null;
            IManagedLibraryRepository dummy;
            if( stResolution != null ) {
                managedLib = ((IManagedLibraryManager)ManagedLibraryManager.Singleton).FindLibrary( stResolution, out dummy );
            }

            // A name no repository knows is passed back unchanged with an empty namespace.
            if( managedLib == null ) {
                // unknown library -> don't try to resolve:
                return stResolution;
            }

            stDefaultNamespace = Common.GetDefaultNamespace( managedLib );
            // The cast requires every found library to implement IManagedLibrary2; the display
            // name, not the raw resolution string, is what callers receive here.
            return ((IManagedLibrary2)managedLib).DisplayName;
        }

        /// <summary>
        /// Same chain as the short overload, preceded by a redirection lookup when
        /// bConsiderRedirection is set; stResolutionInfo reports which step produced the result and
        /// bHasBeenRedirected tells whether a redirection was used.
        /// </summary>
        public string ResolvePlaceholder( ITargetSettings tarset, System.Guid appObjectGuid, string stPlaceholderName, string stDefaultLibrary, bool bConsiderRedirection, out string stDefaultNamespace, out string stResolutionInfo, out bool bHasBeenRedirected ) {
            stDefaultNamespace = string.Empty;    //default
            stResolutionInfo = null;
            string stResolution = null;
            bHasBeenRedirected = false;

            // With no primary project the redirection check is skipped entirely.
            IProject project = SystemInstances.Engine.Projects.PrimaryProject;

            // check placeholder resolution redirections:
            if( bConsiderRedirection && stPlaceholderName != null && project != null ) {
                // if specific appObjectGuid is give, try that one first:

                System.Guid[] subGuids;
                if( appObjectGuid == Guid.Empty ) {
                    if( (System.Version)Common.CompilerVersionManager.CompilerVersionToUse() >= new System.Version( 3, 5, 1, 0 ) )
                        subGuids = SystemInstances.ObjectMgr.GetAllObjects( project.Handle );
                    else
                        subGuids = new System.Guid[0];
                } else {
                    if( SystemInstances.ObjectMgr.ExistsObject( project.Handle, appObjectGuid ) )
                        subGuids = SystemInstances.ObjectMgr.GetMetaObjectStub( project.Handle, appObjectGuid ).SubObjectGuids;
                    else
                        subGuids = new System.Guid[0];
                }

                // Stops at the first matching library object whose redirection covers this
                // placeholder; with an empty appObjectGuid only objects whose parent guid is
                // Guid.Empty pass the parent test below.
                foreach( System.Guid guidSubObject in subGuids ) {
                    IMetaObjectStub m = SystemInstances.ObjectMgr.GetMetaObjectStub( project.Handle, guidSubObject );

                    // ObjectType is tested with IsAssignableFrom, so any type implementing
                    // ILibManObject qualifies, but only ILibManObject5 instances are read for
                    // redirections.
                    if( m.ParentObjectGuid == appObjectGuid && typeof( ILibManObject ).IsAssignableFrom( m.ObjectType ) ) {
                        // found library-object that is subobject of appObject

                        IMetaObject metaObjSub = SystemInstances.ObjectMgr.GetObjectToRead( project.Handle, guidSubObject );
                        ILibManObject5 libManObj = metaObjSub.Object as ILibManObject5;
                        if( libManObj != null && libManObj.PlaceholderRedirection != null ) {
                            // A null result means this object has no redirection for the
                            // placeholder, and the search continues with the next sub-object.
                            stResolution = libManObj.PlaceholderRedirection.GetRedirectedPlaceholderResolution( stPlaceholderName );
                            if( stResolution != null ) {
                                // found placeholder redirection entry for requested placeholder '{stPlaceholderName}'
                                stResolutionInfo = Strings.ResolutionInfoRedirection;
                                bHasBeenRedirected = true;
                                break;
                            }
                        }
                    }
                }
            }

            // 1. target-settings:
            var stPath = string.Format( "library-management\\placeholder-libraries\\{0}", stPlaceholderName );
            // Target settings are read only when no redirection was found; the info is set to
            // device even if the value turns out missing, and later steps overwrite it.
            if( stResolution == null && tarset != null ) {
                stResolution = tarset.GetStringValue( stPath, null );
                stResolutionInfo = Strings.ResolutionInfoDevice;
            }

            // 2.dynamic resolution(2nd level resolution):
            if( stResolution == null || stResolution == string.Empty ) {
                string stDefaultNamespace2;
                // Unlike the short overload, a resolver hit is also tagged with second-level
                // resolution info before returning.
                string res = Do2ndLevelLibResolution( tarset, stPlaceholderName, stDefaultLibrary, out stDefaultNamespace2 );
                if( res != null ) {
                    stDefaultNamespace = stDefaultNamespace2;
                    stResolutionInfo = Strings.ResolutionInfo2ndLevel;
                    return res;
                }
            }

            // 2.5 library-profile resolution.
        	if( string.IsNullOrEmpty( stResolution ) && (System.Version)Common.CompilerVersionManager.CompilerVersionToUse() >= new System.Version( 3, 4, 0, 0 ) ) {
	    		if( Common.ManagedLibraryMgr is IManagedLibraryManager5 && ((IManagedLibraryManager5)Common.ManagedLibraryMgr).LibraryProfileMgr != null ) {
		    		ILibraryProfileEntry entry = ((IManagedLibraryManager5)Common.ManagedLibraryMgr).LibraryProfileMgr.Resolve( stPlaceholderName );
			    	if( entry != null ) {
				    	stResolution = entry.Resolution;
				    	// The profile tag replaces the device tag only when an entry is found.
				    	stResolutionInfo = Strings.ResolutionInfoLibraryProfile;
				    }
			    }
            }

            // 3. default-library:
		    if( tarset == null && string.IsNullOrEmpty( stResolution ) ) {
                stResolutionInfo = Strings.ResolutionInfoDefaultLibrary;
                stResolution = stDefaultLibrary;
                // We don't have a tarset. stDefaultLibrary could be a wildcard
                // working with the latest placeholder. (So we try to get the latest version.)
                if( (System.Version)Common.CompilerVersionManager.CompilerVersionToUse() >= new System.Version( 3, 5, 2, 0 ) ) {
			        if( Common.ManagedLibraryMgr is IManagedLibraryManager5 && ((IManagedLibraryManager5)Common.ManagedLibraryMgr).LibraryProfileMgr is ILibraryProfileManager3 ) {
	    		        ILibraryProfileEntry entry = ((ILibraryProfileManager3)((IManagedLibraryManager5)Common.ManagedLibraryMgr).LibraryProfileMgr).Resolve( stPlaceholderName, true );
			            if( entry != null ) {
				            stResolution = entry.Resolution;
				        }
                    }
                }
                return stResolution;
            }
            // Any target settings supplied by tarset take priority in resolution.

            if( string.IsNullOrEmpty( stResolution ) ) {
                // When the compiler handles a 'null' and '' difference we use null
                // and therefore recognize that there is no location we should resolve/compile.
                if( (System.Version)Common.CompilerVersionManager.CompilerVersionToUse() >= new System.Version( 3, 3, 1, 0 ) ) {
                    // Both values become null, so a caller sees neither a library nor a source;
                    // the device tag set earlier for a missing setting is cleared here.
                    stResolution = null;
                    stResolutionInfo = null;
                } else {
                    // Older compilers fall back to the default library and report it as such.
                    stResolutionInfo = Strings.ResolutionInfoDefaultLibrary;
                    return stDefaultLibrary;
                }
            }

            IManagedLibrary managedLib = null;
            IManagedLibraryRepository dummy;
            if( stResolution != null ) {
                managedLib = ((IManagedLibraryManager)ManagedLibraryManager.Singleton).FindLibrary( stResolution, out dummy );
            }

            // Unknown names return as they are, keeping whatever info tag the chain set.
            if( managedLib == null ) {
                // unknown library -> don't try to resolve:
                return stResolution;
            }

            stDefaultNamespace = Common.GetDefaultNamespace( managedLib );
            return ((IManagedLibrary2)managedLib).DisplayName;
        }

        /// <summary>
        /// Read by reflection from the class's own TypeGuid attribute on every access; the [0]
        /// index relies on that attribute being present on the class.
        /// </summary>
        public static System.Guid TypeGuid {
            get {
                return ((PELTELOR.ElreVia.Core.Components.TypeGuidAttribute)typeof(PlaceholderResolution).GetCustomAttributes( typeof(PELTELOR.ElreVia.Core.Components.TypeGuidAttribute), false )[0]).Guid;
            }
        }

        /// <summary>
        /// On first use, creates one instance of each plug-in type registered for
        /// ISecondLevelPlaceholderResolution; types whose creation throws are left out. Resolvers
        /// are then asked in list order and the first non-null answer wins together with its
        /// namespace; if none answers, both result and namespace are null.
        /// </summary>
        private string Do2ndLevelLibResolution( ITargetSettings targetSettings, string stPlaceholderName, string stDefaultLibrary, out string stDefaultNamespace ) {
            string stDefaultNamespace2 = default( string );
            if( _2ndLevelResolvers == null ) {
                _2ndLevelResolvers = new LList<ISecondLevelPlaceholderResolution>();
                foreach( Guid type in SystemInstances.Engine.ComponentManager.PlugInCache.GetTypesFast( typeof( ISecondLevelPlaceholderResolution ).FullName, null ) ) {
                    try {
                        _2ndLevelResolvers.Add( (ISecondLevelPlaceholderResolution)SystemInstances.Engine.ComponentManager.CreateInstance( type ) );
                    } catch { }
                }
            }

            foreach( ISecondLevelPlaceholderResolution resolver in _2ndLevelResolvers ) {
                // This class's TypeGuid is passed so each resolver knows which resolution
                // component is calling.
                string res = resolver.ResolvePlaceholder( targetSettings, TypeGuid, stPlaceholderName, stDefaultLibrary, out stDefaultNamespace2 );
                if( res != null ) {
                    // found library for placeholder: '{stPlaceholderName}' = '{res}'
                    stDefaultNamespace = stDefaultNamespace2;
                    return res;
                }
            }
            // Callers copy the namespace only when the result is non-null, so this null never
            // reaches them.
            stDefaultNamespace = null;
            return null;
        }

        /// <summary>
        /// Collects names from the tarset's placeholder-libraries subsection and from all
        /// library-profile entries into a set, so a name present in both appears once. A null
        /// tarset or a missing section or subsection yields only profile names, through the null
        /// checks at each level.
        /// </summary>
        public string[] GetPlaceholderNames( ITargetSettings tarset ) {
            var names = new LHashSet<string>();
            var lmpTarsetSection = tarset != null ? tarset.Sections[ "library-management" ] : null;
            var phtholderSect = lmpTarsetSection != null ? lmpTarsetSection.SubSections[ "placeholder-libraries" ] : null;
            if( phtholderSect != null ) {
                foreach( ITargetSetting setting in phtholderSect.Settings ) {
                    names.Add( setting.Name );
                }
            }

            ILibraryProfileManager lpMgr = Common.ManagedLibraryMgr is IManagedLibraryManager5 ? ((IManagedLibraryManager5)Common.ManagedLibraryMgr).LibraryProfileMgr : null;
            if( lpMgr != null ) {
                foreach( ILibraryProfileEntry entry in lpMgr.GetEntries() ) {
                    names.Add( entry.PlaceholderName );
                }
            }

            var res = new string[names.Count];
            // The array is sized from the set's count before copying, so it holds exactly the
            // distinct names.
            names.CopyTo( res );
            return res;
        }
    }

    #endregion

    #region MappingResolution

    [PELTELOR.ElreVia.Core.Components.TypeGuid( "{25D4E584-14FF-45e0-9487-5AAA1FE2A598}" )]
    public class MappingResolution : ILibraryPlaceholderResolutionEx3 {
        /// <summary>
        /// Built lazily on the first resolution and reused afterwards, like the resolver list in
        /// PlaceholderResolution.
        /// </summary>
        private LList<ILibraryMappingProvider> _mappingProviders;

	    /// <summary>
	    /// Resolution info is computed but dropped, and no namespace lookup is done in this
	    /// overload.
	    /// </summary>
	    public string ResolvePlaceholder( System.Guid applicationObjectGuid, string stPlaceholderName, string stDefaultLibrary ) {
            string stResolutionInfo;
            return ResolvePlaceholderInternal( applicationObjectGuid, stPlaceholderName, stDefaultLibrary, out stResolutionInfo );
        }

        public string ResolvePlaceholder( System.Guid applicationObjectGuid, string stPlaceholderName, string stDefaultLibrary, out string stDefaultNamespace ) {
            string stResolutionInfo;
            return ResolvePlaceholder( applicationObjectGuid, stPlaceholderName, stDefaultLibrary, out stDefaultNamespace, out stResolutionInfo );
        }

        /// <summary>
        /// Maps the name first, then looks the mapped name up to find its default namespace; a name
        /// that no repository knows gives a null namespace. If no provider mapped it, the
        /// placeholder name itself is looked up.
        /// </summary>
        public string ResolvePlaceholder( System.Guid applicationObjectGuid, string stPlaceholderName, string stDefaultLibrary, out string stDefaultNamespace, out string stResolutionInfo ) {
            string stLibName = ResolvePlaceholderInternal( applicationObjectGuid, stPlaceholderName, stDefaultLibrary, out stResolutionInfo );

            IManagedLibraryRepository rep;
	        IManagedLibrary lib = ((IManagedLibraryManager)ManagedLibraryManager.Singleton).FindLibrary( stLibName, out rep );
            stDefaultNamespace = lib != null ? Common.GetDefaultNamespace( lib ) : null;

            return stLibName;
        }

        /// <summary>
        /// Asks each mapping provider in list order for a mapping for this application object; the
        /// first non-null answer wins and sets the mapping info. Example: no provider answers, so
        /// the result is stPlaceholderName and the info stays null.
        /// </summary>
        public string ResolvePlaceholderInternal( System.Guid applicationObjectGuid, string stPlaceholderName, string stDefaultLibrary, out string stResolutionInfo ) {
            stResolutionInfo = null;

            if( _mappingProviders == null ) {
                _mappingProviders = new LList<ILibraryMappingProvider>();
                // Provider types come from the component manager's plug-in cache; an instance
                // whose creation throws is left out of the list.
                foreach( Guid type in PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.PlugInCache.GetTypesFast( typeof( ILibraryMappingProvider ).FullName, null ) ) {
                    try {
                        ILibraryMappingProvider instance = (ILibraryMappingProvider)PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.CreateInstance( type );
                        _mappingProviders.Add( instance );
                    } catch { }
                }
            }

            string stMappedLib = null;
            foreach( ILibraryMappingProvider mappingProvider in _mappingProviders ) {
                stMappedLib = mappingProvider.GetMapping( applicationObjectGuid, stPlaceholderName );
                if( stMappedLib != null ) {
                    stResolutionInfo = Strings.ResolutionInfoLibraryMapping;
                    break;
                }
            }

            if( stMappedLib == null ) {
                stMappedLib = stPlaceholderName;
            }

            return stMappedLib;
        }

        public static System.Guid TypeGuid {
            get {
                return ((PELTELOR.ElreVia.Core.Components.TypeGuidAttribute)typeof( MappingResolution ).GetCustomAttributes( typeof( PELTELOR.ElreVia.Core.Components.TypeGuidAttribute ), false )[0]).Guid;
            }
        }
    }

    #endregion

    #region LicenseLibPlaceholderResolution

    /// <summary>
    /// Implement placeholder resolution for 3SLicense placeholder.
    /// This placeholder needs dynamic resolution since it depends
    /// on the compiler version picked in the device.
    /// </summary>
    [PELTELOR.ElreVia.Core.Components.TypeGuidAttribute("{97C3B452-D9FA-4ac2-9D0C-3D420AA6D95B}")]
    public class LicenseLibPlaceholderResolution : ILibraryPlaceholderResolution3
    {
        /// <summary>
        /// Forwards with an empty application guid and redirection off, discarding the resolution
        /// info and the redirection flag.
        /// </summary>
        public string ResolvePlaceholder( ITargetSettings tarset, string stPlaceholderName, string stDefaultLibrary, out string stDefaultNamespace ) {
            string stResolutionInfo;
            bool bHasBeenRedirected;
            return ResolvePlaceholder( tarset, Guid.Empty, stPlaceholderName, stDefaultLibrary, false, out stDefaultNamespace, out stResolutionInfo, out bHasBeenRedirected );
        }

        /// <summary>
        /// Only the exact, case-sensitive name 3SLicense is handled; any other name returns null
        /// with null info and an empty namespace, so other resolvers can answer.
        /// </summary>
        public string ResolvePlaceholder( ITargetSettings tarset, System.Guid appObjectGuid, string stPlaceholderName, string stDefaultLibrary, bool bConsiderRedirection, out string stDefaultNamespace, out string stResolutionInfo, out bool bHasBeenRedirected ) {
            stDefaultNamespace = string.Empty;  // no default namespace for 3SLicense.
            bHasBeenRedirected = false;

            if( stPlaceholderName == "3SLicense" ) {
                stDefaultNamespace = "_3S_LICENSE";
                stResolutionInfo = Strings.ResolutionInfoLicense;

                ICompilerVersionManager vmgr = PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.InstanceFactory.GetSystemInstance( typeof( ICompilerVersionManager ).FullName ) as ICompilerVersionManager;
                if( (System.Version)vmgr.CompilerVersionToUse() >= new System.Version( 3, 5, 3, 0 ) ) {
                    return "3SLicense, 3.5.3.0 (PELTELOR - DorraLix GmbH)";

                } else if( (System.Version)vmgr.CompilerVersionToUse() >= new System.Version( 3, 5, 2, 0 ) ) {
                    return "3SLicense, 3.5.2.0 (PELTELOR - DorraLix GmbH)";

                } else if( (System.Version)vmgr.CompilerVersionToUse() >= new System.Version( 3, 5, 1, 0 ) ) {
                    return "3SLicense, 3.5.1.0 (PELTELOR - DorraLix GmbH)";

                } else if( (System.Version)vmgr.CompilerVersionToUse() >= new System.Version( 3, 5, 0, 40 ) ) {
                    return "3SLicense, 3.5.0.40 (PELTELOR - DorraLix GmbH)";

                } else if( (System.Version)vmgr.CompilerVersionToUse() >= new System.Version( 3, 5, 0, 0 ) ) {
                    return "3SLicense, 3.5.0.0 (PELTELOR - DorraLix GmbH)";

                } else if( (System.Version)vmgr.CompilerVersionToUse() >= new System.Version( 3, 4, 5, 0 ) ) {
                    return "3SLicense, 3.4.5.0 (PELTELOR - DorraLix GmbH)";

                } else if( (System.Version)vmgr.CompilerVersionToUse() >= new System.Version( 3, 4, 4, 0 ) ) {
                    return "3SLicense, 3.4.4.0 (PELTELOR - DorraLix GmbH)";

                } else if( (System.Version)vmgr.CompilerVersionToUse() >= new System.Version( 3, 4, 3, 1 ) ) {
                    return "3SLicense, 3.4.3.1 (PELTELOR - DorraLix GmbH)";

                } else if( (System.Version)vmgr.CompilerVersionToUse() >= new System.Version( 3, 4, 3, 0 ) ) {
                    return "3SLicense, 3.4.3.1 (PELTELOR - DorraLix GmbH)";

                } else if( (System.Version)vmgr.CompilerVersionToUse() >= new System.Version( 3, 4, 2, 0 ) ) {
                    return "3SLicense, 3.4.2.0 (PELTELOR - DorraLix GmbH)";

                } else if( (System.Version)vmgr.CompilerVersionToUse() >= new System.Version( 3, 4, 1, 0 ) ) {
                    return "3SLicense, 3.4.1.0 (PELTELOR - DorraLix GmbH)";

                } else {
                    return "3SLicense, 3.4.0.0 (PELTELOR - DorraLix GmbH)";
                }
            }

            stResolutionInfo = null;
            return null;
        }

        /// <summary>
        /// Advertises only 3SLicense whatever tarset is given.
        /// </summary>
        public string[] GetPlaceholderNames( ITargetSettings tarset ) {
            return new string[] { "3SLicense" };
        }
    }

    #endregion

    #region ProjectArchiveCategory

    [PELTELOR.ElreVia.Core.Components.TypeGuid( "{E179EBB1-79B1-40b1-8583-9F7105500317}" )]
	public class ProjectArchiveCategory : PELTELOR.ElreVia.ProjectArchive.IProjectArchiveCategory2 {
		/// <summary>
		/// A single 64 KiB buffer, static and so shared by every instance, reused by the save,
		/// checksum and extract copy loops.
		/// </summary>
		private static readonly byte[] s_buffer = new byte[64 * 1024];

		#region IProjectArchiveCategory Members

		public string Name {
			get {
				// Both texts are looked up in the resource manager under the Strings type, so they
				// follow the current resources.
				return SystemInstances.Engine.ResourceManager.GetString( typeof( Strings ), "ProjectArchiveCategoryName" );
			}
		}

		public string Description {
			get {
				return SystemInstances.Engine.ResourceManager.GetString( typeof( Strings ), "ProjectArchiveCategoryDescription" );
			}
		}

		public bool SelectByDefault {
            get {
                return true;
            }
		}

		public IEnumerable<string> GetArchiveItemIds( int nProjectHandle ) {
			if( SystemInstances.Engine.Projects.PrimaryProject == null || SystemInstances.Engine.Projects.PrimaryProject.Handle != nProjectHandle )
				return new string[0];

			LList<string> archItemInfos = new LList<string>();

            foreach( IProject project in SystemInstances.Engine.Projects.Projects ) {
                // any kind of Library
                if( ( project.HasAttribute( ProjectAttributes.Library ) || project.HasAttribute( ProjectAttributes.CompiledLibrary ) ) ) {
                    // Local libraries are always compiled project libraries (Project of type 'Library' or 'CompiledLibrary')
                    IManagedLibraryRepository repo;
                    // Projects whose Id no repository knows produce no archive item.
                    IManagedLibrary localLib = ((IManagedLibraryManager)ManagedLibraryManager.Singleton).FindLibrary( project.Id, out repo );

                    if( localLib != null ) {
                        string stArchiveItemInfo = string.Format( "{0}   {1}", localLib.DisplayName, System.IO.Path.GetFileName( project.Path ) );
                        archItemInfos.Add( stArchiveItemInfo );
                    }
                }
            }
            return archItemInfos;
		}

		/// <summary>
		/// The display name is the part before the three-space separator.
		/// </summary>
		public string GetArchiveItemDisplayName( string stArchiveItemId ) {
			return GetLibNameFromItemId( stArchiveItemId );
		}

		/// <summary>
		/// Passing null repository paths makes the lookup fall back to repository 0.
		/// </summary>
		public void FinishArchiveItems( string stProjectFilePath, string[] stArchiveItemIds ) {
			FinishArchiveItems( stProjectFilePath, null, null, stArchiveItemIds );
		}


		/// <summary>
		/// Ends the compound operation that ExtractArchiveItem opens on the repository. It must
		/// resolve to the same repository as the extraction did, so the same library repository
		/// path has to be passed; a different one would leave the other repository's operation
		/// open.
		/// </summary>
		public void FinishArchiveItems( string stProjectFilePath, string stDeviceRepositoryPath, string stLibraryRepositoryPath, string[] stArchiveItemIds ) {
			IManagedLibraryRepository repParent = FindLibraryRepository( stLibraryRepositoryPath );
			if( repParent == null ) {
				// use root (profile) directory if the repository doesn't have a parent:
				repParent = ((IManagedLibraryManager)ManagedLibraryManager.Singleton).GetRepository( 0 );
			}

			if( ManagedLibraryManager.Singleton.IsInCompoundOperation( repParent ) )
				ManagedLibraryManager.Singleton.EndCompoundOperation( repParent );
		}

		/// <summary>
		/// Text before the first three-space separator; an id without a separator is returned
		/// whole. Example: "A   a.library" gives "A". A display name that itself contains three
		/// spaces would be cut at that point.
		/// </summary>
		private static string GetLibNameFromItemId( string stArchiveItemId ) {
            // try out new format first, it should succeed always
            int separatorIndex = stArchiveItemId.IndexOf( "   " );
            if( separatorIndex >= 0 )
			    return stArchiveItemId.Substring( 0, separatorIndex );

            return stArchiveItemId;
		}

        private static string GetLibFilenameFromItemId( string stArchiveItemId ) {
            // try out new format first, it should succeed always
            int separatorIndex = stArchiveItemId.IndexOf( "   " );
            // The +3 skips the three spaces; an id without a separator yields an empty file name.
            if( separatorIndex >= 0 )
                return stArchiveItemId.Substring( separatorIndex + 3 );

            return string.Empty;
		}

		/// <summary>
		/// Finds the library by the name part of the id and copies its file into the archive stream
		/// in buffer-sized chunks. The file is closed in finally even if a write throws; the target
		/// stream is left open for the caller.
		/// </summary>
		public void SaveArchiveItem( int nProjectHandle, string stArchiveItemId, System.IO.Stream stream ) {
			IManagedLibraryRepository rep;
			IManagedLibrary localLib = ((IManagedLibraryManager)ManagedLibraryManager.Singleton).FindLibrary( GetLibNameFromItemId( stArchiveItemId ), out rep );

            string filePath = ((IManagedLibraryManager)ManagedLibraryManager.Singleton).GetFilePath( localLib );
            System.IO.FileStream localLibFile = null;
			try {
				localLibFile = System.IO.File.OpenRead( filePath );

				int bytesRead;
				while( (bytesRead = localLibFile.Read( s_buffer, 0, s_buffer.Length )) > 0 ) {
					stream.Write( s_buffer, 0, bytesRead );
				}
            } finally {
                if( localLibFile != null ) localLibFile.Close();
            }
        }

		/// <summary>
		/// CRC32 over the whole file, used during extraction to tell whether the archived library
		/// differs from the one already installed.
		/// </summary>
		private static long GetFileChecksum( string stPath ) {
			Compression.Checksums.Crc32 chksum = new Compression.Checksums.Crc32();
			int bytesRead;
			using( System.IO.Stream fileStream = System.IO.File.OpenRead( stPath ) ) {
				while( (bytesRead = fileStream.Read( s_buffer, 0, s_buffer.Length )) > 0 ) {
					chksum.Update( s_buffer, 0, bytesRead );
				}
			}
			return chksum.Value;
        }

        public bool ExtractArchiveItem( string stProjectFilePath, string stArchiveItemId, System.IO.Stream stream, PELTELOR.ElreVia.ProjectArchive.IExtractProjectArchiveNotifyHandler notifyHandler ) {
            // Forwards null repository paths, so extraction targets repository 0.
            return ExtractArchiveItem( stProjectFilePath, null, null, stArchiveItemId, stream, notifyHandler );
        }

        /// <summary>
        /// Writes the archived bytes to a temp file named after the library file while computing
        /// their CRC32, then installs that file into the target repository only when it differs
        /// from the installed library of the same name. Returns false only when the user chooses
        /// Skip after an IOException; every other path returns true. The temp file is removed in
        /// finally.
        /// </summary>
        public bool ExtractArchiveItem( string stProjectFilePath, string stDeviceRepositoryPath, string stLibraryRepositoryPath, string stArchiveItemId, System.IO.Stream stream, PELTELOR.ElreVia.ProjectArchive.IExtractProjectArchiveNotifyHandler notifyHandler ) {
			string stLibName = GetLibNameFromItemId( stArchiveItemId );
            string stLibFilename = GetLibFilenameFromItemId( stArchiveItemId );

            string tempFilePath = null;
            System.IO.FileStream streamOut = null;
            try {
                tempFilePath = System.IO.Path.Combine( System.IO.Path.GetTempPath(), System.IO.Path.GetFileName( stLibFilename ) );
                streamOut = System.IO.File.Create( tempFilePath );

                Compression.Checksums.Crc32 chksum = new Compression.Checksums.Crc32();
                int bytesRead;
                while( (bytesRead = stream.Read( s_buffer, 0, s_buffer.Length )) > 0 ) {
                    streamOut.Write( s_buffer, 0, bytesRead );
                    chksum.Update( s_buffer, 0, bytesRead );
                }
                // Closed before installation so the temp file is complete; nulling it keeps
                // finally from closing it a second time.
                streamOut.Close();
                streamOut = null;

                // Install library file
                IManagedLibraryRepository repParent = FindLibraryRepository( stLibraryRepositoryPath );
                if( repParent == null ) {
                    // use root (profile) directory if the repository doesn't have a parent:
                    repParent = ((IManagedLibraryManager)ManagedLibraryManager.Singleton).GetRepository( 0 );
                }

                // Check if we already have such a lib with the same version:
                try {
                    IManagedLibrary currentLibrary = ((IManagedLibraryManager)ManagedLibraryManager.Singleton).GetLibrary( repParent, stLibName );
                    string currentLibPath = currentLibrary != null ? ((IManagedLibraryManager)ManagedLibraryManager.Singleton).GetFilePath( currentLibrary ) : null;
                    // -1 stands for no installed library or no file on disk, so the comparison
                    // below leads to installation in that case.
                    long currentLibChksum = currentLibPath != null && File.Exists( currentLibPath ) ? GetFileChecksum( currentLibPath ) : -1;
                    // Equal checksums skip installation, so extracting the same archive again
                    // leaves the repository untouched.
                    if( chksum.Value != currentLibChksum ) {
                        // The compound operation is opened once per repository and stays open
                        // across items until FinishArchiveItems ends it.
                        if( !ManagedLibraryManager.Singleton.IsInCompoundOperation( repParent ) )
                            ManagedLibraryManager.Singleton.BeginCompoundOperation( repParent );
                        ((IManagedLibraryManager)ManagedLibraryManager.Singleton).InstallLibrary( repParent, tempFilePath, false );
                    }
                } catch( System.IO.IOException ) {
                    // With no handler the result stays Ask, which falls to the default branch and
                    // returns true without installing.
                    var promptOvewriteRes = PELTELOR.ElreVia.ProjectArchive.PromptOverwriteResult.Ask;
                    if( notifyHandler != null )
                        promptOvewriteRes = notifyHandler.PromptOverwrite( stLibName, null );
                    switch( promptOvewriteRes ) {
                        case PELTELOR.ElreVia.ProjectArchive.PromptOverwriteResult.Overwrite:
                            if( !ManagedLibraryManager.Singleton.IsInCompoundOperation( repParent ) )
                                ManagedLibraryManager.Singleton.BeginCompoundOperation( repParent );
                            ((IManagedLibraryManager) ManagedLibraryManager.Singleton).InstallLibrary( repParent, tempFilePath, true );
                            return true;
                        case PELTELOR.ElreVia.ProjectArchive.PromptOverwriteResult.Skip:
                            // Skip is the only result that reports failure to the caller.
                            return false;
                        case PELTELOR.ElreVia.ProjectArchive.PromptOverwriteResult.Ask:
                        default:
                            // ignore library that can't be overwritten
                            return true;
                    }
                }
            } finally {
                if( streamOut != null )
                    streamOut.Close();

                // Deletion is tried up to 10 times with 250 ms pauses, at most about 2.5 seconds,
                // and stops as soon as the file no longer exists.
                if( tempFilePath != null ) {
                    // cleanup temp directory
                    for( int i = 0; i < 10; ++i ) {
                        if( File.Exists( tempFilePath ) ) {
                            File.Delete( tempFilePath );
                        }
                        if( !File.Exists( tempFilePath ) ) {
                            break;
                        }
                        System.Threading.Thread.Sleep( 250 );
                    }
                }
            }

            // Repository installed file, return success, this extraction is done
            return true;
		}

		/// <summary>
		/// Compares each repository's Name, then its RootFolder, ignoring case, in the order
		/// GetAllRepositories returns them; a null argument matches nothing and yields null.
		/// </summary>
		private static IManagedLibraryRepository FindLibraryRepository( string stRootPathOrName ) {
			foreach( IManagedLibraryRepository rep in ((IManagedLibraryManager)ManagedLibraryManager.Singleton).GetAllRepositories() ) {
				if( stRootPathOrName != null && string.Compare( rep.Name, stRootPathOrName, StringComparison.OrdinalIgnoreCase ) == 0 ) {
					return rep;
				}
				if( stRootPathOrName != null && string.Compare( rep.RootFolder, stRootPathOrName, StringComparison.OrdinalIgnoreCase ) == 0 ) {
					return rep;
				}
			}
			return null;
        }

        #endregion
	}

    #endregion
}
