// Part of the stand-in for the platform: the few TD.SandBar menu classes that the parts use (a menu
// bar whose items pop up as context menus), built on Windows Forms' ContextMenuStrip.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace TD.SandBar
{
    public class ToolbarItemBaseCollection : List<ToolbarItemBase>
    {
    }

    public abstract class ToolbarItemBase
    {
        private readonly ToolbarItemBaseCollection _items = new ToolbarItemBaseCollection();

        public string Text { get; set; }
        public Icon Icon { get; set; }
        public Image Image { get; set; }
        public bool BeginGroup { get; set; }
        public bool Checked { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
        public object Tag { get; set; }

        public ToolbarItemBaseCollection Items
        {
            get { return _items; }
        }

        /// <summary>The Windows Forms items of the sub items, with a separator before each group.</summary>
        internal static ToolStripItem[] CreateToolStripItems(IEnumerable<ToolbarItemBase> items)
        {
            List<ToolStripItem> result = new List<ToolStripItem>();
            foreach (ToolbarItemBase item in items)
            {
                if (!item.Visible)
                    continue;
                if (item.BeginGroup && result.Count > 0)
                    result.Add(new ToolStripSeparator());
                result.Add(item.CreateToolStripItem());
            }
            return result.ToArray();
        }

        internal virtual ToolStripItem CreateToolStripItem()
        {
            ToolStripMenuItem menuItem = new ToolStripMenuItem(Text);
            menuItem.Image = Image ?? (Icon != null ? Icon.ToBitmap() : null);
            menuItem.Checked = Checked;
            menuItem.Enabled = Enabled;
            menuItem.DropDownItems.AddRange(CreateToolStripItems(Items));
            // An item with sub items opens them; only an item without any is picked.
            menuItem.Click += (s, e) => { if (!menuItem.HasDropDownItems) OnActivate(EventArgs.Empty); };
            return menuItem;
        }

        public event EventHandler Activate;

        protected virtual void OnActivate(EventArgs e)
        {
            Activate?.Invoke(this, e);
        }
    }

    public class MenuButtonItem : MenuItemBase
    {
        public MenuButtonItem()
        {
        }

        public string ToolTipText { get; set; }

        /// <summary>The key of the item (shown beside it; works while its menu strip is on a form).</summary>
        public Shortcut Shortcut { get; set; }

        internal override ToolStripItem CreateToolStripItem()
        {
            ToolStripMenuItem menuItem = (ToolStripMenuItem)base.CreateToolStripItem();
            menuItem.ToolTipText = ToolTipText;
            if (Shortcut != Shortcut.None)
                menuItem.ShortcutKeys = (Keys)Shortcut;
            return menuItem;
        }

        public MenuButtonItem(string stText)
        {
            Text = stText;
        }

        /// <summary>An item that runs the handler when it is picked.</summary>
        public MenuButtonItem(string stText, EventHandler activate)
        {
            Text = stText;
            Activate += activate;
        }
    }

    /// <summary>A top item of a menu bar; Show pops its items up as a context menu.</summary>
    public class MenuBarItem : MenuItemBase
    {
        public MenuBarItem()
        {
        }

        public MenuBarItem(string stText)
        {
            Text = stText;
        }

        internal void RaiseBeforePopup()
        {
            OnBeforePopup(new MenuPopupEventArgs());
        }

        public void Show(Control control, Point position)
        {
            OnBeforePopup(new MenuPopupEventArgs());
            ContextMenuStrip menu = new ContextMenuStrip();
            menu.Items.AddRange(CreateToolStripItems(Items));
            menu.Closed += (s, e) => control.BeginInvoke(new MethodInvoker(menu.Dispose));
            menu.Show(control, position);
        }
    }

    public class MenuBar : Control
    {
        private readonly ToolbarItemBaseCollection _items = new ToolbarItemBaseCollection();

        public MenuBar()
        {
            // Without items of its own to show, the bar takes no room.
            Visible = false;
        }

        public Guid Guid { get; set; }

        public Form OwnerForm { get; set; }

        /// <summary>How the bar draws (kept; its items show as context menus of Windows Forms).</summary>
        public WhidbeyRenderer Renderer { get; set; }

        public ToolbarItemBaseCollection Items
        {
            get { return _items; }
        }

        /// <summary>Where the buttons of a maximized MDI child show (kept; the bar shows no MDI buttons).</summary>
        public enum MdiButtonDisplayMode
        {
            Never,
            Always,
            Mixed,
            // The trace configuration dialog's (part 064) spelling.
            None = Never
        }

        public MdiButtonDisplayMode MdiButtonDisplay { get; set; }

        public bool ShowMdiSystemMenu { get; set; }

        /// <summary>Whether the bar may be docked elsewhere, moved, resized or torn off (kept; the bar stays
        /// where its form docks it).</summary>
        public bool AllowHorizontalDock { get; set; }
        public bool AllowVerticalDock { get; set; }
        public bool Movable { get; set; }
        public bool Resizable { get; set; }
        public bool Tearable { get; set; }

        private MenuStrip _strip;
        private readonly List<ToolbarItemBase> _shownItems = new List<ToolbarItemBase>();

        /// <summary>Docked at the top of its form, the bar shows its menu items in a menu strip, which
        /// follows the items whenever the program is idle; each menu is filled anew when it opens.</summary>
        protected override void OnDockChanged(EventArgs e)
        {
            base.OnDockChanged(e);
            if (Dock != DockStyle.Top || _strip != null)
                return;
            _strip = new MenuStrip();
            _strip.Dock = DockStyle.Fill;
            Controls.Add(_strip);
            Height = _strip.PreferredSize.Height;
            Visible = true;
            Application.Idle += SyncStrip;
        }

        /// <summary>Docked at the top, the bar claims its room before the controls added after it (a designer adds it
        /// first, which lays it out last, over a control that fills the rest).</summary>
        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            if (Parent != null)
                Parent.ControlAdded += (s, a) => { if (Dock == DockStyle.Top && a.Control != this) SendToBack(); };
        }

        private void SyncStrip(object sender, EventArgs e)
        {
            if (System.Linq.Enumerable.SequenceEqual(_shownItems, _items))
                return;
            _shownItems.Clear();
            _shownItems.AddRange(_items);
            _strip.Items.Clear();
            foreach (ToolbarItemBase item in _items)
            {
                if (!item.Visible)
                    continue;
                ToolStripMenuItem top = new ToolStripMenuItem(item.Text);
                ToolbarItemBase menu = item;
                top.DropDownItems.AddRange(CreateToolStripItems(menu.Items));
                top.DropDownOpening += (s, a) =>
                {
                    if (menu is MenuBarItem)
                        ((MenuBarItem)menu).RaiseBeforePopup();
                    top.DropDownItems.Clear();
                    top.DropDownItems.AddRange(CreateToolStripItems(menu.Items));
                };
                _strip.Items.Add(top);
            }
        }

        private static ToolStripItem[] CreateToolStripItems(IEnumerable<ToolbarItemBase> items)
        {
            return ToolbarItemBase.CreateToolStripItems(items);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _strip != null)
                Application.Idle -= SyncStrip;
            base.Dispose(disposing);
        }

        /// <summary>Makes the menu the control's context menu: it pops up where the control is right-clicked.</summary>
        public void SetSandBarMenu(Control control, MenuBarItem menu)
        {
            control.MouseUp += (s, e) =>
            {
                if (e.Button == MouseButtons.Right)
                    menu.Show(control, e.Location);
            };
        }
    }
}
