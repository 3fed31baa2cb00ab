/*
 * Imports one or more exported dump files into the primary project through a file dialog, as an
 * interactive batch command. Each chosen file is scanned for StructuredView elements, and each
 * such element is resolved to a target structured view. The element's inner XML is copied to a
 * temporary file and pasted into that view, first with the compact archive reader and, if that
 * throws, with the plain XML archive reader. A per-file ProgressReporter takes the paste
 * callbacks: it logs progress, errors and skipped objects to the export/import message category
 * and prompts the user on conflicts. After all files are done, at most one summary message is
 * shown.
 */
#region Using directives

using System;
using System.Text;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Diagnostics;
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Common;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;

#endregion

namespace PELTELOR.ElreVia.ObjectCommands
{
	/// <summary>
	/// Command to import object dumpfiles
	/// </summary>
	[AssociatedOnlineHelpTopic("elrevia.chm::/Import.htm")]
	[AssociatedOnlineHelpTopic("core.ObjectCommands.Objects.chm::/Import....htm")]
	[TypeGuid("{97F08523-FF6E-4c15-A0C3-C0084FC5FE55}")]
	public class ImportCommand : IStandardCommand2, IHasContextlessName
	{
		#region IStandardCommand2 Members

		/// <summary>
		/// The argument "false" makes ExecuteBatch take each element's target view from its Guid
		/// attribute rather than from the current selection.
		/// </summary>
		public string[] CreateBatchArguments()
		{
			return new string[] { "false" };
		}

		/// <summary>
		/// bContextMenu becomes the single argument that ExecuteBatch parses as bWithSelection, so
		/// an import started from a context menu pastes into the selected node.
		/// </summary>
		public string[] CreateBatchArguments(bool bContextMenu)
		{
			return new string[] { bContextMenu.ToString() };
		}

		public string ToolTipText
		{
			get
			{
				return Name;
			}
		}

		/// <summary>
		/// The command is always shown in the main menu; in a context menu, the decision is left to
		/// ObjectCommandHelper.
		/// </summary>
		public bool IsVisible(bool bContextMenu)
		{
			if (!bContextMenu)
				return true;
			return ObjectCommandHelper.IsVisibleInContextMenu(false, false);
		}

		#endregion

		#region IStandardCommand Members

		public Icon LargeIcon
		{
			get
			{
				return SmallIcon;
			}
		}

		public string Description
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings),"ImportDescription");
			}
		}

		public string Name
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings),"ImportName");
			}
		}

		/// <summary>
		/// ExecuteBatch dereferences PrimaryProject without a null check, so it relies on the
		/// command being disabled when no project is open.
		/// </summary>
		public bool Enabled
		{
			get
			{
				return SystemInstances.Engine.Projects.PrimaryProject != null;
			}
		}

		public void ExecuteBatch(string[] arguments)
		{
			// Exactly one argument is accepted, and a null Frame means there is no UI to host the
			// dialog.
			if (arguments == null) throw new ArgumentNullException("arguments");
			if (arguments.Length < 1) throw new BatchTooFewArgumentsException(BatchCommand, arguments.Length, 1);
			if (arguments.Length > 1) throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 1);
			if (SystemInstances.Engine.Frame == null)
				throw new BatchInteractiveException(BatchCommand);
			bool bWithSelection;
			try
			{
				// Any parse failure, including text other than true or false, is reported as a
				// wrong-type error for argument 0.
				bWithSelection = bool.Parse(arguments[0]);
			}
			catch
			{
				throw new BatchWrongArgumentTypeException(BatchCommand, 0, "bool");
			}

			OpenFileDialog oOpenFileDialog = new OpenFileDialog();
			oOpenFileDialog.DefaultExt = "export";
			oOpenFileDialog.Filter = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings),"ImportFilter");
			oOpenFileDialog.Title = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings),"ImportTitle");
			oOpenFileDialog.Multiselect = true;
			// This fixed key stores the dialog's state between imports; the state is saved only
			// when the user confirms with OK.
			Guid dialogStateGuid = new Guid("{1E6DC251-05B9-4d24-BC25-757F5A12436A}") ;
			FileDialogHelper.RestoreState(oOpenFileDialog, dialogStateGuid) ;
			if (oOpenFileDialog.ShowDialog(SystemInstances.FrameForm) != DialogResult.OK) return ;
			FileDialogHelper.StoreState(oOpenFileDialog, dialogStateGuid) ;

			// Earlier messages are cleared so the category lists only the results of this run.
			SystemInstances.MessageStorage.ClearMessages(ExportImportMessageCategory.Singleton);

			// bDoneSomething is set only when importing a whole file throws, and it selects the
			// error summary.
			bool bDoneSomething = false;
			bool bSomethingWasSkipped = false;
			// This snapshot is compared after the loop; success is reported only if the project's
			// last-change time moved.
			DateTime dtLastChange = SystemInstances.ObjectMgr.GetLastChange(SystemInstances.Engine.Projects.PrimaryProject.Handle);

			foreach (string s in oOpenFileDialog.FileNames)
			{
				try
				{
					ProgressReporter oProgressReporter = new ProgressReporter(s);
					XmlTextReader textReader = new XmlTextReader(new StreamReader(s));
					// A null resolver keeps the reader from fetching external DTDs or entities
					// while it reads the dump.
					textReader.XmlResolver = null;
					using (XmlReader reader = textReader)
					{
						while (reader.Read()) 
						{
							if (reader.NodeType != XmlNodeType.Element) continue;
							if (reader.Name != "StructuredView") continue;
							IStructuredView2 oStructuredView;
							ISVNode oSelectedNode = null;
							// With no selected nodes the target comes from the element's Guid.
							// With one selected node, that node's view is used. With several, an
							// error is shown and the whole command returns, leaving the remaining
							// files unread and giving no summary.
							if (bWithSelection)
							{
								ISVNode[] aoSelectedNodes = SystemInstances.Engine.Projects.PrimaryProject.SelectedSVNodes;
								Debug.Assert(aoSelectedNodes != null);
								switch (aoSelectedNodes.Length)
								{
									case 0:
										oSelectedNode = null;
										oStructuredView = GetStructuredViewFromElement(reader);
										break;
									case 1:
										oSelectedNode = aoSelectedNodes[0];
										oStructuredView = oSelectedNode.StructuredView as IStructuredView2;
										break;
									default:
										SystemInstances.Engine.MessageService.Error(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings),"SelectImportTarget"));
										return;
								}
								// An element whose view can't be resolved is skipped, and the loop
								// moves on to the next StructuredView element.
								if (oStructuredView == null)
									continue;
							}
							else
							{
								oSelectedNode = null;
								oStructuredView = GetStructuredViewFromElement(reader);
								if (oStructuredView == null)
									continue;
							}
							// The XML goes to a temporary file because the paste may be attempted
							// twice, and each attempt needs a fresh stream from the start.
							string stTempFile = Path.GetTempFileName();
							try
							{
								using (XmlTextWriter writer = new XmlTextWriter(stTempFile, null))
								{
									XmlHelper.DumpInnerXml(writer, reader);
								}
							}
							catch
							{
								// The finally block below isn't reached yet, so the temporary file
								// is deleted here before the exception is rethrown.
								File.Delete(stTempFile);
								throw;
							}
							try
							{
								using (FileStream stream = File.OpenRead(stTempFile)) 
								{
									oStructuredView.PasteFromStream(oSelectedNode, stream, GUID_COMPACTXMLARCHIVEREADER, 
										new StructuredViewPasteNodeEventHandler(oProgressReporter.HandleProgress), 
										new StructuredViewPasteConflictEventHandler(oProgressReporter.HandleConflict), 
										new StructuredViewPasteSkipEventHandler(oProgressReporter.HandleSkip));
								}
							}
							catch
							{
								// This fallback runs when the compact reader throws. If it fails
								// too, the exception reaches the per-file catch. Messages logged
								// during the first attempt stay in the category.
								using (FileStream stream = File.OpenRead(stTempFile)) 
								{
									oStructuredView.PasteFromStream(oSelectedNode, stream, GUID_XMLARCHIVEREADER, 
										new StructuredViewPasteNodeEventHandler(oProgressReporter.HandleProgress), 
										new StructuredViewPasteConflictEventHandler(oProgressReporter.HandleConflict), 
										new StructuredViewPasteSkipEventHandler(oProgressReporter.HandleSkip));
								}
							}
							finally
							{
								if (stTempFile != null)
									File.Delete(stTempFile);
							}
						}
						// The skip flag accumulates across all files, so any one file with skips
						// changes the final summary.
						bSomethingWasSkipped |= oProgressReporter.ObjectsWereSkipped;
					}
				}
				catch (Exception ex)
				{
					// An exception while opening, reading or pasting a file is logged against that
					// file name, and the loop goes on with the next file.
					SystemInstances.MessageStorage.AddMessage(ExportImportMessageCategory.Singleton, new ImportErrorMessage(s, ex));
					bDoneSomething = true;
				}
			}

			// The summary is chosen in this order: errors, then skips, then a success note only if
			// the project actually changed. If none of these hold, no message is shown.
			if (bDoneSomething)
				SystemInstances.Engine.MessageService.Warning(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ErrorsDuringImport"));
			else if (bSomethingWasSkipped)
				SystemInstances.Engine.MessageService.Warning(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings),"NoErrorsDuringImportButSomeObjectsWereSkipped"));
			else if (SystemInstances.ObjectMgr.GetLastChange(SystemInstances.Engine.Projects.PrimaryProject.Handle) != dtLastChange)
				SystemInstances.Engine.MessageService.Information(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings),"NoErrorsDuringImport"));
		}

		public void AddedToUI()
		{ }

		public Icon SmallIcon
		{
			get
			{
				// A null small icon also makes LargeIcon null.
				return null;
			}
		}

		public void RemovedFromUI()
		{ }

		public Guid Category
		{
			get
			{
				return ObjectCommandCategory.Guid;
			}
		}

		public string[] BatchCommand
		{
			get
			{
				return BATCH_COMMAND;
			}
		}

		#endregion

		/// <summary>
		/// This is the batch path "project import", which is also used in the batch argument
		/// exceptions.
		/// </summary>
		private static readonly string[] BATCH_COMMAND = new string[] { "project", "import" };
		private static readonly Guid GUID_XMLARCHIVEREADER = new Guid("{0062BBB3-1CC2-4e64-B515-CAB76C9F7EBB}");
		private static readonly Guid GUID_COMPACTXMLARCHIVEREADER = new Guid("{6F129F88-6420-403f-B776-7752427BD61F}");
		/// <summary>
		/// One instance is created per file. It supplies the file name for progress messages and
		/// records whether any skip event named objects.
		/// </summary>
		private class ProgressReporter
		{
			public ProgressReporter(string stFileName)
			{
				_stFileName = stFileName;
			}

			public bool ObjectsWereSkipped
			{
				get
				{
					return _bObjectsWereSkipped;
				}
			}

			public void HandleProgress(Object sender, StructuredViewPasteNodeEventArgs e)
			{
				SystemInstances.MessageStorage.AddMessage(ExportImportMessageCategory.Singleton, new ImportProgressMessage(e.Name, _stFileName));
				if (e.Exception != null)
					SystemInstances.MessageStorage.AddMessage(ExportImportMessageCategory.Singleton, new ImportErrorMessage(e.Name, e.Exception));
			}

			/// <summary>
			/// All conflict names are shown in a single Yes/No/All prompt. Cancel stops the paste;
			/// otherwise each conflict's overwrite flag is taken by index from aDoOverwrite.
			/// </summary>
			public void HandleConflict(Object sender, StructuredViewPasteConflictEventArgs e)
			{
				string[] aNames = new string[e.Conflicts.Length];
				for (int i = 0; i < aNames.Length; i++)
					aNames[i] = e.Conflicts[i].Name;
				bool[] aDoOverwrite;
				PromptResult oResult = SystemInstances.Engine.MessageService.Prompt(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "PromptImportConflict"), (object[])aNames, PromptChoice.YesNoAll, PromptResult.Yes, out aDoOverwrite);
				if (oResult == PromptResult.Cancel)
					e.Cancel = true;
				else
				{
					for (int i = 0; i < e.Conflicts.Length; i++)
						e.SetOverwriteFlag(i, aDoOverwrite[i]);
				}
			}

			public void HandleSkip(Object sender, StructuredViewPasteSkipEventArgs e)
			{
				// An empty skip event neither sets the flag nor logs anything.
				if (e.ObjectNames.Length > 0)
				{
					_bObjectsWereSkipped = true;
					foreach (string name in e.ObjectNames)
						SystemInstances.MessageStorage.AddMessage(ExportImportMessageCategory.Singleton, new ImportSkipMessage(name));
				}
			}

			private string _stFileName;
			private bool _bObjectsWereSkipped;
		}

		/// <summary>
		/// Returns null when the Guid attribute is missing or malformed, since the Guid constructor
		/// throws, or when the view isn't an IStructuredView2; the caller then skips the element.
		/// </summary>
		private static IStructuredView2 GetStructuredViewFromElement(XmlReader reader)
		{
			string stGuid = reader.GetAttribute("Guid");
			try
			{
				Guid guid = new Guid(stGuid);
				return SystemInstances.ObjectMgr.GetStructuredView(SystemInstances.Engine.Projects.PrimaryProject.Handle, guid) as IStructuredView2;
			}
			catch
			{
				return null;
			}
		}

		#region IHasContextlessName Members

		public string ContextlessName
		{
			get 
			{ 
				// The contextless name is the localized name with an obsolete marker appended.
				return Name + " [Obsolete]";
			}
		}

		#endregion
	}
}
