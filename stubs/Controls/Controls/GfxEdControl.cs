// Part of the stand-in for the platform: the graphic editor control that shows, selects and paints cells on a scrollable, zoomable canvas (PELTELOR.ElreVia.Controls.Controls).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public enum MouseTool
    {
        Pointer,
        Hand,
        Zoom
    }

    /// <summary>Answers the neighbour of a cell in a direction (arrow key navigation).</summary>
    public delegate GfxCell NeighborCellHandler(GfxCell cell, GfxDirection direction, bool bAlternative);

    /// <summary>Decides whether a cell may be selected.</summary>
    public delegate bool CellSelectionHandler(GfxCell cell);

    public class GfxEdControl : UserControl
    {
        private GfxCellCollection _cells;
        private GfxCellCollection _selectedCells = new GfxCellCollection();
        private GfxCell _focusedCell;
        private GfxCell _hoveredCell;
        private int _nUpdateCount;
        private bool _bSelectionChanged;
        private float _fZoomFactor = 1F;
        private Size _canvasSize = new Size(32, 32);
        private Size _minimumCanvasSize = Size.Empty;
        private bool _bAutoUpdateCanvasSize;
        private Point _centerPoint;
        private object _danglingCellsArea;
        private MouseTool _mouseTool = MouseTool.Pointer;
        private bool _bZoomButtonVisible;
        private NeighborCellHandler _neighborCellHandler;
        private CellSelectionHandler _cellSelectionHandler;

        public event EventHandler SelectionChanged;
        public event EventHandler FocusChanged;

        public GfxEdControl()
        {
            _cells = new GfxCellCollection(this, null);
            AutoScroll = true;
            DoubleBuffered = true;
            SetStyle(ControlStyles.Selectable | ControlStyles.ResizeRedraw, true);
        }

        public GfxCellCollection Cells
        {
            get { return _cells; }
        }

        /// <summary>The selected cells, in the order they were selected: a copy, which the caller may go through while it removes them.</summary>
        public GfxCellCollection SelectedCells
        {
            get
            {
                GfxCellCollection cells = new GfxCellCollection();
                foreach (GfxCell cell in _selectedCells)
                    cells.Add(cell);
                return cells;
            }
        }

        public GfxCell FocusedCell
        {
            get { return _focusedCell; }
            set
            {
                if (_focusedCell == value)
                    return;
                _focusedCell = value;
                Invalidate();
                if (FocusChanged != null)
                    FocusChanged(this, EventArgs.Empty);
            }
        }

        public GfxCell HoveredCell
        {
            get { return _hoveredCell; }
        }

        public float ZoomFactor
        {
            get { return _fZoomFactor; }
            set
            {
                if (value > 0F)
                {
                    _fZoomFactor = value;
                    UpdateCanvasSize();
                    Invalidate();
                }
            }
        }

        public Size CanvasSize
        {
            get { return _canvasSize; }
            set { _canvasSize = value; UpdateScrollSize(); }
        }

        public Size MinimumCanvasSize
        {
            get { return _minimumCanvasSize; }
            set { _minimumCanvasSize = value; UpdateCanvasSize(); }
        }

        public bool AutoUpdateCanvasSize
        {
            get { return _bAutoUpdateCanvasSize; }
            set { _bAutoUpdateCanvasSize = value; UpdateCanvasSize(); }
        }

        public Point CenterPoint
        {
            get { return _centerPoint; }
            set { _centerPoint = value; }
        }

        public object DanglingCellsArea
        {
            get { return _danglingCellsArea; }
            set { _danglingCellsArea = value; }
        }

        public MouseTool MouseTool
        {
            get { return _mouseTool; }
            set { _mouseTool = value; }
        }

        public bool ZoomButtonVisible
        {
            get { return _bZoomButtonVisible; }
            set { _bZoomButtonVisible = value; }
        }

        public NeighborCellHandler NeighborCellHandler
        {
            get { return _neighborCellHandler; }
            set { _neighborCellHandler = value; }
        }

        public CellSelectionHandler CellSelectionHandler
        {
            get { return _cellSelectionHandler; }
            set { _cellSelectionHandler = value; }
        }

        public void BeginUpdate()
        {
            _nUpdateCount++;
        }

        public void EndUpdate()
        {
            if (_nUpdateCount > 0)
                _nUpdateCount--;
            if (_nUpdateCount == 0)
            {
                UpdateCanvasSize();
                Invalidate();
                if (_bSelectionChanged)
                    RaiseSelectionChanged();
            }
        }

        /// <summary>Paints the whole control again now.</summary>
        public void Repaint()
        {
            Refresh();
        }

        public void SelectCell(GfxCell cell, bool bSelect)
        {
            if (cell != null)
                cell.Selected = bSelect;
        }

        public void DeselectAll()
        {
            foreach (GfxCell cell in _selectedCells.ToArray())
                cell.Selected = false;
        }

        internal void OnCellSelectionChanged(GfxCell cell)
        {
            if (cell.Selected)
            {
                if (!_selectedCells.Contains(cell))
                    _selectedCells.Add(cell);
            }
            else
                _selectedCells.Remove(cell);
            RaiseSelectionChanged();
        }

        internal void OnCellRemoved(GfxCell cell)
        {
            _selectedCells.Remove(cell);
            if (_focusedCell == cell)
                _focusedCell = null;
            if (_hoveredCell == cell)
                _hoveredCell = null;
            Invalidate();
        }

        private void RaiseSelectionChanged()
        {
            if (_nUpdateCount > 0)
            {
                _bSelectionChanged = true;
                return;
            }
            _bSelectionChanged = false;
            if (SelectionChanged != null)
                SelectionChanged(this, EventArgs.Empty);
        }

        /// <summary>Client coordinates to canvas coordinates.</summary>
        public Point PointToCanvas(Point clientPoint)
        {
            Point scroll = AutoScrollPosition;
            return new Point((int)((clientPoint.X - scroll.X) / _fZoomFactor), (int)((clientPoint.Y - scroll.Y) / _fZoomFactor));
        }

        /// <summary>Canvas coordinates to client coordinates.</summary>
        public Point PointToControl(Point canvasPoint)
        {
            Point scroll = AutoScrollPosition;
            return new Point((int)(canvasPoint.X * _fZoomFactor) + scroll.X, (int)(canvasPoint.Y * _fZoomFactor) + scroll.Y);
        }

        /// <summary>Canvas rectangle to client rectangle.</summary>
        public Rectangle RectangleToControl(Rectangle canvasRect)
        {
            Point p = PointToControl(canvasRect.Location);
            return new Rectangle(p, new Size((int)Math.Ceiling(canvasRect.Width * _fZoomFactor) + 1, (int)Math.Ceiling(canvasRect.Height * _fZoomFactor) + 1));
        }

        /// <summary>The topmost selectable cell (children before parents, later before earlier) at a canvas point.</summary>
        public GfxCell GetCellAt(Point canvasPoint)
        {
            for (int i = _cells.Count - 1; i >= 0; i--)
            {
                GfxCell found = GetCellAt(_cells[i], canvasPoint);
                if (found != null)
                    return found;
            }
            return null;
        }

        private static GfxCell GetCellAt(GfxCell cell, Point canvasPoint)
        {
            for (int i = cell.Cells.Count - 1; i >= 0; i--)
            {
                GfxCell found = GetCellAt(cell.Cells[i], canvasPoint);
                if (found != null)
                    return found;
            }
            if (cell.Contains(canvasPoint))
                return cell;
            return null;
        }

        public void InvalidateCell(GfxCell cell)
        {
            if (cell == null || _nUpdateCount > 0)
                return;
            Rectangle r = cell.AbsoluteDisplayRectangle;
            r.Inflate(2, 2);
            Invalidate(RectangleToControl(r));
        }

        public void EnsureVisible(params GfxCell[] cells)
        {
            if (cells == null || cells.Length == 0)
                return;
            Rectangle r = Rectangle.Empty;
            foreach (GfxCell cell in cells)
            {
                if (cell == null)
                    continue;
                r = r.IsEmpty ? cell.AbsoluteBounds : Rectangle.Union(r, cell.AbsoluteBounds);
            }
            if (r.IsEmpty)
                return;
            Rectangle rc = RectangleToControl(r);
            Point scroll = new Point(-AutoScrollPosition.X, -AutoScrollPosition.Y);
            if (rc.Right > ClientSize.Width)
                scroll.X += rc.Right - ClientSize.Width;
            if (rc.Left < 0)
                scroll.X += rc.Left;
            if (rc.Bottom > ClientSize.Height)
                scroll.Y += rc.Bottom - ClientSize.Height;
            if (rc.Top < 0)
                scroll.Y += rc.Top;
            AutoScrollPosition = scroll;
        }

        private GfxCell GetNeighbor(GfxCell cell, GfxDirection direction, bool bAlternative)
        {
            if (_neighborCellHandler != null)
                return _neighborCellHandler(cell, direction, bAlternative);
            return null;
        }

        public GfxCell GetSelectableLeftNeighborCell(GfxCell cell, bool bAlternative)
        {
            return GetNeighbor(cell, GfxDirection.Left, bAlternative);
        }

        public GfxCell GetSelectableRightNeighborCell(GfxCell cell, bool bAlternative)
        {
            return GetNeighbor(cell, GfxDirection.Right, bAlternative);
        }

        public GfxCell GetSelectableTopNeighborCell(GfxCell cell, bool bAlternative)
        {
            return GetNeighbor(cell, GfxDirection.Up, bAlternative);
        }

        public GfxCell GetSelectableBottomNeighborCell(GfxCell cell, bool bAlternative)
        {
            return GetNeighbor(cell, GfxDirection.Down, bAlternative);
        }

        /// <summary>The union of all cells' display areas on the canvas.</summary>
        public Rectangle GetCanvasBounds()
        {
            Rectangle r = Rectangle.Empty;
            foreach (GfxCell cell in _cells)
            {
                Rectangle rc = cell.AbsoluteDisplayRectangle;
                r = r.IsEmpty ? rc : Rectangle.Union(r, rc);
            }
            return r;
        }

        private void UpdateCanvasSize()
        {
            if (_bAutoUpdateCanvasSize)
            {
                Rectangle r = GetCanvasBounds();
                _canvasSize = new Size(Math.Max(_minimumCanvasSize.Width, r.Right + 20), Math.Max(_minimumCanvasSize.Height, r.Bottom + 20));
            }
            UpdateScrollSize();
        }

        private void UpdateScrollSize()
        {
            AutoScrollMinSize = new Size((int)(_canvasSize.Width * _fZoomFactor), (int)(_canvasSize.Height * _fZoomFactor));
        }

        /// <summary>Paints all cells onto a graphics whose transform maps canvas coordinates.</summary>
        public void PaintCells(PaintEventArgs e)
        {
            foreach (GfxCell cell in _cells)
                cell.Paint(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (_nUpdateCount == 0 && _bAutoUpdateCanvasSize)
                UpdateCanvasSize();
            GraphicsState state = e.Graphics.Save();
            e.Graphics.TranslateTransform(AutoScrollPosition.X, AutoScrollPosition.Y);
            e.Graphics.ScaleTransform(_fZoomFactor, _fZoomFactor);
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            Point tl = PointToCanvas(e.ClipRectangle.Location);
            Point br = PointToCanvas(new Point(e.ClipRectangle.Right, e.ClipRectangle.Bottom));
            using (PaintEventArgs canvasArgs = new PaintEventArgs(e.Graphics, Rectangle.FromLTRB(tl.X, tl.Y, br.X + 1, br.Y + 1)))
                PaintCells(canvasArgs);
            e.Graphics.Restore(state);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            Focus();
            if (_mouseTool == MouseTool.Pointer && (e.Button == MouseButtons.Left || e.Button == MouseButtons.Right))
            {
                GfxCell cell = GetCellAt(PointToCanvas(e.Location));
                while (cell != null && !cell.UserCanSelect)
                    cell = cell.Parent;
                if (cell != null && _cellSelectionHandler != null && !_cellSelectionHandler(cell))
                    cell = null;
                bool bAdd = (ModifierKeys & Keys.Control) == Keys.Control;
                if (cell == null)
                {
                    if (!bAdd)
                        DeselectAll();
                }
                else if (bAdd)
                    cell.Selected = !cell.Selected;
                else if (!(e.Button == MouseButtons.Right && cell.Selected))
                {
                    BeginUpdate();
                    DeselectAll();
                    cell.Selected = true;
                    EndUpdate();
                }
                FocusedCell = cell;
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            GfxCell cell = GetCellAt(PointToCanvas(e.Location));
            if (cell != null && e.Button == MouseButtons.Left)
                cell.OnClick(e);
            base.OnMouseClick(e);
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            GfxCell cell = GetCellAt(PointToCanvas(e.Location));
            if (cell != null && e.Button == MouseButtons.Left)
                cell.OnDoubleClick(e);
            base.OnMouseDoubleClick(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            GfxCell cell = GetCellAt(PointToCanvas(e.Location));
            if (cell != _hoveredCell)
            {
                GfxCell old = _hoveredCell;
                _hoveredCell = cell;
                if (old != null)
                {
                    old.OnMouseLeave(EventArgs.Empty);
                    old.Invalidate();
                }
                if (cell != null)
                {
                    cell.OnMouseEnter(EventArgs.Empty);
                    cell.Invalidate();
                }
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            if (_hoveredCell != null)
            {
                GfxCell old = _hoveredCell;
                _hoveredCell = null;
                old.OnMouseLeave(e);
                old.Invalidate();
            }
            base.OnMouseLeave(e);
        }

        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Left:
                case Keys.Right:
                case Keys.Up:
                case Keys.Down:
                    return true;
            }
            return base.IsInputKey(keyData);
        }
    }
}
