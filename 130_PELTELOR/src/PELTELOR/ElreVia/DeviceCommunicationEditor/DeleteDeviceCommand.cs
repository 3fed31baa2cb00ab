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
	/// Context-menu command on the communication page that deletes the selected network node.
	/// </summary>
	[TypeGuid("{6245BBB6-D3FF-447d-A4AC-F4FC9C2B0B64}")]
	[AssociatedOnlineHelpTopic("elrevia.chm::/delete_selected_device.htm")]
	public class DeleteDeviceCommand : IStandardCommand
	{
		private static readonly string[] BATCH_COMMAND = new string[] { "devicecommunication", "deletedevice" };

		#region ICommand Members

		private CommunicationPage _compage;

		/// <summary>
		/// Takes no arguments; ExecuteBatch ignores the array it gets.
		/// </summary>
		public string [] CreateBatchArguments()
		{
			return new string[0];
		}

		#endregion //end ICommand Members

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
			get { return Strings.Command_DeleteDevice_Name; }
		}

		public string Description
		{
			get { return Strings.Command_DeleteDevice_Descr; }
		}

		/// <summary>
		/// Shown only in context menus, and only while the front editor's active page is a device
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
				// The page is looked up again on every query rather than kept, so this follows
				// whichever communication page is current. Any selected node enables deletion,
				// gateways included.
				if (TryToGetComPage())
				{
					if (_compage.SelectedNetworkNode != null)
						return true;
				}
				return false;
			}
		}

		public void ExecuteBatch(string[] arguments)
		{
			// Without a communication page the command does nothing.
			if (TryToGetComPage())
			{
				_compage.DeleteSelectedDevice();
			}
		}

		public System.Drawing.Icon LargeIcon
		{
			get { return SmallIcon; }
		}

		public void RemovedFromUI()
		{
		}

		public System.Drawing.Icon SmallIcon
		{
			get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(),@"PELTELOR.ElreVia.DeviceCommunicationEditor.Resources.DelItemSmall.ico"); }
		}

		public string ToolTipText
		{
			get { return Name; }
		}
		#endregion //end IStandardCommand Members

		private bool TryToGetComPage()
		{
			_compage = CommPageHelper.GetComPage();
			return (_compage != null);
		}
	}
}
