// Part of the stand-in for the platform: the plot library PELTELOR.ElreVia.FPlot that the trace editor (part 143)
// draws with; this file stands in for a vertical cursor on the time axis.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.FPlot
{
    public delegate void FCursorMovedHandler();

    /// <summary>A vertical cursor at a pixel column of the time axis.</summary>
    public class FCursor
    {
        private readonly PlotAxis _axis;
        private readonly FCursorMovedHandler _moved;
        private int _nX;

        public FCursor(int nX, PlotAxis axis, FCursorMovedHandler moved)
        {
            _nX = nX;
            _axis = axis;
            _moved = moved;
        }

        public bool Selected { get; private set; }

        public bool Dragging { get; private set; }

        public void SetSelected(bool bSelected)
        {
            Selected = bSelected;
        }

        public int GetXCoord()
        {
            return _nX;
        }

        public double GetXValue()
        {
            return _axis.GlobalToAxis(new Vector2(_nX, _axis.Pos.y));
        }

        /// <summary>Moves the cursor to the pixel column, kept on the time axis.</summary>
        public void MoveCursor(int nX)
        {
            _nX = Math.Max((int)_axis.Pos.x, Math.Min((int)(_axis.Pos.x + _axis.Size), nX));
            if (_moved != null)
                _moved();
        }

        public bool Contains(int nX, int nY)
        {
            return Math.Abs(nX - _nX) <= 3;
        }

        public void StartDrag()
        {
            Dragging = true;
        }

        public void StopDrag()
        {
            Dragging = false;
        }

        public void Draw(IDrawContext canvas, IPen pen)
        {
            using (Pen p = (Pen)pen.Pen.Clone())
            {
                p.Width = Selected ? 2 : 1;
                canvas.Graphics.DrawLine(p, _nX, 0, _nX, (float)_axis.Pos.y);
            }
        }
    }
}
