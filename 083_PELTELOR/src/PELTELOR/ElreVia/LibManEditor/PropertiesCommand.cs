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
	/// command to execute the properties dialog of a selected library
	/// </summary>
	[TypeGuid("{074427AB-E05A-4680-92C4-86B069AE881C}")]
	[AssociatedOnlineHelpTopic("core.LibManEditor.LibraryManager.chm::/Properties_of_library.htm")]
	public class PropertiesCommand : IStandardCommand
	{
		static string[] BATCH_COMMAND = new string[] { "libman", "properties" };
		#region ICommand Members

		/// <summary>
		/// Takes no arguments.
		/// </summary>
		public string[] CreateBatchArguments()
		{
			return new string[0]; // relevant parameters are stored in the layout file, no need for batch arguments
		}

		#endregion

		#region IStandardCommand Members

		public void AddedToUI()
		{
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

		public string Name
		{
			get 
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings),
																			"Properties_Name");
			}
		}

		public string Description
		{
			get 
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings),
																			"Properties_Description");
			}
		}

		public string ToolTipText
		{
			get { return Name; }
		}

		public Icon SmallIcon
		{
			get 
			{ return null; }
		}

		public Icon LargeIcon
		{
			get 
			{ return SmallIcon; }
		}

		public bool Enabled
		{
			get 
			{		
				// The && chain short-circuits, so the cast runs only when the front editor is a
				// LibManControl. The command is enabled only when that control allows properties.
				return SystemInstances.Engine.Frame != null &&
					   SystemInstances.Engine.Frame.EditorViewInFront != null &&
					   SystemInstances.Engine.Frame.EditorViewInFront is LibManControl &&
					   ((LibManControl)SystemInstances.Engine.Frame.EditorViewInFront).CanProperties;
			}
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

		public string[] BatchCommand
		{
			get
			{
				return BATCH_COMMAND;
			}
		}

		/// <summary>
		/// Takes no arguments and needs an interactive frame. Acts on the selection of the library
		/// manager in front, and reports a batch error when none is in front.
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
			Debug.Assert(ctrl != null);
			if (ctrl == null)
				throw new BatchInteractiveException(BatchCommand);

			ctrl.Properties();		// execute the properties dialog of the library
		}

		#endregion
	}
}
