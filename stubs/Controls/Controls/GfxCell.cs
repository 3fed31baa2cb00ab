// Part of the stand-in for the platform: a cell of the graphic editor control (PELTELOR.ElreVia.Controls.Controls).
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
    /// <summary>
    /// A rectangle on the canvas of a GfxEdControl. Its location is relative to its parent cell
    /// (or to the canvas for a top-level cell); it paints itself in canvas coordinates.
    /// </summary>
    public class GfxCell
    {
        private Point _location;
        private Size _size;
        private GfxCell _parent;
        private GfxEdControl _control;
        private GfxCellCollection _cells;
        private GfxCellAttributes _attributes;
        private bool _bSelected;
        private object _tag;
        private string _stText = string.Empty;
        private bool _bLocalVisible = true;
        private bool _bLocalEnabled = true;

        public event EventHandler Click;
        public event EventHandler DoubleClick;
        public event EventHandler<GfxCellTextChangedEventArgs> TextChanged;

        public GfxCell()
        {
            _cells = new GfxCellCollection(null, this);
        }

        internal void SetParent(GfxCell parent)
        {
            _parent = parent;
        }

        internal void SetControl(GfxEdControl control)
        {
            _control = control;
        }

        public GfxCell Parent
        {
            get { return _parent; }
        }

        public GfxEdControl Control
        {
            get { return _parent != null ? _parent.Control : _control; }
        }

        public GfxCellCollection Cells
        {
            get { return _cells; }
        }

        public bool HasChildren
        {
            get { return Cells.Count > 0; }
        }

        public object Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }

        public GfxCellAttributes Attributes
        {
            get { return _attributes; }
            set { _attributes = value; Invalidate(); }
        }

        public virtual string Text
        {
            get { return _stText; }
            set
            {
                string stOld = _stText;
                _stText = value ?? string.Empty;
                if (stOld != _stText)
                {
                    OnTextChanged(new GfxCellTextChangedEventArgs(this, stOld));
                    Invalidate();
                }
            }
        }

        public Font Font
        {
            get
            {
                if (_attributes != null && _attributes.Font != null)
                    return _attributes.Font;
                GfxEdControl control = Control;
                return control != null ? control.Font : System.Windows.Forms.Control.DefaultFont;
            }
        }

        public Color ForeColor
        {
            get { return _attributes != null ? _attributes.ForeColor : SystemColors.WindowText; }
        }

        public Color BackColor
        {
            get { return _attributes != null ? _attributes.BackColor : Color.Transparent; }
        }

        public Point Location
        {
            get { return _location; }
            set { _location = value; Invalidate(); }
        }

        public Size Size
        {
            get { return _size; }
            set { _size = value; Invalidate(); }
        }

        public int Left
        {
            get { return _location.X; }
            set { Location = new Point(value, _location.Y); }
        }

        public int Top
        {
            get { return _location.Y; }
            set { Location = new Point(_location.X, value); }
        }

        public int Width
        {
            get { return _size.Width; }
            set { Size = new Size(value, _size.Height); }
        }

        public int Height
        {
            get { return _size.Height; }
            set { Size = new Size(_size.Width, value); }
        }

        public int Right
        {
            get { return _location.X + _size.Width; }
        }

        public int Bottom
        {
            get { return _location.Y + _size.Height; }
        }

        /// <summary>The bounds relative to the parent cell.</summary>
        public Rectangle Bounds
        {
            get { return new Rectangle(_location, _size); }
            set { _location = value.Location; _size = value.Size; Invalidate(); }
        }

        /// <summary>The bounds on the canvas.</summary>
        public Rectangle AbsoluteBounds
        {
            get { return new Rectangle(AbsoluteLocation, _size); }
        }

        public Point AbsoluteLocation
        {
            get
            {
                if (_parent == null)
                    return _location;
                Point p = _parent.AbsoluteLocation;
                return new Point(p.X + _location.X, p.Y + _location.Y);
            }
        }

        /// <summary>The area the cell paints, relative to its location.</summary>
        public virtual Rectangle DisplayRectangle
        {
            get { return Rectangle.Union(new Rectangle(Point.Empty, _size), DisplayRectangleChildren); }
        }

        /// <summary>The union of the children's display areas, relative to this cell's location.</summary>
        public Rectangle DisplayRectangleChildren
        {
            get
            {
                Rectangle rc = Rectangle.Empty;
                foreach (GfxCell child in _cells)
                {
                    Rectangle r = child.DisplayRectangle;
                    r.Offset(child.Location);
                    rc = rc.IsEmpty ? r : Rectangle.Union(rc, r);
                }
                return rc;
            }
        }

        /// <summary>The area the cell paints, on the canvas.</summary>
        public Rectangle AbsoluteDisplayRectangle
        {
            get
            {
                Rectangle r = DisplayRectangle;
                r.Offset(AbsoluteLocation);
                return r;
            }
        }

        public virtual Size PreferredSize
        {
            get { return _size; }
        }

        public virtual bool UserCanMove
        {
            get { return false; }
        }

        public virtual bool UserCanResize
        {
            get { return false; }
        }

        public virtual bool UserCanSelect
        {
            get { return true; }
        }

        /// <summary>Whether the cell itself is shown (its parents aside).</summary>
        public bool LocalVisible
        {
            get { return _bLocalVisible; }
            set { _bLocalVisible = value; Invalidate(); }
        }

        /// <summary>Whether the cell itself takes input (its parents aside).</summary>
        public bool LocalEnabled
        {
            get { return _bLocalEnabled; }
            set { _bLocalEnabled = value; }
        }

        /// <summary>Shown: the cell and all its parents are locally visible.</summary>
        public bool Visible
        {
            get { return _bLocalVisible && (_parent == null || _parent.Visible); }
        }

        public bool Enabled
        {
            get { return _bLocalEnabled && (_parent == null || _parent.Enabled); }
        }

        public void Refresh()
        {
            Invalidate();
        }

        public bool Selected
        {
            get { return _bSelected; }
            set
            {
                if (_bSelected == value)
                    return;
                _bSelected = value;
                GfxEdControl control = Control;
                if (control != null)
                    control.OnCellSelectionChanged(this);
                Invalidate();
            }
        }

        public bool Focused
        {
            get
            {
                GfxEdControl control = Control;
                return control != null && control.FocusedCell == this;
            }
        }

        public bool Hovered
        {
            get
            {
                GfxEdControl control = Control;
                return control != null && control.HoveredCell == this;
            }
        }

        public bool Contains(Point canvasPoint)
        {
            return Visible && AbsoluteBounds.Contains(canvasPoint);
        }

        public void Invalidate()
        {
            GfxEdControl control = Control;
            if (control != null)
                control.InvalidateCell(this);
        }

        /// <summary>Paints the cell and its children (in canvas coordinates).</summary>
        internal void Paint(PaintEventArgs e)
        {
            if (!_bLocalVisible)
                return;
            OnPaintBelowCellLayer(e);
            OnPaintCellLayer(e);
            foreach (GfxCell child in _cells)
                child.Paint(e);
            OnPaintAboveCellLayer(e);
        }

        /// <summary>Paints below the cell (connection lines drawn under it).</summary>
        protected virtual void OnPaintBelowCellLayer(PaintEventArgs e)
        {
        }

        protected virtual void OnPaintCellLayer(PaintEventArgs e)
        {
        }

        protected virtual void OnPaintAboveCellLayer(PaintEventArgs e)
        {
        }

        protected internal virtual void OnClick(EventArgs e)
        {
            if (Click != null)
                Click(this, e);
        }

        protected internal virtual void OnDoubleClick(EventArgs e)
        {
            if (DoubleClick != null)
                DoubleClick(this, e);
        }

        protected internal virtual void OnMouseEnter(EventArgs e)
        {
        }

        protected internal virtual void OnMouseLeave(EventArgs e)
        {
        }

        protected virtual void OnTextChanged(GfxCellTextChangedEventArgs e)
        {
            if (TextChanged != null)
                TextChanged(this, e);
        }
    }
}
