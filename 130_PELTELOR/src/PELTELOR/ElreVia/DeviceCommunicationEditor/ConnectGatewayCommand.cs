/*
 * Opens a gateway configuration dialog for the gateway node selected on the device communication
 * page. The command shows only in context menus, and only when the front editor's active page is a
 * device communication editor. It is enabled when the selected node is a gateway that is not
 * scanning and whose first driver parameter passes the local IP check. Enabled and ExecuteBatch
 * each refresh the shared _compage field through TryToGetComPage before reading it, so the page is
 * looked up again on every call.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceCommunicationEditor.GatewayConfig;
using PELTELOR.ElreVia.Core.Views;
using System.Net;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	[TypeGuidAttribute("{CD05DC11-AF96-4815-B6BC-AE2739F9BE9F}")]
	[AssociatedOnlineHelpTopicAttribute("elrevia.chm::/connect_to_local_gateway.htm")]
	public class ConnectGatewayCommand : IStandardCommand
	{
		private LocalIPCheck _localIPCheck = new LocalIPCheck();
		
		/// <summary>
		/// Overwritten by every TryToGetComPage call, and set to null when no communication page is
		/// found.
		/// </summary>
		private CommunicationPage _compage;

		#region ICommand Members

		public string[] CreateBatchArguments()
		{
			return new string[] { };
		}

		public void AddedToUI()
		{
			
		}

		private static readonly string[] BATCH_COMMAND = { "devicecommunication", "connectgateway" };

		public string[] BatchCommand
		{
			get
			{
				return BATCH_COMMAND;
			}
		}

		public System.Guid Category
		{
			get
			{
				return DeviceCommunicationCommandCategory.COMMUNICATION_CATEGORY;
			}
		}

		public string Name
		{
			get
			{
				return Strings.Command_ConnectGateway_Name;
			}
		}

		public string Description
		{
			get
			{
				return Strings.Command_ConnectGateway_Descr;
			}
		}

		/// <summary>
		/// Returns true only when three checks pass in turn: the active view is an editor frame,
		/// the front editor view hosts an editor frame, and that frame's active page is a device
		/// communication editor.
		/// </summary>
		public bool IsVisible(bool bContextMenu)
		{
			if (bContextMenu && PELTELOR.ElreVia.Core.SystemInstances.Engine.Frame.ActiveView is IEditorFrameBase)
			{
				IEditorView activeView = PELTELOR.ElreVia.Core.SystemInstances.Engine.Frame.EditorViewInFront;
				if (activeView != null && activeView.Editor is IEditorFrameBase)
				{
					IEditorPage activePage = ((IEditorFrameBase)activeView.Editor).GetActiveEditorPage();
					if (activePage != null && activePage is IDeviceCommunicationEditor)
					{
						return true;
					}
				}
			}
			return false;
		}

		public bool Enabled
		{
			get
			{
				bool enabled = false;
				if(TryToGetComPage())
				{
					if(_compage.SelectedNetworkNode as GatewayNetworkNode != null)
					{
						// An exception from reading the parameters or from the IP check leaves
						// enabled false instead of reaching the UI.
						try
						{
							GatewayNetworkNode node = (GatewayNetworkNode)_compage.SelectedNetworkNode;
							if (node.NetworkScanInProgress) {
								return false;
							}
							IGatewayParams parms = node.Gateway.DriverParameters;
							if (parms.Ids.Length > 0) {
								string address = parms[0].ToString();
								enabled = _localIPCheck.CheckLocalIP(address);
							}
						}
						catch
						{
						}
					}
				}
				return enabled;
			}
		}

		/// <summary>
		/// The arguments are not read. The address and port come from the driver parameters of the
		/// selected node.
		/// </summary>
		public void ExecuteBatch(string[] arguments)
		{
			IPAddress address = null;
			// This port is used when the parameters hold fewer than three ids. When index 2 is
			// present it replaces this value and must parse as a 16-bit unsigned number.
			ushort port = 11743;

			if (TryToGetComPage())
			{
				GatewayNetworkNode node = (GatewayNetworkNode)_compage.SelectedNetworkNode;
				IGatewayParams parms = node.Gateway.DriverParameters;
				
				if (parms.Ids.Length > 0) {
					String sAddress = parms[0].ToString();
					if (sAddress == "localhost")
						sAddress = "127.0.0.1";
					address = IPAddress.Parse(sAddress);
				}
				if (parms.Ids.Length > 2) {
					port = UInt16.Parse(parms[2].ToString());
				}
				GatewayConfigFormEx form = new GatewayConfigFormEx();
				form.Initialize(node.Gateway, address, port);
				// The dialog is shown without blocking, so ExecuteBatch returns while it is still
				// open.
				form.ShowDialogAsyncronously(SystemInstances.FrameForm);
			}
		}

		public System.Drawing.Icon LargeIcon
		{
			get
			{
				return null;
			}
		}

		public void RemovedFromUI()
		{
			
		}

		public System.Drawing.Icon SmallIcon
		{
			get
			{
				return null;
			}
		}

		public string ToolTipText
		{
			get
			{
				return this.Name;
			}
		}

		#endregion

		#region private methods

		private bool TryToGetComPage()
		{
			_compage = CommPageHelper.GetComPage();
			return _compage != null;
		}

		#endregion
	}
}
