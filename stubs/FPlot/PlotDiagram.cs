// Part of the stand-in for the platform: the plot library PELTELOR.ElreVia.FPlot that the trace editor (part 143)
// draws with; this file stands in for a diagram: plots over a time axis and a value axis.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.FPlot
{
    /// <summary>A diagram: the plots drawn over one time axis and one value axis.</summary>
    public class PlotDiagram
    {
        private readonly List<Plot> _plots = new List<Plot>();

        public PlotDiagram(PlotDiagramConfig config, PlotAxis axisX, PlotAxis axisY, IDisplayDriver driver, bool bDrawBackground)
        {
            Config = config;
            AxisX = axisX;
            AxisY = axisY;
            DrawBackground = bDrawBackground;
        }

        public PlotDiagramConfig Config { get; private set; }

        public PlotAxis AxisX { get; private set; }

        public PlotAxis AxisY { get; private set; }

        public bool DrawBackground { get; private set; }

        public bool Selected { get; set; }

        public IList<Plot> Plots
        {
            get { return _plots.AsReadOnly(); }
        }

        public Plot AddPlot(PlotConfig config)
        {
            Plot plot = new Plot(config);
            _plots.Add(plot);
            return plot;
        }

        public RectangleF Bounds
        {
            get { return new RectangleF((float)AxisX.Pos.x, (float)(AxisY.Pos.y - AxisY.Size), (float)AxisX.Size, (float)AxisY.Size); }
        }

        public void Draw(Graphics g)
        {
            RectangleF bounds = Bounds;
            if (DrawBackground && Config != null)
                using (Brush brush = new SolidBrush(Selected ? Config.colBackgroundSelected : Config.colBackground))
                    g.FillRectangle(brush, bounds);
            Region clip = g.Clip;
            g.SetClip(bounds);
            foreach (Plot plot in _plots)
                plot.Draw(g, AxisX, AxisY);
            g.Clip = clip;
        }
    }
}
