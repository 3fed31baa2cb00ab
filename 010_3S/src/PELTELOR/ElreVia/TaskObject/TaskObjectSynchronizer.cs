using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.UserManagement;
using PELTELOR.ElreVia.TaskConfig;

namespace PELTELOR.ElreVia.TaskObject
{
	[SystemInterface("PELTELOR.ElreVia.TaskObject.TaskObjectSynchronizer")]
	[TypeGuid("{C077FAC5-08A2-47E5-AF45-1B28FCA6E29E}")]
	public partial class TaskObjectSynchronizer
	{
		private IProjectStructure _projectStructure;
		private bool _inProjectStructureChanged;
		private bool _bInEqualize;
		private bool _bInOnObjectLoaded;

		/// <summary>
		/// Both the engine and the object manager must exist before subscribing; otherwise this
		/// waits for SystemInstanceCreated.
		/// </summary>
		public TaskObjectSynchronizer()
		{
			if(ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IEngine).FullName) && ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IObjectManager).FullName))
			{
				AttachToEngine();
				AttachToObjectMgr();
			}
			else
				ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated += OnSystemInstanceCreated;
		}

		void OnSystemInstanceCreated(object sender, EventArgs e)
		{
			if(ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IEngine).FullName) && ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IObjectManager).FullName))
			{
				AttachToEngine();
				AttachToObjectMgr();
				// Unsubscribes only after both instances were found, so attaching happens once.
				ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated -= OnSystemInstanceCreated;
			}
		}

		private void AttachToEngine()
		{
			SystemInstances.Engine.Projects.PrimaryProjectSwitched += new PrimaryProjectSwitchedEventHandler(OnPrimaryProjectSwitched);
		}

		private void AttachToObjectMgr()
		{
			SystemInstances.ObjectMgr.ObjectLoaded += new ObjectEventHandler(OnObjectLoaded);
		}

		#region Attache ProjectStructure event to synchronize TaskObjectsCalls

		void OnPrimaryProjectSwitched(IProject oldProject, IProject newProject)
		{
			// Only the structure of the project being left is detached; a structure from another
			// project stays subscribed.
			if(oldProject != null && _projectStructure != null)
				if(oldProject.Handle == _projectStructure.ProjectHandle)
				{
					_projectStructure.Changed -= OnProjectStructureChanged;
					_projectStructure = null;
				}
			if(newProject != null)
			{
				IObjectManager8 objMgr = SystemInstances.ObjectMgr as IObjectManager8;
				if(objMgr != null)
				{
					// Without IObjectManager8 no structure is watched, and structure changes are
					// not synchronized.
					_projectStructure = objMgr.GetProjectStructure(newProject.Handle);
					_projectStructure.Changed += OnProjectStructureChanged;
				}
			}
		}

		void OnProjectStructureChanged(object sender, PELTELOR.ElreVia.Core.Objects.PSChangedEventArgs e)
		{
			// Adding and removing call objects here raises Changed again, and so does
			// OnObjectLoaded; this flag keeps those nested events from being processed.
			if(_inProjectStructureChanged || _bInOnObjectLoaded)
				return;
			try
			{
				_inProjectStructureChanged = true;
				// All moved or added roots are collected before any change is handled, so the
				// second pass can look up ancestors from any change in the batch.
				HashSet<Guid> moveOrAdditionRoots = new HashSet<Guid>();//contains (in setting phase) all Task- and POUCallObject that are moved/copied/added
				//in this collection we want to collect roots of sub hierarchies that were added recently (copy) or were moved
				foreach(IPSChange change in e.Changes)
					if(change.Action == PSChangeAction.Added || change.Action == PSChangeAction.Moved)
						moveOrAdditionRoots.Add(change.AffectedNode.ObjectGuid);
				foreach(IPSChange change in e.Changes)
				{
					// A changed task rebuilds its call objects from its POU list. A changed call
					// entry under a moved or added root does the same for its task; otherwise the
					// task's POU list is rebuilt from its call entries.
					if(typeof(TaskObject).IsAssignableFrom(change.AffectedNode.ObjectType))
						EqualizeTaskCallObjects(change.AffectedNode.ProjectHandle, change.AffectedNode.ObjectGuid);
					else if(typeof(TaskPOUCallObject).IsAssignableFrom(change.AffectedNode.ObjectType)) //if change is concrete a TaskPOUCallObject X
					{//if X not have add or move parents then equalize only the parent list
					 //if X has add or move parents then equalize the complete Tasks but not only the parent of X
						
						if(IsPartOfMovedOrRenamedSubTree(change.AffectedNode, moveOrAdditionRoots))
							EqualizeTaskCallObjects(change.AffectedNode.ProjectHandle, change.AffectedNode.ParentNode.ObjectGuid);
						else
							EqualizeTaskCallList(change.AffectedNode.ProjectHandle, change.AffectedNode.ParentNode.ObjectGuid);
					}
					//this was necessary because in replace objects there is no add on project structure for sub hierarchy elements
					else if(change.Action == PSChangeAction.Replaced)
						EqualizeTaskCallObjectsRecursively(change.AffectedNode);
				}
			}
			finally
			{
				_inProjectStructureChanged = false;
			}
		}
		//this was necessary because in replace objects there is no add on project structure for sub hierarchy elements
		private void EqualizeTaskCallObjectsRecursively(IPSNode node)
		{
			foreach(IPSNode subNode in node.GetNodes())
			{
				if(typeof(TaskObject).IsAssignableFrom(subNode.ObjectType))
					EqualizeTaskCallObjects(subNode.ProjectHandle, subNode.ObjectGuid);
				else
					EqualizeTaskCallObjectsRecursively(subNode);
			}
		}
		//there check if the node is a TaskCallList or POUObject and node has a parent that was moved recently
		private bool IsPartOfMovedOrRenamedSubTree(IPSNode node, HashSet<Guid> moveOrAdditionRoots)
		{
			// With no moved or added roots, no ancestor walk is needed.
			if(moveOrAdditionRoots.Count == 0)
				return false;
			// The walk starts at the parent, so a node that is itself a root does not count.
			node = node.ParentNode;
			while(node != null)
			{
				if(moveOrAdditionRoots.Contains(node.ObjectGuid))
					return true;
				node = node.ParentNode;
			}
			return false;
		}

		#endregion

		#region Equalize-Methods:Synchronize all TaskObject-Calls -> all update to all synchronize owners

		//After generating POUs or real time update!
		private void EqualizeTaskCallObjects(int nProjectHandle, Guid guidTask)
		{
			// Removing and adding children raises structure events that could call back here.
			if(_bInEqualize)
				return;
			if(!IsTaskObject(nProjectHandle, guidTask)) return;//its possible to call that method for nodes from task libraries => exception in the next lines, because taskobject can cast to TaskCallListObject
			if(TaskCallsEqualized(nProjectHandle, guidTask)) return;
			IMetaObject objectTask = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, guidTask);
			// The flag is set only after the early returns, so those paths never leave it set.
			_bInEqualize = true;
			IUndoManager3 undoMgr = SystemInstances.ObjectMgr.GetUndoManager(nProjectHandle) as IUndoManager3;
			try
			{
                // Removing and re-adding run as one compound action, so a single undo reverts the
                // whole rebuild.
                undoMgr.BeginCompoundAction("xxxxx");
				TaskObject task = objectTask.Object as TaskObject;
				//remove all
				foreach(Guid guidChild in objectTask.SubObjectGuids)
					SystemInstances.ObjectMgr.RemoveObject(nProjectHandle, guidChild);
				//add all
				foreach(PouObject pou in task.POUs)
				{
					TaskPOUCallObject taskPouCall = new TaskPOUCallObject();
					//data
					taskPouCall.Id = pou.Id;
					taskPouCall.Comment = pou.Comment;

					// Each call object gets a fresh guid because the old children were all removed
					// above.
					SystemInstances.ObjectMgr.AddObject(nProjectHandle, guidTask, Guid.NewGuid(), taskPouCall, pou.Name, -1);							
				}
			}
			finally
			{
				undoMgr.EndCompoundAction();
				_bInEqualize = false;
			}
		}

		private static bool IsTaskObject(int nProjectHandle, Guid guidTask)
		{
			if(!SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, guidTask)) return false;
			IMetaObjectStub taskStub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guidTask);
			if(typeof(TaskObject).IsAssignableFrom(taskStub.ObjectType))
				return true;
			return false;
		}

		//After add a POU in the list or real time update!
		private void EqualizeTaskCallList(int nProjectHandle, Guid guidTask)
		{
			if(_bInEqualize)
				return;
			try
			{
				if(!IsTaskObject(nProjectHandle, guidTask)) return;
				IUndoManager undoMgr = SystemInstances.ObjectMgr.GetUndoManager(nProjectHandle);
				// Undo and redo restore task and entries together, so resyncing then would record
				// a new change.
				if(undoMgr.InUndo || undoMgr.InRedo) return;
				if(TaskCallsEqualized(nProjectHandle, guidTask)) return;
				IMetaObject objectTask = SystemInstances.ObjectMgr.GetObjectToModify(nProjectHandle, guidTask);
				if(objectTask == null) return;
				_bInEqualize = true;

				TaskObject task = objectTask.Object as TaskObject;
				task.POUs.Clear();
				foreach(Guid guidChild in objectTask.SubObjectGuids)
				{
					if(!SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, guidChild)) continue; // TaskObjektSynchronizer executed parallel to the clean-up on project close or during STRG+S (in UMGui->onObjectUpdated)
					IMetaObject objectPOU = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, guidChild);
					TaskPOUCallObject taskPouCall = objectPOU.Object as TaskPOUCallObject;
					// An entry with Id -1 gets the next id from the task's generator before it is
					// copied into the list.
					if(taskPouCall.Id == -1)
						taskPouCall.Id = task.UniqueIdGenerator.GetNext(true);

					PouObject pou = new PouObject();
					pou.Task = task;
					pou.Name = objectPOU.Name;

					//data
					pou.Id = taskPouCall.Id;
					pou.Comment = taskPouCall.Comment;

					task.POUs.Add(pou);
				}
				// Exceptions are swallowed, so a failed sync leaves the task as it was and never
				// stops the caller.
				SystemInstances.ObjectMgr.SetObject(objectTask, true, null);
			}
			catch{}
			finally
			{
				_bInEqualize = false;
			}
		}

		#endregion

		#region OnObjectLoaded: syncronize optimized invalid projects (eg. edited with old ElreVia V3.x version)

		void OnObjectLoaded(object sender, ObjectEventArgs e)
		{
			// Only objects of the primary project are synchronized on load.
			if(e.ObjectGuid == Guid.Empty || SystemInstances.Engine.Projects.PrimaryProject == null || SystemInstances.Engine.Projects.PrimaryProject.Handle != e.ProjectHandle) return;
			IMetaObjectStub metaStub = SystemInstances.ObjectMgr.GetMetaObjectStub(e.ProjectHandle, e.ObjectGuid);
			if(metaStub == null) return;
			if(typeof(TaskObject).IsAssignableFrom(metaStub.ObjectType))
			{
				if(!SystemInstances.ObjectMgr.ExistsObject(e.ProjectHandle, e.ObjectGuid)) return;
				if(TaskCallsEqualized(e.ProjectHandle, e.ObjectGuid)) return;
				IMetaObject objectTask = SystemInstances.ObjectMgr.GetObjectToRead(e.ProjectHandle, e.ObjectGuid);
				TaskObject task = objectTask.Object as TaskObject;

				IProject3 project = SystemInstances.Engine.Projects.GetProjectByHandle(e.ProjectHandle) as IProject3;
				// The dirty state before the additions is kept so that loading alone does not mark
				// the project as changed.
				bool bDirty = project.Dirty;
				bool bEqualized = false;
				var undoMgr = SystemInstances.ObjectMgr.GetUndoManager(e.ProjectHandle) as IUndoManager3;

				// Suppresses OnProjectStructureChanged while the call objects are added.
				_bInOnObjectLoaded = true;
				IUserManagement user = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IUserManagement).FullName) as IUserManagement;
				//Enable add to project structure
				ISession4 session = user != null ? user.GetSession(e.ProjectHandle) as ISession4 : null;//session should always be availabel because that method called in a the open project thread.
				try
				{
					// Promoting the session enables adding to the project structure; it is demoted
					// again in finally.
					if(session != null)
						session.Promote(null);
					foreach(IPouObject pou in task.POUs)
					{
						TaskPOUCallObject taskPouCall = new TaskPOUCallObject();
						taskPouCall.Id = pou.Id;
						taskPouCall.Comment = pou.Comment;
						bEqualized = true;
						// Each addition is removed from the undo list right away, so undo never
						// reaches past the loaded state.
						SystemInstances.ObjectMgr.AddObject(e.ProjectHandle, e.ObjectGuid, Guid.NewGuid(), taskPouCall, pou.Name, -1);
						// remove this action from the UndoList in oder to avoid Undo/Redo failures
						if(undoMgr != null)
							undoMgr.RemoveLastAction();
					}
				}
				catch
				{
					// The finally block still resets the flag, the dirty state and the session.
					return;
				}
				finally
				{
					_bInOnObjectLoaded = false;
					//Reset dirty flag
					if(!bDirty)
					{
						// The dirty flag is cleared only if the project was clean before and at
						// least one call object was added.
						if(bEqualized)
							project.SetDirty(false);
					}
					//Disable add to project structure
					if(session != null)
						session.Demote();
				}
			}
		}

		#endregion
	}
}
