// Part of the stand-in for the platform: the plot library PELTELOR.ElreVia.FPlot that the trace editor (part 143)
// draws with; this file stands in for a sheet of axes and diagrams, as printed.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.FPlot
{
    /// <summary>A page of axes and diagrams (used for printing), scaled by the scaler.</summary>
    public class PlotSheet : IDisposable
    {
        private readonly List<PlotAxis> _axes = new List<PlotAxis>();
        private readonly List<PlotDiagram> _diagrams = new List<PlotDiagram>();
        private readonly IAxisScaler _scaler;

        public PlotSheet(Vector2 size, IAxisScaler scaler, IDisplayDriver driver, bool bDrawBackground)
        {
            Size = size;
            _scaler = scaler;
        }

        public Vector2 Size { get; private set; }

        public void AddAxis(PlotAxis axis)
        {
            _axes.Add(axis);
        }

        public void AddDiagram(PlotDiagram diagram)
        {
            _diagrams.Add(diagram);
        }

        public void ScaleAxes()
        {
            if (_scaler != null)
                _scaler.SetAxisRanges(_axes, _diagrams);
        }

        public void Draw(IDrawContext canvas)
        {
            foreach (PlotDiagram diagram in _diagrams)
                diagram.Draw(canvas.Graphics);
            foreach (PlotAxis axis in _axes)
                axis.Draw(canvas.Graphics);
        }

        public void Dispose()
        {
        }
    }
}
