// Part of the stand-in for the platform: the plot library PELTELOR.ElreVia.FPlot that the trace editor (part 143)
// draws with; this file stands in for an axis: position, length and range, conversion between pixels and values.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.FPlot
{
    /// <summary>A horizontal (time) axis from Pos to the right or a vertical (value) axis from Pos upwards, Size pixels long.</summary>
    public class PlotAxis : IDisposable
    {
        public PlotAxis(PlotAxisConfig config, Vector2 pos, double dSize, IDisplayDriver driver)
        {
            Config = config;
            Pos = pos;
            Size = dSize;
            Range = new Interval(0, 1);
        }

        public PlotAxisConfig Config { get; private set; }

        public PlotAxisConfig.EType Type
        {
            get { return Config.type; }
        }

        public Vector2 Pos { get; set; }

        public double Size { get; set; }

        public Interval Range { get; private set; }

        public bool UseTickMarkFixedDistance { get; private set; }

        /// <summary>An empty range becomes 0..1, a single value v becomes v-1..v+1.</summary>
        public void SetRange(Interval range)
        {
            if (range.IsIdentity())
                Range = new Interval(0, 1);
            else if (range.Length == 0)
                Range = new Interval(range.Min - 1, range.Max + 1);
            else
                Range = range;
        }

        public void SetUseTickMarkFixedDistance(bool bFixed)
        {
            UseTickMarkFixedDistance = bFixed;
        }

        private bool Horizontal
        {
            get { return Config.type == PlotAxisConfig.EType.XBottom; }
        }

        public double GlobalToAxis(Vector2 v)
        {
            double dPixels = Horizontal ? v.x - Pos.x : Pos.y - v.y;
            return Range.Min + dPixels / Size * Range.Length;
        }

        public Vector2 AxisToGlobal(double dValue)
        {
            double dPixels = (dValue - Range.Min) / Range.Length * Size;
            return Horizontal ? new Vector2(Pos.x + dPixels, Pos.y) : new Vector2(Pos.x, Pos.y - dPixels);
        }

        public void Draw(Graphics g)
        {
            Color col = Config.sclMajor != null && Config.sclMajor.pen != null ? Config.sclMajor.pen.color : Color.Black;
            using (Pen pen = new Pen(col))
            using (Brush brush = new SolidBrush(Config.colLabel.IsEmpty ? Color.Black : Config.colLabel))
            using (Font font = new Font(Config.fntLabel != null ? Config.fntLabel.stName : "Arial", Config.fntLabel != null && Config.fntLabel.fSize > 0 ? Config.fntLabel.fSize : 8f))
            {
                Vector2 end = Horizontal ? new Vector2(Pos.x + Size, Pos.y) : new Vector2(Pos.x, Pos.y - Size);
                g.DrawLine(pen, (float)Pos.x, (float)Pos.y, (float)end.x, (float)end.y);
                // About five ticks, at the multiples of 1, 2 or 5 times a power of ten, so that a label rounded to the
                // tick distance's digits gives the value at its tick.
                double dStep = Math.Pow(10, Math.Floor(Math.Log10(Range.Length / 5)));
                dStep *= Range.Length / 5 <= dStep ? 1 : Range.Length / 5 <= 2 * dStep ? 2 : Range.Length / 5 <= 5 * dStep ? 5 : 10;
                double dFirst = Math.Ceiling(Range.Min / dStep);
                for (int i = 0; i <= 5 && (dFirst + i) * dStep <= Range.Max; i++)
                {
                    double dValue = (dFirst + i) * dStep;
                    Vector2 p = AxisToGlobal(dValue);
                    string st = Config.tValueToStr != null ? Config.tValueToStr(dValue, dStep) : dValue.ToString("G4", System.Globalization.CultureInfo.CurrentCulture);
                    if (Horizontal)
                    {
                        g.DrawLine(pen, (float)p.x, (float)p.y, (float)p.x, (float)p.y + 4);
                        g.DrawString(st, font, brush, (float)p.x - 10, (float)p.y + 5);
                    }
                    else
                    {
                        g.DrawLine(pen, (float)p.x - 4, (float)p.y, (float)p.x, (float)p.y);
                        SizeF size = g.MeasureString(st, font);
                        g.DrawString(st, font, brush, (float)p.x - 6 - size.Width, (float)p.y - size.Height / 2);
                    }
                }
            }
        }

        public void Dispose()
        {
        }
    }
}
