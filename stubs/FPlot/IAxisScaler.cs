// Part of the stand-in for the platform: the plot library PELTELOR.ElreVia.FPlot that the trace editor (part 143)
// draws with; this file stands in for the scaler that sets the axes' ranges.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.FPlot
{
    public interface IAxisScaler
    {
        void SetAxisRanges(IList<PlotAxis> axes, IList<PlotDiagram> diags);
    }
}
