/*
 * Settings for one chart axis: scale mode, value bounds and range, description text, colours,
 * fonts, grid and fixed tick spacing. Colours are stored as ARGB ints and the scale mode as an
 * int, and the properties convert them on each get and set. MinVal and MaxVal keep Range equal to
 * their difference, while Range itself can be overwritten without moving either bound. The tick
 * distance and subdivision setters reject out-of-range values, and every other setter accepts any
 * value. CreateDefault builds the standard time axis or value axis used by AppearanceSettings.
 */
using System;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.TraceObject;

namespace PELTELOR.ElreVia.VisualElem.Trace.Objects
{
    /// <summary>
    /// Default implementation of IAxisSettings
    /// </summary>
    [TypeGuid(@"{D04B0416-BB4A-4B04-BA29-A3EB4D359FF9}")]
    [StorageVersion(@"3.5.1.0")]
    public sealed class AxisSettings
        :
            GenericObject2,
            IAxisSettings3
    {
        #region fields

        /// <summary>
        /// Mode casts this int to and from EAxisScaleMode without checking that it names a defined
        /// member.
        /// </summary>
        [DefaultSerialization("Mode")]
        [DefaultDuplication(DuplicationMethod.Value)]
        [StorageVersion(@"3.5.1.0")]
        private int _mode;

        [DefaultSerialization("Min")]
        [DefaultDuplication(DuplicationMethod.Value)]
        [StorageVersion(@"3.5.1.0")]
        private double _dMin;

        [DefaultSerialization("Max")]
        [DefaultDuplication(DuplicationMethod.Value)]
        [StorageVersion(@"3.5.1.0")]
        private double _dMax;

        /// <summary>
        /// Follows Max - Min whenever MinVal or MaxVal is set. A value written through Range stays
        /// until the next bound change replaces it.
        /// </summary>
        [DefaultSerialization("Range")]
        [DefaultDuplication(DuplicationMethod.Value)]
        [StorageVersion(@"3.5.1.0")]
        private double _dRange;

        [DefaultSerialization("DrawDesc")]
        [DefaultDuplication(DuplicationMethod.Value)]
        [StorageVersion(@"3.5.1.0")]
        private bool _bDrawDesc;

        [DefaultSerialization("Desc")]
        [DefaultDuplication(DuplicationMethod.Value)]
        [StorageVersion(@"3.5.1.0")]
        private string _stDesc;

        /// <summary>
        /// Colour as an ARGB int. Color reads it back through FromArgb, so a known colour such as
        /// Color.Black comes back with the same ARGB value but without its name.
        /// </summary>
        [DefaultSerialization("Col")]
        [DefaultDuplication(DuplicationMethod.Value)]
        [StorageVersion(@"3.5.1.0")]
        private int _iCol;

        /// <summary>
        /// A plain font description kept next to the named style font; CreateDefault sets both to
        /// Arial 8.
        /// </summary>
        [DefaultSerialization("Font")]
        [DefaultDuplication(DuplicationMethod.Clone)]
        [StorageVersion(@"3.5.1.0")]
        private IFontDesc _fnt;

        [DefaultSerialization("StyleFont")]
        [DefaultDuplication(DuplicationMethod.Clone)]
        [StorageVersion(@"3.5.3.0")]
        [StorageDefaultValue(null)]
        private INamedFontDescription _styleFont;

        [DefaultSerialization("Grid")]
        [DefaultDuplication(DuplicationMethod.Value)]
        [StorageVersion(@"3.5.1.0")]
        private bool _bGrid;
        
        [DefaultSerialization("GridCol")]
        [DefaultDuplication(DuplicationMethod.Value)]
        [StorageVersion(@"3.5.1.0")]
        private int _iColGrid;

        /// <summary>
        /// Grid colour as a named style colour, kept alongside the ARGB grid colour in _iColGrid.
        /// </summary>
        [DefaultSerialization("StyleGridColor")]
        [DefaultDuplication(DuplicationMethod.Clone)]
        [StorageVersion(@"3.5.3.0")]
        [StorageDefaultValue(null)]
        private INamedStyleColor _styleGridColor;

        // The following values were not implemented in 3.5.1.0.
        // So no handling of migration is needed.

        /// <summary>
        /// Defines if ticks are spaced by a fixed width 
        /// and if this width is specified by
        /// the property TickMarkFixedDistance (in logical units) and 
        /// the property TickMarkFixedSubdivisions.
        /// </summary>
        [DefaultSerialization("TickMarkFixedSpacing")]
        [DefaultDuplication(DuplicationMethod.Value)]
        [StorageVersion(@"3.5.2.0")]
        [StorageDefaultValue(false)]
        private bool m_bTickMarkFixedSpacing;

        /// <summary>
        /// Distance between two ticks in logical units.
        /// </summary>
        [DefaultSerialization("TickMarkFixedDistance")]
        [DefaultDuplication(DuplicationMethod.Value)]
        [StorageVersion(@"3.5.2.0")]
        [StorageDefaultValue(1.0)]
        private double m_dTickMarkFixedDistance = 1.0;

        /// <summary>
        /// A tick distance is subdivided by this value.
        /// </summary>
        [DefaultSerialization("TickMarkFixedSubdivisions")]
        [DefaultDuplication(DuplicationMethod.Value)]
        [StorageVersion(@"3.5.2.0")]
        [StorageDefaultValue(1)]
        private int m_iTickMarkFixedSubdivisions = 1;

        #endregion fields

        #region constructors

        /// <summary>
        /// ctor
        /// </summary>
        public AxisSettings()
            : base()
        {
        }

        #endregion constructors

        #region properties

        public EAxisScaleMode Mode
        {
            get
            {
                return (EAxisScaleMode)this._mode;
            }
            set
            {
                this._mode = (int)value; 
            }
        }

        /// <summary>
        /// Recomputes Range from the current Max: with Max 12, setting -12 gives 24. Min does not
        /// have to stay below Max, so Range can come out negative.
        /// </summary>
        public double MinVal
        {
            get
            {
                return this._dMin;
            }
            set
            {
                this._dMin = value;
                this._dRange = this._dMax - this._dMin;
            }
        }

        /// <summary>
        /// Uses the same recomputation from the current Min: with Min 0, setting 10000 gives Range
        /// 10000.
        /// </summary>
        public double MaxVal
        {
            get
            {
                return this._dMax;
            }
            set
            {
                this._dMax = value;
                this._dRange = this._dMax - this._dMin;
            }
        }

        /// <summary>
        /// Writing Range changes neither bound, so Range and MaxVal - MinVal can differ afterwards.
        /// </summary>
        public double Range
        {
            get
            {
                return this._dRange;
            }
            set
            {
                this._dRange = value;
            }
        }
        
        public bool DrawDescription
        {
            get
            {
                return this._bDrawDesc;
            }
            set
            {
                this._bDrawDesc = value;
            }
        }
        
        public string Description
        {
            get
            {
                return this._stDesc;
            }
            set
            {
                this._stDesc = value;
            }
        }
        
        /// <summary>
        /// ToArgb packs alpha and RGB into one int, so opaque colours, with alpha 255 in the top
        /// byte, are stored as negative ints.
        /// </summary>
        public Color Color
        {
            get
            {
                return Color.FromArgb(this._iCol);
            }
            set
            {
                this._iCol = value.ToArgb();
            }
        }
        
        public IFontDesc Font
        {
            get
            {
                return this._fnt;
            }
            set
            {
                this._fnt = value;
            }
        }
        
        public bool DrawGrid
        {
            get
            {
                return this._bGrid;
            }
            set
            {
                this._bGrid = value;
            }
        }
        /// <summary>
        /// Stored like Color: the ARGB value is kept, but a known colour's name is not.
        /// </summary>
        public Color GridColor
        {
            get
            {
                return Color.FromArgb(this._iColGrid);
            }
            set
            {
                this._iColGrid = value.ToArgb();
            }
        }
        /// <summary>
        /// Defines if ticks are spaced by a fixed width 
        /// and if this width is specified by
        /// the property TickMarkFixedDistance (in logical units) and 
        /// the property TickMarkFixedSubdivisions.
        /// </summary>
        public bool TickMarkFixedSpacing 
        { 
            get
            {
                return this.m_bTickMarkFixedSpacing;
            }
            set
            {
                this.m_bTickMarkFixedSpacing = value;
            }
        }

        /// <summary>
        /// Distance between two ticks in logical units.
        /// </summary>
        public double TickMarkFixedDistance 
        { 
            get
            {
                return this.m_dTickMarkFixedDistance;
            }
            // Zero and negative distances throw ArgumentException and leave the old value in
            // place. The initializer 1.0 makes a new object valid before any set.
            set
            {
                if (value <= 0)
                {
                    throw new ArgumentException(@"TickMarkFixedDistance");
                }
                this.m_dTickMarkFixedDistance = value;
            }
        }
        /// <summary>
        /// A tick distance is subdivided by this value.
        /// </summary>
        public int TickMarkFixedSubdivisions 
        {
            get
            {
                return this.m_iTickMarkFixedSubdivisions;
            }
            // Values below 1, including 0, throw ArgumentException, and the initializer 1 keeps a
            // new object valid.
            set
            {
                if (value < 1)
                {                   
                    throw new ArgumentException(@"TickMarkFixedSubdivisions");
                }
                this.m_iTickMarkFixedSubdivisions = value;
            }
        }

        public INamedStyleColor GridStyleColor
        {
            get
            {
                return this._styleGridColor;
            }
            set
            {
                this._styleGridColor = value;
            }
        }

        public INamedFontDescription StyleFont
        {
            get
            {
                return this._styleFont;
            }
            set
            {
                this._styleFont = value;
            }
        }

        #endregion properties

        #region static methods

        /// <summary>
        /// Every axis starts in AutoScale with the grid drawn, black text, a gray grid, Arial 8
        /// fonts, no description and fixed tick spacing off. Only the bounds and the tick distance
        /// depend on eForWhichAxis, and any value other than TimeAxis gets the value-axis bounds.
        /// </summary>
        internal static AxisSettings CreateDefault(EAxis eForWhichAxis)
        {
            AxisSettings axis = new AxisSettings();
            axis.Mode = EAxisScaleMode.AutoScale;
            if (EAxis.TimeAxis == eForWhichAxis)
            {
                // MinVal is set first. On a new object Max is 0, so Range passes through 0 - 0 = 0
                // and ends at 10000 once MaxVal is set.
                axis.MinVal = 0;
                axis.MaxVal = 10000;
            }
            else
            {
                // Range passes through 0 - (-12) = 12, then 12 - (-12) = 24.
                axis.MinVal = -12;
                axis.MaxVal = 12;            
            }
            // Gives the same 10000 or 24 the setters already left, whatever order the two bounds
            // were set in.
            axis.Range = axis.MaxVal - axis.MinVal;
            axis.DrawGrid = true;
            axis.Font = new FontDesc(@"Arial", 8);
            axis.StyleFont = new NamedStyleFont(@"Default", @"Arial", 8, System.Drawing.FontStyle.Regular, Color.Black);
            axis.Color = Color.Black;
            axis.GridColor = Color.Gray;
            // Color.Gray.Name is Gray, so the style colour is named after the colour it holds.
            axis.GridStyleColor = new NamedStyleColor(Color.Gray, Color.Gray.Name);
            axis.DrawDescription = false;
            axis.Description = string.Empty;
            axis.TickMarkFixedSpacing = false;
            // 1.0 for every axis; the time axis overrides it with 1000 next, and both values pass
            // the positive-value check.
            axis.TickMarkFixedDistance = 1.0d;
            if (EAxis.TimeAxis == eForWhichAxis)
            {
                // In Alt-Trace: times in milli seconds (ms)
                axis.TickMarkFixedDistance = 1000;
            }
            // 1 passes the at-least-1 check and matches the initializer.
            axis.TickMarkFixedSubdivisions = 1;
            return axis;
        }

        #endregion static methods
    }
}
