using System;
using System.Diagnostics;
using System.Drawing;
using System.ComponentModel;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.FindReplace
{
	/// <summary>
	/// The class implementing the FindReplaceCommand command.
	/// </summary>
	[TypeGuid("{6E684418-BFB4-4ff0-AB89-385AA724BB03}")]
	[AssociatedOnlineHelpTopic("core.FindReplace.FindReplace.chm::/find_command.htm")]
	public class FindCommand : IStandardCommand
	{
		#region IStandardCommand Members

		/// <summary>
		/// This command takes no batch arguments.
		/// </summary>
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
			// Shown in normal menus but never in context menus.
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
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings),"FindView_Description"); }
		}

		/// <summary>
		/// Returns the name to the command.
		/// </summary>
		public string Name
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings),"FindView_Caption"); }
		}

		/// <summary>
		/// Returns true, if the Frame is availible.
		/// </summary>
		public bool Enabled
		{
			get { return SystemInstances.Engine.Frame != null; }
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
			// Only runs with an interactive frame; batch runs without one are rejected.
			if (SystemInstances.Engine.Frame == null)
				throw new BatchInteractiveException(this.BatchCommand);

			// Close all replace views
			IView[] views = SystemInstances.Engine.Frame.GetViews(ReplaceViewFactory.TypeGuid);
			Debug.Assert(views != null);

			// Find string to initialize find view with
			string stFindWhat = null;
			Rectangle rect = Rectangle.Empty;

			foreach (IView view in views)
			{
				// Only a replace panel that is not hidden passes its search text on. If several
				// qualify, the last one wins. Without IFrame9 the text is never carried over.
				if (view is ReplaceView && SystemInstances.Engine.Frame is IFrame9
					&& ((IFrame9)SystemInstances.Engine.Frame).GetVisibility(view) != ViewVisibility.Hidden)
				{
					stFindWhat = ((ReplaceView)view).FindWhat;
				}
				if (view is ReplaceView && SystemInstances.Engine.Frame is IFrame11)
				{
					// The floating position is kept only when the frame supports IFrame11;
					// otherwise rect stays Empty.
					rect = ((IFrame11)SystemInstances.Engine.Frame).GetFloatingRectangle(view, true);
				}
				// The view is closed only after its text and position were read.
				SystemInstances.Engine.Frame.CloseView(view);
			}

			FindView findView = SystemInstances.Engine.Frame.OpenView(FindViewFactory.TypeGuid, null) as FindView;
			// The assert is active only in debug builds; the next call relies on OpenView
			// returning a FindView.
			Debug.Assert(findView != null);
			findView.UpdateSettings(stFindWhat, rect);
			SystemInstances.Engine.Frame.ActiveView = findView;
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
			get { return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.FindReplace.Resources.FindSmall.ico"); }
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
		/// Batch name of this command, "edit find".
		/// </summary>
		private static string[] BATCH_COMMAND = new string[] { "edit", "find" };

		#endregion

	}
}
