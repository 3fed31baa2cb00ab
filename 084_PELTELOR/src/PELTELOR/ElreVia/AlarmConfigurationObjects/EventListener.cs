using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.TaskConfigUtilities;
using PELTELOR.ElreVia.ObjectManagerUtilities;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.TextList;
using System;
using System.Diagnostics;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	[TypeGuid("{B49FD863-4A50-4526-ABC9-EF06BCB54677}"),
	SystemInterface("PELTELOR.ElreVia.AlarmConfigurationObjects.EventListener")]
	public class EventListener : IProjectStructureEventListenerManager
	{
		#region constructors and destructor

		/// <summary>
		/// Constructor
		/// </summary>
		public EventListener()
		{
			// Attaching earlier would reach into SystemInstances members that are not created yet,
			// so attaching waits for the SystemInstanceCreated event when any instance is still
			// missing.
			if (NeededSystemInstancesAvailable())
			{	// all needed systeminstances are available
				AttachToSystemInstances();
			}
			else
			{
				// subscribe to the event SystemInstance Created to trigger when all needed system instances exists
				ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated += new EventHandler(OnComponentMgr_SystemInstanceCreated);
			}
		}

		/// <summary>
		/// Destructor
		/// </summary>
		~EventListener()
		{
			// unsubscribe from all events
			SystemInstances.ObjectMgr.ObjectAdding -= new ObjectAddingEventHandler(OnObjectMgr_ObjectAdding);
			SystemInstances.ObjectMgr.ObjectAdded -= new ObjectEventHandler(ObjectMgr_ObjectAdded);
			SystemInstances.ObjectMgr.ObjectRemoved -= new ObjectRemovedEventHandler(ObjectMgr_ObjectRemoved);
			if (SystemInstances.OnlineMgr is IOnlineManager2)
			{
				// interface IOnlineManager2 available
				((IOnlineManager2)SystemInstances.OnlineMgr).DuringApplicationDownload -= new DuringApplicationDownloadEventHandler(OnOnlineMgr_DuringApplicationDownload);
			}
			if (null != _projectStructure)
			{
				_projectStructure.Changed -= new EventHandler<PSChangedEventArgs>(ProjectStructure_OnProjectChanged);
				_projectStructure = null;
			}
			ICompilerVersionManager2 compiVersManger = CompilerVersionManager as ICompilerVersionManager2;
			if (null != compiVersManger)
			{
				// unregister from the compiler version changed event
				compiVersManger.CompilerVersionChanged -= new CompilerVersionChangedEventHandler(OnCompilerVersionChanged);
			}
		}

		#endregion

		#region initialize members

		/// <summary>
		/// Attaches the events to the system instances
		/// </summary>
		private void AttachToSystemInstances()
		{
			SystemInstances.ObjectMgr.ObjectAdding += new ObjectAddingEventHandler(OnObjectMgr_ObjectAdding);
			SystemInstances.ObjectMgr.ObjectAdded += new ObjectEventHandler(ObjectMgr_ObjectAdded);
			SystemInstances.ObjectMgr.ObjectRemoved += new ObjectRemovedEventHandler(ObjectMgr_ObjectRemoved);
			if (SystemInstances.OnlineMgr is IOnlineManager2)
			{
				// interface IOnlineManager2 available
				((IOnlineManager2)SystemInstances.OnlineMgr).DuringApplicationDownload += new DuringApplicationDownloadEventHandler(OnOnlineMgr_DuringApplicationDownload);
			}
			SystemInstances.Engine.Projects.PrimaryProjectSwitched += new PrimaryProjectSwitchedEventHandler(OnEngine_PrimaryProjectSwitched);
			ICompilerVersionManager2 compiVersManger = CompilerVersionManager as ICompilerVersionManager2;
			if (null != compiVersManger)
			{
				// register at the compiler version changed event to detect a change of the compiler version
				compiVersManger.CompilerVersionChanged += new CompilerVersionChangedEventHandler(OnCompilerVersionChanged);
			}
		}
		#endregion

		#region internal members

		/// <summary>
		/// the settings of the EnventListener: Set it to false if another EventListener should handle the events.
		/// (FALSE has no effect on ObjectAdding etc.)
		/// </summary>
		public bool EnableProjectStructureEvents
		{
			get
			{
				return _bEnableProjectStructureEvents;
			}
			set
			{
				_bEnableProjectStructureEvents = value;
			}
		}
		#endregion

		#region private members

		/// <summary>
		/// global member which could be checked at ObjectManager callbacks
		/// </summary>
		private bool _bEnableProjectStructureEvents = true;

		/// <summary>
		/// safes the reference to the project structure
		/// </summary>
		private IProjectStructure _projectStructure = null;

		#endregion
		
		private ICompilerVersionManager CompilerVersionManager
		{
			get
			{
				return (ICompilerVersionManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName);
			}
		}
		private void OnComponentMgr_SystemInstanceCreated(object sender, EventArgs e)
		{
			if (NeededSystemInstancesAvailable())
			{	// all needed systeminstances are available
				// Removing the handler right after attaching keeps later instance creations from
				// attaching every handler a second time, which would run each event twice.
				AttachToSystemInstances();
				// next time don't process the event
				ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated -= new EventHandler(OnComponentMgr_SystemInstanceCreated);
			}
		}
		/// <summary>
		/// tests if the systeminstances needed by the application objects are alreaddy instantiated
		/// </summary>
		/// <returns>true if all systeminstances are temporary instanciated</returns>
		private bool NeededSystemInstancesAvailable()
		{
			// All four must exist. The compiler version manager is included because
			// AttachToSystemInstances subscribes to its change event.
			return (ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IObjectManager).FullName) &&
					ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IOnlineManager).FullName) &&
					ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IEngine).FullName) &&
					ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(ICompilerVersionManager).FullName));
		}
		/// <summary>
		/// if the compiler version is raised from below 3.5.1 to 3.5.1 or later, resolve ambiguous alarm ids and add
		/// warning messages for the alarm groups concerned
		/// </summary>
		/// <param name="args">the new client version information</param>
		private void OnCompilerVersionChanged(object sender, CompilerVersionChangedEventArgs args)
		{
			Version version3_5_1 = new Version(3, 5, 1, 0);
			// Only an upgrade that crosses this bound counts. For example, 3.5.0 to 3.5.1 or 3.4.0
			// to 3.6.0 runs the check, while 3.5.1 to 3.5.2 or any downgrade does not. The bound
			// is the four-part version 3.5.1.0.
			if (version3_5_1 <= args.NewCompilerVersion && version3_5_1 > args.PreviousCompilerVersion )
			{
				// the compiler version was raised to 3.5.1 or later, determine alarm ids which are not longer valid
				int iProjectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
				// Every object of the primary project is visited, and only alarm groups are
				// handled.
				foreach (Guid objectGuid in SystemInstances.ObjectMgr.GetAllObjects(iProjectHandle))
				{
					IMetaObjectStub metaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(iProjectHandle, objectGuid);
					if (typeof(AlarmGroupObject).IsAssignableFrom(metaObjectStub.ObjectType))
					{
						// Null means the group cannot be modified. Such groups are only read and
						// reported, never changed.
						AlarmGroupObject alarmGroupObject = GetModifiableAlarmGroup(metaObjectStub);
						if (null != alarmGroupObject)
						{
							// we can change the object
							bool bAmbiguityResolved = alarmGroupObject.DistributeInternalAlarmIDs();
							// DistributeInternalAlarmIDs reports whether it changed any id. The
							// warning depends on that, but the object is written back in both
							// cases, matching the GetObjectToModify call.
							if (bAmbiguityResolved)
							{
								// ambiguity has been solved create a warning message
								string text = string.Format(AlarmConfigurationObjects.Strings.AlarmInternalIds_Ambiguity_Resolved, alarmGroupObject.MetaObject.Name);
								AddAlarmGroupObjectWarning(text, alarmGroupObject);
							}
							SystemInstances.ObjectMgr.SetObject(alarmGroupObject.MetaObject, true, null);
						}
						else
						{
							// we are only allowed to read this object 
							alarmGroupObject = (AlarmGroupObject)SystemInstances.ObjectMgr.GetObjectToRead(metaObjectStub.ProjectHandle,metaObjectStub.ObjectGuid).Object;
							if (alarmGroupObject.ContainsAmbigousAlarmIDs())
							{
								// object contains ambiguous alarm ids and we cannot change it; create a warning message
								Version compilerSpecificVersion = version3_5_1;
								ICompilerVersionManager3 compilerVersMan3 = CompilerVersionManager as ICompilerVersionManager3;
								if (null != compilerVersMan3)
								{
									// The warning shows the version as mapped by
									// ICompilerVersionManager3 when that interface is present,
									// otherwise the internal 3.5.1.
									compilerSpecificVersion = compilerVersMan3.MapFromInternalToOEM(version3_5_1);
								}
								string message = string.Format(AlarmConfigurationObjects.Strings.AlarmInternalIds_Ambiguity_ResolutionFailed, alarmGroupObject.MetaObject.Name, compilerSpecificVersion);
								AddAlarmGroupObjectWarning(message, alarmGroupObject);
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// add a warning to the message storage because of an problem with alarm ids
		/// </summary>
		/// <param name="text">text of the message to apeear in the messages window</param>
		/// <param name="ago">object which has the problem</param>
		private void AddAlarmGroupObjectWarning(string text, AlarmGroupObject ago)
		{
			Debug.Assert(null != text, "text != null");
			Debug.Assert(null != ago, "ago != null");
			
			IMessageCategory mc = AlarmManagementMessageCategory.Singleton;
			AlarmManagementMessage warning = new AlarmManagementMessage(text, ago.MetaObject.ProjectHandle, ago.MetaObject.ObjectGuid, 0L, Severity.Warning);
			SystemInstances.MessageStorage.AddMessage(mc, warning);
		}

		/// <summary>
		/// determine if the given object belongs to a modifiable project
		/// </summary>
		/// <param name="mos">object which guid and project we want to determine</param>
		/// <returns>if the object belongs to a modifiable project a reference to the object is returned otherwise
		/// null is returned.</returns>
		private AlarmGroupObject GetModifiableAlarmGroup(IMetaObjectStub mos)
		{
			Debug.Assert(null != mos, "mos != null");
			try
			{
				// Every exception here yields null, not only a project or object that cannot be
				// modified.
				return (AlarmGroupObject) SystemInstances.ObjectMgr.GetObjectToModify(mos.ProjectHandle, mos.ObjectGuid).Object;
			}
			catch
			{
				// if the project or the object is not modifiable null is simply returned
				return null;
			}
		}
		/// <summary>
		/// a new primary project exists
		/// </summary>
		private void OnEngine_PrimaryProjectSwitched(IProject oldProject, IProject newProject)
		{
			// remove PS subscription from old primary resource
			IObjectManager8 objectMgr8 = SystemInstances.ObjectMgr as IObjectManager8;
			// Project structure events need IObjectManager8. Without it no project structure
			// subscription is made.
			if (null != objectMgr8)
			{
				if (null != _projectStructure)
				{
					// unsubscribe from project structure events
					_projectStructure.Changed -= new EventHandler<PSChangedEventArgs>(ProjectStructure_OnProjectChanged);
					_projectStructure = null;
				}
				if (null != newProject)
				{
					// subscribe to project structure events
					_projectStructure = objectMgr8.GetProjectStructure(newProject.Handle);
				}
				if (null != _projectStructure)
				{
					_projectStructure.Changed += new EventHandler<PSChangedEventArgs>(ProjectStructure_OnProjectChanged);
				}
			}
		}
		/// <summary>
		/// perform checks based on the changes in the project structures
		/// <list type="bullet">
		/// <item>
		/// <description>
		/// Add predefined child objects:
		/// In case an AlarmConfigurationObject is added to the project add the predefined (virtual) child objects (alarm classes, storage etc)
		/// </description>
		/// </item>
		/// </list>
		/// </summary>
		/// <param name="sender">the source of the event; a <see cref="IProjectStructure"/> object.</param>
		/// <param name="e"><see cref="PSChangedEventArgs"/> which describes the global changes. To see the changes refer to <see cref="IProjectStructure.ActualChanges"/> in which you can find all the recursive changes</param>
		private void ProjectStructure_OnProjectChanged(object sender, PSChangedEventArgs e)
		{
			#region PS - Event analysis and actions
			// An empty change list is ignored. Changes[0] describes the root node and the later
			// entries its recursive children.
			if (1 <= e.Changes.Length)
			{
				// add the predefinied child objects
				AddAdditionalAlarmConfigurationObjects(e.Changes);
				if (PSChangeAction.Added == e.Changes[0].Action)
				{
					//loop through all added child objects and search for alarm group objects so we can release the alarm class references because these relations will be lost
					// we start at index 1 because we want to skip the event for the root node
					for (int i = 1; i < e.Changes.Length; ++i)
					{
						if (PSChangeAction.RelationsUpdated == e.Changes[i].Action && typeof(IAlarmGroupObject).IsAssignableFrom(e.Changes[i].AffectedNode.ObjectType))
						{
							// we assume this is an AlarmGroupObject. Try to modify it
							IMetaObject metaObject = null;
							try
							{
								// A node that cannot be modified throws here. metaObject then
								// stays null and the node is skipped.
								metaObject = SystemInstances.ObjectMgr.GetObjectToModify(e.Changes[i].AffectedNode.ProjectHandle, e.Changes[i].AffectedNode.ObjectGuid);
							}
							catch
							{
								// object not modifieable; we do not need to refresh/relase the AlarmClass references since this information
								// is not saved on AlarmGroupObjects
							}
							if (null != metaObject)
							{
								AlarmGroupObject ago = metaObject.Object as AlarmGroupObject;
								if (null != ago)
								{
									ago.ReleaseAlarmClassReferences(e.Changes[i].AffectedNode.ProjectHandle);
								}
								// Written back even when the object is not an AlarmGroupObject, so
								// each successful GetObjectToModify is matched by SetObject.
								SystemInstances.ObjectMgr.SetObject(metaObject, true, null);
							}
						}
					}
				}
			}
			#endregion
		}

		/// <summary>
		/// change the behavior of ObjectMgr.ObkectAdding
		/// </summary>
		private void OnObjectMgr_ObjectAdding(object sender, ObjectAddingEventArgs e)
		{
			// add getuniquieidgenerator to the object which should use special ids
			UpdateLanguageModelGuids(e.Object as IUpdateableGuids);
			
			// e.Object is the instance being added, so the text list reference set on it here is
			// part of what gets added.
			CreateOrInvalidateTextlist(e);
		}
		
		#region events

		/// <summary>
		/// changed behavior of the object added
		/// </summary>
		/// <param name="sender">event sender</param>
		/// <param name="e">triggered by <see cref="IObjectManager.AddObject(int,Guid,Guid,IObject,string)"/></param>
		private void ObjectMgr_ObjectAdded(object sender, ObjectEventArgs e)
		{
			// mo is reused: first the added object, then, for alarm configurations, its owning
			// application object.
			IMetaObjectStub mo = SystemInstances.ObjectMgr.GetMetaObjectStub(e.ProjectHandle, e.ObjectGuid);

			if (typeof(IAlarmConfigurationObject).IsAssignableFrom(mo.ObjectType))
			{
				IObjectManagerUtilities oma = AlarmCommon.ObjectManagerUtilities;

				// The library and the task go to the application that owns the configuration. A
				// configuration with no owning application gets neither.
				mo = oma.FindOwningObject(e.ProjectHandle, e.ObjectGuid, typeof(ApplicationObject.IApplicationObject));
				if (null != mo)
				{
					Guid applObjGuid = mo.ObjectGuid;

					LibraryUtility.TryToInsertAlarmManagerLibrary(e.ProjectHandle, applObjGuid);

					ITaskConfigUtilities taskCfgUtils = (ITaskConfigUtilities) ComponentManager.Singleton.CreateInstance(Guids.TASK_CONFIG_UTILITIES);
					
					// Initialized with the configuration's guid, not with the application guid
					// found above.
					taskCfgUtils.Initialize(e.ProjectHandle, e.ObjectGuid);

					ITaskConfigUtilities2 ti2 = taskCfgUtils as ITaskConfigUtilities2;
					// Both branches add the same task with the same program call and priority 50.
					// The ITaskConfigUtilities2 overload takes one extra boolean, passed as false.
					if (null == ti2)
					{
						taskCfgUtils.AddTask("AlarmManager.Alarm_Prg", "AlarmManagerTask", "alarmmanager", 50, false);
					}
					else
					{
						ti2.AddTask("AlarmManager.Alarm_Prg", "AlarmManagerTask", "alarmmanager", 50, false, false);
					}
				}
			}

			if (null != mo)
			{
				CheckVisuRelevantAlarmObjectChanged(mo.ObjectType, e.ProjectHandle, e.ObjectGuid, e.ObjectGuid);
			}
		}

		/// <summary>
		/// changed behavior of the object removed
		/// </summary>
		/// <param name="sender">event sender</param>
		/// <param name="e">triggered by IObjectManager.RemoveObject and IObjectManager.RemoveObjects.</param>
		private void ObjectMgr_ObjectRemoved(object sender, ObjectRemovedEventArgs e)
		{
			// The search for the owning application starts from the parent of the removed object.
			CheckVisuRelevantAlarmObjectChanged(e.MetaObject.Object.GetType(), e.MetaObject.ProjectHandle, e.MetaObject.ObjectGuid, e.MetaObject.ParentObjectGuid);
		}

		/// <summary>
		/// during download write some information to the database file based alarm storage object
		/// </summary>
		/// <param name="sender">event sender</param>
		/// <param name="e">containing information of this event</param>
		private void OnOnlineMgr_DuringApplicationDownload(object sender, OnlineEventArgs e)
		{
			OnlineDownloadEventArgs2 eo = e as OnlineDownloadEventArgs2;
			// Only OnlineDownloadEventArgs2 carries a download exception. Plain OnlineEventArgs
			// are treated as a successful download.
			if (null != eo && null != eo.DownloadException)
			{
				// download not successfully no need to call the global method
				return;
			}

			Debug.Assert(null != SystemInstances.Engine.Projects.PrimaryProject);
			Guid applObjGuid = e.GuidObject;
			List<IObject> objectList = AlarmCommon.ObjectManagerUtilities.GetAllObjects(SystemInstances.Engine.Projects.PrimaryProject.Handle, typeof(IAlarmConfigurationObject), applObjGuid);
			// With zero or several alarm configurations under the application, nothing is passed
			// on.
			if (1 == objectList.Count)
			{
				// we only need to handle this event in case one AlarmConfigurationObject is in the project
				List<IObject> objectList2 = AlarmCommon.ObjectManagerUtilities.GetAllObjects(objectList[0].MetaObject.ProjectHandle, typeof(IDatabaseFileAlarmStorageObject), objectList[0].MetaObject.ObjectGuid);
				if (null != objectList2)
				{
					// DatabaseFileAlarmStorageObject exists
					foreach (IObject o in objectList2)
					{
						// Only the concrete DatabaseFileAlarmStorageObject receives
						// OnDuringDownload. Other implementations of the interface are skipped.
						if (o is DatabaseFileAlarmStorageObject)
						{
							DatabaseFileAlarmStorageObject dfaso = (DatabaseFileAlarmStorageObject)o;
							dfaso.OnDuringDownload(e);
						}
					}
				}
			}
		}
		#endregion
		
		/// <summary>
		/// adds additional alarm configuration objects in relation to the project structure changes
		/// <list type="bullet">
		/// <item>
		/// <description>
		/// Add predefined child objects:
		/// In case an AlarmConfigurationObject is added to the project add the predefined (virtual) child objects (alarm classes, storage etc)
		/// </description>
		/// </item>
		/// </list>
		/// </summary>
		/// <param name="projectStructureChanges">the received events from the project structure
		/// (<see cref="IProjectStructure.ActualChanges"/>)</param>
		private void AddAdditionalAlarmConfigurationObjects(IPSChange[] projectStructureChanges)
		{
			#region predefined objects
			if (null != projectStructureChanges)
			{
				// Add predefined alarm class, alarmstorage etc.
				// this variables contain the information from all events which are added in this add serie; this is needed to ensure that
				// these child objects are added only if all other children are not added
				bool bAdded = false;
				// All flags are gathered over the whole series before deciding, because the root
				// and its recursive children arrive as separate entries.
				bool bRemoved = false;
				bool bOtherAlarmConfigurationObjectChanged = false;
				Guid alarmConfigurationObject = Guid.Empty;
				int iProjectHandle = 0;
				for (int i = 0; i < projectStructureChanges.Length; ++i)
				{
					if (typeof(IAlarmConfigurationObject).IsAssignableFrom(projectStructureChanges[i].AffectedNode.ObjectType))
					{
						// the change refers to an alarm configuration object
						if (PSChangeAction.Added == projectStructureChanges[i].Action)
						{
							// an alarm configuration object was added
							bAdded = true;
							// If several configurations are added in one series, the guid and
							// project handle of the last one are used.
							alarmConfigurationObject = projectStructureChanges[i].AffectedNode.ObjectGuid;
							iProjectHandle = projectStructureChanges[i].AffectedNode.ProjectHandle;
						}
						if (PSChangeAction.RelationsUpdated == projectStructureChanges[i].Action)
						{
							// an alarm configuration object was removed: the change type says "RelationsUpdated" because the
							// object is not physically deleted when it is removed
							bRemoved = true;
						}
					}
					else if (typeof(IAlarmGroupObject).IsAssignableFrom(projectStructureChanges[i].AffectedNode.ObjectType) ||
						typeof(IAlarmClassObject).IsAssignableFrom(projectStructureChanges[i].AffectedNode.ObjectType)||
						typeof(IAlarmStorageObject).IsAssignableFrom(projectStructureChanges[i].AffectedNode.ObjectType))
					{
						// in the project structure the possible recursive child changes to the parent but the parent structure
						// is not changed; so ensure the predefined objects are not added if another child objects were changed
						bOtherAlarmConfigurationObjectChanged = true;
					}
				}
				// Example: a series whose only alarm entry is the configuration's Added gets three
				// classes and one storage. The same series with any group, class or storage entry,
				// or with a RelationsUpdated on a configuration, gets none.
				if (bAdded && ! bRemoved )
				{
					// AlarmConfigurationObject was added only
					// if predefined objects were added then do not add them again
					// if objects are deleted and alarm config is added do not add them
					// if only object are changed do not add predefined objects
					if (!bOtherAlarmConfigurationObjectChanged)
					{
						// no child object was added add the predefined child objects:
						// warning, critical, info alarm class
						AddPredefinedAlarmClass(iProjectHandle, alarmConfigurationObject, Strings.AlarmClassErrorDefault_Name, "Error", 10, AcknowledgeMethod.Immediate);
						AddPredefinedAlarmClass(iProjectHandle, alarmConfigurationObject, Strings.AlarmClassWarningDefault_Name, "Warning", 30, AcknowledgeMethod.Standard);
						AddPredefinedAlarmClass(iProjectHandle, alarmConfigurationObject, Strings.AlarmClassInfoDefault_Name, "Info", 100, AcknowledgeMethod.Standard);
						// alarm storage
						AddPredefinedObject(iProjectHandle, Guids.ALARM_STORAGE_OBJECT, alarmConfigurationObject, Strings.AlarmStorageDefault_Name, "AlarmStorage");
					}
				}
			}
			#endregion
		}
		
		/// <summary>
		/// adds a AlarmClass with the given priority and name, checks if name is valid
		/// </summary>
		/// <param name="iProjectHandle">Handle of the project</param>
		/// <param name="gdAlarmConfiguration">AlarmConfigurationObject where the AlarmClass object is to be added</param>
		/// <param name="stLocalizedName">translated version of the AlarmClass' name</param>
		/// <param name="stDefaultName">default name of the AlarmClass</param>
		/// <param name="byPriority">the priority (according to IEC)</param>
		/// <param name="eAcknowledgeMethod">the acknowledge method of the AlarmClass</param>
		private void AddPredefinedAlarmClass(int iProjectHandle, Guid gdAlarmConfiguration, string stLocalizedName, string stDefaultName, byte byPriority, AcknowledgeMethod eAcknowledgeMethod)
		{
			string stObjectName = stLocalizedName;
			if (!AlarmConfigurationChildObject.IsValidObjectName(stObjectName))
			{
				stObjectName = stDefaultName;
			}

			// Each call creates a new instance under a fresh guid, so every call adds a separate
			// class.
			IAlarmClassObject classObject = (IAlarmClassObject) ComponentManager.Singleton.CreateInstance(Guids.ALARM_CLASS_OBJECT);
			classObject.Priority = byPriority;
			classObject.AcknowledgeMethod = eAcknowledgeMethod;
			SystemInstances.ObjectMgr.AddObject(iProjectHandle, gdAlarmConfiguration, Guid.NewGuid(), classObject, stObjectName, -1);

		}
		/// <summary>
		/// adds a predefined object with the given implementing class and localized name and name, checks if name is valid
		/// </summary>
		/// <param name="iProjectHandle">Handle of the project</param>
		/// <param name="gdImplementingClass">guid of the object's implementing class</param>
		/// <param name="gdAlarmConfiguration">AlarmConfigurationObject where the object is to be added</param>
		/// <param name="stLocalizedName">translated version of the object's name</param>
		/// <param name="stDefaultName">default name of the object</param>
		private void AddPredefinedObject(int iProjectHandle, Guid gdImplementingClass, Guid gdAlarmConfiguration, string stLocalizedName, string stDefaultName)
		{
			string stObjectName = stLocalizedName;
			if (!AlarmConfigurationChildObject.IsValidObjectName(stObjectName))
			{
				stObjectName = stDefaultName;
			}

			IObject obj = (IObject) ComponentManager.Singleton.CreateInstance(gdImplementingClass);
			SystemInstances.ObjectMgr.AddObject(iProjectHandle, gdAlarmConfiguration, Guid.NewGuid(), obj, stObjectName, -1);
		}

		/// <summary>
		/// if the Object to add is a IUpdateableGuids call UpdateGuids. This causes the object to get a
		/// new unique id generator</summary>
		/// <param name="updateableGuids">object to be updated</param>
		private void UpdateLanguageModelGuids(IUpdateableGuids updateableGuids)
		{
			// Objects that do not implement IUpdateableGuids arrive as null and are left
			// unchanged.
			if (null != updateableGuids)
			{
				updateableGuids.UpdateGuids();
			}
		}
		
		/// <summary>creates a text list for an added alarm group without text list reference, otherwise
		/// resets the reference to the name of the added alarm group</summary>
		private void CreateOrInvalidateTextlist(ObjectAddingEventArgs e)
		{
			AlarmGroupObject alarmGroup = e.Object as AlarmGroupObject;
			if(alarmGroup != null)
			{
				String name = e.Name;
				NameGuidReference tlRef = alarmGroup.TextListReference;
				// A group without a reference gets a new text list under the same parent, named
				// after the group.
				if(tlRef == null)
				{
					ITextListObject textList = (ITextListObject)ComponentManager.Singleton.CreateInstance(GUID_TEXTLIST_OBJECT);
					// Created once, so every naming retry adds the list under this guid and the
					// reference below points at it.
					Guid textListGuid = Guid.NewGuid();
					int index = 0;
					bool OK = false;
					String actualName = null;
					// Names are tried as name, name_1 and so on up to name_99, at most 100
					// attempts. For example, with "Motor" and "Motor_1" taken, the list is named
					// "Motor_2". Any exception other than a name clash leaves both the loop and
					// the event handler.
					while(!OK && index < 100)
					{
						try
						{
							actualName = name;
							if(index > 0)
								actualName = string.Format("{0}_{1}", name, index);
							SystemInstances.ObjectMgr.AddObject(e.ProjectHandle, e.ParentObjectGuid, textListGuid, textList, actualName, -1);
							OK = true;
						}
						catch(ObjectNameNotUniqueException)
						{
							index ++;
						}
					}
					tlRef = new NameGuidReference(textListGuid, actualName);
				}
				else
					tlRef = new NameGuidReference(Guid.Empty, name);

				alarmGroup.TextListReference = tlRef;
			}
		}

		/// <summary>
		/// Refreshes the language model of each visualization in the owning application that has an
		/// alarm table or banner showing all alarm groups (for a group change) or all alarm classes
		/// (for a class change). Alarm class templates do not trigger this.
		/// </summary>
		internal static void CheckVisuRelevantAlarmObjectChanged(Type objectType, int iProjectHandle, Guid objectGuid, Guid applObjectSearchingGuid)
		{
			bool bIsAG = typeof(IAlarmGroupObject).IsAssignableFrom(objectType);
			bool bIsAC = typeof(IAlarmClassObject).IsAssignableFrom(objectType) && ! typeof(IAlarmClassTemplateObject).IsAssignableFrom(objectType);

			if (bIsAG || bIsAC)
			{
				IObjectManagerUtilities2 objecMgrUtils = (IObjectManagerUtilities2)	ComponentManager.Singleton.CreateInstance(Guids.OBJECT_MANAGER_UTILITIES);
				IMetaObjectStub applObjMos = objecMgrUtils.FindOwningObject(iProjectHandle, applObjectSearchingGuid, typeof(ApplicationObject.IApplicationObject));
				if (null != applObjMos)
				{
					List<IObject> objectList = objecMgrUtils.GetAllObjects(iProjectHandle, typeof(VisualObject.IVisualObject), applObjMos.ObjectGuid);
					VisualElem.IAlarmTableComplexElementDelegate alarmDelegate = null;
					foreach (IObject obj in objectList)
					{
						VisualObject.IVisualObject vo = (VisualObject.IVisualObject)obj;
						bool bVisuElemContainsAlarm = false;
						VisualElem.IVisualElemList veList = vo.VisualElemList;
						foreach (VisualElem.IVisualElem ve in veList)
						{
							if (ve.TypeName.Equals("VisuFbElemAlarmTable", StringComparison.OrdinalIgnoreCase) || ve.TypeName.Equals("VisuFbElemAlarmBanner", StringComparison.OrdinalIgnoreCase))
							{
								// One delegate is created on first use and re-initialized for each
								// matching element.
								if (null == alarmDelegate)
								{
									// create delegate for the alarm table complex element
									alarmDelegate = (VisualElem.IAlarmTableComplexElementDelegate)ComponentManager.Singleton.CreateInstance(Guids.ALARMTABLE_COMPLEX_ELEMENT_DELEGATE);
								}
								alarmDelegate.Initialize(ve);
								string allEntries = null;
								if (bIsAG)
								{
									allEntries = alarmDelegate.GetAlarmGroups();
								}
								else if (bIsAC)
								{
									allEntries = alarmDelegate.GetAlarmClasses();
								}
								// An element counts only when its entry equals the "all" value. An
								// element that lists a fixed selection does not cause a refresh.
								bVisuElemContainsAlarm = (alarmDelegate.GetAllValue().Equals(allEntries));
								if (bVisuElemContainsAlarm)
								{
									// One matching element is enough to refresh the whole
									// visualization.
									break;
								}
							}
						}
						// Only visualizations that provide a language model are refreshed, even if
						// they contain a matching element.
						if (bVisuElemContainsAlarm && obj is ILanguageModelProvider)
						{
							ILanguageModelProvider lmProvider = (ILanguageModelProvider)obj;
							SystemInstances.LanguageModelMgr.PutLanguageModel(lmProvider, true);
						}
					}
				}
			}
		}
		
		/// <summary>GUID of textlist plugin. This object is created when an alarm group is created.</summary>
		private readonly static Guid GUID_TEXTLIST_OBJECT = new Guid("{2BEF0454-1BD3-412a-AC2C-AF0F31DBC40F}");
	}

	/// <summary>
	/// unique id generator based on the default implementation
	/// </summary>
	internal sealed class LocalUniqueIdGenerator : PELTELOR.ElreVia.Utilities.DefaultUniqueIdGenerator, IUniqueIdGenerator
	{
		public LocalUniqueIdGenerator()
		{
		}

		#region IUniqueIdGenerator Members

		/// <summary>
		/// Each explicit interface member forwards to the DefaultUniqueIdGenerator base member of
		/// the same name.
		/// </summary>
		void IUniqueIdGenerator.Reset()
		{
			base.Reset();
		}

		long IUniqueIdGenerator.GetNext(bool changed)
		{
			return base.GetNext(changed);
		}

		void IUniqueIdGenerator.Use(long id)
		{
			base.Use(id);
		}

		bool IUniqueIdGenerator.IsUsed(long id)
		{
			return base.IsUsed(id);
		}

		void IUniqueIdGenerator.RestoreFromString(string s)
		{
			base.RestoreFromString(s);
		}

		string IUniqueIdGenerator.StoreToString()
		{
			return base.StoreToString();
		}

		#endregion
	}
}
