// Part of the stand-in for the platform: switches a group of controls so that only the chosen ones are
// enabled (with HideDisabled: visible, the others hidden rather than disabled, so that a caller may show one again).
using System.Collections.Generic;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public class ControlSwitch
    {
        private readonly List<Control> _controls = new List<Control>();

        public bool HideDisabled { get; set; }

        public void AddControl(Control control)
        {
            _controls.Add(control);
        }

        public void Enable(Control control)
        {
            Enable(new Control[] { control });
        }

        public void Enable(Control[] controls)
        {
            List<Control> enabled = new List<Control>(controls);
            foreach (Control control in _controls)
            {
                bool bEnabled = enabled.Contains(control);
                if (HideDisabled)
                    control.Visible = bEnabled;
                else
                    control.Enabled = bEnabled;
            }
        }
    }
}
