// Part of the stand-in for the platform: the plot library PELTELOR.ElreVia.FPlot that the trace editor (part 143)
// draws with; this file stands in for the plot control drawing the signals, axes and cursors handed to it.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.FPlot
{
    /// <summary>
    /// The plot control: one diagram with a common value axis for all plots, or (MultiChannel) one diagram with its
    /// own value axis per plot stacked over a common time axis; vertical cursors on the time axis.
    /// </summary>
    public class FPlotControl : UserControl
    {
        private const int BottomBorder = 24;
        private const int TopBorder = 8;
        private const int RightBorder = 12;
        private const int MultiChannelSpacer = 6;

        private readonly List<PlotAxisConfig> _yConfigs = new List<PlotAxisConfig>();
        private readonly List<PlotConfig> _plotConfigs = new List<PlotConfig>();
        private readonly List<FCursor> _cursors = new List<FCursor>();
        private List<PlotDiagram> _diagrams = new List<PlotDiagram>();
        private List<PlotAxis> _axes = new List<PlotAxis>();
        private PlotDiagramConfig _diagramConfig = new PlotDiagramConfig(Color.White, Color.White);
        private PlotAxisConfig _xConfig = new PlotAxisConfig(PlotAxisConfig.EType.XBottom);
        private PlotAxisConfig _yCommonConfig = new PlotAxisConfig(PlotAxisConfig.EType.YLeft);
        private IAxisScaler _scaler;
        private bool _bMultiChannel;
        private int _nLeftBorder = 50;
        private int _nUpdating;
        private int _nSelectedPlot;

        public FPlotControl()
        {
            DoubleBuffered = true;
            ResizeRedraw = true;
            Layout();
        }

        public bool MultiChannel
        {
            get { return _bMultiChannel; }
            set
            {
                _bMultiChannel = value;
                Layout();
            }
        }

        public int MinimumHeight
        {
            get { return TopBorder + BottomBorder + (_bMultiChannel ? Math.Max(1, _plotConfigs.Count) * 30 : 30); }
        }

        public int NumPlots
        {
            get { return _plotConfigs.Count; }
        }

        public IList<FCursor> Cursors
        {
            get { return _cursors; }
        }

        public PlotAxis XAxis { get; private set; }

        public PlotAxis YAxisCommon { get; private set; }

        public void SetLeftBorder(int nLeftBorder)
        {
            _nLeftBorder = nLeftBorder;
            Layout();
        }

        public void BeginUpdate()
        {
            _nUpdating++;
        }

        public void EndUpdate()
        {
            if (_nUpdating > 0 && --_nUpdating == 0)
                Layout();
        }

        public void ChangeScaler(IAxisScaler scaler)
        {
            _scaler = scaler;
            Layout();
        }

        public void SetCommonDiagramConfig(PlotDiagramConfig config)
        {
            _diagramConfig = config;
            Layout();
        }

        public void SetCommonXAxisConfig(PlotAxisConfig config)
        {
            _xConfig = config;
            Layout();
        }

        public void SetCommonYAxisConfig(PlotAxisConfig config)
        {
            _yCommonConfig = config;
            Layout();
        }

        public void AddPlot(PlotAxisConfig yConfig, PlotConfig plotConfig, PlotDiagramConfig diagramConfig)
        {
            _yConfigs.Add(yConfig);
            _plotConfigs.Add(plotConfig);
            Layout();
        }

        public void RemoveAllPlots()
        {
            _yConfigs.Clear();
            _plotConfigs.Clear();
            _nSelectedPlot = 0;
            Layout();
        }

        public void SelectPlot(int iPlot)
        {
            _nSelectedPlot = iPlot;
            for (int i = 0; i < _diagrams.Count; i++)
                _diagrams[i].Selected = _bMultiChannel && i == iPlot;
            Invalidate();
        }

        public int GetSelectedPlot()
        {
            return _nSelectedPlot;
        }

        /// <summary>The value axis of the plot: its own in multi-channel view, else the common one.</summary>
        public PlotAxis GetYAxis(int iPlot)
        {
            if (_bMultiChannel && iPlot >= 0 && iPlot < _diagrams.Count)
                return _diagrams[iPlot].AxisY;
            return YAxisCommon;
        }

        /// <summary>The plot whose diagram holds the point: in single-channel view the selected one; -1 outside.</summary>
        public int GetPlotAt(int nX, int nY)
        {
            for (int i = 0; i < _diagrams.Count; i++)
            {
                if (_diagrams[i].Bounds.Contains(nX, nY))
                    return _bMultiChannel ? i : (_plotConfigs.Count > 0 ? _nSelectedPlot : -1);
            }
            return -1;
        }

        /// <summary>Has the scaler set the axes' ranges; within BeginUpdate/EndUpdate the axes are
        /// laid out (and scaled) anew by EndUpdate.</summary>
        public void ScaleAxes()
        {
            if (_nUpdating > 0)
                return;
            if (_scaler != null)
                _scaler.SetAxisRanges(_axes, _diagrams);
            Invalidate();
        }

        public FCursor AddCursor(int nX)
        {
            FCursor cursor = new FCursor(nX, XAxis, Invalidate);
            _cursors.Add(cursor);
            Invalidate();
            return cursor;
        }

        public void RemoveCursor(FCursor cursor)
        {
            _cursors.Remove(cursor);
            Invalidate();
        }

        public void SelectCursor(FCursor cursor)
        {
            foreach (FCursor c in _cursors)
                c.SetSelected(c == cursor);
            Invalidate();
        }

        /// <summary>A vertical line at the time value across the diagrams.</summary>
        public void DrawVLine(Graphics g, Pen pen, double dTime)
        {
            float x = (float)XAxis.AxisToGlobal(dTime).x;
            g.DrawLine(pen, x, TopBorder, x, (float)XAxis.Pos.y);
        }

        /// <summary>A vertical line at the time value from nTop down to the time axis.</summary>
        public static void DrawVLine(Graphics g, int nTop, PlotAxis axisTime, Pen pen, ulong ulTime)
        {
            float x = (float)axisTime.AxisToGlobal(ulTime).x;
            g.DrawLine(pen, x, nTop, x, (float)axisTime.Pos.y);
        }

        private new void Layout()
        {
            if (_nUpdating > 0)
                return;
            double dWidth = Math.Max(10, ClientSize.Width - _nLeftBorder - RightBorder);
            double dBottom = Math.Max(TopBorder + 10, ClientSize.Height - BottomBorder);
            XAxis = new PlotAxis(_xConfig, new Vector2(_nLeftBorder, dBottom), dWidth, null);
            YAxisCommon = new PlotAxis(_yCommonConfig, new Vector2(_nLeftBorder, dBottom), dBottom - TopBorder, null);
            _axes = new List<PlotAxis> { XAxis };
            _diagrams = new List<PlotDiagram>();
            if (_bMultiChannel && _plotConfigs.Count > 0)
            {
                double dHeight = (dBottom - TopBorder - (_plotConfigs.Count - 1) * MultiChannelSpacer) / _plotConfigs.Count;
                for (int i = 0; i < _plotConfigs.Count; i++)
                {
                    double dAxisBottom = TopBorder + (i + 1) * dHeight + i * MultiChannelSpacer;
                    PlotAxis axisY = new PlotAxis(_yConfigs[i] ?? _yCommonConfig, new Vector2(_nLeftBorder, dAxisBottom), Math.Max(1, dHeight), null);
                    _axes.Add(axisY);
                    PlotDiagram diagram = new PlotDiagram(_diagramConfig, XAxis, axisY, null, true);
                    diagram.AddPlot(_plotConfigs[i]);
                    _diagrams.Add(diagram);
                }
            }
            else
            {
                _axes.Add(YAxisCommon);
                PlotDiagram diagram = new PlotDiagram(_diagramConfig, XAxis, YAxisCommon, null, true);
                foreach (PlotConfig config in _plotConfigs)
                    diagram.AddPlot(config);
                _diagrams.Add(diagram);
            }
            SelectPlot(_nSelectedPlot);
            ScaleAxes();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            Layout();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(BackColor);
            foreach (PlotDiagram diagram in _diagrams)
                diagram.Draw(e.Graphics);
            foreach (PlotAxis axis in _axes)
                axis.Draw(e.Graphics);
            using (Pen pen = new Pen(ForeColor))
            {
                foreach (FCursor cursor in _cursors)
                {
                    pen.Width = cursor.Selected ? 2 : 1;
                    e.Graphics.DrawLine(pen, cursor.GetXCoord(), TopBorder, cursor.GetXCoord(), (float)XAxis.Pos.y);
                }
            }
            base.OnPaint(e);
        }
    }
}
