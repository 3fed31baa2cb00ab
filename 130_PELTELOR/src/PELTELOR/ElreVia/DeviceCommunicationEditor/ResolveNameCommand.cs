/*
 * Context-menu command that starts a scan for the selected device by name on the communication
 * page. It is enabled only for a device node on a CommunicationPage when no scan is running, the
 * page's CheckUniqueName accepts the node, and the node's resolver uses the TCP block driver. Each
 * member looks the page up again through CommPageHelper and stores it in a field. ExecuteBatch
 * only checks that the page exists before calling ScanForDeviceByName.
 */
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
	[TypeGuid("{35628516-E52E-47c3-A189-CB21FD417380}")]
	public class ResolveNameCommand : IStandardCommand
	{
		/// <summary>
		/// Batch path under which this command is registered.
		/// </summary>
		private static readonly string[] BATCH_COMMAND = new string[] { "devicecommunication", "resolvename" };

		#region ICommand Members

		public string[] CreateBatchArguments()
		{
			return new string[0];
		}

		#endregion //end ICommand Members

        /// <summary>
        /// Overwritten by every TryToGetComPage call; null when no communication page is found.
        /// </summary>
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
			get { return Strings.Command_ResolveName_Name; }
		}

		public string Description
		{
			get { return Strings.Command_ResolveName_Descr; }
		}

		/// <summary>
		/// Returns false whenever bContextMenu is false, so the command is offered only in the
		/// context menu.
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
				// The conditions short-circuit left to right, so the casts below only run after
				// the is-check has succeeded. CheckUniqueName is consulted only for a device when
				// no scan is running. A device with a UDP resolver, or with no resolver info,
				// gives false.
				if (TryToGetComPage()										    &&
					_compage.SelectedNetworkNode is DeviceNetworkNode           &&
					!_compage.IsScanInProgress(null)                            &&
					_compage.CheckUniqueName(_compage.SelectedNetworkNode as DeviceNetworkNode) &&
                    ((DeviceNetworkNode)_compage.SelectedNetworkNode).ResolverInfo != null &&
                    ((DeviceNetworkNode)_compage.SelectedNetworkNode).ResolverInfo.BlockDriver == BlockDriverType.TCP) 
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
				// Does not repeat the Enabled checks; it only needs the page to exist.
				_compage.ScanForDeviceByName();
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
			// Uses the same embedded icon as ResolveAddressCommand, loaded on every access.
			get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), @"PELTELOR.ElreVia.DeviceCommunicationEditor.Resources.ScanPlcIcon.ico"); }
		}

		public string ToolTipText
		{
			// The tooltip shows Description rather than Name.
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
