/*
 * Opens a license dialog for the device behind the active PLC options page. Unlike the other
 * communication commands, it is visible only when bContextMenu is false. It is enabled only when
 * the device object's communication address is set and is not the unresolved marker. ExecuteBatch
 * looks up the online device by the editor's object Guid and shows the dialog modally over the
 * frame form. Name and Description return fixed English text instead of entries from Strings.
 */
using System;
using System.Drawing;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.CodeMeter;
using PELTELOR.ElreVia.Core;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DeviceEditor;


namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	[TypeGuidAttribute("{9646D21C-B04E-4EC6-9872-195237C0987A}")]
	public class ShowLicenseDialogCommand : IStandardCommand
	{
		public string[] CreateBatchArguments()
		{
			return new string[] { };
		}

		public void AddedToUI()
		{
			
		}

		public void RemovedFromUI()
		{
			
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
				return "Edit Licenses...";
			}
		}

		public string Description
		{
			get
			{
				return "Opens a dialog to edit the licenses."; 
			}
		}

		public string ToolTipText
		{
			get
			{
				return this.Name;
			}
		}

		public System.Drawing.Icon SmallIcon
		{
			get
			{
				return null;
			}
		}

		public System.Drawing.Icon LargeIcon
		{
			get
			{
				return null;
			}
		}

		public bool Enabled
		{
			get
			{
				if(TryToGetPage())
				{
					// The address must be non-null before its string form can be compared with
					// AddressMode.UNRESOLVED_ADDRESS.
					if(_page.DeviceEditorFrame.GetDeviceObject(false).CommunicationSettings.Address != null 
						&& _page.DeviceEditorFrame.GetDeviceObject(false).CommunicationSettings.Address.ToString() != AddressMode.UNRESOLVED_ADDRESS)
					{
						return true;
					}
				}
				return false;
			}
		}

		public bool IsVisible(bool bContextMenu)
		{
			// The three page checks match GetPage, but this method requires a non-context menu.
			if (!bContextMenu && PELTELOR.ElreVia.Core.SystemInstances.Engine.Frame.ActiveView is IEditorFrameBase)
			{
				IEditorView activeView = PELTELOR.ElreVia.Core.SystemInstances.Engine.Frame.EditorViewInFront;
				if (activeView != null && activeView.Editor is IEditorFrameBase)
				{
					IEditorPage activePage = ((IEditorFrameBase)activeView.Editor).GetActiveEditorPage();
					if (activePage != null && activePage is PLCOptionsPage)
					{
						return true;
					}
				}
			}
			return false;
		}

		private static readonly string[] BATCH_COMMAND = { "devicecommunication", "showlicense" };

		public string[] BatchCommand
		{
			get
			{
				return BATCH_COMMAND;
			}
		}

		public void ExecuteBatch(string[] arguments)
		{
			if (this.TryToGetPage())
			{
				// The online device must implement IOnlineDevice5, otherwise the cast throws
				// InvalidCastException. The editor frame is cast to IEditorView to reach the
				// editor's object Guid.
				IOnlineDevice5 onlineDevice = (IOnlineDevice5)SystemInstances.OnlineMgr.GetOnlineDevice(((IEditorView)this._page.DeviceEditorFrame).Editor.ObjectGuid);
				LicenseDialog dialog = new LicenseDialog();
				dialog.Initialize(onlineDevice);
				// ShowDialog blocks until the dialog closes, unlike the asynchronous gateway
				// dialog.
				dialog.ShowDialog(SystemInstances.FrameForm);
			}
		}

		/// <summary>
		/// Set by each TryToGetPage call, and null when the active page is not a PLC options page.
		/// </summary>
		private PLCOptionsPage _page;

		private bool TryToGetPage()
		{
			this._page = GetPage();
			return _page != null;
		}

		/// <summary>
		/// Uses the same three-step lookup as IsVisible but ignores the menu kind. Any exception is
		/// swallowed and yields null, which disables the command and makes ExecuteBatch do nothing.
		/// </summary>
		private PLCOptionsPage GetPage()
		{
			PLCOptionsPage page = null;
			try
			{
				if (PELTELOR.ElreVia.Core.SystemInstances.Engine.Frame.ActiveView is IEditorFrameBase)
				{
					IEditorView activeView = PELTELOR.ElreVia.Core.SystemInstances.Engine.Frame.EditorViewInFront;
					if (activeView != null && activeView.Editor is IEditorFrameBase)
					{
						IEditorPage activePage = ((IEditorFrameBase)activeView.Editor).GetActiveEditorPage();
						if (activePage != null && activePage is PLCOptionsPage)
						{
							page = (PLCOptionsPage)activePage;
						}
					}
				}
			}
			catch
			{
			}
			return page;
		}
	}

}
