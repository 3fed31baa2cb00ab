/*
 * Sets the active communication path, either on the full communication page or, when none exists,
 * on the simple communication page. In context menus it shows only over a device communication
 * editor page. Enabled and ExecuteBatch both try the full page first and fall back to the simple
 * page only when the full page is absent. On the full page the command needs a selected device
 * node and an online device that is not connected. A simple page enables it unconditionally.
 */
using System;
using System.Drawing;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.Core.OnlineHelp;


namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	[TypeGuidAttribute("{9F63B399-3EA1-4e38-AFC2-A7B042BC29DF}")]
	[AssociatedOnlineHelpTopicAttribute("elrevia.chm::/set_active_path.htm")]
	public class SetActivePathCommand : IStandardCommand
	{
		#region ICommand Members

		public string[] CreateBatchArguments()
		{
			return new string[] { };
		}

		public void AddedToUI()
		{
			
		}

		private static readonly string[] BATCH_COMMAND = { "devicecommunication", "setactivepath" };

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
				return Strings.Command_ActivePath_Name;
			}
		}

		public string Description
		{
			get
			{
				return Strings.Command_ActivePath_Descr;
			}
		}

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

		private CommunicationPage _compage;

		/// <summary>
		/// Filled only when TryToGetSimpleComPage runs, which happens after the full-page lookup
		/// has failed.
		/// </summary>
		private SimpleComPage _simplecompage;
		public bool Enabled
		{
			get
			{
				// When a full page exists but its checks fail, the result is false without trying
				// the simple page.
				if (TryToGetComPage())
				{
					if(_compage.SelectedNetworkNode as DeviceNetworkNode != null)
					{
						// A missing online device disables the command, and so does one that is
						// already connected.
						if(_compage.GetOnlineDevice() != null && ! _compage.GetOnlineDevice().IsConnected)
						{
							return true;
						}
					}
					
				}
				else if (TryToGetSimpleComPage())
				{
					// Reached only when no full communication page exists. A simple page enables
					// the command without further checks.
					return true;
				}
				return false;
			}
		}

		public void ExecuteBatch(string[] arguments)
		{
			if (TryToGetComPage())
			{
				_compage.SetActivePath();
				// Returning here keeps the simple page from also being set when both pages exist.
				return;
			}
			if ( TryToGetSimpleComPage())
			{
				_simplecompage.SetActivePath();
				return;
			}
		}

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
				return PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.DeviceCommunicationEditor.Resources.SetActivePath.ico");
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

		private bool TryToGetSimpleComPage()
		{
			_simplecompage = CommPageHelper.GetSimpleComPage();
			return _simplecompage != null;
		}

		private bool TryToGetComPage()
		{
			_compage = CommPageHelper.GetComPage();
			return _compage != null;
		}

		#endregion
	}
}
