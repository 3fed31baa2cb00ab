/*
 * Creates a folder object in the active navigator's structured view, either under the one selected
 * node or at the top level when nothing is selected. Enabled allows this only when there is a
 * primary project, the active view is a navigator control, at most one node is selected, and that
 * node is not a task object. ExecuteBatch asks for the name through AddFolderDialog, then builds a
 * FolderObject tagged with the navigator's structured-view Guid and a fresh Guid. The
 * ActiveNavigatorControl lookup is shared by IsVisible, Enabled and ExecuteBatch.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.NavigatorControl;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.TaskConfig;

namespace PELTELOR.ElreVia.DefaultNavigators
{
	#region Command: AddFolderCommand

	#region Class Doc

	/// <summary>
	/// Adds a new folder under the current selection.
	/// </summary>
	#endregion
	[TypeGuid("{10DE7ED7-34FE-4ac3-97D1-97ED66E7874E}")]	
	[AssociatedOnlineHelpTopic("elrevia.chm::/Add_Folder.htm")]
	[AssociatedOnlineHelpTopic("core.NavigatorControl.Objects.chm::/Add_Folder....htm")]
	public class AddFolderCommand: IStandardCommand
	{
		#region	Constants

		/// <summary>
		/// Returned by BatchCommand as the batch command path.
		/// </summary>
		static readonly string[]	BATCH_COMMAND			= new string[] {"object", "addfolder"};
		static readonly Guid		GUID_OBJECTCOMMANDCATEGORY = new Guid("{02ABB186-7154-49dd-9B61-6357AC0D60EE}");

		#endregion

		#region ICommand<ICommand> Members

		public string[] CreateBatchArguments()
		{
			// No arguments are produced; ExecuteBatch ignores its arguments and takes the folder
			// name from the dialog.
			return new string[0];
		}

		public string ToolTipText
		{
			get { return this.Name; }
		}

		public bool IsVisible(bool bContextMenu)
		{
			// Outside context menus the command is always shown. In a context menu it is shown
			// only when the active view is a navigator control.
			if (! bContextMenu)
				return true;
			return ActiveNavigatorControl != null;
		}

		#endregion


		#region IExtendedCommand<ICommand> Members

		public System.Drawing.Icon LargeIcon
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.DefaultNavigators.Resources.FolderLarge.ico");
			}
		}

		public string Description
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "AddFolderCommand_Description");
			}
		}

		public string Name
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "AddFolderCommand_Name");
			}
		}

		public bool Enabled
		{
			get
			{
				if(SystemInstances.Engine.Projects.PrimaryProject==null)
					return false;
				INavigatorControl iNavControl = ActiveNavigatorControl;
				if (iNavControl == null)
					return false;
				// Only an exact single selection counts; with zero or several selected nodes this
				// is null.
				ISVNode svSelectedCollection = iNavControl.SelectedSVNodes.Length == 1 ? iNavControl.SelectedSVNodes[0] : null;
				
				if (svSelectedCollection != null)
				{
					IMetaObjectStub metaObject = svSelectedCollection.GetMetaObjectStub();
					// A single selected node whose meta object is a task object disables the
					// command, so no folder goes beneath a task.
					if (metaObject != null && typeof(TaskConfig.ITaskObject).IsAssignableFrom(metaObject.ObjectType))
						return false;
				}
				// Zero selected nodes (add at top level) or one non-task node enables the command;
				// two or more disable it.
				return iNavControl.SelectedSVNodes.Length <= 1;
			}
		}

		public void ExecuteBatch(string[] arguments)
		{
			INavigatorControl iNavControl	= ActiveNavigatorControl;

			if (iNavControl != null)
			{
				Debug.Assert(SystemInstances.Engine.Frame != null);
				// Same single-selection rule as Enabled: null sends the folder to the top level of
				// the structured view.
				ISVNode svSelectedCollection = iNavControl.SelectedSVNodes.Length == 1 ? iNavControl.SelectedSVNodes[0] : null;

				using (AddFolderDialog dlg	= new AddFolderDialog())
				if (dlg.ShowDialog(SystemInstances.FrameForm) == DialogResult.OK)
				{
					FolderObject folder= new FolderObject();
					folder.StructuredViewGuid = iNavControl.StructuredViewGuid;
					Guid	guidFolder	= Guid.NewGuid();
					// Trimmed so surrounding blanks are not stored. The dialog disables OK while
					// the trimmed text is empty.
					string	strFolderName= dlg.FolderName.Trim();
					if (svSelectedCollection != null)
					{
						svSelectedCollection.AddObject(guidFolder, folder, strFolderName, -1);
					}
					else
					{
						// With no selection, the primary project's structured view matching the
						// navigator's Guid receives the folder directly.
						int hProject = SystemInstances.Engine.Projects.PrimaryProject.Handle;
						IStructuredView sv = SystemInstances.ObjectMgr.GetStructuredView(hProject, iNavControl.StructuredViewGuid);
						Debug.Assert(sv != null);
						sv.AddObject(guidFolder, folder, strFolderName);
					}
				}
			}
		}

		public void AddedToUI()
		{
		}

		public System.Drawing.Icon SmallIcon
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.DefaultNavigators.Resources.FolderSmall.ico");
			}
		}

		public void RemovedFromUI()
		{
		}

		public Guid Category
		{
			get
			{
				return GUID_OBJECTCOMMANDCATEGORY;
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

		#region Utilities

		private static INavigatorControl ActiveNavigatorControl
		{
			get
			{
				// Without a frame there is no active view. Returning null makes IsVisible (in
				// context menus), Enabled and ExecuteBatch treat the command as unavailable.
				if (SystemInstances.Engine.Frame == null)
					return null;
				return SystemInstances.Engine.Frame.ActiveView as INavigatorControl;
			}
		}

		#endregion
	}
	#endregion
}
