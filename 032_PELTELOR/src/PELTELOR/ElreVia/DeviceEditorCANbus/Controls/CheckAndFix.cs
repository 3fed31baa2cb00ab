/*
 * Runs the CANopen bus check once, while the dialog is built, with only the timing check switched
 * on, and lists the error text of each timing error it finds. The fix button passes that same
 * check result and its cycle time to TimingCorrector, then closes the dialog with OK. The close
 * button closes it with Cancel, so the caller can tell from the result whether a fix ran.
 */
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorCANbus.Controls
{
    /// <summary>
    /// The "check and fix" dialog of the CANopen manager: lists the timing errors that the bus check
    /// finds for the manager's bus; its button fixes them (TimingCorrector).
    /// </summary>
    public class CheckAndFix : Form
    {
        private readonly CheckCANbusSettings _check = new CheckCANbusSettings();
        private readonly ListBox _lbErrors = new ListBox();
        private readonly Button _btFix = new Button();
        private readonly Button _btClose = new Button();

        public CheckAndFix(IDeviceObject master)
        {
            // Only bTimingCheck is set, so liTimingErrors is the list the dialog reads. The check
            // must run before the list is filled and before the fix button's state is decided.
            CheckCANbusSettings.CheckSpecification checks = new CheckCANbusSettings.CheckSpecification();
            checks.bTimingCheck = true;
            _check.CheckErrors(master, checks);

            Text = Strings.FixTimings;
            ClientSize = new Size(520, 300);
            _lbErrors.Dock = DockStyle.Top;
            _lbErrors.Height = 250;
            foreach (TimingError error in _check.liTimingErrors)
                _lbErrors.Items.Add(error.ErrorText);
            // A placeholder line keeps an empty list from looking blank. The button state below
            // reads the error list, not the list items, so the placeholder does not enable fixing.
            if (_lbErrors.Items.Count == 0)
                _lbErrors.Items.Add(Strings.NoError);
            _btFix.Text = Strings.FixTimings;
            _btFix.Location = new Point(300, 264);
            _btFix.Size = new Size(100, 24);
            _btFix.Enabled = _check.liTimingErrors.Count > 0;
            _btFix.Click += delegate
            {
                TimingCorrector.FixTimings(_check, _check.CycleTime);
                // Setting DialogResult on a modal form closes it, so the caller sees OK only after
                // FixTimings has returned.
                DialogResult = DialogResult.OK;
            };
            _btClose.Text = "Close";
            _btClose.Location = new Point(410, 264);
            _btClose.Size = new Size(100, 24);
            _btClose.DialogResult = DialogResult.Cancel;
            // Pressing Escape also closes the dialog with Cancel, through this button.
            CancelButton = _btClose;
            Controls.Add(_lbErrors);
            Controls.Add(_btFix);
            Controls.Add(_btClose);
        }
    }
}
