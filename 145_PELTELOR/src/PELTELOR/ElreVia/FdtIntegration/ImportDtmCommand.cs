using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using System.Drawing;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.NavigatorControl;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Core.Commands;

namespace PELTELOR.ElreVia.FdtIntegration
{
    /// <summary>
    /// Command for DTM import
    /// </summary>
    [TypeGuid("{90105DD8-2E8F-410a-9774-AFC90030B8EC}")]
    public class ImportDtmCommand : IStandardCommand
    {
        /// <summary>
        /// Batch name
        /// </summary>
        private static readonly string[] BATCH_COMMAND = new string[] { "fdt", "importdtm" };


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
            get { return Strings.CommandImportDtm_Name; }
        }

        /// <summary>
        /// Command is enabled.
        /// </summary>
        private int _nProjectHandle;
        /// <summary>
        /// Filled only by IsSelectedObjectDtmHost. ExecuteBatch imports into whatever the last call
        /// left here.
        /// </summary>
        private Guid _objectGuid;
        public bool Enabled
        {
            get
            {
                Initialize();
                // Import needs the selection to be a DTM host, not a DTM-enabled object. There is
                // no lock, proxy or state check, only project load.
                if (_fdt != null && _fdt.CheckProjectLoadFinished() && _fdt.IsSelectedObjectDtmHost(out _nProjectHandle, out _objectGuid))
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
            Guid parentObject;
            string strValue;
            // The target is the handle and guid from the last Enabled or IsVisible call. The
            // returned parent object and string are not used afterwards.
            if (_fdt != null)
                _fdt.DtmImport(_nProjectHandle, _objectGuid, false, string.Empty, out parentObject, out strValue);
        }

        public bool IsVisible(bool bContextMenu)
        {
            if (bContextMenu)
            {
                Initialize();
                // The navigator view is checked first. The host check, which refreshes the handle
                // and guid, runs only inside a navigator view.
                INavigatorControl navCtrl = (SystemInstances.Engine.Frame != null) ? SystemInstances.Engine.Frame.ActiveView as INavigatorControl : null;
                return (navCtrl != null && _fdt != null && _fdt.IsSelectedObjectDtmHost(out _nProjectHandle, out _objectGuid));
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
            get { return Strings.CommandImportDtm_Name; }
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
