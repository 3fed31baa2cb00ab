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
    /// Command for parameter upload
    /// </summary>
    [TypeGuid("{F5793D5B-11B2-46aa-9C01-97DFE0FE6FD0}")]
    public class ParameterUploadCommand : IStandardCommand
    {
        /// <summary>
        /// Batch name
        /// </summary>
        private static readonly string[] BATCH_COMMAND = new string[] { "fdt", "parameterupload" };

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
            get { return Strings.CommandDtmParameterUpload_Name; }
        }

        /// <summary>
        /// Command is enabled.
        /// </summary>
        private int _nProjectHandle;
        /// <summary>
        /// Written by the selection checks in Enabled and IsVisible. ExecuteBatch does not check
        /// the selection again and acts on the values left here.
        /// </summary>
        private Guid _objectGuid;
        public bool Enabled
        {
            get
            {
                Initialize();
                // The conditions short-circuit, so the proxy is requested only after project load,
                // a DTM-enabled selection and a successful lock call.
                if (_fdt != null && _fdt.CheckProjectLoadFinished() && _fdt.IsSelectedObjectDtmEnabled(out _nProjectHandle, out _objectGuid) && DtmInstanceController.LockDtmInstanceForCommand(_objectGuid))
                {
                    // The proxy is fetched only for this check. Every path that gets a non-null
                    // proxy disposes it together with its instance before returning.
                    OEMFDTContainer.Runtime.IDTMProxy currentDtmProxy = _fdt.GetDtmProxy(_nProjectHandle, _objectGuid);
                    if (currentDtmProxy != null)
                    {
                        // Upload needs online support and no transfer in progress. Cancel transfer
                        // uses the opposite busy condition.
                        if (currentDtmProxy.SupportsOnlineFunctions && !currentDtmProxy.IsBusy)
                        {
                            // Upload is allowed online, offline or in NonVolatileNotUploaded. Any
                            // other state falls through to disposal and false.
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
            // Acts on the handle and guid from the last Enabled or IsVisible call. The selection
            // is not checked again here.
            if (_fdt != null)
                _fdt.ParameterUpload(_nProjectHandle, _objectGuid, true);
        }

        public bool IsVisible(bool bContextMenu)
        {
            if (bContextMenu)
            {
                Initialize();
                // Shown only in context menus over a navigator view with a DTM-enabled selection.
                // This check also refreshes the handle and guid.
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
            get { return Strings.CommandDtmParameterUpload_Name; }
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
