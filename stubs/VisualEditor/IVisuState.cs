// Part of the stand-in for the platform: the drawing state of a visual editor's renderer (part 137's
// namespace), which the paint commands of part 007 set and use.
using System.Drawing;

namespace PELTELOR.ElreVia.VisualEditor
{
    public interface IVisuState
    {
        Brush FillState { get; set; }

        Pen LineState { get; set; }

        Font FontState { get; set; }

        Brush FontBrush { get; set; }
    }

    public interface IVisuState2 : IVisuState
    {
        /// <summary>Replaces the name by the installed font that matches it; false if none does.</summary>
        bool FindWindowsMatchingFont(ref string stFontName);
    }

    public interface IVisuState3 : IVisuState2
    {
        IGradientInfo CurrentGradient { get; set; }

        bool bUseGradient { get; set; }
    }

    /// <summary>A gradient fill that makes its brush for an area.</summary>
    public interface IGradientInfo
    {
        Brush CreateGradientBrush(Rectangle rectangle);

        Brush CreateGradientBrush(Point[] points);
    }

    /// <summary>Where a renderer draws.</summary>
    public enum RenderLocation
    {
        Screen,
        OffScreenBmp
    }

    /// <summary>The data that the paint commands keep with a renderer.</summary>
    public interface IVisuStateData
    {
        object Tag { get; set; }

        RenderLocation RenderLocation { get; set; }
    }

    /// <summary>Told when the online visualization logs out.</summary>
    public interface INotifyOnLogout
    {
        void Logout();
    }
}
