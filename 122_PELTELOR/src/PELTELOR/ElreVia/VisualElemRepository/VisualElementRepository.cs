/*
 * Acts as the visualization element repository: it keeps an ordered collection of repository
 * sources, installs and uninstalls visualization elements into profiles and extensions of those
 * sources, and answers lookups for installed elements, inputs, categories and type maps from the
 * active profile. Installs and uninstalls either run at once or, between BeginUpdate and the
 * matching EndUpdate, are only recorded per source and flushed together when the nesting count
 * returns to zero. The class attaches to the system instances as soon as they all exist, loads the
 * source list from options when the engine is initialized, and keeps the visual profile manager
 * filled with one profile per name, preferring earlier sources. Events from sources and the source
 * collection are relayed to weakly held subscribers, and the name lookup caches are cleared
 * whenever the active profile, extensions or primary project change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Xml;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Options;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.VisualElem;

using PELTELOR.ElreVia.VisualElemRepository.Profiles;
using PELTELOR.ElreVia.VisualElemRepository.VisuCodeConverter;

using PELTELOR.ElreVia.POUImage;


namespace PELTELOR.ElreVia.VisualElemRepository
{
	/// <summary>A <see cref="IVisualElementRepository6">visualization element repository</see>.</summary>
	[
		TypeGuid("{FA774521-2853-4E29-BC6E-922D12C87D4C}"),
		SystemInterface("PELTELOR.ElreVia.VisualElemRepository.IVisualElementRepository")
	]
	public class VisualElementRepository : IVisualElementRepository6, IGenericInterfaceExtensionProvider
	{
		#region Fields

		/// <summary>
		/// Ordered list of sources; null until InitReadFromOptions runs, so Sources and every loop
		/// over it need the engine to have been initialized first. Its order decides which source
		/// wins when two provide a profile of the same name.
		/// </summary>
		private RepositorySourceCollection _repSrcColl;
		/// <summary>
		/// Nesting depth of BeginUpdate calls; zero means installs and uninstalls are applied
		/// immediately (see InstallNow).
		/// </summary>
		private int _nUpdateCount;
		/// <summary>
		/// Name-keyed lookups of installed elements and inputs in the active profile, emptied by
		/// InvalidateCaches.
		/// </summary>
		private RepositoryElementsCache _Elementscache;
		private RepositoryInputsCache _InputsCache;
		/// <summary>
		/// Caller's progress callback, set only while UpdateChangedRepositorySources runs, so
		/// LongRunningCallback can scale each source's percentage.
		/// </summary>
		private PercentageLongRunningCallback _currentCallback;
		/// <summary>
		/// Set after the first primary project switch so the source consistency check runs only
		/// once per instance.
		/// </summary>
		private bool _bConsistencyAfterPrimaryProjectSwitchChecked;
		/// <summary>
		/// Provider created in the constructor that AttachToEvent, DetachFromEvent and RaiseEvent
		/// forward to; stays null if creating it failed.
		/// </summary>
		private IGenericInterfaceExtensionProvider _baseGenericInterfaceExtensionProvider;
		private RepositoryProfile _currentlyLoadedProfile;
		private static bool s_bDebug;
		/// <summary>
		/// Weakly held handler lists backing the public events; each is null until a handler is
		/// added.
		/// </summary>
		private WeakMulticastDelegate _ehElemInstalling;
		private WeakMulticastDelegate _ehElemInstalled;
		private WeakMulticastDelegate _ehElemUninstalling;
		private WeakMulticastDelegate _ehElemUninstalled;
		private WeakMulticastDelegate _ehRepSourceAdding;
		private WeakMulticastDelegate _ehRepSourceRemoving;
		private WeakMulticastDelegate _ehRepSourceAdded;
		private WeakMulticastDelegate _ehRepSourceRemoved;
		private WeakMulticastDelegate _ehRepSourceMoving;
		private WeakMulticastDelegate _ehRepSourceMoved;
		private WeakMulticastDelegate _ehRepSourceUpdated;
		private WeakMulticastDelegate _ehRepSourceLoaded;
		/// <summary>
		/// Used as a set: keys are the sources with deferred changes and values are always null, so
		/// a source touched several times during one batch is updated once.
		/// </summary>
		private Hashtable _htChangedRepositorySources = new Hashtable();
		/// <summary>
		/// Shared loader for libraries loaded by batched installs; they stay loaded until
		/// UpdateChangedRepositorySources calls UndoAll.
		/// </summary>
		private LoadingStuffHelper _loadHelper = new LoadingStuffHelper();

		#endregion

		/// <summary>Constructor.</summary>
		public VisualElementRepository()
		{
			// The caches are built before attaching, since the attached handlers invalidate them.
			_Elementscache = new RepositoryElementsCache(this);
			_InputsCache = new RepositoryInputsCache(this);
				
			// If the engine, option storage, message storage and profile manager already exist,
			// attach now; otherwise retry on each newly created system instance.
			if(NeededSystemInstancesAvailable())
			{
				AttachToSystemInstances();
			}
			else
			{
				ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated += OnSystemInstanceCreated;
			}

			// A failure to create the generic provider is swallowed; the field stays null and the
			// forwarding members of IGenericInterfaceExtensionProvider then throw
			// NotImplementedException.
			try
			{
				_baseGenericInterfaceExtensionProvider =
					(IGenericInterfaceExtensionProvider)ComponentManager.Singleton.CreateInstance(Guids.GenericInterfaceExtensionProvider);
			}
			catch
			{
			}
		}

		#region IVisualElementRepository Members

		/// <summary>
		/// Checks arguments, lets ElementUninstalling handlers veto, then removes the element from
		/// the source. identification itself is not checked here and goes straight to the event and
		/// the source.
		/// </summary>
		public void UninstallElement(IRepositorySource repository,
			IVisualizationProfile profile,
			IVisualElementIdentification identification)
		{
			if(repository == null)
			{
				throw new ArgumentNullException("repository");
			}
			if(!(repository is RepositorySource))
			{
				throw new ArgumentException("wrong type", "repository");
			}
			if(profile == null)
			{
				throw new ArgumentNullException("profile");
			}
			if(!(profile is VisualizationProfile))
			{
				throw new ArgumentException("wrong type", "profile");
			}

			RepositorySource src = (RepositorySource)repository;
			VisualizationProfile visuProfile = (VisualizationProfile)profile;

			// A handler cancels by setting CancelException; it is thrown here before the source is
			// touched.
			RepositoryElementUninstallingEventArgs re = new RepositoryElementUninstallingEventArgs(src, identification);
			RaiseElementUninstalling(re);

			if(re.CancelException != null)
			{
				throw re.CancelException;
			}

			// Outside a batch the source applies the change now; inside one the source is recorded
			// for the flush at the final EndUpdate.
			src.UninstallElement(identification, visuProfile, InstallNow);
			if(InstallNow == false)
			{
				_htChangedRepositorySources[src] = null;
			}
		}

		[Obsolete("Use IVisualElementRepository2.UninstallElement(IRepositorySource, IVisualizationProfile, IVisualElementIdentification) instead")]
		public void UninstallElement(IRepositorySource repository, IVisualElementIdentification identification)
		{
			throw new InvalidOperationException("This method id no longer supported: Call UninstallElement(IRepositorySource repository, IVisualizationProfile profile, IVisualElementIdentification identification)");
		}

		public IRepositorySourceCollection Sources
		{
			get
			{
				return _repSrcColl;
			}
		}

		/// <summary>
		/// Resolves the element's signature in the already loaded library and checks that it is a
		/// visualization element, returning its signature and element name. Throws
		/// VisualElementRepositoryElementNotFoundException when no signature is found and
		/// VisualElementRepositoryNoVisuElementException when the wrapper reports it as not valid.
		/// </summary>
		private static void CheckElementToInstall(string stLibrary, string stElementPouName, LibraryPlaceholderDefinitions placeholdersToDefine,
			out ISignature signElement, out string stElementName)
		{
			VisuRepositoryInstallationResolver resolver = VisuRepositoryInstallationResolver.Singleton;
			try
			{
				// Add element placeholder definitions and library placeholder definitions
				// to the installation context
				#region address visualization elements in custom placeholder libraries

				if(placeholdersToDefine != null)
				{
					// Placeholders are defined before the lookup so the signature search can go
					// through placeholder libraries.
					resolver.DefinePlaceholders(placeholdersToDefine);
				}
				signElement = Utilities.FindSignatureInLibrary(stLibrary, stElementPouName);
				#endregion

				if(signElement == null)
				{
					throw new VisualElementRepositoryElementNotFoundException();
				}

				VisualElementSignatureWrapper w = new VisualElementSignatureWrapper(signElement);
				if(s_bDebug)
				{
					using(StreamWriter swLog = new StreamWriter(@"D:\elementsinfo.txt", true))
					{
						swLog.Write(w.Dump());
					}
				}

				if(w.Valid == false)
				{
					throw new VisualElementRepositoryNoVisuElementException();
				}

				stElementName = w.ElementName;
			}
			finally
			{
				// The resolver is a shared singleton, so its definitions are reset on every exit
				// path, including the exceptions above, to keep them out of later resolutions.
				resolver.Reset();
			}
		}

		/// <summary>
		/// Returns the extension profile identified by name, company and version after pointing it
		/// at the profile it links to. Throws ExtensionElementInProfileException when the linked
		/// profile already holds an element whose type name equals stElementPouName.
		/// </summary>
		private VisualizationProfile GetVisuExtension(RepositorySource src,
			string stVisualizationProfile, string stElementPouName, string stElementName, string stCompany,
			string stExtension, string stVersion)
		{
			Debug.Assert(src != null, "src != null");
			
			// The extension is looked up by name together with company and version; the linked
			// profile by name alone.
			VisualizationProfile visualizationExtension = src.GetVisualizationProfile(stExtension, false, stCompany, stVersion);
			VisualizationProfile visuProfile = src.GetVisualizationProfile(stVisualizationProfile);

			// The link path is the linked profile's content assembly path with its last four
			// characters cut off, so a path ending in a dot and three-letter extension, such as
			// "p.dll", becomes one ending in "p".
			string pathToLink = visuProfile.RepositoryProfile.Content.ContentAssembly;
			((IVisualizationExtension)visualizationExtension).ProfilePathToLink = pathToLink.Substring(0, (pathToLink.Length - 4)); // extension
			
			// The comparison is exact and case-sensitive on the type name.
			foreach(IVisualElementIdentification element in visuProfile.RepositoryProfile.Content.Elements)
			{
				if(element.TypeName.Equals(stElementPouName))
				{
					// an element with the same name is installed on the visualization profile
					throw new ExtensionElementInProfileException(stVisualizationProfile, stElementName,
						((IVisualizationExtension)visualizationExtension).DisplayName, src);
				}
			}

			return visualizationExtension;
		}

		/// <summary>
		/// Shared body of installing an element into a profile (bExtension false) or an extension
		/// (bExtension true). Order matters: the library is loaded with its dependencies before the
		/// element is resolved and before its dependent libraries are read, and ElementInstalling
		/// fires before an extension profile is resolved and before the source is changed.
		/// </summary>
		private void DoInstallElement(IRepositorySource repository, string stVisualizationProfile,
			string stLibrary, string stMainLibrary, LibraryPlaceholderDefinitions optPlaceholderDefinitions, string stElementPouName,
			string stCompany, string stExtension, string stVersion, bool bExtension)
		{
			if(repository == null)
			{
				throw new ArgumentNullException("repository");
			}
			if(!(repository is RepositorySource))
			{
				throw new ArgumentException("wrong type", "repository");
			}

			// A null main library means no caller could determine one; InstallElementInExtension
			// passes null when the linked profile yields none.
			if(stMainLibrary == null)
			{
				throw new MainLibraryNotDeterminedException();
			}
			
			// Extensions are named by company, name and version (types 0, 1 and 2); profiles only
			// by name (type 1). A null part throws ArgumentNullException.
			if(bExtension)
			{
				CheckProfileName(stCompany, "stCompany", bExtension, 0);
				CheckProfileName(stExtension, "stExtension", bExtension, 1);
				CheckProfileName(stVersion, "stVersion", bExtension, 2);
			}
			else
			{
				CheckProfileName(stVisualizationProfile, "stVisualizationProfile", bExtension, 1);
			}

			// If we install now, we need a separate loadHelper which will undo it's 
			// loading immediately after this function. Else we can to use the 
			// global LoadHelper which is also used if BeginUpdate has been
			// called so that it can be cleaned up when doing EndUpdate.
			LoadingStuffHelper loadHelper = InstallNow ? new LoadingStuffHelper() : _loadHelper;
			
			try
			{
				RepositorySource src = (RepositorySource)repository;

				VisualizationProfile visuProfile = null;
				// For extensions visuProfile stays null here, so the placeholder definitions below
				// take nothing from a profile.
				if(bExtension == false)
				{
					visuProfile = src.GetVisualizationProfile(stVisualizationProfile);
					Debug.Assert(visuProfile != null, "profile != null");
				}

				// take library placeholder definitions for the elements main library from the given profile (if available)
				LibraryPlaceholderDefinitions libraryPlaceholdersToDefine = new LibraryPlaceholderDefinitions(stMainLibrary, visuProfile);
				// Extra element placeholders are merged only for profile installs; for extensions
				// they are ignored.
				if(optPlaceholderDefinitions != null && bExtension == false)
				{
					// add the optional element library placeholder definitions to the global settings
					libraryPlaceholdersToDefine.Merge(optPlaceholderDefinitions);
				}

				loadHelper.AssureLibraryLoadedWithDependencies(stLibrary, true,
					libraryPlaceholdersToDefine);

				ISignature signElement;
				string stElementName;
				CheckElementToInstall(stLibrary, stElementPouName, libraryPlaceholdersToDefine, out signElement, out stElementName);

				// Handlers can veto with CancelException; for an immediate install the finally
				// block still unloads what was loaded.
				RepositoryElementInstallingEventArgs re = new RepositoryElementInstallingEventArgs(repository, stElementName, signElement);
				RaiseElementInstalling(re);

				if(re.CancelException != null)
				{
					throw re.CancelException;
				}

				if(bExtension)
				{
					Debug.Assert(visuProfile == null);
					visuProfile = GetVisuExtension(src, stVisualizationProfile, stElementPouName, stElementName, stCompany, stExtension, stVersion);
					Debug.Assert(visuProfile != null, "profile != null");
				}

				// Needs stLibrary to be loaded, which AssureLibraryLoadedWithDependencies above
				// ensures.
				string[] dependantLibraries = LibrariesInformationUtil.GetDependantLibrariesFromLoadedLib(stLibrary);

				Debug.Assert(dependantLibraries != null);

				src.InstallElement(stLibrary, visuProfile, stMainLibrary, signElement,
					dependantLibraries, InstallNow);
				
				// Record the source so the final EndUpdate updates it once.
				if(InstallNow == false)
				{
					_htChangedRepositorySources[src] = null;
				}
			}
			finally
			{
				// Immediate installs unload their private loader at once; batched installs leave
				// the shared loader to the flush.
				if(InstallNow)
				{
					loadHelper.UndoAll();
				}
			}
		}

		/// <summary>
		/// Installs into a profile with no extra element placeholder definitions.
		/// </summary>
		public void InstallElement(IRepositorySource repository, string stVisualizationProfile,
			string stLibrary, string stMainLibrary, string stElementPouName)
		{
			InstallElement(repository, stVisualizationProfile, stLibrary, stMainLibrary, stElementPouName, null);
		}

		[Obsolete("Use IVisualElementRepository2.InstallElement(IRepositorySource, string, string, string, string) instead")]
		public void InstallElement(IRepositorySource repository, string stLibrary, string stElementPouName)
		{
			throw new InvalidOperationException("This method id no longer supported: Call InstallElement(IRepositorySource repository, IVisualizationProfile profile, string stLibrary, string stMainLibrary, string stElementPouName)");
		}

		/// <summary>
		/// Deletes a non-extension profile by name after validating the name. Throws
		/// ProfileNotAvailableException when the source has no such profile and
		/// InvalidOperationException when it is the active profile while a primary project is open.
		/// </summary>
		public void DeleteProfile(IRepositorySource repository, string stProfileName)
		{
			if(repository == null)
			{
				throw new ArgumentNullException("repository");
			}
			
			RepositorySource src = repository as RepositorySource;
			if(src == null)
			{
				throw new ArgumentException("repository");
			}

			CheckProfileName(stProfileName, "stProfileName", false, 1);

			RepositoryProfile profile = src.FindProfileByName(stProfileName);
			if(profile == null)
			{
				throw new ProfileNotAvailableException(stProfileName, src);
			}

			if(SystemInstances.Engine.Projects.PrimaryProject!=null &&  //#A system cannot delete a visu profile without having a primary project, because then the profile is the active profile
				VisualProfileManager.Singleton.ActiveProfileNoAutomaticAssign != null && profile._Profile.IsEqual(VisualProfileManager.Singleton.ActiveProfile, true))
			{
				throw new InvalidOperationException("Deleting the active profile is not allowed");
			}

			src.DeleteProfile(profile._Profile, profile._Profile is IVisualizationExtension);
		}

		public void UpdateDynamicArrayInformation(IRepositorySource repository,
			string stProfileName, IDynamicArrayInformation info)
		{
			// no longer supported
		}
		
		[Obsolete("Use IVisualElementRepository2.UpdateDynamicArrayInformation(IRepositorySource, string, IDynamicArrayInformation) instead")]
		public void UpdateDynamicArrayInformation(IRepositorySource repository,
			IDynamicArrayInformation info)
		{
			throw new InvalidOperationException("This method id no longer supported: Call UpdateDynamicArrayInformation(IRepositorySource repository, string stProfileName, IDynamicArrayInformation info)");
		}

		/// <summary>
		/// Batches nest: after two BeginUpdate calls the count is 2 and installs are only recorded;
		/// the first EndUpdate drops it to 1 and does nothing, the second drops it to 0 and flushes
		/// every recorded source.
		/// </summary>
		public void BeginUpdate()
		{
			++_nUpdateCount;
		}
		
		/// <summary>
		/// Flushes without reporting progress. Each EndUpdate must match one BeginUpdate, because
		/// only reaching exactly zero triggers the flush.
		/// </summary>
		public void EndUpdate()
		{
			--_nUpdateCount;
			if(_nUpdateCount == 0)
			{
				UpdateChangedRepositorySources(null);
			}
		}
		
		/// <summary>
		/// Same as EndUpdate but forwards the flush's progress to callback.
		/// </summary>
		public void EndUpdate(PercentageLongRunningCallback callback)
		{
			--_nUpdateCount;
			if(_nUpdateCount == 0)
			{
				UpdateChangedRepositorySources(callback);
			}
		}

		/// <summary>
		/// With bInAllProfiles every element of every available profile in every source is
		/// returned, active or not; otherwise the elements of the active profile and active
		/// extensions, each cast to IVisualElementIdentification4, which throws
		/// InvalidCastException for an element not implementing it.
		/// </summary>
		public IVisualElementIdentification4[] GetAllInstalledElements(bool bInAllProfiles)
		{
			if(bInAllProfiles)
			{
				List<IVisualElementIdentification4> identifications = new List<IVisualElementIdentification4>();
				
				foreach(RepositorySource src in _repSrcColl)
				{
					foreach(RepositoryProfile profile in src._AvailableProfiles)
					{
						foreach(VisualElementIdentification identificationIn in profile._Content.Elements)
						{
							VisualElementIdentification identification = identificationIn as VisualElementIdentification;
							identifications.Add(identification);
						}
					}
				}
				return identifications.ToArray();
			}
			
			IVisualElementIdentification[] identificationsOld = AllInstalledElements;
			return Array.ConvertAll<IVisualElementIdentification, IVisualElementIdentification4>(identificationsOld, 
			                                                                     inElem =>
			                                                                     (IVisualElementIdentification4)inElem);
		}

		/// <summary>
		/// Collects the active profile's elements followed by those of each active extension;
		/// returns an empty array when the profile manager does not allow reading the active
		/// profile or nothing is active.
		/// </summary>
		public IVisualElementIdentification[] AllInstalledElements
		{
			get
			{
				List<IVisualElementIdentification> identifications = new List<IVisualElementIdentification>();

				if(VisualProfileManager.Singleton.AccessingGetActiveProfileAllowed)
				{
					RepositoryProfile profile = ActiveProfileIf;
					if(profile != null)
					{
						identifications.AddRange(profile.Content.Elements);
					}

					RepositoryProfile[] extensions = ActiveExtensionsIf;
					if(extensions != null)
					{
						foreach(RepositoryProfile extension in extensions)
						{
							identifications.AddRange(extension.Content.Elements);
						}
					}
				}

				return identifications.ToArray();
			}
		}

		public IVisualElementIdentification FindInstalledElement(string stTypeName)
		{
			return FindInstalledElement(stTypeName, true);
		}

		/// <summary>
		/// The version constraint is not consulted; the lookup goes by name in the active profile
		/// only.
		/// </summary>
		public IVisualElementIdentification FindInstalledElement(string stElementType, IVersionConstraint constraint)
		{
			return FindInstalledElement(stElementType);
		}

		/// <summary>
		/// Only the active-profile lookup is available; it is served from the name-keyed cache,
		/// which is emptied whenever the active profile, extensions or primary project change.
		/// </summary>
		public IVisualElementIdentification FindInstalledElement(string stTypeName,
			bool bInActiveProfileOnly)
		{
			if(bInActiveProfileOnly == false)
			{
				// This configuration is not yet fully supported
				throw new NotImplementedException("This usage of the method is not yet implemented");
			}

			return _Elementscache[stTypeName];
		}

		/// <summary>
		/// Mirrors GetAllInstalledElements for inputs.
		/// </summary>
		public IVisualElementInputInformation3[] GetAllInstalledInputs(bool bInAllProfiles)
		{
			if(bInAllProfiles)
			{
				List<IVisualElementInputInformation3> identifications = new List<IVisualElementInputInformation3>();
				
				foreach(RepositorySource src in _repSrcColl)
				{
					foreach(RepositoryProfile profile in src._AvailableProfiles)
					{
						foreach(VisualElementInputInformation identificationIn in profile._Content.Inputs)
						{
							VisualElementInputInformation identification = identificationIn as VisualElementInputInformation;
							identifications.Add(identification);
						}
					}
				}
				return identifications.ToArray();
			}
			
			IVisualElementInputInformation[] identificationsOld = AllInstalledInputs;
			return Array.ConvertAll<IVisualElementInputInformation, IVisualElementInputInformation3>(identificationsOld,
				                                                                          inInput =>
				                                                                          (IVisualElementInputInformation3)inInput);
		}

		/// <summary>
		/// Unlike AllInstalledElements, only the active profile's inputs are collected; active
		/// extensions contribute none.
		/// </summary>
		public IVisualElementInputInformation[] AllInstalledInputs
		{
			get
			{
				List<IVisualElementInputInformation> identifications = new List<IVisualElementInputInformation>();

				if(VisualProfileManager.Singleton.AccessingGetActiveProfileAllowed)
				{
					RepositoryProfile profile = ActiveProfileIf;
					if(profile != null)
					{
						identifications.AddRange(profile.Content.Inputs);
					}
				}

				return identifications.ToArray();
			}
		}

		public IVisualElementInputInformation FindInstalledInput(string stTypeName)
		{
			return FindInstalledInput(stTypeName, true);
		}
		
		public IVisualElementInputInformation FindInstalledInput(string stTypeName,
			bool bInActiveProfileOnly)
		{
			if(bInActiveProfileOnly == false)
			{
				// This configuration is not yet fully supported
				throw new NotImplementedException("This usage of the method is not yet implemented");
			}

			return _InputsCache[stTypeName];
		}

		/// <summary>
		/// The constraint is not consulted, as in FindInstalledElement.
		/// </summary>
		public IVisualElementInputInformation FindInstalledInput(string stInputName, IVersionConstraint constraint)
		{
			return FindInstalledInput(stInputName);
		}

		[Obsolete("Use IVisualElementRepository2.Update(IRepositorySource, string, string) instead")]
		public void Update(IRepositorySource repository, PercentageLongRunningCallback callback)
		{
			throw new InvalidOperationException("This method id no longer supported: Call Update(IRepositorySource repository, string stProfileName, PercentageLongRunningCallback callback)");
		}
		
		/// <summary>
		/// Validates the profile name and runs the default update, which refreshes the source's
		/// data for that profile without reinstalling elements.
		/// </summary>
		public void Update(IRepositorySource repository, string stProfileName,
			PercentageLongRunningCallback callback)
		{
			CheckProfileName(stProfileName, "stProfileName", false, 1);
			UpdateEx(repository, stProfileName, false, callback, false, string.Empty);
		}
		
		/// <summary>
		/// Public form of the check that also reports unknown newer versions; the startup and
		/// options check passes false instead.
		/// </summary>
		public bool CheckConsistency(string stRootfolder, string stReposName, out string[] messages)
		{
			return CheckConsistency(stRootfolder, stReposName, true, out messages);
		}

		/// <summary>
		/// Returns a new map merged with the active profile's types map, or an empty map when no
		/// profile is active.
		/// </summary>
		public ICodegenerationTypesMap GetTypesMap()
		{
			CodegenerationTypesMap map = new CodegenerationTypesMap();
			
			RepositoryProfile profile = ActiveProfileIf;
			if(profile != null)
			{
				map.MergeWith(profile._Content.TypesMap);
			}

			return map;
		}

		/// <summary>
		/// Updates one profile or extension of a source; a null stProfile returns without doing
		/// anything. For a plain profile without bWithDeclarations only the source data is
		/// refreshed; otherwise every element is uninstalled and installed again in two batches,
		/// with the profile's content folder backed up to a temp folder so it can be put back if
		/// any step fails.
		/// </summary>
		internal void UpdateEx(IRepositorySource repository, string stProfile, bool bWithDeclarations,
			PercentageLongRunningCallback callback, bool bExtension, string stExtensionToLink)
		{
			RepositorySource src = repository as RepositorySource;
			Exception exception = null;
			
			if(src == null)
			{
				throw new ArgumentException("wrong type", "src");
			}

			if(stProfile == null)
			{
				return;
			}

			RepositoryProfile profile = bExtension ? src.FindExtensionByName(stProfile) : src.FindProfileByName(stProfile);
			if(profile == null)
			{
				throw new ProfileNotAvailableException(stProfile, src);
			}

			if(bWithDeclarations == false && bExtension == false)
			{
				// Default algorithm: Just removing and reading the extended repository properties
				src.Update(callback, profile);
				return;
			}

			// The element list is taken before uninstalling, since reinstalling needs each
			// element's library and type name.
			IVisualElementIdentification[] elements = profile.Content.Elements;
			string stMainLibraryFromProfile = Utilities.GetMainLibraryDisplayNameFromProfile(profile.Profile); // Might be NULL (wrongly organised profile)
			string tempPath = string.Empty;
			
			// temporarily copy profile to temp folder to be able to restore it
			tempPath = Path.Combine(Path.GetTempPath(), "VisualElemRepository");
			bool bRepoMoved = false;
			
			// Backup: copy the folder holding the content assembly to the temp folder; the second
			// action copies it back.
			CopyDirectoryRecursivelyAction moveProfileLib = new CopyDirectoryRecursivelyAction(
				Path.GetDirectoryName(profile.Content.ContentAssembly), tempPath, false);
			CopyDirectoryRecursivelyAction undoMoveProfileLib = new CopyDirectoryRecursivelyAction(tempPath,
				Path.GetDirectoryName(profile.Content.ContentAssembly), false);
			moveProfileLib.Redo();
			try
			{
				// Uninstall the current elements if they will be reinstalled later on
				BeginUpdate();
				foreach(IVisualElementIdentification element in elements)
				{
					UninstallElement(repository, profile.Profile, element);
				}
			}
			catch(Exception ex)
			{
				// A failure is kept and rethrown only after the folder is restored.
				bRepoMoved = true;
				exception = ex;
			}
			finally
			{
				// Ending the batch applies the recorded uninstalls, so the reinstall below starts
				// from an emptied profile.
				EndUpdate();
			}

			// On failure the backup is copied back and the backup action reverted before the
			// profile information is reloaded and the kept exception rethrown.
			if(bRepoMoved)
			{
				// restore the saved profile folder
				undoMoveProfileLib.Redo();
				moveProfileLib.Undo();

				// force reloading profile information in VisuProfileManager
				VisualizationProfile restoredProfile = src.GetVisualizationProfile(profile.Profile.Name);
				restoredProfile.LoadVisuProfileInformation();

				// rethrow exception
				throw exception;
			}

			// For profiles, each element's installation library is registered under its
			// placeholder name so elements can resolve one another's libraries on reinstall; a
			// library shared by several elements is stored once because its key repeats.
			Dictionary<string, string> customElementPlaceholders = null;
			if(bExtension == false)
			{
				customElementPlaceholders = new Dictionary<string, string>();
				foreach(IVisualElementIdentification element in elements)
				{
					string stHexLibName = LibrariesInformationUtil.VisuLibraryPlaceholderName(element.InstallationLibrary);
					customElementPlaceholders[stHexLibName] = element.InstallationLibrary;
				}
			}

			// now install it again
			try
			{
				BeginUpdate();

				foreach(IVisualElementIdentification element in elements)
				{
					// Extensions are reinstalled linked to stExtensionToLink and identified by the
					// extension's own company, name and version.
					if(bExtension)
					{
						IVisualizationExtension visuExtension = (IVisualizationExtension)profile.Profile;
						InstallElementInExtension(repository, stExtensionToLink, visuExtension.Company, visuExtension.Name,
							visuExtension.Version, element.InstallationLibrary, stMainLibraryFromProfile, element.TypeName);
					}
					else
					{
						InstallElement(repository, profile.Profile.Name, element.InstallationLibrary,
							stMainLibraryFromProfile, element.TypeName, customElementPlaceholders);
					}
				}
			}
			catch(Exception ex)
			{
				bRepoMoved = true;
				exception = ex;
			}
			finally
			{
				try
				{
					// Closing the batch applies all recorded installs; an exception there also
					// triggers the restore.
					EndUpdate(callback);
				}
				catch(Exception ex)
				{
					bRepoMoved = true;
					exception = ex;
				}
				finally
				{
					if(bRepoMoved)
					{
						// restore the saved profile folder
						undoMoveProfileLib.Redo();
						moveProfileLib.Undo();
						
						// force reloading profile information in VisuProfileManager
						VisualizationProfile visuProfile = src.GetVisualizationProfile(profile.Profile.Name);
						visuProfile.LoadVisuProfileInformation();
						
						// rethrow exception
						throw exception;
					}
					else
					{
						// On success only the backup action is reverted.
						moveProfileLib.Undo();
					}
				}
			}
		}

		#endregion

		#region Event handling

		/// <summary>
		/// Each event keeps its handlers in a WeakMulticastDelegate field; add and remove replace
		/// that field through CombineUnique and Remove.
		/// </summary>
		public event RepositoryElementInstallingEventHandler ElementInstalling
		{
			add { _ehElemInstalling = WeakMulticastDelegate.CombineUnique(_ehElemInstalling, value); }
			remove { _ehElemInstalling = WeakMulticastDelegate.Remove(_ehElemInstalling, value); }
		}
		
		public event RepositoryElementEventHandler ElementInstalled
		{
			add { _ehElemInstalled = WeakMulticastDelegate.CombineUnique(_ehElemInstalled, value); }
			remove { _ehElemInstalled = WeakMulticastDelegate.Remove(_ehElemInstalled, value); }
		}
		
		public event RepositoryElementUninstallingEventHandler ElementUninstalling
		{
			add { _ehElemUninstalling = WeakMulticastDelegate.CombineUnique(_ehElemUninstalling, value); }
			remove { _ehElemUninstalling = WeakMulticastDelegate.Remove(_ehElemUninstalling, value); }
		}
		
		public event RepositoryElementEventHandler ElementUninstalled
		{
			add { _ehElemUninstalled = WeakMulticastDelegate.CombineUnique(_ehElemUninstalled, value); }
			remove { _ehElemUninstalled = WeakMulticastDelegate.Remove(_ehElemUninstalled, value); }
		}
		
		public event RepositorySourceAddingEventHandler RepositorySourceAdding
		{
			add { _ehRepSourceAdding = WeakMulticastDelegate.CombineUnique(_ehRepSourceAdding, value); }
			remove { _ehRepSourceAdding = WeakMulticastDelegate.Remove(_ehRepSourceAdding, value); }
		}
		
		public event RepositorySourceEventHandler RepositorySourceAdded
		{
			add { _ehRepSourceAdded = WeakMulticastDelegate.CombineUnique(_ehRepSourceAdded, value); }
			remove { _ehRepSourceAdded = WeakMulticastDelegate.Remove(_ehRepSourceAdded, value); }
		}
		
		public event RepositorySourceEventHandler RepositorySourceRemoved
		{
			add { _ehRepSourceRemoved = WeakMulticastDelegate.CombineUnique(_ehRepSourceRemoved, value); }
			remove { _ehRepSourceRemoved = WeakMulticastDelegate.Remove(_ehRepSourceRemoved, value); }
		}
		
		public event RepositorySourceRemovingEventHandler RepositorySourceRemoving
		{
			add { _ehRepSourceRemoving = WeakMulticastDelegate.CombineUnique(_ehRepSourceRemoving, value); }
			remove { _ehRepSourceRemoving = WeakMulticastDelegate.Remove(_ehRepSourceRemoving, value); }
		}

		public event RepositorySourceMovingEventHandler RepositorySourceMoving
		{
			add { _ehRepSourceMoving = WeakMulticastDelegate.CombineUnique(_ehRepSourceMoving, value); }
			remove { _ehRepSourceMoving = WeakMulticastDelegate.Remove(_ehRepSourceMoving, value); }
		}
		
		public event RepositorySourceMovedEventHandler RepositorySourceMoved
		{
			add { _ehRepSourceMoved = WeakMulticastDelegate.CombineUnique(_ehRepSourceMoved, value); }
			remove { _ehRepSourceMoved = WeakMulticastDelegate.Remove(_ehRepSourceMoved, value); }
		}

		public event RepositorySourceUpdatedEventHandler RepositorySourceUpdated
		{
			add { _ehRepSourceUpdated = WeakMulticastDelegate.CombineUnique(_ehRepSourceUpdated, value); }
			remove { _ehRepSourceUpdated = WeakMulticastDelegate.Remove(_ehRepSourceUpdated, value); }
		}
		
		public event RepositorySourceEventHandler RepositorySourceLoaded
		{
			add { _ehRepSourceLoaded = WeakMulticastDelegate.CombineUnique(_ehRepSourceLoaded, value); }
			remove { _ehRepSourceLoaded = WeakMulticastDelegate.Remove(_ehRepSourceLoaded, value); }
		}
		
		/// <summary>
		/// Installing and Uninstalling are raised with this repository as sender; the other relays
		/// pass on the sender they received from a source or the source collection.
		/// </summary>
		private void RaiseElementInstalling(RepositoryElementInstallingEventArgs e)
		{
			if(_ehElemInstalling != null)
			{
				_ehElemInstalling.Invoke(new object[] { this, e });
			}
		}
		private void OnElementInstalled(object sender, RepositoryElementEventArgs e)
		{
			if(_ehElemInstalled != null)
			{
				_ehElemInstalled.Invoke(new object[] { sender, e });
			}
		}
		private void RaiseElementUninstalling(RepositoryElementUninstallingEventArgs e)
		{
			if(_ehElemUninstalling != null)
			{
				_ehElemUninstalling.Invoke(new object[] { this, e });
			}
		}
		private void OnElementUninstalled(object sender, RepositoryElementEventArgs e)
		{
			if(_ehElemUninstalled != null)
			{
				_ehElemUninstalled.Invoke(new object[] { sender, e });
			}
		}
		private void OnRepositorySourceAdding(object sender, RepositorySourceAddingEventArgs e)
		{
			if(_ehRepSourceAdding != null)
			{
				_ehRepSourceAdding.Invoke(new object[] { sender, e });
			}
		}
		private void OnRepositorySourceRemoving(object sender, RepositorySourceRemovingEventArgs e)
		{
			if(_ehRepSourceRemoving != null)
			{
				_ehRepSourceRemoving.Invoke(new object[] { sender, e });
			}
		}
		/// <summary>
		/// A new source is attached and persisted (StoreOptions also runs the consistency check),
		/// then the profile manager is rebuilt from scratch so profile precedence follows the new
		/// order before subscribers are told.
		/// </summary>
		private void OnRepositorySourceAdded(object sender, RepositorySourceEventArgs e)
		{
			AttachToRepositorySource((RepositorySource)e.RepositorySource);
			StoreOptions();
			
			ClearProfileManager();
			RefillProfileManager(false);
			if(_ehRepSourceAdded != null)
			{
				_ehRepSourceAdded.Invoke(new object[] { sender, e });
			}
		}
		/// <summary>
		/// Reverse of OnRepositorySourceAdded: detach, persist and rebuild the profile manager.
		/// </summary>
		private void OnRepositorySourceRemoved(object sender, RepositorySourceEventArgs e)
		{
			DetachFromRepositorySource((RepositorySource)e.RepositorySource);
			StoreOptions();

			ClearProfileManager();
			RefillProfileManager(false);
			
			if(_ehRepSourceRemoved != null)
			{
				_ehRepSourceRemoved.Invoke(new object[] { sender, e });
			}
		}
		private void OnRepositorySourceMoving(object sender, RepositorySourceMovingEventArgs e)
		{
			if(_ehRepSourceMoving != null)
			{
				_ehRepSourceMoving.Invoke(new object[] { sender, e });
			}
		}
		/// <summary>
		/// A move only changes the order to persist; the profile manager is not rebuilt here.
		/// </summary>
		private void OnRepositorySourceMoved(object sender, RepositorySourceMovedEventArgs e)
		{
			StoreOptions();
			
			if(_ehRepSourceMoved != null)
			{
				_ehRepSourceMoved.Invoke(new object[] { sender, e });
			}
		}
		private void OnRepositorySourceUpdated(object sender, RepositorySourceUpdatedEventArgs e)
		{
			RepositoryProfile profile = null;
			// only delete the loaded profile, if user operation used this repository
			// i.e. the current repository is the currenty loaded repository profile
			if(SystemInstances.Engine.Projects.PrimaryProject != null)
			{
				IVisualizationProfile activeProfile = VisualProfileManager.Singleton.ActiveProfileNoAutomaticAssign;
				if(activeProfile != null)
				{
					List<IVisualElementIdentification> elements = new List<IVisualElementIdentification>(e.InstalledElements.Length + e.UninstalledElements.Length);
					elements.AddRange(e.InstalledElements);
					elements.AddRange(e.UninstalledElements);
					
					foreach(IVisualElementIdentification4 element in elements)
					{
						if(element.InstallationProfile.Profile == activeProfile)
						{
							profile = (RepositoryProfile)element.InstallationProfile;
							break;
						}
					}
				}
			}
			if((profile == null) && (_currentlyLoadedProfile != null)
				&& (e.Repository == _currentlyLoadedProfile._Profile.ContainingSource))
			{
				profile = _currentlyLoadedProfile;
			}
			
			if(_ehRepSourceUpdated != null)
			{
				_ehRepSourceUpdated.Invoke(new object[] { sender, e });
			}
		}

		private void OnRepositorySourceLoaded(object sender, RepositorySourceEventArgs e)
		{
			if(_ehRepSourceLoaded != null)
			{
				_ehRepSourceLoaded.Invoke(new object[] { sender, e });
			}
		}

		#endregion

		#region Private Helpers

		/// <summary>
		/// Returns the repository-side profile behind the profile manager's active profile, or null
		/// when none is active.
		/// </summary>
		private RepositoryProfile ActiveProfileIf
		{
			get
			{
				if(VisualProfileManager.Singleton.ActiveProfile != null)
				{
					Debug.Assert(VisualProfileManager.Singleton._ActiveProfile != null);
					Debug.Assert(VisualProfileManager.Singleton._ActiveProfile.RepositoryProfileInternal != null);
					return VisualProfileManager.Singleton._ActiveProfile.RepositoryProfileInternal;
				}
				
				return null;
			}
		}

		/// <summary>
		/// Maps each active extension to its repository-side profile; each must be a
		/// VisualizationProfile or the cast throws. Returns null when the manager has no active
		/// extensions.
		/// </summary>
		private RepositoryProfile[] ActiveExtensionsIf
		{
			get
			{
				if(VisualProfileManager.Singleton.ActiveExtensions != null)
				{
					IVisualizationProfile[] extensions = VisualProfileManager.Singleton.ActiveExtensions;
					List<RepositoryProfile> repoExtensions = new List<RepositoryProfile>();
					
					foreach(IVisualizationProfile workspace in extensions)
					{
						VisualizationProfile extension = (VisualizationProfile)workspace;
						repoExtensions.Add(extension.RepositoryProfileInternal);
					}
					
					return repoExtensions.ToArray();
				}

				return null;
			}
		}

		/// <summary>
		/// Called for every new system instance until all needed ones exist; then attaches once and
		/// unsubscribes itself.
		/// </summary>
		private void OnSystemInstanceCreated(object sender, EventArgs e)
		{
			if(NeededSystemInstancesAvailable())
			{
				AttachToSystemInstances();
				ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated -= OnSystemInstanceCreated;
			}
		}
		
		/// <summary>
		/// Initialize runs only after the engine reports Initialized; the other handlers just empty
		/// the lookup caches.
		/// </summary>
		private void AttachToSystemInstances()
		{
			SystemInstances.Engine.Initialized += OnEngineInitialized;
			SystemInstances.Engine.Projects.BeforePrimaryProjectSwitched += OnBeforePrimaryProjectSwitched;
			VisualProfileManager.Singleton.BeforeActiveProfileChanging += OnBeforeActiveProfileChanging;
			VisualProfileManager.Singleton.BeforeActiveExtensionsChanging += OnBeforeActiveExtensionsChanging;
			VisualProfileManager.Singleton.ActiveProfileInformationLoaded += OnVisuProfileLoaded;
		}

		private void OnBeforeActiveProfileChanging(object sender, VisualizationProfileChangingEventArgs e)
		{
			InvalidateCaches();
		}
		private void OnBeforeActiveExtensionsChanging(object sender, VisualizationExtensionsChangingEventArgs e)
		{
			InvalidateCaches();
		}
		private void OnBeforePrimaryProjectSwitched(IProject oldProject, IProject newProject)
		{
			InvalidateCaches();
		}

		private void OnVisuProfileLoaded(object sender, VisualizationProfileEventArgs e)
		{
			InvalidateCaches();
		}

		/// <summary>
		/// Empties both name-keyed caches so the next lookup rebuilds from the current active
		/// profile.
		/// </summary>
		private void InvalidateCaches()
		{
			_Elementscache.Invalidate();
			_InputsCache.Invalidate();
		}

		/// <summary>
		/// Unsubscribes first so initialization runs only once.
		/// </summary>
		private void OnEngineInitialized()
		{
			SystemInstances.Engine.Initialized -= OnEngineInitialized;
			Initialize();
		}
		
		/// <summary>
		/// Loads the source list and fills the profile manager; any failure is shown as an error
		/// message once the UI is ready instead of being thrown, and the project switch handler is
		/// attached either way.
		/// </summary>
		private void Initialize()
		{
			try
			{
				InitReadFromOptions();
				FillProfileManager();
			}
			catch(Exception ex)
			{
				new UIReadyDelayedErrorMessage(string.Format(Strings.ExceptionDuringRepositoryInit, ex.Message));
			}

			SystemInstances.Engine.Projects.PrimaryProjectSwitched += OnPrimaryProjectSwitched;
		}

		private void FillProfileManager()
		{
			RefillProfileManager(false);
		}

		private void ClearProfileManager()
		{
			VisualProfileManager.Singleton.Clear();
		}

		/// <summary>
		/// Adds each source's preloaded profiles and extensions to the profile manager, one per
		/// name compared case-insensitively, walking sources in collection order so the first
		/// source wins. With bUpdate, names already in the manager are skipped too; e.g. sources A
		/// and B both offering "Std": with an empty manager A's is added and B's skipped, with
		/// "Std" already present nothing is added.
		/// </summary>
		private void RefillProfileManager(bool bUpdate)
		{
			Debug.Assert(VisualProfileManager.Singleton != null);
			
			Dictionary<string, object> existingProfiles = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
			Dictionary<string, object> existingExtensions = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
			
			if(bUpdate)
			{
				foreach(IVisualizationProfile profile in VisualProfileManager.Singleton.AvailableProfiles)
				{
					if(existingProfiles.ContainsKey(profile.Name) == false)
					{
						existingProfiles.Add(profile.Name, null);
					}
				}

				foreach(IVisualizationProfile prof in VisualProfileManager.Singleton.AvailableExtensions)
				{
					IVisualizationExtension ext = (IVisualizationExtension)prof;
					if(existingExtensions.ContainsKey(ext.DisplayName) == false)
					{
						existingExtensions.Add(ext.DisplayName, null);
					}
				}
			}

			foreach(RepositorySource src in _repSrcColl)
			{
				foreach(VisualizationProfile profile in src.PreloadedProfiles())
				{
					object oRes;
					if(!existingProfiles.TryGetValue(profile.Name, out oRes))
					{
						VisualProfileManager.Singleton.AddProfile(profile);
						existingProfiles.Add(profile.Name, null);
					}
				}

				foreach(VisualizationProfile prof in src.PreloadedExtensions())
				{
					VisualizationExtension ext = (VisualizationExtension)prof;
					object oRes;
					if(!existingExtensions.TryGetValue(ext.DisplayName, out oRes))
					{
						VisualProfileManager.Singleton.AddExtension(ext);
						existingExtensions.Add(ext.DisplayName, null);
					}
				}
			}
		}

		/// <summary>
		/// Replaces the source collection from the stored options: handlers on the old collection
		/// are removed first, a missing or empty result falls back to a collection with the system
		/// repository, and the system repository is ensured present. On any exception an empty
		/// collection is used; either way the handlers are attached to the result.
		/// </summary>
		private void InitReadFromOptions()
		{
			try
			{
				DetachFromSourcesCollection();
				_repSrcColl = OptionsHelper.LoadRepositorySources();

				if((_repSrcColl == null) || (_repSrcColl.Count == 0))
				{
					_repSrcColl = RepositorySourceCollection.SourcesWithSystemRepository;
				}
				_repSrcColl.AssureSystemRepository();
			}
			catch(Exception e)
			{
				Debug.WriteLine(e.ToString()); // <-- More exceptions are treated inside
				_repSrcColl = new RepositorySourceCollection(); // New, but empty installation source collection
			}

			AttachToSourcesCollection();
		}

		/// <summary>
		/// Runs the consistency check on every source and posts each finding as an error; if there
		/// was at least one, a single information message with a proposal follows.
		/// </summary>
		private void CheckRepositorySources()
		{
			bool bTrigger = false;
			
			foreach(RepositorySource src in _repSrcColl)
			{
				string[] messages;
				CheckConsistency(src.RootFolder, src.Name, false, out messages);

				foreach(string st in messages)
				{
					bTrigger = true;
					SystemInstances.MessageStorage.AddMessage(VisualElementRepositoryMessageCategory.Singleton,
						new VisualElementRepositoryMessage(st, Severity.Error));
				}
			}

			if(bTrigger)
			{
				SystemInstances.MessageStorage.AddMessage(VisualElementRepositoryMessageCategory.Singleton,
					new VisualElementRepositoryMessage(Strings.ConsistencyCheck_Proposal, Severity.Information));
			}
		}

		/// <summary>
		/// Both paths must be non-null; the check itself is done by
		/// FileSystemRepositorySourceWrapper.
		/// </summary>
		private bool CheckConsistency(string stRootfolder, string stReposName, bool mentionUnknownNewVersions, out string[] messages)
		{
			if(stRootfolder == null)
			{
				throw new ArgumentNullException("stRootfolder");
			}
			if(stReposName == null)
			{
				throw new ArgumentNullException("stReposName");
			}
			
			return FileSystemRepositorySourceWrapper.CheckConsistency(stRootfolder, stReposName, mentionUnknownNewVersions, out messages);
		}

		/// <summary>
		/// Subscribes to the collection's add, remove and move events and to the events of each
		/// source already in it; DetachFromSourcesCollection undoes the same set.
		/// </summary>
		private void AttachToSourcesCollection()
		{
			Debug.Assert(_repSrcColl != null);
			
			_repSrcColl.RepositorySourceAdding += OnRepositorySourceAdding;
			_repSrcColl.RepositorySourceAdded += OnRepositorySourceAdded;
			_repSrcColl.RepositorySourceRemoving += OnRepositorySourceRemoving;
			_repSrcColl.RepositorySourceRemoved += OnRepositorySourceRemoved;
			_repSrcColl.RepositorySourceMoving += OnRepositorySourceMoving;
			_repSrcColl.RepositorySourceMoved += OnRepositorySourceMoved;

			foreach(RepositorySource src in _repSrcColl)
			{
				AttachToRepositorySource(src);
			}
		}

		private void DetachFromSourcesCollection()
		{
			if(_repSrcColl != null)
			{
				_repSrcColl.RepositorySourceAdding -= OnRepositorySourceAdding;
				_repSrcColl.RepositorySourceAdded -= OnRepositorySourceAdded;
				_repSrcColl.RepositorySourceRemoving -= OnRepositorySourceRemoving;
				_repSrcColl.RepositorySourceRemoved -= OnRepositorySourceRemoved;
				_repSrcColl.RepositorySourceMoving -= OnRepositorySourceMoving;
				_repSrcColl.RepositorySourceMoved -= OnRepositorySourceMoved;

				foreach(RepositorySource src in _repSrcColl)
				{
					DetachFromRepositorySource(src);
				}
			}
		}

		private void AttachToRepositorySource(RepositorySource src)
		{
			src.ElementInstalled += OnElementInstalled;
			src.ElementUninstalled += OnElementUninstalled;
			src.Updated += OnRepositorySourceUpdated;
			src.Loaded += OnRepositorySourceLoaded;
			src.ProfileAdded += OnRepositorySourceProfileAdded;
			src.ProfileRemoved += OnRepositorySourceProfileRemoved;
		}

		/// <summary>
		/// When a source drops a profile, the manager entry with that name from the same source is
		/// removed (extensions and profiles are kept apart), then the refill lets another source's
		/// profile of that name take its place.
		/// </summary>
		private void OnRepositorySourceProfileRemoved(object sender, VisualizationProfileEventArgs e)
		{
			IVisualizationProfile[] profilesLower = null;
			if(e.Profile is IVisualizationExtension)
			{
				profilesLower = VisualProfileManager.Singleton.AvailableExtensions;
			}
			else
			{
				profilesLower = VisualProfileManager.Singleton.AvailableProfiles;
			}

			//check whether the removed profile existed on top of a profile with the same name
			foreach(IVisualizationProfile profile in profilesLower)
			{
				if(profile.Name.Equals(e.Profile.Name, StringComparison.OrdinalIgnoreCase) &&
						(profile is VisualizationProfile) && (((VisualizationProfile)profile).ContainingSource == sender))
				{
					if(e.Profile is IVisualizationExtension)
					{
						VisualProfileManager.Singleton.RemoveExtension(profile);
						break;
					}
					(VisualProfileManager.Singleton as VisualProfileManager).RemoveProfile(profile);
					break;
				}
			}
			
			RefillProfileManager(true);
		}

		/// <summary>
		/// When a source adds a profile whose name the manager already holds, the existing one is
		/// replaced only if the new one's source comes earlier in the collection. E.g. existing
		/// from index 2 and new from index 0: the existing one is removed and the refill adds the
		/// index-0 profile; with the new one at index 3 nothing changes.
		/// </summary>
		private void OnRepositorySourceProfileAdded(object sender, VisualizationProfileEventArgs e)
		{
			IVisualizationProfile[] profilesLower = null;
			if(e.Profile is IVisualizationExtension)
			{
				profilesLower = VisualProfileManager.Singleton.AvailableExtensions;
			}
			else
			{
				profilesLower = VisualProfileManager.Singleton.AvailableProfiles;
			}

			VisualizationProfile existingProfile, newProfile;
			foreach(IVisualizationProfile prof in profilesLower)
			{
				if(prof.Name.Equals(e.Profile.Name, StringComparison.OrdinalIgnoreCase) &&
						(prof is VisualizationProfile) && e.Profile is VisualizationProfile)
				{
					existingProfile = (VisualizationProfile)prof;
					newProfile = (VisualizationProfile)e.Profile;

					if(_repSrcColl.IndexOf(newProfile.ContainingSource) >= _repSrcColl.IndexOf(existingProfile.ContainingSource))
					{
						break;
					}
					
					if(e.Profile is IVisualizationExtension)
					{
						VisualProfileManager.Singleton.RemoveExtension(prof);
						break;
					}
					(VisualProfileManager.Singleton as VisualProfileManager).RemoveProfile(prof);
					break;
				}
			}
			RefillProfileManager(true);
		}

		private void DetachFromRepositorySource(RepositorySource src)
		{
			src.ElementInstalled -= OnElementInstalled;
			src.ElementUninstalled -= OnElementUninstalled;
			src.Updated -= OnRepositorySourceUpdated;
			src.Loaded -= OnRepositorySourceLoaded;
			src.ProfileAdded -= OnRepositorySourceProfileAdded;
			src.ProfileRemoved -= OnRepositorySourceProfileRemoved;
		}

		/// <summary>
		/// Runs the consistency check before saving the source list to options.
		/// </summary>
		private void StoreOptions()
		{
			CheckRepositorySources();
			OptionsHelper.StoreRepositorySources(_repSrcColl);
		}

		/// <summary>
		/// All four system instances are needed before attaching, since the handlers and Initialize
		/// use the engine, options, message storage and profile manager (its Singleton, set once it is created).
		/// </summary>
		private bool NeededSystemInstancesAvailable()
		{
			return ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IOptionStorage).FullName)
				&& ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IEngine).FullName)
				&& ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IMessageStorage).FullName)
				&& VisualProfileManager.Singleton != null;
		}

		/// <summary>
		/// True when no batch is open.
		/// </summary>
		private bool InstallNow
		{
			get
			{
				return _nUpdateCount == 0;
			}
		}

		/// <summary>
		/// Flushes a batch: updates each recorded source once, reporting progress through
		/// LongRunningCallback. The finally block clears the recorded set and unloads libraries
		/// from batched installs even if an update throws, so the next batch starts empty.
		/// </summary>
		private void UpdateChangedRepositorySources(PercentageLongRunningCallback callback)
		{
			try
			{
				if(callback != null)
				{
					_currentCallback = callback;
				}

				foreach(RepositorySource src in _htChangedRepositorySources.Keys)
				{
					src.Update(new PercentageLongRunningCallback(LongRunningCallback), null);
				}
			}
			finally
			{
				_currentCallback = null;
				_htChangedRepositorySources.Clear();
				_loadHelper.UndoAll();
			}
		}

		/// <summary>
		/// Null throws ArgumentNullException naming stArgName; the text is then validated by
		/// Utilities.CheckProfileNameAndThrow for the part selected by nType.
		/// </summary>
		private void CheckProfileName(string stProfileName, string stArgName, bool bExtension, int nType/*0..company, 1..profile name, 2..version*/)
		{
			if(stProfileName == null)
			{
				throw new ArgumentNullException(stArgName);
			}

			Utilities.CheckProfileNameAndThrow(stProfileName, bExtension, nType);
		}

		/// <summary>
		/// Makes each source load its content.
		/// </summary>
		private void FinishLoadAllSources()
		{
			foreach(RepositorySource src in _repSrcColl)
			{
				src.AssureLoaded();
			}
		}

		/// <summary>
		/// Scales one source's percentage by the number of recorded sources, e.g. 90 percent with 3
		/// sources reports 30; Math.Max keeps the divisor at least 1.
		/// </summary>
		private void LongRunningCallback(int iPercentFinished)
		{
			if(_currentCallback != null)
			{
				_currentCallback(iPercentFinished / Math.Max(1, _htChangedRepositorySources.Count));
			}
		}

		/// <summary>
		/// Only the first switch after initialization triggers the source consistency check.
		/// </summary>
		private void OnPrimaryProjectSwitched(IProject oldProject, IProject newProject)
		{
			if(_bConsistencyAfterPrimaryProjectSwitchChecked)
			{
				return;
			}
			
			CheckRepositorySources();

			_bConsistencyAfterPrimaryProjectSwitchChecked = true;
		}

		#endregion

		#region IGenericInterfaceExtensionProvider

		/// <summary>Attach to a generic event.</summary>
		public void AttachToEvent(string stEvent, GenericEventDelegate callback)
		{
			// Forward call to IGenericInterfaceExtensionProvider of the library manager.
			// This is the only implementation available at the moment.
			// If more implementations are available the API has to be changed from singleton to class for every implementation.
			if(_baseGenericInterfaceExtensionProvider != null)
			{
				_baseGenericInterfaceExtensionProvider.AttachToEvent(stEvent, callback);
			}
			else
			{
				throw new NotImplementedException();
			}
		}

		/// <summary>Detach from a generic event.</summary>
		public void DetachFromEvent(string stEvent, GenericEventDelegate callback)
		{
			// Forward call to IGenericInterfaceExtensionProvider of the library manager.
			// This is the only implementation available at the moment.
			// If more implementations are available the API has to be changed from singleton to class for every implementation.
			if(_baseGenericInterfaceExtensionProvider != null)
			{
				_baseGenericInterfaceExtensionProvider.DetachFromEvent(stEvent, callback);
			}
			else
			{
				throw new NotImplementedException();
			}
		}

		/// <summary>Call a generic function and transfer or receive XML data.</summary>
		public XmlDocument CallFunction(string stFunction, XmlDocument functionData)
		{
			// Only GetTypesMapNoParam is dispatched; any other name throws
			// NotImplementedException, matching IsFunctionAvailable.
			switch(stFunction)
			{
				case GenericMethodNames.GetTypesMapNoParam:
					return GenericGetTypesMapNoParam(functionData);
			}
			throw new NotImplementedException(String.Format("The method {0} is not implemented", stFunction));
		}

		/// <summary>Is a generic function available?</summary>
		public bool IsFunctionAvailable(string stFunction)
		{
			switch(stFunction)
			{
				case GenericMethodNames.GetTypesMapNoParam:
					return true;
			}
			return false;
		}

		/// <summary>Raise a generic event and transfer XML data.</summary>
		public void RaiseEvent(string stEvent, XmlDocument eventData)
		{
			// Forward call to IGenericInterfaceExtensionProvider of the library manager.
			// This is the only implementation available at the moment.
			// If more implementations are available the API has to be changed from singleton to class for every implementation.
			if(_baseGenericInterfaceExtensionProvider != null)
			{
				_baseGenericInterfaceExtensionProvider.RaiseEvent(stEvent, eventData);
			}
			else
			{
				throw new NotImplementedException();
			}
		}

		private static class GenericMethodNames
		{
			public const string GetTypesMapNoParam = "GetTypesMapNoParam";
		}

		/// <summary>
		/// Serializes the active types map to XML; param is not read. The result has a root element
		/// returnValue with one entry element per map pair, whose attribute type holds the key and
		/// attribute value holds the value.
		/// </summary>
		private XmlDocument GenericGetTypesMapNoParam(XmlDocument param)
		{
			CodegenerationTypesMap map = (CodegenerationTypesMap)GetTypesMap();

			XmlDocument outParam = new XmlDocument();
			outParam.AppendChild(outParam.CreateElement("returnValue"));
			
			foreach(KeyValuePair<string, string> entry in map.InternalMap)
			{
				XmlElement typeEntry = outParam.CreateElement("entry");
				
				XmlAttribute typeAttribute = outParam.CreateAttribute("type");
				typeAttribute.Value = entry.Key;
				typeEntry.Attributes.Append(typeAttribute);
				
				typeAttribute = outParam.CreateAttribute("value");
				typeAttribute.Value = entry.Value;
				typeEntry.Attributes.Append(typeAttribute);
				
				outParam.DocumentElement.AppendChild(typeEntry);
			}

			return outParam;
		}
		
		#endregion




		#region UIReadyDelayedErrorMessage

		/// <summary>
		/// Defers an error message until the engine raises UIReady, then shows it and unsubscribes.
		/// The static field holds the most recent instance until it has been shown.
		/// </summary>
		class UIReadyDelayedErrorMessage
		{
			static private UIReadyDelayedErrorMessage s_msg = null;
			private string _stMsg;

			public UIReadyDelayedErrorMessage(string st)
			{
				_stMsg = st;
				SystemInstances.Engine.UIReady += ShowMessage;
				s_msg = this;
			}
			void ShowMessage()
			{
				SystemInstances.Engine.MessageService.Error(_stMsg);
				SystemInstances.Engine.UIReady -= ShowMessage;
				s_msg = null;
			}
		}
		#endregion

		#region IVisualElementRepository2 Members

		public int GetStatusCode()
		{
			return 3373055;
		}

		/// <summary>
		/// When no main library is given, it is taken from the linked profile if the repository is
		/// a RepositorySource and that profile is found; otherwise null reaches DoInstallElement,
		/// which throws MainLibraryNotDeterminedException.
		/// </summary>
		public void InstallElementInExtension(IRepositorySource repository, string stProfileNameToLink, string stCompany, string stExtension, string stVersion, string stLibrary, string stMainLibrary, string stElementPouName)
		{
			if(stMainLibrary == null)
			{
				VisualizationProfile profile = repository as RepositorySource != null ? ((RepositorySource) repository).GetVisualizationProfile(stProfileNameToLink) : null;
				if(profile != null)
				{
					stMainLibrary = Utilities.GetMainLibraryDisplayNameFromProfile(profile);
				}
			}
			
			DoInstallElement(repository, stProfileNameToLink, stLibrary, stMainLibrary, null, stElementPouName, stCompany, stExtension, stVersion, true);	
		}

		public void UninstallElementFromExtension(IRepositorySource repository, IVisualizationExtension extension, IVisualElementIdentification identification)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// stExtensionName is expected as "Name, Version (Company)". Splitting on comma and
		/// parentheses turns "N, V (C)" into "N", " V ", "C" and "", so after trimming fields 0, 1
		/// and 2 are name, version and company; fewer fields throw IndexOutOfRangeException. The
		/// update then reinstalls all of the extension's elements linked to stProfileToLink.
		/// </summary>
		public void UpdateExtension(IRepositorySource repository, string stProfileToLink, string stExtensionName, PercentageLongRunningCallback callback)
		{
			string[] fields = stExtensionName.Split(new char[]{',','(', ')'});
			CheckProfileName(fields[0].Trim(), "stExtensionName", true, 1);
			CheckProfileName(fields[1].Trim(), "stExtensionName", true, 2);
			CheckProfileName(fields[2].Trim(), "stExtensionName", true, 0);
			UpdateEx(repository, stExtensionName, false, callback, true, stProfileToLink);
		}

		/// <summary>
		/// Unlike DeleteProfile, the name is not validated and there is no active-profile check.
		/// </summary>
		public void DeleteExtension(IRepositorySource repository, string stExtensionName)
		{
			if(repository == null)
			{
				throw new ArgumentNullException("repository");
			}

			RepositorySource src = repository as RepositorySource;
			if(src == null)
			{
				throw new ArgumentException("repository");
			}

			RepositoryProfile extension = src.FindExtensionByName(stExtensionName);
			if(extension == null)
			{
				throw new ProfileNotAvailableException(stExtensionName, src);
			}

			src.DeleteProfile(extension._Profile, extension._Profile is IVisualizationExtension);
		}

		/// <summary>
		/// Falls back to the system repository when no source has the given name. Returns
		/// RootFolder\extensions\Company\Name\Version built from the found extension, or an empty
		/// string when the extension is not found.
		/// </summary>
		public string GetExtensionDirectory(string stRepository, string stCompany, string stExtension, string stVersion)
		{
			RepositorySource src = ArchiveCategoryUtils.GetSourceByName(stRepository) as RepositorySource;
			if(src == null)
			{	
				src = ArchiveCategoryUtils.GetSystemRepository() as RepositorySource;
			}
			if(src == null)
			{
				throw new Exception("No Repository source existing");
			}
			string stExtensionDirectory = string.Empty;
			
			IRepositoryProfile extensionProfile = src.FindExtensionByName(ExtensionHelper.GetCompleteExtensionName(stCompany, stExtension, stVersion));
			if(extensionProfile != null)
			{
				IVisualizationExtension visuExtension = extensionProfile.Profile as IVisualizationExtension;
				if(visuExtension != null)
				{
					stExtensionDirectory = Path.Combine(src.RootFolder, "extensions");
					stExtensionDirectory = Path.Combine(stExtensionDirectory, visuExtension.Company);
					stExtensionDirectory = Path.Combine(stExtensionDirectory, visuExtension.Name);
					stExtensionDirectory = Path.Combine(stExtensionDirectory, visuExtension.Version);
				}
			}
			return stExtensionDirectory;
		}

		/// <summary>
		/// Replaces an extension from an unpacked folder: an existing extension of that identity is
		/// deleted, the folder is copied into the extensions tree, and the copy is checked. With
		/// findings a message box lists them and the method returns without loading the extension;
		/// otherwise the extension is loaded and the source commits its created profiles.
		/// </summary>
		public void InstallExtensionFromPackage(string stRepository, string stCompany, string stExtension, string stVersion, string stTempFolder)
		{
			RepositorySource src = ArchiveCategoryUtils.GetSourceByName(stRepository) as RepositorySource;
			string stExtensionComplete = ExtensionHelper.GetCompleteExtensionName(stCompany, stExtension, stVersion);
			if(src == null)
			{	
				src = ArchiveCategoryUtils.GetSystemRepository() as RepositorySource;
			}
			if(src == null)
			{
				throw new Exception("No Repository source existing");
			}
			
			IRepositoryProfile oldExtension = src.FindExtensionByName(ExtensionHelper.GetCompleteExtensionName(stCompany, stExtension, stVersion));
			if(oldExtension != null)
			{
				// Delete old extension
				src.DeleteProfile((VisualizationProfile)oldExtension.Profile, true);
			}

			string stExtensionPath;
			stExtensionPath = Path.Combine(src.RootFolder, "extensions");
			stExtensionPath = Path.Combine(stExtensionPath, stCompany);
			stExtensionPath = Path.Combine(stExtensionPath, stExtension);
			stExtensionPath = Path.Combine(stExtensionPath, stVersion);
			
			CopyDirectory(stTempFolder, stExtensionPath);

			List<string> msgs = new List<string>();

			// The checker inspects only the newly copied extension folder.
			FileSystemRepositoryProfileConsistencyChecker check = new FileSystemRepositoryProfileConsistencyChecker(src.Name, stExtensionComplete, false, true);
			check.CheckConsistency(stExtensionPath, msgs, false);
			
			if(msgs.Count > 0)
			{
				Utilities.ShowConsistencyMessageBox(msgs);
				return;
			}
			VisualizationProfile newExtension = src.GetVisualizationProfile(stExtension, true, stCompany, stVersion);
			newExtension.AssureProfileLoaded(true);

			src.CommitOrDeleteCreatedProfiles();
		}

		public void UninstallExtensionFromPackage(string stRepository, string stCompany, string stExtension, string stVersion)
		{
			RepositorySource src = ArchiveCategoryUtils.GetSourceByName(stRepository) as RepositorySource;
			if(src == null)
			{	
				src = ArchiveCategoryUtils.GetSystemRepository() as RepositorySource;
			}
			if(src == null)
			{
				throw new Exception("No Repository source existing");
			}

			// The full name is built as "Name, Version (Company)"; a missing extension is silently
			// ignored.
			IRepositoryProfile extension = src.FindExtensionByName(stExtension + ", " + stVersion + " (" + stCompany + ")");
			if(extension != null)
			{
				src.DeleteProfile((VisualizationProfile)extension.Profile, true);
			}
		}

		/// <summary>
		/// Runs interface generation in comment-only mode and hands the two base library names and
		/// the error text to the checker.
		/// </summary>
		public CheckPublicElementInterfaceResult CheckPublicElementInterface(IRepositorySource repository, string stProfile, string stPrevProfile)
		{
			string stDummy1 = string.Empty;
			string stDummy2 = string.Empty;
			string stError = CreatePublicElementInterface(repository, stProfile, stPrevProfile, true, out stDummy1, out stDummy2);
			return PELTELOR.ElreVia.VisualElemRepository.VisuCodeConverter.VisualElementInterfaceUtilities.CheckPublicElementInterface(stDummy1, stDummy2, stError);
		}

		public string CreatePublicElementInterface(IRepositorySource repository, string stProfile, string stPrevProfile)
		{
			string stDummy1 = string.Empty;
			string stDummy2 = string.Empty;
			return CreatePublicElementInterface(repository, stProfile, stPrevProfile, false, out stDummy1, out stDummy2);
		}

		/// <summary>
		/// Loads every element and input library of the profile with its dependencies, using
		/// placeholder definitions from the profile's main library, and checks each for
		/// localization problems. Returns true when the numeric value of the most fatal severity
		/// found does not exceed that of Severity.Error; the loader is unloaded even on exceptions.
		/// </summary>
		public bool CheckProfile(IRepositorySource repository, string stProfile, out IEnumerable<IMessage> messages)
		{
			if (repository == null)
				throw new ArgumentNullException("repository");
			if (stProfile == null)
				throw new ArgumentNullException("stProfile");
			RepositorySource src = repository as RepositorySource;
			if (src == null)
				throw new ArgumentException("repository is of an invalid type", "repository");
			RepositoryProfile profile = src.FindProfileByName(stProfile);
			if (profile == null)
				throw new ProfileNotAvailableException(stProfile, src);
			LoadingStuffHelper loader = new LoadingStuffHelper();
			List<IMessage> lstMessages = new List<IMessage>();
			try
			{
				/* retrieve main library hash */
				string stMainLibName = Utilities.GetMainLibraryDisplayNameFromProfile(profile.Profile);
				if (string.IsNullOrEmpty(stMainLibName))
					throw new ArgumentException("The given visualization profile is inconsisten", "profile");
				// Libraries are loaded into the primary project, so one must exist before loading
				// starts.
				loader.AssurePrimaryProject();
				LibraryPlaceholderDefinitions defs = new LibraryPlaceholderDefinitions(stMainLibName, profile._Profile);
				/* Load all the included/dependent libraries in the profile an search for the
				 elements and inputs. */
				foreach (IVisualElementIdentification element in profile._Content.Elements)
				{
					loader.AssureLibraryLoadedWithDependencies(element.InstallationLibrary, true, defs);
					CheckForLocalizationProblems(element.InstallationLibrary, element.TypeName,
						element.GenericElementTree, lstMessages);
				}
				foreach (IVisualElementInputInformation input in profile._Content.Inputs)
				{
					loader.AssureLibraryLoadedWithDependencies(input.InstallationLibrary, true, defs);
					CheckForLocalizationProblems(input.InstallationLibrary, input.TypeName,
						input.GenericInputTree, lstMessages);
				}
				/* Add prefix if message supports internal prefix */
				lstMessages.ForEach((IMessage msg) =>
				{
					IMessageCanAddObjectPrefix prefix = msg as IMessageCanAddObjectPrefix;
					if (prefix != null)
						prefix.PrefixIfPossible();
				});
			}
			finally
			{
				loader.UndoAll();
			}
			messages = (IEnumerable<IMessage>)lstMessages;
			return (uint)Utilities.GetMostFatalSeverity(lstMessages) <= (uint)Severity.Error;
		}

		/// <summary>
		/// Without an active profile a new empty categories map is returned instead of null.
		/// </summary>
		public IPredefinedPropertyCategories PredefinedCategories
		{
			get 
			{
				RepositoryProfile ap = ActiveProfileIf;
				if(ap == null)
				{
					return new PredefinedPropertiesCategoriesMap();
				}

				return ap._Content.CategoriesMap;
			}
		}

		/// <summary>
		/// Converts the optional dictionary of placeholder name to library into definitions for
		/// stMainLibrary; empty company, extension and version are passed since they are only read
		/// for extensions.
		/// </summary>
		public void InstallElement(IRepositorySource repository, string stProfileName, string stLibrary, string stMainLibrary, string stElementPouName, Dictionary<string, string> dictOptElementLibraryPlaceholderDefinitions)
		{
			LibraryPlaceholderDefinitions elementLibraryPlaceholderDefinitions = null;
			if(dictOptElementLibraryPlaceholderDefinitions != null)
			{
				elementLibraryPlaceholderDefinitions = new LibraryPlaceholderDefinitions(stMainLibrary);
				foreach(KeyValuePair<string, string> kvp in dictOptElementLibraryPlaceholderDefinitions)
				{
					elementLibraryPlaceholderDefinitions.AddIfNew(kvp.Key, kvp.Value);
				}
			}

			DoInstallElement(repository, stProfileName, stLibrary, stMainLibrary, elementLibraryPlaceholderDefinitions, stElementPouName, string.Empty, string.Empty, string.Empty, false);
		}

		//################################################################################
		private void CheckForLocalizationProblems(string stLibId, string stTypeSignature, ITypeNodeTree tnt, List<IMessage> lstMessages)
		{
			IPreCompileContext ctxContext;
			ISignature signType = Utilities.FindSignatureInLibrary(stLibId, stTypeSignature, out ctxContext);
			if (ctxContext == null || signType == null)
			{
				lstMessages.Add(new VisualElementRepositoryMessage(string.Format(Strings.SignatureNotFound, stTypeSignature)));
				return;
			}
			LocalizationChecker checker = new LocalizationChecker(tnt, stLibId, signType, ctxContext);
			lstMessages.AddRange(checker.Check().GetResultingMessages());
		}

		/// <summary>
		/// Finds in each of the two profiles the library titled "visuelembase" in any letter case
		/// and returns its display name "Title, Version (Company)" through the out parameters (the
		/// last match wins; empty if none). Both libraries are loaded with their profile's
		/// placeholders before the generator builds the interface text, or only a comment when
		/// bOnlyComment is set.
		/// </summary>
		public string CreatePublicElementInterface(IRepositorySource repository, string stProfile, string stPrevProfile,
			bool bOnlyComment, out string stVisuElemBaseLibrary, out string stPrevVisuElemBaseLibrary)
		{
			RepositorySource src = repository as RepositorySource;

			if (src == null)
			{
				throw new ArgumentException("wrong type", "src");
			}
			if (stProfile == null)
			{
				throw new ArgumentException("stProfile");
			}
			
			RepositoryProfile profile = src.FindProfileByName(stProfile);
			
			if (profile == null)
			{
				throw new ProfileNotAvailableException(stProfile, src);
			}
			
			// The previous profile must exist in the same source as the current one.
			RepositoryProfile prevProfile = src.FindProfileByName(stPrevProfile);

			if (prevProfile == null)
			{
				throw new ProfileNotAvailableException(stPrevProfile, src);
			}
			
			string stMainLibraryName = Utilities.GetMainLibraryDisplayNameFromProfile(profile.Profile);

			stVisuElemBaseLibrary = string.Empty;
			foreach (IVisualizationLibrary lib in profile.Profile.Libraries)			
			{
				if (lib.Title.ToLowerInvariant().Equals("visuelembase"))
				{
					stVisuElemBaseLibrary = lib.Title + ", " + lib.Version + " (" + lib.Company + ")";
				}
			}

			string stPrevMainLibraryName = Utilities.GetMainLibraryDisplayNameFromProfile(prevProfile.Profile);

			stPrevVisuElemBaseLibrary = string.Empty;
			foreach (IVisualizationLibrary lib in prevProfile.Profile.Libraries)
			{
				if (lib.Title.ToLowerInvariant().Equals("visuelembase"))
				{
					stPrevVisuElemBaseLibrary = lib.Title + ", " + lib.Version + " (" + lib.Company + ")";
				}
			}

			LoadingStuffHelper loadHelper = new LoadingStuffHelper();
			
			LibraryPlaceholderDefinitions libraryPlaceholdersToDefine = new LibraryPlaceholderDefinitions(stMainLibraryName, profile._Profile);
			LibraryPlaceholderDefinitions prevLibraryPlaceholdersToDefine = new LibraryPlaceholderDefinitions(stPrevMainLibraryName, prevProfile._Profile);
			loadHelper.AssureLibraryLoadedWithDependencies(stVisuElemBaseLibrary, true, libraryPlaceholdersToDefine);
			loadHelper.AssureLibraryLoadedWithDependencies(stPrevVisuElemBaseLibrary, true, prevLibraryPlaceholdersToDefine);
			
			ConversionApplicationGenerator conversionAppGenerator = new ConversionApplicationGenerator(null);

			return conversionAppGenerator.CreatePublicElementInterface(stVisuElemBaseLibrary, stPrevVisuElemBaseLibrary, bOnlyComment);

		}

		/// <summary>
		/// Copies files, overwriting existing ones, and subdirectories recursively, creating
		/// destination folders as needed. Returns false for an empty path or a missing source.
		/// </summary>
		private bool CopyDirectory(string stSource, string stDestination)
		{
			bool success = true;

			if (string.IsNullOrEmpty(stSource) || string.IsNullOrEmpty(stDestination)) 
			{
				return false;
			}

			// does source exist?
			if (!Directory.Exists(stSource))
			{
				return false;
			}

			//does destination exist?
			if (!Directory.Exists(stDestination))
			{
				Directory.CreateDirectory(stDestination);
			}
			
			// copy all files
			string stNewDestinationFileName;
			foreach (string s in Directory.GetFiles(stSource))
			{
				stNewDestinationFileName = Path.Combine(stDestination, Path.GetFileName(s));

				File.Copy(s, stNewDestinationFileName, true);
			}

			// recursively copy all directories
			string stNewDestinationDir;
			foreach (string s in Directory.GetDirectories(stSource))
			{
				stNewDestinationDir = Path.Combine(stDestination, Path.GetFileName(s));
				success = CopyDirectory(s, stNewDestinationDir);
			}

			return success;
		}

		/// <summary>
		/// Resolves the extension through GetVisuExtension, which also sets its link path and
		/// throws ExtensionElementInProfileException if the linked profile holds an element with
		/// the same type name, then uninstalls through UninstallElement so the Uninstalling event
		/// and batching apply.
		/// </summary>
		public void UninstallElementFromExtension(IRepositorySource repository, PELTELOR.ElreVia.VisualElemRepository.Profiles.IVisualizationProfile3 profileToLink, IVisualizationExtension extension, IVisualElementIdentification identification)
		{
			if(repository == null)
			{
				throw new ArgumentNullException("repository");
			}
			if(!(repository is RepositorySource))
			{
				throw new ArgumentException("wrong type", "repository");
			}
			if(profileToLink == null)
			{
				throw new ArgumentNullException("profileToLink");
			}
			if(extension == null)
			{
				throw new ArgumentNullException("extension");
			}
			if(identification == null)
			{
				throw new ArgumentNullException("identification");
			}
			
			RepositorySource src = (RepositorySource)repository;

			VisualizationProfile visuExtension = GetVisuExtension(src, ((IVisualizationProfile)profileToLink).Name,
				identification.TypeName, identification.Name, extension.Company, ((IVisualizationProfile)extension).Name, extension.Version);
	
			UninstallElement(repository, visuExtension, identification);
		}

		#endregion
	}
}
