using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DeviceEditor;
using System;
using System.Drawing;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	/// <summary>
	/// Context-menu command that adds a controller below the selected node of the communication
	/// page.
	/// </summary>
	[TypeGuid("{4879AA57-2806-4e89-B881-2A9A021A0E8C}")]
	[AssociatedOnlineHelpTopic("elrevia.chm::/device_communication_Add_Device.htm")]
	public class AddDeviceCommand : IStandardCommand
	{
		private static readonly string[] BATCH_COMMAND = new string[] { "devicecommunication", "adddevice" };

		#region ICommand Members

		public string[] CreateBatchArguments()
		{
			return new string[0];
		}

		#endregion //end ICommand Members

        private CommunicationPage _compage;

		#region IStandardCommand Members

		public void AddedToUI()
		{
		}

		public string[] BatchCommand
		{
			get { return BATCH_COMMAND; }
		}

		public Guid Category
		{
			get { return DeviceCommunicationCommandCategory.COMMUNICATION_CATEGORY; }
		}

		public string Name
		{
			get { return Strings.Command_AddDevice_Name; }
		}

		public string Description
		{
			get { return Strings.Command_AddDevice_Descr; }
		}

		/// <summary>
		/// Visible only in context menus while the front editor's active page is a device
		/// communication editor.
		/// </summary>
		public bool IsVisible(bool bContextMenu)
		{
			//Check that the editor is a device editor
			if ((bContextMenu) &&															//command should stand in context menu
				(SystemInstances.Engine.Frame.ActiveView is IEditorFrameBase))			//ActiveView is a IEditorFrameBase
			{
				IEditorView editorView = SystemInstances.Engine.Frame.EditorViewInFront;
				if ((editorView != null) &&												//we have at least one view
					(editorView.Editor is IEditorFrameBase))							//Editor is a IEditorFrameBase
				{
					IEditorPage editorPage = ((IEditorFrameBase)editorView.Editor).GetActiveEditorPage();
					if ((editorPage != null) &&											//EditorView has an active ActiveEditorPage
						(editorPage is IDeviceCommunicationEditor))						//EditorPage is a IDeviceCommunicationEditor
					{
						return true;
					}
				}
			}

			return false;	//perhaps there is only one window, or no active editor, or press right mouse key from tree view
		}

		public bool Enabled
		{
			get
			{
                // Needs a selected node of any kind and no scan in progress. IsScanInProgress is
                // asked with null, not with the selected node.
                if (TryToGetComPage() && _compage.SelectedNetworkNode != null && !_compage.IsScanInProgress(null))
				{
					return true;
				}
				return false;
			}
		}

		public void ExecuteBatch(string[] arguments)
		{
			if (TryToGetComPage())
			{
				// Does nothing when no communication page is found; Enabled is not rechecked here.
				_compage.AddDevice();
			}
		}

		public Icon LargeIcon
		{
			get { return SmallIcon; }
		}

		public void RemovedFromUI()
		{
		}

		public Icon SmallIcon
		{
			get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), @"PELTELOR.ElreVia.DeviceCommunicationEditor.Resources.AddPlcIcon.ico"); }
		}

		public string ToolTipText
		{
			get { return Name; }
		}
		#endregion //end IStandardCommand Members

		private bool TryToGetComPage()
		{
			// Looked up on each call, so a closed page disables the command on the next query.
			_compage = CommPageHelper.GetComPage();
			return (_compage != null);
		}
	}
}
