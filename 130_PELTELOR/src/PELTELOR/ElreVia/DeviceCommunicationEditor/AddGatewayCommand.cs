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
	/// Context-menu command that adds a gateway to the communication page.
	/// </summary>
	[TypeGuid("{6FE816A8-5B43-48b0-9020-5061D0A97647}")]
	[AssociatedOnlineHelpTopic("elrevia.chm::/add_gateway.htm")]
	public class AddGatewayCommand : IStandardCommand
	{
		private static readonly string[] BATCH_COMMAND = new string[] { "devicecommunication", "addgateway" };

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
			get { return Strings.Command_AddGateway_Name; }
		}

		public string Description
		{
			get { return Strings.Command_AddGateway_Descr; }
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
				// Needs only a communication page. Selection and scan state are not checked, so
				// this stays enabled during scans.
				if (TryToGetComPage())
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
				// Does nothing when no communication page is found.
				_compage.AddGateway();
			}
		}

		public Icon LargeIcon
		{
			// The large icon reuses the small one.
			get { return SmallIcon; }
		}

		public void RemovedFromUI()
		{
		}

		public Icon SmallIcon
		{
			get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), @"PELTELOR.ElreVia.DeviceCommunicationEditor.Resources.AddGwIcon.ico"); }
		}

		public string ToolTipText
		{
			get { return Name; }
		}
		#endregion //end IStandardCommand Members

		private bool TryToGetComPage()
		{
			// Looked up on each call rather than cached between calls.
			_compage = CommPageHelper.GetComPage();
			return (_compage != null);
		}
	}
}
