using System;
using System.Diagnostics;
using System.Drawing;
using System.ComponentModel;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.FindReplace
{
	/// <summary>
	/// The class implementing the FindNextSelected command.
	/// </summary>
	[TypeGuid("{FEE78DA4-BCD3-47db-885D-286AF5C6DAB7}")]
	[AssociatedOnlineHelpTopic("core.FindReplace.FindReplace.chm::/Find_Next_Selected.htm")]
	public class FindNextSelectedCommand : IStandardCommand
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
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings),"FindNextSelected_Description"); }
		}

		/// <summary>
		/// Returns the name to the command.
		/// </summary>
		public string Name
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings),"FindNextSelected_Name"); }
		}

		/// <summary>
		/// Returns true, if the Frame is availible.
		/// </summary>
		public bool Enabled
		{
			// Needs an editor in front, since the search text comes from its selection.
			get { return SystemInstances.Engine.Frame != null && SystemInstances.Engine.Frame.EditorViewInFront != null; }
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

			// With no editor in front the command does nothing.
			if (SystemInstances.Engine.Frame.EditorViewInFront != null)
            {
				IMetaObject projObj = SystemInstances.ObjectMgr.GetObjectToRead(SystemInstances.Engine.Frame.EditorViewInFront.Editor.ProjectHandle, SystemInstances.Engine.Frame.EditorViewInFront.Editor.ObjectGuid);
				Debug.Assert(projObj != null);
				long offset;
				int length;
				// The selection's offset and length are passed by reference to GetContentString,
				// which may change them.
				SystemInstances.Engine.Frame.EditorViewInFront.GetSelection(out offset, out length);
				string selectedBlock = projObj.Object.GetContentString(ref offset, ref length, true);
				// An empty selection, or no content, leaves everything unchanged.
				if (selectedBlock != null && selectedBlock.Length > 0)
                {
					// Filter and direction are saved and restored, so only this call searches the
					// active editor forward.
					ISearchFilter saveFilter = FindReplace.Singleton.Filter;
					bool bSaveSearchUp = FindReplace.Singleton.SearchUp;
					try
                    {
						FindReplace.Singleton.Filter = new ActiveEditorSearchFilter();
						FindReplace.Singleton.SearchUp = false;
						// Unlike filter and direction, the search text is not restored; the
						// selected text stays the current search text afterwards.
						FindReplace.Singleton.FindWhat = selectedBlock;
						FindReplace.Singleton.FindNext();
					}
					finally
                    {
						// A filter that was null before is not restored, so the active-editor
						// filter then stays in place.
						if (saveFilter != null)
							FindReplace.Singleton.Filter = saveFilter;
						FindReplace.Singleton.SearchUp = bSaveSearchUp;
					}
				}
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
			// This command has no icon, so LargeIcon is null as well.
			get { return null; }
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
		/// Batch name of this command, "edit findnextselected".
		/// </summary>
		private static string[] BATCH_COMMAND = new string[] { "edit", "findnextselected" };

		#endregion
	}
}
