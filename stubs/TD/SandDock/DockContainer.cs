// Part of the stand-in for the platform: a TD.SandDock dock container at an edge of the form (third-party
// docking library, not served): its dockable windows are the tabs of a tab control; ContentSize is its
// width (docked left or right) or height; the layout system names the window selected first.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace TD.SandDock
{
    /// <summary>
    /// A dock container shows each dockable window added to it as a tab page of its own tab
    /// control, passes its manager to those windows and registers them with it, selects the tab of
    /// the layout's first selected window, and sizes itself to ContentSize across the edge it is
    /// docked to.
    /// </summary>
    public abstract class LayoutSystemBase
    {
        internal abstract DockControl SelectedControl { get; }
    }

    public class ControlLayoutSystem : LayoutSystemBase
    {
        private readonly DockControl _selected;

        public ControlLayoutSystem(SizeF size, DockControl[] controls, DockControl selectedControl)
        {
            Controls = controls;
            _selected = selectedControl;
        }

        public DockControl[] Controls { get; private set; }

        internal override DockControl SelectedControl
        {
            get { return _selected; }
        }
    }

    public class SplitLayoutSystem : LayoutSystemBase
    {
        public SplitLayoutSystem(SizeF size, Orientation orientation, LayoutSystemBase[] children)
        {
            Orientation = orientation;
            Children = children;
        }

        public Orientation Orientation { get; private set; }

        public LayoutSystemBase[] Children { get; private set; }

        internal override DockControl SelectedControl
        {
            get { return Children.Select(c => c.SelectedControl).FirstOrDefault(c => c != null); }
        }
    }

    public class DockContainer : Control
    {
        private readonly TabControl _tabs = new TabControl();
        private int _nContentSize = 200;
        private SandDockManager _manager;
        private LayoutSystemBase _layout;

        public DockContainer()
        {
            _tabs.Dock = DockStyle.Fill;
            base.Controls.Add(_tabs);
        }

        internal TabControl Tabs
        {
            get { return _tabs; }
        }

        public int ContentSize
        {
            get { return _nContentSize; }
            set
            {
                _nContentSize = value;
                Fit();
            }
        }

        public SandDockManager Manager
        {
            get { return _manager; }
            set
            {
                _manager = value;
                foreach (DockableWindow window in _tabs.TabPages.Cast<TabPage>().SelectMany(p => p.Controls.OfType<DockableWindow>()))
                {
                    window.Manager = value;
                    if (value != null && !value.Windows.Contains(window))
                        value.Windows.Add(window);
                }
            }
        }

        public LayoutSystemBase LayoutSystem
        {
            get { return _layout; }
            set
            {
                _layout = value;
                DockControl selected = value == null ? null : value.SelectedControl;
                if (selected != null && _tabs.TabPages.Contains(((DockableWindow)selected).Page))
                    _tabs.SelectedTab = ((DockableWindow)selected).Page;
            }
        }

        /// <summary>A dockable window added to the container becomes one of its tabs.</summary>
        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            DockableWindow window = e.Control as DockableWindow;
            if (window == null)
                return;
            base.Controls.Remove(window);
            window.Container = this;
            window.Manager = _manager;
            window.Page.Controls.Add(window);
            _tabs.TabPages.Add(window.Page);
            if (_manager != null && !_manager.Windows.Contains(window))
                _manager.Windows.Add(window);
        }

        internal void HideWhenEmpty()
        {
            if (_tabs.TabPages.Count == 0)
                Visible = false;
        }

        protected override void OnDockChanged(EventArgs e)
        {
            base.OnDockChanged(e);
            Fit();
        }

        private void Fit()
        {
            if (Dock == DockStyle.Left || Dock == DockStyle.Right)
                Width = _nContentSize;
            else if (Dock == DockStyle.Top || Dock == DockStyle.Bottom)
                Height = _nContentSize;
        }
    }
}
