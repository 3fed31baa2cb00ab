using System;
using System.Diagnostics;
using System.Drawing;
using System.ComponentModel;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.FindReplace
{
	/// <summary>
	/// The class implementing the ReplaceCommand command.
	/// </summary>
	[TypeGuid("{1B03871F-4700-48c4-904F-ADCAA4A5BC6D}")]
	[AssociatedOnlineHelpTopic("core.FindReplace.FindReplace.chm::/Replace.htm")]
	public class ReplaceCommand : IStandardCommand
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
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings),"ReplaceView_Description"); }
		}

		/// <summary>
		/// Returns the name to the command.
		/// </summary>
		public string Name
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings),"ReplaceView_Caption"); }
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

			// Close all find views
			IView[] views = SystemInstances.Engine.Frame.GetViews(FindViewFactory.TypeGuid);
			Debug.Assert(views != null);

			// Find string to initialize find view with
			string stFindWhat = null;
			Rectangle rect = Rectangle.Empty;

			foreach (IView view in views)
			{
				// Only a find panel that is not hidden passes its search text on. If several
				// qualify, the last one wins. Without IFrame9 the text is never carried over.
				if (view is FindView && SystemInstances.Engine.Frame is IFrame9
					&& ((IFrame9)SystemInstances.Engine.Frame).GetVisibility(view) != ViewVisibility.Hidden)
				{
					stFindWhat = ((FindView)view).FindWhat;
				}
				if (view is FindView && SystemInstances.Engine.Frame is IFrame11)
				{
					// The floating position is kept only when the frame supports IFrame11;
					// otherwise rect stays Empty.
					rect = ((IFrame11)SystemInstances.Engine.Frame).GetFloatingRectangle(view, true);
				}
				// The view is closed only after its text and position were read.
				SystemInstances.Engine.Frame.CloseView(view);
			}

			ReplaceView replaceView = SystemInstances.Engine.Frame.OpenView(ReplaceViewFactory.TypeGuid, null) as ReplaceView;
			// The assert is active only in debug builds; the next call relies on OpenView
			// returning a ReplaceView.
			Debug.Assert(replaceView != null);
			replaceView.UpdateSettings(stFindWhat, rect);
			SystemInstances.Engine.Frame.ActiveView = replaceView;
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
			get { return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.FindReplace.Resources.ReplaceSmall.ico"); }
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
		/// Batch name of this command, "edit replace".
		/// </summary>
		private static string[] BATCH_COMMAND = new string[] { "edit", "replace" };

		#endregion

	}
}
