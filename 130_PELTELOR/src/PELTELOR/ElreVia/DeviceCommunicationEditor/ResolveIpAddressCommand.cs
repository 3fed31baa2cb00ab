/*
 * Context-menu command that starts a scan for the selected device by IP address on the
 * communication page. It is enabled only when a CommunicationPage exists, no scan is in progress,
 * and the selected node is a device whose resolver uses the UDP block driver. That is exactly the
 * case ResolveAddressCommand refuses, so the two commands never offer themselves for the same
 * node. Each member looks the page up again through CommPageHelper and keeps the result in a
 * field.
 */
using System;
using System.Linq;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Commands;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Core.Online.GwClient;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
    [TypeGuid("{7393B1F2-EE94-46ae-B58F-D93A24C2B847}")]
    public class ResolveIpAddressCommand : IStandardCommand
    {
        /// <summary>
        /// Batch path under which this command is registered.
        /// </summary>
        private static readonly string[] BATCH_COMMAND = new string[] { "devicecommunication", "resolveipaddress" };

        #region ICommand Members

        /// <summary>
        /// No arguments are needed, and ExecuteBatch ignores any it receives.
        /// </summary>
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
            get { return Strings.Command_ResolveIpAddress_Name; }
        }

        public string Description
        {
            get { return Strings.Command_ResolveIpAddress_Descr; }
        }

        /// <summary>
        /// Returns false whenever bContextMenu is false, so the command appears only in the context
        /// menu.
        /// </summary>
        public bool IsVisible(bool bContextMenu)
        {
            //Check that the editor is a device editor
            if ((bContextMenu) &&                                                            //command should stand in context menu
                (SystemInstances.Engine.Frame.ActiveView is IEditorFrameBase))              //ActiveView is a IEditorFrameBase
            {
                IEditorView editorView = SystemInstances.Engine.Frame.EditorViewInFront;
                if ((editorView != null) &&                                                   //we have at least one view
                    (editorView.Editor is IEditorFrameBase))                                //Editor is a IEditorFrameBase
                {
                    IEditorPage editorPage = ((IEditorFrameBase)editorView.Editor).GetActiveEditorPage();
                    if ((editorPage != null) &&                                                 //EditorView has an active ActiveEditorPage
                        (editorPage is IDeviceCommunicationEditor))                             //EditorPage is a IDeviceCommunicationEditor
                    {
                        return true;
                    }
                }
            }

            return false;   //perhaps there is only one window, or no active editor, or press right mouse key from tree view
        }

        public bool Enabled
        {
            get
            {
                if (TryToGetComPage())
                {
                    DeviceNetworkNode devicenode = _compage.SelectedNetworkNode as DeviceNetworkNode;
                    // The scan check runs before the node test. A selected gateway makes
                    // devicenode null and the result false. A device whose ResolverInfo is null or
                    // uses TCP also gives false. A device with UDP gives true.
                    if (!_compage.IsScanInProgress(null) &&                               //no scan is in progress
                        devicenode != null && devicenode.ResolverInfo != null && devicenode.ResolverInfo.BlockDriver == BlockDriverType.UDP)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Only checks that the page exists and does not repeat the Enabled conditions before
        /// starting the scan.
        /// </summary>
        public void ExecuteBatch(string[] arguments)
        {
            if (TryToGetComPage())
            {
                _compage.ScanForDeviceByIpAddress();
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
            // The icon is fetched from an embedded resource on every access.
            get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), @"PELTELOR.ElreVia.DeviceCommunicationEditor.Resources.ScanPlcIpAddressIcon.ico"); }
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
