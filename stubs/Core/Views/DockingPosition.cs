// Part of the stand-in for the platform: where a view may dock in the main frame.
using System;

namespace PELTELOR.ElreVia.Core.Views
{
    [Flags]
    public enum DockingPosition
    {
        Left = 0x1,
        Right = 0x2,
        Top = 0x4,
        Bottom = 0x8,
        Float = 0x10,
        Floating = Float,
        Document = 0x20,
        /// <summary>A page among the documents (the transition editor's name for it).</summary>
        Tabbed = Document,
        All = Left | Right | Top | Bottom | Float | Document,
        /// <summary>The editor fills the documents' area (the CAM editor's name of it).</summary>
        Fill = Document,
        /// <summary>Among the documents (the store view's name of it).</summary>
        Documents = Document,
        /// <summary>Docked in place among the documents (the alarm editors' name of it).</summary>
        InPlaceDockable = Document,
        /// <summary>With the object's editor, among the documents (part 140's name of it).</summary>
        Associated = Document,
        // The places of the property view (part 046): the stand-in frame docks on a side as a whole.
        RightTop = Right,
        RightCenter = Right,
        RightBottom = Right,
        LeftCenter = Left,
        MessageView = Bottom
    }
}
