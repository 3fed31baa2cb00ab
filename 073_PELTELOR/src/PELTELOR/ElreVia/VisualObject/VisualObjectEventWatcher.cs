/*
 * Reacts to object, project, compile, download, option, style-repository and compiler-version
 * events so that visualizations, visualization managers, visualization clients and style image
 * pools stay consistent with the project around them. The constructor attaches every handler at
 * once if the required system instances exist, or waits for SystemInstanceCreated until they all
 * do. Two pieces of state are shared across handlers: a per-instance table of interface text
 * snapshots, used to detect interface edits, and a static dictionary of constraint checker caches
 * keyed by visualization manager guid. The caches are loaded when the primary project switches,
 * written as auxiliary file entries when the project saves, and cleared before compiles clear
 * everything or the active profile changes. Adds and moves are handled by per-object handlers or
 * by project-structure handlers, depending on whether the object manager implements
 * IObjectManager8.
 */
#region Using directives
using System;
using System.Collections;
using System.Collections.Generic;

using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.ImagePool;
using PELTELOR.ElreVia.TextDocument;
using PELTELOR.ElreVia.TextList;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.VisualEditor;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualElemRepository;
using PELTELOR.ElreVia.VisualElemRepository.Profiles;
using PELTELOR.ElreVia.VisualStyles;
using PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.VisualObject.CodeGeneration;
using RepositorySourceStyleEventArgs = PELTELOR.ElreVia.VisualStyles.RepositorySourceStyleEventArgs;
#endregion
namespace PELTELOR.ElreVia.VisualObject
{
	/// <summary>
	/// Has no public surface beyond the visualization-interface-changed event and the static cache
	/// helpers; all other work happens inside event handlers that AttachEvents subscribes.
	/// </summary>
	[SystemInterface("PELTELOR.ElreVia.VisualObject.VisualObjectEventWatcher"), TypeGuid("{DEEB9572-386C-4A41-8FE4-849B8B753AFE}")]
	internal class VisualObjectEventWatcher
	{
		#region Class VisualObjectInterfacesTable
		
		/// <summary>
		/// Maps each loaded or added visualization, keyed by project handle and object guid, to a
		/// snapshot of its interface text, so that a later modification can be classified as an
		/// interface change or not.
		/// </summary>
		private class VisualObjectInterfacesTable
		{
			#region IInterfaceChangesDetector
			/// <summary>
			/// Takes a snapshot with Initialize, then compares a later state of the same interface
			/// document against it with InterfaceEquals.
			/// </summary>
			private interface IInterfaceChangesDetector
			{
				void Initialize(ITextDocument itf);
				bool InterfaceEquals(ITextDocument itfNow);
			}
			#endregion
			#region PlainTextInterfaceChangesDetector
			/// <summary>
			/// Compares only the whole document text, so any edit to the interface text counts as a
			/// change, including whitespace and comments.
			/// </summary>
			private class PlainTextInterfaceChangesDetector : IInterfaceChangesDetector
			{
				#region IInterfaceChangesDetector Members

				/// <summary>
				/// Stores the text as it is at call time; later edits to the document do not change
				/// the stored snapshot.
				/// </summary>
				public void Initialize(ITextDocument itf)
				{
					Debug.Assert(itf != null);
					_stItfOld = itf.Text;
				}

				/// <summary>
				/// Ignores case, so changing "iValue" to "IVALUE" counts as equal and raises no
				/// interface change, while adding one space counts as different.
				/// </summary>
				public bool InterfaceEquals(ITextDocument itfNow)
				{
					Debug.Assert(itfNow != null);
					return String.Compare(_stItfOld, itfNow.Text, StringComparison.OrdinalIgnoreCase) == 0;
				}

				#endregion
				#region Private

				private string _stItfOld;
				#endregion
			}
			#endregion
			#region Private

			#region TableKey
			/// <summary>
			/// Dictionary key that treats two keys as equal when both the project handle and the
			/// object guid match, so the same visualization guid in two projects gives two entries.
			/// </summary>
			class TableKey
			{
				private int _nProjectHandle;
				private Guid _gdObject;

				public TableKey(int nProjectHandle, Guid gdObject)
				{
					_nProjectHandle = nProjectHandle;
					_gdObject = gdObject;
				}

				public int ProjectHandle
				{
					get { return _nProjectHandle; }
				}
				
				/// <summary>
				/// Equality is by value and not by reference; without this override, every newly
				/// built key in the lookups below would miss its entry.
				/// </summary>
				public override bool Equals(object obj)
				{
					if (obj is TableKey)
					{
						TableKey key = (TableKey)obj;
						return _nProjectHandle == key._nProjectHandle && _gdObject == key._gdObject;
					}

					return false;
				}

				/// <summary>
				/// Combines both parts with XOR; keys that are Equals produce the same hash, as the
				/// dictionary requires.
				/// </summary>
				public override int GetHashCode()
				{
					return _nProjectHandle.GetHashCode() ^ _gdObject.GetHashCode();
				}
			}
			#endregion

			/// <summary>
			/// Holds at most one detector per key, because AddVisualization overwrites through the
			/// indexer instead of calling Add.
			/// </summary>
			private Dictionary<TableKey, IInterfaceChangesDetector> _table = new Dictionary<TableKey, IInterfaceChangesDetector>();

			
			/// <summary>
			/// Reads the object through the object manager and asserts it is a visual object; the
			/// cast fails if the stub refers to anything else.
			/// </summary>
			private IVisualObject GetVisualObjectByMetaObjectStub(IMetaObjectStub mos)
			{
				IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid);
				Debug.Assert(mo != null);
				Debug.Assert(mo.Object is IVisualObject);
				return (IVisualObject)mo.Object;
			}
			
			/// <summary>
			/// Builds a plain-text detector and takes its snapshot at once, so the returned
			/// detector already holds the current interface text.
			/// </summary>
			private IInterfaceChangesDetector GetChangesDetector(ITextDocument itf)
			{
				Debug.Assert(itf != null);
				IInterfaceChangesDetector cd = new PlainTextInterfaceChangesDetector();
				cd.Initialize(itf);
				return cd;
			}

			#endregion
			#region Public
			/// <summary>
			/// Records the current interface text; calling it again for the same visualization
			/// replaces the earlier snapshot.
			/// </summary>
			public void AddVisualization(IMetaObjectStub mosVis)
			{
				IVisualObject vo = GetVisualObjectByMetaObjectStub(mosVis);
				_table[new TableKey(mosVis.ProjectHandle, mosVis.ObjectGuid)] = GetChangesDetector(vo.Interface);
			}
			
			/// <summary>
			/// A visualization with no snapshot yet counts as changed, so its first edit by an
			/// editor always raises the change; otherwise the current text is compared with the
			/// stored one.
			/// </summary>
			public bool IsInterfaceChanged(IMetaObjectStub mosVis)
			{
				IInterfaceChangesDetector cd;
				bool bFound = _table.TryGetValue(new TableKey(mosVis.ProjectHandle, mosVis.ObjectGuid), out cd);
				if (!bFound) return true;

				IVisualObject vo = GetVisualObjectByMetaObjectStub(mosVis);
				return !cd.InterfaceEquals(vo.Interface);
			}
			
			/// <summary>
			/// Removes every entry whose project handle differs from the argument; the caller
			/// passes -1 when no project follows, which drops entries of every project handle other
			/// than -1. The keys are collected first because the dictionary cannot be changed while
			/// it is enumerated.
			/// </summary>
			public void Clear(int nNewProjectHandle)
			{
				List<TableKey> toRemove = new List<TableKey>();
				
				foreach (KeyValuePair<TableKey, IInterfaceChangesDetector> item in _table)
					if (item.Key.ProjectHandle != nNewProjectHandle) toRemove.Add(item.Key);
				
				foreach (TableKey key in toRemove) _table.Remove(key);
			}
			
			/// <summary>
			/// Takes a new snapshot after a change has been reported, so that the same text does
			/// not raise the change again on the next modification.
			/// </summary>
			public void UpdateVisualization(IMetaObjectStub mosVis)
			{
				AddVisualization(mosVis);
			}
			
			/// <summary>
			/// Removing a key that is not present does nothing.
			/// </summary>
			public void RemoveVisualization(int nProjectHandle, Guid gdVisu)
			{
				_table.Remove(new TableKey(nProjectHandle, gdVisu));
			}
			#endregion
		}
		#endregion
		#region ProjectStructureHandlerBase
		/// <summary>
		/// Subscribes to the Changed event of one project's structure when constructed and forwards
		/// every change to the subclass; subclasses call Detach once their project is no longer
		/// relevant.
		/// </summary>
		private abstract class ProjectStructureHandlerBase
		{
			#region Protected
			protected VisualObjectEventWatcher _watcher;
			protected IProjectStructure _ps;
			#endregion
			#region Public
			protected abstract void HandleProjectStructurechange(object sender, PSChangedEventArgs e);
			#endregion
			#region Constructor
			/// <summary>
			/// The handler stays alive through the event subscription on the project structure, so
			/// callers can construct it and drop the reference.
			/// </summary>
			public ProjectStructureHandlerBase(VisualObjectEventWatcher watcher, IObjectManager8 objMgr, int projectHandle)
			{
				Debug.Assert(watcher != null, "watcher != null");
				Debug.Assert(objMgr != null, "objMgr != null");

				_watcher = watcher;
				_ps = objMgr.GetProjectStructure(projectHandle);
				Debug.Assert(_ps != null, "_ps != null");
				_ps.Changed += new EventHandler<PSChangedEventArgs>(OnProjectStructureChanged);
			}
			#endregion
			#region Private
			private void OnProjectStructureChanged(object sender, PSChangedEventArgs e)
			{
				HandleProjectStructurechange(sender, e);
			}
			#endregion
			#region Protected
			/// <summary>
			/// A new delegate built from the same instance method compares equal to the one added
			/// in the constructor, so this removes that subscription.
			/// </summary>
			protected void Detach()
			{
				_ps.Changed -= new EventHandler<PSChangedEventArgs>(OnProjectStructureChanged);
			}

			/// <summary>
			/// Flattens a node into the non-folder nodes under it; the folders themselves are never
			/// returned.
			/// </summary>
			protected IEnumerable<IPSNode> GetRootNodesIgnoringFolders(IPSNode root)
			{
				List<IPSNode> lst = new List<IPSNode>();
				GetRootNodesIgnoringFolders(root, lst);
				return lst;
			}
			#endregion
			#region Private

			/// <summary>
			/// Depth first: a folder F holding A and a subfolder G holding B gives [A, B]; a
			/// non-folder node gives a list with just that node.
			/// </summary>
			private void GetRootNodesIgnoringFolders(IPSNode root, List<IPSNode> lst)
			{
				Debug.Assert(root != null, "root != null");
				Debug.Assert(lst != null, "lst != null");

				if (root.IsFolder)
				{
					foreach (IPSNode node in root.GetNodes())
						GetRootNodesIgnoringFolders(node, lst);
				}
				else
				{
					lst.Add(root);
				}
			}
			#endregion
		}
		#endregion
		#region ImportProjectStructureHandler
		/// <summary>
		/// Exists only while a project is being converted: it adds the objects that visualizations
		/// and visualization managers need for nodes added or moved during the conversion, and
		/// detaches after the conversion of its project ends.
		/// </summary>
		private class ImportProjectStructureHandler : ProjectStructureHandlerBase
		{
			public ImportProjectStructureHandler(VisualObjectEventWatcher watcher, IObjectManager8 objMgr, int projectHandle)
				:
				base(watcher, objMgr, projectHandle)
			{
				((IProjectConverterFactoryManager2)objMgr.ProjectConverterFactoryManager).AfterProjectConversion += new ProjectAfterImportEventHandler(OnAfterConversion);
			}

			/// <summary>
			/// Conversion events for other projects are ignored; for its own project, both the
			/// project-structure subscription and this conversion subscription are removed, so the
			/// handler acts for one conversion only.
			/// </summary>
			private void OnAfterConversion(object sender, ProjectAfterImportEventArgs e)
			{
				if (_ps.ProjectHandle == e.ProjectHandle)
				{
					Detach();
					((IProjectConverterFactoryManager2)SystemInstances.ObjectMgr.ProjectConverterFactoryManager).AfterProjectConversion -= new ProjectAfterImportEventHandler(OnAfterConversion);
				}
			}

			/// <summary>
			/// Only Add and Move actions count; the visual-object check comes first, so a node type
			/// that is both a visual object and a visualization manager only gets a visualization
			/// manager added.
			/// </summary>
			protected override void HandleProjectStructurechange(object sender, PSChangedEventArgs e)
			{
				foreach (IPSChange psChange in e.Changes)
				{
					if (psChange.Action == PSChangeAction.Add || psChange.Action == PSChangeAction.Move)
					{
						foreach (IPSNode node in GetRootNodesIgnoringFolders(psChange.AffectedNode))
						{
							if (typeof(IVisualObject).IsAssignableFrom(node.ObjectType))
							{
								VisuTaskUpdater vtu = new VisuTaskUpdater(node.ProjectHandle, node.ObjectGuid);
								vtu.AddVisualManagerIfNeeded();
							}
							else if (typeof(IVisualManagerObject).IsAssignableFrom(node.ObjectType))
							{
								VisuTaskUpdater vtu = new VisuTaskUpdater(node.ProjectHandle, node.ObjectGuid);
								vtu.AddVisualClientsIfNeeded();
							}
						}
					}
				}
			}
		}
		#endregion
		#region PrimaryProjectProjectStructureHandler
		/// <summary>
		/// Handles adds and moves in the primary project's structure, taking the place of
		/// per-object add and move handlers when the object manager implements IObjectManager8; it
		/// detaches when the primary project switches away from its project.
		/// </summary>
		private class PrimaryProjectProjectStructureHandler : ProjectStructureHandlerBase
		{
			public PrimaryProjectProjectStructureHandler(VisualObjectEventWatcher watcher, IObjectManager8 objMgr, int projectHandle)
				:
				base(watcher, objMgr, projectHandle)
			{
				SystemInstances.Engine.Projects.PrimaryProjectSwitched += OnPrimaryProjectSwitched;
			}

			/// <summary>
			/// Reacts only when the project being left is the one this handler watches; afterwards
			/// nothing references the handler.
			/// </summary>
			private void OnPrimaryProjectSwitched(IProject oldProject, IProject newProject)
			{
				if (oldProject != null && oldProject.Handle == _ps.ProjectHandle)
				{
					Detach();
					SystemInstances.Engine.Projects.PrimaryProjectSwitched -= OnPrimaryProjectSwitched;
				}
			}

			/// <summary>
			/// Changes made during undo are skipped, but only when the arguments are
			/// PSChangedEventArgs2 and carry a project handle; with plain arguments the changes are
			/// always processed.
			/// </summary>
			protected override void HandleProjectStructurechange(object sender, PSChangedEventArgs e)
			{
				PSChangedEventArgs2 args2 = e as PSChangedEventArgs2;
				if ((args2 != null) && SystemInstances.ObjectMgr.GetUndoManager(args2.ProjectHandle).InUndo)
				{
					return;
				}
				foreach (IPSChange psChange in e.Changes)
				{
					if (psChange.Action == PSChangeAction.Add || psChange.Action == PSChangeAction.Move)
					{
						// The checks run in order: visualization manager, then visualization
						// client, then visual object, so a type matching several of them only
						// takes the first matching branch.
						foreach (IPSNode node in GetRootNodesIgnoringFolders(psChange.AffectedNode))
						{
							if (typeof(IVisualManagerObject).IsAssignableFrom(node.ObjectType))
							{
								_watcher.CheckVisualizationManagerAddedOrMoved(node.ProjectHandle, node.ObjectGuid);
							}
							else if (typeof(IVisualizationClientObject).IsAssignableFrom(node.ObjectType))
							{
								_watcher.CheckVisualizationClientAddedOrMoved(node.ProjectHandle, node.ObjectGuid);
							}
							else if (typeof(IVisualObject).IsAssignableFrom(node.ObjectType))
							{
								_watcher.CheckVisualizationAddedOrMoved(node.ProjectHandle, node.ObjectGuid, VisuAddedOrMovedTasks.ProjectModifications);
							}
						}
					}
				}
			}
		}
		#endregion
		#region StorageProfileUpdater
		/// <summary>
		/// Upgrades the project's storage profile when a compiler version change crosses one of the
		/// listed upgrade versions and the profile pins the plugin to an older exact version; the
		/// user can refuse, which cancels the compiler version change.
		/// </summary>
		private class StorageProfileUpdater
		{
			#region Constructor

			internal StorageProfileUpdater(int projectHandle, IObjectManager14 objMgr)
			{
				Debug.Assert(objMgr != null, "objMgr != null");
				
				_objMgr = objMgr;
				_projectHandle = projectHandle;
			}
			#endregion
			#region Types
			/// <summary>
			/// Holds some information about the upgrade that occures with
			/// a certain version of compiler.
			/// </summary>
			private class UpgradeVersion
			{
				/// <summary>
				/// Holds the version of the compiler to which upgrading has been changed (e.g. 3.5.1.0)
				/// </summary>
				internal readonly Version CompilerVersion;
				/// <summary>
				/// Holds the required version of the corresponding plugin for the CompilerVersion.
				/// If equal with argument CompilerVersion, the newest PlugIn version is to be
				/// supported with the new CompilerVersion (e.g. 3.5.1.0).
				/// A higher version is possible in case of compiler problems that had to be solved with
				/// a PlugIn upgrade (e.g. 3.5.2.0)
				/// </summary>
				internal readonly Version RequiredPluginVersion;
				/// <summary>
				/// Specifies which types of ElreVia objects are affected by the upgrade
				/// </summary>
				internal readonly Type[] AffectedTypes;

				internal UpgradeVersion(Version compilerVersion, Version requiredPluginVersion, params Type[] affectedTypes)
				{
					CompilerVersion = compilerVersion;
					RequiredPluginVersion = requiredPluginVersion;
					AffectedTypes = affectedTypes;
				}
			}
			#endregion
			#region Private
			private readonly IObjectManager14 _objMgr;
			private readonly int _projectHandle;

			/// <summary>
			/// Each entry names a compiler version threshold, the plugin version a pinned storage
			/// profile must reach at that threshold, and the object types whose presence makes the
			/// upgrade necessary.
			/// </summary>
			private readonly UpgradeVersion[] _upgradeCheckVersions = new UpgradeVersion[]
				{
					new UpgradeVersion(new Version(3, 5, 2, 0), new Version(3, 5, 2, 0), typeof(VisualManagerObject)),
				};

			/// <summary>
			/// Does nothing when the profile cannot be obtained, when the constraint for the plugin
			/// guid is of the newest-version kind, or when it is neither that kind nor an exact
			/// version.
			/// </summary>
			internal void TryUpgradeIfNecessary(CompilerVersionChangingEventArgs args)
			{
				string storProfileName;
				Profile storageProfile;
				if (_objMgr.GetProfile(_projectHandle, out storageProfile, out storProfileName))
				{
					VersionConstraint constraint = storageProfile.GetVersionConstraint(new Guid("{AFCD5446-4914-4fe7-BB78-9BFFEB70FD17}"));
					if (constraint is NewestVersionConstraint)
					{
						// nothing to do: storage profile always supports newest plugin version
						return;
					}
					else
					{
						ExactVersionConstraint exactConstraint = constraint as ExactVersionConstraint;
						if (exactConstraint != null)
						{
							bool cancelled = false;
							foreach (UpgradeVersion upgradeVersion in _upgradeCheckVersions)
							{
								if (args.NewCompilerVersion >= upgradeVersion.CompilerVersion
									&& args.PreviousCompilerVersion < upgradeVersion.CompilerVersion
									&& exactConstraint.Version < upgradeVersion.RequiredPluginVersion)
								{
									List<IMetaObjectStub> affectedObjs = GetUpgradeAffectedObjects(upgradeVersion);
									if (affectedObjs.Count > 0)
									{
										// The flag makes the user prompt happen at most once per
										// call; if several thresholds match, later ones only touch
										// their objects, and a refusal cancels the change and
										// leaves the loop.
										if (!cancelled)
										{
											cancelled = true;
											// Only the guid of the first affected object is passed
											// to the upgrade prompt, although all affected objects
											// are touched afterwards.
											if (!_objMgr.UpgradeStorageProfileWithUserInteraction(_projectHandle, affectedObjs[0].ObjectGuid))
											{
												args.Cancel(new Exception(Strings.CancelledUpdateCompilerVersionDueToStorageProfile));
												break; // leaving foreach
											}
											// otherwise: continue normally to assure, that the new information is stored in e.g. the project structure
										}

										// Touching of an object helps assuring that all changes are stored in the project structure
										// For example: Upgrading the VisualManager updates the the VmObjMgrProfileInfo in the project structure via IOnlineManager.ObjMgrProfileChanged

										TouchObjects(affectedObjs);
									}
								}
							}
						}
					}
				}
			}

			/// <summary>
			/// Opens and commits each object for modification without changing it; objects that
			/// cannot be opened for modification are skipped silently.
			/// </summary>
			private void TouchObjects(List<IMetaObjectStub> affectedObjs)
			{
				Debug.Assert(affectedObjs != null, "affectedObjs != null");
				foreach (IMetaObjectStub mos in affectedObjs)
				{
					IMetaObject mo = null;
					try
					{
						mo = SystemInstances.ObjectMgr.GetObjectToModify(mos.ProjectHandle, mos.ObjectGuid);
					}
					catch
					{
					}
					finally
					{
						if (mo != null)
							SystemInstances.ObjectMgr.SetObject(mo, true, null);
					}
				}
			}

			/// <summary>
			/// Collects the objects of every affected type in the project; an object matching two
			/// listed types appears twice.
			/// </summary>
			private List<IMetaObjectStub> GetUpgradeAffectedObjects(UpgradeVersion version)
			{
				Debug.Assert(version != null, "version != null");

				List<IMetaObjectStub> result = new List<IMetaObjectStub>();
				foreach (Type t in version.AffectedTypes)
				{
					result.AddRange(Utilities.FindObjectsByType(_projectHandle, t));
				}
				return result;
			}

			#endregion
		}

		#endregion
		#region Constructor
		/// <summary>
		/// When a required system instance is missing, attaching is deferred to the
		/// SystemInstanceCreated handler, which attaches once and then unsubscribes.
		/// </summary>
		public VisualObjectEventWatcher()
		{
			if (NeededSystemInstancesAvailable())
			{
				AttachEvents();
			}
			else
			{
				ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated += OnInstanceFactory_SystemInstanceCreated;			
			}
		}
		#endregion
		#region Implementation

		/// <summary>
		/// Clears the contents of every cache but keeps the caches and their keys in the
		/// dictionary.
		/// </summary>
		public static void ClearVisualConstraintCheckerCache()
		{
			foreach (VisualConstraintCheckerCache cache in _visualManagerObjectErrorLists.Values)
			{
				cache.Clear();
			}
		}
		/// <summary>
		/// returns a error cache for a visualization manager object that can be used 
		/// for checking if the alt+V check has to be performed again
		/// </summary>
		/// <param name="vmoObjectGuid"></param>
		/// <returns></returns>
		public static VisualConstraintCheckerCache GetVisualConstraintCheckerCache(Guid vmoObjectGuid)
		{
			// Creates an empty cache on first request; a cache created here has no project handle
			// or application guid set, unlike one made by LoadVisualConstraintCheckerCaches.
			if (!_visualManagerObjectErrorLists.ContainsKey(vmoObjectGuid))
			{
				_visualManagerObjectErrorLists.Add(vmoObjectGuid, new VisualConstraintCheckerCache());
			}
			return _visualManagerObjectErrorLists[vmoObjectGuid];
		}

		/// <summary>
		/// Replaces the whole dictionary with one cache per given visualization manager: a stored
		/// cache is read when its auxiliary file entry exists, otherwise a new one is created.
		/// </summary>
		private static void LoadVisualConstraintCheckerCaches(IEnumerable<IMetaObjectStub> lstVisuManagers)
		{
			Debug.Assert(lstVisuManagers != null, "lstVisuMgrs != null");

			_visualManagerObjectErrorLists.Clear();
			foreach (IMetaObjectStub mos in lstVisuManagers)
			{
				VisualConstraintCheckerCache cache = null;
				// The entry name is the fixed prefix followed by the manager guid in the default
				// Guid format, the same name SaveVisualConstraintCheckerCaches writes.
				bool bCacheExists = SystemInstances.ObjectMgr.ExistsAuxiliaryFileEntry(mos.ProjectHandle, "ConstraintCheckerCache" + mos.ObjectGuid);
				if (bCacheExists)
				{
					// read persistent cache
					using (ChunkedMemoryStream stream = new ChunkedMemoryStream())
					{
						SystemInstances.ObjectMgr.GetAuxiliaryFileEntry(mos.ProjectHandle, "ConstraintCheckerCache" + mos.ObjectGuid, stream);
						// Rewinds after the entry is copied into the stream, so that the archive
						// reader starts at the first byte.
						stream.Position = 0;

						IArchiveReader reader = (IArchiveReader)ComponentManager.Singleton.CreateInstance(Guids.NewBinaryArchiveReader);
						reader.Initialize(stream);
						cache = reader.Load() as VisualConstraintCheckerCache;
					}
				}
				else
				{
					// create cache
					cache = new VisualConstraintCheckerCache();
				}

				// Project handle and application guid come from the manager stub, so they are set
				// even on caches read from disk.
				cache.ProjectHandle = mos.ProjectHandle;
				cache.ApplicationGuid = mos.ParentObjectGuid;
				// Add throws when the same manager guid appears twice in the list.
				_visualManagerObjectErrorLists.Add(mos.ObjectGuid, cache);
			}

		}

		/// <summary>
		/// Writes nothing when there are no caches or no primary project.
		/// </summary>
		public static void SaveVisualConstraintCheckerCaches()
		{
			if ((_visualManagerObjectErrorLists.Count > 0)
				&& (SystemInstances.Engine.Projects.PrimaryProject != null) )
			{
				VisualConstraintCheckerCache cache = null;
				// Every cache is written under the primary project's handle, whatever project
				// handle the cache itself holds.
				int nProjectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;

				foreach (Guid visuMgrGuid in _visualManagerObjectErrorLists.Keys)
				{
					cache = _visualManagerObjectErrorLists[visuMgrGuid];

					using (ChunkedMemoryStream stream = new ChunkedMemoryStream())
					{
						IArchiveWriter writer = (IArchiveWriter)ComponentManager.Singleton.CreateInstance(Guids.NewBinaryArchiveWriter);
						Debug.Assert(writer != null);
						// The writer uses UTF-16 text encoding; the stream is rewound before the
						// object manager copies it into the auxiliary entry.
						writer.Initialize(stream, Encoding.Unicode);
						writer.Save(cache);
						stream.Position = 0;

						SystemInstances.ObjectMgr.PutAuxiliaryFileEntry(nProjectHandle, "ConstraintCheckerCache" + visuMgrGuid, stream);
						stream.Close();
					}
				}
			}
		}

		/// <summary>
		/// Each cache decides on its own whether the modified object concerns it.
		/// </summary>
		private static void InvalidateConstraintCheckerCaches(IMetaObjectStub mosModified)
		{
			Debug.Assert(mosModified != null, "mosModified != null");

			foreach (VisualConstraintCheckerCache cache in _visualManagerObjectErrorLists.Values)
			{
				cache.Invalidate(mosModified);
			}
		}

		/// <summary>
		/// The object is passed to every cache, which lets each cache drop it.
		/// </summary>
		private static void RemoveObjectFromConstraintCheckerCaches(IMetaObject moRemoved)
		{
			Debug.Assert(moRemoved != null, "moRemoved != null");

			foreach (VisualConstraintCheckerCache cache in _visualManagerObjectErrorLists.Values)
			{
				cache.Remove(moRemoved);
			}
		}

		/// <summary>
		/// With an object manager that lacks IObjectManager8, adds and moves are handled per object
		/// by the Obsolete handlers; with it, OnObjectAdded covers only internal updates, while
		/// moves and project changes come from PrimaryProjectProjectStructureHandler.
		/// </summary>
		private void AttachEvents()
		{
			SystemInstances.ObjectMgr.ObjectLoaded += new ObjectEventHandler(OnObjectMgr_ObjectLoaded);
			SystemInstances.ObjectMgr.ObjectAdding += new ObjectAddingEventHandler(OnObjectMgr_ObjectAdding);
			SystemInstances.ObjectMgr.ObjectModified += new ObjectModifiedEventHandler(OnObjectMgr_ObjectModified);
			SystemInstances.ObjectMgr.ObjectRemoved += new ObjectRemovedEventHandler(OnObjectMgr_ObjectRemoved);
			SystemInstances.ObjectMgr.ObjectModificationRequested += new ObjectCancelEventHandler(OnObjectMgr_ObjectModificationRequested);

			IObjectManager8 objMgr8 = SystemInstances.ObjectMgr as IObjectManager8;
			if (objMgr8 == null)
			{
				// v3.4
				SystemInstances.ObjectMgr.ObjectAdded += new ObjectEventHandler(Obsolete_OnObjectMgr_ObjectAdded);
				SystemInstances.ObjectMgr.ObjectMoved += new ObjectMovedEventHandler(Obsolete_OnObjectMgr_ObjectMoved);
			}
			else
			{
				SystemInstances.ObjectMgr.ObjectAdded += new ObjectEventHandler(OnObjectAdded);
			}

			SystemInstances.LanguageModelMgr.BeforeCompile += new CompileEventHandler(OnLanguageModelMgr_BeforeCompile);
			SystemInstances.LanguageModelMgr.BeforeClearAll += new EventHandler(OnLanguageModelMgr_BeforeClearAll);
			SystemInstances.ObjectMgr.ProjectSaving += new ProjectSavingEventHandler(OnProjectSaving);
			SystemInstances.Engine.Projects.PrimaryProjectSwitched += new PrimaryProjectSwitchedEventHandler(OnEngine_PrimaryProjectSwitched);
			SystemInstances.Engine.Projects.BeforePrimaryProjectSwitched += new PrimaryProjectSwitchedEventHandler(OnEngine_BeforePrimaryProjectSwitched);

			if (SystemInstances.Engine.Projects is IProjects2)
			{
				((IProjects2)SystemInstances.Engine.Projects).ProjectImported += new ProjectImportedEventHandler(OnProjectImported);
			}
			if (SystemInstances.OnlineMgr is IOnlineManager2)
			{
				((IOnlineManager2)SystemInstances.OnlineMgr).DuringApplicationDownload += new DuringApplicationDownloadEventHandler(OnOnlineMgr_DuringApplicationDownload);
			}
			// BeforeProjectConversion is only subscribed with IObjectManager8, because its handler
			// casts the object manager to that interface to build an
			// ImportProjectStructureHandler.
			if (SystemInstances.ObjectMgr.ProjectConverterFactoryManager is IProjectConverterFactoryManager2)
			{
				IProjectConverterFactoryManager2 converterMgr = (IProjectConverterFactoryManager2)SystemInstances.ObjectMgr.ProjectConverterFactoryManager;
				if (objMgr8 != null)
				{
					converterMgr.BeforeProjectConversion += new ProjectBeforeImportEventHandler(OnBeforeProjectConversion);
				}
				converterMgr.AfterProjectConversion += new ProjectAfterImportEventHandler(OnAfterProjectConversion);
			}

			SystemInstances.OptionStorage.OptionChanged += new OptionEventHandler(OnOptionChanged);

			// All three repository events go to the same handler, which refreshes the style image
			// pools of the primary project.
			Common.VisualStylesRepository.InstallationChanged += new EventHandler(StylesInstallationChanged);
			Common.VisualStylesRepository.StyleInstalled += new EventHandler<RepositorySourceStyleEventArgs>(StylesInstallationChanged);
			Common.VisualStylesRepository.StyleUninstalled += new EventHandler<RepositorySourceStyleEventArgs>(StylesInstallationChanged);

			// Both compiler version events are optional and only subscribed when the manager
			// implements ICompilerVersionManager2.
			ICompilerVersionManager2 compilerVersionMgr2 = CompilerVersions.CompilerVersionManager as ICompilerVersionManager2;
			if (compilerVersionMgr2 != null)
			{
				compilerVersionMgr2.CompilerVersionChanged += new CompilerVersionChangedEventHandler(OnCompilerVersionChanged);
				compilerVersionMgr2.CompilerVersionChanging += new CompilerVersionChangingEventHandler(OnCompilerVersionChanging);
			}

			Common.VisualProfileManager.BeforeActiveProfileChanging += new VisualizationProfileChangingEventHandler(VisualProfileManager_BeforeActiveProfileChanging);
		}

		/// <summary>
		/// Works only with IObjectManager14, which provides the profile and upgrade calls; a fresh
		/// updater is built for the primary project on each change.
		/// </summary>
		private void OnCompilerVersionChanging(object sender, CompilerVersionChangingEventArgs args)
		{
			IObjectManager14 objMgr14 = SystemInstances.ObjectMgr as IObjectManager14;
			if (objMgr14 == null)
				return;

			Debug.Assert(SystemInstances.Engine.Projects.PrimaryProject != null, "SystemInstances.Engine.Projects.PrimaryProject != null");
			StorageProfileUpdater updater = new StorageProfileUpdater(SystemInstances.Engine.Projects.PrimaryProject.Handle, objMgr14);
			updater.TryUpgradeIfNecessary(args);
		}

		/// <summary>
		/// Errors are reported through the message service instead of being thrown back into the
		/// compiler version manager.
		/// </summary>
		private void OnCompilerVersionChanged(object sender, CompilerVersionChangedEventArgs args)
		{
			try
			{
				// True only when the change crosses V35_1 in either direction: for example from
				// below V35_1 to V35_1, or from V35_1 back to below it; two versions on the same
				// side leave the image pools alone.
				if ((args.PreviousCompilerVersion < CompilerVersions.V35_1 && args.NewCompilerVersion >= CompilerVersions.V35_1)
					|| (args.PreviousCompilerVersion >= CompilerVersions.V35_1 && args.NewCompilerVersion < CompilerVersions.V35_1))
				{
					Debug.Assert(SystemInstances.Engine.Projects.PrimaryProject != null, "SystemInstances.Engine.Projects.PrimaryProject != null");
					AssureStyleImagePoolsUpToDate(SystemInstances.Engine.Projects.PrimaryProject.Handle);
				}
			}
			catch (Exception exc)
			{
				SystemInstances.Engine.MessageService.Error("Internal error during updating visualization style image pools after changes of the compilerversion: " + exc.Message);
			}
		}

		/// <summary>
		/// Objects listed by GetAllObjects that no longer exist are skipped; every visualization
		/// manager gets its image pool refreshed and its language model put again, then the
		/// project-wide pool is refreshed once.
		/// </summary>
		private void AssureStyleImagePoolsUpToDate(int projectHandle)
		{
			foreach (Guid gdObj in SystemInstances.ObjectMgr.GetAllObjects(projectHandle))
			{
				if (SystemInstances.ObjectMgr.ExistsObject(projectHandle, gdObj))
				{
					IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(projectHandle, gdObj);
					if (typeof(IVisualManagerObject).IsAssignableFrom(mos.ObjectType))
					{
						IVisualManagerObject vmo = (IVisualManagerObject)SystemInstances.ObjectMgr.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid).Object;
						StylesHelper sh = new StylesHelper(vmo);
						sh.AssureImagePoolUpToDate();
						SystemInstances.LanguageModelMgr.PutLanguageModel((ILanguageModelProvider)vmo, false);
					}
				}
			}
			StylesHelper.AssurePoolImagePoolUpToDate(projectHandle);
		}

		/// <summary>
		/// Reacts to one option key only, and only while a primary project is open.
		/// </summary>
		private void OnOptionChanged(object sender, OptionEventArgs e)
		{
			if (e.OptionKey.Name == "{5A544FB7-B807-448a-AF2B-E87654D367AB}")
			{
				IProject primaryProject = SystemInstances.Engine.Projects.PrimaryProject;
				if (primaryProject != null)
				{
					StylesHelper.AssurePoolImagePoolUpToDate(primaryProject.Handle);
				}
			}
		}

		/// <summary>
		/// Cancels modification of an image pool object named "__VisualizationStyle" while
		/// StylesHelper reports that such modifications must be prevented.
		/// </summary>
		private void OnObjectMgr_ObjectModificationRequested(object sender, ObjectCancelEventArgs e)
		{
			IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(e.ProjectHandle, e.ObjectGuid);
			if (typeof(IImagePoolObject).IsAssignableFrom(mos.ObjectType)
				&& mos.Name == "__VisualizationStyle"
				&& StylesHelper.PreventImagePoolModifications())
			{
				e.Cancel(new Exception("No modification of styles imagepool"));
			}
		}

		/// <summary>
		/// Exceptions are turned into an error message so that repository events do not fail.
		/// </summary>
		private void StylesInstallationChanged(object sender, EventArgs e)
		{
			try
			{
				if (SystemInstances.Engine.Projects.PrimaryProject != null)
				{
					AssureStyleImagePoolsUpToDate(SystemInstances.Engine.Projects.PrimaryProject.Handle);
				}
			}
			catch (Exception exc)
			{
				SystemInstances.Engine.MessageService.Error("Internal error during updating visualization managers after changes on the styles installation: " + exc.Message);
			}
		}

		/// <summary>
		/// Visualizations are collected into one updater and the updates are executed once for the
		/// whole imported project.
		/// </summary>
		private void OnProjectImported(IProject project)
		{
			if (project != null)
			{
				VisuProjectImportUpdater updater = new VisuProjectImportUpdater(project.Handle);
				foreach (Guid gdObj in SystemInstances.ObjectMgr.GetAllObjects(project.Handle))
				{
					IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(project.Handle, gdObj);
					if (typeof(IVisualObject).IsAssignableFrom(mos.ObjectType))
					{
						updater.AddVisualization(mos.ObjectGuid);
					}
				}
				updater.ExecuteUpdates();
			}
		}

		/// <summary>
		/// The created handler keeps itself alive through its subscriptions until the conversion of
		/// that project ends.
		/// </summary>
		private void OnBeforeProjectConversion(object sender, ProjectBeforeImportEventArgs e)
		{
			new ImportProjectStructureHandler(this, (IObjectManager8)SystemInstances.ObjectMgr, e.ProjectHandle);
		}

		/// <summary>
		/// Nothing happens when the conversion reported a problem; otherwise each application that
		/// has a visualization manager or trend recording, and whose visualization is not in
		/// internal mode, gets its visualization task added if needed.
		/// </summary>
		private void OnAfterProjectConversion(object sender, ProjectAfterImportEventArgs e)
		{
			if (e.Problem == null)
			{
				foreach (Guid gdObj in SystemInstances.ObjectMgr.GetAllObjects(e.ProjectHandle))
				{
					IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(e.ProjectHandle, gdObj);
					if (typeof(IApplicationObject).IsAssignableFrom(mos.ObjectType))
					{
						VisualManagerObject vmo;
						TrendRecordingObject trendRecording = null;
						if (Utilities.IsApplicationWithVisuManagerOrTrendRecordingObject(e.ProjectHandle, gdObj, out vmo, out trendRecording)
							&& !VisualModeUtilities.IsVisualizationUsedInInternalMode(mos))
						{
							VisuTaskUpdater vtu = VisuTaskUpdater.FromApplication(e.ProjectHandle, gdObj);
							vtu.AddVisuTaskIfNeeded();
						}
					}
				}
			}
		}

		/// <summary>
		/// Caches are written each time a project is saved, under the primary project's handle.
		/// </summary>
		private void OnProjectSaving(object sender, ProjectSavingEventArgs e)
		{
			SaveVisualConstraintCheckerCaches();
		}

		/// <summary>
		/// Downloads that already failed are ignored; otherwise the application's visualization
		/// manager and, if present, its trend recording get the download notification.
		/// </summary>
		private void OnOnlineMgr_DuringApplicationDownload(object sender, OnlineEventArgs e)
		{
			if (e is OnlineDownloadEventArgs2 && ((OnlineDownloadEventArgs2)e).DownloadException != null)
				return;

			Debug.Assert(SystemInstances.Engine.Projects.PrimaryProject != null);
			VisualManagerObject vmo;
			TrendRecordingObject trendRecording = null;
			if (Utilities.IsApplicationWithVisuManagerOrTrendRecordingObject(SystemInstances.Engine.Projects.PrimaryProject.Handle, e.GuidObject, out vmo, out trendRecording))
			{
				Debug.Assert(vmo != null);
				vmo.OnDuringDownload(e);
				if (trendRecording != null)
				{
					trendRecording.OnDuringDownload(SystemInstances.Engine.Projects.PrimaryProject.Handle, e);
				}
			}
		}

		/// <summary>
		/// Returns true when there is nothing to check: arguments that are not
		/// BeforeCompileEventArgs, or an active profile without the matching library; false means
		/// an error message was added to the compile arguments.
		/// </summary>
		private bool CheckConsistentCompilerVersionAndVisuProfile(CompileEventArgs e)
		{
			BeforeCompileEventArgs beforeCompileArgs = e as BeforeCompileEventArgs;
			if (beforeCompileArgs == null)
				return true;

			Version profileVersion = DeriveActiveVisuProfileVersion();
			if (profileVersion == null)
				return true;

			Version compilerVersion = CompilerVersions.CurVer;
			Version version351 = new Version(3, 5, 1, 0);
			if ((compilerVersion >= version351 && profileVersion < version351)
				|| (compilerVersion < version351 && profileVersion >= version351))
			{
				Debug.Assert(SystemInstances.Engine.Projects.PrimaryProject != null, "SystemInstances.Engine.Projects.PrimaryProject != null");
				Debug.Assert(Common.VisualProfileManager.ActiveProfile != null, "Common.VisualProfileManager.ActiveProfile != null");

				// The version in the message is mapped to its OEM form when the compiler version
				// manager supports that mapping, otherwise the internal version is shown.
				ICompilerVersionManager3 compilerVersionMgr3 = CompilerVersions.CompilerVersionManager as ICompilerVersionManager3;
				Version oemVersion = compilerVersionMgr3 != null ? compilerVersionMgr3.MapFromInternalToOEM(compilerVersion) : null;
				if (oemVersion != null)
				{
					compilerVersion = oemVersion;
				}

				string stMessage = string.Format(Strings.InconsistencyVisuProfileCompilerVersion, Common.VisualProfileManager.ActiveProfile.Name, compilerVersion);
				beforeCompileArgs.AddMessage(new VisualMessage(Guids.WorkspaceObject, SystemInstances.Engine.Projects.PrimaryProject.Handle, stMessage, Severity.Error));
				return false;
			}
			return true;
		}

		/// <summary>
		/// Uses the version of the first library in the active profile whose company is "System"
		/// and title "VisuElems", compared without regard to case; null when there is no active
		/// profile or no such library.
		/// </summary>
		private Version DeriveActiveVisuProfileVersion()
		{
			IVisualizationProfile activeProfile = Common.VisualProfileManager.ActiveProfile;
			if (activeProfile == null)
				return null;

			foreach (IVisualizationLibrary library in activeProfile.Libraries)
			{
				if (library.Company.Equals("System", StringComparison.OrdinalIgnoreCase)
					&& library.Title.Equals("VisuElems", StringComparison.OrdinalIgnoreCase))
				{
					return library.Version;
				}
			}
			return null;
		}

		/// <summary>
		/// Compiles without an application guid, or of applications without a visualization manager
		/// or trend recording, are ignored.
		/// </summary>
		private void OnLanguageModelMgr_BeforeCompile(object sender, CompileEventArgs e)
		{
			Debug.Assert(SystemInstances.Engine.Projects.PrimaryProject != null);
			if (e.ApplicationGuid == Guid.Empty)
				return;

			int nProjectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
			VisualManagerObject vmo;
			TrendRecordingObject trendRecording = null;
			if (Utilities.IsApplicationWithVisuManagerOrTrendRecordingObject(nProjectHandle, e.ApplicationGuid, out vmo, out trendRecording))
			{
				Debug.Assert(vmo != null);
				// The consistency check is skipped in internal mode; when it fails, the language
				// model is not put.
				bool bInternalMode = VisualModeUtilities.IsVisualizationUsedInInternalMode(vmo.MetaObject);
				if (!bInternalMode && !CheckConsistentCompilerVersionAndVisuProfile(e))
					return;

				IProgressCallback progress = null;
				try
				{
					progress = SystemInstances.Engine.StartLengthyOperation();
					// The static flag is set only around PutLanguageModel and reset in the finally
					// block, so it is false again even when the put throws.
					VisualManagerObject.s_bInBeforeCompile = true;
					vmo.IsVisualizationUsedInInternalMode = bInternalMode;
					progress.NextTask(Strings.CollectingVisualizations, 1, null);
					SystemInstances.LanguageModelMgr.PutLanguageModel(vmo, false);
				}
				finally
				{
					VisualManagerObject.s_bInBeforeCompile = false;
					progress.Finish();
					// After the first operation finishes, a second lengthy operation with one
					// empty-named task is started and finished straight away.
					progress = SystemInstances.Engine.StartLengthyOperation();
					progress.NextTask("", 1, null);
					progress.Finish();
				}

				// The trend recording's language model is put after the visualization manager's,
				// outside the progress operation.
				if (trendRecording != null)
				{
					trendRecording.PutLanguageModel();
				}
			}
		}

		private void OnLanguageModelMgr_BeforeClearAll(object sender, EventArgs e)
		{
			ClearVisualConstraintCheckerCache();
		}

		private void VisualProfileManager_BeforeActiveProfileChanging(object sender, VisualizationProfileChangingEventArgs e)
		{
			ClearVisualConstraintCheckerCache();
		}

		/// <summary>
		/// Order matters: the structure handler is attached first, then missing visualization
		/// managers are handled, then caches are loaded for all managers found, and only then are
		/// style image pools created; exceptions are only written to debug output.
		/// </summary>
		private void OnEngine_PrimaryProjectSwitched(IProject oldProject, IProject newProject)
		{
			try
			{
				IObjectManager8 objMgr8 = SystemInstances.ObjectMgr as IObjectManager8;
				if (newProject != null)
				{
					if (objMgr8 != null)
					{
						new PrimaryProjectProjectStructureHandler(this, objMgr8, newProject.Handle);
					}

					CheckForVisualObjectManagerDuringPrimaryProjectSwitched();

					IEnumerable<IMetaObjectStub> lstVisuMgrs = FindAllVisualizationManagers(newProject.Handle);
					LoadVisualConstraintCheckerCaches(lstVisuMgrs);
					foreach (IMetaObjectStub mosVisuMgr in lstVisuMgrs)
					{
						IVisualManagerObject vmo = (IVisualManagerObject)SystemInstances.ObjectMgr.GetObjectToRead(mosVisuMgr.ProjectHandle, mosVisuMgr.ObjectGuid).Object;
						StylesHelper sh = new StylesHelper(vmo);
						sh.CreateImagePoolIfNecessary();
					}
					StylesHelper.CreatePoolImagePoolIfNecessary(newProject.Handle);
				}
			}
			catch (Exception exc)
			{
				Debug.WriteLine(exc.ToString());
			}
		}

		private void OnEngine_BeforePrimaryProjectSwitched(IProject oldProject, IProject newProject)
		{
			// With no new project, -1 is passed, so the interface table drops the entries of every
			// project whose handle is not -1.
			_interfacesTable.Clear(newProject != null ? newProject.Handle : -1);
			// So are the constraint checker caches of the old project: a profile assigned to the new one before
			// they are loaded again would clear them, and their closed project has no path any more.
			_visualManagerObjectErrorLists.Clear();
		}

		private static readonly Guid GUID_GLOBALTEXTLISTSEARCHER = new Guid("{3FD0BDD1-F4C3-4E69-B5F6-1C9DE5476845}");
		/// <summary>
		/// Subscriptions go through WeakMulticastDelegate helpers instead of a plain delegate
		/// field; the raise method passes the sender and an ObjectEventArgs built from the changed
		/// visualization.
		/// </summary>
		public event ObjectEventHandler VisualizationInterfaceChanged
		{
			add { _ehVisualizationInterfaceChanged = WeakMulticastDelegate.CombineUnique(_ehVisualizationInterfaceChanged, value); }
			remove { _ehVisualizationInterfaceChanged = WeakMulticastDelegate.Remove(_ehVisualizationInterfaceChanged, value); }
		}
		/// <summary>
		/// Subscribers are told first and the frame parameter update follows; errors from the
		/// update become an error message, while errors thrown by subscribers are not caught here.
		/// </summary>
		protected virtual void OnVisualiziationInterfaceChanged(IMetaObjectStub mosVisualization)
		{
			RaiseVisualizationInterfaceChanged(mosVisualization);
			try
			{
				UpdateVisualizationsDueToInterfaceChange(mosVisualization);
			}
			catch (Exception exTcc)
			{
				SystemInstances.Engine.MessageService.Error(exTcc.Message);
			}
		}

		/// <summary>
		/// v3.4
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Obsolete_OnObjectMgr_ObjectAdded(object sender, ObjectEventArgs e)
		{
			// Objects of other projects are ignored while a primary project is open; with no
			// primary project every event passes, and nothing is done during undo.
			if (SystemInstances.Engine.Projects.PrimaryProject != null && SystemInstances.Engine.Projects.PrimaryProject.Handle != e.ProjectHandle)
				return;

			if (!SystemInstances.ObjectMgr.GetUndoManager(e.ProjectHandle).InUndo)
			{
				CheckVisualizationAddedOrMoved(e.ProjectHandle, e.ObjectGuid, VisuAddedOrMovedTasks.ProjectModifications | VisuAddedOrMovedTasks.VisuInternalUpdates);
				CheckVisualizationManagerAddedOrMoved(e.ProjectHandle, e.ObjectGuid);
				CheckVisualizationClientAddedOrMoved(e.ProjectHandle, e.ObjectGuid);
			}
		}

		/// <summary>
		/// v3.4
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Obsolete_OnObjectMgr_ObjectMoved(object sender, ObjectMovedEventArgs e)
		{
			if (SystemInstances.Engine.Projects.PrimaryProject != null && SystemInstances.Engine.Projects.PrimaryProject.Handle != e.ProjectHandle)
				return;

			if (!SystemInstances.ObjectMgr.GetUndoManager(e.ProjectHandle).InUndo)
			{
				CheckVisualizationAddedOrMoved(e.ProjectHandle, e.ObjectGuid, VisuAddedOrMovedTasks.ProjectModifications |  VisuAddedOrMovedTasks.VisuInternalUpdates);
				CheckVisualizationManagerAddedOrMoved(e.ProjectHandle, e.ObjectGuid);
				CheckVisualizationClientAddedOrMoved(e.ProjectHandle, e.ObjectGuid);
			}
		}

		/// <summary>
		/// Handles only the internal updates of a newly added visualization; project-level
		/// additions for it come through the project-structure handler.
		/// </summary>
		private void OnObjectAdded(object sender, ObjectEventArgs e)
		{
			// A visualization that Undo or Redo brings back comes with the text list that its adding made.
			IUndoManager undoMgr = SystemInstances.ObjectMgr.GetUndoManager(e.ProjectHandle);
			if (!undoMgr.InUndo && !undoMgr.InRedo)
				CheckVisualizationAddedOrMoved(e.ProjectHandle, e.ObjectGuid, VisuAddedOrMovedTasks.VisuInternalUpdates);
		}

		#endregion
		#region Private
		
		/// <summary>
		/// Set by the add and remove accessors of VisualizationInterfaceChanged and checked for
		/// null before raising.
		/// </summary>
		private WeakMulticastDelegate _ehVisualizationInterfaceChanged;
		private VisualObjectInterfacesTable _interfacesTable = new VisualObjectInterfacesTable();

		#region Cache Keys and Lists

		/// <summary>
		/// Flags may be combined: ProjectModifications | VisuInternalUpdates equals 3 and runs both
		/// parts of CheckVisualizationAddedOrMoved.
		/// </summary>
		[Flags]
		private enum VisuAddedOrMovedTasks
		{
			None = 0,
			ProjectModifications = 1,
			VisuInternalUpdates = 2
		}

		private void RaiseVisualizationInterfaceChanged(IMetaObjectStub mosChangedVis)
		{
			if (_ehVisualizationInterfaceChanged != null)
				_ehVisualizationInterfaceChanged.Invoke(new object[] { this, new ObjectEventArgs(mosChangedVis.ProjectHandle, mosChangedVis.ObjectGuid, mosChangedVis.Index) });
		}

		/// <summary>
		/// Static, so all watcher instances share one set of caches; keyed by manager guid only,
		/// without the project handle.
		/// </summary>
		private static Dictionary<Guid, VisualConstraintCheckerCache> _visualManagerObjectErrorLists = new Dictionary<Guid, VisualConstraintCheckerCache>();		
		#endregion

		/// <summary>
		/// These helpers wrap a visualization manager and its project handle, plus the parent
		/// object guid or the original compile arguments, into the internal-visualization event
		/// argument types.
		/// </summary>
		private CompileApplicationWithInternalVisualizationEventArgs CreateCompileArgsWithInternalVisu(CompileEventArgs args, IVisualManagerObject vmo)
		{
			return new CompileApplicationWithInternalVisualizationEventArgs(vmo.MetaObject.ProjectHandle, args, vmo);
		}

		private AfterCompileApplicationWithInternalVisualizationEventArgs CreateAfterCompileArgsWithInternalVisu(AfterCompileEventArgs args, IVisualManagerObject vmo)
		{
			return new AfterCompileApplicationWithInternalVisualizationEventArgs(vmo.MetaObject.ProjectHandle, args, vmo);
		}

		private InternalVisualizationEventArgs CreateInternalVisualizationEventArgs(IVisualManagerObject vmo)
		{
			return new InternalVisualizationEventArgs(vmo.MetaObject.ProjectHandle, vmo.MetaObject.ParentObjectGuid, vmo);
		}

		private DuringDownloadWithInternalVisualizationEventArgs CreateDuringDownloadArgsWithInternalVisu(IVisualManagerObject vmo)
		{
			return new DuringDownloadWithInternalVisualizationEventArgs(vmo.MetaObject.ProjectHandle, vmo.MetaObject.ParentObjectGuid, vmo);
		}
		/// <summary>
		/// Runs while a visualization is being added: if another visualization already uses the
		/// same input POU FB guid, the new one gets fresh language model guids, including
		/// element-specific ones.
		/// </summary>
		private void UpdateGuidsIfNecessary(int projectHandle, Guid parentObjectGuid, IVisualObject vo)
		{
			VisualObject newVo = vo as VisualObject;
			bool isFirstDuplicatedVisu = false;
			if (newVo != null)
			{
				// Search for a visu with already existing guids.
				foreach (VisualObject visu in GetAllObjects<VisualObject>(projectHandle))
				{
					// The search stops at the first visualization with the same FB guid; a copied
					// visualization is the usual case where both share it.
					if (visu.LanguageModelEntries.VisuInputsPou.FbGuid == newVo.LanguageModelEntries.VisuInputsPou.FbGuid)
					{
						isFirstDuplicatedVisu = true;
						break;
					}
				}

				if (isFirstDuplicatedVisu)
				{
					newVo.LanguageModelEntries.Update();
				}
			}

			// Every element's owning guid is cleared whether or not guids were renewed;
			// AssignOwningObjectGuidsAndMaybeUpdateTextIds sets it again once the object has been
			// added.
			foreach (IVisualElem visuElem in vo.VisualElemList)
			{
				visuElem.OwningObjectGuid = Guid.Empty;
				IVisualElem4 ve4 = visuElem as IVisualElem4;
				if (ve4 != null)
				{
					if (isFirstDuplicatedVisu) ve4.UpdateElementSpecificLanguageModelGuids();
				}
			}
		}

		/// <summary>
		/// Lazy iterator: objects are read only as the caller enumerates them, and only those whose
		/// stub type is assignable to T.
		/// </summary>
		private IEnumerable<T> GetAllObjects<T>(int projectHandle)
		{
			foreach (Guid child in SystemInstances.ObjectMgr.GetAllObjects(projectHandle))
			{
				IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(projectHandle, child);
				if (typeof(T).IsAssignableFrom(mos.ObjectType))
				{
					IMetaObject metaObj = SystemInstances.ObjectMgr.GetObjectToRead(projectHandle, child);
					yield return (T)metaObj.Object;
				}
			}
		}

		/// <summary>
		/// Removals outside the primary project are ignored; otherwise the interface snapshot is
		/// dropped, visualization clients are handled, and the object is removed from every
		/// constraint checker cache.
		/// </summary>
		private void OnObjectMgr_ObjectRemoved(object sender, ObjectRemovedEventArgs e)
		{
			if (SystemInstances.Engine.Projects.PrimaryProject != null && SystemInstances.Engine.Projects.PrimaryProject.Handle != e.MetaObject.ProjectHandle)
				return;
			
			CheckRemovedVisualization(e);
			CheckRemovedVisualizationClient(e);
			RemoveObjectFromConstraintCheckerCaches(e.MetaObject);
		}
		
		/// <summary>
		/// Walks up the parent chain of the removed object and returns true when the root object is
		/// one of its ancestors; for example root R and object O with parent P whose parent is R
		/// gives true. A different project, no parent, or the object being the root itself gives
		/// false.
		/// </summary>
		private bool IsParentObjectOf(int iProjectHandleRoot, Guid gdRootObject, IMetaObject metaObject)
		{
		    if (iProjectHandleRoot != metaObject.ProjectHandle)
		    {
		        return false;
		    }
		    if (metaObject.ParentObjectGuid == Guid.Empty)
		    {
		        return false;
		    }
            if (metaObject.ObjectGuid == gdRootObject)
            {
                return false;
            }

		    IMetaObjectStub parent = SystemInstances.ObjectMgr.GetMetaObjectStub(metaObject.ProjectHandle, metaObject.ParentObjectGuid);
		    while (parent != null)
		    {
		        if (parent.ObjectGuid == gdRootObject)
		        {
		            return true;
		        }

		        if (parent.ParentObjectGuid == Guid.Empty)
		        {
		            parent = null;
		        }
		        else
		        {
		            parent = SystemInstances.ObjectMgr.GetMetaObjectStub(iProjectHandleRoot, parent.ParentObjectGuid);
		        }
		        
		    }
		    return false;
		}

		/// <summary>
		/// Checks if a visualisation client (e.g. Trace) has been removed and 
		/// if yes, then all corresponding visualization managers are removed as well.
		/// </summary>
		/// <param name="e">The event args of the project handler.</param>
		private void CheckRemovedVisualizationClient(ObjectRemovedEventArgs e)
		{
			// Only IVisualizationClientObject instances are handled; the other checks in this
			// method only decide the second argument.
			IVisualizationClientObject vc = e.MetaObject.Object as IVisualizationClientObject;
			if (vc != null)
            {
			    ObjectRemovedEventArgs2 e2 = e as ObjectRemovedEventArgs2;
				if (e2 != null)
				{
					// check if client object was removed together with parent object
					if (IsParentObjectOf(e2.RootProjectHandle, e2.RootObjectGuid, e2.MetaObject))
					{
						// Managers are removed together with the client only when the client went
						// along with a removed ancestor that is not itself a VisualManagerObject.
						IMetaObjectStub moRootStub = SystemInstances.ObjectMgr.GetMetaObjectStub(e2.RootProjectHandle, e2.RootObjectGuid);
						VisualModeHelperUtilities.VisualizationClientRemoved(
							vc, 
							(!typeof(VisualManagerObject).IsAssignableFrom(moRootStub.ObjectType))
							);
					}
					else
					{
						// do not delete visu managers because we could be in undo mode
						VisualModeHelperUtilities.VisualizationClientRemoved(vc, false);
					}
				}
				else
				{
					VisualModeHelperUtilities.VisualizationClientRemoved(vc, false);
				}
			}
		}


		/// <summary>
		/// Checks if a visualisation has been removed and if yes, removes it from the interfaces table.
		/// </summary>
		/// <param name="e">The event args of the project handler.</param>
		private void CheckRemovedVisualization(ObjectRemovedEventArgs e)
		{
			// Only the interface snapshot is removed here; constraint caches are handled by the
			// caller.
			if (e.MetaObject.Object is IVisualObject)
				_interfacesTable.RemoveVisualization(e.MetaObject.ProjectHandle, e.MetaObject.ObjectGuid);
		}
		/// <summary>
		/// The five checks run in this order for every modification in the primary project, or in
		/// any project when none is primary.
		/// </summary>
		private void OnObjectMgr_ObjectModified(object sender, ObjectModifiedEventArgs e)
		{
			if (SystemInstances.Engine.Projects.PrimaryProject != null && SystemInstances.Engine.Projects.PrimaryProject.Handle != e.ProjectHandle)
				return;

			CheckForVisuInterfaceChanges(e.ProjectHandle, e.ObjectGuid, e.Editor);
			UpdateTracesIfNeeded(e.ProjectHandle, e.ObjectGuid);
			UpdateVisualManagersIfNeeded(e.ProjectHandle, e.ObjectGuid);
			CheckModifiedVisualizationClient(e);
			CheckVisuManagerChanges(e);
		}

		/// <summary>
		/// Style image pools of a modified visualization manager and the project-wide pool are
		/// refreshed; errors become an error message.
		/// </summary>
		private void CheckVisuManagerChanges(ObjectModifiedEventArgs e)
		{
			if (SystemInstances.Engine.Projects.PrimaryProject != null)
			{
				try
				{
					IMetaObjectStub mosObjModified = SystemInstances.ObjectMgr.GetMetaObjectStub(e.ProjectHandle, e.ObjectGuid);
					if (typeof(IVisualManagerObject).IsAssignableFrom(mosObjModified.ObjectType))
					{
						IVisualManagerObject vmoModified = (IVisualManagerObject)SystemInstances.ObjectMgr.GetObjectToRead(e.ProjectHandle, e.ObjectGuid).Object;
						StylesHelper sv = new StylesHelper(vmoModified);
						sv.AssureImagePoolUpToDate();
						// #Version35 (start)
						StylesHelper.AssurePoolImagePoolUpToDate(vmoModified.MetaObject.ProjectHandle);
						// #Version35 (end)
					}
				}
				catch (Exception exc)
				{
					SystemInstances.Engine.MessageService.Error("Internal error while updating for visualization styles: " + exc.Message);
				}
			}
		}

		/// <summary>
		/// Only modifications of visualization clients are forwarded, and only while a primary
		/// project is open.
		/// </summary>
		private void CheckModifiedVisualizationClient(ObjectModifiedEventArgs e)
		{
			if (SystemInstances.Engine.Projects.PrimaryProject != null)
			{
				IMetaObjectStub mosObjModified = SystemInstances.ObjectMgr.GetMetaObjectStub(e.ProjectHandle, e.ObjectGuid);
				if (typeof(IVisualizationClientObject).IsAssignableFrom(mosObjModified.ObjectType))
				{
					VisualModeHelperUtilities.VisualizationClientModified(mosObjModified);
				}
			}
		}

		/// <summary>
		/// Three exclusive cases: a device in update refreshes the target properties of the
		/// visualization managers under it; a modified visualization or image pool invalidates the
		/// constraint checker caches; a modified visualization manager that has a cache tells that
		/// cache about itself.
		/// </summary>
		private void UpdateVisualManagersIfNeeded(int nProjectHandle, Guid gdObject)
		{
			IMetaObjectStub mosObjModified = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdObject);
			if (typeof(IDeviceObject7).IsAssignableFrom(mosObjModified.ObjectType))
			{
				// Workaround for NetworkChanged event in version 3.4 
				IDeviceObject7 devObj = (IDeviceObject7)SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, gdObject).Object;
				// Outside an update the device modification is ignored.
				if (devObj.IsInUpdate)
				{
					List<IMetaObjectStub> lstVisuMgrs = new List<IMetaObjectStub>();
					// Managers are searched anywhere below the device, not only among its direct
					// children.
					FindVisualManagersRecursive(nProjectHandle, devObj.MetaObject.SubObjectGuids, lstVisuMgrs);
					foreach (IMetaObjectStub mosVisuMgr in lstVisuMgrs)
					{
						IMetaObject moModify = null;
						// Each manager is opened, refreshed and committed on its own; a failure on
						// one is swallowed and the others are still processed.
						try
						{
							moModify = SystemInstances.ObjectMgr.GetObjectToModify(mosVisuMgr.ProjectHandle, mosVisuMgr.ObjectGuid);
							VisualManagerObject vmo = (VisualManagerObject)moModify.Object;
							vmo.RefreshTargetProperties();
						}
						catch
						{
						}
						finally
						{
							if (moModify != null)
								SystemInstances.ObjectMgr.SetObject(moModify, true, null);
						}
					}

					ReloadTargetConstraintEditorsIfNeeded(devObj);
				}
			}
			else if (typeof(IVisualObject).IsAssignableFrom(mosObjModified.ObjectType)
				   || typeof(IImagePoolObject).IsAssignableFrom(mosObjModified.ObjectType))
			{
				InvalidateConstraintCheckerCaches(mosObjModified);
			}
			else if (typeof(VisualManagerObject).IsAssignableFrom(mosObjModified.ObjectType)
					&& _visualManagerObjectErrorLists.TryGetValue(mosObjModified.ObjectGuid, out VisualConstraintCheckerCache cache))
			{
				VisualManagerObject mgr = (VisualManagerObject)SystemInstances.ObjectMgr.GetObjectToRead(mosObjModified.ProjectHandle, mosObjModified.ObjectGuid).Object;
				cache.VisuManagerModified(mgr);
			}
		}

		/// <summary>
		/// Every open visual, compound visual or image pool editor is saved and reloaded, whichever
		/// device triggered it.
		/// </summary>
		private void ReloadTargetConstraintEditorsIfNeeded(IDeviceObject7 device)
		{
			IEditor[] editors = SystemInstances.Engine.EditorManager.GetEditors();
			foreach (IEditor editor in editors)
			{
				if (editor is IVisualEditor || editor is ICompoundVisualEditor || editor is IImagePoolEditor)
				{
					editor.Save(true);
					editor.Reload();
				}
			}
		}

		/// <summary>
		/// Returns a materialized list, so callers can enumerate it more than once.
		/// </summary>
		private static IEnumerable<IMetaObjectStub> FindAllVisualizationManagers(int nProjectHandle)
		{
			List<IMetaObjectStub> lstVisuMgrs = new List<IMetaObjectStub>();
			foreach (Guid gdChild in SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle))
			{
				IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdChild);
				if (typeof(IVisualManagerObject2).IsAssignableFrom(mos.ObjectType))
					lstVisuMgrs.Add(mos);
			}
			return lstVisuMgrs;			
		}
		
		/// <summary>
		/// Depth first through the sub-object guids; recursion continues below a found manager too,
		/// so managers nested under managers are also collected.
		/// </summary>
		private void FindVisualManagersRecursive(int nProjectHandle, Guid[] guids, List<IMetaObjectStub> lstManagers)
		{
			Debug.Assert(lstManagers != null, "lstManagers != null");
			foreach (Guid gdChild in guids)
			{
				IMetaObjectStub mosChild = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdChild);
				if (typeof(VisualManagerObject).IsAssignableFrom(mosChild.ObjectType))
					lstManagers.Add(mosChild);
				FindVisualManagersRecursive(nProjectHandle, mosChild.SubObjectGuids, lstManagers);
			}
		}

		/// <summary>
		/// Modifications without an editor never raise an interface change; raising also needs a
		/// visualization stub, a changed snapshot and an open primary project.
		/// </summary>
		private void CheckForVisuInterfaceChanges(int nProjectHandle, Guid gdObject, object editor)
		{
			// Only the editor who has modified teh object should trigger the update
			if (editor != null)
			{
				IMetaObjectStub mos = GetVisualizationMetaObjectStubIf(nProjectHandle, gdObject);
				if (mos != null && _interfacesTable.IsInterfaceChanged(mos)
					&& SystemInstances.Engine.Projects.PrimaryProject != null)
				{
					OnVisualiziationInterfaceChanged(mos);
					_interfacesTable.UpdateVisualization(mos);
				}
			}
		}

		/// <summary>
		/// When a trace object changes, every visualization whose trace element refers to it by
		/// guid gets its language model put again.
		/// </summary>
		private void UpdateTracesIfNeeded(int nProjectHandle, Guid gdModifiedObject)
		{
			IMetaObjectStub ModifiedObject = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdModifiedObject);
			if (typeof(ITraceObject).IsAssignableFrom(ModifiedObject.ObjectType))
			{
				Guid[] gdAllObjs = SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle);
				foreach (Guid gdObj in gdAllObjs)
				{
					IMetaObjectStub moStub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdObj);

					// Visualizations are, among others, Objects and OnlineChangeArguments
					if (typeof(VisualObject).IsAssignableFrom(moStub.ObjectType))
					{
						IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, moStub.ObjectGuid);
						VisualObject vo = (VisualObject)mo.Object;
						IVisualElemList elemList = vo.VisualElemList;

						// check for trace elements
						for (int i = 0; i < elemList.Count; i++)
						{
							// An element qualifies only when both its element name is "Trace" and
							// its type name is "VisuFbElemTrace", compared case-sensitively.
							if (elemList[i].ElementName.Equals("Trace") && elemList[i].TypeName.Equals("VisuFbElemTrace"))
							{
								IVisualElemMember elemMember = elemList[i].GetVisualElemMember("Trace");

								if (elemMember != null
									&& ((INameGuidObject)elemMember.Value).Guid == ModifiedObject.ObjectGuid)
								{
									try
									{
										// Next() returns 0 up to int.MaxValue - 1, so the offset
										// lies between 1 and int.MaxValue and is never zero during
										// the put; it is reset to 0 in the finally block even if
										// the put throws.
										Random rnd = new Random();
										vo._iTimestampOffset = rnd.Next() + 1;
										SystemInstances.LanguageModelMgr.PutLanguageModel(vo, true);
									}
									finally
									{
										vo._iTimestampOffset = 0;
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Nothing happens without a primary project or when the object is not a visualization
		/// client.
		/// </summary>
		private void CheckVisualizationClientAddedOrMoved(int nProjectHandle, Guid gdObject)
		{
			if (SystemInstances.Engine.Projects.PrimaryProject != null)
			{
				IMetaObjectStub mosNew = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdObject);
				if (typeof(IVisualizationClientObject).IsAssignableFrom(mosNew.ObjectType))
				{
					VisualModeHelperUtilities.VisualizationClientAdded(mosNew);
				}
			}
		}

		/// <summary>
		/// Runs before the object is added: a visualization is checked against the profile and may
		/// have its guids renewed, and a visualization manager has its target properties reset if
		/// necessary; cancelling here stops the add.
		/// </summary>
		private void OnObjectMgr_ObjectAdding(object sender, ObjectAddingEventArgs e)
		{
			if (SystemInstances.Engine.Projects.PrimaryProject != null && SystemInstances.Engine.Projects.PrimaryProject.Handle != e.ProjectHandle)
				return;

			/* In version 3.4, the visualization manager object was derived from TargetProperties.
			 * For upgrading reasons, we need to check a new version of the visualization manager before the target
			 * properties are added.
			 */
			VisualManagerObject visuMgr = e.Object as VisualManagerObject;

			IVisualObject vo = e.Object as IVisualObject;
			if (vo != null)
			{
				try
				{
					// If the cast fails, the empty catch below skips the whole profile check, and
					// the add goes on to the guid update.
					IVisualObject2 vo2 = (IVisualObject2)vo;

						   
					
					// With a primary project, the active profile is used; without one, the newest
					// profile is used when the manager supports FindNewestProfile, otherwise no
					// check happens.
					IVisualizationProfile iVisualizationProfile = null;


					if (SystemInstances.Engine.Projects.PrimaryProject != null)
					{
						iVisualizationProfile = Common.VisualProfileManager.ActiveProfile;
					}
					else
					{
						if (Common.VisualProfileManager is IVisualizationProfileManager4)
						{
							iVisualizationProfile = ((IVisualizationProfileManager4)Common.VisualProfileManager).FindNewestProfile();
						}
					}

					if (iVisualizationProfile != null)
					{
						long id = iVisualizationProfile.CalculateCompatibilityId();

						// A negative stored id is treated as 0, meaning unknown.
						long iObjectId = vo2.ProfileCompatibilityId < 0 ? 0 : vo2.ProfileCompatibilityId;
						{
							if (id != iObjectId)
							{
								// differences are no problem if the profile id of the visu is unknown
								// because the visu has just been copied to another profile context
								// => try regular update for the visu

								IVisualizationProfileManager2 visualizationProfileManager2 = Common.VisualProfileManager as IVisualizationProfileManager2;
								// Only a visualization with unknown id is updated to the profile;
								// a known id that differs cancels the add with an incompatibility
								// error, and a failing update cancels with that exception.
								if (visualizationProfileManager2 != null && iObjectId == 0)
								{
									// Update the new visu manually
									try
									{
										visualizationProfileManager2.ExecuteUpdates(vo, null, iVisualizationProfile);
									}
									catch (Exception exc)
									{
										e.Cancel(exc);
										return;
									}
								}
								else
								{
									e.Cancel(new Exception(Strings.CannotInsertVisualizationDueToIncompatibleProfile));
									return;
								}
							}
							else
							{
								// Matching ids are written back to the object.
								vo2.ProfileCompatibilityId = id;
							}
						}
					}
				}
				catch { }

				// Guid renewal runs even after the profile check failed through an exception, but
				// not after the add was cancelled, since those paths return.
				if (vo.VisualElemList != null)
				{
					UpdateGuidsIfNecessary(e.ProjectHandle, e.ParentObjectGuid, vo);
				}
			}
			else if (visuMgr != null)
			{
				// Called for visualization managers only when the object is not a visual object.
				visuMgr.ResetTargetPropertiesIfNecessary(e.ProjectHandle, e.ParentObjectGuid);
			}
		}

		/// <summary>
		/// Non-visualizations are ignored; the visualization manager is added first, then the
		/// interface snapshot and owning guids are set, and libraries are added last; a progress
		/// operation opened here is finished in the finally block.
		/// </summary>
		private void CheckVisualizationAddedOrMoved(int nProjectHandle, Guid gdObject, VisuAddedOrMovedTasks tasks)
		{
			IMetaObjectStub mos = GetVisualizationMetaObjectStubIf(nProjectHandle, gdObject);
			if (mos != null)
			{
				IProgressCallback progress = null;
				try
				{
					if ((tasks & VisuAddedOrMovedTasks.ProjectModifications) == VisuAddedOrMovedTasks.ProjectModifications)
					{
						// The progress display is shown only when the project holds fewer than two
						// visualizations.
						if (!ProjectContainsSeveralVisus(nProjectHandle))
						{
							progress = SystemInstances.Engine.StartLengthyOperation();
							progress.NextTask(Strings.AddingNecessaryProjectObjects, 0, string.Empty);
						}
						VisuTaskUpdater vtu = new VisuTaskUpdater(nProjectHandle, gdObject);
						vtu.AddVisualManagerIfNeeded();
					}

					if ((tasks & VisuAddedOrMovedTasks.VisuInternalUpdates) == VisuAddedOrMovedTasks.VisuInternalUpdates)
					{
						_interfacesTable.AddVisualization(mos);
						AssignOwningObjectGuidsAndMaybeUpdateTextIds(mos);
					}

					if ((tasks & VisuAddedOrMovedTasks.ProjectModifications) == VisuAddedOrMovedTasks.ProjectModifications
						&& SystemInstances.Engine.Projects.PrimaryProject != null)
					{
						AddNecessaryLibraries(mos);
					}
				}
				finally
				{
					if (progress != null)
						progress.Finish();
				}
			}
		}

		/// <summary>
		/// Stops scanning as soon as the second visualization is counted: with visualizations at
		/// the 2nd and 5th positions the loop returns true on the 5th object.
		/// </summary>
		private bool ProjectContainsSeveralVisus(int nProjectHandle)
		{
			int nVisuCount = 0;
			foreach (Guid gdObj in SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle))
			{
				IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdObj);
				if (typeof(IVisualObject).IsAssignableFrom(mos.ObjectType))
					nVisuCount++;
				if (nVisuCount >= 2)
					return true;
			}
			return false;
		}

		/// <summary>
		/// The stub is asserted non-null; for visualization managers, libraries are added while a
		/// primary project is open, then visualization clients are added if needed.
		/// </summary>
		private void CheckVisualizationManagerAddedOrMoved(int nProjectHandle, Guid gdObject)
		{
			IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdObject);
			Debug.Assert(mos != null);
			if (typeof(IVisualManagerObject).IsAssignableFrom(mos.ObjectType))
			{
				if (SystemInstances.Engine.Projects.PrimaryProject != null)
				{
					AddNecessaryLibraries(mos);
				}
				VisuTaskUpdater vtu = new VisuTaskUpdater(nProjectHandle, gdObject);
				vtu.AddVisualClientsIfNeeded();
			}
		}

		/// <summary>
		/// Libraries are added for the object's parent; failing to get the profile manager is
		/// swallowed, and failing to add libraries becomes an error message.
		/// </summary>
		private void AddNecessaryLibraries(IMetaObjectStub mos)
		{
			Debug.Assert(mos != null);
			Debug.Assert(SystemInstances.Engine.Projects.PrimaryProject != null && mos.ProjectHandle == SystemInstances.Engine.Projects.PrimaryProject.Handle, "SystemInstances.Engine.Projects.PrimaryProject != null && mos.ProjectHandle == SystemInstances.Engine.Projects.PrimaryProject.Handle");

			IVisualizationProfileManager profileMgr = null;
			try
			{
				profileMgr = Common.VisualProfileManager;
			}
			catch
			{
			}

			if (profileMgr != null)
			{
				try
				{
					profileMgr.AddNecessaryLibraries(mos.ParentObjectGuid);
				}
				catch (Exception exc)
				{
					SystemInstances.Engine.MessageService.Error(exc.Message);
				}
			}
		}

		/// <summary>
		/// Works in two modify sessions: the first sets each element's owning guid to the
		/// visualization and commits; the second updates text ids, but only for the primary
		/// project. The finally block commits whichever session is still open.
		/// </summary>
		private void AssignOwningObjectGuidsAndMaybeUpdateTextIds(IMetaObjectStub mosVisu)
		{
			Debug.Assert(mosVisu != null);
			IMetaObject mo = null;
			try
			{
				mo = SystemInstances.ObjectMgr.GetObjectToModify(mosVisu.ProjectHandle, mosVisu.ObjectGuid);
				IVisualObject vo = (IVisualObject)mo.Object;
				foreach (IVisualElem elem in vo.VisualElemList)
				{
					elem.OwningObjectGuid = mo.ObjectGuid;
				}
				// Setting mo to null after the commit stops the finally block from committing this
				// session a second time.
				if (mo != null)
				{
					SystemInstances.ObjectMgr.SetObject(mo, true, null);
					mo = null;
				}

				if (SystemInstances.Engine.Projects.PrimaryProject != null)
				{
					IGlobalTextListSearcher searcher = (IGlobalTextListSearcher)ComponentManager.Singleton.CreateInstance(GUID_GLOBALTEXTLISTSEARCHER);
					searcher.Initialize(mosVisu.ProjectHandle, mosVisu.ObjectGuid, false);
					bool bFound;
					string stTextList;
					searcher.SearchForTextList("Test", out bFound, out stTextList);
				}

				// The object is opened again because the text list search in between runs against
				// the committed state.
				mo = SystemInstances.ObjectMgr.GetObjectToModify(mosVisu.ProjectHandle, mosVisu.ObjectGuid);
				vo = (IVisualObject)mo.Object;
				if (SystemInstances.Engine.Projects.PrimaryProject != null && mosVisu.ProjectHandle == SystemInstances.Engine.Projects.PrimaryProject.Handle)
				{
					vo.VisualElemList.Update(VisualUpdateFlags.UpdateTextIds);
				}
			}
			finally
			{
				if (mo != null)
				{
					SystemInstances.ObjectMgr.SetObject(mo, true, null);
				}
			}
		}

		/// <summary>
		/// Takes the interface snapshot of every loaded visualization, so later edits compare
		/// against the loaded text.
		/// </summary>
		private void OnObjectMgr_ObjectLoaded(object sender, ObjectEventArgs e)
		{
			IMetaObjectStub mos = this.GetVisualizationMetaObjectStubIf(e.ProjectHandle, e.ObjectGuid);
			if (mos != null)
			{
				_interfacesTable.AddVisualization(mos);
				CheckForOldCachedLanguageModelObject(e.ProjectHandle, e.ObjectGuid);
			}
		}

		/// <summary>
		/// Only primary-project visualizations with the flag set are handled; the updates run
		/// first, then the flag is cleared and committed, with any failure while opening for
		/// modification swallowed.
		/// </summary>
		private void CheckForOldCachedLanguageModelObject(int nProjectHandle, Guid objectGuid)
		{
			if (SystemInstances.Engine.Projects.PrimaryProject != null && nProjectHandle == SystemInstances.Engine.Projects.PrimaryProject.Handle)
			{
				IMetaObject moVisuTask = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, objectGuid);
				VisualObject vo = (VisualObject)moVisuTask.Object;
				if (vo._bHadCachedLanguageModel)
				{
					Utilities.DoVersion3130Updates();
					IMetaObject voEdit = null;
					try
					{
						voEdit = SystemInstances.ObjectMgr.GetObjectToModify(moVisuTask);
						vo = (VisualObject) voEdit.Object;
						vo._bHadCachedLanguageModel = false;
					}
					catch
					{

					}
					finally
					{
						if (voEdit != null)
							SystemInstances.ObjectMgr.SetObject(voEdit, true, null);
					}
				}
			}
		}

		/// <summary>
		/// All seven system instances must exist before AttachEvents can subscribe to them.
		/// </summary>
		private bool NeededSystemInstancesAvailable()
		{
			return
				ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IObjectManager).FullName)
				&& ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IEngine).FullName)
				&& ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(ILanguageModelManager).FullName)
				&& ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IOnlineManager).FullName)
				&& ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IVisualizationStylesRepository).FullName)
				&& ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IOptionStorage).FullName)
				&& ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(ICompilerVersionManager).FullName);
		}

		/// <summary>
		/// Fires for each created instance; attaching happens once, on the first call where all are
		/// available, and the handler then unsubscribes.
		/// </summary>
		private void OnInstanceFactory_SystemInstanceCreated(object sender, EventArgs e)
		{
			if (NeededSystemInstancesAvailable())
			{
				AttachEvents();
				ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated -= OnInstanceFactory_SystemInstanceCreated;
			}
		}

		/// <summary>
		/// Returns null for anything that is not a visual object, so callers use the result both as
		/// filter and as stub.
		/// </summary>
		private IMetaObjectStub GetVisualizationMetaObjectStubIf(int nProjectHandle, Guid gdObject)
		{
			IMetaObjectStub mosObjModified = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdObject);
			Debug.Assert(mosObjModified != null);
			if (typeof(IVisualObject).IsAssignableFrom(mosObjModified.ObjectType))
				return mosObjModified;

			return null;
		}

		/// <summary>
		/// Does nothing when the update command is not in the plug-in cache; the command gets "1",
		/// the project handle and the visualization guid in "B" format with braces.
		/// </summary>
		private void UpdateVisualizationsDueToInterfaceChange(IMetaObjectStub mosVisChanged)
		{
			// Update new target visu features
			TypeInformation ti = ComponentManager.Singleton.PlugInCache.GetTypeInformation(Guids.UpdateFrameParametersInAllVisualizations_Command, null);
			if (ti != null)
            {
			    // Bugfix #17121 Update the frame parameters even in modeless editors 
                if (SystemInstances.Engine.CommandManager is ICommandManager2)
                {
                    ICommandManager2 undoCmdMgr = (ICommandManager2)SystemInstances.Engine.CommandManager;
                    // Goes through the command manager when it implements ICommandManager2,
                    // otherwise the command instance is created and run as a batch directly.
                    undoCmdMgr.ExecuteCommand(Guids.UpdateFrameParametersInAllVisualizations_Command, "1", mosVisChanged.ProjectHandle.ToString(), mosVisChanged.ObjectGuid.ToString("B"));
                }
                else
                {
                    IStandardCommand cmdUpdate = (IStandardCommand)ComponentManager.Singleton.CreateInstance(Guids.UpdateFrameParametersInAllVisualizations_Command);
                    cmdUpdate.ExecuteBatch(new string[] { "1", mosVisChanged.ProjectHandle.ToString(), mosVisChanged.ObjectGuid.ToString("B") });
                }
			}
		}

		/// <summary>
		/// This method must be called during event handling for event PrimaryProjectSwitched.
		/// </summary>
		private void CheckForVisualObjectManagerDuringPrimaryProjectSwitched()
		{
			// For every application, either repairs its visualization manager or, when it has none
			// but contains visualizations, adds one; failures for one application are swallowed
			// and the next application is processed.
			Debug.Assert(SystemInstances.Engine.Projects.PrimaryProject != null);
			int nProjectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
			Guid[] allObjs = SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle);
			foreach (Guid gidObj in allObjs)
			{
				IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gidObj);
				if (typeof(IApplicationObject).IsAssignableFrom(mos.ObjectType))
				{
					try
					{
						bool bFoundVisuMgr = false;
						IMetaObjectStub mosApplication = mos; // Application or Configuration
						foreach (Guid gidSubObj in mosApplication.SubObjectGuids)
						{
							IMetaObjectStub mosApplicationChild = SystemInstances.ObjectMgr.GetMetaObjectStub(mosApplication.ProjectHandle, gidSubObj);
							if (typeof(IVisualManagerObject).IsAssignableFrom(mosApplicationChild.ObjectType))
							{
								bFoundVisuMgr = true;

								IMetaObject moVisuMgr = SystemInstances.ObjectMgr.GetObjectToRead(mosApplicationChild.ProjectHandle, mosApplicationChild.ObjectGuid);
								IVisualManagerObject visuManager = (IVisualManagerObject)moVisuMgr.Object;
								IVisualManagerViewSettings vmvs = visuManager.ViewSettings;
								// A target visualization is created only when the manager is
								// flagged to open one and has none yet; the flag is cleared in the
								// same modify session so this runs once.
								if (vmvs.OpenTargetvisu && TargetClientCommon.GetTargetVisualizationCount(visuManager) == 0)
								{
									IMetaObject mo = null;
									try
									{
										mo = SystemInstances.ObjectMgr.GetObjectToModify(mosApplicationChild.ProjectHandle, mosApplicationChild.ObjectGuid);
										visuManager = (IVisualManagerObject)mo.Object;
										vmvs = visuManager.ViewSettings;
										((VisualManagerViewSettings)vmvs).OpenTargetvisu = false;

										TargetVisualizationObjectFactory factory = new TargetVisualizationObjectFactory();
										TargetVisualizationObject targetVisu = (TargetVisualizationObject)factory.Create();

										targetVisu.ViewSettings.BestFit = vmvs.BestFit;
										targetVisu.ViewSettings.ClientSizeMode = vmvs.ClientSizeMode;
										targetVisu.ViewSettings.ClientSize = vmvs.ClientSize;
										targetVisu.ViewSettings.StartVisu = vmvs.StartVisu;

										// The new target visualization copies best fit, client
										// size mode, client size and start visualization from the
										// manager's view settings and is added as the manager's
										// child.
										Guid gdTargetVisuObj = Guid.NewGuid();
										string id = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "TargetVisualizationObjectName");
										SystemInstances.ObjectMgr.AddObject(mosApplicationChild.ProjectHandle, mosApplicationChild.ObjectGuid, gdTargetVisuObj, targetVisu, id, -1);
										factory.ObjectCreated(mosApplicationChild.ProjectHandle, gdTargetVisuObj);
									}
									catch (Exception e)
									{
										Debug.Write(e.Message);
									}
									finally
									{
										if (mo != null && mo.IsToModify)
										{
											SystemInstances.ObjectMgr.SetObject(mo, true, null);
										}
									}
								}

								// Only the first visualization manager child of an application is
								// examined.
								break;
							}
						}

						if (!bFoundVisuMgr)
						{
							bool bFoundVisu = false;
							string stVisuName = string.Empty;
							foreach (Guid gidSubObj in mosApplication.SubObjectGuids)
							{
								IMetaObjectStub mosApplicationChild = SystemInstances.ObjectMgr.GetMetaObjectStub(mosApplication.ProjectHandle, gidSubObj);
								if (typeof(IVisualObject).IsAssignableFrom(mosApplicationChild.ObjectType))
								{
									bFoundVisu = true;
									IMetaObject moVisuChild = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, gidSubObj);
									VisualObject visuChild = (VisualObject)moVisuChild.Object;
									// Start visualizations and visualizations with generated GVLs
									// are opened for modification; the name kept is that of the
									// last such visualization found, and it is passed when the
									// manager is added.
									if ((visuChild.Properties != null && visuChild.Properties.IsStartVisu) || visuChild.GeneralGvlsCreated)
									{
										IMetaObject mo = null;
										try
										{
											stVisuName = moVisuChild.Name;
											mo = SystemInstances.ObjectMgr.GetObjectToModify(moVisuChild);
											visuChild = mo.Object as VisualObject;
											// Removes the language models of the settings and
											// memory-manager init POUs and of both global variable
											// lists, then resets their entries, for visualizations
											// with generated GVLs only.
											if (visuChild.GeneralGvlsCreated)
											{
												
												List<GenericFbDescription> lstVisuSettingsFbDescs = new List<GenericFbDescription>();

												if (visuChild.LanguageModelEntries.VisuSettingsPou != null)
												{
													lstVisuSettingsFbDescs.Add(visuChild.LanguageModelEntries.VisuSettingsPou);
													visuChild.LanguageModelEntries.ResetSettingsPou();
												}
												if (visuChild.LanguageModelEntries.MemoryManInitPou != null)
												{
													lstVisuSettingsFbDescs.Add(visuChild.LanguageModelEntries.MemoryManInitPou);
													visuChild.LanguageModelEntries.ResetMemManInitPou();
												}

												foreach (GenericFbDescription fbDesc in lstVisuSettingsFbDescs)
												{
													CodeGeneration.LanguageModelUtilities.RemoveLanguageModelOfFbDesc(fbDesc, mo.ProjectHandle);
												}

												if (visuChild.LanguageModelEntries.TheVisuGlobalVarList != Guid.Empty)
												{
													CodeGeneration.LanguageModelUtilities.RemoveLanguageModelOfObject(mo.ProjectHandle, visuChild.LanguageModelEntries.TheVisuGlobalVarList);
													visuChild.LanguageModelEntries.ResetTheVisuGlobalVarList();
												}
												if (visuChild.LanguageModelEntries.GlobalVarList != Guid.Empty)
												{
													CodeGeneration.LanguageModelUtilities.RemoveLanguageModelOfObject(mo.ProjectHandle, visuChild.LanguageModelEntries.GlobalVarList);
													visuChild.LanguageModelEntries.ResetGlobalVarList();
												}
											}
										}
										catch (Exception e)
										{
											Debug.Write(e.Message);
										}
										finally
										{
											if (mo != null && mo.IsToModify)
												SystemInstances.ObjectMgr.SetObject(mo, true, null);
										}
									}
								}
							}

							// Runs when any visualization child was found, even one that matched
							// neither condition above, in which case the name stays empty.
							if (bFoundVisu)
							{
								VisuTaskUpdater vtu = new VisuTaskUpdater(mosApplication.ProjectHandle, mosApplication.ObjectGuid, true);
								vtu.AddVisualManagerIfNeeded(stVisuName);
							}
						}
					}
					catch { }
				}
			}
		}

		#endregion
	}
}
