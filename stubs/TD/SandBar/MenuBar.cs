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
            menuItem.Click += (s, e) => OnActivate(EventArgs.Empty);
            return menuItem;
        }

        public event EventHandler Activate;

        protected virtual void OnActivate(EventArgs e)
        {
            Activate?.Invoke(this, e);
        }
    }

    public class MenuButtonItem : ToolbarItemBase
    {
        public MenuButtonItem()
        {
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
