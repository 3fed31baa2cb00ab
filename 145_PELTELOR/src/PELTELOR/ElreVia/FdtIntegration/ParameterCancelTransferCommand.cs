using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using System.Drawing;
using PELTELOR.ElreVia.NavigatorControl;
using PELTELOR.ElreVia.Controls;

namespace PELTELOR.ElreVia.FdtIntegration
{
    /// <summary>
    /// Command for cancelling a parameter transfer
    /// </summary>
    [TypeGuid("{7612370F-1D8B-4cdd-8634-AA6336984A51}")]
    public class ParameterCancelTransferCommand : IStandardCommand
    {
        /// <summary>
        /// Batch name
        /// </summary>
        private static readonly string[] BATCH_COMMAND = new string[] { "fdt", "parametercanceltransfer" };


        #region IListCommand implementation
        /// <summary>
        /// Filled on demand by Initialize. It stays null while FdtHelper returns none.
        /// </summary>
        private FdtIntegration _fdt;

        /// <summary>
        /// Returns a list of arguments for the batch execution
        /// </summary>
        /// <returns>batch arguments</returns>
        public string[] CreateBatchArguments()
        {
            return new string[0];
        }
        #endregion

        /// <summary>
        /// The current command was added to the UI
        /// </summary>
        public void AddedToUI()
        {
            // see IListCommand
        }

        #region ICommand

        /// <summary>
        /// Category of the command
        /// </summary>
        public Guid Category
        {
            get { return FdtConstants.GUID_FDTCOMMANDCATEGORY; }
        }

        /// <summary>
        /// Description of the command
        /// </summary>
        public string Description
        {
            get { return Strings.CommandDtmParameterCancelTransfer_Name; }
        }

        /// <summary>
        /// Command is enabled.
        /// </summary>
        private int _nProjectHandle;
        /// <summary>
        /// Written by the selection checks in Enabled and IsVisible. ExecuteBatch cancels the
        /// transfer of whatever these values identify.
        /// </summary>
        private Guid _objectGuid;
        public bool Enabled
        {
            get
            {
                Initialize();
                // The conditions short-circuit. A proxy is requested only after project load, a
                // DTM-enabled selection and a successful lock call.
                if (_fdt != null && _fdt.CheckProjectLoadFinished() && _fdt.IsSelectedObjectDtmEnabled(out _nProjectHandle, out _objectGuid) && DtmInstanceController.LockDtmInstanceForCommand(_objectGuid))
                {
                    // The proxy exists only for this check. A non-null proxy is disposed together
                    // with its instance on both the enabled and the disabled path.
                    OEMFDTContainer.Runtime.IDTMProxy currentDtmProxy = _fdt.GetDtmProxy(_nProjectHandle, _objectGuid);
                    if (currentDtmProxy != null)
                    {
                        // This is the reverse of upload and download: the command is offered only
                        // while the proxy reports busy. A DTM without online support never enables
                        // it.
                        if (currentDtmProxy.SupportsOnlineFunctions && currentDtmProxy.IsBusy)
                        {
                            DtmInstanceController.DisposeDtmProxyAndInstance(currentDtmProxy, _objectGuid);
                            return true;
                        }
                        DtmInstanceController.DisposeDtmProxyAndInstance(currentDtmProxy, _objectGuid);
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Execute command.
        /// </summary>
        public string[] BatchCommand
        {
            get
            {
                return BATCH_COMMAND;
            }
        }

        public void ExecuteBatch(string[] arguments)
        {
            Initialize();
            // Acts on the handle and guid from the last Enabled or IsVisible call. The selection
            // is not checked again.
            if (_fdt != null)
                _fdt.ParameterCancelTransfer(_nProjectHandle, _objectGuid);
        }

        public bool IsVisible(bool bContextMenu)
        {
            if (bContextMenu)
            {
                Initialize();
                // Shown only in context menus over a navigator view with a DTM-enabled selection.
                // Enablement, which depends on busy, is checked separately.
                if (_fdt != null && _fdt.IsSelectedObjectDtmEnabled(out _nProjectHandle, out _objectGuid))
                {
                    INavigatorControl navCtrl = (SystemInstances.Engine.Frame != null) ? SystemInstances.Engine.Frame.ActiveView as INavigatorControl : null;
                    return (navCtrl != null);
                }
            }
            return false;
        }

        /// <summary>
        /// Icon for lists, Treeview
        /// </summary>
        public Icon SmallIcon
        {
            get { return null; }
        }

        /// <summary>
        /// Icon for IconBar
        /// </summary>
        public Icon LargeIcon
        {
            get { return null; }
        }

        /// <summary>
        /// The human readable name for a command
        /// </summary>
        public string Name
        {
            get { return Strings.CommandDtmParameterCancelTransfer_Name; }
        }

        /// <summary>
        /// The current command was removed from the UI
        /// </summary>
        public void RemovedFromUI()
        {
            // no specific UI elements were created
        }

        /// <summary>
        /// Text for Tooltip
        /// </summary>
        public string ToolTipText
        {
            get { return Name; }
        }
        #endregion

        /// <summary>
        /// Retrieve FdtIntegration from projectenvironment
        /// </summary>
        private void Initialize()
        {
            if (_fdt == null)
                _fdt = FdtHelper.GetFdtIntegration();
        }
    }
}
