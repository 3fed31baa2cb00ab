/*
 * Keeps its own record of which controls show an error and enables the associated control only
 * while that record is empty. Each SetError call and each SetAssociatedControl call re-evaluates
 * that state.
 */
using System.Windows.Forms;

namespace PELTELOR.ElreVia.DeviceEditorCANbus.Controls
{
    /// <summary>
    /// An error provider that enables its associated control (the dialog's OK button) only while
    /// no control shows an error.
    /// </summary>
    public class ExtendedErrorProvider : ErrorProvider
    {
        private Control _associatedControl;
        private readonly System.Collections.Generic.Dictionary<Control, string> _errors = new System.Collections.Generic.Dictionary<Control, string>();

        public void SetAssociatedControl(Control control)
        {
            _associatedControl = control;
            UpdateAssociatedControl();
        }

        /// <summary>
        /// This hides the base method rather than overriding it, so a call made through an
        /// ErrorProvider reference skips the record. A null or empty text clears the control's
        /// entry; when two controls are in error, both must be cleared before the associated
        /// control is enabled.
        /// </summary>
        public new void SetError(Control control, string value)
        {
            base.SetError(control, value);
            if (string.IsNullOrEmpty(value))
                _errors.Remove(control);
            else
                _errors[control] = value;
            UpdateAssociatedControl();
        }

        private void UpdateAssociatedControl()
        {
            if (_associatedControl != null)
                _associatedControl.Enabled = _errors.Count == 0;
        }
    }
}
