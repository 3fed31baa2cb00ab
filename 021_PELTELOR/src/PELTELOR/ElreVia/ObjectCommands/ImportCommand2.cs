/*
 * Imports objects from one or more export files into the primary project in three stages.
 * ExecuteBatch asks for the files, and ReadEntries parses every StructuredView element of each
 * file into object-stream entries. A modeless ImportDialog then lets the user pick entries and a
 * target node, while a hand-written message loop keeps the UI responsive. DoImport adds the chosen
 * entries to one fresh object stream, pastes it, routes paste, conflict and skip events to a
 * reporter, and turns the outcome into a NativeXmlImportResult that ReportFinish shows to the
 * user.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using System.Xml;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.OnlineHelp;
using System.Drawing;
using System.IO;
using System.Text;
using PELTELOR.ElreVia.Core.Messages;
namespace PELTELOR.ElreVia.ObjectCommands
{
	// ====================================================================
	/*!	Command for importing with the cathegory of file-menu
	 *
	 * This command makes use of a seemingly unknown feature of
	 * the native importer (CmpStructuredView) by not passing an XML-file
	 * in the IStream but concatenated entries of that kind:
	 * \code
	 * <StructuredView>
	 *   <XXXX GUID="...">
	 *     ...
	 *   </XXXX>
	 * </StructuredView>
	 * \endcode
	 *
	 * This entry can be created by IPSObjectStream.AddEntry().
	 * The implementation of CmpStructuredView does not allow to add
	 * new entries once entries were already read! But by concatenating
	 * the entries one gets the a similar result as a full import, since
	 * additional interaction between the entries win not change much.
	 * In particular there is no additional interaction even between
	 * objects and their policies.
	 *
	 * The main advantage of this approach is the possibility to gather
	 * additional information during the export following the import
	 * like showing the import-dialog 8before) after post-import-checks are finished.
	 */
	[TypeGuid("{10D76368-2418-4935-B52E-4EEA72CEDBE8}")]
    [AssociatedOnlineHelpTopic("elrevia.chm::/Import.htm")]
    [AssociatedOnlineHelpTopic("core.ObjectCommands.Objects.chm::/Import....htm")]
    public class ImportCommand2 : IStandardCommand
	{
		/// <summary>
		/// Set while the import dialog is open, so Enabled turns false and the command cannot be
		/// started again from inside the message loop of ExecuteBatch.
		/// </summary>
		private bool _bDialogOpen = false;	      //!< currently another dialog is open
		/// <summary>
		/// Win32 call that blocks the thread until a new message is in its queue; the dialog loop
		/// uses it so it does not spin while waiting.
		/// </summary>
		[DllImport("user32.dll", SetLastError=true)]
		static extern bool WaitMessage();
		public ImportCommand2() { }

		#region helper functions

		//! \brief show warning/informational messages after import
		//!
		//! \param result		result of the import
		public static void ReportFinish(NativeXmlImportResult result)
		{
			// Only three results produce a popup: errors and skipped objects as warnings, and a
			// changed project as information. Plain Complete shows nothing.
			switch (result)
			{
				case NativeXmlImportResult.CompleteWithErrors:
					SystemInstances.Engine.MessageService.Warning(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ErrorsDuringImport"));
					break;
				case NativeXmlImportResult.CompleteButSomeObjectsWereSkipped:
					SystemInstances.Engine.MessageService.Warning(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NoErrorsDuringImportButSomeObjectsWereSkipped"));
					break;
				case NativeXmlImportResult.CompleteWithRemainingAffectingProjectChanges:
					SystemInstances.Engine.MessageService.Information(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NoErrorsDuringImport"));
					break;
			}
		}

		#endregion

		#region ICommand Members

		public string[] CreateBatchArguments()
		{
			return new string[0];
		}

		public void AddedToUI()
		{
		}

		public void RemovedFromUI()
		{
		}

		#endregion

		#region IStandardCommand Member

		public Guid Category
		{
			get { return ObjectCommandCategory.Guid; }
		}

		public string Name
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ImportName"); }
		}

		public string Description
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ImportDescription"); }
		}

		public string ToolTipText
		{
			get { return Name; }
		}
		public Icon SmallIcon
		{
			get { return null; }
		}

		public Icon LargeIcon
		{
			get { return SmallIcon; }
		}

		public bool Enabled
		{
			// False while no project is primary, and while an import dialog of this instance is
			// open.
			get { return SystemInstances.Engine.Projects.PrimaryProject != null && !_bDialogOpen; }
		}

		public bool IsVisible(bool bContextMenu)
		{
			// The command appears in menus but never in the context menu.
			return !bContextMenu;
		}

		private readonly static string[] BATCH_COMMAND = { "project", "import2" };

		public string[] BatchCommand
		{
			get { return BATCH_COMMAND; }
		}

		public void ExecuteBatch(string[] arguments)
		{
			if (arguments == null)
				throw new ArgumentNullException("arguments");
			// The command takes no arguments and needs the frame window because it shows dialogs;
			// either violation throws for batch callers.
			if (arguments.Length > 0)
				throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);
			if (SystemInstances.Engine.Frame == null)
				throw new BatchInteractiveException(BatchCommand);

			IProject project = SystemInstances.Engine.Projects.PrimaryProject;
			// With no primary project there is nothing to import into, so the command just
			// returns.
			if (project == null)
				return;

			OpenFileDialog ofd = new OpenFileDialog();
			ofd.DefaultExt = "export";
			ofd.Filter = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ImportFilter");
			ofd.Title = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ImportTitle");
			ofd.Multiselect = true;
			// Fixed key for the file dialog's saved state; the state is stored only after the user
			// confirms a selection.
			Guid uiContext = new Guid("{1E6DC251-05B9-4d24-BC25-757F5A12436A}");
			PELTELOR.ElreVia.Controls.Common.FileDialogHelper.RestoreState(ofd, uiContext);
			if (ofd.ShowDialog(SystemInstances.FrameForm) != DialogResult.OK)
				return;
			PELTELOR.ElreVia.Controls.Common.FileDialogHelper.StoreState(ofd, uiContext);
			// Null means reading was aborted, failed (the error was already shown inside
			// ReadEntries), or found no usable project structure; an empty array still opens the
			// dialog.
			IPSObjectStreamEntry[] entries = ReadEntries(project.Handle, ofd.FileNames);
			if (entries == null)
				return;
			ImportDialog dlg = new ImportDialog();
			dlg.Initialize(entries);
			// The dialog is shown modeless, so this method waits for it with its own message loop
			// below instead of using ShowDialog.
			dlg.Show(SystemInstances.FrameForm);
			_bDialogOpen = true;
			DialogResult dialogResult;
			// Each pass blocks in WaitMessage until input arrives, pumps the queue, and raises the
			// idle event so idle-time handlers still run. The loop ends only once DialogResult is
			// OK or Cancel.
			do
			{
				WaitMessage();

				Application.DoEvents();
				Application.RaiseIdle(EventArgs.Empty);

				dialogResult = dlg.DialogResult;
			}
			while (dialogResult != DialogResult.OK && dialogResult != DialogResult.Cancel);
			// The dialog is closed and the flag reset before the result is checked, so the command
			// is enabled again even after a cancel.
			dlg.Close();
			_bDialogOpen = false;
			if (dialogResult != DialogResult.OK)
				return;

			IPSNode targetNode = dlg.SelectedTargetNode;
			IEnumerable<IPSObjectStreamEntry> selectedEntries = dlg.GetSelectedEntries();
			// No reporter is passed, so DoImport uses its default ProgressReporter. Errors are
			// written to the message category and not rethrown, because ThrowExceptions is not
			// set.
			NativeXmlImportResult result = DoImport(
				project.Handle, targetNode, selectedEntries, null,
				ErrorHandling.WriteMessages | ErrorHandling.ReportErrors);
			ReportFinish(result);
		}

		#endregion

		#region PSObjectStreamEntries

		private readonly static Guid GUID_DUMMYSTRUCTUREDVIEW        = new Guid("{7FFAC5A5-01DA-42c4-96F5-5ADE0CF8E158}");
		/// <summary>
		/// Passed to IPSObjectStream.Read for the first attempt on each StructuredView block.
		/// </summary>
		private readonly static Guid GUID_COMPACTXMLARCHIVEREADER
			= new Guid("{6F129F88-6420-403f-B776-7752427BD61F}");
		/// <summary>
		/// Fallback reader, used on a fresh stream when the compact reader throws on the same
		/// buffer.
		/// </summary>
		private readonly static Guid GUID_XMLARCHIVEREADER
			= new Guid("{0062BBB3-1CC2-4e64-B515-CAB76C9F7EBB}");
		private readonly static Guid GUID_COMPACTXMLARCHIVEWRITER
			= new Guid("{47B44770-18B8-4f47-92CC-AD8DD6B5B1B9}");

		/// <summary>
		/// The other overload needs Count for the progress task, so a sequence that is not already
		/// a collection is copied into a list and enumerated only once.
		/// </summary>
		internal static IPSObjectStreamEntry[] ReadEntries(int nProjectHandle, IEnumerable<string> fileNames)
		{
			// IEnumerable contract tells us from the outside, that we only call any function once per instance ... but of course hackers will do ...
			return ReadEntries(nProjectHandle, (fileNames as ICollection<string>) ?? new LList<string>(fileNames));
		}

		/// <summary>
		/// Collects entries from every StructuredView element of every file, in file order and then
		/// document order. The whole call returns null when the project structure lacks the
		/// required interfaces, when the user aborts, or when any file fails; entries from files
		/// read earlier are dropped too. A file without StructuredView elements adds nothing, so
		/// the result can be an empty array.
		/// </summary>
		internal static IPSObjectStreamEntry[] ReadEntries(int nProjectHandle, ICollection<string> fileNames)
		{
			IProjectStructure6 ps = null;
			if (SystemInstances.ObjectMgr is IObjectManager8)
				ps = ((IObjectManager8)SystemInstances.ObjectMgr).GetProjectStructure(nProjectHandle) as IProjectStructure6;
			if (ps == null)
				return null;

			LList<IPSObjectStreamEntry> result = new LList<IPSObjectStreamEntry>();

			// The progress task has one step per file, and the user may abort before each file is
			// read.
			IProgressCallback progressCallback = SystemInstances.Engine.StartLengthyOperation();
			progressCallback.Abortable = true;
			string task = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ImportReadingImportFilesTask");
			string unit = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ImportReadingImportFilesUnit");
			progressCallback.NextTask(task, fileNames.Count, unit);
			try
			{
				foreach (string fileName in fileNames)
				{
					try
					{
						progressCallback.TaskProgress(fileName);
						if (progressCallback.Aborting)
							return null;
						// Each file is read as UTF-8 without byte-order-mark detection, with a 64
						// KB read buffer.
						XmlTextReader textReader = new XmlTextReader(new StreamReader(fileName, Encoding.UTF8, false, 64 * 1024));
						// With no resolver, external resources referenced by the file are not
						// fetched while reading.
						textReader.XmlResolver = null;
						using (XmlReader sr = textReader)
						{
							const int BUFFERSIZE = 64 * 1024;
							// limitiert maximale Speicherverwendung auf 128k pro Datei.
							using (FileStream buffer = LongPathFile.OpenTempFile(Path.GetTempFileName(), BUFFERSIZE))
							{
								while (sr.Read())
								{
									if (sr.NodeType == XmlNodeType.Element
										&& sr.Name == "StructuredView")
									{	
										// provide XML consisting of the inner contens of the StructuredView
										buffer.Position = 0;
										// Position and length are reset so the temporary file
										// holds only the current block; the same file is reused
										// for every StructuredView element in the source file.
										buffer.SetLength(0);
										// Disposing the writer flushes the copied inner XML before
										// the buffer is rewound for reading.
										using (XmlTextWriter xw = new XmlTextWriter(new NonDisposingStreamWrapper(buffer), null))
											XmlHelper.DumpInnerXml(xw, sr);
										// new import/export puts the default values of content into the export,
										// unless one uses the old algorithm. The following code tries both methods ...
										IPSObjectStream os = null;
										try
										{
											// ... first the new XML-format (with default values)
											buffer.Position = 0;
											// Each attempt gets a fresh stream, so the fallback
											// does not read into the stream left by a failed
											// compact read.
											os = ps.CreateObjectStream();
											os.Read(buffer, GUID_COMPACTXMLARCHIVEREADER);
										}
										catch
										{
											// ... second the old XML-format
											buffer.Position = 0;
											os = ps.CreateObjectStream();
											os.Read(buffer, GUID_XMLARCHIVEREADER);
										}
										// All entries read from this block are appended to the
										// shared result list; each block is read through its own
										// stream.
										if (os != null)
											for (int i = 0; i < os.EntryCount; ++i)
												result.Add(os.GetEntry(i));
									}
								}
							}
						}
					}
					catch (SilentOperationCancelledException)
					{
						// A silent cancel ends the whole read without a message.
						return null;
					}
					catch (Exception e)
					{
						// Any other failure, such as a failed fallback read or a missing file, is
						// shown as an error and discards everything read so far.
						SystemInstances.Engine.MessageService.Error(e.Message);
						return null;
					}
				}
			}
			finally
			{
				// Runs on every exit path, including the early returns inside the loop.
				progressCallback.Finish();
			}
			return result.ToArray();
		}

		#endregion

		#region NativeImportCommand Command

		/// <summary>
		/// Pastes the entries as one stream below rootNode, or at project level when rootNode is
		/// null, and classifies the outcome. Checks run in order: a caught exception gives
		/// CompleteWithErrors, any skipped object gives CompleteButSomeObjectsWereSkipped, a
		/// changed last-change time gives CompleteWithRemainingAffectingProjectChanges, else
		/// Complete. For example, a paste that skips one object and then throws returns
		/// CompleteWithErrors.
		/// </summary>
		internal static NativeXmlImportResult DoImport(int projectHandle, IPSNode rootNode, IEnumerable<IPSObjectStreamEntry> entries, INativeImportProgressReporter reporter, ErrorHandling errorHandling)
		{
			if (reporter == null)
				reporter = new ProgressReporter();

			IProjectStructure6 ps = null;
			if (SystemInstances.ObjectMgr is IObjectManager8)
				ps = ((IObjectManager8)SystemInstances.ObjectMgr).GetProjectStructure(projectHandle) as IProjectStructure6;
			if (ps == null)
				return NativeXmlImportResult.Complete;

			// Clearing first leaves only this import's messages in the category.
			SystemInstances.MessageStorage.ClearMessages(ExportImportMessageCategory.Singleton);

			bool bErrors = false;
			bool bObjectsWereSkipped = false;

			// Each handler converts the project-structure event arguments into the reporter's
			// StructuredView types; a missing parent or existing node becomes Guid.Empty.
			EventHandler<PSPasteEventArgs> nodeEvt = delegate(object sender, PSPasteEventArgs e)
			{
				string name = e.Name;
				Guid parentObjectGuid = (e.ParentNode == null) ? Guid.Empty : e.ParentNode.ObjectGuid;
				StructuredViewPasteNodeEventArgs ea = new StructuredViewPasteNodeEventArgs(
					name, parentObjectGuid, e.ObjectGuid, e.Object, e.Properties, e.Exception);
				reporter.HandleProgress(sender, ea);
			};
			EventHandler<PSPasteConflictEventArgs> conflictEvt = delegate(object sender, PSPasteConflictEventArgs e)
			{
				PasteConflict[] eaConflicts = Array.ConvertAll(e.Conflicts, delegate(PSPasteConflict conflict)
					{
						string name = conflict.Name;
						Guid existingObjectGuid = (conflict.ExistingNode == null) ? Guid.Empty : conflict.ExistingNode.ObjectGuid;
						Guid newParentObjectguid = (conflict.NewParentNode == null) ? Guid.Empty : conflict.NewParentNode.ObjectGuid;
						return new PasteConflict(name, existingObjectGuid, newParentObjectguid, conflict.NewObjectGuid, conflict.NewObject, conflict.NewProperties, conflict.InternalData);
					});
				StructuredViewPasteConflictEventArgs ea = new StructuredViewPasteConflictEventArgs(eaConflicts);
				reporter.HandleConflict(sender, ea);
				// The reporter's decisions are copied back, so the paste sees the cancel and each
				// conflict's overwrite choice, matched by index.
				e.Cancel = ea.Cancel;
				for (int i = 0; i < ea.Conflicts.Length; ++i)
					e.SetOverwriteFlag(i, ea.GetOverwriteFlag(i));
			};
			EventHandler<PSPasteSkipEventArgs> skipEvt = delegate(object sender, PSPasteSkipEventArgs e)
			{
				// One non-empty list of skipped names is enough to mark the whole import as having
				// skipped objects.
				if (e.ObjectNames != null && e.ObjectNames.Length > 0) bObjectsWereSkipped = true;
				StructuredViewPasteSkipEventArgs ea = new StructuredViewPasteSkipEventArgs(e.ObjectNames);
				reporter.HandleSkip(sender, ea);
			};

			// Taken before the paste, so a different value afterwards shows the primary project
			// was changed.
			DateTime initialLastChange = SystemInstances.ObjectMgr.GetLastChange(SystemInstances.Engine.Projects.PrimaryProject.Handle);

			IPSObjectStream stream = ps.CreateObjectStream();
			foreach (IPSObjectStreamEntry entry in entries)
				stream.AddEntry(entry);

			string tempFile = Path.GetTempFileName();
			IProgressCallback progressCallback = SystemInstances.Engine.StartLengthyOperation();
			// The task cannot be aborted, so once started the paste runs to its end.
			progressCallback.Abortable = false;
			string task = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ImportImportingTask");
			progressCallback.NextTask(task, 2, string.Empty);
			try
			{
				progressCallback.TaskProgress(string.Empty);
				// An IPSNode2 target pastes below itself; a null target pastes at project level
				// through the project structure.
				if (rootNode is IPSNode2)
					((IPSNode2)rootNode).PasteFromStream(stream, nodeEvt, conflictEvt, skipEvt);
				else if (rootNode == null)
					ps.PasteFromStream(stream, nodeEvt, conflictEvt, skipEvt);
			}
			catch (Exception e)
			{
				// The flags act independently: WriteMessages logs the exception, and
				// ThrowExceptions then rethrows. With ThrowExceptions unset, the failure only sets
				// bErrors.
				if (errorHandling.HasFlag(ErrorHandling.WriteMessages))
					SystemInstances.MessageStorage.AddMessage(ExportImportMessageCategory.Singleton, new ImportErrorMessage(e));
				if (errorHandling.HasFlag(ErrorHandling.ThrowExceptions))
					throw;
				bErrors = true;
			}
			finally
			{
				try { File.Delete(tempFile); }
				catch { }
				progressCallback.Finish();
			}
			if (bErrors)
				return NativeXmlImportResult.CompleteWithErrors;
			if (bObjectsWereSkipped)
				return NativeXmlImportResult.CompleteButSomeObjectsWereSkipped;
			// A paste that left the primary project's last-change time unchanged returns plain
			// Complete.
			if (SystemInstances.ObjectMgr.GetLastChange(SystemInstances.Engine.Projects.PrimaryProject.Handle) != initialLastChange)
				return NativeXmlImportResult.CompleteWithRemainingAffectingProjectChanges;
			return NativeXmlImportResult.Complete;
		}

		/// <summary>
		/// Default reporter when callers pass none. It writes progress, error and skip messages
		/// into the export/import category and asks the user about conflicts.
		/// </summary>
		private class ProgressReporter : INativeImportProgressReporter
		{
			public void HandleProgress(object sender, StructuredViewPasteNodeEventArgs e)
			{
				// Adds one progress message per pasted node, followed by an error message for that
				// node when the event carried an exception.
				SystemInstances.MessageStorage.AddMessage(ExportImportMessageCategory.Singleton, new ImportProgressMessage(e.Name));
				if (e.Exception != null)
					SystemInstances.MessageStorage.AddMessage(ExportImportMessageCategory.Singleton, new ImportErrorMessage(e.Name, e.Exception));
			}

			public void HandleConflict(object sender, StructuredViewPasteConflictEventArgs e)
			{
				string[] objectNames = new string[e.Conflicts.Length];
				for (int i = 0; i < objectNames.Length; ++i)
					objectNames[i] = e.Conflicts[i].Name;
				bool[] overwriteAll;
				// The prompt lists the conflicting names and returns one overwrite choice per name
				// in overwriteAll, read by index on Ok.
				PromptResult dialogResult = SystemInstances.Engine.MessageService.Prompt(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "PromptImportConflict"), objectNames, PromptChoice.OkCancel, PromptResult.Ok, out overwriteAll);
				// Any answer other than Ok sets Cancel and leaves the overwrite flags untouched.
				if (dialogResult == PromptResult.Ok)
					for (int i = 0; i < e.Conflicts.Length; ++i)
						e.SetOverwriteFlag(i, overwriteAll[i]);
				else
					e.Cancel = true;
			}

			public void HandleSkip(object sender, StructuredViewPasteSkipEventArgs e)
			{
				// Adds one skip message per skipped name.
				if (e.ObjectNames.Length > 0)
					foreach (string name in e.ObjectNames)
						SystemInstances.MessageStorage.AddMessage(ExportImportMessageCategory.Singleton, new ImportSkipMessage(name));
			}
		}

		#endregion
	}
}
