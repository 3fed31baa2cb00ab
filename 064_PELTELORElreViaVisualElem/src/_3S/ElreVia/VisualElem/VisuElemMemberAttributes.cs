/*
 * Names a visual element's member attributes by string key, with frame, text, scaling and painting
 * keys as public constants and font keys in a nested static class. C# inlines constants into
 * calling code at compile time, so changing a value requires recompiling its callers.
 */
using System;

namespace PELTELOR.ElreVia.VisualElem
{
    public abstract class VisuElemMemberAttributes
    {
        /// <summary>
        /// Being protected on an abstract class, it allows only subclasses to construct this type.
        /// </summary>
        protected VisuElemMemberAttributes()
        {
        }

        public const string Clipping = "Clipping";
        public const string DrawFrame = "DrawFrame";
        public const string ScaleType = "ScaleType";
        public const string FrameReferences = "FrameReferences";
        /// <summary>
        /// The stored key "DrawFrameColor" differs from the member name, so lookups match that
        /// string, not the identifier.
        /// </summary>
        public const string FrameColorStructureNode = "DrawFrameColor";
        public const string FrameLineStyle = "DrawFrameStyle"; // enumeration "Enum_LineStyles"
        public const string FrameLineWidth = "DrawFrameWidth";
        public const string DrawText = "DrawText";
        public const string TextHorizontalAlignment = "TextHorizontalAlignment"; // enumeration "Enum_HorizontalAlignment"
        public const string TextVerticalAlignment = "TextVerticalAlignment"; // enumeration "Enum_VerticalAlignment"
        public const string OfflineTextProperties = "OfflineTextProperties";
        public const string PaintOffsetDirection = "PaintOffsetDirection"; // enumeration "Enum_Directions2"

        /// <summary>
        /// Every font key carries a "Font" prefix, which the member names leave out.
        /// </summary>
        public static class FontAttributes
        {
            public const string Name = "FontName";
            public const string Height = "FontHeight";
            public const string Flags = "FontFlags";
            public const string Charset = "FontCharset";
            public const string Color = "FontColor";
        }
    }
}
