using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using System.Drawing;
using PELTELOR.ElreVia.NavigatorControl;

namespace PELTELOR.ElreVia.FdtIntegration
{
    /// <summary>
    /// Command for checking the locked DTM instances
    /// </summary>
    [TypeGuid("{A976797E-D088-4fe0-9709-D04EF7F68E3F}")]
    public class CheckDtmInstancesCommand : IStandardCommand
    {
        /// <summary>
        /// Batch name
        /// </summary>
        private static readonly string[] BATCH_COMMAND = new string[] { "fdt", "checkdtminstances" };


        #region IListCommand implementation
        /// <summary>
        /// Filled on demand by Initialize. The dialog receives it as it stands.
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
            get { return Strings.CommandCheckDtmInstances_Name; }
        }

        /// <summary>
        /// Command is enabled.
        /// </summary>
        private int _nProjectHandle;
        /// <summary>
        /// The selection checks write these values as out parameters. This command does not use
        /// them for the dialog.
        /// </summary>
        private Guid _objectGuid;
        public bool Enabled
        {
            get
            {
                Initialize();
                // Takes no DTM instance lock and creates no proxy. Only project load and the kind
                // of selection matter.
                if (_fdt != null && _fdt.CheckProjectLoadFinished())
                {
                    // The second check runs, and overwrites the handle and guid, only when the
                    // first returns false. Either a DTM-enabled object or a device object with
                    // children qualifies.
                    if (_fdt.IsSelectedObjectDtmEnabled(out _nProjectHandle, out _objectGuid) || _fdt.SelectedObjectHasChildsAndIsDeviceObject(out _nProjectHandle, out _objectGuid))
                    {
                        return true;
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

            // The dialog lists DtmInstanceController.LockedInstances. ShowDialog blocks until the
            // dialog is closed and uses the frame form as its owner.
            using (DtmInstanceControlForm dialog = new DtmInstanceControlForm())
            {
                dialog.Initialize(DtmInstanceController.LockedInstances, _fdt);
                dialog.ShowDialog(SystemInstances.FrameForm);
            }
        }

        public bool IsVisible(bool bContextMenu)
        {
            // When the instance count is not restricted, the command is hidden everywhere,
            // including context menus.
            if (DtmInstanceController.RestrictDtmInstanceCount)
            {
                if (bContextMenu)
                {
                    Initialize();
                    if (_fdt != null)
                    {
                        // Same selection rule as Enabled. Beyond that, the command is shown only
                        // over a navigator view.
                        if (_fdt.IsSelectedObjectDtmEnabled(out _nProjectHandle, out _objectGuid) || _fdt.SelectedObjectHasChildsAndIsDeviceObject(out _nProjectHandle, out _objectGuid))
                        {
                            INavigatorControl navCtrl = (SystemInstances.Engine.Frame != null) ? SystemInstances.Engine.Frame.ActiveView as INavigatorControl : null;
                            return (navCtrl != null);
                        }
                    }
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
            get { return Strings.CommandCheckDtmInstances_Name; }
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
