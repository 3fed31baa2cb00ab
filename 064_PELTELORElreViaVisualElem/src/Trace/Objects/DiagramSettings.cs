/*
 * Diagram appearance for a trace view: a background colour stored as an ARGB int, a flag for
 * whether that colour is used, and a named style colour. The explicit IDiagramSettings.BgColorSel
 * member maps the selected background onto the same stored colour. CreateDefault gives a white
 * background that is in use, with a matching named style colour.
 */
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.VisualElem.Trace.Objects
{
    [TypeGuid(@"{AD62E4A1-2E50-4264-800D-096CB544B9D0}")]
    [StorageVersion(@"3.5.1.0")]
    public sealed class DiagramSettings
        :
            GenericObject2,
            PELTELOR.ElreVia.TraceObject.IDiagramSettings3
    {
        #region fields

        [DefaultSerialization("Color")]
        [DefaultDuplication(DuplicationMethod.Value)]
        [StorageVersion(@"3.5.1.0")]
        private int _iColor;

        /// <summary>
        /// The initializer leaves this true on a parameterless object. Such an object has _iColor
        /// 0, a fully transparent ARGB value, and a null style colour.
        /// </summary>
        [DefaultSerialization("UseBgColor")]
        [DefaultDuplication(DuplicationMethod.Value)]
        [StorageIgnorable]
        [StorageVersion(@"3.5.2.0")]
        private bool _bUseBgColor = true;

        [DefaultSerialization("StyleColor")]
        [DefaultDuplication(DuplicationMethod.Clone)]
        [StorageVersion(@"3.5.3.0")]
        [StorageDefaultValue(null)]
        private INamedStyleColor _styleColor;

        #endregion fields

        #region constructors

        /// <summary>
        /// ctor
        /// </summary>
        public DiagramSettings()
            : base()
        {
        }

        /// <summary>
        /// ctor
        /// </summary>
        internal DiagramSettings(Color color, bool bUseBgColor)
        {
            this._iColor = color.ToArgb();
            this._bUseBgColor = bUseBgColor;
        }

        #endregion constructors

        #region properties

        public Color BgColor
        {
            get
            {
                // Returned as an unnamed colour with the stored ARGB value.
                return Color.FromArgb(this._iColor);
            }
            set
            {
                this._iColor = value.ToArgb();
            }
        }

        public bool UseBgColor
        {
            get
            {
                return this._bUseBgColor;
            }
            set
            {
                this._bUseBgColor = value;
            }
        }

        public INamedStyleColor BgStyleColor
        {
            get
            {
                return this._styleColor;
            }
            set
            {
                this._styleColor = value;
            }
        }

        /// <summary>
        /// The element stores one background colour; a selected diagram is drawn in it too.
        /// </summary>
        Color PELTELOR.ElreVia.TraceObject.IDiagramSettings.BgColorSel
        {
            get { return BgColor; }
            // The setter discards its value, so a following read still returns BgColor.
            set { }
        }

        #endregion properties

        #region static methods
        internal static DiagramSettings CreateDefault()
        {
            // White is stored as ARGB and again, with its known name White, in the style colour.
            return new DiagramSettings(Color.White, true) { BgStyleColor = new NamedStyleColor(Color.White, Color.White.Name) };
        }

        #endregion static methods
    }
}
