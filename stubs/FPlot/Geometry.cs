// Part of the stand-in for the platform: the plot library PELTELOR.ElreVia.FPlot that the trace editor (part 143)
// draws with; this file stands in for a point of the plane and an interval of values.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.FPlot
{
    public struct Vector2
    {
        public double x;
        public double y;

        public Vector2(double x, double y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public class Interval
    {
        public Interval(double dMin, double dMax)
        {
            Min = dMin;
            Max = dMax;
        }

        public double Min { get; private set; }

        public double Max { get; private set; }

        /// <summary>Max - Min; 0 for the empty interval (Identity), as the trace editor tests an
        /// empty time range by a length of 0.</summary>
        public double Length
        {
            get { return IsIdentity() ? 0.0 : Max - Min; }
        }

        /// <summary>The empty interval, the identity of Union.</summary>
        public static Interval Identity()
        {
            return new Interval(double.PositiveInfinity, double.NegativeInfinity);
        }

        public bool IsIdentity()
        {
            return Min > Max;
        }

        public static Interval Union(Interval a, Interval b)
        {
            return new Interval(Math.Min(a.Min, b.Min), Math.Max(a.Max, b.Max));
        }

        public static bool Intersects(Interval a, Interval b)
        {
            return !a.IsIdentity() && !b.IsIdentity() && a.Min <= b.Max && b.Min <= a.Max;
        }
    }
}
