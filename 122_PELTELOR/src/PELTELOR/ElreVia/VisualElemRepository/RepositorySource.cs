namespace PELTELOR.ElreVia.VisualElemRepository
{
	#region using

	using System;
	using System.Collections.Generic;
	using System.Collections;
	using System.Diagnostics;
	using System.IO;

	using PELTELOR.ElreVia.Controls;
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.Core.Objects;
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.VisualElemRepository.Profiles;
	using PELTELOR.ElreVia.Utilities;
	using PELTELOR.ElreVia.Compression;

	#endregion
	/// <summary>
	/// This is the central connection store to a repository.
	/// This repository contains rarely changed profiles and other XML- resources.
	/// </summary>
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{4443F731-BA43-4A1B-A108-EC03941FE636}")]
	public class RepositorySource : GenericObject2, IRepositorySource3
	{
		#region Nested types
		internal delegate void RepositoryProfileLoadedEventHandler(RepositoryProfile profile);
		#endregion
		#region Fields

		[DefaultSerialization("Name")]
        [DefaultDuplication(DuplicationMethod.ByValue)]
		[StorageVersion("3.3.0.0")]
		string _stName;

		[DefaultSerialization("Location")]
        [DefaultDuplication(DuplicationMethod.ByValue)]
        [StorageVersion("3.3.0.0")]
		string _stRootFolder;

        [DefaultSerialization("Internal")]
        [StorageVersion("3.3.0.0")]
        [DefaultDuplication(DuplicationMethod.ByValue)]
        bool _bInternal;

        /// <summary>
        /// profiles, found by CheckForRepository, will be saved here.
        /// If the profile was changed, a copy will be made.
        /// During the Update process every profile-content will be improved with its source from the repository. 
        /// After the Update the loaded profiles are released. 
        /// Afterwards only the changed profiles are stored in this List.
        /// </summary>
        List<VisualizationProfile> _preLoadedprofiles = new List<VisualizationProfile>();

        /// <summary>
        /// extensions, found by CheckForRepository, will be saved here.
        /// If the extension was changed, a copy will be made.
        /// During the Update process every extension-content will be improved with its source from the repository. 
        /// After the Update the loaded extensions are released. 
        /// Afterwards only the changed extensions are stored in this List.
        /// </summary>
        List<VisualizationProfile> _preLoadedextensions = new List<VisualizationProfile>();
		
		/// <summary>
		/// New profiles will be saved here until their update succeeded.
		/// </summary>
		List<VisualizationProfile> _createdProfiles = new List<VisualizationProfile>();
		
		/// <summary>
		/// New extensions will be saved here until their update succeeded.
		/// </summary>
		List<VisualizationProfile> _createdExtensions = new List<VisualizationProfile>();

		/// <summary>
        /// All profiles where loaded from the repository for display in the dialog or deletion of repository profiles.
        /// Contains VisualProfile objects with filled Content properties.
		/// </summary>
        List<RepositoryProfile> _loadedProfiles = new List<RepositoryProfile>();

        /// <summary>
        /// All extensions where loaded from the repository for display in the dialog or deletion of repository extensions.
        /// Contains VisualProfile objects with filled Content properties.
        /// </summary>
        List<RepositoryProfile> _loadedExtensions = new List<RepositoryProfile>();

		#endregion
		/// <summary> Initializes a new instance of the <see cref="RepositorySource"/> class.</summary>
		/// <param name="stName">the name of the new repository.</param>
		public RepositorySource(string stName)
		{
			// The name is checked here as well as in the setter, so an invalid name is rejected
			// before any assignment takes place.
			if (!Utilities.IsValidIdentifier(stName))
				throw new VisualElementRepositoryInvalidNameException(stName);
			this.Name = stName;
		}

		/// <summary> Initializes a new instance of the <see cref="RepositorySource"/> class.  </summary>
		public RepositorySource()
		{
		}

		#region Properties

		/// <summary>
		/// Represents the repository source object's name.
		/// </summary>
		public string Name
		{
			get { return _stName; }

			set
			{
				if (value == null)
					throw new ArgumentNullException("RepositoryName");

                if (!Utilities.IsValidIdentifier(value))
                    throw new VisualElementRepositoryInvalidNameException(value);

                // Validation runs before the Internal check, so an invalid name reports the name
                // exception even on an internal source. Internal is checked only at assignment, so
                // it locks later changes, not earlier ones.
                if (Internal)
                    throw new VisualElementNoEditInternalRepository();
				
				_stName = value;
			}
		}
		
		/// <summary>
		///  Represents the actual loaded content of a repository profile.
		/// </summary>
		public IRepositoryContent Content
		{
			get
			{
				if (SystemInstances.Engine.Projects.PrimaryProject != null)
				{
					VisualizationProfile activeProfile = VisualProfileManager.Singleton._ActiveProfile;
                    // Content comes from the active profile only when a primary project is open
                    // and that profile belongs to this source. Otherwise the empty content for
                    // this source is returned.
                    if (activeProfile != null && activeProfile.ContainingSource == this)
						return activeProfile.RepositoryProfileInternal.Content;
				}
				return RepositoryContent.GetEmpty(this);
			}
		}

		/// <summary> 
		/// Gets or sets a value that represents the repository's url folder.
		/// </summary>
		public string RootFolder
		{
			get { return _stRootFolder; }

			set
			{
				if (value == null)
					throw new ArgumentNullException("LocationUrl");

				// The folder must exist at the moment of assignment.
				if (!Directory.Exists(value))
                    throw new VisualElementRepositoryInvalidLocationException(value);

                // Same rule as Name: an internal repository rejects a new location after the path
                // checks.
                if (Internal)
                    throw new VisualElementNoEditInternalRepository();
				
				_stRootFolder = value;
			}
		}

		/// <summary>
		/// Gets or sets a value that indicates whether repository is an internal one.
		/// </summary>
		public bool Internal
		{
			get
			{
				return _bInternal;
			}

			set
			{
                _bInternal = value;
			}
		}

        /// <summary>
        /// All selectable subprofiles of a loaded repository source.
        /// </summary>
        public IRepositoryProfile[] AvailableProfiles
        {
            get
            {
                // The first access may read every preloaded profile completely from the repository
                // before the array is built.
                AssureAllProfilesCompletelyLoaded();
                
                return _loadedProfiles.ToArray();
            }
        }

        /// <summary>
        /// All selectable extensions of a loaded repository source.
        /// </summary>
        public IRepositoryProfile[] AvailableExtensions
        {
            get
            {
                // The first access may read every preloaded extension completely before the array
                // is built.
                AssureAllExtensionsCompletelyLoaded();
                
                return _loadedExtensions.ToArray();
            }
        }
		#endregion

		#region Overrides

		/// <devdoc>
		/// Overrides the default behaviour of the Object class to return the field _repositoryName.
		/// </devdoc>
		public override string ToString()
		{
			return Name;
		}

		#endregion
		
		#region Internal Functions
		
		/// <summary>
		///  This function should be used when user selected a new profile.
		/// </summary>
		internal VisualizationProfile GetVisualizationProfile(string stName)
		{
			return GetVisualizationProfile(stName, false, String.Empty, String.Empty, false);
		}
		
		/// <summary>
		///  This function should be used when a new Visualization Extension in the extract dialog is used.<br></br>
		///  It is only used from <see cref="FileSystemRepositorySourceWrapper._createVisualizationExtension"/>
		/// </summary>
		internal VisualizationProfile GetVisualizationProfile(string stName, bool bProfileExtracted, string stCompany, string stVersion)
		{
			return GetVisualizationProfile(stName, bProfileExtracted, stCompany, stVersion, true);
		}
		
		/// <summary>
		/// This function should be used when user select a new profile in the extract dialog.
		/// </summary>
		internal VisualizationProfile GetVisualizationProfileAfterExtracting(string stName)
		{
			return GetVisualizationProfile(stName, true, String.Empty, String.Empty, false);
		}
        /// <summary>
        ///  This function is only for internal uses.<br></br>
        ///  It should not be used for any operatio on the end who is creating new profiles.
        /// </summary>
        VisualizationProfile GetVisualizationProfile(string stName, bool bProfileExtracted, string stCompany, string stVersion, bool bExtension)
		{
			// An extension needs a valid company, name and version. A plain profile only needs a
			// valid name.
			if (bExtension)
            {
            	Utilities.CheckProfileNameAndThrow(stCompany, bExtension, 0);
            	Utilities.CheckProfileNameAndThrow(stName, bExtension, 1);
            	Utilities.CheckProfileNameAndThrow(stVersion, bExtension, 2);
            }
            else
            {
            	Utilities.CheckProfileNameAndThrow(stName, bExtension, 1);
            }
			
            // After extraction the lookup is skipped, so a new object is always created and
            // queued.
            if (!bProfileExtracted)
            {
	            IEnumerable<VisualizationProfile> preloadedprofiles;
	            
	            if (bExtension)
	            {
		            preloadedprofiles = PreloadedExtensions();
		            // Created extensions are appended after the preloaded ones, so a preloaded
		            // match wins over a created one.
		            if (_createdExtensions.Count > 0)
		            {
		            	List<VisualizationProfile> preloadedCreatedProfiles = new List<VisualizationProfile>();
		            	preloadedCreatedProfiles.AddRange(preloadedprofiles);
		            	preloadedCreatedProfiles.AddRange(_createdExtensions);
		            	preloadedprofiles = preloadedCreatedProfiles;
	            	}
	            }
	            else
	            {
		            preloadedprofiles = PreloadedProfiles();
		            if (_createdProfiles.Count > 0)
		            {
		            	List<VisualizationProfile> preloadedCreatedProfiles = new List<VisualizationProfile>();
		            	preloadedCreatedProfiles.AddRange(preloadedprofiles);
		            	preloadedCreatedProfiles.AddRange(_createdProfiles);
						preloadedprofiles = preloadedCreatedProfiles;
	            	}
	            }
	            
	            // Extensions are matched only by display name, never by Name alone, because a
	            // mismatch skips the Name check below. For example, name "Base", version "2.1" and
	            // company "Co" give "Base, 2.1 (Co)", which is compared ignoring case.
	            foreach (VisualizationProfile preloadedProfile in preloadedprofiles)
	            {
	            	if (preloadedProfile is IVisualizationExtension)
	            	{
	            		//profile to identify is not supported anymore!
	            		//use for now version, company and display name
	            		string stNewDisplayName = String.Format("{0}, {1} ({2})", stName, stVersion, stCompany);
						if (!stNewDisplayName.Equals(((IVisualizationExtension)preloadedProfile).DisplayName, StringComparison.OrdinalIgnoreCase))
						    continue;
					
						return preloadedProfile;
					}
	            	if (stName.Equals(preloadedProfile.Name, StringComparison.OrdinalIgnoreCase))
						return preloadedProfile;
	           	}
			}
            
            // The new object stays only in a created list until CommitOrDeleteCreatedProfiles
            // finds it among the loaded entries. Until then, a second call with the same name
            // returns this instance, because the lookup above includes the created lists.
            VisualizationProfile newProfile = bExtension ?
				new VisualizationExtension(stCompany, stName, stVersion, this)
				: new VisualizationProfile(stName, this);
            
            if (bExtension)
            	_createdExtensions.Add(newProfile);
            else
            	_createdProfiles.Add(newProfile);
            return newProfile;
		}
		
		/// <summary>
        /// Test if a bootproject is available for e profile.
        /// </summary>
		internal bool BootProjectReady(RepositoryProfile preLoadedProfile)
		{
			FileSystemRepositorySourceProfileWrapper reposprofWrapper = FileSystemRepositorySourceProfileWrapper.ForReading(this, preLoadedProfile._Profile);
			// A new reading wrapper is built on each call, so the answer reflects the folder at
			// that moment.
			return reposprofWrapper.BootprojectAvailable;
        }

        /// <summary>
        /// Updates the profile(s) of the repository.
        /// </summary>
        /// <param name="callback">A <see cref="PercentageLongRunningCallback"/></param>
        /// <param name="forcedUpdateProfile">A <see cref="RepositoryProfile"/>.
        /// If a profile is given, this is always updated, even if the profile's content has not been changed.</param>
        internal void Update(PercentageLongRunningCallback callback, RepositoryProfile forcedUpdateProfile)
        {
	        // The legacy check runs only when a profile is forced, because a plain update has no
	        // profile to check.
	        if (forcedUpdateProfile != null)
                CheckLegacyProfile(forcedUpdateProfile.Profile);
	        
        	AssureReposWrapper();

        	try
        	{
        		try
        		{
            		// The wrapper returns the profiles whose content changed, and the forced
            		// profile if one is given. Their content is merged into the loaded entries
            		// before created profiles are committed, so Updated is raised on the merged
            		// state.
            		RepositoryProfile[] changedProfiles = _reposWrapper.Update(callback, forcedUpdateProfile);
            		MergeChangedProfiles(changedProfiles);
            		CommitOrDeleteCreatedProfiles();

            		RaiseUpdated(new RepositorySourceUpdatedEventArgs(this, _reposWrapper.InstalledElements, _reposWrapper.UninstalledElements));
            	}
            	catch
            	{
            		// Pending created profiles are dropped on failure, and the original exception
            		// is rethrown.
            		_createdProfiles.Clear();
            		throw;
            	}
            }
			finally
			{
				// The wrapper lives only for one operation. Clearing it in finally, even after a
				// failure, makes the next AssureReposWrapper build a fresh one. The
				// InstalledElements and UninstalledElements it reported therefore cover only what
				// happened since it was created.
				_reposWrapper = null;
			}
        }
		
		//This function will be called after each command
		// that can change profile's list.
		// it means that if update-function not run, it will remove all the updates
		// that it was added and saved in <see cref="_createdProfiles"/>
		//then it should committed them
		//This is not a good solution, but now its working since after each Repository...command,
		// the Update function is calling.
		internal void CommitOrDeleteCreatedProfiles()
		{
			List<VisualizationProfile> createdProfile = new List<VisualizationProfile>();
			// A created profile is committed only when a loaded entry refers to the very same
			// instance (reference comparison). Committed profiles move into the preloaded list.
			// All other created profiles are dropped with no event. ProfileAdded is raised only
			// after both created lists are cleared, so handlers see the final lists.
			foreach (RepositoryProfile loadedProfile in _loadedProfiles)
            {
        		foreach (VisualizationProfile crtProfile in _createdProfiles)
            	{
            		if (loadedProfile._Profile != crtProfile)
            			continue;

            		_preLoadedprofiles.Add(crtProfile);
					createdProfile.Add(crtProfile);
            	}
            }
            _createdProfiles.Clear();

            foreach (RepositoryProfile loadedProfile in _loadedExtensions)
            {
        		foreach (VisualizationProfile crtProfile in _createdExtensions)
            	{
            		if (loadedProfile._Profile != crtProfile)
            			continue;

            		_preLoadedextensions.Add(crtProfile);
					createdProfile.Add(crtProfile);
            	}
            }
            _createdExtensions.Clear();

            foreach (VisualizationProfile crtProfile in createdProfile)
            	RaiseProfileAdded(crtProfile);
		}

        private void MergeChangedProfiles(RepositoryProfile[] changedProfiles)
        {
            Debug.Assert(changedProfiles != null);

            foreach (RepositoryProfile changedProfile in changedProfiles)
            {
                foreach (RepositoryProfile repository in _loadedProfiles)
                {
                    // Matching uses IsEqual rather than reference equality, because the changed
                    // entries come from the wrapper. Only the first match in each list takes the
                    // new content, and each list is searched.
                    if (repository._Profile.IsEqual(changedProfile._Profile, true))
                    {
                        repository._Content = changedProfile._Content;
                        repository._Profile.NewlyCreated = false;
                        break;
                    }
                }

                foreach (RepositoryProfile repository in _loadedExtensions)
                {
                    if (repository._Profile.IsEqual(changedProfile._Profile, true))
                    {
                        repository._Content = changedProfile._Content;
                        repository._Profile.NewlyCreated = false;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Duplicate a profile into a new profile.
        /// </summary>
        internal void DuplicateProfile (VisualizationProfile profileSource, VisualizationProfile profileDest)
		{
            if (profileSource == null)
                throw new ArgumentNullException("profileSource");
            if (profileDest == null)
                throw new ArgumentNullException("profileDest");
        	
        	AssureReposWrapper();

        	try
        	{
            	_reposWrapper.DuplicateProfile(profileSource.Name, profileDest);
            	// CommitOrDeleteCreatedProfiles keeps only created profiles that have an entry in
            	// the loaded lists. That is why the destination is loaded before the commit.
            	profileDest.AssureProfileLoaded(true);
            	// Committing here makes the duplicate visible through ProfileAdded without waiting
            	// for an Update.
            	CommitOrDeleteCreatedProfiles();
            }
			finally
			{
				_reposWrapper = null;
			}
        }
        
        /// <summary>
        /// Duplicate a extension into a new extension.
        /// </summary>
        internal void DuplicateExtension (VisualizationProfile profileSource, VisualizationProfile profileDest)
        {
        	if (profileSource == null)
                throw new ArgumentNullException("profileSource");
            if (profileDest == null)
                throw new ArgumentNullException("profileDest");

        	AssureReposWrapper();
        	
        	try
        	{
	            _reposWrapper.DuplicateExtension(profileSource, profileDest);
	            profileDest.AssureProfileLoaded(true);
	            // Same ordering as for profiles: the destination is loaded, then committed.
	            CommitOrDeleteCreatedProfiles();
			}
			finally
			{
				_reposWrapper = null;
			}
        }

        internal void DeleteProfile(VisualizationProfile profileToDelete, bool bExtension)
        {
            if (profileToDelete == null)
                throw new ArgumentNullException("profileToDelete");

            AssureReposWrapper();

            try
            {
                // The repository files are deleted first. The in-memory lists and ProfileRemoved
                // follow only if that call does not throw.
                _reposWrapper.DeleteProfile(profileToDelete, bExtension);
                // Extensions are removed by display name and profiles by name. With bExtension
                // set, the argument must be a VisualizationExtension, or the cast throws.
                if (bExtension)
                	RemoveExtension((VisualizationExtension)profileToDelete);
                else
                	RemoveProfileByName(profileToDelete.Name);
            }
            finally
            {
                _reposWrapper = null;
            }
        }


        private void RemoveProfileByName(string stName)
        {
            Debug.Assert(stName != null);

            // The preloaded profiles are searched first, then the created ones, ignoring case. If
            // the name is in neither, nothing is removed and no event is raised, even when
            // _loadedProfiles holds a matching entry.
            VisualizationProfile profileToDelete = _preLoadedprofiles.Find(prf => prf.Name.Equals(stName, StringComparison.OrdinalIgnoreCase));
            if (profileToDelete == null)
                profileToDelete = _createdProfiles.Find(prf => prf.Name.Equals(stName, StringComparison.OrdinalIgnoreCase));
            if (profileToDelete != null)
            {
                _loadedProfiles.RemoveAll(prf => prf.Profile.Name.Equals(stName, StringComparison.OrdinalIgnoreCase));
                _preLoadedprofiles.RemoveAll(prf => prf.Name.Equals(stName, StringComparison.OrdinalIgnoreCase));
                _createdProfiles.RemoveAll(prf => prf.Name.Equals(stName, StringComparison.OrdinalIgnoreCase));
                RaiseProfileRemoved(profileToDelete);
            }
        }
        private void RemoveExtension(VisualizationExtension extension)
        {
            Debug.Assert(extension != null);

            // Every entry in the extension lists must implement IVisualizationExtension, or these
            // casts throw InvalidCastException.
            VisualizationProfile profileToDelete = _preLoadedextensions.Find(prf => ((IVisualizationExtension)prf).DisplayName.Equals(extension.DisplayName, StringComparison.OrdinalIgnoreCase));
            if (profileToDelete == null)
                profileToDelete = _createdExtensions.Find(prf => ((IVisualizationExtension)prf).DisplayName.Equals(extension.DisplayName, StringComparison.OrdinalIgnoreCase));
            if (profileToDelete != null)
            {
                _loadedExtensions.RemoveAll(prf => ((IVisualizationExtension)prf.Profile).DisplayName.Equals(extension.DisplayName, StringComparison.OrdinalIgnoreCase));
                _preLoadedextensions.RemoveAll(prf => ((IVisualizationExtension)prf).DisplayName.Equals(extension.DisplayName, StringComparison.OrdinalIgnoreCase));
                _createdExtensions.RemoveAll(prf => ((IVisualizationExtension)prf).DisplayName.Equals(extension.DisplayName, StringComparison.OrdinalIgnoreCase));
                RaiseProfileRemoved(profileToDelete);
            }
        }
        
        /// <summary>
        ///  This function loaded all information about the names and short descriptions of the available repository profiles.
        /// </summary>
        internal RepositoryProfile FindProfileByName(string stName)
        {
            Debug.Assert(stName != null);
           	
            foreach (VisualizationProfile preLoadedProfile in PreloadedProfiles())
            {
                if (preLoadedProfile.Name.Equals(stName, StringComparison.OrdinalIgnoreCase))
                {
                    // Returns the loaded entry, reading it from the repository on first use.
                    return preLoadedProfile.AssureProfileLoaded(false);
                }
            }
            return null;
        }

        /// <summary>
        ///  This function loaded all information about the names and short descriptions of the available repository profiles.
        /// </summary>
        internal RepositoryProfile FindExtensionByName(string stName)
        {
            Debug.Assert(stName != null);
            
            foreach (VisualizationProfile _preLoadedextension in PreloadedExtensions())
            {
                // The given name is compared with the display name, not with Name. An entry that
                // is not a VisualizationExtension throws InvalidCastException.
                VisualizationExtension preLoadedExtension = (VisualizationExtension)_preLoadedextension;
                if (preLoadedExtension.DisplayName.Equals(stName, StringComparison.OrdinalIgnoreCase))
                {
                	return preLoadedExtension.AssureProfileLoaded(false);
                }
            }
            
            return null;
        }

        /// <summary>
        /// Wraps a call of ElementInstalled event.
        /// </summary>
        /// <param name="profile">Profile object, which holds the FSWrapper, which installed the element.</param>
		internal IVisualElementIdentification InstallElement(string stLibDisplayName, VisualizationProfile profile, string stMainElementLibrary, PELTELOR.ElreVia.Core.LanguageModel.ISignature signElement, string[] stsLibsToLoad, bool bUpdateNow)
		{
            CheckLegacyProfile(profile);
            
			AssureReposWrapper();
			
			// The wrapper is deliberately left alive here. The installed element builds up in it
			// until the next Update reports it through Updated and then releases the wrapper.
			// UninstallElement works the same way.
			IVisualElementIdentification installedElement = _reposWrapper.InstallElement(stLibDisplayName, profile, signElement, stMainElementLibrary, stsLibsToLoad);
            RaiseInstalled(new RepositoryElementEventArgsWithProfile(this, installedElement, profile));

            SimpleUpdate(bUpdateNow);

            return installedElement;
		}
		

		internal void UninstallElement(IVisualElementIdentification identification, VisualizationProfile profile, bool bUpdateNow)
        {
            CheckLegacyProfile(profile);

            AssureReposWrapper();

			_reposWrapper.UninstallElement(profile, identification);
            RaiseUninstalled(new RepositoryElementEventArgsWithProfile(this, identification, profile));
			
			SimpleUpdate(bUpdateNow);
        }
        
        private void CheckLegacyProfile(IVisualizationProfile profile)
        {
            Debug.Assert(profile != null);
            
        	// Legacy profiles are read-only. The check runs before any wrapper is created, so a
        	// rejected call leaves no wrapper behind.
        	if (profile is LegacyProfile)
                throw new LegacyProfileReadonlyException();
        }
		/// <summary>
		/// Gets informed of its final disposal by some other object.
		/// </summary>
		internal void Destroy()
		{
			AssureReposWrapper();
			
			try
			{
            	// The wrapper is released even when destroying fails, so a later call starts with
            	// a new one.
            	_reposWrapper.DestroyRepository();
            }
			finally
			{
				_reposWrapper = null;
			}
		}
		
		internal void AssureLoaded()
		{
			AssureAllProfilesCompletelyLoaded();
		}
		internal void ReplaceProfile(List<RepositoryProfile> list, RepositoryProfile ret)
		{
			for (int i = 0; i < list.Count; i++)
			{
				RepositoryProfile p = list[i];
				// Null entries are skipped. Names are compared with case-sensitive ordinal
				// comparison. Only the first match is replaced, and when nothing matches the list
				// stays unchanged and nothing is added.
				if (p == null || !p.Profile.Name.Equals(ret.Profile.Name))
					continue;
				list[i] = ret;
				return;
			}
		}

		internal RepositoryProfile LoadVisuProfileInformation(VisualizationProfile profileToLoad)
		{
			// A separate reading wrapper is used, so the pending state in _reposWrapper is not
			// disturbed.
			FileSystemRepositorySourceWrapper wrapper = FileSystemRepositorySourceWrapper.ForReading(this);
			
			RepositoryProfile ret = wrapper.ReadProfile(profileToLoad, true);
			
			if (profileToLoad is IVisualizationExtension)
				ReplaceProfile(_loadedExtensions, ret);
			else
				ReplaceProfile(_loadedProfiles, ret);

            return ret;
		}

		internal RepositoryProfile AssureProfileLoaded(VisualizationProfile profileToLoad, bool bLoadVisuProfileInformation)
		{
			RepositoryProfile ret = null;
			if (profileToLoad is IVisualizationExtension)
			{
				foreach (RepositoryProfile loadedProfile in _loadedExtensions)
				{
					if (loadedProfile.Profile == profileToLoad)
					{
						ret = loadedProfile;
						return loadedProfile;
					}
				}
			}
			else
			{
				foreach (RepositoryProfile loadedProfile in _loadedProfiles)
				{
					// A compatibility profile can match a loaded entry that is a different
					// instance but equal by IsEqual.
					if (loadedProfile.Profile == profileToLoad || (profileToLoad.CompatibilityProfile && loadedProfile._Profile.IsEqual(profileToLoad)))
					{
						ret = loadedProfile;
						return loadedProfile;
					}
				}
			}
			
			// A profile that is not loaded yet is read once and cached in the matching list.
			// ProfileLoaded fires only for such fresh reads, never for cache hits.
			FileSystemRepositorySourceWrapper wrapper = FileSystemRepositorySourceWrapper.ForReading(this);
			RepositoryProfile retcur = wrapper.ReadProfile(profileToLoad, bLoadVisuProfileInformation);
			if (profileToLoad is IVisualizationExtension)
				_loadedExtensions.Add(retcur);
			else
				_loadedProfiles.Add(retcur);
			
			if (ProfileLoaded != null)
            	ProfileLoaded(retcur);
			
            return retcur;
		}
		
		#region private Functions
		
		/// <summary>
        /// Preloaded profile - Only name of the profile and the included libraries are loaded.
        /// </summary>
        internal VisualizationProfile[] PreloadedProfiles()
        {
            // The cache is filled only while it is empty. A repository with no profiles, or one
            // whose profiles were all removed, is read again on every call.
            if (_preLoadedprofiles.Count == 0)
            {
                FileSystemRepositorySourceWrapper wrapper = FileSystemRepositorySourceWrapper.ForReading(this);
                wrapper.ReadStructural();
                _preLoadedprofiles.AddRange(wrapper.PreLoadedProfiles);
            }
            // Callers get a copy, so changing the array does not touch the cache.
            return _preLoadedprofiles.ToArray();
        }
        
        /// <summary>
        /// return preloaded and created profiles
        /// </summary>
        internal VisualizationProfile[] PreloadedAndCreatingProfiles()
        {
        	List<VisualizationProfile> preloadedProfiles = new List<VisualizationProfile>();
        	preloadedProfiles.AddRange(PreloadedProfiles());
        	preloadedProfiles.AddRange(_createdProfiles);
        	// Preloaded profiles come before created ones in the result.
        	return preloadedProfiles.ToArray();
        }
        
        internal VisualizationProfile[] PreloadedExtensions()
        {
            // Same rule as for profiles: an empty cache triggers a fresh read of the extensions.
            if (_preLoadedextensions.Count == 0)
            {
                FileSystemRepositorySourceWrapper wrapper = FileSystemRepositorySourceWrapper.ForReading(this);
                wrapper.ReadStructuralExtension();
                _preLoadedextensions.AddRange(wrapper.PreLoadedExtensions);
            }
            return _preLoadedextensions.ToArray();
        }
        
        /// <summary>
        /// return preloaded and created profiles
        /// </summary>
        internal VisualizationProfile[] PreloadedAndCreatingExtensions()
        {
        	List<VisualizationProfile> preloadedProfiles = new List<VisualizationProfile>();
        	preloadedProfiles.AddRange(PreloadedExtensions());
        	preloadedProfiles.AddRange(_createdExtensions);
        	// Preloaded extensions come before created ones in the result.
        	return preloadedProfiles.ToArray();
        }

        /// <summary>
        /// Helper property to get the available profiles typed as RepositoryProfile[]
        /// </summary>
        internal RepositoryProfile[] _AvailableProfiles
        {
            get
            {
                // Every available entry must be a RepositoryProfile. Only a debug build asserts
                // this, and a null would be added otherwise.
                List<RepositoryProfile> retList = new List<RepositoryProfile>();
                foreach (IRepositoryProfile reposProfile in AvailableProfiles)
                {
                    RepositoryProfile profile = reposProfile as RepositoryProfile;
                    Debug.Assert(profile != null);
                    retList.Add(profile);
                }
                return retList.ToArray();
            }
        }

        private void AssureReposWrapper()
        {
            // One wrapper is reused by every call until an operation that releases it sets it to
            // null.
            if (_reposWrapper == null)
                _reposWrapper = new FileSystemRepositorySourceWrapper(this);
        }
        FileSystemRepositorySourceWrapper _reposWrapper;
        #endregion

        #region Events

        internal event RepositoryElementEventHandler ElementInstalled;
        internal event RepositoryElementEventHandler ElementUninstalled;
        internal event RepositorySourceUpdatedEventHandler Updated;
        internal event RepositorySourceEventHandler Loaded;
        internal event VisualizationProfileEventHandler ProfileAdded;
        internal event VisualizationProfileEventHandler ProfileRemoved;
        internal event RepositoryProfileLoadedEventHandler ProfileLoaded;
		#endregion
		
		#region Event Raisers

		/// <summary>
		/// Without a callback or forced profile, Update merges the changes and reports through
		/// Updated.
		/// </summary>
		private void SimpleUpdate(bool bUpdateNow)
		{
			if (bUpdateNow)
				Update(null, null);
		}
		
		private void RaiseInstalled(RepositoryElementEventArgs e)
        {
            if (ElementInstalled != null)
                ElementInstalled(this, e);
        }

        private void RaiseUninstalled(RepositoryElementEventArgs e)
        {
            if (ElementUninstalled != null)
                ElementUninstalled(this, e);
        }

        private void RaiseUpdated(RepositorySourceUpdatedEventArgs e)
        {
            // Raised only after the merge and commit have finished, so handlers see the updated
            // lists.
            if (Updated != null)
                Updated(this, e);
        }

        private void RaiseLoaded()
        {
            if (Loaded != null)
                Loaded(this, new RepositorySourceEventArgs(this));
        }

        void RaiseProfileAdded(VisualizationProfile newProfile)
        {
            Debug.Assert(newProfile != null);

            // Handlers run after the profile is already in the preloaded list.
            if (ProfileAdded != null)
                ProfileAdded(this, new VisualizationProfileEventArgs(newProfile));
        }

        void RaiseProfileRemoved(VisualizationProfile oldProfile)
        {
            Debug.Assert(oldProfile != null);

            // Handlers run after the profile has left all lists.
            if (ProfileRemoved != null)
                ProfileRemoved(this, new VisualizationProfileEventArgs(oldProfile));
        }
        #endregion

		
		#endregion Internal Functions

        internal RepositoryProfile PreLoadProfile(VisualizationProfile visualizationProfile)
        {
            FileSystemRepositorySourceProfileWrapper wrapper = FileSystemRepositorySourceProfileWrapper.ForReading(this, visualizationProfile);
            // This read does not add the result to the loaded lists.
            return wrapper.LoadPreProfile();
        }

        void AssureAllProfilesCompletelyLoaded()
        {
            foreach (VisualizationProfile preLoadedProfile in PreloadedProfiles())
            {
                preLoadedProfile.AssureProfileLoaded(false);
            }
        }
        
        void AssureAllExtensionsCompletelyLoaded()
       	{
            foreach (VisualizationProfile preLoadedExtension in PreloadedExtensions())
           	{
             	preLoadedExtension.AssureProfileLoaded(false);
           	}
        }
        
	}
}
