namespace PELTELOR.ElreVia.ObjectManager
{
	using System;
	using System.IO;
	using System.Collections;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Windows.Forms;
	using System.Runtime.InteropServices;
	using PELTELOR.ElreVia.Utilities;
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Objects;
    using PELTELOR.ElreVia.Core.Components;

    /// <summary>
	/// Implementation of PELTELOR.ElreVia.Core.Objects.IObjectManager.
	/// </summary>
	[TypeGuidAttribute( "{272446BD-C077-44ca-B391-13E193FB515C}" )]
	[SystemInterfaceAttribute( "PELTELOR.ElreVia.Core.Objects.IObjectManager" )]
	public class ObjectManager: IObjectManager15, IObjectManager14, IObjectManager13, IObjectManager12, IObjectManager11, IObjectManager10, IObjectManager9, IObjectManager8, IObjectManager7, IObjectManager6, IObjectManager5, IObjectManager4, IObjectManager3, IObjectManager2, IObjectManager, ISVInterceptionProvider3, ISVInterceptionProvider2, ISVInterceptionProvider, IEarlyObjectManagerEvents
	{
		#region Member

		private IObjectFactoryManager			_objectFactoryMgr;
		private IProjectConverterFactoryManager _projectConverterFactoryMgr;
        private IObjectRelationshipChecker      _objectRelationshipChecker;
		/// <summary>
		/// Open projects by handle. A project is reachable through GetProject only while it is in
		/// this table.
		/// </summary>
		private LDictionary<int, Project>		_projects = new LDictionary<int, Project>();
		/// <summary>
		/// Next handle to hand out. It starts at 0 and only increments, so a closed project's
		/// handle is never given to another project by this instance.
		/// </summary>
		private int								_nNextProjectHandle;
		/// <summary>
		/// Sequence number handed to ProjectStructure with each structural event. It is shared by
		/// all projects of this manager and only ever increases, so the numbers seen by one project
		/// have gaps.
		/// </summary>
		private int								_nNextProjectStructureEvent;
		/// <summary>
		/// Set through SetObjectsToBeDeleted. Parents listed here are skipped by
		/// RemoveChildFromParentObject, and null means no parent is skipped.
		/// </summary>
		private LDictionary<Guid, object>		_objectsToBeDeleted;

		private WeakMulticastDelegate			_ehProjectCreating;
		private WeakMulticastDelegate			_ehProjectCreated;
		private WeakMulticastDelegate			_ehProjectLoading;
		private WeakMulticastDelegate			_ehProjectLoaded;
		private WeakMulticastDelegate			_ehProjectLoadFinished;
		private WeakMulticastDelegate			_ehProjectSaving;
		private WeakMulticastDelegate			_ehProjectSaved;
		private WeakMulticastDelegate			_ehProjectClosing;
		private WeakMulticastDelegate			_ehProjectClosed;
		private WeakMulticastDelegate			_ehProjectDirtyChanged;
		private WeakMulticastDelegate			_ehObjectAdding;
		private WeakMulticastDelegate			_ehObjectAdded;
		private WeakMulticastDelegate			_ehObjectLoaded;
		private WeakMulticastDelegate			_ehObjectRemoving;
		private WeakMulticastDelegate			_ehObjectRemoving2;
		private WeakMulticastDelegate			_ehObjectRemoved;
		private WeakMulticastDelegate			_ehObjectModificationRequested;
		private WeakMulticastDelegate			_ehObjectModifying;
		private WeakMulticastDelegate			_ehObjectModified;
		private WeakMulticastDelegate			_ehObjectSet;
		private WeakMulticastDelegate			_ehObjectMoving;
		private WeakMulticastDelegate			_ehObjectMoved;
		private WeakMulticastDelegate			_ehObjectRenaming;
		private WeakMulticastDelegate			_ehObjectRenamed;
		private WeakMulticastDelegate			_ehObjectPropertyModifying;
		private WeakMulticastDelegate			_ehObjectPropertyModified;
		private WeakMulticastDelegate			_ehPromptEncryptionPassword;
		private WeakMulticastDelegate			_ehProvideEncryptionPassword;
		private WeakMulticastDelegate			_ehObjectExporting;
		private WeakMulticastDelegate			_ehObjectExported;
		private WeakMulticastDelegate			_ehLossOfDataWarning;
		private WeakMulticastDelegate			_ehUnserializableDataError;
		private WeakMulticastDelegate			_ehUnknownDataWarning;

		#endregion

		#region IObjectManager Members

		/// <summary>
		/// The given project contains an object with the given GUID.
		/// </summary>
		/// <param name="nProjectHandle">
		/// Project handle.
		/// </param>
		/// <param name="objectGuid">
		/// Object GUID.
		/// </param>
		/// <returns>
		/// <c>true</c> if a matching object exists or if project with the given handle doesn't exist otherwise <c>false</c>.
		/// </returns>
		public bool ExistsObject(int nProjectHandle, Guid objectGuid)
		{
			// Don't use GetProject() here, because this method is called for every object by IsObjectLoaded()!
			if (!_projects.ContainsKey(nProjectHandle))
				return false; // Return "not loaded" instead of exception

			// The handle is known at this point, so GetProject cannot throw.
			Project proj = GetProject(nProjectHandle);
			Debug.Assert(proj != null);

			return proj.ExistsObject(objectGuid);
		}

		/// <summary>
		/// The given project exists.
		/// </summary>
		/// <param name="nProjectHandle">
		/// Project handle.
		/// </param>
		/// <returns>
		/// <c>true</c> if the project exsits otherwise <c>false</c>.
		/// </returns>
		public bool ExistsProject(int nProjectHandle)
		{
			return _projects.ContainsKey(nProjectHandle);
		}

		/// <summary>
		/// Finds objects in the given project.
		/// </summary>
		/// <param name="nProjectHandle">
		/// Project handle.
		/// </param>
		/// <param name="namePath">
		/// Name path of the object.
		/// </param>
		/// <returns>
		/// GUID's of the matching objects.
		/// </returns>
		public Guid[] GetAllObjects(int nProjectHandle, string[] namePath)
		{
			Project proj = GetProject(nProjectHandle);
			Debug.Assert(proj != null);

			return proj.GetAllObjects(namePath);
		}

		/// <summary>
		/// Finds objects in the given project.
		/// </summary>
		/// <param name="nProjectHandle">
		/// Project handle.
		/// </param>
		/// <param name="stName">
		/// File name of the object.
		/// </param>
		/// <returns>
		/// GUID's of the matching objects.
		/// </returns>
		public Guid[] GetAllObjects(int nProjectHandle, string stName)
		{
			Project proj = GetProject(nProjectHandle);
			Debug.Assert(proj != null);

			return proj.GetAllObjects(stName);
		}

		/// <summary>
		/// Finds objects in the given project.
		/// </summary>
		/// <param name="nProjectHandle">
		/// Project handle.
		/// </param>
		/// <returns>
		/// GUID's of the matching objects.
		/// </returns>
		public Guid[] GetAllObjects(int nProjectHandle)
		{
			Project proj = GetProject(nProjectHandle);
			Debug.Assert(proj != null);

			return proj.GetAllObjects();
		}

		/// <summary>
		/// Gets the canoncial object name of an object with the given project handle and object GUID.
		/// </summary>
		/// <param name="nProjectHandle">
		/// Project handle.
		/// </param>
		/// <param name="objectGuid">
		/// Object GUID.
		/// </param>
		/// <returns>
		/// Named path to the object.
		/// </returns>
		public string[] GetObjectNamePath(int nProjectHandle, Guid objectGuid)
		{
			Project proj = GetProject(nProjectHandle);
			Debug.Assert(proj != null);

			return proj.GetObjectNamePath(objectGuid);
		}

		/// <summary>
		/// Runs one undoable action as its own compound step on the project's undo manager. The
		/// action is added before Redo, so it is already on the undo stack when its effects appear.
		/// If Redo throws, partial effects are rolled back, the entry is taken off again where the
		/// manager allows it, and the original exception reaches the caller.
		/// </summary>
		private void PerformUndoAction(int nProjectHandle, IUndoableAction action)
		{
			Debug.Assert(action != null);

			Project proj = GetProject(nProjectHandle);
			Debug.Assert(proj != null);

			// The modification count shows whether Redo changed the project before it failed. Undo
			// is attempted only then, so a Redo that fails before touching anything is not undone.
			int nOldModCount = proj.GetModCount();

			try
			{
				GetUndoManager(nProjectHandle).BeginCompoundAction(string.Empty);
				GetUndoManager(nProjectHandle).AddAction(action);
				action.Redo();
			}
			catch
			{
				// Undo failures are swallowed so that the exception from Redo, not a secondary
				// one, is rethrown below.
				try
				{
					if (proj.GetModCount() != nOldModCount)
						action.Undo();
				}
				catch
				{
				}
				// RemoveLastAction exists only on IUndoManager3. With that interface, the failed
				// action does not stay behind as an undo entry.
				if (GetUndoManager(nProjectHandle) is IUndoManager3)
					(GetUndoManager(nProjectHandle) as IUndoManager3).RemoveLastAction();
				throw;
			}
			finally
			{
				// EndCompoundAction runs whether Redo succeeded or threw, closing the compound
				// step opened above.
				GetUndoManager(nProjectHandle).EndCompoundAction();
			}
		}

		/// <summary>
		/// Moves the given object into a different position.
		/// </summary>
		/// <param name="nProjectHandle">
		/// Project handle to find file name.
		/// </param>
		/// <param name="objectGuid">
		/// Object GUID.
		/// </param>
		/// <param name="newParentObjectGuid">
		/// New parent object GUID.
		/// </param>
		/// <param name="nNewIndex">
		/// New index.
		/// </param>
		public void MoveObject(int nProjectHandle, Guid objectGuid, Guid newParentObjectGuid, int nNewIndex)
		{
			MoveObjectAction action = new MoveObjectAction(this, nProjectHandle, objectGuid, newParentObjectGuid, nNewIndex);
            PerformUndoAction(nProjectHandle, action);
		}

        internal void DoMoveObject(
                       int nProjectHandle, 
                       Guid objectGuid, 
                       Guid newParentObjectGuid, 
                       int nNewIndex, 
                       bool bNoCheckRelationships, 
                       bool bAddingObject, 
                       out Guid mergeTarget,
                       out IObject mergeTargetOriginal)
		{
			Project proj = GetProject(nProjectHandle);
			Debug.Assert(proj != null);

			IMetaObject metaObject = proj.GetObjectToRead(objectGuid);
			Debug.Assert(metaObject != null);

			// Captured before the move so ObjectMoving and ObjectMoved both report the original
			// parent and index.
			Guid oldParentObjectGuid = metaObject.ParentObjectGuid;
			int  nOldIndex           = metaObject.Index;

			ObjectMovingEventArgs e = new ObjectMovingEventArgs(
				nProjectHandle, 
				objectGuid, 
				oldParentObjectGuid, 
				newParentObjectGuid, 
				nOldIndex, 
				nNewIndex);
			// A handler cancels by setting Exception. The project is still unchanged at this
			// point.
			OnObjectMoving(e);
			if (e.Exception != null)
				throw e.Exception;

			proj.MoveObject(objectGuid, newParentObjectGuid, nNewIndex, bNoCheckRelationships, bAddingObject, out mergeTarget, out mergeTargetOriginal);
			
			ObjectMovedEventArgs e2 = new ObjectMovedEventArgs(
				nProjectHandle, 
				objectGuid, 
				oldParentObjectGuid, 
				newParentObjectGuid, 
				nOldIndex, 
				nNewIndex);
			// Raised only when the project move returned without throwing. OnObjectMoved then
			// updates the old and new parents' child lists.
			OnObjectMoved(e2);
		}

		/// <summary>
		/// Adds the given object into the given project and returns its GUID.
		/// </summary>
		/// <param name="nProjectHandle">
		/// Project handle to receive object.
		/// </param>
		/// <param name="parentObjectGuid">
		/// Parent GUID of the object or <c>System.Guid.Empty</c>.
		/// </param>
		/// <param name="objectGuid">
		/// Object GUID of the new object or <c>System.Guid.Empty</c> to create a new GUID.
		/// </param>
		/// <param name="obj">
		/// Object to add.
		/// </param>
		/// <param name="stName">
		/// Name of the object.
		/// </param>
		/// <returns>
		/// Object GUID of the new object or <c>Guid.Empty</c> if an existing object was melted.
		/// </returns>
		public Guid AddObject(int nProjectHandle, Guid parentObjectGuid, Guid objectGuid, IObject obj, string stName, int nIndex)
		{
			ParentInfo parentInfo = new ParentInfo(parentObjectGuid);
			// The false at this position is the flag that the Unchecked variants pass as true.
			AddObjectAction action = new AddObjectAction(this, nProjectHandle, parentInfo, objectGuid, obj, stName, nIndex, false, null);
			PerformUndoAction(nProjectHandle, action);
			// When the add merged into an existing object, the caller gets that object's GUID
			// instead of the requested one.
			if (action.MergeTarget != Guid.Empty)
				objectGuid = action.MergeTarget;
			return objectGuid;
		}

        /// <summary>
        /// This method is only needed for performance reasons.
        /// </summary>
        internal Guid AddObject(
                           int nProjectHandle, 
                           ParentInfo     parentInfo,
                           Guid      objectGuid, 
                           IObject   obj, 
                           string    stName,
			               int       nIndex,
                           IPastedObject pastedObject)
        {
            AddObjectAction action = new AddObjectAction(this, 
                                                         nProjectHandle, 
                                                         parentInfo, 
                                                         objectGuid, 
                                                         obj, 
                                                         stName,
                                                         nIndex,
                                                         false,
                                                         pastedObject);
            PerformUndoAction(nProjectHandle, action);
            if (action.MergeTarget != Guid.Empty)
                objectGuid = action.MergeTarget;
            return objectGuid;
        }

		/// <summary>
		/// Adds the given object into the given project and returns its GUID.
		/// NO CHECKS AT ALL for the given object, e. g. necessary NamespaceGuids or async compile are gone.
		/// Use with care!!
		/// </summary>
		/// <param name="nProjectHandle">
		/// Project handle to receive object.
		/// </param>
		/// <param name="parentObjectGuid">
		/// Parent GUID of the object or <c>System.Guid.Empty</c>.
		/// </param>
		/// <param name="objectGuid">
		/// Object GUID of the new object or <c>System.Guid.Empty</c> to create a new GUID.
		/// </param>
		/// <param name="obj">
		/// Added object.
		/// </param>
		/// <param name="stName">
		/// Name of the object.
		/// </param>
		/// <param name="nIndex">
		/// Index for add operation
		/// </param>
		/// <returns>
		/// Object GUID of the new object or <c>Guid.Empty</c> if an existing object was melted.
		/// </returns>
		public Guid AddObjectUnchecked(int nProjectHandle, Guid parentObjectGuid, Guid objectGuid, IObject obj, string stName, int nIndex)
		{
			ParentInfo parentInfo = new ParentInfo(parentObjectGuid);
			AddObjectAction action = new AddObjectAction(this, nProjectHandle, parentInfo, objectGuid, obj, stName, nIndex, true, null);
			PerformUndoAction(nProjectHandle, action);
			if (action.MergeTarget != Guid.Empty)
				objectGuid = action.MergeTarget;
			return objectGuid;
		}

        internal Guid AddObjectUnchecked(
                           int          projectHandle,
                           ParentInfo   parentInfo,
                           Guid         objectGuid,
                           IObject      obj,
                           string       name,
                           int          index)
        {
			AddObjectAction action = new AddObjectAction(this, projectHandle, parentInfo, objectGuid, obj, name, index, true, null);
			PerformUndoAction(projectHandle, action);
			if (action.MergeTarget != Guid.Empty)
				objectGuid = action.MergeTarget;
			return objectGuid;
        }

        /// <summary>
        /// The whole batch runs as one action in one compound step.
        /// </summary>
        internal void AddMultipleObjects<TMultipleAdditionData>(int nProjectHandle, ICollection<TMultipleAdditionData> data)
            where TMultipleAdditionData : IMultipleAdditionData
        {
            AddMultipleObjectsAction<TMultipleAdditionData> action = new AddMultipleObjectsAction<TMultipleAdditionData>(this, nProjectHandle, data);
			PerformUndoAction(nProjectHandle, action);
        }

        internal Guid DoAddObject(int nProjectHandle, ParentInfo parentInfo, Guid newObjectGuid, IObject obj, string stName,
			int nIndex, bool bNoChecks, IObjectProperty[] properties, IPastedObject pastedObject, out Guid mergeTarget, out IObject mergeTargetOriginal)
		{
			if (parentInfo == null)
			{
				throw new System.ArgumentNullException("parentInfo");
			}
			
			Project proj = GetProject(nProjectHandle);
			Debug.Assert(proj != null);

			if (obj is IOrderedSubObjects2)//IOrderedSubObjects2 does not use children-methods from IOrderedSubObjects
			{
				(obj as IOrderedSubObjects2).ClearChildren();
			}

			// ClearChildren ran before this event, so structured views and ObjectAdding handlers
			// see the object with an empty child list.
			ObjectAddingEventArgs2 e = new ObjectAddingEventArgs2(nProjectHandle, parentInfo.ObjectGuid, obj, stName, nIndex, pastedObject);
			OnObjectAdding(e, parentInfo);
			// bNoChecks lets the add go ahead even when a view or handler set Exception. It is
			// also passed to Project.AddObject.
			if (e.Exception != null && !bNoChecks)
				throw e.Exception;

			Guid result = proj.AddObject( parentInfo.ObjectGuid,
                                          newObjectGuid,
                                          obj,
                                          stName,
                                          nIndex,
                                          bNoChecks,
                                          properties,
                                          out mergeTarget,
                                          out mergeTargetOriginal);

			// ObjectAdded is raised only when the project created a new object. A merge into an
			// existing object or an empty result raises nothing.
			if (!result.Equals(Guid.Empty) && mergeTarget.Equals(Guid.Empty))
			{
				ObjectAddedEventArgs e2 = new ObjectAddedEventArgs(nProjectHandle, result, nIndex, pastedObject);
				OnObjectAdded(e2);
			}

			return result;
		}

		/// <summary>
		/// Same steps as DoAddObject but without raising ObjectAdded. The caller raises it
		/// afterwards through DoAddObjectHandleChildAttition and DoAddObjectCallOnObjectAdded.
		/// </summary>
		internal Guid DoAddObjectWithoutOnObjectAdded(int nProjectHandle, ParentInfo parentInfo, Guid newObjectGuid, IObject obj, string stName,
			int nIndex, bool bNoChecks, IObjectProperty[] properties, IPastedObject pastedObject, out Guid mergeTarget, out IObject mergeTargetOriginal)
		{
			if (parentInfo == null)
			{
				throw new System.ArgumentNullException("parentInfo");
			}
			Project proj = GetProject(nProjectHandle);
			Debug.Assert(proj != null);

			if (obj is IOrderedSubObjects2)//IOrderedSubObjects2 does not use children-methods from IOrderedSubObjects
			{
				(obj as IOrderedSubObjects2).ClearChildren();
			}

			ObjectAddingEventArgs2 e = new ObjectAddingEventArgs2(nProjectHandle, parentInfo.ObjectGuid, obj, stName, nIndex, pastedObject);
			OnObjectAdding(e, parentInfo);
			if (e.Exception != null && !bNoChecks)
				throw e.Exception;

			Guid result = proj.AddObject( parentInfo.ObjectGuid,
                                          newObjectGuid,
                                          obj,
                                          stName,
                                          nIndex,
                                          bNoChecks,
                                          properties,
                                          out mergeTarget,
                                          out mergeTargetOriginal);

			return result;
		}

		/// <summary>
		/// This methode apart from ObjectAdded-event raisior is part of addObject-transaction, not part of undo mechanism API Level of C3!
		/// </summary>
		internal ObjectAddedEventArgs DoAddObjectHandleChildAttition(int nProjectHandle,  
            int nIndex, IPastedObject pastedObject, Guid mergeTarget, Guid objectGuid,out int nEventIndex)
		{
			// First half of ObjectAdded for callers of DoAddObjectWithoutOnObjectAdded. It inserts
			// the object into its parent's child list and reserves the event number. When nothing
			// new was created or the add merged, it does nothing and returns null with index -1,
			// and the second half must not be called with that null.
			if (!objectGuid.Equals(Guid.Empty) && mergeTarget.Equals(Guid.Empty))
			{
				ObjectAddedEventArgs e2 = new ObjectAddedEventArgs(nProjectHandle, objectGuid, nIndex, pastedObject);
				nEventIndex = OnObjectAddedHandleChildAddition(e2);
				return e2;
			}
			else
			{
				nEventIndex = -1;
				return null;
			}
		}
		/// <summary>
		/// ObjectAdded-event raisior is part of addObject-transaction, not part of undo mechanism API Level of C3
		/// </summary>
		internal void DoAddObjectCallOnObjectAdded( ObjectAddedEventArgs e,int nEventIndex)
		{
			// nEventIndex must be the number returned by DoAddObjectHandleChildAttition for these
			// same args, so ProjectStructure sees the add under its reserved number.
			OnObjectAddedRaiseEvents(e,nEventIndex);
		}

		/// <summary>
		/// Imports an object from the given stream.
		/// </summary>
		/// <param name="metaObjectStream">
		/// The <c>Stream</c> used to retrieve object information.
		/// </param>
		/// <param name="objectStream">
		/// The <c>Stream</c> used to retrieve object information.
		/// </param>
		/// <param name="archiveReaderGuid">
		/// GUID of the archive reader to use.
		/// </param>
		/// <param name="parentObjectGuid">
		/// Unique ID of an object (or System.Guid.Empty) from which on should be searched.
		/// </param>
		/// <param name="objectGuid">
		/// Unique ID of a new created object.
		/// </param>
		/// <param name="obj">
		/// The <c>IObject</c> which should be populated by archive reader.
		/// </param>
		/// <param name="stName">
		/// The new created object should get this name.
		/// </param>
		public void ImportObject(Stream metaObjectStream, Stream objectStream, Guid archiveReaderGuid, out Guid parentObjectGuid, out Guid objectGuid, out IObject obj, out string stName, out IObjectProperty[] properties)
		{
			if (metaObjectStream == null)
			{
				throw new ArgumentNullException("metaObjectStream");
			}
			if (objectStream == null)
			{
				throw new ArgumentNullException("objectStream");
			}

			IArchiveReader xar;
			try
			{
				// Create the reader
				xar = (IArchiveReader)ComponentManager.Singleton.CreateInstance(archiveReaderGuid);
				Debug.Assert(xar != null);

				// Initialize the reader
				xar.Initialize(objectStream);

				//Create the object
				obj = (IObject)xar.Load();
                // This method closes the object stream only after a successful load.
                objectStream.Close();
			}
			catch (Exception exc)
			{
				// A failed object read does not abort the import. The object becomes an
				// UnknownObject holding the exception, and the meta data is still read, so name,
				// GUIDs and properties stay available.
				obj = new UnknownObject(exc);
			}

			// The meta data gets its own reader of the same kind. Failures here are not caught and
			// reach the caller.
			IArchiveReader metaObjectArchiveReader = (IArchiveReader)ComponentManager.Singleton.CreateInstance(archiveReaderGuid);
			Debug.Assert(metaObjectArchiveReader != null);
			metaObjectArchiveReader.Initialize(metaObjectStream);
			MetaObject metaObject = new MetaObject();
			metaObjectArchiveReader.Fill((IArchivable)metaObject);
			metaObjectStream.Close();


			parentObjectGuid		= metaObject.ParentObjectGuid;
			objectGuid				= metaObject.ObjectGuid;
			stName					= metaObject.Name;
			properties				= metaObject.Properties;
		}

		public void ImportObject(Stream stream, Guid archiveReaderGuid, out Guid parentObjectGuid, out Guid objectGuid, out IObject obj, out string stName, out IObjectProperty[] properties, out Profile profile, out string stProfileName)
		{
			if (stream == null)
			{
				throw new ArgumentNullException("stream");
			}

			// Create the reader
			IArchiveReader metaObjectArchiveReader = (IArchiveReader)ComponentManager.Singleton.CreateInstance(archiveReaderGuid);
			Debug.Assert(metaObjectArchiveReader != null);

			// Initialize the reader
			metaObjectArchiveReader.Initialize(stream);

			// The cast throws InvalidCastException when the archive holds anything other than a
			// VersionedExportObject.
			VersionedExportObject versionedObject = (VersionedExportObject)metaObjectArchiveReader.Load();
			stream.Close();

			parentObjectGuid		= versionedObject.MetaObject.ParentObjectGuid;
			objectGuid				= versionedObject.MetaObject.ObjectGuid;
			obj						= versionedObject.Object;
			stName					= versionedObject.MetaObject.Name;
			properties				= versionedObject.MetaObject.Properties;
			profile					= versionedObject.Profile.Profile;
			stProfileName			= versionedObject.Profile.Name;
		}

		public void ImportObject(byte[] metaObjectData, byte[] objectData, out Guid parentObjectGuid, out Guid objectGuid, out IObject obj, out string stName, out IObjectProperty[] properties)
		{
			if (metaObjectData == null)
			{
				throw new ArgumentNullException("metaObjectData");
			}
			if (objectData == null)
			{
				throw new ArgumentNullException("objectData");
			}

			using (ChunkedMemoryStream objectStream = new ChunkedMemoryStream(objectData))
			{
				using (ChunkedMemoryStream metaObjectStream = new ChunkedMemoryStream(metaObjectData))
				{
					// The reader is chosen from the object data alone, and the meta data is read
					// with the same reader, so both arrays are expected in one format.
					bool bIsXml = Common.CheckStreamForXml(objectStream);
					// Rewound after the format check so the archive reader starts at the first
					// byte.
					objectStream.Position = 0;
					ImportObject(metaObjectStream, objectStream, bIsXml ? Common.GUID_XMLARCHIVEREADER : Common.GUID_BINARYARCHIVEREADER, out parentObjectGuid, out objectGuid, out obj, out stName, out properties);
				}
			}
		}

		/// <summary>
		/// Exports the given object.
		/// </summary>
		/// <param name="nProjectHandle">
		/// Project handle to retrieve object from.
		/// </param>
		/// <param name="objectGuid">
		/// GUID of the object.
		/// </param>
		/// <param name="metaObjectStream">
		/// The <c>IStream</c> used for storing meta information.
		/// </param>
		/// <param name="objectStream">
		/// The <c>IStream</c> used for storing object information.
		/// </param>
		/// <param name="archiveWriterGuid">
		/// GUID of the archive writer to use.
		/// </param>
		public void ExportObject(int nProjectHandle, Guid objectGuid, Stream metaObjectStream, Stream objectStream, Guid archiveWriterGuid)
		{
			// ObjectExporting handlers veto by setting Exception. ObjectExported follows only
			// after the project wrote the object. The other ExportObject overloads keep the same
			// order.
			ObjectCancelEventArgs exportingEvent = new ObjectCancelEventArgs(nProjectHandle, objectGuid, -1);
			RaiseObjectExporting(this, exportingEvent);
			if (exportingEvent.Exception != null)
				throw exportingEvent.Exception;

			Project proj = GetProject(nProjectHandle);
			Debug.Assert(proj != null);
			proj.ExportObject(objectGuid, metaObjectStream, objectStream, archiveWriterGuid);

			RaiseObjectExported(this, new ObjectEventArgs(nProjectHandle,objectGuid,-1));
		}

		public void ExportObject(int nProjectHandle, Guid objectGuid, Stream stream, Guid archiveWriterGuid, Profile profile, string stProfileName, IArchiveReporter reporter)
		{
			ObjectCancelEventArgs exportingEvent = new ObjectCancelEventArgs(nProjectHandle, objectGuid, -1);
			RaiseObjectExporting(this, exportingEvent);
			if (exportingEvent.Exception != null)
				throw exportingEvent.Exception;

			Project proj = GetProject(nProjectHandle);
			Debug.Assert(proj != null);
			proj.ExportObject(objectGuid, stream, archiveWriterGuid, profile, stProfileName, reporter);

			RaiseObjectExported(this, new ObjectEventArgs(nProjectHandle,objectGuid,-1));
		}

		public void ExportObject(int nProjectHandle, Guid objectGuid, out byte[] metaObjectData, out byte[] objectData)
		{
			ObjectCancelEventArgs exportingEvent = new ObjectCancelEventArgs(nProjectHandle, objectGuid, -1);
			RaiseObjectExporting(this, exportingEvent);
			if (exportingEvent.Exception != null)
				throw exportingEvent.Exception;

			Project proj = GetProject(nProjectHandle);
			Debug.Assert(proj != null);
			proj.ExportObject(objectGuid, out metaObjectData, out objectData);

			RaiseObjectExported(this, new ObjectEventArgs(nProjectHandle,objectGuid,-1));
		}

		/// <summary>
		/// Gets the object factory manager.
		/// </summary>
		/// <value>
		/// The object factory manager.
		/// </value>
		public IObjectFactoryManager ObjectFactoryManager
		{
			get
			{
				// Created on first access and kept for the lifetime of this manager. The other
				// factory getters below follow the same pattern.
				if (_objectFactoryMgr == null)
				{
					_objectFactoryMgr = new ObjectFactoryManager();
				}
				Debug.Assert(_objectFactoryMgr != null);
				return _objectFactoryMgr;
			}
		}

		/// <summary>
		/// Gets the project converter factory manager.
		/// </summary>
		/// <value>
		/// The project converter factory manager.
		/// </value>
		public IProjectConverterFactoryManager ProjectConverterFactoryManager
		{
			get
			{
				if (_projectConverterFactoryMgr == null)
				{
					_projectConverterFactoryMgr = new ProjectConverterFactoryManager();
				}
				Debug.Assert(_projectConverterFactoryMgr != null);
				return _projectConverterFactoryMgr;
			}
		}

        public IObjectRelationshipChecker ObjectRelationshipChecker
        {
            get 
            {
                if (_objectRelationshipChecker == null)
                {
                    _objectRelationshipChecker = new ObjectRelationshipChecker();
                }
                return _objectRelationshipChecker;
            }
        }

        /// <summary>
        /// Reads a meta object from the given project with the given object GUID.
        /// </summary>
        /// <param name="nProjectHandle">
        /// Project handle.
        /// </param>
        /// <param name="objectGuid">
        /// Object GUID.
        /// </param>
        /// <returns>
        /// The matching meta object.
        /// </returns>
        public IMetaObject GetObjectToRead(int nProjectHandle, Guid objectGuid)
		{
			Project proj = GetProject(nProjectHandle);
			Debug.Assert(proj != null);

			return proj.GetObjectToRead(objectGuid);
		}

		/// <summary>
		/// Reads a meta object from the given project with the given index.
		/// </summary>
		/// <param name="nProjectHandle">
		/// Project handle.
		/// </param>
		/// <param name="nIndex">
		/// Index.
		/// </param>
		/// <returns>
		/// The matching meta object.
		/// </returns>
		public IMetaObject GetObjectToRead(int nProjectHandle, int nIndex)
		{
			Project proj = GetProject(nProjectHandle);
			Debug.Assert(proj != null);

			return proj.GetObjectToRead(nIndex);
		}

		/// <summary>
		/// Closes the project with the given handle.
		/// </summary>
		/// <param name="nProjectHandle">
		/// The project handle to close.
		/// </param>
		public void CloseProject( int nProjectHandle )
		{
			Project proj = GetProject( nProjectHandle );
			Debug.Assert( proj != null );

			ProjectClosingEventArgs e = new ProjectClosingEventArgs( nProjectHandle );
			// A ProjectClosing handler cancels by setting Exception. The project then stays open
			// and registered.
			OnProjectClosing( e );
			if (e.Exception != null)
				throw e.Exception;

			proj.Close();
			// Removed only after Close returns. ProjectClosed handlers can no longer resolve the
			// handle, so GetProject throws for them.
			_projects.Remove( nProjectHandle );

			ProjectClosedEventArgs e2 = new ProjectClosedEventArgs( nProjectHandle );
			OnProjectClosed( e2 );
		}

		/// <summary>
		/// Creates a new project.
		/// </summary>
		/// <param name="stWorkingFolder">The new project's working folder</param>
		/// <returns>
		/// Handle of the new project.
		/// </returns>
		public int CreateProject(string stWorkingFolder)
		{
			// Uses the component manager's active profile as the storage profile.
			return CreateProject(stWorkingFolder, ComponentManager.Singleton.ActiveProfileName, ComponentManager.Singleton.ActiveProfile);
		}

        public int CreateProject(string stWorkingFolder, string stStorageProfileName, Profile storageProfile)
        {
            if (stStorageProfileName == null)
                throw new ArgumentNullException("stStorageProfileName");
            if (storageProfile == null)
                throw new ArgumentNullException("storageProfile");
             
			ProjectCreatingEventArgs e = new ProjectCreatingEventArgs( stWorkingFolder );
			OnProjectCreating( e );
			if (e.Exception != null)
				throw e.Exception;

			// The counter advances before the constructor runs, so a failed construction still
			// uses up a handle.
			Project proj = new Project( _nNextProjectHandle++, stWorkingFolder, true, new ProfileInformation(stStorageProfileName,storageProfile) );
			_projects[proj.Handle] = proj;

			// The project is registered before ProjectCreated, so handlers can already call back
			// with its handle.
			ProjectCreatedEventArgs e2 = new ProjectCreatedEventArgs( proj.Handle, proj.WorkingFolder );
			OnProjectCreated( e2 );

			return proj.Handle;
        }

		/// <summary>
		/// Creates a new project from the given project source.
		/// </summary>
		/// <param name="stWorkingFolder">The new project's working folder</param>
		/// <param name="projectSource">
		/// Source to read project content from.
		/// </param>
		/// <returns>
		/// Handle of the loaded project.
		/// </returns>
        public int CreateProject(string stWorkingFolder, string stStorageProfileName, Profile storageProfile, IProjectSource projectSource)
		{
            if (stStorageProfileName == null)
                throw new ArgumentNullException("stStorageProfileName");
            if (storageProfile == null)
                throw new ArgumentNullException("storageProfile");

            // With DeferProjectLoadedEvent, the creation is reported as a load: ProjectLoading and
            // ProjectLoaded with Stream.Null and an empty stream name, instead of ProjectCreating
            // and ProjectCreated.
            if (projectSource.Flags.HasFlag(ProjectSourceFlags.DeferProjectLoadedEvent))
            {
                ProjectLoadingEventArgs e2 = new ProjectLoadingEventArgs(Stream.Null, String.Empty, stWorkingFolder);
                OnProjectLoading( e2 );
                if (e2.Exception != null)
                    throw e2.Exception;
            }
            else
            {
                ProjectCreatingEventArgs e = new ProjectCreatingEventArgs( stWorkingFolder );
                OnProjectCreating( e );
                if (e.Exception != null)
                    throw e.Exception;
            }

            Project proj = new Project( _nNextProjectHandle++, stWorkingFolder, true, new ProfileInformation(stStorageProfileName,storageProfile), projectSource );
            // Registered before LoadFromProjectSource, so code that resolves this handle while the
            // source is read finds the project.
            _projects[proj.Handle] = proj;

            proj.LoadFromProjectSource();

            if (projectSource.Flags.HasFlag(ProjectSourceFlags.DeferProjectLoadedEvent))
            {
                ProjectLoadedEventArgs e2 = new ProjectLoadedEventArgs(proj.Handle, Stream.Null, String.Empty, proj.WorkingFolder);
                OnProjectLoaded(e2);
            }
            else
            {
                ProjectCreatedEventArgs e2 = new ProjectCreatedEventArgs( proj.Handle, proj.WorkingFolder );
                OnProjectCreated( e2 );
            }

			return proj.Handle;
		}

		/// <summary>
		/// Gets the given project's meta object stub at the given index.
		/// </summary>
		/// <param name="nProjectHandle">
		/// Project handle.
		/// </param>
		/// <param name="nIndex">
		/// Index.
		/// </param>
		/// <returns>
		/// Matching meta object stub.
		/// </returns>
		public IMetaObjectStub GetMetaObjectStub(int nProjectHandle, int nIndex)
		{
			Project proj = GetProject(nProjectHandle);
			Debug.Assert(proj != null);

			return proj.GetMetaObjectStub(nIndex);
		}

		/// <summary>
		/// Gets the content of an auxiliary file entry with the given name.
		/// </summary>
		/// <param name="nProjectHandle">
		/// Project handle to get .
		/// </param>
		/// <param name="stName">
		/// Auxiliary file entry name.
		/// </param>
		/// <param name="writableStream">
		/// A writable stream to receive the content of an auxiliary file entry with the given name.
		/// </param>
		public void GetAuxiliaryFileEntry(int nProjectHandle, string stName, Stream writableStream)
		{
			Project proj = GetProject(nProjectHandle);
			Debug.Assert(proj != null);

			proj.GetAuxiliaryFileEntry(stName, writableStream);
		}

		/// <summary>
		/// Sets the content of an auxiliary file entry with the given name.
		/// </summary>
		/// <param name="nProjectHandle">
		/// Project handle to get .
		/// </param>
		/// <param name="stName">
		/// Auxiliary file entry name.
		/// </param>
		/// <param name="readableStream">
		/// The readable stream to set the content of an auxiliary file entry with the given name.
		/// </param>
		public void PutAuxiliaryFileEntry(int nProjectHandle, string stName, Stream readableStream)
		{
			Project proj = GetProject(nProjectHandle);
			Debug.Assert(proj != null);

			proj.PutAuxiliaryFileEntry(stName, readableStream);
		}

		/// <summary>
		/// Gets the auxiliary file entries for the given project.
		/// </summary>
		/// <param name="nProjectHandle">
		/// Project handle.
		/// </param>
		/// <returns>
		/// An array of string containing the auxiliary file entries.
		/// </returns>
		public string[] GetAuxiliaryFileEntries(int nProjectHandle)
		{
			Project proj = GetProject(nProjectHandle);
			Debug.Assert(proj != null);

			return proj.GetAuxiliaryFileEntries();
		}

		/// <summary>
		/// Compares the current meta object with an existing meta object.
		/// </summary>
		/// <param name="metaObject">
		/// The current meta object to compare.
		/// </param>
		/// <returns>
		/// <c>true</c> if the object needs to be modified.
		/// </returns>
		public bool IsObjectToModify(IMetaObject metaObject)
		{
			if (metaObject == null)
			{
				throw new ArgumentNullException("metaObject");
			}
			Project proj = GetProject(metaObject.ProjectHandle);
			Debug.Assert(proj != null);

			return proj.IsObjectToModify(metaObject);
		}

		/// <summary>
		/// Gets the object count for the given project.
		/// </summary>
		/// <param name="nProjectHandle">
		/// Project handle.
		/// </param>
		/// <returns>
		/// Object count.
		/// </returns>
		public int GetObjectCount(int nProjectHandle)
		{
			Project proj = GetProject(nProjectHandle);
			Debug.Assert(proj != null);

			return proj.ObjectCount;
		}

		/// <summary>
		/// Loads a project from the given stream.
		/// </summary>
		/// <param name="stream">
		/// Stream to read project content from.
		/// </param>
		/// <param name="stStreamName">
		/// Name of the stream.
		/// </param>
		/// <returns>
		/// Handle of the loaded project.
		/// </returns>
		public int LoadProject(Stream stream, string stStreamName, string stWorkingFolder)
		{
			ProjectLoadingEventArgs e = new ProjectLoadingEventArgs( stream, stStreamName, stWorkingFolder );
			OnProjectLoading( e );
			// A ProjectLoading handler cancels by setting Exception, before any project or handle
			// is created.
			if (e.Exception != null)
				throw e.Exception;

			Project proj = new Project( _nNextProjectHandle++, stWorkingFolder, false );
			try
			{
				proj.Load( stream, stStreamName );
			}
			catch
			{
				// A failed load closes the project and never registers it, so its handle never
				// reaches a caller. The handle counter has still advanced.
				proj.Close();
				throw;
			}
			_projects[proj.Handle] = proj;

			ProjectLoadedEventArgs e2 = new ProjectLoadedEventArgs( proj.Handle, stream, stStreamName, proj.WorkingFolder);
			OnProjectLoaded( e2 );

			return proj.Handle;
		}

		public int ImportProject(IProjectConverter converter, Stream stream, string stStreamName, string stWorkingFolder)
		{
			ProjectLoadingEventArgs e = new ProjectLoadingEventArgs( stream, stStreamName, stWorkingFolder );
			OnProjectLoading( e );
			if (e.Exception != null)
				throw e.Exception;

			Project proj = new Project( _nNextProjectHandle++, stWorkingFolder, false );
			// Registered before conversion so the converter and the begin-conversion handlers can
			// resolve the handle. A full failure removes it again.
			_projects[proj.Handle] = proj;

			Exception exProblem = null;
			try
			{
				RaiseBeginImport(converter, proj.Handle);
				proj.Import(converter, stream, stStreamName);
			}
			catch (ProjectConversionFailedException ex)
			{
				exProblem = ex;
				// A partial conversion keeps the project. The exception is not rethrown, the
				// project stays registered, ProjectLoaded is raised and the handle is returned,
				// and the end-conversion event still receives the exception.
				if (!ex.Partially)
				{
					proj.Close();
					_projects.Remove(proj.Handle);
					throw;
				}
			}
			catch (Exception ex)
			{
				exProblem = ex;
				proj.Close();
				_projects.Remove(proj.Handle);
				throw;
			}
			finally
			{
				// Raised on every path, including when the begin event itself threw, with a null
				// problem only after a complete import.
				RaiseEndImport(converter, proj.Handle, exProblem);
			}

			ProjectLoadedEventArgs e2 = new ProjectLoadedEventArgs( proj.Handle, stream, stStreamName, proj.WorkingFolder);
			OnProjectLoaded( e2 );

			return proj.Handle;
		}

		/// <summary>
		/// Finishes loading project from project source.
		/// </summary>
		/// <param name="nProjectHandle">
		/// Project handle.
		/// </param>
		public void FinishLoadProject(int nProjectHandle)
		{
			Project proj = GetProject(nProjectHandle);
			Debug.Assert(proj != null);

			proj.FinishLoad();
		}

		/// <summary>
		/// Is the loading of the project finished?
		/// </summary>
		/// <param name="nProjectHandle">
		/// Project handle.
		/// </param>
		/// <param name="nObjectsRemaining">
		/// Count of objects to load.
		/// </param>
		/// <returns>
		/// True if the project is loaded.
		/// </returns>
		public bool IsLoadProjectFinished(int nProjectHandle, out int nObjectsRemaining)
		{
			Project proj = GetProject(nProjectHandle);
			Debug.Assert(proj != null);

			return proj.IsLoadFinished(out nObjectsRemaining);
		}

		/// <summary>
		/// Checks, if the given object is loaded.
		/// </summary>
		/// <param name="nProjectHandle">
		/// Project handle.
		/// </param>
		/// <param name="objectGuid">
		/// GUID of the checked object.
		/// </param>
		/// <returns>
		/// True if the object is loaded.
		/// </returns>
		public bool IsObjectLoaded(int nProjectHandle, Guid objectGuid)
		{
			Project project = GetProject(nProjectHandle);
			Debug.Assert(project != null);

			return project.IsObjectLoaded(objectGuid);
		}

		/// <summary>
		/// Gets the undo manager for the given project.
		/// </summary>
		/// <param name="nProjectHandle">
		/// Project handle.
		/// </param>
		/// <returns>
		/// The undo manager instance.
		/// </returns>
		public IUndoManager GetUndoManager(int nProjectHandle)
		{
			Project proj = GetProject(nProjectHandle);
			Debug.Assert(proj != null);

			return proj.UndoManager;
		}

		/// <summary>
		/// Gets a unique object name that doesn't conflict to a sibling object's name.
		/// </summary>
		/// <param name="nProjectHandle">
		/// Project handle.
		/// </param>
		/// <param name="parentObjectGuid">
		/// The project's name space object.
		/// </param>
		/// <param name="stBaseName">
		/// The search base name.
		/// </param>
		/// <param name="conflictingObjectGuid">
		/// GUID of the object that caused the conflict or "<c>System.Guid.Empty</c>".
		/// </param>
		/// <returns>
		/// The first unique string.
		/// </returns>
		public string GetUniqueName(int nProjectHandle, Guid parentObjectGuid, Guid namespaceGuid, string stBaseName, out Guid conflictingObjectGuid)
		{
			Project proj = GetProject(nProjectHandle);
			Debug.Assert( proj != null );

			return proj.GetUniqueName(parentObjectGuid, namespaceGuid, stBaseName, out conflictingObjectGuid);
		}

		/// <summary>
		/// Gets the object's full name with a localized display name.
		/// </summary>
		/// <param name="nProjectHandle">
		/// Project handle.
		/// </param>
		/// <param name="objectGuid">
		/// Object to calculate the fullname for.
		/// </param>
		/// <returns>
		/// Full object name of the given object (ObjectName [ParentName: ParentName])
		/// </returns>
		public string GetFullName(int nProjectHandle, Guid objectGuid)
		{
			Project proj = GetProject(nProjectHandle);
			Debug.Assert( proj != null );

			IMetaObjectStub mos = proj.GetMetaObjectStub(objectGuid);
			Debug.Assert( mos != null );


			// The name is built from the object up to its root. For an object "Var" under "POU"
			// under root "App", the loop yields "POU", then "App: POU", and the result is "Var
			// [App: POU]". A root object returns just its own name.
			string stFullName = GetLocalizedName(mos);
			string stParentName = String.Empty;

			while ( mos.ParentObjectGuid != Guid.Empty )
			{
				mos = proj.GetMetaObjectStub( mos.ParentObjectGuid );
				Debug.Assert( mos != null);

				if ( stParentName.Length == 0 )
				{
					stParentName = GetLocalizedName(mos);
				}
				else
				{
					stParentName = String.Format( "{0}: {1}", GetLocalizedName(mos), stParentName );
				}
			}

			if ( stParentName.Length > 0 )
			{
				return String.Format( "{0} [{1}]", stFullName, stParentName );
			}

			return stFullName;
		}

		private string GetLocalizedName(IMetaObjectStub mos)
		{
			Debug.Assert(mos != null);

			// The loaded check means an object that is not loaded falls back to its stored name,
			// without GetObjectToRead being called for it.
			if ( typeof( IHasLocalizedDisplayName ).IsAssignableFrom( mos.ObjectType ) && IsObjectLoaded( mos.ProjectHandle, mos.ObjectGuid ) )
			{
				IMetaObject mo = GetObjectToRead( mos.ProjectHandle, mos.ObjectGuid );
				Debug.Assert( mo != null );

				return ((IHasLocalizedDisplayName)mo.Object).LocalizedDisplayName;
			}
			return mos.Name;
		}

		/// <summary>
		/// Gets the object's full name in dotted notation.
		/// </summary>
		/// <param name="nProjectHandle">
		/// Project handle.
		/// </param>
		/// <param name="objectGuid">
		/// Object to calculate the fullname for.
		/// </param>
		/// <returns>
		/// Full object name of the given object in dotted notation (ObjectName.ParentObjectName)
		/// </returns>
		public string GetDottedFullName(int nProjectHandle, Guid objectGuid)
		{
			Project proj = GetProject(nProjectHandle);
			Debug.Assert( proj != null );

			IMetaObjectStub mos = proj.GetMetaObjectStub(objectGuid);
			Debug.Assert( mos != null );

			string stFullName = mos.Name;
			
			while ( mos.ParentObjectGuid != Guid.Empty )
			{
				mos = proj.GetMetaObjectStub( mos.ParentObjectGuid );
				Debug.Assert( mos != null);

				// Each step prepends the parent, so "Var" under "POU" under "App" becomes
				// "App.POU.Var". Stub names are used, never localized ones.
				stFullName = String.Format( "{0}.{1}", mos.Name, stFullName );
			}

			return stFullName;
		}

		/// <summary>
		/// Removes the given object from the given project.
		/// </summary>
		/// <param name="nProjectHandle">
		/// Project handle.
		/// </param>
		/// <param name="objectGuid">
		/// Object GUID.
		/// </param>
		public void RemoveObject(int nProjectHandle, Guid objectGuid)
		{
            _RemoveObject( nProjectHandle, objectGuid, true);
		}

        /// <summary>
        /// Same as RemoveObject, but passes false as checkParentRelationships to the removal
        /// action.
        /// </summary>
        public void RemoveObjectWithoutParentCheck(int nProjectHandle, Guid objectGuid)
        {
            _RemoveObject(nProjectHandle, objectGuid, false);
        }

        private void _RemoveObject(int projectHandle, Guid objectGuid, bool checkParentRelationships)
        {
			// The fast path needs an engine implementing IEngine3 whose OEM customization holds
			// the ObjectManager/FastRemoveNoUndo entry set to true. A missing entry or false
			// selects RemoveObjectAction. Either action still runs through PerformUndoAction.
			bool useFastRemove = SystemInstances.Engine is Core.IEngine3 && (
                (SystemInstances.Engine as Core.IEngine3).OEMCustomization.HasValue("ObjectManager", "FastRemoveNoUndo")) && 
                ((SystemInstances.Engine as Core.IEngine3).OEMCustomization.GetBoolValue("ObjectManager", "FastRemoveNoUndo"));

            IUndoableAction action;
            if (useFastRemove)
			{
				action = new FastRemoveObjectAction(this, projectHandle, objectGuid, checkParentRelationships);
			}
			else
			{
              	action = new RemoveObjectAction(this, projectHandle, objectGuid, checkParentRelationships);
			}
			PerformUndoAction(projectHandle, action);
        }

        internal void RemoveSVNode(ISVNode node)
        {
            if (node == null)
                throw new ArgumentNullException("node");

            var action = new RemoveSVNodeAction(this, node);
            // The node's own project handle selects the undo manager.
            PerformUndoAction(node.ProjectHandle, action);
        }

        /// <summary>
        /// Removes one object. The root handle and GUID name the object the overall removal started
        /// from and are passed into the Removing2 and Removed args. Both removing events are raised
        /// before the project is touched.
        /// </summary>
        internal void DoRemoveObject(int nRootProjectHandle, Guid rootObjectGuid, int nProjectHandle, Guid objectGuid, bool bCheck, bool bSimulate)
		{
			Project proj = GetProject(nProjectHandle);
			Debug.Assert(proj != null);

			ObjectCancelEventArgs e = new ObjectCancelEventArgs(nProjectHandle, objectGuid, -1);
			OnObjectRemoving(e);
			// With bCheck false, an Exception set by either removing event is ignored and the
			// removal proceeds. The same flag is passed to Project.RemoveObject.
			if (e.Exception != null && bCheck)
                throw e.Exception;

			ObjectRemovingEventArgs e2 = new ObjectRemovingEventArgs(nRootProjectHandle, rootObjectGuid, nProjectHandle, objectGuid);
			OnObjectRemoving2(e2);
			if (e2.Exception != null && bCheck)
                throw e2.Exception;

			// Fetch meta object before removing it
			IMetaObject metaObject = GetObjectToRead(nProjectHandle, objectGuid);
			Debug.Assert(metaObject != null);

			proj.RemoveObject(objectGuid, bCheck, bSimulate);

			// A simulated removal raises both removing events but no ObjectRemoved, so parent
			// child lists and ProjectStructure's removed handling are left alone.
			if (!bSimulate)
			{
				ObjectRemovedEventArgs2 e3 = new ObjectRemovedEventArgs2(nRootProjectHandle, rootObjectGuid, metaObject);
				OnObjectRemoved(e3);
			}
		}
		internal void RaiseObjectRemoving (ObjectCancelEventArgs e)
		{
			OnObjectRemoving(e);
			// Unlike OnObjectRemoving, this throws a handler's Exception straight away.
			if (e.Exception != null)
				throw e.Exception;
		}

		/// <summary>
		/// Renames an object.
		/// </summary>
		/// <param name="nProjectHandle">
		/// Project handle.
		/// </param>
		/// <param name="objectGuid">
		/// Object GUID.
		/// </param>
		/// <param name="stNewName">
		/// New name.
		/// </param>
		public void RenameObject(int nProjectHandle, Guid objectGuid, string stNewName)
		{
			RenameObjectAction action = new RenameObjectAction(this, nProjectHandle, objectGuid, stNewName);
			PerformUndoAction(nProjectHandle, action);
		}

		internal void DoRenameObject(int nProjectHandle, Guid objectGuid, string stNewName)
		{
			Project proj = GetProject(nProjectHandle);
			Debug.Assert(proj != null);

			IMetaObjectStub metaObjectStub = proj.GetMetaObjectStub(objectGuid);
			Debug.Assert(metaObjectStub != null);

			string stOldName = metaObjectStub.Name;

			// The old name is read before the rename so both Renaming and Renamed report it.
			ObjectRenamingEventArgs e = new ObjectRenamingEventArgs(nProjectHandle, objectGuid, stOldName, stNewName);
			OnObjectRenaming(e);
			if (e.Exception != null)
				throw e.Exception;

			proj.RenameObject(objectGuid, stNewName);

			ObjectRenamedEventArgs e2 = new ObjectRenamedEventArgs(nProjectHandle, objectGuid, stOldName, stNewName);
			OnObjectRenamed(e2);
		}

		/// <summary>
		/// Merges the given object.
		/// </summary>
		/// <param name="merger">
		/// Object merger to merge the given object information into an object.
		/// </param>
		/// <param name="sourceObject">
		/// Object ceontaining the merge information.
		/// </param>
		/// <param name="nTargetProjectHandle">
		/// Project handle to merge the object info.
		/// </param>
		/// <param name="targetObjectGuid">
		/// GUID of the object to be merged.
		/// </param>
		public void MergeObject(IObjectMerger merger, IObject sourceObject, int nTargetProjectHandle, Guid targetObjectGuid)
		{
			MergeObjectAction action = new MergeObjectAction(
				this,
				merger,
				sourceObject,
				nTargetProjectHandle,
				targetObjectGuid);
			// Recorded on the target project's undo manager.
			PerformUndoAction(nTargetProjectHandle, action );
		}

		/// <summary>
		/// Sets the object and sets the current time as timestamp for the project.
		/// </summary>
		/// <param name="metaObject">
		/// New object to set
		/// </param>
		/// <param name="bCommit">
		/// True if the changes should be accepted, otherwise false.
		/// </param>
		/// <param name="editor">
		/// The editor that was passed to the ObjectSet events and used to catch these broadcasts and to find out the originator of the action.
		/// It is wise not to use it as out-of-band data source for the legacy event as well because it will become null. 
		/// </param>
		public void SetObject(IMetaObject metaObject, bool bCommit, object editor)
		{
			SetObjectAndTweakTimestamp(metaObject, bCommit, -1, editor);
		}
		
		public void SetObjectAndTweakTimestamp(IMetaObject metaObject, bool bCommit, long nNewTimestamp, object editor)
		{
			if (metaObject == null)
			{
				throw new ArgumentNullException("metaObject");
			}
			Project proj = GetProject(metaObject.ProjectHandle);
			Debug.Assert(proj != null);

			// While modification recording is on, the change is staged through PrepareSetObject
			// and, on commit, applied as an undoable SetObjectAction. Otherwise DoSetObject
			// applies it directly and no undo action is created here.
			if (proj.ObjectModificationRecording)
			{
				proj.PrepareSetObject(metaObject);
				// In recording mode, a call with bCommit false only runs PrepareSetObject.
				if (bCommit)
				{
					SetObjectAction action = new SetObjectAction(
						this,
						metaObject.ProjectHandle,
						metaObject.ObjectGuid,
						metaObject.Object,
						proj.UndoSetObjectNotificationHandler);
					PerformUndoAction(metaObject.ProjectHandle, action);
				}
			}
			else
			{
				DoSetObject(metaObject, bCommit, nNewTimestamp, editor);
			}
		}
		
		internal void DoSetObject(IMetaObject metaObject, bool bCommit, long nNewTimestamp, object editor)
		{
			if (metaObject == null)
			{
				throw new ArgumentNullException("metaObject");
			}
			Project proj = GetProject(metaObject.ProjectHandle);
			Debug.Assert(proj != null);
			
			bool bLosingDataWarningRaised;
			proj.SetObject(metaObject, bCommit, nNewTimestamp, out bLosingDataWarningRaised);

			// The check avoids building event args when nobody listens. OnObjectSet checks again.
			if (_ehObjectSet != null)
				OnObjectSet(new ObjectSetEventArgs(metaObject, bCommit, nNewTimestamp, bLosingDataWarningRaised, editor));
			// ObjectModified follows only a commit that did not trigger a loss-of-data warning.
			// With a warning, every open editor is reloaded instead, whether committed or not.
			if (bCommit && !bLosingDataWarningRaised)
			{
				ObjectModifiedEventArgs e2 = new ObjectModifiedEventArgs(metaObject.ProjectHandle, metaObject.ObjectGuid, editor);
				OnObjectModified(e2);
			}
			else if (bLosingDataWarningRaised)
			{
				foreach (IEditor editorToReload in SystemInstances.Engine.EditorManager.GetEditors())
				{
					editorToReload.Reload();
				}
			}
		}

		/// <summary>
		/// Raises an ObjectLoaded event.
		/// </summary>
		/// <param name="nProjectHandle">
		/// The project handle.
		/// </param>
		/// <param name="objectGuid">
		/// The object GUID.
		/// </param>
		internal void RaiseObjectLoaded(int nProjectHandle, Guid objectGuid)
		{
			ObjectEventArgs e = new ObjectEventArgs(nProjectHandle, objectGuid, -1);
			OnObjectLoaded(e);
		}

		/// <summary>
		/// Raises an ProjectDirtyChanged event.
		/// </summary>
		/// <param name="nProjectHandle">
		/// The project handle.
		/// </param>
		internal void RaiseProjectDirtyChanged(int nProjectHandle)
		{
			ProjectDirtyChangedEventArgs e = new ProjectDirtyChangedEventArgs(nProjectHandle);
			OnProjectDirtyChanged(e);
		}

		/// <summary>
		/// Raises an ProjectLoadFinished event.
		/// </summary>
		/// <param name="nProjectHandle">
		/// The project handle.
		/// </param>
		internal void RaiseProjectLoadFinished(int nProjectHandle)
		{
			ProjectLoadFinishedEventArgs e = new ProjectLoadFinishedEventArgs(nProjectHandle);
			OnProjectLoadFinished(e);
		}

		/// <summary>
		/// Returns a handler's Exception instead of throwing it, so the caller decides whether to
		/// abort.
		/// </summary>
		internal Exception RaiseObjectPropertyModifying(int nProjectHandle, Guid objectGuid, IObjectProperty oldProperty, IObjectProperty newProperty)
		{
			ObjectPropertyCancelEventArgs e = new ObjectPropertyCancelEventArgs(nProjectHandle, objectGuid, oldProperty, newProperty);
			OnObjectPropertyModifying(e);
			return e.Exception;
		}

		internal void RaiseObjectPropertyModified(int nProjectHandle, Guid objectGuid, IObjectProperty oldProperty, IObjectProperty newProperty)
		{
			ObjectPropertyEventArgs e = new ObjectPropertyEventArgs(nProjectHandle, objectGuid, oldProperty, newProperty);
			OnObjectPropertyModified(e);
		}

		internal string RaisePromptEncryptionPassword(Stream stream, string stStreamName, string stWorkingFolder)
		{
			// Non-interactive providers are asked first, and the prompt event follows only if none
			// answered. Both events share one args object.
			var eProvide = new PromptEncryptionPasswordEventArgs(stream, stStreamName, stWorkingFolder);
			OnProvideEncryptionPassword(eProvide);
			// A provider's Exception makes the method return null without prompting.
			if (eProvide.Exception != null)
				return null;
			if (eProvide.Password != null)
				return eProvide.Password;

			OnPromptEncryptionPassword(eProvide);
			// Null when neither a provider nor the prompt set a password.
			return eProvide.Password;
		}

		private void RaiseBeginImport(IProjectConverter converter, int nProjectHandle)
		{
			// Raise BeginProjectConversion-Event in ProjectConverterFactoryManager
			Debug.Assert(converter != null);
			// Conversion events exist only on the concrete ProjectConverterFactoryManager. The
			// as-cast skips them for any other implementation.
			ProjectConverterFactoryManager projConvFactMgr = this.ProjectConverterFactoryManager as ProjectConverterFactoryManager;
			if (projConvFactMgr != null)
				projConvFactMgr.RaiseBeginProjectConversion(converter, nProjectHandle);
		}

		private void RaiseEndImport(IProjectConverter converter, int nProjectHandle, Exception exProblem)
		{
			// Raise EndProjectConversion-Event in ProjectConverterFactoryManager
			Debug.Assert(converter != null);
			ProjectConverterFactoryManager projConvFactMgr = this.ProjectConverterFactoryManager as ProjectConverterFactoryManager;
			if (projConvFactMgr != null)
				projConvFactMgr.RaiseEndProjectConversion(converter, nProjectHandle, exProblem);
		}

		/// <summary>
		/// Gets the given project's meta object stub.
		/// </summary>
		/// <param name="nProjectHandle">
		/// Project handle.
		/// </param>
		/// <param name="objectGuid">
		/// Object GUID.
		/// </param>
		/// <returns>
		/// Gets the matching meta object stub.
		/// </returns>
		public IMetaObjectStub GetMetaObjectStub(int nProjectHandle, Guid objectGuid)
		{
			Project proj = GetProject(nProjectHandle);
			Debug.Assert(proj != null);

			return proj.GetMetaObjectStub( objectGuid );
		}

		/// <summary>
		/// Gets a meta object with the given project handle and object GUID.
		/// </summary>
		/// <param name="metaObject">
		/// Meta object in its current state.
		/// </param>
		/// <returns>
		/// modifyable meta object.
		/// </returns>
		public IMetaObject GetObjectToModify(IMetaObject metaObject)
		{
			if (metaObject == null)
			{
				throw new ArgumentNullException("metaObject");
			}

			Project proj = GetProject(metaObject.ProjectHandle);
			Debug.Assert(proj != null);

			proj.GetObjectToRead(metaObject.ObjectGuid);

			ObjectCancelEventArgs e = new ObjectCancelEventArgs(metaObject.ProjectHandle, metaObject.ObjectGuid, -1);
			// ProjectStructure and then the subscribers see the request. An Exception set by any
			// of them aborts before a clone exists.
			OnObjectModificationRequested(e);
			if (e.Exception != null)
				throw e.Exception;

			IMetaObject clone = proj.GetObjectToModify(metaObject);
			
			ObjectEventArgs e2 = new ObjectEventArgs(metaObject.ProjectHandle, metaObject.ObjectGuid, -1);
			// Modifying is raised only once the clone exists. The clone is expected back through
			// SetObject, with bCommit false to discard it, as the child-list helpers do.
			OnObjectModifying(e2);

			return clone;
		}

		/// <summary>
		/// Gets a meta object with the given project handle and object GUID.
		/// </summary>
		/// <param name="nProjectHandle">
		/// Project handle.
		/// </param>
		/// <param name="objectGuid">
		/// Object GUID.
		/// </param>
		/// <returns>
		/// modifyable meta object.
		/// </returns>
		public IMetaObject GetObjectToModify(int nProjectHandle, Guid objectGuid)
		{
			Project proj = GetProject(nProjectHandle);
			Debug.Assert(proj != null);

			proj.GetObjectToRead(objectGuid);

			ObjectCancelEventArgs e = new ObjectCancelEventArgs(nProjectHandle, objectGuid, -1);
			OnObjectModificationRequested(e);
			if (e.Exception != null)
				throw e.Exception;

			IMetaObject clone = proj.GetObjectToModify(objectGuid);

			ObjectEventArgs e2 = new ObjectEventArgs(nProjectHandle, objectGuid, -1);
			OnObjectModifying(e2);

			return clone;
		}

		/// <summary>
		/// Gets a meta object with the given project handle and object GUID.
		/// </summary>
		/// <param name="nProjectHandle">
		/// Project handle.
		/// </param>
		/// <param name="nIndex">
		/// Index.
		/// </param>
		/// <returns>
		/// Modifyable meta object.
		/// </returns>
		public IMetaObject GetObjectToModify(int nProjectHandle, int nIndex)
		{
			Project proj = GetProject(nProjectHandle);
			Debug.Assert(proj != null);

			IMetaObjectStub mos = proj.GetMetaObjectStub(nIndex);
			Debug.Assert(mos != null);

			// Resolves the index to a GUID and delegates, so the request and modifying events fire
			// once.
			return GetObjectToModify(mos.ProjectHandle,mos.ObjectGuid);
		}

		/// <summary>
		/// Checks if given auxiliary file entry exists.
		/// </summary>
		/// <param name="nProjectHandle">
		/// Project handle to get .
		/// </param>
		/// <param name="stName">
		/// Auxiliary file entry name.
		/// </param>
		/// <returns>
		/// <c>true</c> if auxiliary file entry exists, otherwise <c>false</c>.
		/// </returns>
		public bool ExistsAuxiliaryFileEntry(int nProjectHandle, string stName)
		{
			Project proj = GetProject(nProjectHandle);
			Debug.Assert(proj != null);

			return proj.ExistsAuxiliaryFileEntry(stName);
		}

		/// <summary>
		/// Saves the given project to the given stream.
		/// </summary>
		/// <param name="nProjectHandle">
		/// Project handle.
		/// </param>
		/// <param name="stream">
		/// Stream to write project content to.
		/// </param>
		public void SaveProject(int nProjectHandle, Stream stream, string stStreamName)
		{
			Project proj = GetProject(nProjectHandle);
			Debug.Assert(proj != null);

			ProjectSavingEventArgs e = new ProjectSavingEventArgs( nProjectHandle, stream, stStreamName, proj.WorkingFolder );
			OnProjectSaving( e );
			if (e.Exception != null)
				throw e.Exception;

			proj.Save(stream, stStreamName);

			ProjectSavedEventArgs e2 = new ProjectSavedEventArgs( nProjectHandle, stream, stStreamName, proj.WorkingFolder );
			OnProjectSaved( e2 );
        }

        public void SaveProject(int nProjectHandle, Stream stream, string stStreamName, Profile profile, string stProfileName, string stWorkingFolder)
        {
			Project proj = GetProject(nProjectHandle);
			Debug.Assert(proj != null);

			ProjectSavingEventArgs2 e = new ProjectSavingEventArgs2( nProjectHandle, stream, stStreamName, proj.WorkingFolder, profile, stProfileName );
			OnProjectSaving( e );
			if (e.Exception != null)
				throw e.Exception;

			// Each save gets a new SaveArchiveReporter over an empty dictionary, so nothing
			// reported in one save carries into the next.
			proj.Save(stream, stStreamName, profile, stProfileName, new SaveArchiveReporter(new LDictionary<Guid, object>()));

            ProjectSavedEventArgs2 e2 = new ProjectSavedEventArgs2( nProjectHandle, stream, stStreamName, proj.WorkingFolder, profile, stProfileName );
			OnProjectSaved( e2 );
		}

		/// <summary>
		/// Gets the working folder of a project
		/// </summary>
		/// <param name="nProjectHandle">
		/// Project handle.
		/// </param>
		/// <returns>
		/// The working folder.
		/// </returns>
		public string GetWorkingFolder(int nProjectHandle)
		{
			Project proj = GetProject(nProjectHandle);
			Debug.Assert(proj != null);

			return proj.WorkingFolder;
		}

		/// <summary>
		/// Returns the DateTime of the last change.
		/// </summary>
		/// <param name="nProjectHandle">
		/// Project handle.
		/// </param>
		/// <returns>
		/// The last change.
		/// </returns>
		public DateTime GetLastChange(int nProjectHandle)
		{
			Project proj = GetProject(nProjectHandle);
			Debug.Assert(proj != null);

			return proj.GetLastChange();
		}

		/// <summary>
		/// Gets the structured view with the given project handle and GUID.
		/// </summary>
		/// <param name="nProjectHandle">
		/// Project handle.
		/// </param>
		/// <param name="structuredViewGuid">
		/// Structured view GUID.
		/// </param>
		/// <returns>
		/// The matching structured view.
		/// </returns>
		public IStructuredView GetStructuredView(int nProjectHandle, Guid structuredViewGuid)
		{
            Project proj = GetProject(nProjectHandle);
			Debug.Assert(proj != null);

			return proj.GetStructuredView(structuredViewGuid);
		}

		/// <summary>
		/// Enables password encryption for the project with the given handle.
		/// </summary>
		/// <param name="nProjectHandle">
		/// Project handle.
		/// </param>
		/// <param name="stPassword">
		/// Password to use for encryption.
		/// </param>
		public void EnableEncryption(int nProjectHandle, string stPassword)
		{
			Project proj = GetProject(nProjectHandle);
			Debug.Assert(proj != null);

			proj.EnableEncryption(stPassword);
		}

		/// <summary>
		/// Disables encryption for the project with the given handle.
		/// </summary>
		/// <param name="nProjectHandle">
		/// Project handle.
		/// </param>
		public void DisableEncryption(int nProjectHandle)
		{
			Project proj = GetProject(nProjectHandle);
			Debug.Assert(proj != null);

			proj.DisableEncryption();
		}

		/// <summary>
		/// Gets the encryption password for a project;
		/// </summary>
		/// <param name="nProjectHandle">
		/// Project handle.
		/// </param>
		/// <returns>
		/// The encryption password.
		/// </returns>
		public string GetEncryptionPassword(int nProjectHandle)
		{
			Project proj = GetProject(nProjectHandle);
			Debug.Assert(proj != null);

			return proj.GetEncryptionPassword();
		}

		#endregion

		#region Helpers

		/// <summary>
		/// Inserts a newly added or moved object into its parent's child list at nIndex. This
		/// happens only when the parent's type implements IOrderedSubObjects. Root objects (empty
		/// parent GUID) are skipped.
		/// </summary>
		protected void AddChildToParentObject(int nProjectHandle, Guid objectGuid, int nIndex)
		{
			IMetaObjectStub sourceMetaObjectStub = GetMetaObjectStub(nProjectHandle, objectGuid);
			if ( sourceMetaObjectStub.ParentObjectGuid != Guid.Empty )
			{
				IMetaObjectStub mos = GetMetaObjectStub(nProjectHandle,sourceMetaObjectStub.ParentObjectGuid);
				if ( typeof ( IOrderedSubObjects ).IsAssignableFrom( mos.ObjectType ) )
				{
					IMetaObject mo = GetObjectToModify(nProjectHandle, sourceMetaObjectStub.ParentObjectGuid);
					try
					{
						IOrderedSubObjects pc = (IOrderedSubObjects)mo.Object;
						pc.AddChild( objectGuid, nIndex );
						SetObject(mo, true, null);
					}
					catch
					{
						// Same rollback rule as in RemoveChildFromParentObject: end the
						// modification without a commit, then rethrow.
						SetObject(mo, false, null);
						throw;
					}
				}
			}
		}

		/// <summary>
		/// Keeps the child list of a parent implementing IOrderedSubObjects in step when an object
		/// leaves it. Parents of other types and root objects (empty parent GUID) are not touched.
		/// </summary>
		protected void RemoveChildFromParentObject(IMetaObject metaObject, Guid parentObjectGuid)
		{
			// Parents that are themselves in the set given to SetObjectsToBeDeleted are skipped,
			// since their own removal is pending. A null set skips nothing.
			if ((_objectsToBeDeleted != null) && (_objectsToBeDeleted.ContainsKey(parentObjectGuid)))
				return;
			if (parentObjectGuid != Guid.Empty)
			{
				IMetaObjectStub parentMos = GetMetaObjectStub(metaObject.ProjectHandle, parentObjectGuid);
				if (typeof(IOrderedSubObjects).IsAssignableFrom(parentMos.ObjectType))
				{
					IMetaObject parentMo = GetObjectToModify(metaObject.ProjectHandle,parentObjectGuid);
					try
					{
						IOrderedSubObjects pc = (IOrderedSubObjects)parentMo.Object;
						pc.RemoveChild(metaObject);
						// Committed through SetObject, so the parent edit takes the same recording
						// and undo path as any other modification and can raise its own
						// ObjectModified.
						SetObject(parentMo, true, null);
					}
					catch
					{
						// bCommit false ends the modification without a commit before the original
						// exception is rethrown, so the parent is not left checked out.
						SetObject(parentMo, false, null);
						throw;
					}
				}
			}
		}

		#endregion

		#region Events

		/// <summary>
		/// Occurrs when a new project is about to be created, e. g. when the
		/// <c>NewProject</c> command is handled.
		/// </summary>
		public event ProjectCreatingEventHandler ProjectCreating
		{
			add { _ehProjectCreating = WeakMulticastDelegate.CombineUnique(_ehProjectCreating, value); }
			remove { _ehProjectCreating = WeakMulticastDelegate.Remove(_ehProjectCreating, value); }
		}

		/// <summary>
		/// Occurrs after a new project has been created, e. g. after the <c>NewProject</c> command has been
		/// handled.
		/// </summary>
		public event ProjectCreatedEventHandler ProjectCreated
		{
			add { _ehProjectCreated = WeakMulticastDelegate.CombineUnique(_ehProjectCreated, value); }
			remove { _ehProjectCreated = WeakMulticastDelegate.Remove(_ehProjectCreated, value); }
		}

		/// <summary>
		/// Occurrs when a new project is about to be loaded, e. g. when the
		/// <c>Project.Open</c> command is handled.
		/// </summary>
		public event ProjectLoadingEventHandler ProjectLoading
		{
			add { _ehProjectLoading = WeakMulticastDelegate.CombineUnique(_ehProjectLoading, value); }
			remove { _ehProjectLoading = WeakMulticastDelegate.Remove(_ehProjectLoading, value); }
		}

		/// <summary>
		/// Occurrs after a new project has been loaded, e. g. after the <c>Project.Open</c> command has been
		/// handled.
		/// </summary>
		public event ProjectLoadedEventHandler ProjectLoaded
		{
			add { _ehProjectLoaded = WeakMulticastDelegate.CombineUnique(_ehProjectLoaded, value); }
			remove { _ehProjectLoaded = WeakMulticastDelegate.Remove(_ehProjectLoaded, value); }
		}

		/// <summary>
		/// Occurrs after a new project has been loaded fromm project source, e. g. after the <c>Project.Open</c> command has been
		/// handled.
		/// </summary>
		public event ProjectLoadFinishedEventHandler ProjectLoadFinished
		{
			add { _ehProjectLoadFinished = WeakMulticastDelegate.CombineUnique(_ehProjectLoadFinished, value); }
			remove { _ehProjectLoadFinished = WeakMulticastDelegate.Remove(_ehProjectLoadFinished, value); }
		}

		/// <summary>
		/// Occurrs when the project is about to be saved, e. g. when the <c>Project.Save</c> command is handled.
		/// </summary>
		public event ProjectSavingEventHandler ProjectSaving
		{
			add { _ehProjectSaving = WeakMulticastDelegate.CombineUnique(_ehProjectSaving, value); }
			remove { _ehProjectSaving = WeakMulticastDelegate.Remove(_ehProjectSaving, value); }
		}

		/// <summary>
		/// Occurrs after the project has been saved, e. g. after the <c>Project.Save</c> command has been
		/// handled.
		/// </summary>
		public event ProjectSavedEventHandler ProjectSaved
		{
			add { _ehProjectSaved = WeakMulticastDelegate.CombineUnique(_ehProjectSaved, value); }
			remove { _ehProjectSaved = WeakMulticastDelegate.Remove(_ehProjectSaved, value); }
		}

		/// <summary>
		/// Occurrs when the project is about to be closed, e. g. when the <c>Project.Close</c> command is handled.
		/// </summary>
		public event ProjectClosingEventHandler ProjectClosing
		{
			add { _ehProjectClosing = WeakMulticastDelegate.CombineUnique(_ehProjectClosing, value); }
			remove { _ehProjectClosing = WeakMulticastDelegate.Remove(_ehProjectClosing, value); }
		}

		/// <summary>
		/// Occurrs after the project has been closed, e. g. after the <c>Project.Close</c> command has been
		/// handled.
		/// </summary>
		public event ProjectClosedEventHandler ProjectClosed
		{
			add { _ehProjectClosed = WeakMulticastDelegate.CombineUnique(_ehProjectClosed, value); }
			remove { _ehProjectClosed = WeakMulticastDelegate.Remove(_ehProjectClosed, value); }
		}

		/// <summary>
		/// Occurrs when a project's dirty flag has changed.
		/// </summary>
		public event ProjectDirtyChangedEventHandler ProjectDirtyChanged
		{
			add { _ehProjectDirtyChanged = WeakMulticastDelegate.CombineUnique( _ehProjectDirtyChanged, value ); }
			remove { _ehProjectDirtyChanged = WeakMulticastDelegate.Remove( _ehProjectDirtyChanged, value ); }
		}

		/// <summary>
		/// Occurs when an object is about to beeing added to a project.
		/// Handlers should define the object type to add
		/// and should throw an exception if the add operation should be aborted.
		/// </summary>
		public event ObjectAddingEventHandler ObjectAdding
		{
			add { _ehObjectAdding = WeakMulticastDelegate.CombineUnique( _ehObjectAdding, value ); }
			remove { _ehObjectAdding = WeakMulticastDelegate.Remove( _ehObjectAdding, value ); }
		}

		/// <summary>
		/// Occurs when an object has been added to a project.
		/// </summary>
		public event ObjectEventHandler ObjectAdded
		{
			add { _ehObjectAdded = WeakMulticastDelegate.CombineUnique( _ehObjectAdded, value ); }
			remove { _ehObjectAdded = WeakMulticastDelegate.Remove( _ehObjectAdded, value ); }
		}

		/// <summary>
		/// Occurs when an object has been loaded to a project.
		/// </summary>
		public event ObjectEventHandler ObjectLoaded
		{
			add { _ehObjectLoaded = WeakMulticastDelegate.CombineUnique( _ehObjectLoaded, value ); }
			remove { _ehObjectLoaded = WeakMulticastDelegate.Remove( _ehObjectLoaded, value ); }
		}

        /// <summary>
        /// Occurs before an object is removed from a project.
        /// Handlers should throw an exception if the remove operation should be aborted.
        /// </summary>
        public event Core.Objects.ObjectCancelEventHandler ObjectRemoving
		{
			add { _ehObjectRemoving = WeakMulticastDelegate.CombineUnique( _ehObjectRemoving, value ); }
			remove { _ehObjectRemoving = WeakMulticastDelegate.Remove( _ehObjectRemoving, value ); }
		}

        public event Core.Objects.ObjectRemovingEventHandler ObjectRemoving2
		{
			add { _ehObjectRemoving2 = WeakMulticastDelegate.CombineUnique( _ehObjectRemoving2, value ); }
			remove { _ehObjectRemoving2 = WeakMulticastDelegate.Remove( _ehObjectRemoving2, value ); }
		}

		/// <summary>
		/// Occurs when an object has been removed from a project.
		/// </summary>
		public event ObjectRemovedEventHandler ObjectRemoved
		{
			add { _ehObjectRemoved = WeakMulticastDelegate.CombineUnique( _ehObjectRemoved, value ); }
			remove { _ehObjectRemoved = WeakMulticastDelegate.Remove( _ehObjectRemoved, value ); }
		}

        /// <summary>
        /// Occurs when GetObjectToModify() was called for a project an object-GUID.
        /// </summary>
        public event ObjectCancelEventHandler ObjectModificationRequested
        {
            add { _ehObjectModificationRequested = WeakMulticastDelegate.CombineUnique(_ehObjectModificationRequested, value); }
            remove { _ehObjectModificationRequested = WeakMulticastDelegate.Remove(_ehObjectModificationRequested, value); }
        }

		/// <summary>
		/// Occurs when GetObjectToModify() was called for a project an object-GUID.
		/// </summary>
		public event ObjectEventHandler ObjectModifying
		{
			add { _ehObjectModifying = WeakMulticastDelegate.CombineUnique( _ehObjectModifying, value ); }
			remove { _ehObjectModifying = WeakMulticastDelegate.Remove( _ehObjectModifying, value ); }
		}

		/// <summary>
		/// Occurs after a clone of a meta object has been applied to an existing project's meta object.
		/// </summary>
		public event ObjectModifiedEventHandler ObjectModified
		{
			add { _ehObjectModified = WeakMulticastDelegate.CombineUnique( _ehObjectModified, value ); }
			remove { _ehObjectModified = WeakMulticastDelegate.Remove( _ehObjectModified, value ); }
		}

		/// <summary>
		/// Occurs when the IObjectManager.SetObject method has been called.
		/// </summary>
		public event ObjectSetEventHandler ObjectSet
		{
			add { _ehObjectSet = WeakMulticastDelegate.CombineUnique( _ehObjectSet, value ); }
			remove { _ehObjectSet = WeakMulticastDelegate.Remove( _ehObjectSet, value ); }
		}
	
		/// <summary>
		/// Occurs when an object is about to be moved into a new project position.
		/// </summary>
		public event ObjectMovingEventHandler ObjectMoving
		{
			add { _ehObjectMoving = WeakMulticastDelegate.CombineUnique( _ehObjectMoving, value ); }
			remove { _ehObjectMoving = WeakMulticastDelegate.Remove( _ehObjectMoving, value ); }
		}
	
		/// <summary>
		/// Occurs when a project object has been moved into a new project position.
		/// </summary>
		public event ObjectMovedEventHandler ObjectMoved
		{
			add { _ehObjectMoved = WeakMulticastDelegate.CombineUnique( _ehObjectMoved, value ); }
			remove { _ehObjectMoved = WeakMulticastDelegate.Remove( _ehObjectMoved, value ); }
		}

		/// <summary>
		/// Occurs when the name of an object is about to be changed.
		/// </summary>
		public event ObjectRenamingEventHandler ObjectRenaming
		{
			add { _ehObjectRenaming = WeakMulticastDelegate.CombineUnique( _ehObjectRenaming, value ); }
			remove { _ehObjectRenaming = WeakMulticastDelegate.Remove( _ehObjectRenaming, value ); }
		}

		/// <summary>
		/// Occurs when the name of an object has been changed.
		/// </summary>
		public event ObjectRenamedEventHandler ObjectRenamed
		{
			add { _ehObjectRenamed = WeakMulticastDelegate.CombineUnique( _ehObjectRenamed, value ); }
			remove { _ehObjectRenamed = WeakMulticastDelegate.Remove( _ehObjectRenamed, value ); }
		}

		/// <summary>
		/// Occurs when an object property is about to be changed.
		/// </summary>
		public event ObjectPropertyModifyingEventHandler ObjectPropertyModifying
		{
			add { _ehObjectPropertyModifying = WeakMulticastDelegate.CombineUnique( _ehObjectPropertyModifying, value ); }
			remove { _ehObjectPropertyModifying = WeakMulticastDelegate.Remove( _ehObjectPropertyModifying, value ); }
		}

		/// <summary>
		/// Occurs when an object property has been changed.
		/// </summary>
		public event ObjectPropertyModifiedEventHandler ObjectPropertyModified
		{
			add { _ehObjectPropertyModified = WeakMulticastDelegate.CombineUnique( _ehObjectPropertyModified, value ); }
			remove { _ehObjectPropertyModified = WeakMulticastDelegate.Remove( _ehObjectPropertyModified, value ); }
		}

        /// <summary>
        /// Occurs when a project is opened and it is encrypted.
        /// </summary>
        public event PromptEncryptionPasswordEventHandler PromptEncryptionPassword
        {
            add
            {
                _ehPromptEncryptionPassword = WeakMulticastDelegate.CombineUnique(_ehPromptEncryptionPassword, value);
            }
            remove
            {
                _ehPromptEncryptionPassword = WeakMulticastDelegate.Remove(_ehPromptEncryptionPassword, value);
            }
        }

        /// <summary>
        /// Occurs when a project is opened and it is encrypted.
        /// </summary>
        public event PromptEncryptionPasswordEventHandler ProvideEncryptionPassword
        {
            add
            {
                _ehProvideEncryptionPassword = WeakMulticastDelegate.CombineUnique(_ehProvideEncryptionPassword, value);
            }
            remove
            {
                _ehProvideEncryptionPassword = WeakMulticastDelegate.Remove(_ehProvideEncryptionPassword, value);
            }
        }

		/// <summary>
		/// Occurs before an Object is beeing exported.
		/// Handlers should throw an exception if the export operation should be aborted.
		/// </summary>
		public event Core.Objects.ObjectCancelEventHandler ObjectExporting
		{
			add { _ehObjectExporting = WeakMulticastDelegate.CombineUnique( _ehObjectExporting, value ); }
			remove { _ehObjectExporting = WeakMulticastDelegate.Remove( _ehObjectExporting, value ); }
		}

		/// <summary>
		/// Occurs when an Object has been exported.
		/// </summary>
		public event ObjectEventHandler ObjectExported
		{
			add { _ehObjectExported = WeakMulticastDelegate.CombineUnique( _ehObjectExported, value ); }
			remove { _ehObjectExported = WeakMulticastDelegate.Remove( _ehObjectExported, value ); }
		}

		/// <summary>
		/// Occurs when a loss of data (with C3 profile upgrade) was detected due to an older profile.
		/// </summary>
		public event EventHandler<LossOfDataWarningEventArgs> LossOfDataWarning
		{
			add { _ehLossOfDataWarning = WeakMulticastDelegate.CombineUnique( _ehLossOfDataWarning, value ); }
			remove { _ehLossOfDataWarning = WeakMulticastDelegate.Remove( _ehLossOfDataWarning, value ); }
		}

		/// <summary>
		/// Occurs when an unserializable data error was detected.
		/// </summary>
		public event EventHandler<UnserializableDataErrorEventArgs> UnserializableDataError
		{
			add { _ehUnserializableDataError = WeakMulticastDelegate.CombineUnique( _ehUnserializableDataError, value ); }
			remove { _ehUnserializableDataError = WeakMulticastDelegate.Remove( _ehUnserializableDataError, value ); }
		}

		/// <summary>
		/// Occurs when a warning was raised due to unknown data during archive loading process.
		/// </summary>
		public event EventHandler<UnknownDataWarningEventArgs> UnknownDataWarning
		{
			add { _ehUnknownDataWarning = WeakMulticastDelegate.CombineUnique( _ehUnknownDataWarning, value ); }
			remove { _ehUnknownDataWarning = WeakMulticastDelegate.Remove( _ehUnknownDataWarning, value ); }
		}

		#endregion

		#region Raised Events

		/// <summary>
		/// Raises a ProjectCreating event.
		/// </summary>
		/// <param name="e">
		/// Event argument.
		/// </param>
		protected virtual void OnProjectCreating(ProjectCreatingEventArgs e)
		{
			if (_ehProjectCreating != null)
				_ehProjectCreating.Invoke(new object [] { this, e });
		}

		/// <summary>
		/// Raises a ProjectCreated event.
		/// </summary>
		/// <param name="e">
		/// Event argument.
		/// </param>
		protected virtual void OnProjectCreated(ProjectCreatedEventArgs e)
		{
			// Early subscribers are notified before handlers registered through ProjectCreated.
			OnEProjectCreated(e);
			if (_ehProjectCreated != null)
				_ehProjectCreated.Invoke(new object [] { this, e });
		}

		/// <summary>
		/// Raises a ProjectLoading event.
		/// </summary>
		/// <param name="e">
		/// Event argument.
		/// </param>
		protected virtual void OnProjectLoading(ProjectLoadingEventArgs e)
		{
			if (_ehProjectLoading != null)
				_ehProjectLoading.Invoke(new object [] { this, e });
		}

		/// <summary>
		/// Raises a ProjectLoaded event.
		/// </summary>
		/// <param name="e">
		/// Event argument.
		/// </param>
		protected virtual void OnProjectLoaded(ProjectLoadedEventArgs e)
		{
			OnEProjectLoaded(e);
			if (_ehProjectLoaded != null)
				_ehProjectLoaded.Invoke(new object [] { this, e });
		}

		/// <summary>
		/// Raises a ProjectLoadFinished event.
		/// </summary>
		/// <param name="e">
		/// Event argument.
		/// </param>
		protected virtual void OnProjectLoadFinished(ProjectLoadFinishedEventArgs e)
		{
			OnEProjectLoadFinished(e);
			if (_ehProjectLoadFinished != null)
				_ehProjectLoadFinished.Invoke(new object [] { this, e });
		}

		/// <summary>
		/// Raises a ProjectSaving event.
		/// </summary>
		/// <param name="e">
		/// Event argument.
		/// </param>
		protected virtual void OnProjectSaving(ProjectSavingEventArgs e)
		{
			if (_ehProjectSaving != null)
				_ehProjectSaving.Invoke(new object [] { this, e });
		}

		/// <summary>
		/// Raises a ProjectSaved event.
		/// </summary>
		/// <param name="e">
		/// Event argument.
		/// </param>
		protected virtual void OnProjectSaved(ProjectSavedEventArgs e)
		{
			OnEProjectSaved(e);
			if (_ehProjectSaved != null)
				_ehProjectSaved.Invoke(new object [] { this, e });
		}

		/// <summary>
		/// Raises a ProjectClosing event.
		/// </summary>
		/// <param name="e">
		/// Event argument.
		/// </param>
		protected virtual void OnProjectClosing(ProjectClosingEventArgs e)
		{
			if (_ehProjectClosing != null)
				_ehProjectClosing.Invoke(new object [] { this, e });
		}

		/// <summary>
		/// Raises a ProjectClosed event.
		/// </summary>
		/// <param name="e">
		/// Event argument.
		/// </param>
		protected virtual void OnProjectClosed(ProjectClosedEventArgs e)
		{
			OnEProjectClosed(e);
			if (_ehProjectClosed != null)
				_ehProjectClosed.Invoke(new object [] { this, e });
		}

		/// <summary>
		/// Raises a ProjectDirtyChanged event.
		/// </summary>
		/// <param name="e">
		/// Event argument.
		/// </param>
		protected virtual void OnProjectDirtyChanged(ProjectDirtyChangedEventArgs e)
		{
			OnEProjectDirtyChanged(e);
			if (_ehProjectDirtyChanged != null)
				_ehProjectDirtyChanged.Invoke(new object [] { this, e });
		}

		/// <summary>
		/// Raises an ObjectMoving event.
		/// </summary>
		/// <param name="e">
		/// Event argument.
		/// </param>
		protected virtual void OnObjectMoving (ObjectMovingEventArgs e)
		{
			if (_ehObjectMoving != null)
				_ehObjectMoving.Invoke(new object [] { this, e });
		}

		/// <summary>
		/// Raises an ObjectMoved event.
		/// </summary>
		/// <param name="e">
		/// Event argument.
		/// </param>
		protected virtual void OnObjectMoved (ObjectMovedEventArgs e)
		{
			// Update the meta object order
			int nEventIndex = _nNextProjectStructureEvent++;
			// The event number was taken before the parents' child lists change, so ObjectModified
			// events from those updates get later numbers.
			IMetaObject mo = GetObjectToRead( e.ProjectHandle, e.ObjectGuid);
            // Removal from the old parent runs before insertion into the new one. When both
            // parents are the same, the new index therefore counts positions in the list without
            // the moved object.
            RemoveChildFromParentObject(mo, e.OldParentObjectGuid);
            AddChildToParentObject(e.ProjectHandle, e.ObjectGuid, e.NewIndex);
			GetProject(e.ProjectHandle).ForeachStructuredViewRaiseObjectMoved(e);
			GetProject(e.ProjectHandle).ProjectStructure.HandleObjectMoved(e,nEventIndex);
			OnEObjectMoved(e);

			if ( _ehObjectMoved != null )
				_ehObjectMoved.Invoke(new object [] { this, e });
		}

		/// <summary>
		/// Raises an ObjectAdding event.
		/// </summary>
		/// <param name="e">
		/// Event argument.
		/// </param>
		protected virtual void OnObjectAdding( ObjectAddingEventArgs e, ParentInfo parentInfo)
		{
			// Structured views see ObjectAdding before subscribers and also get the ParentInfo,
			// which the event args do not carry.
			GetProject(e.ProjectHandle).ForeachStructuredViewRaiseObjectAdding(e, parentInfo);
			if ( _ehObjectAdding != null )
				_ehObjectAdding.Invoke(new object [] { this, e });
		}

		/// <summary>
		/// Raises an ObjectAdded event.
		/// </summary>
		/// <param name="e">
		/// Event argument.
		/// </param>
		protected virtual void OnObjectAdded(ObjectAddedEventArgs e)
		{
			// Runs both halves back to back. DoAddObjectHandleChildAttition and
			// DoAddObjectCallOnObjectAdded call them separately.
			int nEventIndex = OnObjectAddedHandleChildAddition(e);

			OnObjectAddedRaiseEvents(e, nEventIndex);
		}
		/// <summary>
		/// Structured views are told first, then ProjectStructure with the number reserved in the
		/// first half, then early and ordinary subscribers.
		/// </summary>
		protected virtual void OnObjectAddedRaiseEvents(ObjectAddedEventArgs e, int nEventIndex)
		{
			// Update the meta object order
			GetProject(e.ProjectHandle).ForeachStructuredViewRaiseObjectAdded(e);
			// Add non dirty flag setting to batch events without dirty flag setting - step 3
			GetProject(e.ProjectHandle).ProjectStructure.HandleObjectAdded(e,nEventIndex);
			OnEObjectAdded(e);

			if ( _ehObjectAdded != null )
				_ehObjectAdded.Invoke(new object [] { this, e });
		}
		/// <summary>
		/// Reserves the structure event number before the parent's child list is updated. That
		/// update goes through GetObjectToModify and SetObject and can raise its own numbered
		/// ObjectModified, which then draws a later number. If this add reserves 7, the parent's
		/// modification gets 8, while ProjectStructure still receives the add as 7, ahead of the
		/// change it caused.
		/// </summary>
		protected virtual int OnObjectAddedHandleChildAddition(ObjectAddedEventArgs e)
		{
			int nEventIndex = _nNextProjectStructureEvent++;
			AddChildToParentObject(e.ProjectHandle, e.ObjectGuid, e.Index);
			return nEventIndex;
		}

		/// <summary>
		/// Raises an ObjectLoaded event.
		/// </summary>
		/// <param name="e">
		/// Event argument.
		/// </param>
		protected virtual void OnObjectLoaded(ObjectEventArgs e)
		{
			GetProject(e.ProjectHandle).ForeachStructuredViewRaiseObjectLoaded(e);
			OnEObjectLoaded(e);

			if ( _ehObjectLoaded != null )
				_ehObjectLoaded.Invoke(new object [] { this, e });
		}

		/// <summary>
		/// Raises an ObjectRemoving event.
		/// </summary>
		/// <param name="e">
		/// Event argument.
		/// </param>
		protected virtual void OnObjectRemoving( ObjectCancelEventArgs e )
		{
			if ( _ehObjectRemoving != null )
				_ehObjectRemoving.Invoke(new object [] { this, e });
		}
		/// <summary>
		/// ProjectStructure handles the event and a structure number is used up before subscribers
		/// can set Exception. This also happens when DoRemoveObject only simulates.
		/// </summary>
		protected virtual void OnObjectRemoving2( ObjectRemovingEventArgs e )
		{
			GetProject( e.ProjectHandle ).ProjectStructure.HandleObjectRemoving2( e, _nNextProjectStructureEvent++ );

			if ( _ehObjectRemoving2 != null )
				_ehObjectRemoving2.Invoke(new object [] { this, e });
		}

		/// <summary>
		/// Raises an ObjectRemoved event.
		/// </summary>
		/// <param name="e">
		/// Event argument.
		/// </param>
		protected virtual void OnObjectRemoved( ObjectRemovedEventArgs e )
		{
			// The number is taken first, and the parent's child list is cleaned up before anyone
			// else is told. Unlike the added, moved, renamed and modified paths, ProjectStructure
			// is informed before the structured views here.
			int nEventIndex = _nNextProjectStructureEvent++;
            RemoveChildFromParentObject(e.MetaObject, e.MetaObject.ParentObjectGuid);
			GetProject(e.MetaObject.ProjectHandle).ProjectStructure.HandleObjectRemoved(e,nEventIndex);
			GetProject(e.MetaObject.ProjectHandle).ForeachStructuredViewRaiseObjectRemoved(e);
			OnEObjectRemoved(e);

			if ( _ehObjectRemoved != null )
				_ehObjectRemoved.Invoke(new object [] { this, e });
		}

		/// <summary>
		/// Raises an ObjectRenaming event.
		/// </summary>
		/// <param name="e">
		/// Event argument.
		/// </param>
		protected virtual void OnObjectRenaming( ObjectRenamingEventArgs e )
		{
			if ( _ehObjectRenaming != null )
				_ehObjectRenaming.Invoke(new object [] { this, e });
		}

		/// <summary>
		/// Raises an ObjectRenamed event.
		/// </summary>
		/// <param name="e">
		/// Event argument.
		/// </param>
		protected virtual void OnObjectRenamed( ObjectRenamedEventArgs e )
		{
			int nEventIndex = _nNextProjectStructureEvent++;
			GetProject(e.ProjectHandle).ForeachStructuredViewRaiseObjectRenamed (e);
			GetProject(e.ProjectHandle).ProjectStructure.HandleObjectRenamed(e,nEventIndex);
			OnEObjectRenamed(e);

			if ( _ehObjectRenamed != null )
				_ehObjectRenamed.Invoke(new object [] { this, e });
		}

        /// <summary>
        /// Raises an GetObjectToModify event.
        /// </summary>
        /// <param name="e">
        /// Event argument.
        /// </param>
        protected virtual void OnObjectModificationRequested(ObjectCancelEventArgs e)
        {
            // ProjectStructure handles the request before subscribers. Unlike the post-change
            // events, it gets no event number.
            GetProject(e.ProjectHandle).ProjectStructure.HandleObjectModificationRequested(e);
            if (_ehObjectModificationRequested != null)
                _ehObjectModificationRequested.Invoke(new object[] { this, e });
        }

		/// <summary>
		/// Raises an ObjectModifying event.
		/// </summary>
		/// <param name="e">
		/// Event argument.
		/// </param>
		protected virtual void OnObjectModifying(ObjectEventArgs e)
		{
			if ( _ehObjectModifying != null )
				_ehObjectModifying.Invoke(new object [] { this, e });
		}

		/// <summary>
		/// Raises an ObjectModified event.
		/// </summary>
		/// <param name="e">
		/// Event argument.
		/// </param>
		protected virtual void OnObjectModified (ObjectModifiedEventArgs e)
		{
			int nEventIndex = _nNextProjectStructureEvent++;
			GetProject(e.ProjectHandle).ForeachStructuredViewRaiseObjectModified (e);
			GetProject(e.ProjectHandle).ProjectStructure.HandleObjectModified(e,nEventIndex);
			OnEObjectModified(e);

			if ( _ehObjectModified != null )
				_ehObjectModified.Invoke(new object [] { this, e });
		}

		/// <summary>
		/// Raises an ObjectSet event.
		/// </summary>
		/// <param name="e">
		/// Event argument.
		/// </param>
		protected virtual void OnObjectSet(ObjectSetEventArgs e)
		{
			if ( _ehObjectSet != null )
				_ehObjectSet.Invoke(new object [] { this, e });
		}

		/// <summary>
		/// Raises an ObjectPropertyModifying event.
		/// </summary>
		/// <param name="e">
		/// Event argument.
		/// </param>
		protected virtual void OnObjectPropertyModifying(ObjectPropertyCancelEventArgs e)
		{
			if ( _ehObjectPropertyModifying != null )
				_ehObjectPropertyModifying.Invoke(new object [] { this, e });
		}

		/// <summary>
		/// Raises an ObjectPropertyModified event.
		/// </summary>
		/// <param name="e">
		/// Event argument.
		/// </param>
		protected virtual void OnObjectPropertyModified(ObjectPropertyEventArgs e)
		{
			int nEventIndex = _nNextProjectStructureEvent++;
			GetProject(e.ProjectHandle).ForeachStructuredViewRaiseObjectPropertyModified(e);
			GetProject(e.ProjectHandle).ProjectStructure.HandleObjectPropertyModified(e,nEventIndex);
			OnEObjectPropertyModified(e);

			if ( _ehObjectPropertyModified != null )
				_ehObjectPropertyModified.Invoke(new object [] { this, e });
		}

		/// <summary>
		/// Raises a PromptEncryptionPassword event.
		/// </summary>
		/// <param name="e">
		/// Event argument.
		/// </param>
		protected virtual void OnPromptEncryptionPassword(PromptEncryptionPasswordEventArgs e)
		{
			OnEPromptEncryptionPassword(e);
			if ( _ehPromptEncryptionPassword != null )
				_ehPromptEncryptionPassword.Invoke(new object [] { this, e });
		}

		/// <summary>
		/// Raises a ProvideEncryptionPassword event.
		/// </summary>
		/// <param name="e">
		/// Event argument.
		/// </param>
		protected virtual void OnProvideEncryptionPassword(PromptEncryptionPasswordEventArgs e)
		{
			OnEProvideEncryptionPassword(e);
			if ( _ehProvideEncryptionPassword != null )
				_ehProvideEncryptionPassword.Invoke(new object [] { this, e });
		}

		/// <summary>
		/// Raises an UnknownDataWarning event.
		/// </summary>
		protected virtual void OnUnknownDataWarning(UnknownDataWarningEventArgs e)
		{
			OnEUnknownDataWarning(e);
			if (_ehUnknownDataWarning != null)
				_ehUnknownDataWarning.Invoke(new object [] { this, e });
		}

		/// <summary>
		/// Raises an ObjectExporting event.
		/// </summary>
		/// <param name="e">
		/// Event argument.
		/// </param>
		protected virtual void OnObjectExporting(
			object					sender,
			ObjectCancelEventArgs	e)
		{
			if ( _ehObjectExporting != null )
				_ehObjectExporting.Invoke(new object [] { sender, e });
		}

		/// <summary>
		/// Raises an ObjectExported event.
		/// </summary>
		/// <param name="e">
		/// Event argument.
		/// </param>
		protected virtual void OnObjectExported(
			object					sender,
			ObjectEventArgs e)
		{
			OnEObjectExported(e);
			if ( _ehObjectExported != null )
				_ehObjectExported.Invoke(new object [] { sender, e });
		}

		/// <summary>
		/// Raises a LossOfDataWarning event.
		/// </summary>
		/// <param name="e">
		/// Event argument.
		/// </param>
		protected virtual void OnLossOfDataWarning(LossOfDataWarningEventArgs e)
		{
			OnELossOfDataWarning(e);
			if (_ehLossOfDataWarning != null)
				_ehLossOfDataWarning.Invoke(new object [] { this, e });
		}

		/// <summary>
		/// Raises an UnserializableDataError event.
		/// </summary>
		/// <param name="e">
		/// Event argument.
		/// </param>
		protected virtual void OnUnserializableDataError(UnserializableDataErrorEventArgs e)
		{
			OnEUnserializableDataError(e);
			if (_ehUnserializableDataError != null)
				_ehUnserializableDataError.Invoke(new object [] { this, e });
		}

		public void RaiseObjectExporting(object sender, ObjectCancelEventArgs e)
		{
			OnObjectExporting(sender, e);
		}

		public void RaiseObjectExported(object sender, ObjectEventArgs e)
		{
			OnObjectExported(sender, e);
		}

		internal void RaiseLossOfDataWarning(LossOfDataWarningEventArgs e)
		{
			OnLossOfDataWarning(e);
		}

		internal void RaiseUnserializableDataError(UnserializableDataErrorEventArgs e)
		{
			OnUnserializableDataError(e);
		}

		internal void RaiseUnknownDataWarning(UnknownDataWarningEventArgs e)
		{
			OnUnknownDataWarning(e);
		}

		internal void RaiseObjectSet(ObjectSetEventArgs e)
		{
			OnObjectSet(e);
		}

		internal void RaiseObjectModified(ObjectModifiedEventArgs e)
		{
			OnObjectModified(e);
		}

		#endregion

		#region Implementation

		/// <summary>
		/// Tries to get project with the given handle.
		/// </summary>
        /// <param name="nProjectHandle">
		/// Project handle.
		/// </param>
		/// <returns>
		/// Named project.
		/// </returns>
		internal Project GetProject(int nProjectHandle)
		{
			Project proj;
			// Every per-project operation resolves its handle here. An unknown or closed handle
			// throws InvalidProjectHandleException, so callers never get null.
			if ( !_projects.TryGetValue(nProjectHandle, out proj) )
				throw new InvalidProjectHandleException( nProjectHandle );
			return proj;
		}

        #endregion

        #region Debugging Helpers

        ///////////////////////////////////////////////////////////////////////
        // Attention: The following methods are only for debugging purposes! //
        ///////////////////////////////////////////////////////////////////////


        /// <summary>
        /// Returns a string containing the list of all projects and their content.
        /// </summary>
        /// <returns>
        /// A string.
        /// </returns>
        public override string ToString()
        {
            LStringBuilder sb = new LStringBuilder();

            foreach (int projectHandle in _projects.Keys)
            {
                DumpProject(sb, projectHandle);
                sb.Append(Environment.NewLine);
            }

            return sb.ToString();
        }

        private void DumpProject(LStringBuilder sb, int nProjectHandle)
        {
            Debug.Assert(sb != null);

            sb.Append("================================================================================" + Environment.NewLine);
            sb.AppendFormat("  Project: {0}" + Environment.NewLine, nProjectHandle);
            sb.Append("================================================================================" + Environment.NewLine);

            sb.Append("- - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -" + Environment.NewLine);
            sb.Append("Object Manager:" + Environment.NewLine);
            sb.Append("- - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -" + Environment.NewLine);

            DumpObjectManagerProject(sb, nProjectHandle);

            Project proj = GetProject(nProjectHandle);
            Debug.Assert(proj != null);

            Guid[] guids = proj.StructuredViews;
            Debug.Assert(guids != null);

            foreach (Guid structuredViewGuid in guids)
            {
                sb.Append("- - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -" + Environment.NewLine);
                sb.AppendFormat("Structured View: {0}" + Environment.NewLine, structuredViewGuid.ToString("B"));
                sb.Append("- - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -" + Environment.NewLine);

                IStructuredView structuredView = proj.GetStructuredView(structuredViewGuid);
                DumpStructuredView(sb, structuredView);
            }
        }

        private void DumpObjectManagerProject(LStringBuilder sb, int nProjectHandle)
        {
            // Only root objects start a dump. DumpMetaObject recurses through SubObjectGuids for
            // the rest.
            Guid[] objectGuids = this.GetAllObjects(nProjectHandle);
            Debug.Assert(objectGuids != null);

            foreach (Guid objectGuid in objectGuids)
            {
                IMetaObjectStub metaObjectStub = this.GetMetaObjectStub(nProjectHandle, objectGuid);
                Debug.Assert(metaObjectStub != null);

                if (metaObjectStub.ParentObjectGuid == Guid.Empty)
                {
                    this.DumpMetaObject(sb, metaObjectStub, 0);
                }
            }
        }

        private void DumpMetaObject(LStringBuilder sb, IMetaObjectStub mos, int nIndent)
        {
            Debug.Assert(sb != null);
            Debug.Assert(mos != null);

            // Two spaces per depth level, so depth 3 is indented by 6.
            sb.Append(' ', 2 * nIndent);
            sb.AppendFormat("{0} - {1} - {2}", mos.Name, mos.ObjectType.FullName, mos.ObjectGuid.ToString("B"));
            sb.Append(Environment.NewLine);

            Guid[] subObjectGuids = mos.SubObjectGuids;
            Debug.Assert(subObjectGuids != null);

            foreach (Guid subObjectGuid in subObjectGuids)
            {
                IMetaObjectStub subMos = this.GetMetaObjectStub(mos.ProjectHandle, subObjectGuid);
                this.DumpMetaObject(sb, subMos, nIndent + 1);
            }
        }

        private void DumpStructuredView(LStringBuilder sb, IStructuredView structuredView)
        {
            Debug.Assert(sb != null);
            Debug.Assert(structuredView != null);

            ISVNode[] svNodes = structuredView.Children;
            Debug.Assert(svNodes != null);

            foreach (ISVNode svNode in svNodes)
            {
                this.DumpSVNode(sb, svNode, 0);
            }
        }

        private void DumpSVNode(LStringBuilder sb, ISVNode svNode, int nIndent)
        {
            Debug.Assert(sb != null);
            Debug.Assert(svNode != null);

            sb.Append(' ', 2 * nIndent);
            sb.AppendFormat("{0} - {1}", svNode.GetFullName(), svNode.ObjectGuid.ToString("B"));
            sb.Append(Environment.NewLine);

            ISVNode[] svChildren = svNode.Children;
            Debug.Assert(svChildren != null);

            foreach (ISVNode svChild in svChildren)
            {
                this.DumpSVNode(sb, svChild, nIndent + 1);
            }
        }

        #endregion

        #region IObjectManager2 members

        public event SVNodesRemovingInterceptionHandler SVNodesRemovingInterception
		{
			add { _ehSVNodesRemovingInterception = WeakMulticastDelegate.CombineUnique(_ehSVNodesRemovingInterception, value); }
			remove { _ehSVNodesRemovingInterception = WeakMulticastDelegate.Remove(_ehSVNodesRemovingInterception, value); }
		}

		/// <summary>
		/// Explicit implementation, reachable only through ISVInterceptionProvider. The structured
		/// view that raises it is passed on as sender, not this manager.
		/// </summary>
		void ISVInterceptionProvider.RaiseNodesRemoving(IStructuredView sender, SVNodesRemovingEventArgs e)
		{
			if (_ehSVNodesRemovingInterception != null)
				_ehSVNodesRemovingInterception.Invoke(new object [] { sender, e });
		}

		WeakMulticastDelegate _ehSVNodesRemovingInterception;

        public event SVNodesPastingInterceptionHandler SVNodesPastingInterception
		{
			add { _ehSVNodesPastingInterception = WeakMulticastDelegate.CombineUnique(_ehSVNodesPastingInterception, value); }
			remove { _ehSVNodesPastingInterception = WeakMulticastDelegate.Remove(_ehSVNodesPastingInterception, value); }
		}

		void ISVInterceptionProvider.RaiseNodesPasting(IStructuredView sender, SVNodesPastingEventArgs e)
		{
			if (_ehSVNodesPastingInterception != null)
				_ehSVNodesPastingInterception.Invoke(new object [] { sender, e });
		}

		WeakMulticastDelegate _ehSVNodesPastingInterception;

        #endregion

        #region IObjectManager3 members


        public event System.EventHandler<SVNodesCopyingEventArgs> SVNodesCopyingInterception
        {
            add { _ehSVNodesCopyingInterception = WeakMulticastDelegate.CombineUnique(_ehSVNodesCopyingInterception, value); }
            remove { _ehSVNodesCopyingInterception = WeakMulticastDelegate.Remove(_ehSVNodesCopyingInterception, value); }
        }

        void ISVInterceptionProvider2.RaiseNodesCopying(IStructuredView sender, SVNodesCopyingEventArgs e)
        {
            if (_ehSVNodesCopyingInterception != null)
                _ehSVNodesCopyingInterception.Invoke(new object[] { sender, e });
        }

        WeakMulticastDelegate _ehSVNodesCopyingInterception;
        #endregion

        #region IObjectManager4 members

        public event SVNodesDragDropInterceptionHandler SVNodesDragDropInterception
        {
            add { _ehSVNodesDragDropInterception = WeakMulticastDelegate.CombineUnique(_ehSVNodesDragDropInterception, value); }
            remove { _ehSVNodesDragDropInterception = WeakMulticastDelegate.Remove(_ehSVNodesDragDropInterception, value); }
        }

        void ISVInterceptionProvider3.RaiseNodesDragDrop(IStructuredView sender, SVNodesDragDropEventArgs e)
        {
            if (_ehSVNodesDragDropInterception != null)
                _ehSVNodesDragDropInterception.Invoke(new object[] { sender, e });
        }

        WeakMulticastDelegate _ehSVNodesDragDropInterception;
        #endregion

        #region IObjectManager5 members

        public bool GetObjectModificationRecording(int nProjectHandle)
        {
            Project proj = GetProject(nProjectHandle);
            Debug.Assert(proj != null);

            return proj.ObjectModificationRecording;
        }

        public void SetObjectModificationRecording(int nProjectHandle, bool bRecord, UndoSetObjectNotificationHandler notificationHandler)
        {
            Project proj = GetProject(nProjectHandle);
            Debug.Assert(proj != null);

            proj.SetObjectModificationRecording(bRecord, notificationHandler);
        }

        #endregion

        #region IObjectManager6 members

        public ProjectCompressionLevel GetProjectCompressionLevel(int nProjectHandle)
        {
            Project proj = GetProject(nProjectHandle);
            Debug.Assert(proj != null);

            return proj.CompressionLevel;
        }

        public void SetProjectCompressionLevel(int nProjectHandle, ProjectCompressionLevel level)
        {
            Project proj = GetProject(nProjectHandle);
            Debug.Assert(proj != null);

            proj.CompressionLevel = level;
        }

        #endregion

        #region IObjectManager7 Members

        public ISharedDataStorage GetSharedDataStorage(int nProjectHandle)
        {
            Project proj = GetProject(nProjectHandle);
            Debug.Assert(proj != null);

            return proj.SharedDataStorage;
        }

        #endregion

        #region Members

        internal void SetObjectsToBeDeleted(LDictionary<Guid, object> objectsToBeDeleted)
        {
            _objectsToBeDeleted = objectsToBeDeleted;
        }

        #endregion

        #region IObjectManager9 members

        /// <summary>
        /// Gets the profile object that is used when saving the project.
        /// </summary>
        /// <param name="nProjectHandle">Project handle.</param>
        /// <param name="profile">Profile that is used when saving the project. Only valid when the result is <c>true</c>.</param>
        /// <param name="stProfileName">Name of the profile that is used when saving the project. Only valid when the result is <c>true</c>.</param>
        /// <returns><c>true</c> if the project has been created by calling CreateProject() with a storage profile, otherwise <c>false</c>.</returns>
        public bool GetProfile(int nProjectHandle, out Profile profile, out string stProfileName)
        {
            Project proj = GetProject(nProjectHandle);
			Debug.Assert(proj != null);

            return proj.GetProfile(out profile, out stProfileName);
        }

        #endregion

        #region IObjectManager10 members

        public IProjectStructure GetProjectStructure(int nProjectHandle)
        {
            Project proj = GetProject(nProjectHandle);
			Debug.Assert(proj != null);

            return proj.ProjectStructure;
        }

        #endregion
      
        public void EnableDongleEncryption(int nProjectHandle, IDongleEncryption dongleEncryption)
        {
			Project proj = GetProject(nProjectHandle);
			Debug.Assert(proj != null);

            proj.EnableDongleEncryption(dongleEncryption);
        }

        public IDongleEncryption CreateDongleEncryption()
        {
            return new DongleEncryption();
        }

        public IDongleEncryption GetDongleEncryption(int nProjectHandle)
        {
			Project proj = GetProject(nProjectHandle);
			Debug.Assert(proj != null);

            return proj.GetDongleEncryption();
        }

        public void ForceUpgradeStorageProfile(int projectHandle)
        {
            Project proj = GetProject(projectHandle);
			Debug.Assert(proj != null);
            proj.ForceUpgradeStorageProfile();
        }

        public bool UpgradeStorageProfileWithUserInteraction(int projectHandle, Guid objectGuid)
        {
			Project proj = GetProject(projectHandle);
			Debug.Assert(proj != null, "proj != null");

			IMetaObjectStub mos = proj.GetMetaObjectStub(objectGuid);
			Debug.Assert(mos != null, "mos != null");

			// Create the event arg
			LossOfDataWarningEventArgs2 eMessage = new LossOfDataWarningEventArgs2(mos.ProjectHandle, mos.ObjectGuid, mos.ObjectType);
			// The storage profile is upgraded only if a handler set UpgradeProfile, and that same
			// decision is returned.
			RaiseLossOfDataWarning(eMessage);
			if (eMessage.UpgradeProfile)
			{
				proj.ForceUpgradeStorageProfile();
			}

			return eMessage.UpgradeProfile;
        }

        internal ParentInfo CreateParentInfo(int projectHandle, Guid objectGuid)
        {
            Project proj = GetProject(projectHandle);
			Debug.Assert(proj != null);

            return proj.CreateParentInfo(objectGuid);
        }

		#region EarlyObjectManagerEvents

		/// <summary>
		/// Plain .NET events, each raised by its On method before the handlers kept in the
		/// WeakMulticastDelegate fields. There is no early counterpart for the Creating, Loading,
		/// Saving, Closing, Adding, Removing, Moving, Renaming, Modifying or Exporting events.
		/// </summary>
		public event ProjectLoadedEventHandler EProjectLoaded;
		public event ProjectSavedEventHandler EProjectSaved;
		public event ProjectCreatedEventHandler EProjectCreated;
		public event ProjectClosedEventHandler EProjectClosed;
		public event ProjectDirtyChangedEventHandler EProjectDirtyChanged;
		public event ObjectEventHandler EObjectAdded;
		public event ObjectEventHandler EObjectLoaded;
		public event ObjectRemovedEventHandler EObjectRemoved;
		public event ObjectModifiedEventHandler EObjectModified;
		public event ObjectRenamedEventHandler EObjectRenamed;
		public event ObjectMovedEventHandler EObjectMoved;
		public event ObjectPropertyModifiedEventHandler EObjectPropertyModified;
		public event PromptEncryptionPasswordEventHandler EPromptEncryptionPassword;
		public event ObjectEventHandler EObjectExported;
		public event ProjectLoadFinishedEventHandler EProjectLoadFinished;
		public event EventHandler<LossOfDataWarningEventArgs> ELossOfDataWarning;
		public event EventHandler<UnserializableDataErrorEventArgs> EUnserializableDataError;
		public event PromptEncryptionPasswordEventHandler EProvideEncryptionPassword;
		public event EventHandler<UnknownDataWarningEventArgs> EUnknownDataWarning;

		protected virtual void OnEProjectLoaded(ProjectLoadedEventArgs e)
		{
			if (EProjectLoaded != null)
				EProjectLoaded(this, e);
		}

		protected virtual void OnEProjectSaved(ProjectSavedEventArgs e)
		{
			if (EProjectSaved != null)
				EProjectSaved(this, e);
		}

		protected virtual void OnEProjectCreated(ProjectCreatedEventArgs e)
		{
			if (EProjectCreated != null)
				EProjectCreated(this, e);
		}

		protected virtual void OnEProjectClosed(ProjectClosedEventArgs e)
		{
			if (EProjectClosed != null)
				EProjectClosed(this, e);
		}

		protected virtual void OnEProjectDirtyChanged(ProjectDirtyChangedEventArgs e)
		{
			if (EProjectDirtyChanged != null)
				EProjectDirtyChanged(this, e);
		}

		protected virtual void OnEObjectAdded(ObjectAddedEventArgs e)
		{
			// ObjectAddedEventArgs is passed as ObjectEventArgs to match ObjectEventHandler.
			if (EObjectAdded != null)
				EObjectAdded(this, (ObjectEventArgs)e);
		}

		protected virtual void OnEObjectLoaded(ObjectEventArgs e)
		{
			if (EObjectLoaded != null)
				EObjectLoaded(this, e);
		}

		protected virtual void OnEObjectRemoved(ObjectRemovedEventArgs e)
		{
			if (EObjectRemoved != null)
				EObjectRemoved(this, e);
		}

		protected virtual void OnEObjectModified(ObjectModifiedEventArgs e)
		{
			if (EObjectModified != null)
				EObjectModified(this, e);
		}

		protected virtual void OnEObjectRenamed(ObjectRenamedEventArgs e)
		{
			if (EObjectRenamed != null)
				EObjectRenamed(this, e);
		}

		protected virtual void OnEObjectMoved(ObjectMovedEventArgs e)
		{
			if (EObjectMoved != null)
				EObjectMoved(this, e);
		}
		
		protected virtual void OnEObjectPropertyModified(ObjectPropertyEventArgs e)
		{
			if (EObjectPropertyModified != null)
				EObjectPropertyModified(this, e);
		}

		protected virtual void OnEPromptEncryptionPassword(PromptEncryptionPasswordEventArgs e)
		{
			if (EPromptEncryptionPassword != null)
				EPromptEncryptionPassword(this, e);
		}

		protected virtual void OnEObjectExported(ObjectEventArgs e)
		{
			if (EObjectExported != null)
				EObjectExported(this, e);
		}
		
		protected virtual void OnEProjectLoadFinished(ProjectLoadFinishedEventArgs e)
		{
			if (EProjectLoadFinished != null)
				EProjectLoadFinished(this, e);
		}

		protected virtual void OnELossOfDataWarning(LossOfDataWarningEventArgs e)
		{
			if (ELossOfDataWarning != null)
				ELossOfDataWarning(this, e);
		}

		protected virtual void OnEUnserializableDataError(UnserializableDataErrorEventArgs e)
		{
			if (EUnserializableDataError != null)
				EUnserializableDataError(this, e);
		}

		protected virtual void OnEProvideEncryptionPassword(PromptEncryptionPasswordEventArgs e)
		{
			if (EProvideEncryptionPassword != null)
				EProvideEncryptionPassword(this, e);
		}

		protected virtual void OnEUnknownDataWarning(UnknownDataWarningEventArgs e)
		{
			if (EUnknownDataWarning != null)
				EUnknownDataWarning(this, e);
		}

		#endregion //EarlyObjectManagerEvents
	}
}
