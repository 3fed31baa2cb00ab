// Part of the stand-in for the platform: the plot library PELTELOR.ElreVia.FPlot that the trace editor (part 143)
// draws with; this file stands in for its display driver: pens and a drawing context over System.Drawing.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.FPlot
{
    public interface IPen : IDisposable
    {
        Pen Pen { get; }
    }

    public interface IDrawContext : IDisposable
    {
        Graphics Graphics { get; }
    }

    public interface IDisplayDriver
    {
        IPen CreatePen(PenConfig config);
    }

    public class DrawContextWinForms : IDrawContext
    {
        public DrawContextWinForms(Graphics g)
        {
            Graphics = g;
        }

        public Graphics Graphics { get; private set; }

        public void Dispose()
        {
        }
    }

    public class DisplayDriverWinForms : IDisplayDriver
    {
        private class PenWinForms : IPen
        {
            public PenWinForms(Pen pen)
            {
                Pen = pen;
            }

            public Pen Pen { get; private set; }

            public void Dispose()
            {
                Pen.Dispose();
            }
        }

        public IPen CreatePen(PenConfig config)
        {
            Pen pen = new Pen(config.color);
            if (config.dashing == EDashing.Dashed)
                pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
            return new PenWinForms(pen);
        }
    }
}
