/*
 * Hosts an ActiveX control, chosen by the class id string passed in, through the WinForms AxHost
 * base, and keeps the control's object once its interfaces are attached.
 */
using System.Windows.Forms;

namespace PELTELOR.ElreVia.VisualPaintCommands
{
    public class ActiveXControl : System.Windows.Forms.AxHost
    {
        object test;

        public ActiveXControl(string stClassId)
            : base(stClassId)
        {
        }

        protected override void AttachInterfaces()
        {
            base.AttachInterfaces();

            // GetOcx is called only after base.AttachInterfaces has run, so the hosted control's
            // object already exists at this point.
            test = this.GetOcx();
        }
    }
}
