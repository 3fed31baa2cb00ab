using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using System.Drawing;
using PELTELOR.ElreVia.NavigatorControl;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.FdtIntegration
{
    /// <summary>
    /// Triggers a parameter download for the children of the selected device object. Unlike the
    /// single-DTM commands, it takes no DTM instance lock and creates no proxy.
    /// </summary>
    [TypeGuid("{979785EF-8CE9-4d27-9EE2-335C68D2EAB7}")]
    public class ChildParameterDownloadCommand : IStandardCommand
    {
        /// <summary>
        /// Batch name
        /// </summary>
        private static readonly string[] BATCH_COMMAND = new string[] { "fdt", "childparameterdownload" };


        #region IListCommand implementation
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

        public string Description
        {
            get { return Strings.CommandChildParameterDownload_Name; }
        }

        /// <summary>
        /// Command is enabled.
        /// </summary>
        private int _nProjectHandle;
        /// <summary>
        /// Filled only by SelectedObjectHasChildsAndIsDeviceObject. ExecuteBatch relies on the
        /// values from the last such call.
        /// </summary>
        private Guid _objectGuid;
        public bool Enabled
        {
            get
            {
                Initialize();
                // Enabled after project load when the selection has children and is a device
                // object. The state of the DTM is not consulted.
                if (_fdt != null && _fdt.CheckProjectLoadFinished() && _fdt.SelectedObjectHasChildsAndIsDeviceObject(out _nProjectHandle, out _objectGuid))
                {
                    return true;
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
            // Uses the handle and guid from the last Enabled or IsVisible call. The selection is
            // not checked again here.
            if (_fdt != null)
                _fdt.TriggerDtmParameterDownload(_nProjectHandle, _objectGuid, true);
        }

        public bool IsVisible(bool bContextMenu)
        {
            if (bContextMenu)
            {
                Initialize();
                // The navigator view is evaluated first. The selection check, which also refreshes
                // the handle and guid, runs only after that because of the short-circuit.
                INavigatorControl navCtrl = (SystemInstances.Engine.Frame != null) ? SystemInstances.Engine.Frame.ActiveView as INavigatorControl : null;
                return (navCtrl != null && _fdt != null && _fdt.SelectedObjectHasChildsAndIsDeviceObject(out _nProjectHandle, out _objectGuid));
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
            get { return Strings.CommandChildParameterDownload_Name; }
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
