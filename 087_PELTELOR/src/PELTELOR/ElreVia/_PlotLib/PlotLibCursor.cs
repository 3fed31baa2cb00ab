/*
 * Draws a vertical cursor line across a PlotLib's painting area, topped by a small filled
 * triangular handle. The owner hit-tests with Contains, sets Selected and Captured to change the
 * look, moves the cursor through X, and calls Paint from its paint handler. Each of these changes
 * makes the PlotLib repaint.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia._PlotLib
{
    public class PlotLibCursor
    {
        public PlotLibCursor(PlotLib pl)
        {
            _pl = pl;
            // The cursor starts at half the painting area width; for example, a width of 400 gives
            // X 200, which is a control pixel.
            _nXPosition = _pl.PaintingAreaSize.X / 2;

            _ptaPolygon5 = new PointF[5];
            for (int i = 0; i < _ptaPolygon5.Length; ++i)
            {
                _ptaPolygon5[i] = new Point();
            }
        }


        public PlotLib PlotLib
        {
            get
            {
                return _pl;
            }
            set
            {
                _pl = value;
            }
        }

        public bool Selected
        {
            get
            {
                return _bSelected;
            }
            set
            {
                // A repaint is requested only when the flag actually changes.
                if (value != _bSelected)
                {
                    _bSelected = value;
                    _pl.Invalidate();
                }
            }
        }

        public bool Captured
        {
            get
            {
                return _bCaptured;
            }
            set
            {
                if (value != _bCaptured)
                {
                    _bCaptured = value;
                    _pl.Invalidate();
                }
            }
        }

        public int X
        {
            get
            {
                return _nXPosition;
            }
            set
            {
                _nXPosition = value;
                // Refresh repaints at once on every assignment, even when the position is
                // unchanged.
                _pl.Refresh();
            }
        }

        /// <summary>
        /// Reading the pen also sets its dash style, dotted while captured and solid otherwise,
        /// matching what Paint draws.
        /// </summary>
        public Pen LinePen
        {
            get
            {
                if (_bCaptured == true)
                {
                    _penLine.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                }
                else
                {
                    _penLine.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
                }
                return _penLine;
            }
        }

        public float XValue
        {
            get
            {
                AxisSystemInterface[] aas = _pl.GetAxis();
                // With no axis system the result is 0; otherwise the pixel X with Y 0 goes through
                // the first axis system's RealToVirtual and only the X is kept.
                if (aas != null && aas.Length > 0)
                {
                    _pointF.X = _nXPosition;
                    _pointF.Y = 0;
                    return aas[0].RealToVirtual(_pointF, _pl).X;
                }
                return 0;
            }
        }

        public bool Contains(int nX, int nY)
        {
            // The hit area is 16 pixels wide, centered on the line, and 6 pixels tall from the
            // area top; for example, X 100 and origin Y 20 accept x 92..107 and y 20..25.
            _rect.X = _nXPosition - s_ArrowSize;
            _rect.Y = _pl.PaintingAreaOrigin.Y;
            _rect.Width = 2 * s_ArrowSize;
            _rect.Height = 6;
            if (_rect.Contains(nX, nY))
            {
                return true;
            }
            return false;
        }

        public void Paint(PaintEventArgs e)
        {
            if (_bCaptured == true)
            {
                _penLine.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
            }
            else
            {
                _penLine.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
            }
            e.Graphics.DrawLine(_penLine, _nXPosition, _pl.PaintingAreaOrigin.Y + 1, _nXPosition, _pl.PaintingAreaOrigin.Y + _pl.PaintingAreaSize.Y);
            if (_bSelected == true)
            {
                _sbBrushArrow.Color = Color.Black;
            }
            else
            {
                _sbBrushArrow.Color = Color.DarkGray;
            }
            // For X 100 and origin Y 20, the points are (100,21), (108,21), (100,29), (92,21) and
            // (108,21), which outline a downward triangle with its tip s_ArrowSize below its top
            // edge.
            _ptaPolygon5[0].X = _nXPosition;
            _ptaPolygon5[0].Y = _pl.PaintingAreaOrigin.Y + 1;
            _ptaPolygon5[1].X = _ptaPolygon5[0].X + s_ArrowSize;
            _ptaPolygon5[1].Y = _pl.PaintingAreaOrigin.Y + 1;
            _ptaPolygon5[2].X = _ptaPolygon5[0].X;
            _ptaPolygon5[2].Y = _pl.PaintingAreaOrigin.Y + 1 + s_ArrowSize;
            _ptaPolygon5[3].X = _ptaPolygon5[0].X - s_ArrowSize;
            _ptaPolygon5[3].Y = _pl.PaintingAreaOrigin.Y + 1;
            _ptaPolygon5[4].X = _ptaPolygon5[1].X;
            _ptaPolygon5[4].Y = _pl.PaintingAreaOrigin.Y + 1;
            e.Graphics.FillPolygon(_sbBrushArrow, _ptaPolygon5);
        }

        private PlotLib _pl;
        Pen _penLine = new Pen(Color.Black, 1);

        private bool _bSelected;
        private bool _bCaptured;

        private SolidBrush _sbBrushArrow = new SolidBrush(Color.Black);

        private PointF[] _ptaPolygon5;
        PointF _pointF = new PointF();
        private Rectangle _rect = new Rectangle();
        private static int s_ArrowSize = 8;

        private int _nXPosition = -1; // Pixel-Position on Control
    }
}
