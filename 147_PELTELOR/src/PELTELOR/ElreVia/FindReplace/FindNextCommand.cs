using System;
using System.Drawing;
using System.ComponentModel;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.FindReplace
{
	/// <summary>
	/// The class implementing the FindNext command.
	/// </summary>
	[TypeGuid("{ED3F69CC-AF4F-431b-9F41-9EDAD09E4734}")]
	[AssociatedOnlineHelpTopic("core.FindReplace.FindReplace.chm::/Find_Next.htm")]
	public class FindNextCommand : IStandardCommand
	{
		#region IStandardCommand Members

		public string[] CreateBatchArguments()
		{
			return new string[0];
		}

		/// <summary>
		/// Returns the tool tip text for this command.
		/// </summary>
		public string ToolTipText
		{
			get { return Name; }
		}

		/// <summary>
		/// Returns false, if the command should be hididen from pop-up menues.
		/// </summary>
		public bool IsVisible(bool bContextMenu)
		{
			return !bContextMenu;
		}

		/// <summary>
		/// Returns the large icon to the command.
		/// </summary>
		public Icon LargeIcon
		{
			get { return SmallIcon; }
		}

		/// <summary>
		/// Returns the description to the command.
		/// </summary>
		public string Description
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings),"FindNext_Description"); }
		}

		/// <summary>
		/// Returns the name to the command.
		/// </summary>
		public string Name
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings),"FindNext_Name"); }
		}

		/// <summary>
		/// Returns true, if the Frame is availible.
		/// </summary>
		public bool Enabled
		{
			// Disabled until there is non-empty search text.
			get { return SystemInstances.Engine.Frame != null && FindReplace.Singleton.FindWhat != null && FindReplace.Singleton.FindWhat.Length > 0; }
		}

		/// <summary>
		/// Executes the command.
		/// </summary>
		public void ExecuteBatch(string[] arguments)
		{
			if (arguments == null)
				throw new ArgumentNullException("arguments");
			if (arguments.Length > 0)
				throw new BatchTooManyArgumentsException(this.BatchCommand, arguments.Length, 0);
			if (SystemInstances.Engine.Frame == null)
				throw new BatchInteractiveException(this.BatchCommand);

			// The current filter and direction are saved so this command can search the active
			// editor forward without changing the panel's settings.
			ISearchFilter saveFilter = FindReplace.Singleton.Filter;
			bool bSaveSearchUp = FindReplace.Singleton.SearchUp;
			try
            {
				// Restricts the search to the active editor only for this call.
				FindReplace.Singleton.Filter = new ActiveEditorSearchFilter();
				FindReplace.Singleton.SearchUp = false;
				FindReplace.Singleton.FindNext();
			}
			finally
            {
				// A filter that was null before is not restored, so the active-editor filter then
				// stays in place. The direction is always restored, even when FindNext throws.
				if (saveFilter != null)
					FindReplace.Singleton.Filter = saveFilter;
				FindReplace.Singleton.SearchUp = bSaveSearchUp;
			}
		}

		/// <summary>
		/// Called after the command is added to the UI (e.g. popup menu). Can be used
		/// to set the initial chackmark in the UI (see e.g. ViewStatusBarCommand).
		/// </summary>
		public void AddedToUI()
		{
		}

		/// <summary>
		/// Returns the small icon to the command.
		/// </summary>
		public Icon SmallIcon
		{
			get { return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.FindReplace.Resources.FindNextSmall.ico"); }
		}

		/// <summary>
		/// Called after the command is removed from the UI (e.g. popup menu).
		/// </summary>
		public void RemovedFromUI()
		{
		}

		/// <summary>
		/// Returns the command category to this command.
		/// </summary>
		public Guid Category
		{
			get { return FindReplaceCommandCategory.TypeGuid; }
		}

		/// <summary>
		/// Returns the batch command name
		/// </summary>
		public string[] BatchCommand
		{
			get { return BATCH_COMMAND; }
		}
		/// <summary>
		/// Batch name of this command, "edit findnext".
		/// </summary>
		private static string[] BATCH_COMMAND = new string[] { "edit", "findnext" };

		#endregion

	}
}
