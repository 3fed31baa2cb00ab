// Part of the stand-in for the platform: the TD.SandBar toolbar with buttons and combo boxes that the
// parts' views put above their contents, built on Windows Forms' ToolStrip.
using System;
using System.Linq;
using System.Windows.Forms;

namespace TD.SandBar
{
    public enum ToolBarOverflow
    {
        None,
        WhenCustom,
        Show,
        Hide
    }

    public class WhidbeyRenderer
    {
    }

    /// <summary>When a button flips its Checked state by itself.</summary>
    public enum AutoToggleType
    {
        None,
        OnActivate,
        Toggle
    }

    public class ButtonItem : ToolbarItemBase
    {
        public AutoToggleType AutoToggle { get; set; }

        /// <summary>The colour of the button's text.</summary>
        public System.Drawing.Color ForeColor
        {
            get { return _foreColor; }
            set
            {
                _foreColor = value;
                if (_button != null)
                    _button.ForeColor = value;
            }
        }

        private System.Drawing.Color _foreColor = System.Drawing.SystemColors.ControlText;

        private ToolStripButton _button;

        /// <summary>Where the button is on its toolbar, empty while it is not shown (the data source editor, part 151, opens a menu below it).</summary>
        public System.Drawing.Rectangle ButtonBounds
        {
            get { return _button != null ? _button.Bounds : System.Drawing.Rectangle.Empty; }
        }

        internal ToolStripItem CreateToolbarItem()
        {
            _button = new ToolStripButton(Text, Image ?? (Icon != null ? Icon.ToBitmap() : null));
            // A button shows its image and its text, where it has them.
            _button.DisplayStyle = _button.Image == null ? ToolStripItemDisplayStyle.Text
                : string.IsNullOrEmpty(Text) ? ToolStripItemDisplayStyle.Image : ToolStripItemDisplayStyle.ImageAndText;
            _button.Checked = Checked;
            _button.ToolTipText = ToolTipText;
            _button.Enabled = Enabled;
            _button.ForeColor = _foreColor;
            _button.Click += (s, e) =>
            {
                if (AutoToggle != AutoToggleType.None)
                    Checked = !Checked;
                OnActivate(EventArgs.Empty);
            };
            return _button;
        }

        public new bool Enabled
        {
            get { return base.Enabled; }
            set
            {
                base.Enabled = value;
                if (_button != null)
                    _button.Enabled = value;
            }
        }

        /// <summary>A checked button is drawn pressed.</summary>
        public new bool Checked
        {
            get { return base.Checked; }
            set
            {
                base.Checked = value;
                if (_button != null)
                    _button.Checked = value;
            }
        }

        /// <summary>The tip of the button (its text where none is set).</summary>
        public string ToolTipText
        {
            get { return _stToolTipText ?? Text; }
            set
            {
                _stToolTipText = value;
                if (_button != null)
                    _button.ToolTipText = ToolTipText;
            }
        }

        private string _stToolTipText;

        /// <summary>Runs the button's action as picking it does.</summary>
        public void PerformActivate()
        {
            PerformClick();
        }

        /// <summary>Runs the button's action as a click does.</summary>
        public void PerformClick()
        {
            if (Enabled)
                OnActivate(EventArgs.Empty);
        }
    }

    public class ComboBoxItem : ToolbarItemBase
    {
        private readonly ComboBox _comboBox = new HostedComboBox();

        /// <summary>A selection that the removal of an item moves raises no SelectedIndexChanged, as in the Windows combo box
        /// (Mono's raises it, which 136's name history took for a new choice, again and again: a stack overflow).</summary>
        private class HostedComboBox : ComboBox
        {
            protected override void OnSelectedIndexChanged(EventArgs e)
            {
                if (!new System.Diagnostics.StackTrace().GetFrames().Any(f => f.GetMethod().Name == "RemoveAt" && f.GetMethod().DeclaringType == typeof(ObjectCollection)))
                    base.OnSelectedIndexChanged(e);
            }
        }

        public int ControlHeight { get; set; }

        public int MinimumControlWidth
        {
            get { return _comboBox.Width; }
            set { _comboBox.Width = value; }
        }

        public ComboBoxStyle DropDownStyle
        {
            get { return _comboBox.DropDownStyle; }
            set { _comboBox.DropDownStyle = value; }
        }

        /// <summary>Whether the combo box takes the room left on the bar (shared with the other stretched ones).</summary>
        public bool Stretch { get; set; }

        /// <summary>The combo box's items (not the bar items of the base).</summary>
        public new ComboBox.ObjectCollection Items
        {
            get { return _comboBox.Items; }
        }

        public ComboBox ComboBox
        {
            get { return _comboBox; }
        }

        public string ControlText
        {
            get { return _comboBox.Text; }
            set { _comboBox.Text = value; }
        }

        internal ToolStripItem CreateToolbarItem()
        {
            return new ToolStripControlHost(_comboBox);
        }
    }

    /// <summary>A text on the bar; its text may change while the bar shows.</summary>
    public class LabelItem : ToolbarItemBase
    {
        private ToolStripLabel _label;

        internal ToolStripItem CreateToolbarItem()
        {
            _label = new ToolStripLabel(Text);
            if (Font != null)
                _label.Font = Font;
            return _label;
        }

        public System.Drawing.Font Font { get; set; }

        /// <summary>Whether the label takes the room left on the bar (kept; the strip does not stretch it).</summary>
        public bool Stretch { get; set; }

        public new string Text
        {
            get { return base.Text; }
            set
            {
                base.Text = value;
                if (_label != null)
                    _label.Text = value;
            }
        }
    }

    public class ToolBar : Control
    {
        private readonly ToolbarItemBaseCollection _items = new ToolbarItemBaseCollection();
        private readonly ToolStrip _strip = new ToolStrip();
        private bool _bFilled;
        /// <summary>The stretched combo boxes on the strip, each with its least width.</summary>
        private readonly System.Collections.Generic.Dictionary<ToolStripItem, int> _stretched = new System.Collections.Generic.Dictionary<ToolStripItem, int>();

        public ToolBar()
        {
            Dock = DockStyle.Top;
            _strip.Dock = DockStyle.Fill;
            _strip.GripStyle = ToolStripGripStyle.Hidden;
            Controls.Add(_strip);
            Height = _strip.PreferredSize.Height + 4;
        }

        public Guid Guid { get; set; }

        public ToolBarOverflow Overflow { get; set; }

        public WhidbeyRenderer Renderer { get; set; }

        /// <summary>The bar's row in its container, whether it offers the customize button, may be moved or
        /// torn off: kept (the bar stays where its container puts it).</summary>
        public int DockLine { get; set; }

        public bool DrawActionsButton { get; set; }

        public bool Movable { get; set; }

        public bool Tearable { get; set; }

        public ToolbarItemBaseCollection Items
        {
            get { return _items; }
        }

        /// <summary>The designer adds the items before the bar to its form: the strip is filled then (or,
        /// where the bar is put into its container first, when it is created).</summary>
        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            Fill();
        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            Fill();
        }

        private void Fill()
        {
            if (_bFilled || _items.Count == 0)
                return;
            _bFilled = true;
            foreach (ToolbarItemBase item in _items)
            {
                if (!item.Visible)
                    continue;
                if (item.BeginGroup && _strip.Items.Count > 0)
                    _strip.Items.Add(new ToolStripSeparator());
                if (item is ButtonItem)
                    _strip.Items.Add(((ButtonItem)item).CreateToolbarItem());
                else if (item is ComboBoxItem)
                {
                    ToolStripItem host = ((ComboBoxItem)item).CreateToolbarItem();
                    _strip.Items.Add(host);
                    if (((ComboBoxItem)item).Stretch)
                    {
                        _stretched[host] = host.Width;
                        ((ComboBoxItem)item).ComboBox.TextChanged += (s, e) => StretchItems();
                    }
                }
                else if (item is LabelItem)
                    _strip.Items.Add(((LabelItem)item).CreateToolbarItem());
            }
            Height = _strip.PreferredSize.Height + 4;
            if (_stretched.Count > 0)
            {
                _strip.SizeChanged += (s, e) => StretchItems();
                _strip.VisibleChanged += (s, e) => StretchItems();
                StretchItems();
            }
        }

        /// <summary>The stretched combo boxes share the width that the other items leave on the bar, each at least as
        /// wide as its longest entry (else its text was cut, as the Log page's "&lt;All components&gt;").</summary>
        private void StretchItems()
        {
            int nFree = _strip.DisplayRectangle.Width;
            foreach (ToolStripItem item in _strip.Items)
                nFree -= _stretched.ContainsKey(item) ? item.Margin.Horizontal : item.Width + item.Margin.Horizontal;
            foreach (System.Collections.Generic.KeyValuePair<ToolStripItem, int> stretched in _stretched)
            {
                ComboBox box = (ComboBox)((ToolStripControlHost)stretched.Key).Control;
                int nFit = stretched.Value;
                foreach (object entry in box.Items)
                    nFit = Math.Max(nFit, TextRenderer.MeasureText(box.GetItemText(entry), box.Font).Width + SystemInformation.VerticalScrollBarWidth + 8);
                stretched.Key.Width = Math.Max(nFit, nFree / _stretched.Count);
            }
        }
    }
}
