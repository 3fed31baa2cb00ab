// Part of the stand-in for the platform: UI helpers of PELTELOR.ElreVia.Utilities (the controls that hold the focus).
using System.Collections.Generic;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Utilities
{
    public static class UIHelper
    {
        /// <summary>The control that has the focus, followed by each of its parents up to its form;
        /// an empty array when no control of this application has the focus.</summary>
        public static Control[] GetFocusedControls()
        {
            List<Control> chain = new List<Control>();
            foreach (Form form in Application.OpenForms)
            {
                if (!form.ContainsFocus)
                    continue;
                Control focused = form;
                while (!focused.Focused)
                {
                    Control next = null;
                    foreach (Control child in focused.Controls)
                    {
                        if (child.ContainsFocus)
                        {
                            next = child;
                            break;
                        }
                    }
                    if (next == null)
                        break;
                    focused = next;
                }
                for (Control c = focused; c != null; c = c.Parent)
                    chain.Add(c);
                break;
            }
            return chain.ToArray();
        }
    }
}
