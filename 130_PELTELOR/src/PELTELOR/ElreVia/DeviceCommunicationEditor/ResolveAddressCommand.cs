using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Online.GwClient;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DeviceEditor;
using System;
using System.Drawing;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	/// <summary>
	/// Context-menu command that searches the network for the selected controller by its address.
	/// </summary>
	[TypeGuid("{A7B4ADCF-98FE-4f29-AACD-F23422CDE222}")]
	public class ResolveAddressCommand : IStandardCommand
	{
		private static readonly string[] BATCH_COMMAND = new string[] { "devicecommunication", "resolveaddress" };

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
			get { return Strings.Command_ResoveAddress_Name; }
		}

		public string Description
		{
			get { return Strings.Command_ResolveAddress_Descr; }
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
				if (TryToGetComPage())
				{
					DeviceNetworkNode devicenode = _compage.SelectedNetworkNode as DeviceNetworkNode;
					// Requires a device node, no scan in progress, and an address whose text
					// differs from AddressMode.UNRESOLVED_ADDRESS. A null address disables the
					// command before ToString is reached.
					if ((devicenode != null) &&												//is a device node
						!_compage.IsScanInProgress(null) &&										//no scan is in progress
						(devicenode.DeviceAddress != null) &&									//has an address
						(devicenode.DeviceAddress.ToString() != AddressMode.UNRESOLVED_ADDRESS) //has a resolved address
						)
					{
                        // UDP devices are excluded here; ResolveIpAddressCommand is enabled for
                        // exactly those. A missing ResolverInfo counts as not UDP and leaves this
                        // command enabled.
                        if (devicenode.ResolverInfo != null && devicenode.ResolverInfo.BlockDriver == BlockDriverType.UDP)
                        {
                            return false;
                        }
                        else
                        {
                            return true;
                        }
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
				_compage.ScanForDeviceByAddress();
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
			get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), @"PELTELOR.ElreVia.DeviceCommunicationEditor.Resources.ScanPlcIcon.ico"); }
		}

		public string ToolTipText
		{
			// The tooltip shows the description rather than the name.
			get { return Description; }
		}
		#endregion //end IStandardCommand Members

		private bool TryToGetComPage()
		{
			_compage = CommPageHelper.GetComPage();
			return (_compage != null);
		}		
	}
}
