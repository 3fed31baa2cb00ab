/*
 * Provides three services: adding an object through a modal dialog, and exporting and importing
 * objects in the native file format. AddObjectService resolves a parent object GUID to a node in
 * the POU view or, failing that, the device view, then shows AddObjectDialog and records the new
 * object's GUID. The export service turns nodes into structured-view nodes, requires them to share
 * one project and hands them to ExportCommand.PerformExport. The import service reads entries,
 * runs them through the caller's filter and passes the remaining ones to ImportCommand2.DoImport,
 * reporting Cancel when none remain. Both file services pass their ErrorHandling setting, Abort by
 * default, to the command.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ObjectCommands;

namespace PELTELOR.ElreVia.ObjectCommands
{
	[TypeGuid("{22C27AE6-4E33-497b-9097-1B46837E4290}")]
	internal class AddObjectService : IAddObjectService2
	{
		/// <summary>
		/// GUID of the object created by the last Invoke. It is reset to Guid.Empty at the start of
		/// each call and stays empty unless the dialog returns OK with a non-empty GUID.
		/// </summary>
		private Guid _objectGuid = Guid.Empty;

		public Guid ObjectGuid
		{
			get { return _objectGuid; }
		}

		/// <summary>
		/// Same view GUIDs as GUID_POU_VIEW and GUID_DEVICE_VIEW in NativeXmlExportService.
		/// </summary>
		private static readonly Guid GUID_SVPOUS = new Guid("{21AF5390-2942-461a-BF89-951AAF6999F1}");
		private static readonly Guid GUID_SVDEVICES = new Guid("{D9B2B2CC-EA99-4c3b-AA42-1E5C49E65B84}");
	

		public DialogResult Invoke(string stDialogTitle, Guid parentObjectGuid, 
			string stDefaultName, ValidObjectTypeDelegate filter, bool bOpenEditor)
		{
			_objectGuid = Guid.Empty;
			IProject project = SystemInstances.Engine.Projects.PrimaryProject;
			// Without a primary project nothing can be added, so the call reports Cancel.
			if (project == null)
				return DialogResult.Cancel;

			ISVNode parentSVNode = null;
			// An empty parent GUID is passed on as a null parent node; a non-empty GUID that is
			// found in neither view cancels.
			if (parentObjectGuid != Guid.Empty)
			{
				IStructuredView sv = SystemInstances.ObjectMgr.GetStructuredView(project.Handle, GUID_SVPOUS);
				parentSVNode = sv.GetNode(parentObjectGuid);
				if (parentSVNode == null)
				{
					sv = SystemInstances.ObjectMgr.GetStructuredView(project.Handle, GUID_SVDEVICES);
					parentSVNode = sv.GetNode(parentObjectGuid);
				}
				if (parentSVNode == null)
					return DialogResult.Cancel;
			}

			return Invoke(stDialogTitle, parentSVNode, stDefaultName, filter, bOpenEditor);
		}


		public DialogResult Invoke(string stDialogTitle, ISVNode parentSVNode, 
			string stDefaultName, ValidObjectTypeDelegate filter, bool bOpenEditor)
		{
			_objectGuid = Guid.Empty;

			AddObjectDialog dialog = new AddObjectDialog();
			dialog.Initialize(stDialogTitle, parentSVNode, stDefaultName, filter);
			DialogResult dlgResult = dialog.ShowDialog(SystemInstances.FrameForm);
			// An OK result with an empty object GUID is still returned as OK, but it leaves
			// ObjectGuid empty and opens no editor.
			if (dlgResult == DialogResult.OK && dialog.ObjectGuid != Guid.Empty)
			{
				_objectGuid = dialog.ObjectGuid;

				if (bOpenEditor)
					ObjectCommandHelper.EditObject(SystemInstances.Engine.Projects.PrimaryProject.Handle, dialog.ObjectGuid);
			}
			return dlgResult;
		}
	}


	/// <summary>
	/// Service for exporting objects in the native ElreVia file format.
	/// </summary>
	[TypeGuid("{44080962-426F-4d1f-951A-FA5ADA0A0550}")]
	public class NativeXmlExportService : INativeXmlExportService2
	{
		internal static readonly Guid GUID_DEVICE_VIEW = new Guid("{D9B2B2CC-EA99-4c3b-AA42-1E5C49E65B84}");
		internal static readonly Guid GUID_POU_VIEW = new Guid("{21AF5390-2942-461a-BF89-951AAF6999F1}");

		private ErrorHandling _errorHandling = ErrorHandling.Abort;


		#region INativeXmlExportService Members

		public void Export (IEnumerable<IPSNode> psNodes, string stDestination, bool bOneFilePerSubtree, 
			Profile profile, string stProfileName, IArchiveReporter archiveReporter)
		{
			LList<ISVNode> nodes = new LList<ISVNode>();

			// Presizes the list when the count is available without enumerating.
			if (psNodes is ICollection)
				nodes.Capacity = (psNodes as ICollection).Count;

			foreach (IPSNode p in psNodes)
			{
				// Each node's view is chosen from the type of its root ancestor, so nodes under a
				// device tree are looked up in the device view.
				IStructuredView sv = GetStructuredView(p);
				// A node missing from the chosen view is skipped.
				ISVNode node = sv.GetNode(p.ObjectGuid);
				if (node != null)
					nodes.Add(node);
			}

			Export (nodes, stDestination, bOneFilePerSubtree, profile, stProfileName, archiveReporter);
		}


		public void Export (IEnumerable<ISVNode> nodeSequence, string stDestination, bool bOneFilePerSubtree, 
			Profile profile, string stProfileName, IArchiveReporter archiveReporter)
		{
			// Convert the enumerable to a sequence for saver access
			ICollection<ISVNode> nodes = nodeSequence as ICollection<ISVNode>;

			// Other sequences are copied into an array so that the project check and the export
			// see the same nodes.
			if (nodes == null)
			{
				if (nodeSequence is List<ISVNode>)	
					nodes = (nodeSequence as List<ISVNode>).ToArray();
				else if (nodeSequence is LList<ISVNode>)	
					nodes = (nodeSequence as LList<ISVNode>).ToArray();
				else
					nodes = new LList<ISVNode>(nodeSequence).ToArray();
			}

			// Ensure all nodes are in the same project
			int? projHandle = null;
			// The first node fixes the project handle, and any later node from another project
			// throws before anything is exported. An empty sequence passes the check and is
			// exported as empty.
			foreach (ISVNode n in nodes)
			{
				if (projHandle == null)
					projHandle = n.ProjectHandle;
				else if (projHandle.Value != n.ProjectHandle)
					throw new InvalidOperationException("All nodes have to be from the same project!");
			}
			
			// Do the export
			ExportCommand.PerformExport(nodes, bOneFilePerSubtree, stDestination, profile, 
				stProfileName, archiveReporter, this.ErrorHandling);
		}


		/// <summary>
		/// Walks to the topmost ancestor. If that root's object type is assignable to
		/// IDeviceObject, the device view is used, otherwise the POU view, both in the node's own
		/// project.
		/// </summary>
		internal static IStructuredView GetStructuredView(IPSNode node)
		{
			IPSNode view = node;
			while (view.ParentNode != null)
				view = view.ParentNode;

			if (typeof(PELTELOR.ElreVia.DeviceObject.IDeviceObject).IsAssignableFrom(view.ObjectType))
				return SystemInstances.ObjectMgr.GetStructuredView(node.ProjectHandle, GUID_DEVICE_VIEW);
			else
				return SystemInstances.ObjectMgr.GetStructuredView(node.ProjectHandle, GUID_POU_VIEW);
		}


		/// <summary>
		/// Determines how errors which may occur during the export are handled by the 
		/// export service.
		/// </summary>
		public ErrorHandling ErrorHandling
		{
			get { return _errorHandling; }
			set { _errorHandling = value; }
		}

		#endregion
	}


	/// <summary>
	/// Service for importing objects from the native ElreVia file format.
	/// </summary>
	[TypeGuid("{C8A8DDDB-A7E9-45e9-8BBF-512970C98725}")]
	public class NativeXmlImportService : INativeXmlImportService2
	{
		/// <summary>
		/// Default error handling passed to ImportCommand2.DoImport.
		/// </summary>
		private ErrorHandling _errorHandling = ErrorHandling.Abort;


		public NativeXmlImportResult Import(IPSNode rootNode, System.Collections.Generic.IEnumerable<string> fileNames,
			EntryFilter filterEntries, INativeImportProgressReporter reporter)
		{
			// Read the objects to import
			IPSObjectStreamEntry[] entries = ImportCommand2.ReadEntries(rootNode.ProjectHandle, fileNames);
			// The filter works on structured-view entries. Entries are narrowed to those
			// implementing ISVObjectStreamEntry, filtered, and narrowed back to
			// IPSObjectStreamEntry, so entries lacking either interface are dropped. filterEntries
			// is invoked directly.
			IPSObjectStreamEntry[] entries2 = ConvertToPSObjectStreamEntries(filterEntries(ConvertToSVObjectStreamEntries(entries)));

			// No objects left to import... better count this as a cancel!
			if (entries2 == null || entries2.Length == 0)
				return NativeXmlImportResult.Cancel;

			return ImportCommand2.DoImport(rootNode.ProjectHandle, rootNode, entries2, reporter, this.ErrorHandling);
		}

        /// <summary>
        /// Returns null for null input, which the caller's null check handles; otherwise only
        /// entries that also implement IPSObjectStreamEntry remain.
        /// </summary>
        private static IPSObjectStreamEntry[] ConvertToPSObjectStreamEntries(ISVObjectStreamEntry[] entries)
        {
            if (entries != null)
            {
                LList<IPSObjectStreamEntry> list = new LList<IPSObjectStreamEntry>();
                foreach (ISVObjectStreamEntry svEntry in entries)
                {
                    if (svEntry is IPSObjectStreamEntry)
                    {
                        list.Add((IPSObjectStreamEntry)svEntry);
                    }
                }

                return list.ToArray();
            }

            return null;
        }

        /// <summary>
        /// Mirror of the conversion above, keeping entries that also implement
        /// ISVObjectStreamEntry.
        /// </summary>
        private static ISVObjectStreamEntry[] ConvertToSVObjectStreamEntries(IPSObjectStreamEntry[] entries)
        {
            if (entries != null)
            {
                LList<ISVObjectStreamEntry> list = new LList<ISVObjectStreamEntry>();
                foreach (IPSObjectStreamEntry psEntry in entries)
                {
                    if (psEntry is ISVObjectStreamEntry)
                    {
                        list.Add((ISVObjectStreamEntry)psEntry);
                    }
                }

                return list.ToArray();
            }

            return null;
        }

		public NativeXmlImportResult Import(ISVNode rootNode, System.Collections.Generic.IEnumerable<string> fileNames,
            EntryFilter filterEntries, INativeImportProgressReporter reporter)
		{
			// Check if we got a PSNode to better support project level import.
			IProjectStructure projView = null;
            // The project structure is available only when the object manager implements
            // IObjectManager8. Otherwise, or when no project-structure node has the root's GUID,
            // the import reports Cancel without reading any file.
            if (SystemInstances.ObjectMgr is IObjectManager8)
                projView = (SystemInstances.ObjectMgr as IObjectManager8).GetProjectStructure(rootNode.ProjectHandle);

			IPSNode psRoot = null;
			if (projView != null) psRoot = projView.FindNode(rootNode.ObjectGuid, true);
			
			if (psRoot != null)
				return Import(psRoot, fileNames, filterEntries, reporter);

			return NativeXmlImportResult.Cancel;
		}


		public NativeXmlImportResult Import(int nProjectHandle, 
			System.Collections.Generic.IEnumerable<string> fileNames, EntryFilter filterEntries, INativeImportProgressReporter reporter)
		{
			// Read the objects to import
			IPSObjectStreamEntry[] entries = ImportCommand2.ReadEntries(nProjectHandle, fileNames);

			IPSObjectStreamEntry[] entries2 = ConvertToPSObjectStreamEntries(filterEntries(ConvertToSVObjectStreamEntries(entries)));

			// No objects left to import... better count this as a cancel!
			if (entries2 == null || entries2.Length == 0)
				return NativeXmlImportResult.Cancel;

			// Passes a null root node, whereas the IPSNode overload passes its root.
			return ImportCommand2.DoImport(nProjectHandle, null, entries2, reporter, this.ErrorHandling);
		}

		public ErrorHandling ErrorHandling
		{
			get { return _errorHandling; }
			set { _errorHandling = value; }
		}
	}
}
