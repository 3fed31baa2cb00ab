// Part of the stand-in for the platform: the appearance of a trace diagram's axis (part 086 TraceObject).
using System.Drawing;

namespace PELTELOR.ElreVia.TraceObject
{
    /// <summary>How an axis is scaled: to the values (Auto), fixed bounds, or a fixed length that moves
    /// with the values. The older names of the PlotLib tables are kept as aliases.</summary>
    public enum EAxisScaleMode
    {
        Auto = 0,
        Fixed = 1,
        FixedRange = 2,
        Actual = Auto,
        Constant = Fixed,
        MinPlusMax = FixedRange,
        // The trace editor's (part 143) names: Auto shows all values, a fixed range of Range length
        // scrolls with the newest values, fixed bounds stay.
        Automatic = Auto,
        Normal = Auto,
        setmmAuto = Auto,
        CenteredRange = FixedRange,
        ScrollOn = FixedRange,
        FixedOrigMinMax = Fixed,
        /// <summary>Fixed bounds that are widened where the values leave them (the trace editor's
        /// appearance dialog); FIXED and FIXEDRANGE are its names of Fixed and FixedRange.</summary>
        EnsureRange = 3,
        FIXED = Fixed,
        FIXEDRANGE = FixedRange,
        ENSURERANGE = EnsureRange,
        // Further members the visualization elements (part 064) use.
        AUTO_SCALE = 4,
        VARIABLE = 5,
        FixedLength = 6,
        e_AxisScaleValues = 7,
        e_AxisScaleMinMax = 8,
        e_AxisScaleAutomatic = 9,
        MinRangeAdaptInBounds = 10,
        MinMaxFixed = 11,
        MinMaxAdaptInBounds = 12,
        AutoScale = 13,
        // Part 073's (trace code generation) names: automatic exactly matching the values is Auto.
        AutomaticExacltyMatching = Auto, AutomaticApproximate = 14, Stable = 15,
    }

    public interface IAxisSettings
    {
        EAxisScaleMode Mode { get; set; }

        double MinVal { get; set; }

        double MaxVal { get; set; }

        double Range { get; set; }

        bool DrawDescription { get; set; }

        string Description { get; set; }

        Color Color { get; set; }

        IFontDesc Font { get; set; }

        bool DrawGrid { get; set; }

        Color GridColor { get; set; }
    }

    public interface IAxisSettings2 : IAxisSettings
    {
        bool TickMarkFixedSpacing { get; set; }

        double TickMarkFixedDistance { get; set; }

        int TickMarkFixedSubdivisions { get; set; }
    }

    public interface IFontDesc
    {
        string Name { get; set; }

        float Size { get; set; }
    }

    public interface IDiagramSettings
    {
        Color BgColor { get; set; }

        Color BgColorSel { get; set; }
    }

    public interface IAppearanceSettings : System.ICloneable
    {
        IAxisSettings TimeAxis { get; set; }

        IAxisSettings YAxisCommon { get; set; }

        IDiagramSettings Diagram { get; set; }
    }
}
