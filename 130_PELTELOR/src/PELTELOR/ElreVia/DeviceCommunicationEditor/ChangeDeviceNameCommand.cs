/*
 * Context-menu command in the device communication editor that renames a device through whichever
 * communication page is open. CreateBatchArguments asks the page for a name: it tries a
 * CommunicationPage first and falls back to a SimpleComPage. ExecuteBatch then passes the request
 * to the same kind of page. Each page lookup overwrites the matching field, so every member reads
 * the page that is current when it runs. Visibility depends only on the front editor's active
 * page. Enabling requires a CommunicationPage whose selected node is a device with a resolved
 * address.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DeviceEditor;
using System;
using System.Drawing;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	[TypeGuid("{A101E9EA-181F-4f34-B417-59E36089BF09}")]
	public class ChangeDeviceNameCommand : IStandardCommand
	{
		/// <summary>
		/// Batch path under which this command is registered.
		/// </summary>
		private static readonly string[] BATCH_COMMAND = new string[] { "devicecommunication", "changedevicename" };

        #region ICommand Members

		/// <summary>
		/// Both fields are overwritten on every lookup and are null when that kind of page is not
		/// found.
		/// </summary>
		private CommunicationPage _compage;
        private SimpleComPage _simplecompage;

		/// <summary>
		/// Always returns a one-element array: the name returned by the page's ChangeDeviceName, or
		/// an empty string when neither kind of page exists.
		/// </summary>
		public string[] CreateBatchArguments()
		{
			string dvcName = string.Empty;
            if (TryToGetComPage())
            {
                dvcName = _compage.ChangeDeviceName();
            }
            else if(TryToGetSimpleComPage())
            {
                dvcName = _simplecompage.ChangeDeviceName();
            }
			return new string[] { dvcName };
		}

        #endregion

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
			get { return Strings.Command_ChangeDeviceName_Name; }
		}

		public string Description
		{
			get { return Strings.Command_ChangeDeviceName_Descr; }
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
				// Only a CommunicationPage is checked here, so when only a SimpleComPage exists
				// the command is disabled, even though the batch methods can use that page.
				if (TryToGetComPage() &&
					_compage.SelectedNetworkNode is DeviceNetworkNode &&
					_compage.SelectedNetworkNode.GetNodeAddress() != AddressMode.UNRESOLVED_ADDRESS)
				{
					return true;
				}
				return false;
			}
		}

		public void ExecuteBatch(string[] arguments)
		{
			// An empty first argument, such as the one produced when no page was found, makes this
			// a no-op. The array must hold at least one element, because arguments[0] is read
			// without a length check.
			if (arguments != null && arguments[0] != String.Empty)
			{
                if (TryToGetComPage())
                {
                    // This branch passes only a flag to the page and does not pass the name in
                    // arguments[0].
                    _compage.ConnectForChangingDeviceName(true);
                }
                else if (TryToGetSimpleComPage())
                {
                    _simplecompage.ConnectForChangingDeviceName(arguments[0]);
                }
			}
		}

		public Icon LargeIcon
		{
			// This command has no icons, so both icon properties return null.
			get { return null; }
		}

		public void RemovedFromUI()
		{
		}

		public Icon SmallIcon
		{
			get { return null; }
		}

		public string ToolTipText
		{
			get { return Name; }
		}

		private bool TryToGetComPage()
		{
			_compage = CommPageHelper.GetComPage();
			return (_compage != null);
		}

        private bool TryToGetSimpleComPage()
        {
            _simplecompage = CommPageHelper.GetSimpleComPage();
            return (_simplecompage != null);
        }
	}
}
