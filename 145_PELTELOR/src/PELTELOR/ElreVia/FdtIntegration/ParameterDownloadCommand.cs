using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using System.Drawing;
using PELTELOR.ElreVia.NavigatorControl;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.FdtIntegration
{
    /// <summary>
    /// Command for parameter download
    /// </summary>
    [TypeGuid("{B151F132-57E4-4813-A227-BCB1C76F97EE}")]
    public class ParameterDownloadCommand : IStandardCommand
    {
        /// <summary>
        /// Batch name
        /// </summary>
        private static readonly string[] BATCH_COMMAND = new string[] { "fdt", "parameterdownload" };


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
            get { return Strings.CommandDtmParameterDownload_Name; }
        }

        /// <summary>
        /// Command is enabled.
        /// </summary>
        private int _nProjectHandle;
        /// <summary>
        /// Written by the selection checks in Enabled and IsVisible. ExecuteBatch uses these values
        /// without checking the selection again.
        /// </summary>
        private Guid _objectGuid;
        public bool Enabled
        {
            get
            {
                Initialize();
                // The conditions short-circuit. The proxy is requested only when the project has
                // loaded, the selection is DTM enabled and the lock call has returned true.
                if (_fdt != null && _fdt.CheckProjectLoadFinished() && _fdt.IsSelectedObjectDtmEnabled(out _nProjectHandle, out _objectGuid) && DtmInstanceController.LockDtmInstanceForCommand(_objectGuid))
                {
                    // Used only for this check. On both the true and the false path, a non-null
                    // proxy is disposed along with its instance before returning.
                    OEMFDTContainer.Runtime.IDTMProxy currentDtmProxy = _fdt.GetDtmProxy(_nProjectHandle, _objectGuid);
                    if (currentDtmProxy != null)
                    {
                        // Download needs online support and an idle proxy. A busy proxy is what
                        // enables cancel transfer instead.
                        if (currentDtmProxy.SupportsOnlineFunctions && !currentDtmProxy.IsBusy)
                        {
                            // These are the same three states that upload accepts. Any other state
                            // disables the command.
                            if (currentDtmProxy.DTMState == OEMFDTContainer.Runtime.DTMStateEnum.DtmStateOnline ||
                               currentDtmProxy.DTMState == OEMFDTContainer.Runtime.DTMStateEnum.DtmStateOffline ||
                               currentDtmProxy.DTMState == OEMFDTContainer.Runtime.DTMStateEnum.DtmStateNonVolatileNotUploaded)
                            {
                                DtmInstanceController.DisposeDtmProxyAndInstance(currentDtmProxy, _objectGuid);
                                return true;
                            }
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
            // The target is the handle and guid left by the last Enabled or IsVisible call, not a
            // fresh read of the selection.
            if (_fdt != null)
                _fdt.ParameterDownload(_nProjectHandle, _objectGuid, true);
        }

        public bool IsVisible(bool bContextMenu)
        {
            if (bContextMenu)
            {
                Initialize();
                // Shown only in context menus over a navigator view with a DTM-enabled selection.
                // This call also refreshes the handle and guid.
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
            get { return Strings.CommandDtmParameterDownload_Name; }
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
