using System;
using System.Drawing;
using System.Resources;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.TextList
{
	#region GeneralImportExportTextListCommand

	/// <summary>
	/// Command that opens a dialog to import or export text lists through the active text list
	/// editor.
	/// </summary>
	[AssociatedOnlineHelpTopicAttribute("core.Textlist.Textlistcommands.chm::/export_import_textlists.htm")]
	[TypeGuid("{D75434A7-7D1A-4add-8F10-7CFF82D18CF6}")]
	public class GeneralImportExportTextListCommand : IStandardCommand
	{
		#region Command interface

		public string[] CreateBatchArguments()
		{
			return new string[0];
		}

		/// <summary>
		/// see <see cref="ISimpleCommand.ToolTipText"/>
		/// </summary>
		public string ToolTipText 
		{ 
			get 
			{ 
				return this.Name; 
			} 
		}

		/// <summary>
		/// see <see cref="ISimpleCommand.IsVisible"/>
		/// </summary>
		public bool IsVisible(bool bContextMenu)
		{
			return TextListCommandHelper.TextListEditorActive;
		}

		#endregion


		#region IStandardCommand

		public System.Drawing.Icon LargeIcon
		{
			get { return this.SmallIcon; }
		}

		public string Description
		{
			get { return Strings.TextListImportExport_Description; }
		}

		public string Name
		{
			get { return Strings.TextListImportExport_Name; }
		}

		/// <summary>
		/// Determines whether the command can be executed or not.
		/// </summary>
		public bool Enabled
		{
			// Unlike the other text list commands, this only requires a primary project.
			// ExecuteBatch still does nothing when no text list editor is active.
			get { return SystemInstances.Engine.Projects.PrimaryProject != null; }
		}

		/// <summary>
		/// Execute the command in the batch mode with the arguments passed
		/// </summary>
		/// <param name="arguments">List of arguments without command syntax</param>
		public void ExecuteBatch(params string[] arguments)
		{
			if (arguments == null)
				throw new ArgumentNullException("arguments");
			// The batch form takes no arguments, and any count above zero is rejected.
			if (arguments.Length > 0)
				throw new BatchTooManyArgumentsException(this.BatchCommand, arguments.Length, 0);

			TextListEditor textlisteditor = TextListCommandHelper.CurrentTextListEditor;
			if (textlisteditor != null)
			{
				// A modal dialog is shown even when the command is run as a batch command.
				using (ImportExportDialog dialog = new ImportExportDialog())
				{
					if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
					{
						textlisteditor.ImportExportFromFile(dialog.ImportFileName, dialog.ExportFileName, dialog.ImportExportType);
					}
					// The dialog's type and file names are stored as the last-used values whether the
					// user confirmed or cancelled.
					OptionHelper.LastTextListImportExportType = (uint)dialog.ImportExportType;
					OptionHelper.LastTextListImportFileName = dialog.ImportFileName;
					OptionHelper.LastTextListExportFileName = dialog.ExportFileName;
				}
			}
		}

		public void AddedToUI()
		{}

		/// <summary>
		/// Called to retrieve the icon to display on the button.
		/// </summary>
		public System.Drawing.Icon SmallIcon
		{
			get
			{
				return ResourceHelper.LoadIcon(GetType(), "PELTELOR.ElreVia.TextList.Resources.ImportSmall.ico");
			}
		}

		public void RemovedFromUI()
		{}

		public Guid Category
		{
			get { return TextListCommandCategory.Guid; }
		}

		#endregion IStandardCommand


		#region IBatchCommand
		/// <summary>
		/// Batch syntax is "textlist import_export".
		/// </summary>
		static readonly string[] BATCH_COMMAND = new string[] {"textlist", "import_export"};

		/// <summary>
		/// Command to be intepreted by batch interpreter for execution
		/// </summary>
		public string[] BatchCommand
		{
			get { return BATCH_COMMAND; }
		}

		#endregion IBatchCommand
	}

	#endregion

}
