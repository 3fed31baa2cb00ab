// Part of the stand-in for the platform: the plot library PELTELOR.ElreVia.FPlot that the trace editor (part 143)
// draws with; this file stands in for the configurations of axes, diagrams and plots (pens, fonts, line and point types).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.FPlot
{
    public enum EDashing
    {
        Solid,
        Dashed,
        SOLID = Solid,
        DASH = Dashed,
        DASH_SOLID = Solid
    }

    public class PenConfig
    {
        public PenConfig(Color color) : this(color, EDashing.Solid)
        {
        }

        public PenConfig(Color color, EDashing dashing)
        {
            this.color = color;
            this.dashing = dashing;
        }

        public Color color;

        public EDashing dashing;
    }

    public class FontConfig
    {
        public FontConfig(string stName, float fSize)
        {
            this.stName = stName;
            this.fSize = fSize;
        }

        public string stName;

        public float fSize;

        /// <summary>The style bits of the font (italic 1, bold 2, underlined 4, strikethrough 8).</summary>
        public uint Flags;
    }

    public static class Util
    {
        /// <summary>The numbers over and over again: (1, 2) gives 1 2 1 2 1 2 ... (endless).</summary>
        public static IEnumerable<uint> CyclicEnum(params uint[] uis)
        {
            while (true)
                foreach (uint ui in uis)
                    yield return ui;
        }
    }

    public class AxisScaleConfig
    {
        public PenConfig pen;
        public double dTickMarkLength;
        public bool bGrid;
        public PenConfig penGrid;
    }

    /// <summary>The text of a value on an axis.</summary>
    public delegate string TValueToStr(double dValue, double dTickDistance);

    public class PlotAxisConfig
    {
        public enum EType
        {
            XBottom,
            YLeft,
            Time = XBottom,
            Value = YLeft,
            SAMPLES = XBottom,
            TIME = YLeft,
            // The visualization elements' (part 064) spellings: the horizontal time axis is scaled
            // linearly, the vertical value axis semi-logarithmically (1, 2, 5, 10, ...).
            HORZ = XBottom,
            VERT = YLeft,
            XAxis = XBottom,
            Linear = XBottom,
            Semilog = YLeft
        }

        public PlotAxisConfig(EType type)
        {
            this.type = type;
        }

        public EType type;
        public bool bDrawDescription;
        public bool bLabelMajorTickMarks;
        public Color colLabel;
        public double dTickMarkBaseDistance;
        public double dTickMarkFixedDistance;
        public int iTickMarkFixedSubdivisions;
        public string stDescription;
        public FontConfig fntLabel;
        public AxisScaleConfig sclMajor;
        public AxisScaleConfig sclMinor;
        public IEnumerable<uint> eTickMarkGrowFactors;
        public IEnumerable<uint> eTickMarkShrinkDivisors;
        public TValueToStr tValueToStr;
        public object tag;
    }

    public class PlotDiagramConfig
    {
        public PlotDiagramConfig(Color colBackground, Color colBackgroundSelected)
        {
            this.colBackground = colBackground;
            this.colBackgroundSelected = colBackgroundSelected;
        }

        public Color colBackground;

        public Color colBackgroundSelected;
    }

    /// <summary>A warning limit of a plot: values beyond it are drawn in its colour.</summary>
    public class WarningLimit
    {
        public WarningLimit(bool bActive, double dLimit, Color color)
        {
            this.bActive = bActive;
            this.dLimit = dLimit;
            this.color = color;
        }

        public bool bActive;
        public double dLimit;
        public Color color;
    }

    /// <summary>How a signal is drawn: its data, pen, lines, points and warning limits.</summary>
    public class PlotConfig
    {
        public enum ELineType
        {
            linNone,
            linConnected,
            linInverse,
            none = linNone,
            linear = linConnected,
            smooth = linInverse,
            // The visualization elements' (part 064) spellings; a step line is drawn as its own kind.
            EL_None = linNone,
            EL_Line = linConnected,
            EL_Step = 200,
        }

        public enum EPointType
        {
            ptNone,
            ptCross,
            ptCross3D,
            none = ptNone,
            small = ptCross,
            big = ptCross3D,
            // The visualization elements' (part 064) spellings; a dot is drawn as its own kind.
            EP_None = ptNone,
            EP_Cross = ptCross,
            EP_Dot = 200,
        }

        public PlotConfig(PlotDataSource ds, PenConfig pen, ELineType lineType, EPointType pointType, WarningLimit maxWarning, WarningLimit minWarning, object tag)
        {
            this.ds = ds;
            this.pen = pen;
            this.lineType = lineType;
            this.pointType = pointType;
            this.maxWarning = maxWarning;
            this.minWarning = minWarning;
            this.tag = tag;
        }

        public PlotDataSource ds;
        public PenConfig pen;
        public ELineType lineType;
        public EPointType pointType;
        public WarningLimit maxWarning;
        public WarningLimit minWarning;
        public object tag;
    }
}
