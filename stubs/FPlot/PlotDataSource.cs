// Part of the stand-in for the platform: the plot library PELTELOR.ElreVia.FPlot that the trace editor (part 143)
// draws with; this file stands in for the data source of a plot (a trace buffer).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.FPlot
{
    /// <summary>The data a plot draws: the samples of a trace buffer.</summary>
    public class PlotDataSource
    {
        public PlotDataSource(TraceBuffer buffer)
        {
            Buffer = buffer;
        }

        public TraceBuffer Buffer { get; private set; }

        public bool OutOfRange { get; set; }

        public bool MonitoringBad { get; set; }

        /// <summary>Told after the buffer was resized or cleared; the plot reads the buffer anew when drawn.</summary>
        public void BufferSizeChanged()
        {
        }
    }
}
