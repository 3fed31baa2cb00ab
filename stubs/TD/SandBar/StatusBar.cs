// Part of the stand-in for the platform: the TD.SandBar status bar and its text items (third-party menu
// library, not served), built on Windows Forms' StatusStrip.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TD.SandBar
{
    /// <summary>A text field of a status bar; its text and colour may change while the bar shows.</summary>
    public class StatusBarItem : ToolbarItemBase
    {
        private ToolStripStatusLabel _label;
        private Color _foreColor = SystemColors.ControlText;

        /// <summary>The least width of the field in pixels.</summary>
        public int MinimumSize { get; set; }

        /// <summary>Whether the field takes the room left on the bar.</summary>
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

        public Color ForeColor
        {
            get { return _foreColor; }
            set
            {
                _foreColor = value;
                if (_label != null)
                    _label.ForeColor = value;
            }
        }

        internal ToolStripItem CreateStatusItem()
        {
            _label = new ToolStripStatusLabel(Text);
            _label.ForeColor = _foreColor;
            _label.Spring = Stretch;
            if (MinimumSize > 0)
            {
                _label.AutoSize = false;
                _label.Width = MinimumSize;
            }
            return _label;
        }
    }

    public class StatusBar : Control
    {
        private readonly ToolbarItemBaseCollection _items = new ToolbarItemBaseCollection();
        private readonly StatusStrip _strip = new StatusStrip();
        private bool _bFilled;

        public StatusBar()
        {
            Dock = DockStyle.Bottom;
            _strip.Dock = DockStyle.Fill;
            _strip.SizingGrip = false;
            Controls.Add(_strip);
            Height = _strip.PreferredSize.Height;
        }

        public Guid Guid { get; set; }

        /// <summary>The form whose status this bar shows (null: the bar stands in its control).</summary>
        public Form OwnerForm { get; set; }

        public ToolbarItemBaseCollection Items
        {
            get { return _items; }
        }

        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            Fill();
        }

        private void Fill()
        {
            if (_bFilled)
                return;
            _bFilled = true;
            foreach (ToolbarItemBase item in _items)
            {
                if (item.Visible && item is StatusBarItem)
                    _strip.Items.Add(((StatusBarItem)item).CreateStatusItem());
            }
            Height = _strip.PreferredSize.Height;
        }
    }
}
