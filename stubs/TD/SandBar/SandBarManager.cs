// Part of the stand-in for the platform: the TD.SandBar manager of a form's bars and the containers at
// the form's edges that hold its tool bars (third-party menu library, not served). A container is as
// high (or wide) as the bars in it; an empty one is hidden.
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace TD.SandBar
{
    public class SandBarManager : Component
    {
        public SandBarManager()
        {
        }

        public SandBarManager(IContainer container)
        {
            if (container != null)
                container.Add(this);
        }

        public Form OwnerForm { get; set; }

        public WhidbeyRenderer Renderer { get; set; }
    }

    public class ToolBarContainer : Control
    {
        public ToolBarContainer()
        {
            Visible = false;
        }

        public Guid Guid { get; set; }

        public SandBarManager Manager { get; set; }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            e.Control.SizeChanged += (s, a) => Fit();
            Fit();
        }

        protected override void OnDockChanged(EventArgs e)
        {
            base.OnDockChanged(e);
            Fit();
        }

        private void Fit()
        {
            Visible = Controls.Count > 0;
            if (Dock == DockStyle.Left || Dock == DockStyle.Right)
                Width = Controls.Cast<Control>().Sum(c => c.Width);
            else
                Height = Controls.Cast<Control>().Sum(c => c.Height);
        }
    }
}
