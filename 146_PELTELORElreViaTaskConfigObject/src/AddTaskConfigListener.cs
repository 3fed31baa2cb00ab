using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using System;
using System.Linq;
using PELTELOR.ElreVia.TaskConfig;

namespace PELTELOR.ElreVia.TaskConfigObject
{
	/// <summary>
	/// This class is a system interface that listens to PrimaryProjectSwitchedEvents from the engine  and starts up the listening for
	/// ObjectAddedEvents from the ObjectManager.
	/// <para>The existence of this interface is forced by the application.</para>
	/// </summary>
	[TypeGuid("{48e6fff6-94fa-4367-9a53-42f48eb02046}")]
	[SystemInterface("PELTELOR.ElreVia.TaskConfigObject.AddTaskConfigListener")]
	public class AddTaskConfigListener
	{
		private bool _bAttachedToEngine;
		private bool _bAttachedToObjectMgr;
		private bool _bAttachedToCompilerVersionMgr;

		// Unique GUIDs for each type cause compatibility problems with online change or EtherCat % addresses.
		// Thus we keep the guids on add from compiler version 3.4.4.0
		private static readonly Version KEEP_GUIDS_ON_ADD_MIN_VERSION = new Version(3, 4, 4, 0);

		/// <summary>
		/// Constructor, is used to initialize the registration of the eventhandler for the event PrimaryProjectChanged.
		/// </summary>
		public AddTaskConfigListener()
		{
			if (ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IEngine).FullName))
			{
				AttachToEngine();
			}

			if (ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IObjectManager).FullName))
			{
				AttachToObjectMgr();
			}

			if (ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(ICompilerVersionManager).FullName))
			{
				AttachToCompilerVersionMgr();
			}

			// The creation event is watched only while at least one of the three services is still
			// unattached. OnSystemInstanceCreated unsubscribes once all three are attached.
			if (!_bAttachedToEngine || !_bAttachedToObjectMgr || !_bAttachedToCompilerVersionMgr)
			{
				ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated += OnSystemInstanceCreated;
			}
		}

		private void AttachToEngine()
		{
			// The flag makes the attach idempotent. The constructor and OnSystemInstanceCreated
			// can both reach this, and it prevents a second subscription to the same event.
			if (!_bAttachedToEngine)
			{
				SystemInstances.Engine.Projects.AfterPrimaryProjectSwitched += OnAfterPrimaryProjectSwitched;
				_bAttachedToEngine = true;
			}
		}

		private void AttachToObjectMgr()
		{
			if (!_bAttachedToObjectMgr)
			{
				SystemInstances.ObjectMgr.ObjectAdded += OnObjectAdded;
				SystemInstances.ObjectMgr.ObjectRenamed += OnObjectRenamed;
				_bAttachedToObjectMgr = true;
			}
		}

		private void AttachToCompilerVersionMgr()
		{
			if (!_bAttachedToCompilerVersionMgr)
			{
				var compilerVersionMgr = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName) 
					as ICompilerVersionManager2;
				// The flag is set only for an instance that implements ICompilerVersionManager2.
				// Otherwise every later instance creation retries the attach.
				if (compilerVersionMgr != null)
				{
					compilerVersionMgr.CompilerVersionChanged += OnCompilerVersionChanged;
					_bAttachedToCompilerVersionMgr = true;
				}
			}
		}

		/// <summary>
		/// This retries each attach whenever any system instance appears, because the services may
		/// be created after this listener.
		/// </summary>
		private void OnSystemInstanceCreated(Object sender, EventArgs e)
		{
			if (ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IEngine).FullName))
			{
				AttachToEngine();
			}

			if (ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IObjectManager).FullName))
			{
				AttachToObjectMgr();
			}

			if (ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(ICompilerVersionManager).FullName))
			{
				AttachToCompilerVersionMgr();
			}

			if (_bAttachedToEngine && _bAttachedToObjectMgr && _bAttachedToCompilerVersionMgr)
			{
				ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated -= OnSystemInstanceCreated;
			}
		}

		/// <summary>
		/// Is called when PrimaryProjectSwitched has occured. 
		/// Access the ObjectManager and assign the missing language model guids of every "TaskConfigObject" found inside the project.
		/// </summary>
		/// <param name="oldProject">The old project active</param>
		/// <param name="newProject">The new project active.</param>
		public void OnAfterPrimaryProjectSwitched(IProject oldProject, IProject newProject)
		{
			if (newProject != null)
			{
				int iPrjHandle = newProject.Handle;
				Guid[] arrObjectGuids = SystemInstances.ObjectMgr.GetAllObjects(iPrjHandle);
				foreach (Guid guid in arrObjectGuids)
				{
					IMetaObjectStub metaObject = SystemInstances.ObjectMgr.GetMetaObjectStub(iPrjHandle, guid);
					if (typeof(TaskConfigObject).IsAssignableFrom(metaObject.ObjectType))
					{
						IMetaObject obj = SystemInstances.ObjectMgr.GetObjectToRead(iPrjHandle, guid);
						TaskConfigObject taskConfigObject = obj.Object as TaskConfigObject;

						// Each of the three GUID groups is judged by its first member. A project
						// whose three markers are set is only read, never opened for modification.
						if (taskConfigObject.KIND_OF_TASK_ENUM_GUID == Guid.Empty
						    || taskConfigObject.PROFILER_GLOBAL_VARS_GUID == Guid.Empty
						    || taskConfigObject.PROFILER_IECTASKGETPROFILING_GUID == Guid.Empty)
						{
							try
							{
								// Opening for modification can fail, for example on a read-only
								// project.
								obj = SystemInstances.ObjectMgr.GetObjectToModify(iPrjHandle, guid);
							}
							catch
							{
								break; // Read-only project, etc.
							}

							if (obj == null)
							{
								break;
							}

							taskConfigObject = obj.Object as TaskConfigObject;

							// The seven task GUIDs are replaced together, keyed by
							// KIND_OF_TASK_ENUM_GUID, so a partly filled group keeps its other
							// values.
							if (taskConfigObject.KIND_OF_TASK_ENUM_GUID == Guid.Empty)
							{
								taskConfigObject.KIND_OF_TASK_ENUM_GUID = Guid.NewGuid();
								taskConfigObject.JITTER_DISTRIBUTION_STRUCT_GUID = Guid.NewGuid();
								taskConfigObject.TASK_STRUCT_GUID = Guid.NewGuid();
								taskConfigObject.TASK_CONFIG_INFO_STRUCT_GUID = Guid.NewGuid();
								taskConfigObject.TASK_GLOBAL_VARS_GUID = Guid.NewGuid();
								taskConfigObject.SETUP_CALL_POU_GUID = Guid.NewGuid();
								taskConfigObject.SYS_SETUP_POU_GUID = Guid.NewGuid();

								// In the worst case, the old language element has been stored with the project object meta data,  so remove the language model!
								SystemInstances.LanguageModelMgr.RemoveLanguageModelOfObject(iPrjHandle, LanguageModelContents.KIND_OF_TASK_ENUM_GUID_OLD);
								SystemInstances.LanguageModelMgr.RemoveLanguageModelOfObject(iPrjHandle, LanguageModelContents.JITTER_DISTRIBUTION_STRUCT_GUID_OLD);
								SystemInstances.LanguageModelMgr.RemoveLanguageModelOfObject(iPrjHandle, LanguageModelContents.TASK_STRUCT_GUID_OLD);
								SystemInstances.LanguageModelMgr.RemoveLanguageModelOfObject(iPrjHandle, LanguageModelContents.TASK_CONFIG_INFO_STRUCT_GUID_OLD);
								SystemInstances.LanguageModelMgr.RemoveLanguageModelOfObject(iPrjHandle, LanguageModelContents.TASK_CONFIG_INFO_STRUCT_GUID_OLD);
								SystemInstances.LanguageModelMgr.RemoveLanguageModelOfObject(iPrjHandle, LanguageModelContents.TASK_GLOBAL_VARS_GUID_OLD);
								SystemInstances.LanguageModelMgr.RemoveLanguageModelOfObject(iPrjHandle, LanguageModelContents.SETUP_CALL_POU_GUID_OLD);
								SystemInstances.LanguageModelMgr.RemoveLanguageModelOfObject(iPrjHandle, LanguageModelContents.SYS_SETUP_POU_GUID_OLD);
							}

							// The profiler group is keyed by PROFILER_GLOBAL_VARS_GUID and is
							// filled independently of the task group.
							if (taskConfigObject.PROFILER_GLOBAL_VARS_GUID == Guid.Empty)
							{
								taskConfigObject.PROFILER_GLOBAL_VARS_GUID = Guid.NewGuid();
								taskConfigObject.PROFILER_INIT_CODE_GUID = Guid.NewGuid();
								taskConfigObject.PROFILER_CYCLE_CODE_GUID = Guid.NewGuid();
								taskConfigObject.PROFILER_FB_GUID = Guid.NewGuid();
								taskConfigObject.PROFILER_METHOD_RESET_GUID = Guid.NewGuid();
								taskConfigObject.PROFILER_METHOD_STARTTIMING_GUID = Guid.NewGuid();
								taskConfigObject.PROFILER_METHOD_STOPTIMING_GUID = Guid.NewGuid();
							}

							if (taskConfigObject.PROFILER_IECTASKGETPROFILING_GUID == Guid.Empty)
							{
								taskConfigObject.PROFILER_IECTASKGETPROFILING_GUID = Guid.NewGuid();
							}

							// The new GUIDs are stored only here, once per object that needed
							// them.
							SystemInstances.ObjectMgr.SetObject(obj, true, null);
						}
					}
				}
			}
		}

		private void OnCompilerVersionChanged(object sender, CompilerVersionChangedEventArgs args)
		{
			if (args.PreviousCompilerVersion < KEEP_GUIDS_ON_ADD_MIN_VERSION 
                || args.NewCompilerVersion >= KEEP_GUIDS_ON_ADD_MIN_VERSION)
			{
				return;
			}
				
			if (SystemInstances.Engine.Projects.PrimaryProject == null) return;
			var iPrjHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
			var arrObjectGuids = SystemInstances.ObjectMgr.GetAllObjects(iPrjHandle);
		    foreach (Guid guid in arrObjectGuids)
		    {
		        var metaObject = SystemInstances.ObjectMgr.GetMetaObjectStub(iPrjHandle, guid);
				// Only task configuration objects are touched. An object that cannot be opened for
				// modification is skipped, and the rest are still processed.
				if (!typeof(TaskConfigObject).IsAssignableFrom(metaObject.ObjectType)) continue;
			    IMetaObject obj;
			    try
			    {
			        obj = SystemInstances.ObjectMgr.GetObjectToModify(iPrjHandle, guid);
			    }
			    catch { continue; }
			    
				// The object's language model is dropped before its GUIDs change, so no elements
				// stay registered under the old ones.
				SystemInstances.LanguageModelMgr.RemoveLanguageModelOfObject(iPrjHandle, guid);

			    var taskConfigObject = obj.Object as TaskConfigObject;
				
				taskConfigObject.KIND_OF_TASK_ENUM_GUID = Guid.NewGuid();
				taskConfigObject.JITTER_DISTRIBUTION_STRUCT_GUID = Guid.NewGuid();
				taskConfigObject.TASK_STRUCT_GUID = Guid.NewGuid();
				taskConfigObject.TASK_CONFIG_INFO_STRUCT_GUID = Guid.NewGuid();
				taskConfigObject.TASK_GLOBAL_VARS_GUID = Guid.NewGuid();
				taskConfigObject.SETUP_CALL_POU_GUID = Guid.NewGuid();
				taskConfigObject.SYS_SETUP_POU_GUID = Guid.NewGuid();
				taskConfigObject.PROFILER_GLOBAL_VARS_GUID = Guid.NewGuid();
				taskConfigObject.PROFILER_INIT_CODE_GUID = Guid.NewGuid();
				taskConfigObject.PROFILER_CYCLE_CODE_GUID = Guid.NewGuid();
				taskConfigObject.PROFILER_FB_GUID = Guid.NewGuid();
				taskConfigObject.PROFILER_METHOD_RESET_GUID = Guid.NewGuid();
				taskConfigObject.PROFILER_METHOD_STARTTIMING_GUID = Guid.NewGuid();
				taskConfigObject.PROFILER_METHOD_STOPTIMING_GUID = Guid.NewGuid();
				taskConfigObject.PROFILER_IECTASKGETPROFILING_GUID = Guid.NewGuid();

			    SystemInstances.ObjectMgr.SetObject(obj, true, null);
		    }
		}
		
		/// <summary>
		/// Handler method for the event ObjectRenamed which is raised when an objects has been renamed.
		///  </summary> 
		public void OnObjectRenamed(Object sender, ObjectRenamedEventArgs e)
		{
			try
			{
				IMetaObjectStub metaObject = SystemInstances.ObjectMgr.GetMetaObjectStub(e.ProjectHandle, e.ObjectGuid);
		
				// Renaming an application changes the names used in its task configuration's
				// generated code, so its children are re-registered.
				if (typeof (IApplicationObject).IsAssignableFrom(metaObject.ObjectType) )
				
				{
					//the next is done for all children of this object that can be subject for language object
					//(and any childoobject behaves like this:) 
					//delete for each kind of child having a languagemodel the language object (change language element) 
					foreach(Guid guidChild in metaObject.SubObjectGuids)
					{
						IMetaObjectStub metaObjectChild = SystemInstances.ObjectMgr.GetMetaObjectStub(e.ProjectHandle, guidChild);
						if (typeof (ITaskConfigObject).IsAssignableFrom(metaObjectChild.ObjectType))
						{
							IMetaObject childObject = ElreVia.Core.SystemInstances.ObjectMgr.GetObjectToRead(e.ProjectHandle, guidChild);
							//reset the existing language element (unregister) because the old name is no more valid
							//next it will handled as an introduction of a new IEC language element
							SystemInstances.LanguageModelMgr.PutLanguageModel((childObject.Object as ITaskConfigObject), true); 
						}
					}
				}
			}
			catch{}
		}

		/// <summary>
		/// Method for the ObjectAdded event.
		/// </summary>
		/// <param name="sender">The sender of the ObjectAdded event.</param>
		/// <param name="e">The ObjectEventArgs containing the arguments</param>
		public void OnObjectAdded(Object sender, ObjectEventArgs e)
		{
			IMetaObjectStub mObj = SystemInstances.ObjectMgr.GetMetaObjectStub(e.ProjectHandle, e.ObjectGuid);

			if (typeof(TaskConfigObject).IsAssignableFrom(mObj.ObjectType))
			{
				IMetaObject obj = SystemInstances.ObjectMgr.GetObjectToRead(e.ProjectHandle, e.ObjectGuid);
				var taskConfigObject = obj.Object as TaskConfigObject;

				var compilerVersionMgr = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName) 
					as ICompilerVersionManager;
				if (taskConfigObject.KIND_OF_TASK_ENUM_GUID != Guid.Empty
				    && compilerVersionMgr != null 
				    && compilerVersionMgr.CompilerVersionToUse() >= KEEP_GUIDS_ON_ADD_MIN_VERSION)
				{
					// If the component was pasted via clipboard, keep the guids to retain online change / EtherCat \% address compatibility,
					// unless the source object still exists with the same guids
					var objectAddedEventArgs = e as ObjectAddedEventArgs;

					// Event args of another type skip the paste check and fall through to
					// regeneration.
					if (objectAddedEventArgs != null)
					{
						var pastedObject = objectAddedEventArgs.PastedObject;
						// An add that is not a paste keeps its GUIDs.
						if (pastedObject == null) return;

						// A paste from an object that still exists under another GUID is the one
						// case that can lead to regeneration. A source that is gone, or that has
						// the same GUID as the new object, keeps the pasted GUIDs.
						if (pastedObject.OldObjectGuid != e.ObjectGuid
						    && SystemInstances.ObjectMgr.ExistsObject(e.ProjectHandle, pastedObject.OldObjectGuid))
						{
							obj = SystemInstances.ObjectMgr.GetObjectToRead(e.ProjectHandle, pastedObject.OldObjectGuid);
							var sourceTaskConfigObject = obj.Object as TaskConfigObject;
							if (sourceTaskConfigObject == null) return;
							// KIND_OF_TASK_ENUM_GUID stands for the whole set. Only when the
							// source still holds the same value would two objects share GUIDs, so
							// only then does control fall through to regeneration.
							if (sourceTaskConfigObject.KIND_OF_TASK_ENUM_GUID != taskConfigObject.KIND_OF_TASK_ENUM_GUID)
							{
								return;
							}
						}
						else
						{
							return;
						}
					}
				}
				
				// The GUIDs are all replaced in a writable copy of the object, and then stored
				// with SetObject.
				obj = SystemInstances.ObjectMgr.GetObjectToModify(e.ProjectHandle, e.ObjectGuid);
				
				//....TaskConfigObject initialization, set guids for language model contents found the PLCConfig below
				taskConfigObject = obj.Object as TaskConfigObject;
				taskConfigObject.KIND_OF_TASK_ENUM_GUID = Guid.NewGuid();
				taskConfigObject.JITTER_DISTRIBUTION_STRUCT_GUID = Guid.NewGuid();
				taskConfigObject.TASK_STRUCT_GUID = Guid.NewGuid();
				taskConfigObject.TASK_CONFIG_INFO_STRUCT_GUID = Guid.NewGuid();
				taskConfigObject.TASK_GLOBAL_VARS_GUID = Guid.NewGuid();
				taskConfigObject.SETUP_CALL_POU_GUID = Guid.NewGuid();
				taskConfigObject.SYS_SETUP_POU_GUID = Guid.NewGuid();
				taskConfigObject.PROFILER_GLOBAL_VARS_GUID = Guid.NewGuid();
				taskConfigObject.PROFILER_INIT_CODE_GUID = Guid.NewGuid();
				taskConfigObject.PROFILER_CYCLE_CODE_GUID = Guid.NewGuid();
				taskConfigObject.PROFILER_FB_GUID = Guid.NewGuid();
				taskConfigObject.PROFILER_METHOD_RESET_GUID = Guid.NewGuid();
				taskConfigObject.PROFILER_METHOD_STARTTIMING_GUID = Guid.NewGuid();
				taskConfigObject.PROFILER_METHOD_STOPTIMING_GUID = Guid.NewGuid();
				taskConfigObject.PROFILER_IECTASKGETPROFILING_GUID = Guid.NewGuid();

				SystemInstances.ObjectMgr.SetObject(obj, true, null);
			}
		}

	}
}
