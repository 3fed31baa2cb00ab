// Part of the stand-in for the platform: the plot library PELTELOR.ElreVia.FPlot that the trace editor (part 143)
// draws with; this file stands in for a plot: one signal drawn from its data source.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.FPlot
{
    /// <summary>A signal drawn from its data source over the x range it is given.</summary>
    public class Plot
    {
        private Interval _xRange = Interval.Identity();

        public Plot(PlotConfig config)
        {
            Config = config;
        }

        public PlotConfig Config { get; private set; }

        public void SetXRange(Interval xRange)
        {
            _xRange = xRange;
        }

        private IEnumerable<Vector2> Points()
        {
            TraceBuffer tb = Config.ds != null ? Config.ds.Buffer : null;
            if (tb == null)
                yield break;
            double dFactor = tb.MicroSeconds ? 1.0 : 1000.0;
            foreach (TraceSample sample in tb.Samples)
            {
                double dTime = sample.TimeStamp * dFactor;
                if (_xRange.IsIdentity() || (dTime >= _xRange.Min && dTime <= _xRange.Max))
                    yield return new Vector2(dTime, sample.Value);
            }
        }

        /// <summary>The range of the values inside the x range; the identity where there are none.</summary>
        public Interval ComputeMinMaxY()
        {
            Interval result = Interval.Identity();
            foreach (Vector2 v in Points())
                result = Interval.Union(result, new Interval(v.y, v.y));
            return result;
        }

        public void Draw(Graphics g, PlotAxis axisX, PlotAxis axisY)
        {
            using (Pen pen = new Pen(Config.pen != null ? Config.pen.color : Color.Blue))
            {
                Vector2? last = null;
                foreach (Vector2 v in Points())
                {
                    Vector2 p = new Vector2(axisX.AxisToGlobal(v.x).x, axisY.AxisToGlobal(v.y).y);
                    if (last.HasValue)
                        g.DrawLine(pen, (float)last.Value.x, (float)last.Value.y, (float)p.x, (float)p.y);
                    last = p;
                }
            }
        }
    }
}
