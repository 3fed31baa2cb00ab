using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

using PELTELOR.ElreVia.ProjectArchive;
using PELTELOR.ElreVia.LibManObject;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core;

using PELTELOR.ElreVia.TextList;
using PELTELOR.ElreVia.STObject;

using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualElemRepository;
using static PELTELOR.ElreVia.Core.SystemInstances;
using PELTELOR.ElreVia.Core.Commands;


namespace PELTELOR.ElreVia.VisualElemRepository.Profiles
{
	/// <summary>
	/// <para xml:lang="en">Class for managing the visualization profiles.</para>
	/// <para xml:lang="de">Klasse zur Verwaltung der Visualisierungsprofile.</para>
	/// </summary>
	[TypeGuid("{9596E870-534E-48c7-BD9F-0355EE135199}")]
	[SystemInterface("PELTELOR.ElreVia.VisualElemRepository.Profiles.IVisualizationProfileManager")]
	public class VisualProfileManager : IVisualizationProfileManager5, IVisualizationProfileManager2, IVisualizationProfileManager3, IVisualizationProfileManager4
	{
		#region Fields

		private List<IVisualizationProfile> _availableProfiles = new List<IVisualizationProfile>();
		private List<IVisualizationProfile> _availableExtensions = new List<IVisualizationProfile>();

		private Dictionary<VisualizationProfile, VisualizationProfile> _dictCompatibilityProfiles = new Dictionary<VisualizationProfile, VisualizationProfile>();

		private static VisualProfileManager s_Singleton = null;

		private WeakMulticastDelegate _ehProfileChanging = null;
		private WeakMulticastDelegate _ehExtensionsChanging = null;
		private WeakMulticastDelegate _ehProfileChanged = null;
		private WeakMulticastDelegate _ehExtensionsChanged = null;
		private WeakMulticastDelegate _ehProfileAdded = null;
		private WeakMulticastDelegate _ehProfileRemoved = null;
		private WeakMulticastDelegate _ehActiveProfileInformationLoaded = null;

		private ActiveProfileInfo _activeProfileInfo = null;
		private ActiveExtensionsInfo _activeExtensionsInfo = null;
		private bool _bAutomaticallyAssigningActiveProfile = false;
		private bool _bPreventAutomaticalProfileAssignment = false;		
		private bool _bDuringImporting = false;
		private DateTime _dtObjectManagerImportFinished = new DateTime();
		private bool _bProjectImported = false;		
		private bool _bDuringCreatingProject = false;
		private bool _bHaveToDoProfileAssignment = false;		
		
		private bool _duringProfileModification = false;		
		private Dictionary<int, bool> _dictContainsVisualizationCache = new Dictionary<int,bool>();

		#endregion

		/// <summary>
		/// <para xml:lang="en">Class for managing the visualization profiles.</para>
		/// <para xml:lang="de">Klasse zur Verwaltung der Visualisierungsprofile.</para>
		/// </summary>
		public VisualProfileManager()
		{
			// Only one instance may exist. It is registered before attaching to events and is
			// never cleared, so a second construction always throws.
			if(s_Singleton != null)
				throw new InvalidOperationException("Only one instance of the VisualProfileManager allowed");
			s_Singleton = this;

			if(NeededSystemInstancesAvailable())
			{
				AttachToSystemInstances();
			}
			else
			{
				// If the engine, object manager or option storage do not exist yet, attaching
				// waits for the system instance that completes the set.
				ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated += new EventHandler(OnSystemInstanceCreated);
			}
		}

		                #region IVisualizationProfileManager Members

		/// <summary>
		/// <para xml:lang="en">Get an array of all the available visualization profiles.</para>
		/// <para xml:lang="de">Gibt ein Feld mit allen verfügbaren Visulisierungs-Profilen zurück.</para>
		/// </summary>
		/// <value>
		/// <para xml:lang="en">An array of the available visualization profiles.</para>
		/// <para xml:lang="de">Ein Feld mit den verfügbaren Visualisierungs-Profilen.</para>
		/// </value>
		/// <returns>
		/// <para xml:lang="en">An array of available visualization profiles.</para>
		/// <para xml:lang="de">Ein Feld mit den verfügbaren Visualisierungs-Profilen.</para>
		/// </returns>
		public IVisualizationProfile[] AvailableProfiles
		{
			get
			{
				return _availableProfiles.ToArray();
			}
		}
		
		/// <summary>
		/// <para xml:lang="en">The active visualization profile which should be used for all new projects.</para>
		/// <para xml:lang="de">Das aktive Visualisierungs-Profil das in neuen Projekten genutzt werden soll.</para>
		/// </summary>
		/// <value>
		/// <para xml:lang="en">The active visualization profile.</para>
		/// <para xml:lang="de">Das aktive Visualisierungs-Profil.</para>
		/// </value>
		/// <returns>
		/// <para xml:lang="en">The active visualization profile.</para>
		/// <para xml:lang="de">Das aktive Visualisierungs-Profil.</para>
		/// </returns>
		/// <seealso cref="PELTELOR.ElreVia.VisualElemRepository.Profiles.IVisualizationProfileManager.ActiveProfile" />
		public IVisualizationProfile ActiveProfile
		{
			get
			{
				// During an import conversion, the newest valid profile is returned without an
				// open project and without loading project information.
				if(_bDuringImporting)
					return this.FindNewestProfile();
				
				if(Engine.Projects.PrimaryProject == null)
					throw new InvalidOperationException("Access to the ActiveProfile is only allowed when there is an open project");
					
				// The first access for a project loads from the options and may prompt the user to
				// assign a profile.
				this.AssureLoaded(Engine.Projects.PrimaryProject.Handle);
	            return _activeProfileInfo.Profile;
			}
			set
			{
				if(Engine.Projects.PrimaryProject == null || _activeProfileInfo == null)
					throw new InvalidOperationException("Set-Access to the ActiveProfile is only allowed when there is an open project and after the primaryprojectswitched event");
				if(value == null)
					throw new ArgumentNullException("ActiveProfile");
				if(!(value is VisualizationProfile))
					throw new ArgumentException(@"Wrong type passed to ActiveProfile. The internal type must be used!");

				Debug.Assert(_activeProfileInfo != null);
				// This is reference equality only. The compatibility duplicates are cached per
				// instance, so repeated assignments of the same profile stop here.
				if(_activeProfileInfo.Profile == value)
					return;

				// Treats a profile equal under the compatibility-aware comparison, with the same
				// compatibility flag, as no change. Nothing is written and no events are raised.
				if(_activeProfileInfo.Profile is VisualizationProfile && ((VisualizationProfile)_activeProfileInfo.Profile).IsEqual(value, true)
					&& ((VisualizationProfile)_activeProfileInfo.Profile).CompatibilityProfile == ((VisualizationProfile)value).CompatibilityProfile)
					return;

				// Throws before any event or write, so an uninstallable profile never becomes
				// active.
				if(!IsProfileValidForCurrentInstallation((VisualizationProfile)value))
					throw new ProfileNotValidDueToVersionConstraints(value.Name);

				// Computed before the change so that both the update work and the after-event
				// message use the same answer. The result is cached per project handle.
				bool bContainsVisualizations = ContainsVisualizations(Engine.Projects.PrimaryProject.Handle);

				// Listeners cancel by setting CancelException, which is thrown here before
				// anything has changed. A cancel therefore leaves the profile, the options and the
				// project untouched.
				RaiseBeforeActiveProfileChanging(value);

				VisualizationProfile oldProfile = (VisualizationProfile)_activeProfileInfo.Profile;

				bool bCommitLater = false;
				IMetaObject oOptionsObject = null;
				try
				{
					// The new profile is stored before the options are written and before the
					// update work runs, so any code reached from ProfileChangingDoWork already
					// sees it through ActiveProfile.
					_activeProfileInfo.Profile = value;
					// While this flag is set, OnOptionChanged ignores the option write made below.
					// Without it, the handler would compare raw values and reload the profile
					// information in the middle of the change.
					_duringProfileModification = true;
					oOptionsObject = OptionsHelper.GetOptionsObjectToModify();
					OptionsHelper.SetActiveProfile(value, oOptionsObject);

					// The old profile can be null, for example when OnPrimaryProjectSwitched
					// cleared it before reassigning. In that case the profile read from the
					// options serves as the source of the update.
					VisualizationProfile oldProfileGenuine = (oldProfile != null) ? oldProfile : (VisualizationProfile)_activeProfileInfo.LoadedProfile;
					
					this.ProfileChangingDoWork(oldProfileGenuine, (VisualizationProfile)value, bContainsVisualizations);
					// This is reached only when the options write and the update work have both
					// succeeded. The finally block commits the options object only in that case
					// and otherwise releases it without committing.
					bCommitLater = true;
				}
				catch
				{
					// This restores the in-memory profile only. The options object is released
					// uncommitted in the finally block, so options and memory stay in step.
					_activeProfileInfo.Profile = oldProfile;
					throw;
				}
				finally
				{
					if(oOptionsObject != null)
						ObjectMgr.SetObject(oOptionsObject, bCommitLater);
					_duringProfileModification = false;
				}

				// Raised only when the change succeeded, and outside the try block, so an
				// exception from a listener does not roll the change back.
				RaiseAfterActiveProfileChanged(oldProfile, bContainsVisualizations);
			}
		}


		/// <summary>
		/// <para xml:lang="en">Change the active Extensions.
		/// This method is a convenience method to replace an directly modifying ActiveExtensions which doesnt
		/// work in some situations.</para>
		/// <para xml:lang="de">Ändert die aktiven Erweiterungen.
		/// Diese Methode ist eine Bequemlichkeitsmethode, um direktes Ändern der ActiveExtensions zu ersetzen, was 
		/// in einigen Situationen fehlschlägt.</para>
		/// </summary>
		/// <param name="oldActiveExtension">
		/// <para xml:lang="en">The extension that was active before changes were made.</para>
		/// <para xml:lang="de">Die Erweiterung, die aktiv war, bevor Änderungen gemacht wurden.</para>
		/// </param>
		/// <param name="newActiveExtension">
		/// <para xml:lang="en">The new extension that should be active.</para>
		/// <para xml:lang="de">Die neue Erweiterung, die aktiv sein soll.</para>
		/// </param>
		public void ChangeActiveExtensions(IVisualizationProfile oldActiveExtension, IVisualizationProfile newActiveExtension)
		{
			// newActiveExtension must not be null, since its Active flag is read. The resulting
			// array lists the new extension first if it is active. It is followed by every
			// currently active extension except those equal to oldActiveExtension; a null
			// oldActiveExtension keeps them all. Inactive entries are dropped.
			List<IVisualizationProfile> newActiveExtensions = new List<IVisualizationProfile>(); ;
			if(((IVisualizationExtension)newActiveExtension).Active) 
				newActiveExtensions.Add(newActiveExtension);
			if(_activeExtensionsInfo.Extensions != null)
			{
				foreach (IVisualizationProfile extensionActive in _activeExtensionsInfo.Extensions)
				{
					if(oldActiveExtension == null || !((VisualizationProfile)extensionActive).IsEqual((VisualizationProfile)oldActiveExtension))
					{
						if(((IVisualizationExtension)extensionActive).Active) 
							newActiveExtensions.Add(extensionActive);		
					}					
				}
			}
			// A freshly built array always differs by reference from the current one, so the
			// setter never takes its reference-equality early return.
			this.ActiveExtensions = newActiveExtensions.ToArray();
		}
		
		/// <summary>
		/// <para xml:lang="en">Check whether the visualization manager should always load the newest library for each used library.
		/// </para>
		/// <para xml:lang="de">Prüft, ob der Visualisierungsmanager für jede verwendete Bibliothek immer die neueste Bibliothek laden soll.</para>
		/// </summary>
		/// <value>
		/// <para xml:lang="en">True, if the newest library should always be loaded.</para>
		/// <para xml:lang="de">True, falls immer die neueste Bibliothek verwendet werden soll.</para>
		/// </value>
		/// <returns>
		/// <para xml:lang="en">True, if the newest library should always be loaded.</para>
		/// <para xml:lang="de">True, falls immer die neueste Bibliothek verwendet werden soll.</para>
		/// </returns>
		public bool AlwaysUseNewest
		{
			set
			{}
			get
			{
				return false;
			}
		}

		/// <summary>
		/// <para xml:lang="en">Return the active, but currently unmodified visualization profile.</para>
		/// <para xml:lang="de">Gibt das aktive, aber gerade unverändert visualisierungsprofil zurück.</para>
		/// </summary>
		/// <value>
		/// <para xml:lang="en">The currently unmodified visualization profile.</para>
		/// <para xml:lang="de">Das gerade unmoifizierte visualisierungsprofil.</para>
		/// </value>
		/// <returns>
		/// <para xml:lang="en">The currently unmodified visualization profile.</para>
		/// <para xml:lang="de">Das gerade unmoifizierte visualisierungsprofil.</para>
		/// </returns>
		public IVisualizationProfile LoadedProfile
		{
			get
			{
				if(Engine.Projects.PrimaryProject == null)
					throw new InvalidOperationException("Access to the LoadedProfile is only allowed when there is an open project");

				// Nothing is loaded here; without loaded information the result is null.
				if(_activeProfileInfo == null)
				{
					Debug.Fail("ActiveProfile not loaded 2");
					return null;
				}

				return _activeProfileInfo.LoadedProfile;
			}
		}

		/// <summary>
		/// <para xml:lang="en">Call after the project is loaded to change the repository libraries the project if the profile is not available</para>
		/// <para xml:lang="de">Aufruf nach dem Laden des Projektes, um die Repository-Bibliotheken im Projekt auszutauschen falls sie im
		/// im aktiven Profil nicht verfügbar ist.</para>
		/// </summary>
		public void AddNecessaryLibraries(Guid gdParentApplication)
		{
			if(Engine.Projects.PrimaryProject == null)
				throw new InvalidOperationException("Access to the AddNecessaryLibraries is only allowed when there is an open project");

			// Uses the non-assigning accessor so that this call never triggers AssureLoaded or its
			// prompt. It returns silently if no profile information or no profile is loaded.
			if(this.ActiveProfileNoAutomaticAssign == null)
				return;

			Debug.Assert(this.ActiveProfile != null);

			AddNecessaryLibraries(Engine.Projects.PrimaryProject.Handle, gdParentApplication, (IVisualizationProfile)_ActiveProfile);
			
			if(this.ActiveExtensions != null)
				foreach (IVisualizationProfile extension in ActiveExtensions)
					AddNecessaryLibraries(Engine.Projects.PrimaryProject.Handle, gdParentApplication, extension);
		}

		/// <summary>
		/// <para xml:lang="en">Call to add the libraries of the newest profile to the active project 
		/// (or any given project via the projecthandle). The profiles not be automatically assigned to the project</para>
		/// </summary>
		public void AddNecessaryLibrariesFromNewestProfile(int iProjectHandle, Guid gdParentApplication)
		{
			// Uses the newest valid installed profile without assigning it to any project.
			IVisualizationProfile profile = FindNewestProfile();
			if(profile == null)
				throw new InvalidOperationException("Access to the AddNecessaryLibraries is only allowed with a valid newest profile");

			try
			{
				// The default-resolution switch is static. It is reset in finally so that later
				// resolutions are not affected, even when adding fails.
				VisuLibraryResolver.UseDefaultLibraryResolution = true;
				AddNecessaryLibraries(iProjectHandle, gdParentApplication, profile);
			}
			finally
			{
				VisuLibraryResolver.UseDefaultLibraryResolution = false;
			}
		}
				
		/// <summary>
		/// <para xml:lang="en">Adds the necessary libraries for the specified visualization profile.</para>
		/// <para xml:lang="de">Fügt die notwendigen Bibliotheken für das angegebene visualisierungsprofil hinzu.</para>
		/// </summary>
		/// <param name="iProjectHandle">
		/// <para xml:lang="en">Handle to the project the libraries should be added to.</para>
		/// <para xml:lang="de">Handle auf das Projekt zu dem die Bibliotheken hinzugefügt werden sollen.</para>
		/// </param>
		/// <param name="gdParentApplication">
		/// <para xml:lang="en">UID of the library manager template object.</para>
		/// <para xml:lang="de">UID der Bibliotheksmanager-Vorlage.</para>
		/// </param>
		/// <param name="profile">
		/// <para xml:lang="en">The visualization profile.</para>
		/// <para xml:lang="de">Das visualisierungsprofil.</para>
		/// </param>
		public void AddNecessaryLibraries(int iProjectHandle, Guid gdParentApplication, IVisualizationProfile profile)
		{
			// Visual element library projects receive no libraries.
			if(Utilities.IsVisualElementLibrary(iProjectHandle))
				return;

			VisualizationProfile profileInternal = (VisualizationProfile)profile;

			// Legacy profiles load system libraries directly instead of adding placeholders.
			if(profileInternal is LegacyProfile)
			{
				AddLegacyLibraries(iProjectHandle, profileInternal.RepositoryProfileInternal);
			}
			else if(profileInternal.CompatibilityProfile)
			{
				// don't instantiate placeholders for compatibility profiles
			}
			else
			{
				ICollection<SingleLibraryInformation> libs = profileInternal.ProfileInfo.Libraries._Libraries;

				if(libs.Count > 0)
				{
					// Placeholders are added to the library manager with an empty parent GUID
					// unless NoPoolObjects is set. They are also added under the given parent
					// application when the profile uses device placeholders. Both can happen for
					// one call.
					if(!Utilities.NoPoolObjects)
						AddNecessaryLibraries(libs, iProjectHandle, Guid.Empty);
					if(profileInternal.ProfileInfo.DevicePlaceholdersUsed && gdParentApplication != Guid.Empty)
						AddNecessaryLibraries(libs, iProjectHandle, gdParentApplication);
				}
			}
		}

		private void AddNecessaryLibraries(ICollection<SingleLibraryInformation> libs, int iProjectHandle, Guid gdParentApplication)
		{
			Guid gdLibMan;
			LibraryUtils.AssureLibraryManager(iProjectHandle, gdParentApplication, out gdLibMan);
		
			// The library manager is read first and is checked out for modification only when at
			// least one required placeholder is missing.
			if (this.HaveToAddLibraries(libs, iProjectHandle, gdLibMan))
			{
				IMetaObject oLibMan = null;
				bool bSuccess = false;

				try
				{
					oLibMan = ObjectMgr.GetObjectToModify(iProjectHandle, gdLibMan);
					foreach (SingleLibraryInformation newInformation in libs)
					{	// add library if needed
						// Every library flagged for insertion is passed on here, not only the ones
						// HaveToAddLibraries found missing.
						if (LibraryUtils.LibraryToInsert(newInformation))
							LibraryUtils.AddLibraryAsPlaceholder((ILibManObject)oLibMan.Object, newInformation, false);
					}
					bSuccess = true;
				}
				finally
				{
					// Commits only if all libraries were added; otherwise the modification is
					// released uncommitted.
					if(oLibMan != null)
						ObjectMgr.SetObject(oLibMan, bSuccess);
				}
			}
		}

		private void AddLegacyLibraries(int iProjectHandle, RepositoryProfile reposProfile)
		{
			// A legacy profile without repository content adds nothing.
			if(reposProfile == null) return;
			// SortedList removes duplicate library names, so each library is loaded once, in key
			// order, whether it is named by elements, inputs or both.
			SortedList lLibNames = new SortedList();
			foreach(IVisualElementIdentification ident in ((IRepositoryContent)reposProfile.Content).Elements)
				if(!lLibNames.Contains(ident.InstallationLibrary))
					lLibNames.Add(ident.InstallationLibrary, null);
			foreach(IVisualElementInputInformation ident in ((IRepositoryContent)reposProfile.Content).Inputs)
				if(!lLibNames.Contains(ident.InstallationLibrary))
					lLibNames.Add(ident.InstallationLibrary, null);
			foreach(string sName in lLibNames.Keys)
				Common.LibraryLoader.LoadSystemLibrary(sName, iProjectHandle, Guid.Empty);
		}

		/// <summary>
		/// <para xml:lang="en">True, when libraries have to be added.</para>
		/// <para xml:lang="de">True, wenn Bibliotheken hinzugefügt werden müssen.</para>
		/// </summary>
		/// <param name="nProjectHandle">
		/// <para xml:lang="en">Handle to the project which should be checked.</para>
		/// <para xml:lang="de">Handle auf das Projekt, das geprüft werden soll.</para>
		/// </param>
		/// <param name="gdLibMan">
		/// <para xml:lang="en">UID of the library manager template object.</para>
		/// <para xml:lang="de">UID der Bibliotheksmanager-Vorlage.</para>
		/// </param>
		/// <returns>
		/// <para xml:lang="en">True if libraries have to be added, false otherwise.</para>
		/// <para xml:lang="de">True wenn Bibliotheken hinzugefügt werden müssen, false wenn nicht.</para>
		/// </returns>
		private bool HaveToAddLibraries(ICollection<SingleLibraryInformation> necessaryLibs, int nProjectHandle, Guid gdLibMan)
		{
			IMetaObject oLibManStub = ObjectMgr.GetObjectToRead(nProjectHandle, gdLibMan);
			ILibManObject libMan = (ILibManObject)(oLibManStub.Object);
			ILibManItem[] libManItems = libMan.GetAllLibraries(false);

			foreach (SingleLibraryInformation li in necessaryLibs)
			{	// test library to add
				if (LibraryUtils.LibraryToInsert(li))
				{	// add required property values
					bool bFound = false;
					// Only placeholder items (IPlaceholderLibManItem2) count as present, matched
					// by placeholder name ignoring case. The method returns true at the first
					// required library without a match and false for an empty list.
					foreach (ILibManItem li2 in libManItems)
						if(li2 is IPlaceholderLibManItem2)
						{
							IPlaceholderLibManItem2 ph = (IPlaceholderLibManItem2)li2;
							if(ph.PlaceholderName.Equals(li.PlaceholderName, StringComparison.OrdinalIgnoreCase))
							{
								bFound = true;
								break;
							}
						}
					if(!bFound)
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// <para xml:lang="en">Check if there is loaded information about the active profile.
		/// The primary project is not required to be open.</para>
		/// <para xml:lang="de">Prüft ob es Information über das aktive Profil gibt.
		/// Es ist nicht notwendig, dass ein Primärprojekt offen ist.</para>
		/// </summary>
		/// <value>
		/// <para xml:lang="en">True when a profile is loaded from the options.</para>
		/// <para xml:lang="de">True, falls das Profil aus den Optionen geladen wurde.</para>
		/// </value>
		/// <returns>
		/// <para xml:lang="en">True when a profile is loaded from the options.</para>
		/// <para xml:lang="de">True, falls das Profil aus den Optionen geladen wurde.</para>
		/// </returns>
		public bool ProfileInformationLoaded
		{
			get
			{
				return _activeProfileInfo != null;
			}
		}

		/// <summary>
		/// <para xml:lang="en">Fired before the active profile has changed.</para>
		/// <para xml:lang="de">Wird ausgelöst bevor das aktive Profil gewechselt wird.</para>
		/// </summary>
		public event VisualizationProfileChangingEventHandler BeforeActiveProfileChanging
		{
			add
			{
				_ehProfileChanging = WeakMulticastDelegate.CombineUnique(_ehProfileChanging, value);
			}
			remove
			{
				_ehProfileChanging = WeakMulticastDelegate.Remove(_ehProfileChanging, value);
			}
		}

		/// <summary>
		/// <para xml:lang="en">Fired before the active extensions have changed.</para>
		/// <para xml:lang="de">Wird ausgelöst bevor die aktiven Erweiterungen gewechselt werden.</para>
		/// </summary>
		public event VisualizationExtensionsChangingEventHandler BeforeActiveExtensionsChanging
		{
			add
			{
				_ehExtensionsChanging = WeakMulticastDelegate.CombineUnique(_ehExtensionsChanging, value);
			}
			remove
			{
				_ehExtensionsChanging = WeakMulticastDelegate.Remove(_ehExtensionsChanging, value);
			}
		}
	
		/// <summary>
		/// <para xml:lang="en">Fired after the active profile has changed.</para>
		/// <para xml:lang="de">Wird ausgelöst nachdem das aktive Profil gewechselt wurde.</para>
		/// </summary>
		public event VisualizationProfileChangedEventHandler AfterActiveProfileChanged
		{
			add
			{
				_ehProfileChanged = WeakMulticastDelegate.CombineUnique(_ehProfileChanged, value);
			}
			remove
			{
				_ehProfileChanged = WeakMulticastDelegate.Remove(_ehProfileChanged, value);
			}
		}

		/// <summary>
		/// <para xml:lang="en">Fired after the active extensions have changed.</para>
		/// <para xml:lang="de">Wird ausgelöst nachdem die aktiven Erweiterungen gewechselt wurden.</para>
		/// </summary>
		public event VisualizationExtensionsChangedEventHandler AfterActiveExtensionsChanged
		{
			add
			{
				_ehExtensionsChanged = WeakMulticastDelegate.CombineUnique(_ehExtensionsChanged, value);
			}
			remove
			{
				_ehExtensionsChanged = WeakMulticastDelegate.Remove(_ehExtensionsChanged, value);
			}
		}

		/// <summary>
		/// <para xml:lang="en">Event is fired when a new visualization profile is registered.</para>
		/// <para xml:lang="de">Wird ausgelöst, wenn ein neues Visualisierungsprofile registriert wird.</para>
		/// </summary>
		public event VisualizationProfileEventHandler ProfileAdded
		{
			add
			{
				_ehProfileAdded = WeakMulticastDelegate.CombineUnique(_ehProfileAdded, value);
			}
			remove
			{
				_ehProfileAdded = WeakMulticastDelegate.Remove(_ehProfileAdded, value);
			}
		}

		/// <summary>
		/// <para xml:lang="en">Event is fired when a existing visualization profile is unregistered.</para>
		/// <para xml:lang="de">Wird ausgelöst, wenn ein vorhandenes Visualisierungsprofile unregistriert wird.</para>
		/// </summary>
		public event VisualizationProfileEventHandler ProfileRemoved
		{
			add
			{
				_ehProfileRemoved = WeakMulticastDelegate.CombineUnique(_ehProfileRemoved, value);
			}
			remove
			{
				_ehProfileRemoved = WeakMulticastDelegate.Remove(_ehProfileRemoved, value);
			}
		}

		/// <summary>
		/// <para xml:lang="en">Event is fired after information about the active profile of a project are loaded.</para>
		/// <para xml:lang="de">Wird ausgelöst, nachdem Information über das aktive Profil eines Projektes geladen wurde.</para>
		/// </summary>
		public event VisualizationProfileEventHandler ActiveProfileInformationLoaded
		{
			add
			{
				_ehActiveProfileInformationLoaded = WeakMulticastDelegate.CombineUnique(_ehActiveProfileInformationLoaded, value);
			}
			remove
			{
				_ehActiveProfileInformationLoaded = WeakMulticastDelegate.Remove(_ehActiveProfileInformationLoaded, value);
			}
		}

		/// <summary>
		/// <para xml:lang="en">The method executes updates on visual object.</para>
		/// <para xml:lang="de">Diese Methode führt Updates für visuelle Objekte aus.</para>
		/// </summary>
		/// <param name="visu">
		/// <para xml:lang="en">The visual object which should be updated.</para>
		/// <para xml:lang="de">Das visuelle Objekt, welches geupdated werden soll.</para>
		/// </param>
		/// <param name="currentObjectProfile">
		/// <para xml:lang="en">The visualization profile of the object which should be updated. The source profile.</para>
		/// <para xml:lang="de">Das Visualisierungsprofil des zu aktualisierenden Objektes. Das Quellprofile.</para>
		/// </param>
		/// <param name="destinationProfile">
		/// <para xml:lang="en">The visualization profile which should be used for updates. The destination profile.</para>
		/// <para xml:lang="de">Das Visualisierungsprofil welches für das Updaten genommen werden soll. Das Zielprofil.</para>
		/// </param>
		public void ExecuteUpdates(IVisualObject visu, IVisualizationProfile currentObjectProfile, IVisualizationProfile destinationProfile)
		{		
			if(visu == null)
				throw new ArgumentNullException("visu");
			if(destinationProfile == null)
			{
				if(Engine.Projects.PrimaryProject==null)
					throw new InvalidOperationException("Missing primary project");
				// Requires loaded profile information when no destination is given.
				if(_activeProfileInfo.Profile == null)
					throw new InvalidOperationException("Missing active profile");
				destinationProfile = _activeProfileInfo.Profile;
			}

			VisualizationProfile oldProfile = (VisualizationProfile)currentObjectProfile;
			VisualizationProfile newProfile = (VisualizationProfile)destinationProfile;

			// Objects are always updated as if the project contains visualizations.
			ProfileChangingTasks task = new ProfileChangingTasks(oldProfile, newProfile, true);
			task.ExecuteForVisualization(visu);			
		}

		/// <summary>
		/// <para xml:lang="en">Searches the visualization profile with the smallest major, minor and baseversion number which has the desired feature.</para>
		/// <para xml:lang="de">Sucht das visualisierungsprofil mit der kleinsten major-, minor- und baseversion-Versionsnummer die das gewünschte Feature hat.</para>
		/// </summary>
		/// <param name="feature">
		/// <para xml:lang="en">Visualization profile feature(s) to search for. If no feature is requested the oldest available profile is returned that
		/// has a visuelements library version greater or equal to 3.3.2 informated. For example visusamples-libraries until version 3.3.2 are installed
		/// automatically until today and are therfore good enough.</para>
		/// <para xml:lang="de">Ein oder mehrere visualisierungsprofil-Features welche gesucht werden sollen. Wenn kein Feature angegeben wird, wird das
		/// älteste visualisierungsprofil zurückgegeben, welches über ein Visuelemente-Bibliotheken mit Version größer oder gleich 3.3.2 in den Profilinformationen
		/// eingetragen hat. Beispielsweise visuSamples-Bibliotheken bis Version 3.3.2 sind grundsätzlich bis heute immer automatisch installiert und damit
		/// ausreichend.</para>
		/// </param>
		/// <returns>
		/// <para xml:lang="en">A visualization profile instance which has the desired features or null.</para>
		/// <para xml:lang="de">Eine visualisierungsprofil-Instanz welche die gewünschten Features hat oder null.</para>
		/// </returns>
		public IVisualizationProfile2 FindOldestProfileWithFeature(VisualizationProfileFeatures feature)
		{
			// The list is sorted ascending, oldest first, so the first match found is the oldest.
			// No installation validity check is made here. Only NONE and BMP_SCALING exactly are
			// handled; any other value, including combined flags, returns null.
			List<VisualizationProfile> lstSorted = GetSortedProfilesList();

			if(feature == VisualizationProfileFeatures.NONE)
			{
				foreach (VisualizationProfile profile in lstSorted)
				{
					foreach (SingleLibraryInformation lib in profile.ProfileInfo.Libraries._Libraries)
					{
						if(lib.UsageType == VisuLibraryUsage.MainElementLibrary && lib.Version >= new Version(3,3,2,0))
						{							
							profile.AssureProfileLoaded(false); // old profiles may drop information about usagetype
							
							return profile;
						}
					}
				}
			}
			else if(feature == VisualizationProfileFeatures.BMP_SCALING)
			{
				foreach (VisualizationProfile profile in lstSorted)
				{
					bool bMainLibFound = false;
					bool bWC = false;
					bool bWCNewEnough = false;

					foreach (SingleLibraryInformation lib in profile.ProfileInfo.Libraries._Libraries)
					{
						if(lib.UsageType == VisuLibraryUsage.MainElementLibrary)
						{
							// The main element library must be at least 3.4. An older one ends the
							// scan of this profile with the flag false, so the profile is skipped.
							bMainLibFound = lib.Version >= new Version(3,4);
							if(!bMainLibFound)
								break;
						}
						else if(lib.Title.Equals("VisuElemsWinControls", StringComparison.OrdinalIgnoreCase))
						{
							bWC = true;
							bWCNewEnough = lib.Version >= new Version(3,4);
						}
					}

					if(bMainLibFound && (!bWC || bWCNewEnough))
					{
						profile.AssureProfileLoaded(false); // old profiles may drop information about usagetype
						return profile;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// <para xml:lang="en">Get an array of all the available visualization extensions.
		/// This doesnt not include a possible compatibility profile.</para>
		/// <para xml:lang="de">Gibt ein Feld mit allen verfügbaren Visulisierungs-Profilen zurück.
		/// Dies inkludiert kein eventuelles Kompatibilitätsprofil.</para>
		/// </summary>
		/// <value>
		/// <para xml:lang="en">An array of the available visualization profiles.</para>
		/// <para xml:lang="de">Ein Feld mit den verfügbaren Visualisierungs-Profilen.</para>
		/// </value>
		/// <returns>
		/// <para xml:lang="en">An array of available visualization profiles.</para>
		/// <para xml:lang="de">Ein Feld mit den verfügbaren Visualisierungs-Profilen.</para>
		/// </returns>
		public IVisualizationProfile[] AvailableExtensions
		{
			get
			{
				return _availableExtensions.ToArray();
			}
		}

		/// <summary>
		/// <para xml:lang="en">The active visualization extension which should be used for this project.</para>
		/// <para xml:lang="de">Die aktive Erweiterungen die im Projekt genutzt werden soll.</para>
		/// </summary>
		/// <value>
		/// <para xml:lang="en">The active visualization extension.</para>
		/// <para xml:lang="de">Die aktive Visualisierungserweiterung.</para>
		/// </value>
		/// <returns>
		/// <para xml:lang="en">An array of visualization extensions or null.</para>
		/// <para xml:lang="de">Eine Liste von Visualisierungserweiterungen oder null.</para>
		/// </returns>
		public IVisualizationProfile[] ActiveExtensions
		{
			get
			{
				if(_bDuringImporting)
				{
					// During import, extensions come from FindNewestMatchingExtensions for the
					// newest profile, not from the options.
					IVisualizationProfile profile = this.ActiveProfile;
					return FindNewestMatchingExtensions(profile);
				}
				
				if(Engine.Projects.PrimaryProject == null)
					throw new InvalidOperationException("Access to the ActiveProfile is only allowed when there is an open project");
					
				this.AssureLoaded(Engine.Projects.PrimaryProject.Handle);
	            return _activeExtensionsInfo.Extensions;
			}
			set
			{
				if(Engine.Projects.PrimaryProject == null || _activeExtensionsInfo == null)
					throw new InvalidOperationException("Set-Access to the ActiveExtensions is only allowed when there is an open project and after the primaryprojectswitched event");
				if(value == null)
					throw new ArgumentNullException("ActiveExtensions");

				Debug.Assert(_activeExtensionsInfo != null);
				// This is reference equality only. An array with the same content but a different
				// instance still goes through the full change.
				if(_activeExtensionsInfo.Extensions == value)
					return;

				// Returns without changing anything and without raising events when
				// OptionsHelper.IsGetOptionsObjectToModify() reports true.
				if(OptionsHelper.IsGetOptionsObjectToModify())
					return;

				bool bContainsVisualizations = ContainsVisualizations(Engine.Projects.PrimaryProject.Handle);

				IVisualizationProfile[] oldExtensions = _activeExtensionsInfo.Extensions;
				RaiseBeforeActiveExtensionsChanging(oldExtensions, value);
				
				bool bCommitLater = false;
				IMetaObject oOptionsObject = null;
				try
				{
					_activeExtensionsInfo.Extensions = value;
					// While set, OnOptionChanged ignores the write of SetActiveExtensions below.
					_duringProfileModification = true;
					oOptionsObject = OptionsHelper.GetOptionsObjectToModify();
					OptionsHelper.SetActiveExtensions(value, oOptionsObject);

					// The update work runs only when there is an active profile. Reading
					// ActiveProfile may call AssureLoaded for the primary project.
					if(this.ActiveProfile != null)
						this.ExtensionChangingDoWork((VisualizationProfile)this.ActiveProfile, oldExtensions, _activeExtensionsInfo.Extensions, bContainsVisualizations);
					bCommitLater = true;
				}
				catch
				{
					// Restores the in-memory extensions; the uncommitted options object is
					// discarded in the finally block.
					_activeExtensionsInfo.Extensions = oldExtensions;
					throw;
				}
				finally
				{
					if(oOptionsObject != null)
						ObjectMgr.SetObject(oOptionsObject, bCommitLater);
					_duringProfileModification = false;
				}

				RaiseAfterActiveExtensionsChanged(oldExtensions, _activeExtensionsInfo.Extensions, bContainsVisualizations);
			}
		}

		#endregion

		internal bool AccessingGetActiveProfileAllowed
		{
			// Mirrors the preconditions of the ActiveProfile getter.
			get { return _bDuringImporting || Engine.Projects.PrimaryProject != null; }
		}

		internal bool PreventAutomaticProfileAssignment
		{
			get
			{
				return _bPreventAutomaticalProfileAssignment;
			}
			set
			{
				_bPreventAutomaticalProfileAssignment = value;
			}
		}

		internal VisualizationProfile ActiveProfileNoAutomaticAssign
		{
			get
			{
				// Returns null rather than triggering AssureLoaded when nothing is loaded.
				if(_activeProfileInfo == null)
					return null;
				return (VisualizationProfile)_activeProfileInfo.Profile;
			}
		}

		internal VisualizationProfile _ActiveProfile
		{
			get
			{
				return (VisualizationProfile)this.ActiveProfile;
			}
		}

		internal VisualizationProfile[] _AvailableProfiles
		{
			get
			{
				List<VisualizationProfile> lResult = new List<VisualizationProfile>();
				foreach (IVisualizationProfile item in _availableProfiles)
				{
					lResult.Add((VisualizationProfile)item);
				}
				return lResult.ToArray();
			}
		}

		internal VisualizationProfile[] _AvailableExtensions
		{
			get
			{
				List<VisualizationProfile> lResult = new List<VisualizationProfile>();
				foreach (IVisualizationProfile item in _availableExtensions)
				{
					lResult.Add((VisualizationProfile)item);
				}
				return lResult.ToArray();
			}
		}

		private VisualizationProfile GetCompatibilityProfile(VisualizationProfile visProfile)
		{
			VisualizationProfile result = null;
			// The lookup passes false so that it resolves to the installed instance itself and not
			// to another compatibility duplicate.
			VisualizationProfile visProfileInstance = (VisualizationProfile)this.FindProfileInstance((IVisualizationProfile)visProfile, false); // find profile without compatibility check

			if (visProfileInstance != null)
			{
				// Duplicates are cached per installed instance, so every request returns the same
				// compatibility object. The ActiveProfile setter relies on that for its
				// reference-equality check.
				if(_dictCompatibilityProfiles.TryGetValue(visProfileInstance, out result))
					return result;

				result = visProfileInstance.DuplicateForCompatibility();
				_dictCompatibilityProfiles.Add(visProfileInstance, result);
			}
			return result;
		}

		/// <summary>
		/// <para xml:lang="en">Returns a reference to the profile instance of the available profiles, which has the same version (version comparison).</para>
		/// <para xml:lang="de">Gibt eine Referenz auf die Profilinstanz beim linstverwalter, deren Versionen 
		/// dem übergebenen Profil entsprechen (Versionsvergleich).</para>
		/// </summary>
		/// <param name="profileToCompareWith">
		/// <para xml:lang="en">Profile which should be searched for.</para>
		/// <para xml:lang="de">Das gesuchte Profile.</para>
		/// </param>
		/// <param name="bCreateCompatibilityProfile">
		/// <para xml:lang="en">True - Profile can be a compatibility profile. The returned profile is the compatibility profile.</para>
		/// <para xml:lang="de">True - Die Profile können Kompatibilitätsprofile sein. Das zurückgegebene Profil ist das Kompatibilitätsprofil.</para>
		/// </param>
		/// <returns>
		/// <para xml:lang="en">The internal visualization profile instance. The profile has already all necessary plugin values set.</para>
		/// <para xml:lang="de">Die interne Visualisierungsprofilinstanz. Das Profil is bereits alle notwendige Plugin-Werte gesetzt.</para>
		/// </returns>
		internal VisualizationProfile FindProfileInstance(IVisualizationProfile profileToCompareWith, bool bCreateCompatibilityProfile)
		{
			if(profileToCompareWith == null)
				throw new ArgumentNullException("profileToCompareWith");

			// A profile flagged as compatibility resolves to the cached compatibility duplicate of
			// the installed profile. The result is null if that profile is not installed.
			if(bCreateCompatibilityProfile && profileToCompareWith is VisualizationProfile && ((VisualizationProfile)profileToCompareWith).CompatibilityProfile)
				return GetCompatibilityProfile((VisualizationProfile)profileToCompareWith); // Create compatibility profile.

			// The compatibility-aware comparison is tried over all profiles first; only if nothing
			// matches does the plain comparison run. Arguments that are not VisualizationProfile
			// never match and yield null.
			foreach (VisualizationProfile profile in _AvailableProfiles)
			{
				if(profileToCompareWith is VisualizationProfile && profile.IsEqual(profileToCompareWith, true))
					return profile; // Redirect to compatibility profile.
			}
			foreach (VisualizationProfile profile in _AvailableProfiles)
			{
				if(profileToCompareWith is VisualizationProfile && profile.IsEqual(profileToCompareWith))
					return profile; // No compatibility check.
			}
				
			return null;
		}

		/// <summary>
		/// <para xml:lang="en">Returns a reference to the profile instances of the available extensions, which have the same version (version comparison).
		/// This method doesnt resolve a compatibility profile!</para>
		/// <para xml:lang="de">Gibt eine Referenz auf die Profilinstanzen beim Installationsverwalter, deren Versionen den 
		/// übergebenen Profilen entsprechen (Versionsvergleich).
		/// Diese Methode löst keine Kompatibilitätsprofile auf!</para>
		/// </summary>
		/// <param name="extensionsToCompareWith">
		/// <para xml:lang="en">Extensions which should be searched for.</para>
		/// <para xml:lang="de">Die gesuchten Erweiterungen.</para>
		/// </param>
		/// <param name="profile">
		/// <para xml:lang="en">Current visualization profile. If this profile is a v3.4 profile (or later versions) it performs an interface version check.
		/// If the interface versions dont match, the extension is not returned.</para>
		/// <para xml:lang="de">Das aktuelle visualisierungsprofil. Wenn dieses Profile ein v3.4-Profile (bzw. spätere Versionen) ist führt er eine Interface-Versionsprüfung
		/// durch. Wenn die Interface-Versionen nicht stimmen wird die Erweiterung nicht zurückgegeben.</para>
		/// </param>
		/// <returns>
		/// <para xml:lang="en">The internal visualization profile instance list. The profiles have already all necessary plugin values set.</para>
		/// <para xml:lang="de">Die interne Visualisierungsprofilinstanz-Liste. Die Profile sind bereits alle notwendige Plugin-Werte gesetzt.</para>
		/// </returns>
		internal IVisualizationProfile[] FindExtensionInstances(IVisualizationProfile[] extensionsToCompareWith, IVisualizationProfile profile)
		{
			if(extensionsToCompareWith == null)
				throw new ArgumentNullException("extensionsToCompareWith");

			List<IVisualizationProfile> resultList = new List<IVisualizationProfile>();
			List<IVisualizationProfile> notAvailableExtensionsList = new List<IVisualizationProfile>();
			
			foreach (IVisualizationProfile extensionToFind in extensionsToCompareWith)
			{
				bool bExtensionFound = false;
				foreach (VisualizationProfile extension in _AvailableExtensions)
				{
					// For each requested extension, the first compatibility-aware match wins. The
					// plain comparison below is used only when none was found, so each request
					// yields at most one instance.
					if(extensionToFind is VisualizationProfile && extension.IsEqual(extensionToFind, true) && !bExtensionFound) // Redirect to compatibility profile.
					{
						resultList.Add(extension);
						bExtensionFound = true;
					}	
				}
				foreach (VisualizationProfile extension in _AvailableExtensions)
				{
					if(extensionToFind is VisualizationProfile && extension.IsEqual(extensionToFind) && !bExtensionFound) // No compatibility check.
					{
						resultList.Add(extension);
						bExtensionFound = true;
					}
				}				
				if(!bExtensionFound)
					notAvailableExtensionsList.Add(extensionToFind);
			}
			
			// Every requested item must implement IVisualizationExtension, or this cast throws.
			// Each unmatched extension produces one warning.
			foreach (IVisualizationExtension noExtension in notAvailableExtensionsList)
			{
				string sMessageText = String.Format(Strings.UsedExtensionNotFound, noExtension.DisplayName);
				IMessage message = new VisualElementRepositoryMessage(sMessageText, Severity.Warning);
				MessageStorage.AddMessage(VisualElementRepositoryMessageCategory.Singleton, message);
			}

			// Profiles that do not implement IVisualizationProfile3 get every found extension
			// without a version check.
			if(profile is IVisualizationProfile3) // do versioncheck only for profiles since v3.4
			{
				IVisualizationProfile3 profile3 = (IVisualizationProfile3)profile;
				List<IVisualizationProfile> resultList2 = new List<IVisualizationProfile>();
				// The filter iterates over a copy because removing from the list being enumerated
				// would throw. Extensions dropped for interface version are not reported.
				resultList2.AddRange(resultList);
				foreach (IVisualizationExtension visExt in resultList2)
				{
					if (!profile3.IsInterfaceVersionCompatible(visExt))
						resultList.Remove((IVisualizationProfile)visExt);
				}				
			}

			return resultList.ToArray();
		}

		/// <summary>
		/// <para xml:lang="en">Internal class - dont use.</para>
		/// <para xml:lang="de">Interne Klasse - nicht benutzen.</para>
		/// </summary>
		internal VisualizationProfile FindProfileInstance(IVisualizationProfile profileToCompareWith)
		{
			return FindProfileInstance(profileToCompareWith, true);
		}

		internal static VisualProfileManager Singleton
		{
			get { return s_Singleton; }
		}

		/// <summary>
		/// <para xml:lang="en">Returns the loaded profile from the options.</para>
		/// <para xml:lang="de">Liefert das geladen Profil aus den Optionen.</para>
		/// </summary>
        /// <returns>
        /// <para xml:lang="en">The loaded profile (from options).</para>
		/// <para xml:lang="de">Das geladen Profil (aus den Optionen).</para>
        /// </returns>
		internal IVisualizationProfile ProfileFromOptions
		{
			get
			{
				// Callers must have loaded profile information first.
				Debug.Assert(_activeProfileInfo != null);
				return _activeProfileInfo.LoadedProfile;
			}
		}

		#region stuff for profile- and extensionsmanagement

		internal void AddProfile(IVisualizationProfile profile)
		{
			if(profile == null)
				throw new ArgumentNullException("profile");

			// No duplicate check is made. Listeners are notified after the list has changed.
			_availableProfiles.Add(profile);
			RaiseProfileAdded(profile);
		}

		internal void RemoveProfile(IVisualizationProfile profile)
		{
			if(profile == null)
				throw new ArgumentNullException("profile");

			_availableProfiles.Remove(profile);
			RaiseProfileRemoved(profile);
		}

		internal void AddExtension(IVisualizationProfile extension)
		{
			if(extension == null)
				throw new ArgumentNullException("extension");

			_availableExtensions.Add(extension);
			RaiseProfileAdded(extension);
		}

		internal void RemoveExtension(IVisualizationProfile extension)
		{
			if(extension == null)
				throw new ArgumentNullException("extension");
			
			_availableExtensions.Remove(extension);
			RaiseProfileRemoved(extension);
		}

		internal void Clear()
		{
			// The loop iterates over a copy because RemoveProfile modifies the list. Only profiles
			// are removed; extensions stay registered.
			List<IVisualizationProfile> tmpList = new List<IVisualizationProfile>();
			tmpList.AddRange(_availableProfiles);
			foreach (VisualizationProfile visProfile in tmpList)
			{
				this.RemoveProfile(visProfile);
			}
		}

		#endregion

		internal bool IsProfileValidForCurrentInstallation(VisualizationProfile profile)
		{
			foreach (PluginVersionConstraint pluginVersionConstraint in profile.ProfileInfo.Constraints)
			{
				VersionConstraint versionConstraint = ComponentManager.Singleton.ActiveProfile.GetVersionConstraint(pluginVersionConstraint.PluginGuid);
				if(versionConstraint == null)
					return false;

				IEnumerable<Version> versions = ComponentManager.Singleton.PlugInCache.GetPlugInVersionsFast(pluginVersionConstraint.PluginGuid);
				Version resultingVersion = versionConstraint.FindVersionFast(versions);
				if(resultingVersion == null)
					return false;
				if(resultingVersion < pluginVersionConstraint.MinimumVersion)
					return false;
			}
			return true;
		}

		private bool ContainsVisualizations(int nProjectHandle)
		{
			bool bResult;
			// The result is cached per project handle for the life of this manager; this class
			// never removes entries. Only object metadata is read, not the objects themselves.
			if(_dictContainsVisualizationCache.TryGetValue(nProjectHandle, out bResult))
				return bResult;
            Guid[] pouIDs = ObjectMgr.GetAllObjects(nProjectHandle);
			foreach (Guid pouID in pouIDs)
			{
                IMetaObjectStub pouInfo = ObjectMgr.GetMetaObjectStub(nProjectHandle, pouID);
				if(typeof(IVisualObject).IsAssignableFrom(pouInfo.ObjectType))
				{
					_dictContainsVisualizationCache.Add(nProjectHandle, true);
					return true;
				}
			}
			_dictContainsVisualizationCache.Add(nProjectHandle, false);
			return false;
		}

		private void ProfileChangingDoWork(VisualizationProfile oldProfile, VisualizationProfile newProfile, bool bContainsVisualizations)
		{
			ProfileChangingTasks task = new ProfileChangingTasks(oldProfile, newProfile, bContainsVisualizations);
			task.Execute();
		}


		private void ExtensionChangingDoWork(VisualizationProfile activeProfile, IVisualizationProfile[] oldExtensions, IVisualizationProfile[] newExtensions, bool bContainsVisualizations)
		{
			ProfileChangingTasks task = new ProfileChangingTasks(activeProfile, oldExtensions, newExtensions, bContainsVisualizations);
			task.Execute();
		}

		private void OnSystemInstanceCreated(object sender, EventArgs e)
		{
			if (NeededSystemInstancesAvailable())
			{
				// The handler unsubscribes itself before attaching, so attaching happens once.
				ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated -= new EventHandler(OnSystemInstanceCreated);
				AttachToSystemInstances();
			}
		}

		private void AttachToSystemInstances()
		{
			// Primaryproject offnen/wechseln
			Engine.Projects.BeforePrimaryProjectSwitched += new PrimaryProjectSwitchedEventHandler(OnBeforePrimaryProjectSwitched);
			Engine.Projects.PrimaryProjectSwitched += new PrimaryProjectSwitchedEventHandler(OnPrimaryProjectSwitched);

			// Project importing			
			if(Engine.Projects is IProjects2)
				((IProjects2)Engine.Projects).ProjectImported += new ProjectImportedEventHandler(this.OnEngineProjectImported);
			if(ObjectMgr.ProjectConverterFactoryManager is IProjectConverterFactoryManager2)
			{
				((IProjectConverterFactoryManager2)ObjectMgr.ProjectConverterFactoryManager).BeforeProjectConversion += new ProjectBeforeImportEventHandler(this.OnBeforeProjectConversion);
				((IProjectConverterFactoryManager2)ObjectMgr.ProjectConverterFactoryManager).AfterProjectConversion += new ProjectAfterImportEventHandler(this.OnAfterProjectConversion);
			}

			if(Engine.CommandManager is ICommandManager3)
			{
				((ICommandManager3)Engine.CommandManager).CommandExecuting += new EventHandler<CommandExecutingEventArgs>(OnCommandExecuting);
				((ICommandManager3)Engine.CommandManager).CommandExecuted += new EventHandler<CommandExecutedEventArgs>(OnCommandExecuted);
			}
			
			OptionStorage.OptionChanged += new OptionEventHandler(this.OnOptionChanged);
			OptionStorage.OptionCreated += new OptionEventHandler(this.OnOptionChanged);
			ComponentManager.Singleton.EffectiveCultureChanged += new EventHandler(this.OnEffectiveCultureChanged);
		}

		private void OnOptionChanged(object sender, OptionEventArgs e)
		{
			// Only the named option under the current project's option key is handled, and only
			// when the change did not come from this class's own setters.
			if(e.OptionKey.Name == "{40450F57-0AA3-4216-96F3-5444ECB29763}" && e.OptionKey == OptionsHelper.GetProjectOptionKey() && !_duringProfileModification)
			{	// profile or extensions were modified somehow
				// Setting the information to null forces AssureLoaded to reload from the options.
				// The comparison is against the raw value captured at load time, so rewriting an
				// identical value causes no reload.
				if(_activeProfileInfo != null && OptionsHelper.ActiveProfileRawValue != _activeProfileInfo.LoadedProfileRawValue)
				{
					int nHandle = _activeProfileInfo.ProjectHandle;
					_activeProfileInfo = null;
					this.AssureLoaded(nHandle);
				}
				
				if(_activeExtensionsInfo != null && OptionsHelper.ActiveExtensionsRawValue != _activeExtensionsInfo.LoadedExtensionsRawValue)
				{
					int nHandle = _activeExtensionsInfo.ProjectHandle;
					_activeExtensionsInfo = null;
					this.AssureLoaded(nHandle);
				}
			}
		}

		private void OnEffectiveCultureChanged(object sender, EventArgs e)
		{
			InvalidateLoadedLocalizations();
		}

		private void InvalidateLoadedLocalizations()
		{
			// call this method after changing the effective culture - this refreshes all profile loaded
			// localized strings, for visual elements localization is delayed loading
			foreach (VisualizationProfile profile in _AvailableProfiles)
				if(profile.IsProfileLoaded)
					profile.RepositoryProfileInternal._Content.InvalidateLocalization();
			foreach (VisualizationProfile visExtension in _AvailableExtensions)
			{
				VisualizationExtension extension = (VisualizationExtension)(visExtension);
				if(extension.IsProfileLoaded)
					extension.RepositoryProfileInternal._Content.InvalidateLocalization();
			}
		}

		private void OnCommandExecuted(object sender, CommandExecutedEventArgs e)
		{
			if(e.CommandGuid == Guids.FileNewCommand)
				_bDuringCreatingProject = false;
		}

		private void OnCommandExecuting(object sender, CommandExecutingEventArgs e)
		{
			// This brackets the File New command so that AssureLoaded does not treat the freshly
			// created project as an existing one and prompt for a profile.
			if(e.CommandGuid == Guids.FileNewCommand)
				_bDuringCreatingProject = true;			
		}

		private void OnAfterProjectConversion(object sender, ProjectAfterImportEventArgs e)
		{
			_bDuringImporting = false;
			_bProjectImported = true;
			_dtObjectManagerImportFinished = DateTime.Now;
		}

		private void OnBeforeProjectConversion(object sender, ProjectBeforeImportEventArgs e)
		{
			// While set, the ActiveProfile and ActiveExtensions getters answer from the newest
			// installed profile, without an open project and without touching the loaded
			// information.
			_bDuringImporting = true;
		}

		private void OnEngineProjectImported(IProject project)
		{
			_bProjectImported = false;
		}

		private bool ImportingProject
		{
			get
			{
			    // After a conversion, the project counts as importing for 10 seconds or until the
			    // engine's ProjectImported event clears the flag. For example, an AssureLoaded
			    // call 7 seconds after conversion sees an import; one 11 seconds after does not.
			    return _bProjectImported && (DateTime.Now - _dtObjectManagerImportFinished < new TimeSpan(0, 0, 10));
			}
		}

		/// <summary>
		/// The primary project has switched (or a project has been closed when newProject is null)
		/// </summary>
		/// <param name="oldProject">The old project if any.</param>
		/// <param name="newProject">The new project if any.</param>
		private void OnPrimaryProjectSwitched(IProject oldProject, IProject newProject)
		{
			try
			{
				if (newProject != null)
				{
					this.AssureLoaded(newProject.Handle);
					// AssureLoaded chose a profile because none was stored. Clearing Profile first
					// defeats the setter's reference-equality early return, so the full path runs:
					// options write, screen updates and events. Because the old value is now null,
					// the setter falls back to LoadedProfile as the source.
					// A read-only project (e.g. the library loader's temporary one) is not written: the profile stays in memory.
					if(_bHaveToDoProfileAssignment && !_bPreventAutomaticalProfileAssignment && !newProject.ReadOnly)
					{
						this._bAutomaticallyAssigningActiveProfile = true;
						IVisualizationProfile lastProfile = this._activeProfileInfo.Profile;
						_activeProfileInfo.Profile = null;
						this.ActiveProfile = lastProfile;
					}
				}
			}
			catch (Exception cause)
			{
				// Errors from loading or from the automatic assignment are reported to the user,
				// not rethrown to the project-switch caller.
				Engine.MessageService.Error(cause.Message);
			}
			finally
			{
				// Both flags are reset even on failure, so a later manual change is not reported
				// as automatic and no pending assignment carries over to another project.
				_bAutomaticallyAssigningActiveProfile = false;
				_bHaveToDoProfileAssignment = false;
			}
		}

		/// <summary>
		/// The primary project will be switched (or closed when newProject is null)
		/// </summary>
		/// <param name="oldProject">The old project if any.</param>
		/// <param name="newProject">The new project if any.</param>
		private void OnBeforePrimaryProjectSwitched(IProject oldProject, IProject newProject)
		{
			// Profile information is discarded on close or when switching to a different project.
			// Extension information is not cleared here; AssureLoaded reloads it because the
			// handle differs.
			if (newProject == null || (_activeProfileInfo != null && newProject.Handle != _activeProfileInfo.ProjectHandle))
			{
				_activeProfileInfo = null;
			}
		}

		private bool NeededSystemInstancesAvailable()
		{
			return ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IEngine).FullName)
               && ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IObjectManager).FullName)
               && ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IOptionStorage).FullName);
		}

		private void AssureLoaded(int nProjectHandle)
		{
			IVisualizationProfile newActiveProfile = null;

			bool bRaise = false;
			try
			{
				// Profile information is reloaded when nothing is loaded or when it belongs to
				// another project handle. Otherwise the already chosen profile is reused for the
				// extension check below.
				if (_activeProfileInfo == null || _activeProfileInfo.ProjectHandle != nProjectHandle)
				{
					this.LoadFromOptions(nProjectHandle);
					bRaise = true;

					bool bProfileNotSet;
					// True only when the options hold no profile at all, as opposed to one that is
					// stored but not installed.
					bProfileNotSet = _activeProfileInfo.Profile == null && _activeProfileInfo.LoadedProfile == null;

					// An existing project counts as needing a prompt only if it already contains
					// visualizations. It must also not be in the middle of File New and not within
					// 10 seconds of an import conversion.
					bool bWrongProfileAssigned = bProfileNotSet
						// backslash: be more tolerant: force user wants no profile (this happens after deleting
						// all profiles without using the manager)
						&& _activeProfileInfo.Profile == null && _activeProfileInfo.LoadedProfile == null 
						&& !_bDuringCreatingProject
						&& !this.ImportingProject
						&& this.ContainsVisualizations(nProjectHandle);

					if(bProfileNotSet)
					{
						// With no installed profile there is nothing to assign. Extension
						// information is then not loaded, but the finally block still raises the
						// loaded event.
						if(_availableProfiles.Count == 0)
							return;

						// The oldest valid profile is assigned as a compatibility duplicate. This
						// happens when the user previously chose not to be asked, or answers Yes
						// now. A Yes also stores "don't ask", so later projects are handled
						// without a prompt.
						if(bWrongProfileAssigned && (OptionsHelper.DontAskForProfileAssignInExistingProject || PromptAssignProfileForExistingProject() == PromptResult.Yes))
						{
							OptionsHelper.DontAskForProfileAssignInExistingProject = true;
							VisualizationProfile newActiveVisProfile = FindOldestProfile() as VisualizationProfile;
							if (newActiveVisProfile != null)
								newActiveProfile = GetCompatibilityProfile(newActiveVisProfile);
						}
						else
						{
							// Reached for new projects, projects without visualizations, imports,
							// or a No answer: the newest valid profile is used. This may be null
							// if no installed profile passes the version constraints.
							newActiveProfile = FindNewestProfile(); 
						}
						_activeProfileInfo.Profile = newActiveProfile;
						
						// Consumed by OnPrimaryProjectSwitched, which writes the chosen profile to
						// the options through the ActiveProfile setter.
						this._bHaveToDoProfileAssignment = true;
					}
				}
				else
				{
					newActiveProfile = _activeProfileInfo.Profile;
				}

				if(_activeExtensionsInfo == null || _activeExtensionsInfo.ProjectHandle != nProjectHandle)
				{
					// The profile chosen above is passed in so that extension instances are
					// filtered by interface version against it.
					this.LoadExtensionsFromOptions(nProjectHandle, newActiveProfile);
					bRaise = true;
				}
			}
			finally
			{
				// The event is raised whenever profile or extension information was reloaded,
				// including after the early return above.
				if(bRaise)
					this.RaiseActiveProfileInformationLoaded();
			}
		}

		private PromptResult PromptAssignProfileForExistingProject()
		{
			return Utilities.Prompt("AssignProfileForExistingProject",
				                    "core.VisualEditor.Visualization.chm::/visualization_profiles.htm",
				                    PromptChoice.YesNo, PromptResult.No);
		}

		private void LoadFromOptions(int nProjectHandle)
		{
			VisualizationProfile newActiveProfileInstance = null;

			// let's get the profile
			VisualizationProfile newActiveProfile = OptionsHelper.ActiveProfile as VisualizationProfile;
			if(newActiveProfile != null)
			{
				// Resolves through the compatibility-aware lookup, so a stored compatibility
				// profile becomes the cached duplicate.
				newActiveProfileInstance = FindProfileInstance(newActiveProfile);
			}

			// The raw option value is stored so that OnOptionChanged can detect outside
			// modifications.
			_activeProfileInfo = new ActiveProfileInfo(nProjectHandle, newActiveProfileInstance, newActiveProfile, OptionsHelper.ActiveProfileRawValue);
		}

		private void LoadExtensionsFromOptions(int nProjectHandle, IVisualizationProfile activeProfile)
		{
			IVisualizationProfile[] newActiveExtensionsInstance = null;
			IVisualizationProfile[] newActiveExtensions = OptionsHelper.ActiveExtensions;
			// With no extensions stored in the options, Extensions stays null.
			if(newActiveExtensions != null)
			{				
				newActiveExtensionsInstance = this.FindExtensionInstances(newActiveExtensions, activeProfile);
			}

			this._activeExtensionsInfo = new ActiveExtensionsInfo(nProjectHandle, newActiveExtensionsInstance, newActiveExtensions, OptionsHelper.ActiveExtensionsRawValue);

		}

		private void RaiseActiveProfileInformationLoaded()
		{
			VisualizationProfileEventArgs args = new VisualizationProfileEventArgs(_activeProfileInfo.Profile);	
			if(_ehActiveProfileInformationLoaded != null)
				_ehActiveProfileInformationLoaded.Invoke(new object[] { this, args });
		}

		private void RaiseBeforeActiveProfileChanging(IVisualizationProfile newProfile)
		{
			VisualizationProfileChangingEventArgs args = new VisualizationProfileChangingEventArgs(ActiveProfile, newProfile);
			if(_ehProfileChanging != null)
				_ehProfileChanging.Invoke(new object[] { this, args });
			
			// Listeners run first; a cancel exception set by any of them is thrown after all have
			// been called.
			if(args.CancelException != null)
				throw args.CancelException;
		}

		private void RaiseBeforeActiveExtensionsChanging(IVisualizationProfile[] oldExtensions, IVisualizationProfile[] newExtensions)
		{
			VisualizationExtensionsChangingEventArgs args = new VisualizationExtensionsChangingEventArgs(oldExtensions, newExtensions);
			if(_ehExtensionsChanging != null)
				_ehExtensionsChanging.Invoke(new object[] { this, args });
			
			if(args.CancelException != null)
				throw args.CancelException;
		}

		private void RaiseAfterActiveProfileChanged(IVisualizationProfile oldProfile, bool bContainsVisualizations)
		{
			if(this.ActiveProfile != null) // if profile is valid
			{
				// The user is informed only when the project already contains visualizations. The
				// text prefers the compatibility case, then the automatic assignment, then a
				// manual change. The event below is raised in every case.
				if(bContainsVisualizations) // then inform a user
				{
					string sMessageText;
					if (_ActiveProfile.CompatibilityProfile)
						sMessageText = String.Format(Strings.ActiveProfileChangedAutomaticallyCompatibility_Pattern, this.ActiveProfile.Name);
					else if(_bAutomaticallyAssigningActiveProfile)
						sMessageText = String.Format(Strings.ActiveProfileChangedAutomatically_Pattern, this.ActiveProfile.Name);
					else
						sMessageText = String.Format(Strings.ActiveProfileChanged_Pattern, this.ActiveProfile.Name);
					IMessage message = new VisualElementRepositoryMessage(sMessageText);
					IMessageCategory repositoryMessageCategory = VisualElementRepositoryMessageCategory.Singleton;
					MessageStorage.AddMessage(repositoryMessageCategory, message);
				}
			}

			VisualizationProfileChangedEventArgs args = new VisualizationProfileChangedEventArgs(oldProfile, this.ActiveProfile);
			if(_ehProfileChanged != null)
				_ehProfileChanged.Invoke(new object[] { this, args });
		}

		private void RaiseAfterActiveExtensionsChanged(IVisualizationProfile[] oldExtensions, IVisualizationProfile[] newExtensions, bool bContainsVisualizations)
		{
			VisualizationExtensionsChangedEventArgs args = new VisualizationExtensionsChangedEventArgs(oldExtensions, newExtensions);
			if(_ehExtensionsChanged != null)
				_ehExtensionsChanged.Invoke(new object[] { this, args });
		}

		private void RaiseProfileAdded(IVisualizationProfile profile)
		{
			if(_ehProfileAdded != null)
				_ehProfileAdded.Invoke(new object[] { this, new VisualizationProfileEventArgs(profile) });
		}

		private void RaiseProfileRemoved(IVisualizationProfile profile)
		{
			if(_ehProfileRemoved != null)
				_ehProfileRemoved.Invoke(new object[] { this, new VisualizationProfileEventArgs(profile) });
		}

		/// <summary>
		/// The method finds the oldest and compatible visualization profile.
		/// </summary>
		/// <returns>A compatible profile instance or null.</returns>
		private IVisualizationProfile FindOldestProfile()
		{
			List<VisualizationProfile> lstSorted = GetSortedProfilesList();
			// FindFirstMatchingProfile scans from the end of the list. Reversing makes it test the
			// oldest profile first. For example, sorted A, B, C becomes C, B, A and is tested A,
			// B, C.
			lstSorted.Reverse();
			return FindFirstMatchingProfile(lstSorted);
		}

		/// <summary>
		/// <para xml:lang="en">The method finds the newest and compatible visualization profile.</para>
		/// <para xml:lang="de">Die Methode findet das neueste und kompatible Visualisierungsprofil.</para>
		/// </summary>
		/// <returns>
		/// <para xml:lang="en">A compatible profile instance or null.</para>
		/// <para xml:lang="de">Eine kompatible Profil-Instanz oder null.</para>
		/// </returns>
		public IVisualizationProfile FindNewestProfile()
		{
			List<VisualizationProfile> lstSorted = GetSortedProfilesList();
			return FindFirstMatchingProfile(lstSorted);
		}

		/// <summary>
		/// <para xml:lang="en">The method finds the newest and compatible visualization extension.</para>
		/// <para xml:lang="de">Die Methode findet die neuste und kompatible Visualisierungs-Erweiterung.</para>
		/// </summary>
		/// <param name="profile">
		/// <para xml:lang="en">Profile with which the visualisation extension is to be compatible.</para>
		/// <para xml:lang="de">Profil, mit dem die Visualisierungs-Erweiterung kompatibel sein soll.</para>
		/// </param>
		/// <returns>
		/// <para xml:lang="en">A compatible profile instance or null.</para>
		/// <para xml:lang="de">Eine kompatible Profil-Instanz oder null.</para>
		/// </returns>
		public IVisualizationProfile[] FindNewestMatchingExtensions(IVisualizationProfile profile)
		{
			List<VisualizationProfile> lstSorted = GetSortedExtensionsList();
			return FindNewestMatchingExtensions(lstSorted, profile);
		}


		private List<VisualizationProfile> GetSortedProfilesList()
		{
			List<VisualizationProfile> lstSorted = new List<VisualizationProfile>(_availableProfiles.Count);
			foreach (IVisualizationProfile item in _availableProfiles)
			{
				lstSorted.Add((VisualizationProfile)item);
			}
			lstSorted.Sort(); // IComparable interface makes that possible
			return lstSorted;
		}

		private List<VisualizationProfile> GetSortedExtensionsList()
		{
			List<VisualizationProfile> lstSorted = new List<VisualizationProfile>(_availableExtensions.Count);
			foreach (IVisualizationProfile item in _availableExtensions)
			{
				// Only entries implementing IVisualizationExtension are sorted and returned.
				if(item is IVisualizationExtension)
					lstSorted.Add((VisualizationProfile)item);
			}
			lstSorted.Sort(); // IComparable interface makes that possible
			return lstSorted;
		}

		private IVisualizationProfile FindFirstMatchingProfile(List<VisualizationProfile> lstSorted)
		{
			// The list is ascending, so scanning from the end returns the newest profile that
			// passes the installation constraints, or null.
			for (int i = lstSorted.Count-1; i >= 0; i--)
			{
				VisualizationProfile ptmp = lstSorted[i];
				if(IsProfileValidForCurrentInstallation(ptmp))
					return ptmp;
			}
			return null;
		}

		private IVisualizationProfile[] FindNewestMatchingExtensions(List<VisualizationProfile> lstSorted, IVisualizationProfile profile)
		{
			return null;
		}

		private class ActiveProfileInfo
		{
			private int _iProjectHandle;
            private IVisualizationProfile _profileLoaded;
			private IVisualizationProfile _profile;

			private string _loadedRawValue = null;

			public ActiveProfileInfo(int iProjectHandle, IVisualizationProfile profileActive, IVisualizationProfile profileLoaded, string loadedRawValue)
			{
				_iProjectHandle = iProjectHandle;
				_loadedRawValue = loadedRawValue;
				// When the options profile resolves to an installed instance, Profile and
				// LoadedProfile are both that instance. Otherwise Profile stays null and
				// LoadedProfile keeps the object read from the options.
				if(profileActive != null)
					_profileLoaded = _profile = profileActive;
				else
					_profileLoaded = profileLoaded;
			}

			public string LoadedProfileRawValue
			{
				get { return _loadedRawValue; }
			}

			public IVisualizationProfile Profile
			{
				get { return _profile; }
				set { _profile = value; }
			}

			public IVisualizationProfile LoadedProfile
			{
				get { return _profileLoaded; }
			}

			public int ProjectHandle
			{
				get { return _iProjectHandle; }
			}

		}


		private class ActiveExtensionsInfo
		{
			private int _iProjectHandle;
            private IVisualizationProfile[] _extensionsLoaded;
			private IVisualizationProfile[] _extensions;

			string _loadedRawValue = null;

			public ActiveExtensionsInfo(int iProjectHandle, IVisualizationProfile[] extensionsActive, IVisualizationProfile[] extensionsLoaded, string loadedRawValue)
			{
				_iProjectHandle = iProjectHandle;
				_loadedRawValue = loadedRawValue;
				// Same rule as for profiles: a resolved array sets both fields; otherwise
				// Extensions stays null and LoadedExtensions keeps the options value.
				if(extensionsActive != null)
					_extensionsLoaded = _extensions = extensionsActive;
				else
					_extensionsLoaded = extensionsLoaded;
			}

			public string LoadedExtensionsRawValue
			{
				get { return _loadedRawValue; }
			}

			public IVisualizationProfile[] Extensions
			{
				get { return _extensions; }
				set { _extensions = value; }
			}

			public IVisualizationProfile[] LoadedExtensions
			{
				get { return _extensionsLoaded; }
			}

			public int ProjectHandle
			{
				get { return _iProjectHandle; }
			}
		}
	}
}
