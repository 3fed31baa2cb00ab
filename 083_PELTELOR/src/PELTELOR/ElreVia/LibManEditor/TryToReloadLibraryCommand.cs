using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.OnlineHelp;
namespace PELTELOR.ElreVia.LibManEditor
{
	/// <summary>
	/// command to try to reload the selected library in the current project
	/// </summary>
	[TypeGuid("{73D6EA58-232C-47dd-AD9E-7F608518EC27}")]
	[AssociatedOnlineHelpTopic("core.LibManEditor.LibraryManager.chm::/Try_to_Reload_Library.htm")]
	public class TryToReloadLibraryCommand : IStandardCommand
	{
		static readonly string[] BATCH_COMMAND = new[] { "libman", "reload" };
		#region ICommand Members

		/// <summary>
		/// Takes no arguments.
		/// </summary>
		public string[] CreateBatchArguments()
		{
			return new string[0]; // relevant parameters are stored in the layout file, no need for batch arguments
		}

		public string ToolTipText
		{
			get { return Name; }
		}

		/// <summary>
		/// In a context menu, shown only while the library tree has focus. Elsewhere, shown
		/// whenever a library manager editor is in front.
		/// </summary>
		public bool IsVisible(bool bContextMenu)
		{
            LibManControl ctrl = SystemInstances.Engine.Frame.EditorViewInFront as LibManControl;
            if (bContextMenu)
            {
                return ctrl != null && ctrl.IsLibraryTreeFocused;
            }
            else
            {
                return ctrl != null;
            }
		}

		#endregion

		#region IStandardCommand Members

		public Icon LargeIcon
		{
			get 
			{ return SmallIcon; }
		}

		public string Description
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings),
                                                                            "TryToReloadLibrary_Description"); }
		}

		public string Name
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings),
																			"TryToReloadLibrary_Name");
			}
		}

		public bool Enabled
		{
			get 
			{
				// The && chain short-circuits, so the cast runs only when the front editor is a
				// LibManControl. The command is enabled only when that control allows a reload.
				return SystemInstances.Engine.Frame != null &&
					   SystemInstances.Engine.Frame.EditorViewInFront != null &&
					   SystemInstances.Engine.Frame.EditorViewInFront is LibManControl &&
					   ((LibManControl)SystemInstances.Engine.Frame.EditorViewInFront).CanTryToReloadLibrary;
			}
		}

		/// <summary>
		/// Takes no arguments and needs an interactive frame. Reloads the library selected in the
		/// library manager in front. Without a library manager in front, a batch error is raised.
		/// </summary>
		public void ExecuteBatch(string[] arguments)
		{
			if (arguments == null)
				throw new ArgumentNullException("arguments");
			if (arguments.Length > 0)
				throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);
			if (SystemInstances.Engine.Frame == null)
				throw new BatchInteractiveException(BatchCommand);

			LibManControl ctrl = SystemInstances.Engine.Frame.EditorViewInFront as LibManControl;
			if (ctrl == null)
				throw new BatchInteractiveException(BatchCommand);
			Debug.Assert(ctrl != null);

			ctrl.TryToReloadLibrary();		// try to reload the selected library
		}

		public void AddedToUI()
		{
		}

		public Icon SmallIcon
		{
			get 
			{ return null; }
		}

		public void RemovedFromUI()
		{
		}

		public Guid Category
		{
			get 
			{
				return LibraryManagerCommandCategory.TypeGuid;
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
	}
}
