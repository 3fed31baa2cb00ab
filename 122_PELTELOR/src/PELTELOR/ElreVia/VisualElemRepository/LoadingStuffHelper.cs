namespace PELTELOR.ElreVia.VisualElemRepository {
	using System;
	using System.Collections;
	using System.Diagnostics;
	using System.IO;

	using PELTELOR.ElreVia;
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.Core.LanguageModel;
	using PELTELOR.ElreVia.Core.Objects;
	using PELTELOR.ElreVia.LibManObject;
	using PELTELOR.ElreVia.Utilities;

	/// <summary>
	///	Describes a wrapper class that can be used by stuff
	///	that loads or shuts down the visual repository.
	/// </summary>
	internal class LoadingStuffHelper {

		//---------------------------------------------------------//
		// Public Functions

		/// <summary>
		/// Makes sure, that a library and all libraries referenced
		/// by that library will be loaded.
		/// </summary>
		/// <param name="stLibId">
		///	Id of the library project.
		/// </param>
		/// <param name="bPreventAutomaticProfileAssignment">
		///	Indicates, if automatic profile assignment should be prevented.
		/// </param>
		/// <param name="placeholdersToDefine">
		///	internal to the library to import defined placeholder name-value pairs.
		/// </param>
		public void AssureLibraryLoadedWithDependencies(string stLibId, bool bPreventAutomaticProfileAssignment, LibraryPlaceholderDefinitions placeholdersToDefine)
		{
			// Asserts only in debug builds. placeholdersToDefine is used on the lines below with
			// no further check before them.
			Debug.Assert(placeholdersToDefine != null, "placeholdersToDefine != null");

			// make sure that the Visu main library is installed and has prio over other libs
			if (Utilities.GetProjectById(placeholdersToDefine.MainLibDisplayName) == -1)
			{
				// The main library is opened before the requested library and its dependencies, so
				// it is already loaded when they are opened. This happens only when no project
				// with its display name is open yet.
				IManagedLibrary mainLib = Utilities.FindLibraryByDisplayName(placeholdersToDefine.MainLibDisplayName);
				if (mainLib == null)
				{
					throw new MainLibraryNotInstalledException(placeholdersToDefine.MainLibDisplayName);
				}
				// This load runs before DuringInstallation is set and before any placeholders are
				// defined, so the installation resolver is not involved in it.
				this.AssureLibraryLoaded(mainLib, bPreventAutomaticProfileAssignment);
			}
			// make sure the right placeholders are defined
			LibraryPlaceholderDefinitions mainLibPlaceholders = LibrariesInformationUtil.CreateVisuLibraryPlaceholderDefinitionsIf(placeholdersToDefine.MainLibDisplayName);
			// A null result stops the install before the resolver flags are touched, so the
			// finally block below does not run for this case.
			if (mainLibPlaceholders == null)
			{
				throw new MainLibraryNoPlaceholderReplacementsException(placeholdersToDefine.MainLibDisplayName);
			}
			// Merged before DefinePlaceholders, so the resolver sees the main library's values
			// together with the caller's.
			placeholdersToDefine.Merge(mainLibPlaceholders);

			// Checked only after the main library was loaded. That load stays recorded for UndoAll
			// even when this lookup throws.
			IManagedLibrary lib = Utilities.FindLibraryByDisplayName(stLibId);
			if (lib == null)
			{
				throw new InvalidOperationException(string.Format(Strings.LibraryNotAvailable_Pattern, stLibId));
			}

			// The finally block resets both resolver states, so a throw from loading or from the
			// resolution check leaves installation mode off for later loads.
			try
			{
				Profiles.VisuLibraryResolver.DuringInstallation = true;
				if (placeholdersToDefine != null)
				{
					Profiles.VisuRepositoryInstallationResolver.Singleton.DefinePlaceholders(placeholdersToDefine);
				}

				// The library itself is loaded first. CollectDependantLibraries also returns lib,
				// and that second call finds it already open and takes the already-open branch.
				this.AssureLibraryLoaded(lib, bPreventAutomaticProfileAssignment);
				this.AssureDependentLibrariesLoaded(lib, bPreventAutomaticProfileAssignment);

				// Resolution failures are collected by the resolver during loading, not thrown at
				// once. So they are checked after all libraries are loaded and before Reset clears
				// them.
				if (Profiles.VisuRepositoryInstallationResolver.Singleton.AnyResolutionFailed)
				{
					throw new MainLibraryNotSetException(Profiles.VisuRepositoryInstallationResolver.Singleton.FailedPlaceholderResolution);
				}
			}
			finally
			{
				Profiles.VisuRepositoryInstallationResolver.Singleton.Reset();
				Profiles.VisuLibraryResolver.DuringInstallation = false;
			}
		}

		/// <summary>
		/// Makes sure that a library will be loaded.
		/// </summary>
		/// <param name="lib">
		///	Library to load.
		/// </param>
		/// <param name="bPreventProfileAssignment">
		///	If true, automatic profile assignment will be prevented for the 
		///	lifetime of the function.
		/// </param>
		public void AssureLibraryLoaded(IManagedLibrary lib, bool bPreventProfileAssignment)
		{
			try
			{
				if (bPreventProfileAssignment)
				{
					Profiles.VisualProfileManager.Singleton.PreventAutomaticProfileAssignment = true;
				}

				// Library projects are opened next to a primary project. If none exists, one is
				// created here and closed again by UndoAll.
				this.AssurePrimaryProject();

				int nLibHandle;
				// A library that is already open is reused and not recorded, so UndoAll closes
				// only libraries opened by this helper.
				if (!Utilities.ProjectHandleIfOpened(lib.DisplayName, out nLibHandle))
				{
					IProject prj = null;
					string stLibPath = Common.ManagedLibraryManager.GetFilePath(lib);
					// Compiled libraries are opened without ProvidesLanguageModel. Their language
					// model is read from the project's archive after opening.
					bool bIsCompiledLib = LoadingStuffHelper.IsCompiledLibrary(lib);
					if (bIsCompiledLib)
					{
						prj = SystemInstances.Engine.Projects.OpenProject(
							stLibPath, lib.DisplayName,
							new Guid[] {
										  ProjectAttributes.Library,
										  ProjectAttributes.CompiledLibrary,
										  ProjectAttributes.ReadOnly
									  });
					}
					else
					{
						prj = SystemInstances.Engine.Projects.OpenProject(
							stLibPath, lib.DisplayName,
							new Guid[] {
										  ProjectAttributes.Library,
										  ProjectAttributes.ProvidesLanguageModel,
										  ProjectAttributes.ReadOnly
									  });
					}
					// The handles recorded here are the ones UndoAll closes.
					this._alOpenedLibraryProjects.Add(prj.Handle);
					// The id is set to the display name, the same key later passed to
					// ProjectHandleIfOpened and GetProjectById.
					// (The id is given to OpenProject above; IProject.Id has no setter.)

					if (bIsCompiledLib)
					{
						this.ProvideLanguageModelForCompiledLibrary(prj);
					}

					ILanguageModelManager9 lmgr9 = SystemInstances.LanguageModelMgr as ILanguageModelManager9;
					// Queued pre-compile contexts are processed before FinishLoadProject. This
					// happens only when the manager offers ILanguageModelManager9 and something is
					// queued.
					if (lmgr9 != null && lmgr9.PendingLibrariesInLoadQueue > 0)
					{
						lmgr9.ProcessQueuedLibraryPreCompileContexts(true);
					}
					SystemInstances.ObjectMgr.FinishLoadProject(prj.Handle);
				}
				else
				{
					int finishedState;
					// A library opened elsewhere may not have finished loading. Finishing it here
					// means both branches leave the library fully loaded.
					if (!SystemInstances.ObjectMgr.IsLoadProjectFinished(nLibHandle, out finishedState))
					{
						SystemInstances.ObjectMgr.FinishLoadProject(nLibHandle);
					}
				}
			}
			finally
			{
				if (bPreventProfileAssignment)
				{
					Profiles.VisualProfileManager.Singleton.PreventAutomaticProfileAssignment = false;
				}
			}
		}

		/// <summary>
		///	Make sure, that an object is available.
		/// </summary>
		/// <param name="obj">
		///	Object to add.
		/// </param>
		/// <param name="gdObject">
		///	GUID of the Object.
		/// </param>
		/// <param name="gdParentObject">
		///	GUID of the ParentObject.
		/// </param>
		/// <param name="stObjName">
		///	Object name.
		/// </param>
		public void AssureObjectAvailable(IObject obj, Guid gdObject, Guid gdParentObject, string stObjName)
		{
			this.AssurePrimaryProject();
			int nPrimaryProject = SystemInstances.Engine.Projects.PrimaryProject.Handle;
			// An object that already exists is left untouched and not recorded, so UndoAll never
			// removes an object it did not add.
			if (SystemInstances.ObjectMgr.ExistsObject(nPrimaryProject, gdObject))
			{
				return;
			}

			SystemInstances.ObjectMgr.AddObject(nPrimaryProject, gdParentObject, gdObject, obj, stObjName, -1);

			this._alAddedObjects.Add(gdObject);
		}
		
		/// <summary>
		///	Undo all changes made.
		/// </summary>
		public void UndoAll()
		{

			// remove the added objects again
			for (int i = this._alAddedObjects.Count - 1; i >= 0; i--)
			{
				// Walked from the end, so objects are removed newest first.
				Guid gdObject = (Guid)this._alAddedObjects[i];
				// Objects that are already gone are skipped.
				if (SystemInstances.ObjectMgr.ExistsObject(SystemInstances.Engine.Projects.PrimaryProject.Handle, gdObject))
				{
					SystemInstances.ObjectMgr.RemoveObject(SystemInstances.Engine.Projects.PrimaryProject.Handle, gdObject);
				}
			}
			this._alAddedObjects.Clear();

			// close all libraries we have opened
			foreach (int nLibProjectHandle in this._alOpenedLibraryProjects)
			{
				IProject libProject = SystemInstances.Engine.Projects.GetProjectByHandle(nLibProjectHandle);
				if (libProject != null)
				{
					libProject.Close();
				}
			}
			this._alOpenedLibraryProjects.Clear();

			// also close the primary project
			if (this._bPrimaryProjectCreated && SystemInstances.Engine.Projects.PrimaryProject != null)
			{
				// Closed only when AssurePrimaryProject created it. A primary project that existed
				// before stays open.
				SystemInstances.Engine.Projects.PrimaryProject.Close();
			}
			this._bPrimaryProjectCreated = false;
		}

		//---------------------------------------------------------//
		// Private Functions

		/// <summary>
		///	Create a primary project if there is not one.
		/// </summary>
		public void AssurePrimaryProject()
		{
			if (SystemInstances.Engine.Projects.PrimaryProject == null)
			{
				// A temporary project in the temp folder. The flag marks it as created here, so
				// UndoAll may close it.
				SystemInstances.Engine.Projects.CreateProject(
					Path.GetTempPath(),
					"unnamed",
					new Guid[] { ProjectAttributes.Primary,
										ProjectAttributes.ProvidesLanguageModel });
				this._bPrimaryProjectCreated = true;
			}
		}

		/// <summary>
		/// Makes sure, that all libraries that are referenced by a library are also loaded.
		/// </summary>
		/// <param name="lib">
		///	Library for which to load referenced libraries.
		/// </param>
		/// <param name="bPreventAutomaticProfileAssignment">
		///	Indicates, if automatic profile assignment should be prevented.
		/// </param>
		private void AssureDependentLibrariesLoaded(IManagedLibrary lib, bool bPreventAutomaticProfileAssignment)
		{
			// Errors from the whole dependency tree are gathered first. If any library is missing
			// or unresolved, the throw happens before any dependency is loaded.
			LibraryErrors libraryErrors = new LibraryErrors();
			// The result holds lib itself and each library only once. Its order is Hashtable
			// order, not dependency order.
			IManagedLibrary[] deps = LibraryCollector.CollectDependantLibraries(new IManagedLibrary[] { lib }, libraryErrors);
			libraryErrors.ThrowIfError();
			foreach (IManagedLibrary depLib in deps)
			{
				this.AssureLibraryLoaded(depLib, bPreventAutomaticProfileAssignment);
			}
		}

		/// <summary>
		///	Determines if a library is a compiled library.
		/// </summary>
		/// <param name="lib">
		///	Library to check.
		/// </param>
		/// <returns>
		///	true, if the library is a compiled library, else false.
		/// </returns>
		private static bool IsCompiledLibrary(IManagedLibrary lib)
		{
			Debug.Assert(lib != null);
			string stFilePath = Common.ManagedLibraryManager.GetFilePath(lib);
			Debug.Assert(stFilePath != null);
			// Either extension matches, case-insensitively. Any other extension is treated as a
			// source library and opened with ProvidesLanguageModel.
			return String.Equals(Path.GetExtension(stFilePath), ".compiled-library", StringComparison.OrdinalIgnoreCase) || String.Equals(Path.GetExtension(stFilePath), ".compiled-library-ge33", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		///	Provides a language model for a project that was opened as
		///	compiled library.
		/// </summary>
		/// <param name="project">
		///	Project for which to create the language model.
		/// </param>
		private void ProvideLanguageModelForCompiledLibrary(IProject project)
		{
			Debug.Assert(project != null);

			ChunkedMemoryStream memoryStream = new ChunkedMemoryStream();
			// The entry is written into the stream, so the stream is rewound before the reader
			// reads it from the start.
			SystemInstances.ObjectMgr.GetAuxiliaryFileEntry(project.Handle, "__languagemodel", memoryStream);
			memoryStream.Seek(0, SeekOrigin.Begin);

			// Shared data storage selects both the reader and the branch below. The new reader
			// goes with ILanguageModelManager8, the old one with ILanguageModelManager5.
			ISharedDataStorage dataStorage = SystemInstances.ObjectMgr is IObjectManager6 ? (SystemInstances.ObjectMgr as IObjectManager6).GetSharedDataStorage(project.Handle) : null;
			IArchiveReader archiveReader = (IArchiveReader)ComponentManager.Singleton.CreateInstance(dataStorage != null ? GUID_NEWENCRYPTEDBINARYARCHIVEREADER : GUID_ENCRYPTEDBINARYARCHIVEREADER);
			archiveReader.Initialize(memoryStream);

			if (dataStorage != null)
			{
				Debug.Assert(archiveReader is IArchiveReader2);
				if (SystemInstances.LanguageModelMgr is ILanguageModelManager8)
				{
					(SystemInstances.LanguageModelMgr as ILanguageModelManager8).SetLibraryPreCompileContextFromArchive(archiveReader as IArchiveReader2, project.Id, dataStorage);
				}
				else
				{
					throw new InvalidOperationException("This operation requires at least ILanguageModelManager8");
				}
			}
			else
			{
				if (SystemInstances.LanguageModelMgr is ILanguageModelManager5)
				{
					(SystemInstances.LanguageModelMgr as ILanguageModelManager5).SetLibraryPreCompileContextFromArchive(archiveReader, project.Id);
				}
				else
				{
					throw new InvalidOperationException("This operation requires at least ILanguageModelManager5");
				}
			}

			memoryStream.Close();

			Guid[] objGuids = SystemInstances.ObjectMgr.GetAllObjects(project.Handle);
			Debug.Assert(objGuids != null);
			Guid gdLastProvider = Guid.Empty;
			for (int i = objGuids.Length - 1; i >= 0; i--)
			{
				IMetaObjectStub lastStub = SystemInstances.ObjectMgr.GetMetaObjectStub(project.Handle, objGuids[i]);
				if (lastStub != null && typeof(ILanguageModelProvider).IsAssignableFrom(lastStub.ObjectType))
				{
					gdLastProvider = objGuids[i];
					break;
				}
			}
			foreach (Guid guid in objGuids)
			{
				// True only for the last language model provider in objGuids.
				bool bIsLast = guid == gdLastProvider;
				IMetaObjectStub metaObjStub = SystemInstances.ObjectMgr.GetMetaObjectStub(project.Handle, guid);
				Debug.Assert(metaObjStub != null);
				// The type is checked on the stub, so only language model providers are actually
				// read.
				if (typeof(ILanguageModelProvider).IsAssignableFrom(metaObjStub.ObjectType))
				{
					IMetaObject metaObj = SystemInstances.ObjectMgr.GetObjectToRead(project.Handle, guid);
					Debug.Assert(metaObj != null);
					ILanguageModelProvider lmProvider = metaObj.Object as ILanguageModelProvider;
					Debug.Assert(lmProvider != null);
					SystemInstances.LanguageModelMgr.PutLanguageModel(lmProvider, bIsLast);
				}
			}
		}

		static readonly Guid GUID_ENCRYPTEDBINARYARCHIVEREADER = new Guid("{2FF55CF0-B016-4686-BC31-3E2CF74CFE71}");
		static readonly Guid GUID_NEWENCRYPTEDBINARYARCHIVEREADER = new Guid("{970A32A2-504F-4ace-ADF0-9B92985B7CF7}");

		//---------------------------------------------------------//
		// Private Variables

		private bool _bPrimaryProjectCreated;
		/// <summary>
		/// Handles of library projects this helper opened. UndoAll closes them and clears the list.
		/// </summary>
		private ArrayList _alOpenedLibraryProjects = new ArrayList();
		/// <summary>
		/// GUIDs of objects added to the primary project. UndoAll removes them newest first.
		/// </summary>
		private ArrayList _alAddedObjects = new ArrayList();
	};
}
