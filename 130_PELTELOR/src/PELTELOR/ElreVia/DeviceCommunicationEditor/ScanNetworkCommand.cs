/*
 * Starts a network scan from the device communication page. The command appears only in context
 * menus, and only when the front editor's active page is a device communication editor. It is
 * enabled only while a network node is selected and no scan is running on that node, so the menu
 * cannot start a second scan on the same node. Enabled and ExecuteBatch both refresh _compage from
 * CommPageHelper before using it.
 */
using System;
using System.Drawing;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.DeviceEditor;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	[TypeGuidAttribute("{DDEE7C46-285A-447d-A1F2-7957E324DEA5}")]
	[AssociatedOnlineHelpTopicAttribute("elrevia.chm::/scan_network.htm")]
	public class ScanNetworkCommand : IStandardCommand
	{
		private CommunicationPage _compage;

		#region ICommand Members

		public string[] CreateBatchArguments()
		{
			return new string[] { };
		}

		public void AddedToUI()
		{
			
		}

		private static readonly string[] BATCH_COMMAND = { "devicecommunication", "scannetwork" };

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
				return Strings.Command_ScanNetwork_Name;
			}
		}

		public string Description
		{
			get
			{
				return Strings.Command_ScanNetwork_Descr;
			}
		}

		/// <summary>
		/// Needs a context menu plus all three checks: the active view is an editor frame, the
		/// front editor view holds an editor frame, and the active page is a device communication
		/// editor.
		/// </summary>
		public bool IsVisible(bool bContextMenu)
		{
			if (bContextMenu && PELTELOR.ElreVia.Core.SystemInstances.Engine.Frame.ActiveView is PELTELOR.ElreVia.DeviceEditor.IEditorFrameBase)
			{
				PELTELOR.ElreVia.Core.Views.IEditorView activeView = PELTELOR.ElreVia.Core.SystemInstances.Engine.Frame.EditorViewInFront;
				if (activeView != null && activeView.Editor is PELTELOR.ElreVia.DeviceEditor.IEditorFrameBase)
				{
					IEditorPage activePage = ((PELTELOR.ElreVia.DeviceEditor.IEditorFrameBase)activeView.Editor).GetActiveEditorPage();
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
				if (TryToGetComPage())
				{
					// Only the selected node is asked about a running scan, so scans on other
					// nodes do not disable the command.
					if(_compage.SelectedNetworkNode != null && _compage.IsScanInProgress(_compage.SelectedNetworkNode) == false)
					{
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Enabled is not checked again here. ScanNetwork runs whenever a communication page
		/// exists.
		/// </summary>
		public void ExecuteBatch(string[] arguments)
		{
			if (TryToGetComPage())
			{
				_compage.ScanNetwork();
			}
		}

		/// <summary>
		/// Both sizes return the same embedded icon, which is loaded from resources on every
		/// access.
		/// </summary>
		public System.Drawing.Icon LargeIcon
		{
			get
			{
				return this.SmallIcon;
			}
		}

		public void RemovedFromUI()
		{
			
		}

		public System.Drawing.Icon SmallIcon
		{
			get
			{
				return PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.DeviceCommunicationEditor.Resources.ScanGwIcon.ico");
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
