/*
 * Exports selected structured-view nodes into XML-wrapped ".export" archives. The command runs
 * interactively or as the batch command "project export". ExecuteBatch picks the nodes, profile
 * and target (one file, or a folder with one file per subtree) and passes them to PerformExport.
 * PerformExport filters the nodes, adds hidden descendants, and starts a lengthy operation whose
 * callback drives progress and cancellation. ExportToFolder or ExportToFile then groups the nodes
 * and calls DoExport for each target file. Errors are collected as messages in the export/import
 * category and reported or rethrown by HandleErrors according to the ErrorHandling flags.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.FdtIntegration;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.ObjectCommands
{
    #region Documentation : Used in ElreVia help

    [AssociatedOnlineHelpTopic("core.ObjectCommands.Objects.chm::/Export_as_XML....htm")]
    [AssociatedOnlineHelpTopic("elrevia.chm::/Export_as_XML.htm")]

    #endregion Documentation : Used in ElreVia help

    [TypeGuid("{2B5CA59B-BA1D-457d-8F49-0016A3F0E4D7}")]
    public class ExportCommand : IStandardCommand2
    {
		#region IStandardCommand2 Members

		/// <summary>
		/// Supplies the single batch argument "false", so a menu or toolbar invocation opens the
		/// ExportDialog instead of exporting the current selection directly.
		/// </summary>
		public string[] CreateBatchArguments()
	    {
		    return new string[] { "false" };
	    }

	    public string[] CreateBatchArguments(bool bContextMenu)
	    {
		    return new string[] { "false" };
	    }

		public string ToolTipText
	    {
		    get
		    {
			    return Name;
		    }
	    }

	    /// <summary>
	    /// The command is offered in the main UI but hidden in context menus.
	    /// </summary>
	    public bool IsVisible(bool bContextMenu)
	    {
		    return !bContextMenu;
	    }

		public Icon LargeIcon
		{
			get
			{
				return SmallIcon;
			}
		}

	    #endregion

		#region IToolbarDrop005 Members

		public string Description
	    {
		    get
		    {
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ExportDescription");
			}
	    }

	    public string Name
	    {
		    get
		    {
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ExportName");
			}
	    }

	    public bool Enabled
	    {
		    get
		    {
			    // Without a primary project there is nothing to export, and ExecuteBatch relies on
			    // this check before dereferencing PrimaryProject.
			    if (SystemInstances.Engine.Projects.PrimaryProject == null) return false;

			    // When an IFdtIntegration3 instance is registered, any selected node whose feature
			    // check returns exactly "False" disables the command. Any other answer, including
			    // null, leaves it enabled.
			    if(ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IFdtIntegration).FullName))
			    {
				    IFdtIntegration3 iFdtIntegration = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IFdtIntegration).FullName) as IFdtIntegration3;
				    if (iFdtIntegration != null)
				    {
						IProject project = SystemInstances.Engine.Projects.PrimaryProject;
					    foreach(ISVNode svNode in project.SelectedSVNodes)
					    {
						    if (iFdtIntegration.CheckFdtFeatureSupport(FdtFeature.ExportChangesOnly, svNode.ObjectGuid,
						                                               false, null) == bool.FalseString)
							    return false;
					    }
				    }
			    }

			    return true;
		    }
	    }

	    #endregion

		#region IBatchableCommand Members

		private static readonly string[] BATCH_COMMAND = new string[] {"project", "export"};

	    public string[] BatchCommand
	    {
			get
		    {
			    return BATCH_COMMAND;
		    }
	    }

	    /// <summary>
	    /// Expects exactly one argument that parses as a bool. "true" exports the current selection
	    /// with one file per subtree and no dialog. "false" asks for nodes, layout and profile
	    /// through ExportDialog. Every cancelled dialog returns silently.
	    /// </summary>
	    public void ExecuteBatch(string[] arguments)
	    {
			if (arguments == null)
				throw new ArgumentNullException("arguments");
			if (arguments.Length < 1)
				throw new BatchTooFewArgumentsException(BatchCommand, arguments.Length, 1);
			if (arguments.Length > 1)
				throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 1);
			// Each path shows modal dialogs owned by the frame, so a run without a frame is
			// rejected as interactive.
			if (SystemInstances.Engine.Frame == null)
				throw new BatchInteractiveException(BatchCommand);

		    bool bSelected;
			try
			{
				bSelected = bool.Parse(arguments[0]);
			}
			catch
			{
				throw new BatchWrongArgumentTypeException(BatchCommand, 0, "bool");
			}


			ICollection<ISVNode> svNodes;
			bool bOneFilePerSubtree;
			// The active profile is the default. When the object manager implements
			// IObjectManager7, the primary project's own profile replaces it.
			Profile profile = ComponentManager.Singleton.ActiveProfile;
			string stProfileName = ComponentManager.Singleton.ActiveProfileName;
			if (SystemInstances.ObjectMgr is IObjectManager7 && SystemInstances.Engine.Projects.PrimaryProject != null)
				// only get profile manually if object manager is capable of returning profile properly
				// otherwise project might be closed etc.
				((IObjectManager7)SystemInstances.ObjectMgr).GetProfile(SystemInstances.Engine.Projects.PrimaryProject.Handle,
					out profile, out stProfileName);

			if (bSelected)
			{
				IProject proj = SystemInstances.Engine.Projects.PrimaryProject;
				Debug.Assert(proj != null);	// because Enabled == false in case of proj == null
				svNodes = proj.SelectedSVNodes;
				bOneFilePerSubtree = true;
			}
			else
			{
			    using (ExportDialog exportDialog = new ExportDialog())
			    {
				if (exportDialog.ShowDialog(SystemInstances.FrameForm) == DialogResult.OK)
				{
					svNodes = exportDialog.SelectedSVNodes;
					bOneFilePerSubtree = exportDialog.OneFilePerSubtree;
					profile = exportDialog.Profile;
					stProfileName = exportDialog.ProfileName;
				}
				else
					return;
			    }
			}

			// An empty selection, from either path, ends the command before any folder or file
			// dialog is shown.
			if (svNodes.Count == 0)
				return;

			string stDestination;
			if (bOneFilePerSubtree)
			{
				// One file per subtree needs only a target folder; each file name is derived later
				// from its subtree root.
				FolderBrowserDialog dialog = new FolderBrowserDialog();
				dialog.Description = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ExportFolderBrowserDialogDescription");
				dialog.ShowNewFolderButton = true;
				if (dialog.ShowDialog(SystemInstances.FrameForm) == DialogResult.OK)
					stDestination = dialog.SelectedPath;
				else
					return;
			}
			else
			{
				SaveFileDialog dialog = new SaveFileDialog();
				dialog.DefaultExt = "export";
				dialog.Filter = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ExportFilter");
				dialog.Title = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ExportTitle");
				// The suggested file takes the project file's name and directory with the
				// extension swapped, e.g. "C:\p\plant.pro" becomes "plant.export" in "C:\p".
				string stNewFileName = Path.ChangeExtension(SystemInstances.Engine.Projects.PrimaryProject.Path, ".export");
				dialog.FileName = Path.GetFileName(stNewFileName);
				dialog.InitialDirectory = Path.GetDirectoryName(stNewFileName);

				if (dialog.ShowDialog(SystemInstances.FrameForm) == DialogResult.OK)
					stDestination = dialog.FileName;
				else
					return;
			}

			Debug.Assert(SystemInstances.Engine.Projects.PrimaryProject != null);	// because Enabled == false in case of proj == null
			Profile profileActual = null;
			string stProfileNameActual = null;
			// Reads the project's current profile so it can be compared with the one chosen for
			// the export.
			SystemInstances.Engine.Projects.PrimaryProject.GetProfile(ref profileActual, ref stProfileNameActual);
			// When the chosen profile already matches the project's, profile becomes null, which
			// tells the copy step that no profile switch is needed.
			if (Equals(profileActual, profile))
			{
				// Passing null indicates that no profile switching needs to be made
				profile = null;
				stProfileNameActual = null;
			}

			IArchiveReporter archiveReporter = new ArchiveReporter();

		    // Message | Prompt records per-failure messages and shows one summary box, but never
		    // throws to the caller.
		    PerformExport(svNodes, bOneFilePerSubtree, stDestination, profile, stProfileName, archiveReporter, ErrorHandling.Message | ErrorHandling.Prompt);
	    }

		/// <summary>
		/// Shared by the interactive command and internal callers, which choose their own
		/// ErrorHandling flags, e.g. Throw to get the last failure rethrown.
		/// </summary>
		internal static void PerformExport(ICollection<ISVNode> svNodes, bool bOneFilePerSubtree, string stDestination,
										   Profile profile, string stProfileName, IArchiveReporter archiveReporter,
			ErrorHandling errorHandling)
		{
			// Nodes are filtered before the empty check, so a selection the FDT integration
			// rejects entirely returns before a lengthy operation is started.
			svNodes = RemoveDTMs(svNodes);
			// Prevent empty exports
			if (svNodes == null || svNodes.Count == 0)
				return;

			IProgressCallback callback = SystemInstances.Engine.StartLengthyOperation();
			Debug.Assert(callback != null);
			callback.Abortable = true;
			// The task length is the count at this point, before transient nodes are dropped and
			// hidden descendants are added, so progress steps can differ from it.
			callback.NextTask(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ExportTask"), svNodes.Count,
				SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ExportUnit"));
			// Clearing the category first leaves only this run's progress, extension and error
			// messages in storage.
			SystemInstances.MessageStorage.ClearMessages(ExportImportMessageCategory.Singleton);

			svNodes = RemoveTransientNodes(svNodes);
			svNodes = AddHiddenNodes(svNodes);

			try
			{
				if (bOneFilePerSubtree)
					ExportToFolder(svNodes, stDestination, profile, stProfileName, callback, archiveReporter, errorHandling);
				else
					ExportToFile(svNodes, stDestination, profile, stProfileName, callback, archiveReporter, errorHandling);
			}
			finally
			{
				// Finish runs even when HandleErrors rethrows or an unexpected exception escapes,
				// so the lengthy operation always ends.
				if (callback != null)
					callback.Finish();
			}
		}
		
		/// <summary>
		/// With no IFdtIntegration3 available, the input is returned unchanged. Otherwise only
		/// nodes whose ExportChangesOnly check, asked with true, returns exactly "True" are kept.
		/// </summary>
		private static ICollection<ISVNode> RemoveDTMs(ICollection<ISVNode> svNodes)
		{
			if(ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IFdtIntegration).FullName))
			{
				IFdtIntegration3 iFdtIntegration = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IFdtIntegration).FullName) as IFdtIntegration3;
				if (iFdtIntegration != null)
				{
					LList<ISVNode> llistResult = new LList<ISVNode>();
					foreach(ISVNode svNode in svNodes)
					{
						if (iFdtIntegration.CheckFdtFeatureSupport(FdtFeature.ExportChangesOnly, svNode.ObjectGuid, true, null) == bool.TrueString)
							llistResult.Add(svNode);
					}
					return llistResult.ToArray();
				}
			}
			
			return svNodes;
		}

		/// <summary>
		/// Deduplicates by ObjectGuid, with a later node replacing an earlier one that has the same
		/// GUID. For each direct child whose ObjectType implements IHiddenObject, the child and its
		/// whole subtree are added, whether or not the descendants are hidden too.
		/// </summary>
		private static ICollection<ISVNode> AddHiddenNodes(ICollection<ISVNode> svNodes)
		{
			LDictionary<Guid, ISVNode> dict = new LDictionary<Guid, ISVNode>();
			foreach (ISVNode svNode in svNodes)
			{
				dict[svNode.ObjectGuid] = svNode;
				if (svNode.Children != null)
				{
					foreach (ISVNode svChild in svNode.Children)
					{
						if (typeof(IHiddenObject).IsAssignableFrom(svChild.ObjectType))
							CollectAllNodes(svChild, dict);
					}
				}
			}
			return dict.Values;
		}

		/// <summary>
		/// Recursive depth-first walk; the dictionary absorbs nodes reached more than once.
		/// </summary>
		private static void CollectAllNodes(ISVNode svNode, IDictionary<Guid, ISVNode> dict)
		{
			dict[svNode.ObjectGuid] = svNode;
			if (svNode.Children != null)
			{
				foreach (ISVNode svChild in svNode.Children)
				{
					CollectAllNodes(svChild, dict);
				}
			}
		}

		private static ICollection<ISVNode> RemoveTransientNodes(ICollection<ISVNode> svNodes)
		{
			Debug.Assert(svNodes != null);
			LList<ISVNode> outlist = new LList<ISVNode>();
			foreach (ISVNode svNode in svNodes)
			{
				if (!ObjectCommandHelper.IsTransientNode(svNode))
					outlist.Add(svNode);
			}
			return outlist;
		}

		/// <summary>
		/// Holds one output file and the nodes that go into it, in the order ExportToFolder
		/// dequeued them.
		/// </summary>
		private class Subtree
		{
		    private Guid _rootObjectGuid;
			private string _stFileName;
			private LList<ISVNode> _svNodes = new LList<ISVNode>();

			public Subtree(Guid rootObjectGuid, string stFileName)
			{
				_rootObjectGuid = rootObjectGuid;
				_stFileName = stFileName;
			}

			public void AddSVNode(ISVNode svNode)
			{
				_svNodes.Add(svNode);
			}

			public IList<ISVNode> SVNodes
			{
				get
				{
					return _svNodes;
				}
			}

			public string FileName
			{
				get
				{
					return _stFileName;
				}
			}
		}

		/// <summary>
		/// Identifies the archive writer that CopyToStream uses for every structured view in
		/// DoExport.
		/// </summary>
		private static readonly Guid GUID_COMPACTXMLARCHIVEWRITER = new Guid("{47B44770-18B8-4f47-92CC-AD8DD6B5B1B9}");

		/// <summary>
		/// Binds the callback and the target file name to the per-node event handler that
		/// CopyToStream calls.
		/// </summary>
		private class ProgressReporter
		{
			private IProgressCallback _callback;
			private string _stFileName;

			public ProgressReporter(IProgressCallback callback, string stFileName)
			{
				_callback = callback;
				_stFileName = stFileName;
			}

			public void HandleProgress(object sender, StructuredViewCopyNodeEventArgs e)
			{
				_callback.TaskProgress(e.SVNode.Name);
				SystemInstances.MessageStorage.AddMessage(ExportImportMessageCategory.Singleton,
				                                             new ExportProgressMessage(e.SVNode.ProjectHandle, e.SVNode.ObjectGuid, _stFileName));

				// Throwing from inside the copy is what stops the export. The exception unwinds
				// through CopyToStream and DoExport's using block, and the partly written file
				// stays on disk.
				if (_callback.Aborting)
					throw new CancelledByUserException();
			}
		}

		/// <summary>
		/// Assigns each node to the file of its topmost ancestor that is also in the export set,
		/// then exports each file in turn.
		/// </summary>
		private static void ExportToFolder(
			IEnumerable<ISVNode> svNodes, string stFolder,
			Profile profile, string stProfileName,
			IProgressCallback callback, IArchiveReporter archiveReporter,
			ErrorHandling errorHandling)
		{
			Debug.Assert(svNodes != null);
			LDictionary<Guid, Subtree> dictSubtree = new LDictionary<Guid, Subtree>();
			LHashSet<Guid> hashSelectedToplevelNodeGuid = new LHashSet<Guid>();
			LQueue<ISVNode> queue = new LQueue<ISVNode>(svNodes);
			Exception exception = null;

			foreach (ISVNode svNode in svNodes)
				hashSelectedToplevelNodeGuid.Add(svNode.ObjectGuid);

			while (queue.Count > 0)
			{
				ISVNode svNode = queue.Dequeue();
				ISVNode svToplevelNode = svNode;
				// Climbs only through unbroken chains of selected parents. E.g., with A, A/B and C
				// selected, B climbs to A, giving files {A:[A,B]} and {C:[C]}. If B's parent were
				// unselected, B would get its own file.
				while (svToplevelNode.Parent != null && hashSelectedToplevelNodeGuid.Contains(svToplevelNode.Parent.ObjectGuid))
				{
					svToplevelNode = svToplevelNode.Parent;
				}

				Subtree subtree;
				dictSubtree.TryGetValue(svToplevelNode.ObjectGuid, out subtree);
				if (subtree == null)
				{
					// The file name is the root's dotted full name plus ".export", placed in the
					// chosen folder.
					string stFileName = SystemInstances.ObjectMgr.GetDottedFullName(svToplevelNode.ProjectHandle,
						svToplevelNode.ObjectGuid) + ".export";
					stFileName = Path.Combine(stFolder, stFileName);
					subtree = new Subtree(svToplevelNode.ObjectGuid, stFileName);
					dictSubtree[svToplevelNode.ObjectGuid] = subtree;
				}
				Debug.Assert(subtree != null);
				subtree.AddSVNode(svNode);
			}

			foreach (Subtree subtree in dictSubtree.Values)
			{
				try
				{
					DoExport(subtree.SVNodes, subtree.FileName, profile, stProfileName, callback, true, archiveReporter);
				}
				catch (CancelledByUserException ex)
				{
					if ((errorHandling & ErrorHandling.Message) == ErrorHandling.Message)
					{
						// The error message is attached to the subtree's first node, which
						// identifies the failed file.
						ISVNode svNode0 = subtree.SVNodes[0];
						SystemInstances.MessageStorage.AddMessage(ExportImportMessageCategory.Singleton,
							new ExportErrorMessage(svNode0.ProjectHandle, svNode0.ObjectGuid, ex, stProfileName));
					}
					exception = ex;
					break;
				}
				catch (Exception ex)
				{
					if ((errorHandling & ErrorHandling.Message) == ErrorHandling.Message)
					{
						ISVNode svNode0 = subtree.SVNodes[0];
						SystemInstances.MessageStorage.AddMessage(ExportImportMessageCategory.Singleton,
							new ExportErrorMessage(svNode0.ProjectHandle, svNode0.ObjectGuid, ex, stProfileName));
					}
					exception = ex;
				}
			}

			HandleErrors(errorHandling, exception);
		}

		/// <summary>
		/// With Prompt set, shows a warning when any failure was recorded, otherwise an information
		/// box. IMessageService3 also receives a message key, and for warnings the exception. Throw
		/// rethrows only the last recorded exception, after any prompt.
		/// </summary>
		private static void HandleErrors(ErrorHandling errorHandling, Exception exception)
		{
			if ((errorHandling & ErrorHandling.Prompt) == ErrorHandling.Prompt)
			{
				if (exception != null)
				{
					if (SystemInstances.Engine.MessageService is IMessageService3)
						((IMessageService3)SystemInstances.Engine.MessageService).Warning(
							SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ErrorsDuringExport"),
							"ErrorsDuringExport", exception);
					else
						SystemInstances.Engine.MessageService.Warning(
							SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ErrorsDuringExport"));
				}
				else
				{
					if (SystemInstances.Engine.MessageService is IMessageService3)
						((IMessageService3)SystemInstances.Engine.MessageService).Information(
							SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NoErrorsDuringExport"),
							"NoErrorsDuringExport");
					else
						SystemInstances.Engine.MessageService.Information(
							SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NoErrorsDuringExport"));
				}
			}

			if (exception != null && (errorHandling & ErrorHandling.Throw) == ErrorHandling.Throw)
				throw exception;
		}

		/// <summary>
		/// Writes everything to one file. Unselected ancestors that sit between a node and a
		/// selected higher ancestor are added, so the exported hierarchy stays connected.
		/// </summary>
		private static void ExportToFile(
			IEnumerable<ISVNode> svNodes, string stFile,
			Profile profile, string stProfileName,
			IProgressCallback callback, IArchiveReporter archiveReporter,
			ErrorHandling errorHandling)
		{
			Debug.Assert(svNodes != null);

			LHashSet<Guid> hashSVNodes = new LHashSet<Guid>();
			LDictionary<Guid, ISVNode> notVisibleParents = new LDictionary<Guid, ISVNode>();

			foreach (ISVNode svNode in svNodes)
				hashSVNodes.Add(svNode.ObjectGuid);

			foreach (ISVNode root in svNodes)
			{
				ISVNode svNodeActual = root;
				ISVNode svTopMostVisibleParent = null;

				if (svNodeActual.Parent != null)
				{
					// Walks to the root. The last selected node met on the way is the topmost
					// selected ancestor.
					while (svNodeActual.Parent != null)
					{
						svNodeActual = svNodeActual.Parent;

						if (hashSVNodes.Contains(svNodeActual.ObjectGuid))
							svTopMostVisibleParent = svNodeActual;
					}

					if (svTopMostVisibleParent != null)
					{
						svNodeActual = root;
						// The second walk stops just below that ancestor. E.g., with A and A/X/Y/B
						// selected but not X or Y, it adds Y and X.
						while (svNodeActual.Parent != svTopMostVisibleParent)
						{
							svNodeActual = svNodeActual.Parent;

							if (!hashSVNodes.Contains(svNodeActual.ObjectGuid))
								notVisibleParents[svNodeActual.ObjectGuid] = svNodeActual;
						}
					}
				}
			}

			foreach (ISVNode svRequirementRoot in notVisibleParents.Values)
			{
				// Each added intermediate node is announced as an extension message built from its
				// meta-object stub.
				IMetaObjectStub stubRoot = SystemInstances.ObjectMgr.GetMetaObjectStub(svRequirementRoot.ProjectHandle, svRequirementRoot.ObjectGuid);
				Debug.Assert(stubRoot != null);

				SystemInstances.MessageStorage.AddMessage(ExportImportMessageCategory.Singleton, new ExportExtensionMessage(stubRoot));
			}

			LList<ISVNode> svRealNodes = new LList<ISVNode>();
			svRealNodes.AddRange(svNodes);
			svRealNodes.AddRange(notVisibleParents.Values);

			Exception exception = null;
			try
			{
				DoExport(svRealNodes, stFile, profile, stProfileName, callback, false, archiveReporter);
			}
			catch (Exception ex)
			{
				if ((errorHandling & ErrorHandling.Message) == ErrorHandling.Message)
				{
					SystemInstances.MessageStorage.AddMessage(ExportImportMessageCategory.Singleton,
						new ExportErrorMessage(-1, Guid.Empty, ex, stProfileName));
				}
				exception = ex;
			}

			HandleErrors(errorHandling, exception);
		}

		/// <summary>
		/// Asks before overwriting an existing file. In folder mode,
		/// bAllowCancellationIfFileAlreadyExisting allows Cancel; in single-file mode only OK is
		/// offered. Ok continues, and File.Create below truncates the file. Cancel or any unknown
		/// result throws CancelledByUserException.
		/// </summary>
		private static void DoExport(IList<ISVNode> svNodes, string stFileName, Profile profile, string stProfileName, IProgressCallback callback,
			bool bAllowCancellationIfFileAlreadyExisting, IArchiveReporter archiveReporter)
		{
			if (File.Exists(stFileName))
			{
				PromptChoice pc = bAllowCancellationIfFileAlreadyExisting ? PromptChoice.OkCancel : PromptChoice.OkOnly;
				PromptResult result;
				if (SystemInstances.Engine.MessageService is IMessageService3)
					result = ((IMessageService3) SystemInstances.Engine.MessageService).Prompt(string.Format(Strings.ExportFileAlreadyExisting, stFileName), pc, PromptResult.Ok,
					                                                                           "ExportFileAlreadyExisting",
					                                                                           stFileName);
				else
					result = SystemInstances.Engine.MessageService.Prompt(string.Format(Strings.ExportFileAlreadyExisting, stFileName), pc, PromptResult.Ok);
				switch (result)
				{
					case PromptResult.Ok:
						break;

					case PromptResult.Yes:
						File.Copy(stFileName, stFileName, false);
						return;

					case PromptResult.Cancel:
					default:
						throw new CancelledByUserException();
				}
			}

			Debug.Assert(svNodes != null);
			// An empty list returns after the overwrite prompt but before the file is created.
			if (svNodes.Count == 0)
				return;

			LList<ISVNode> llist = new LList<ISVNode>(svNodes);
			LDictionary<Guid, ISVNode[]> dictStructuredViews = new LDictionary<Guid, ISVNode[]>();
			// Partitions the nodes by StructuredView reference, keeping their order within each
			// view. The inner loop decrements i after RemoveAt so the next element is not skipped.
			// Views not implementing IStructuredView2 are dropped; two view instances with the
			// same StructuredViewGuid share one key, and the later one replaces the earlier.
			while (llist.Count > 0)
			{
				IStructuredView svStructured = llist[0].StructuredView;
				LList<ISVNode> svNodesInStructuredView = new LList<ISVNode>();
				for (int i = 0; i < llist.Count; i++)
				{
					if (llist[i].StructuredView == svStructured)
					{
						svNodesInStructuredView.Add(llist[i]);
						llist.RemoveAt(i);
						i--;
					}
				}
				if (svStructured is IStructuredView2)
					dictStructuredViews[svStructured.StructuredViewGuid] = svNodesInStructuredView.ToArray();
			}

			using (Stream stream = File.Create(stFileName))
			{
				ProgressReporter handler = new ProgressReporter(callback, stFileName);

				// The file is a UTF-8 wrapper: an ExportFile root containing one StructuredView
				// element per view, tagged with its GUID in braced "B" format, with each view's
				// archive written directly into the stream between the tags.
				byte[] arBytes = Encoding.UTF8.GetBytes("<ExportFile>" + Environment.NewLine);
				stream.Write(arBytes, 0, arBytes.Length);

				foreach (Guid guidStructuredView in dictStructuredViews.Keys)
				{
					ISVNode[] svNodesToCopy = dictStructuredViews[guidStructuredView];
					IStructuredView2 svStructured = svNodesToCopy[0].StructuredView as IStructuredView2;

					if (svStructured != null)
					{
						arBytes = Encoding.UTF8.GetBytes(String.Format("  <StructuredView Guid=\"{0}\">" + Environment.NewLine, guidStructuredView.ToString("B")));
						stream.Write(arBytes, 0, arBytes.Length);

						// IStructuredView4 also receives the profile and the archive reporter.
						// Older views copy without a profile switch or reporter.
						if (svStructured is IStructuredView4)
						{
							((IStructuredView4) svStructured).CopyToStream(svNodesToCopy, stream,
								GUID_COMPACTXMLARCHIVEWRITER,
								profile, stProfileName,
								false, handler.HandleProgress, archiveReporter);
						}
						else
						{
							svStructured.CopyToStream(svNodesToCopy, stream,
								GUID_COMPACTXMLARCHIVEWRITER,
								false, handler.HandleProgress);
						}

						arBytes = Encoding.UTF8.GetBytes("  </StructuredView>" + Environment.NewLine);
						stream.Write(arBytes, 0, arBytes.Length);
					}
				}

				arBytes = Encoding.UTF8.GetBytes("</ExportFile>" + Environment.NewLine);
				stream.Write(arBytes, 0, arBytes.Length);
			}
		}

		#endregion

		#region ISVNodeCommand Members

		public void AddedToUI()
	    {
	    }

	    public Icon SmallIcon
	    {
		    get
		    {
				return null;
		    }
	    }

	    public void RemovedFromUI()
	    {
	    }

	    public Guid Category
	    {
		    get
		    {
			    return ObjectCommandCategory.Guid;
		    }
	    }

	    #endregion

    }
}
