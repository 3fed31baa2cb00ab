/*
 * Lets the user pick DTM instances to dispose of and disposes of them when the close button is
 * pressed. Rows can be picked one by one through each row's ForceDispose flag, or all at once
 * through the unlock-all box. Initialize must run before the form is shown: it binds a
 * DtmInstanceModel over the given instances to the tree table and sets the limit and memory
 * labels. The close handler walks the model's rows, calls DtmInstanceController, forces a garbage
 * collection and logs memory before and after.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Components;
using static PELTELOR.ElreVia.Core.SystemInstances;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.FdtCommunicationManager;
using OEMFDTContainer.Runtime;


namespace PELTELOR.ElreVia.FdtIntegration
{
    public partial class DtmInstanceControlForm : Form
    {
        List<DtmInstance> _dtmInstances;
        FdtIntegration _fdt;
        bool _bNeedToWarn = true;

        public DtmInstanceControlForm()
        {
            InitializeComponent();
        }

        internal void Initialize(List<DtmInstance> dtmInstances, FdtIntegration fdt)
        {
            _dtmInstances = dtmInstances;
            _fdt = fdt;
            // Argument 0 of the format is the controller's minimum free memory and argument 1 the
            // number of instances allowed.
            _lbMaxNumber.Text = string.Format(Strings.MaxNumberOfDtms, DtmInstanceController.MinimumFreeMemory, DtmInstanceController.NumberOfDtmInstancesAllowed);
            _instanceView.Model = new DtmInstanceModel(dtmInstances, fdt);
            _instanceView.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            _instanceView.KeepColumnWidthsAdjusted = true;
            _lbMemoryRestriction.Visible = false;

            if (FdtHelper.GetOemProductName() == FdtConstants.OEM_NAME_SOMACHINE)
            {
                _cbUnlockAll.Visible = false;
            }

            // The memory note appears only when no instance is listed and the free memory check
            // still fails.
            if (_instanceView.Model.Sentinel.ChildCount == 0 && !DtmInstanceController.CheckMinimumFreeMemory())
            {
                _lbMemoryRestriction.Visible = true;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        private void _closeButton_Click(object sender, EventArgs e)
        {
            _cbUnlockAll.Enabled = false;
            _instanceView.Enabled = false;
            _closeButton.Enabled = false;
            // GetTotalMemory(true) waits for a collection before measuring, and integer division
            // by 1024 gives whole kilobytes, e.g. 5,000,000 bytes logs 4882.
            long totalMemory = GC.GetTotalMemory(true) / 1024;
            FdtHelper.LogFdtMessage(LogEventTypeEnum.Info, "DtmInstanceControlForm", "Total allocated memory before disposing of DTMs: " + totalMemory.ToString());
            DtmInstanceController.ResetWarning();
            // IsDisposing stays true across the whole try block and is cleared in finally even if
            // a disposal throws.
            DtmInstanceController.IsDisposing = true;
            try
            {
                if (_cbUnlockAll.Checked == true)
                {
                    Cursor = Cursors.WaitCursor;
                    DtmInstanceController.DisposeAllDtmInstances();
                    DtmInstanceController.ActivateWarning();
                }
                else
                {
                    // Only rows with ForceDispose set are handled; each is cleared from the
                    // controller before its instance is disposed, and the warning is re-armed
                    // after each one.
                    for (int i = 0; i < _instanceView.Model.Sentinel.ChildCount; i++)
                    {
                        DtmInstanceNode node = _instanceView.Model.Sentinel.GetChild(i) as DtmInstanceNode;
                        if (node.ForceDispose == true)
                        {
                            Cursor = Cursors.WaitCursor;
                            FdtHelper.LogFdtMessage(LogEventTypeEnum.Normal, ToString(), _fdt.GetDtmDeviceTreeName(node.DtmObjectGuid, true) + Strings.DisposingDtmInProgress);
                            DtmInstanceController.ClearDtmInstance(node.DtmObjectGuid);
                            DtmInstanceController.DisposeDtmInstance(node.DtmObjectGuid);
                            DtmInstanceController.ActivateWarning();
                        }
                    }
                }
            }
            finally
            {
                DtmInstanceController.IsDisposing = false;
                // The forced full collection lets the second measurement show what disposal
                // released; Close sits in finally, so the form closes whether or not disposal
                // succeeded.
                GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
                totalMemory = GC.GetTotalMemory(true) / 1024;
                FdtHelper.LogFdtMessage(LogEventTypeEnum.Info, "DtmInstanceControlForm", "Total allocated memory after garbage collection: " + totalMemory.ToString());
                Cursor = Cursors.Default;
                Close();
            }
        }

        private void _cbUnlockAll_CheckedChanged(object sender, EventArgs e)
        {
            // The flag is cleared after the first change in either direction, so the data loss
            // warning appears at most once per form.
            if (_bNeedToWarn && _cbUnlockAll.Checked)
            {
                Engine.MessageService.Warning(Strings.WarningDisposeAllDtmsDataLoss);
            }
            _bNeedToWarn = false;
        }
    }
}
