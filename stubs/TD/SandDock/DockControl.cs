// Part of the stand-in for the platform: the TD.SandDock windows (third-party docking library, not
// served): a dock control is shown on a tab page; a dockable window in a dock container at an edge of
// the form, a tabbed document among the manager's documents. Closing takes the page away.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TD.SandDock
{
    /// <summary>
    /// Each dock control sits on its own tab page and finds the tab control that shows it through
    /// Tabs: for a dockable window, its container's tabs; for a tabbed document, its manager's
    /// document tabs. Open adds and selects the page, and Close removes it, raises Closed and may
    /// hide a container left empty.
    /// </summary>
    public abstract class DockControl : ContainerControl
    {
        private readonly TabPage _page = new TabPage();

        protected DockControl()
        {
            Dock = DockStyle.Fill;
            _page.Controls.Add(this);
        }

        public Guid Guid { get; set; }

        public Image TabImage { get; set; }

        public Control PrimaryControl { get; set; }

        public SandDockManager Manager { get; set; }

        public string TabText
        {
            get { return _page.Text; }
            set { _page.Text = value; }
        }

        internal TabPage Page
        {
            get { return _page; }
        }

        /// <summary>The tab control that shows the control.</summary>
        internal abstract TabControl Tabs { get; }

        public bool IsOpen
        {
            get { return Tabs != null && Tabs.TabPages.Contains(_page); }
        }

        public event EventHandler Closed;

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            _page.Text = Text;
        }

        public void Open(WindowOpenMethod method)
        {
            TabControl tabs = Tabs;
            if (tabs == null)
                return;
            if (!tabs.TabPages.Contains(_page))
                tabs.TabPages.Add(_page);
            tabs.Parent.Visible = true;
            tabs.SelectedTab = _page;
            if (method == WindowOpenMethod.OnScreenActivate)
                (PrimaryControl ?? (Control)this).Focus();
        }

        public void Close()
        {
            TabControl tabs = Tabs;
            if (tabs == null || !tabs.TabPages.Contains(_page))
                return;
            tabs.TabPages.Remove(_page);
            OnClosed(EventArgs.Empty);
        }

        protected virtual void OnClosed(EventArgs e)
        {
            Closed?.Invoke(this, e);
        }
    }

    public class DockableWindow : DockControl
    {
        internal DockContainer Container { get; set; }

        internal override TabControl Tabs
        {
            get { return Container == null ? null : Container.Tabs; }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            if (Container != null)
                Container.HideWhenEmpty();
        }
    }

    public class TabbedDocument : DockControl
    {
        public TabbedDocument(SandDockManager manager, Control control, string stText)
        {
            Manager = manager;
            control.Dock = DockStyle.Fill;
            Controls.Add(control);
            Text = stText;
        }

        internal override TabControl Tabs
        {
            get { return Manager.Documents; }
        }
    }
}
