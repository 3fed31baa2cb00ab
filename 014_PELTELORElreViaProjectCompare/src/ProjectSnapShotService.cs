/*
 * Creates snapshot projects of a source project that stay backed by the source's objects until
 * each object is about to change. A snapshot source lists every object Guid of the source, has the
 * engine create a new project in a fresh temp directory with itself as the project source, and
 * then watches the object manager's events. When a source object is modified, renamed, moved or
 * removed, or the source project closes, the matching node raises ObjectTakeOverRequired and is
 * marked taken, after which reading through it throws. Closing the snapshot project disposes the
 * source and deletes its directory on the next idle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ProjectCompare.Properties;
using PELTELOR.ElreVia.Utilities;
using Component = PELTELOR.ElreVia.Core.Components.Component;

namespace PELTELOR.ElreVia.ProjectCompare
{
	// class which represents the service which is used from other components

    [TypeGuid("{00B877BD-28D0-4256-8FF8-BC91C9EE47DC}")]
    public class ProjectSnapShotService : IProjectSnapShotService
    {
        /// <summary>
        /// Create a new "cached" project - "a copy"
        /// </summary>
        /// <param name="sourceProject">Source-Project</param>
        /// <returns>Number of the new project</returns>
        public int CreateSnapShotProject(int sourceProject)
        {
            // Always temporary and marked read-only; only the new project's handle is returned.
            MOSnapShot pss = new MOSnapShot(sourceProject, ProjectSourceFlags.Temporary, new[] { ProjectAttributes.ReadOnly });
			
			return pss.SnapshotHandle;

        }

		public ISnapshotProjectSource CreateSnapshotProjectSource(int sourceProject,
            														bool bProjectStructure, 
            														ProjectSourceFlags flags, params Guid[] projectAttributes)
		{
			ISnapshotProjectSource pss;
			// true builds a PSSnapShot, false a MOSnapShot whose nodes are MetaObjectSnapShotNode.
			if (bProjectStructure)
				pss = new PSSnapShot(sourceProject, flags, projectAttributes);
			else
				pss = new MOSnapShot(sourceProject, flags, projectAttributes);
			return pss;
		}
    }

	// base class for all snapshots
	internal abstract class SnapShotProjectSource<TDS, TNode> : ISnapshotProjectSource where TDS : SnapShotProjectSource<TDS, TNode>
				 																		where TNode : class
	{
		#region Variables
		/// <summary>
		/// Every source object by Guid, filled once in the constructor and cleared only by Dispose.
		/// </summary>
		private readonly Dictionary<Guid, SnapShotNode<TDS, TNode>> _nodesByGuid = new Dictionary<Guid, SnapShotNode<TDS, TNode>>();
		private readonly List<IProjectSourceNode> _rootNodes = new List<IProjectSourceNode>();
		private int _sourceHandle;
		private int _snapshotHandle;
		/// <summary>
		/// Dispose resets _snapshotHandle but keeps the ProjectClosed subscription, so this
		/// readonly copy lets that handler still recognise the snapshot project closing.
		/// </summary>
		private readonly int _snapshotProjectHandle;
		private readonly string _wcDir;
		private readonly ProjectSourceFlags _flags;
		#endregion

		public SnapShotProjectSource(int sourceHandle, ProjectSourceFlags flags, params Guid[] attributes)
		{
			// The two lifetimes exclude each other, so asking for both fails before any project is
			// touched.
			if (flags.HasFlag(ProjectSourceFlags.Temporary) && flags.HasFlag(ProjectSourceFlags.Persistent))
				throw new ArgumentException("Cannot combine ProjectSourceFlags Temporary and Persistent", "flags");

			_flags = flags;

			_sourceHandle = sourceHandle;
			//wir brauchen die Operation CreateProject die aber nur im neuen projects enthalten ist
			var prjs = SystemInstances.Engine.Projects as IProjects5;
			var objMgr = SystemInstances.ObjectMgr as IObjectManager15;
			if (prjs == null || objMgr == null)
				throw new InvalidOperationException(Resources.SnapshotRequiresNewerEngineAndObjectManager);

			var p = prjs.GetProjectByHandle(sourceHandle);
			// Runs before CreateProject, which receives this object as its project source, so the
			// node lists are complete by then.
			FillNodes();

			string wcDir = CreateWorkingDirectory();
			string profilename;
			Profile clientProfile;
			// When the source project has no profile, the active profile and its name are used
			// instead.
			objMgr.GetProfile(sourceHandle, out clientProfile, out profilename);
			if (clientProfile == null)
			{
				clientProfile = ComponentManager.Singleton.ActiveProfile;
				profilename = ComponentManager.Singleton.ActiveProfileName;
			}


			var snapshotProject = prjs.CreateProject(wcDir,
				   Path.GetFileName(p.Path),
				   profilename,
				   clientProfile,
				   this,
				   attributes);

			_wcDir = wcDir;

			_snapshotHandle = snapshotProject.Handle;
			_snapshotProjectHandle = _snapshotHandle;

			// Subscribed only after the project exists, so events raised during creation are not
			// handled.
			SubscribeToEvents();
		}

		#region ISnapshotProjectSource Members
		public int SourceHandle { get { return _sourceHandle; } }
		public int SnapshotHandle { get { return _snapshotHandle; } }
		#endregion

		#region PELTELOR_IProjectSource Members

		private void FillNodes()
		{
			var guids = SystemInstances.ObjectMgr.GetAllObjects(_sourceHandle);
			foreach (Guid guid in guids)
			{
				SnapShotNode<TDS, TNode> node = CreateNode(guid);
				// Add throws if a Guid were listed twice.
				_nodesByGuid.Add(guid, node);
				if (node.IsRootNode)
					_rootNodes.Add(node);
			}
		}

		protected abstract SnapShotNode<TDS, TNode> CreateNode(Guid guid);

		private void SubscribeToEvents()
		{
			SystemInstances.ObjectMgr.ObjectModifying += ObjectMgr_ObjectModifying;
			SystemInstances.ObjectMgr.ObjectPropertyModifying += ObjectMgr_ObjectPropertyModifying;
			SystemInstances.ObjectMgr.ObjectRemoving += ObjectMgr_ObjectRemoving;
			SystemInstances.ObjectMgr.ObjectRenaming += ObjectMgr_ObjectRenaming;
			SystemInstances.ObjectMgr.ObjectMoving += ObjectMgr_ObjectMoving;
			SystemInstances.ObjectMgr.ProjectClosing += ObjectMgr_ProjectClosing;
			SystemInstances.ObjectMgr.ProjectClosed += ObjectMgr_ProjectClosed;
		}

		private void UnsubscribeFromEvents()
		{
			//Wir duerfen hier nicht Projectclosed handeln sonst knallt es
			SystemInstances.ObjectMgr.ObjectModifying -= ObjectMgr_ObjectModifying;
			SystemInstances.ObjectMgr.ObjectPropertyModifying -= ObjectMgr_ObjectPropertyModifying;
			SystemInstances.ObjectMgr.ObjectRemoving -= ObjectMgr_ObjectRemoving;
			SystemInstances.ObjectMgr.ObjectRenaming -= ObjectMgr_ObjectRenaming;
			SystemInstances.ObjectMgr.ObjectMoving -= ObjectMgr_ObjectMoving;
			SystemInstances.ObjectMgr.ProjectClosing -= ObjectMgr_ProjectClosing;
		}

		private void ObjectMgr_ProjectClosed(object sender, ProjectClosedEventArgs e)
		{
			if (e.ProjectHandle == _snapshotProjectHandle)
			{
				Dispose();
				// The handler removes itself here because UnsubscribeFromEvents leaves it
				// attached; the temp directory is then deleted on the next idle, not while
				// closing.
				SystemInstances.ObjectMgr.ProjectClosed -= ObjectMgr_ProjectClosed;
				Application.Idle += Application_Idle;
			}
			else if (e.ProjectHandle == _sourceHandle)
			{
				// From now on no source event matches; the ProjectClosing handler has already
				// rescued the nodes.
				_sourceHandle = -1;
			}
		}

		void Application_Idle(object sender, EventArgs e)
		{
			try
			{
				//Spaeter loeschen, wenn der Zip-Routine das Zeug nicht blockiert
				LongPathDirectory.DeleteStubbornly(_wcDir, true, true, true, false, 10);
			}
			catch { }

			// Unsubscribes after one attempt, whether or not deletion succeeded, since its errors
			// are swallowed.
			Application.Idle -= Application_Idle;
		}

		private void ObjectMgr_ProjectClosing(object sender, ProjectClosingEventArgs e)
		{
			// The whole source is going away, so every node not yet taken is handed over.
			if (e.ProjectHandle == _sourceHandle)
				foreach (SnapShotNode<TDS, TNode> node in _nodesByGuid.Values)
					RescueObject(node);
		}

		private void ObjectMgr_ObjectRemoving(object sender, ObjectCancelEventArgs e)
		{
			if (e.ProjectHandle == _sourceHandle)
				RescueObject(e.ObjectGuid);
		}

		private void ObjectMgr_ObjectRenaming(object sender, ObjectRenamingEventArgs e)
		{
			if (e.ProjectHandle == _sourceHandle)
				RescueObject(e.ObjectGuid);
		}

		private void ObjectMgr_ObjectModifying(object sender, ObjectEventArgs e)
		{
			if (e.ProjectHandle == _sourceHandle)
				RescueObject(e.ObjectGuid);
		}

		private void ObjectMgr_ObjectMoving(object sender, ObjectMovingEventArgs e)
		{
			if (e.ProjectHandle == _sourceHandle)
				RescueObject(e.ObjectGuid);
		}

		private void ObjectMgr_ObjectPropertyModifying(object sender, ObjectPropertyCancelEventArgs e)
		{
			if (e.ProjectHandle == _sourceHandle)
				RescueObject(e.ObjectGuid);
		}

		/// <summary>
		/// All the object event handlers come here for the source project only; a Guid not in the
		/// snapshot is ignored.
		/// </summary>
		private void RescueObject(Guid guid)
		{
			SnapShotNode<TDS, TNode> node;
			if (_nodesByGuid.TryGetValue(guid, out node))
				RescueObject(node);
		}

		private void RescueObject(SnapShotNode<TDS, TNode> node)
		{
			// Guarantees a node is handed over at most once.
			if (node.WasTaken)
				return;

			try
			{
				var handler = ObjectTakeOverRequired;
				// With no subscriber this throws before MarkAsTaken, so the node stays untaken and
				// a later event tries again.
				if (handler == null)
					throw new InvalidOperationException("Cannot Push Object when no take over handler is present!");

				handler(this, new ObjectTakeOverRequiredEventArgs(node));
			}
			catch (InvalidObjectGuidException)	// Guid ist nicht im source-project! De facto object wurde geloescht
			{
				// wird ignoriert!
			}

			// Also reached when the object no longer exists in the source, so such a node is not
			// retried.
			node.MarkAsTaken();
		}

		private static string CreateWorkingDirectory()
		{
			string tempDir;
			// Retries random Guid names until one does not exist yet.
			do
			{
				tempDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			} while (Directory.Exists(tempDir));

			Directory.CreateDirectory(tempDir);
			return tempDir;
		}
		#endregion
		#region IProjectSource Members (without snapshot specific)
		public event EventHandler<PELTELOR.ElreVia.Core.Objects.ObjectTakeOverRequiredEventArgs> ObjectTakeOverRequired;

		/// <summary>
		/// Flags of the projectsource
		/// </summary>
		public ProjectSourceFlags Flags { get { return _flags; } }

		public void Dispose()
		{
			// After this, ToString reports the source as disposed; only the ProjectClosed
			// subscription remains.
			_nodesByGuid.Clear();
			_rootNodes.Clear();
			UnsubscribeFromEvents();
			_sourceHandle = -1;
			_snapshotHandle = -1;
		}

		public ICollection<IProjectSourceNode> RootObjects { get { return _rootNodes; } }

		public IProjectSourceNode this[Guid guid]
		{
			get
			{
				// Throws KeyNotFoundException for an unknown Guid and InvalidOperationException
				// for a taken node; ByGuid below skips that second check.
				SnapShotNode<TDS, TNode> node = _nodesByGuid[guid];
				node.CheckForgotten();
				return node;
			}
		}

		internal SnapShotNode<TDS, TNode> ByGuid(Guid guid)
		{
			SnapShotNode<TDS, TNode> node;
			node = _nodesByGuid[guid];
			return node;
		}

		public bool PushOneUntakenObject()
		{
			// Takes the first untaken node in dictionary order; the result tells a caller whether
			// to keep calling until every object is handed over.
			SnapShotNode<TDS, TNode> node = _nodesByGuid.Values.Where(x => !x.WasTaken).FirstOrDefault();
			if (node != null)
				RescueObject(node);

			return HasUntakenObjects;
		}
		public bool HasUntakenObjects { get { return _nodesByGuid.Values.Any(x => !x.WasTaken); } }
		#endregion
		#region object
		public override string ToString()
		{
			// For 120 objects, 4 read and 10 taken, a MOSnapShot from handle 3 to 7 shows
			// "MOSnapShot(3->7): 120 (4, 10)".
			if (_sourceHandle == -1 && _snapshotHandle == -1 && _nodesByGuid.Count == 0)
				return string.Format("{0} (disposed)", GetType().Name);

			return string.Format("{0}({1}->{2}): {3} ({4}, {5})",
				GetType().Name,
				_sourceHandle,
				_snapshotHandle,
				_nodesByGuid.Count,
				_nodesByGuid.Values.Where(x => x.Accessed).Count(),
				_nodesByGuid.Values.Where(x => x.WasTaken).Count());
		}
		#endregion
	}

	// base class for each snapshot node
	internal abstract class SnapShotNode<TDS, TNode> : IProjectSourceNode, PELTELOR.ElreVia.Core.Objects.IVirtualPSNode where TDS : SnapShotProjectSource<TDS, TNode>
																	 where TNode : class
	{
		protected readonly Guid _guid;
		protected readonly TDS _projectSource;
		/// <summary>
		/// Created lazily by BaseNode and dropped again by MarkAsTaken.
		/// </summary>
		private TNode _baseNode;
		private bool _accessed;
		private bool _taken;

		internal abstract bool IsRootNode { get; }

		internal abstract TNode CreateBaseNode();

		#region PELTELOR_IProjectSourceNode Members

		/// <summary>
		/// The parent of this node, null if this is a root node.
		/// </summary>
		public abstract IProjectSourceNode Parent { get; }

		public abstract Type[] EmbeddedObjectTypes { get; }


		/// <summary>
		/// This property returns the Type of Object of this Node
		/// </summary>
		public abstract Type ObjectType { get; }

		public abstract string Name { get; }

		#endregion

		#region PELTELOR_IVirtualPSNode Members
		public abstract IEnumerable<IVirtualPSNode> ChildNodes { get; }

		#endregion

		public SnapShotNode(TDS projectSource, Guid guid)
		{
			_projectSource = projectSource;
			_guid = guid;
		}

		protected TNode BaseNode
		{
			get
			{
				// Checked first so a taken node never re-creates its base node.
				CheckForgotten();
				if (_baseNode == null)
					_baseNode = CreateBaseNode();

				return _baseNode;
			}
		}

		internal void CheckForgotten()
		{
			if (_taken)
				throw new InvalidOperationException("Outdated node in snapshot!");
		}


		public abstract IObjectProperty[] GetProperties();

		#region IProjectInternalProjectNode Members

		public int SourceHandle { get { return _projectSource.SourceHandle; } }

		public IObject GetObject()
		{
			CheckForgotten();
			_accessed = true;
			IMetaObject m = SystemInstances.ObjectMgr.GetObjectToRead(SourceHandle, _guid);
			// Returns an independent clone of the source object rather than the read object
			// itself; the cast fails if the object is not ICloneable.
			IObject o = (IObject)((ICloneable)m.Object).Clone();
			o.MetaObject = null; // decouple necessary to avoid 'redirection errors'!
			return o;
		}

		public Guid ObjectGuid { get { return _guid; } }

		public IProjectSource ProjectSource { get { return _projectSource; } }

		#endregion

		public bool Accessed { get { return _accessed; } }

		/// <summary>
		/// Releases the cached base node and sets the flag that CheckForgotten tests, so any later
		/// read through this node throws.
		/// </summary>
		public virtual void MarkAsTaken()
		{
			_baseNode = null;
			_taken = true;
		}

		public bool WasTaken { get { return _taken; } }
	}

	// SnapShotNode-Object
	internal class MOSnapShot : SnapShotProjectSource<MOSnapShot, IMetaObjectStub>
	{
		public MOSnapShot(int sourceHandle, ProjectSourceFlags flags, params Guid[] attributes)
			: base(sourceHandle, flags, attributes)
		{
		}

		protected override SnapShotNode<MOSnapShot, IMetaObjectStub> CreateNode(Guid guid)
		{
			return new MetaObjectSnapShotNode(this, guid);
		}
	}
}
