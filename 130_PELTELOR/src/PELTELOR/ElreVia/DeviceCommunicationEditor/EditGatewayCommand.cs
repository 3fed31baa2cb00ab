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
	/// Context-menu command that opens the editor for the selected gateway.
	/// </summary>
	[TypeGuid("{284B1A83-0ED5-48ba-9B3D-12D1616D2F5D}")]
	[AssociatedOnlineHelpTopic("elrevia.chm::/edit_gateway.htm")]
	public class EditGatewayCommand : IStandardCommand
	{
		private static readonly string[] BATCH_COMMAND = new string[] { "devicecommunication", "editgateway" };

		#region ICommand Members

		public string[] CreateBatchArguments()
		{
			return new string[0];
		}

		#endregion // end ICommand Members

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
			get { return Strings.Command_EditGateway_Name; }
		}

		public string Description
		{
			get { return Strings.Command_EditGateway_Descr; }
		}

		/// <summary>
		/// Same visibility rule as the other communication commands: context menu only, with a
		/// device communication page active.
		/// </summary>
		public bool IsVisible(bool bContextMenu)
		{
			//Check that the editor is a device editor
			if ((bContextMenu) &&															//command should stand in context menu
				(SystemInstances.Engine.Frame.ActiveView is IEditorFrameBase))			    //ActiveView is a IEditorFrameBase
			{
				IEditorView editorView = SystemInstances.Engine.Frame.EditorViewInFront;
				if ((editorView != null) &&												    //we have at least one view
					(editorView.Editor is IEditorFrameBase))							    //Editor is a IEditorFrameBase
				{
					IEditorPage editorPage = ((IEditorFrameBase)editorView.Editor).GetActiveEditorPage();
					if ((editorPage != null) &&											    //EditorView has an active ActiveEditorPage
						(editorPage is IDeviceCommunicationEditor))						    //EditorPage is a IDeviceCommunicationEditor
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
				if (TryToGetComPage())
				{
					// Enabled only for a gateway node, and not while that gateway is scanning its
					// network.
					if (_compage.SelectedNetworkNode is GatewayNetworkNode)
					{
						GatewayNetworkNode netnode = _compage.SelectedNetworkNode as GatewayNetworkNode;
						if (netnode.NetworkScanInProgress)
							return false;
						return true;
					}
				}
				return false;
			}
		}

		public void ExecuteBatch(string[] arguments)
		{
			if (TryToGetComPage())
			{
				// Does nothing when no communication page is found.
				_compage.EditGateway();
			}
		}

		public System.Drawing.Icon LargeIcon
		{
			// Both icon sizes are null for this command.
			get { return null; }
		}

		public void RemovedFromUI()
		{
		}

		public System.Drawing.Icon SmallIcon
		{
			get { return null; }
		}

		public string ToolTipText
		{
			get { return Name; }
		}
		#endregion //end IStandardCommand Members

		private bool TryToGetComPage()
		{
			// Looked up on each call, so Enabled and ExecuteBatch each use the page current at
			// that moment.
			_compage = CommPageHelper.GetComPage();
			return (_compage != null);
		}
	}
}
