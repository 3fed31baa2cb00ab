/*
 * Holds the settings of one diagram axis: scale mode, bounds and span, label text, colours, font,
 * grid and fixed tick-mark spacing. The enum mode and the colours are kept as plain ints, and the
 * properties convert them on each get and set. Range is a field of its own and is not recomputed
 * when MinVal or MaxVal change; only CreateDefault derives it from them. Only the two tick-mark
 * setters validate their input. CreateDefault builds one preset for a time axis and another for a
 * value axis.
 */
using System;
using System.Drawing;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.TraceObject
{
	/// <summary>
	/// This class holds the settings of a single axis of the trace diagram
	/// </summary>
	[TypeGuid("{6ACE1446-1A6B-4117-97C0-65C2081A8054}")]
	[StorageVersion("3.4.3.0")]
	public class AxisSettings : GenericObject2, IAxisSettings2
	{
        // private members
        [StorageVersion("3.4.3.0")]
        [DefaultDuplication(DuplicationMethod.Clone)]
        [DefaultSerialization("Mode")]
        private int m_mode;
        /// <summary>
        /// Nothing in this class keeps MinVal below MaxVal.
        /// </summary>
        [DefaultSerialization("Min")]
        [StorageVersion("3.4.3.0")]
        [DefaultDuplication(DuplicationMethod.Clone)]
        private double m_dMin;
        [DefaultDuplication(DuplicationMethod.Clone)]
        [StorageVersion("3.4.3.0")]
        [DefaultSerialization("Max")]
        private double m_dMax;
        /// <summary>
        /// Kept apart from Min and Max. The MinVal and MaxVal setters leave it stale, so code that
        /// changes the bounds must set Range itself.
        /// </summary>
        [DefaultDuplication(DuplicationMethod.Clone)]
        [StorageVersion("3.4.3.0")]
        [DefaultSerialization("Range")]
        private double m_dRange;
        [StorageVersion("3.4.3.0")]
        [DefaultSerialization("DrawDesc")]
        [DefaultDuplication(DuplicationMethod.Clone)]
        private bool m_bDrawDesc;
        [StorageVersion("3.4.3.0")]
        [DefaultDuplication(DuplicationMethod.Clone)]
        [DefaultSerialization("Desc")]
        private string m_stDesc;
        /// <summary>
        /// Colour stored as a 32-bit ARGB integer, converted by the Color property in both
        /// directions.
        /// </summary>
        [StorageVersion("3.4.3.0")]
        [DefaultDuplication(DuplicationMethod.Clone)]
        [DefaultSerialization("Col")]
        private int m_iCol;
        /// <summary>
        /// The only field here whose duplication attribute is Reference; every other field in this
        /// class uses Clone.
        /// </summary>
        [StorageVersion("3.4.3.0")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        [DefaultSerialization("Font")]
        private IFontDesc m_fnt;
        [StorageVersion("3.4.3.0")]
        [DefaultDuplication(DuplicationMethod.Clone)]
        [DefaultSerialization("Grid")]
        private bool m_bGrid;
        [DefaultDuplication(DuplicationMethod.Clone)]
        [StorageVersion("3.4.3.0")]
        [DefaultSerialization("GridCol")]
        private int m_iColGrid;
        /// <summary>
        /// The three tick-mark fields carry a later StorageVersion than the other fields. Their
        /// StorageDefaultValue entries (false, 1.0 and 1) match their field initialisers.
        /// </summary>
        [StorageVersion("3.5.2.0")]
        [StorageDefaultValue(false)]
        [DefaultDuplication(DuplicationMethod.Clone)]
        [DefaultSerialization("TickMarkFixedSpacing")]
        private bool m_bTickMarkFixedSpacing;
        [DefaultDuplication(DuplicationMethod.Clone)]
        [StorageVersion("3.5.2.0")]
        [StorageDefaultValue(1d)]
        [DefaultSerialization("TickMarkFixedDistance")]
        private double m_dTickMarkFixedDistance = 1d;
        [StorageVersion("3.5.2.0")]
        [StorageDefaultValue(1)]
        [DefaultDuplication(DuplicationMethod.Clone)]
        [DefaultSerialization("TickMarkFixedSubdivisions")]
        private int m_iTickMarkFixedSubdivisions = 1;

		#region constructors
		public AxisSettings()
		{
		} // constructor

        #endregion
        #region properties

        /// <summary>
        /// The cast does no range check, so any int held in m_mode comes back as an EAxisScaleMode
        /// value, even one that names no member.
        /// </summary>
        public EAxisScaleMode Mode
        {
            get { return (EAxisScaleMode)m_mode; }
            set { m_mode = (int)value; }
        }

        public double MinVal
        {
            get { return m_dMin; }
            set { m_dMin = value; }
        }

        public double MaxVal
        {
            get { return m_dMax; }
            set { m_dMax = value; }
        }

        public double Range
        {
            get { return m_dRange; }
            set { m_dRange = value; }
        }

        public bool DrawDescription
        {
            get { return m_bDrawDesc; }
            set { m_bDrawDesc = value; }
        }

        public string Description
        {
            get { return m_stDesc; }
            set { m_stDesc = value; }
        }

        /// <summary>
        /// Round-trips through ToArgb. Color.Black therefore comes back as an unnamed Color with
        /// the same ARGB, and Color.Equals treats the two as different.
        /// </summary>
        public Color Color
        {
            get { return Color.FromArgb(m_iCol); }
            set { m_iCol = value.ToArgb(); }
        }

        public IFontDesc Font
        {
            get { return m_fnt; }
            set { m_fnt = value; }
        }

        public bool DrawGrid
        {
            get { return m_bGrid; }
            set { m_bGrid = value; }
        }

        public Color GridColor
        {
            get { return Color.FromArgb(m_iColGrid); }
            set { m_iColGrid = value.ToArgb(); }
        }

        public bool TickMarkFixedSpacing
        {
            get { return m_bTickMarkFixedSpacing; }
            set { m_bTickMarkFixedSpacing = value; }
        }

        public double TickMarkFixedDistance
        {
            get { return m_dTickMarkFixedDistance; }
            set
            {
                // Zero and negative distances throw. NaN passes, because NaN <= 0 is false.
                if (value <= 0d)
                {
                    throw new ArgumentException("TickMarkFixedDistance");
                }
                m_dTickMarkFixedDistance = value;
            }
        }

        public int TickMarkFixedSubdivisions
        {
            get { return m_iTickMarkFixedSubdivisions; }
            set
            {
                // Zero or a negative count throws, for example setting 0. The field's initial
                // value of 1 is the smallest value the setter accepts.
                if (value <= 0)
                {
                    throw new ArgumentException("TickMarkFixedSubdivisions");
                }
                m_iTickMarkFixedSubdivisions = value;
            }
        }

        #endregion
        #region static methods

        /// <summary>
        /// bTimeAxis picks between the two presets. Only the bounds and the tick distance differ
        /// between them.
        /// </summary>
        public static AxisSettings CreateDefault(bool bTimeAxis)
        {
            AxisSettings settings = new AxisSettings();
            // default(EAxisScaleMode) is the enum value 0.
            settings.Mode = default(EAxisScaleMode);
            if (bTimeAxis)
            {
                settings.MinVal = 0d;
                settings.MaxVal = 10000d;
            }
            else
            {
                settings.MinVal = -12d;
                settings.MaxVal = 12d;
            }
            // Must run after MinVal and MaxVal are set, because it reads them. Example: 10000 - 0
            // = 10000 for the time axis, and 12 - (-12) = 24 for the y axis.
            settings.Range = settings.MaxVal - settings.MinVal;
            settings.DrawGrid = true;
            settings.Font = new FontDesc("Arial", 8f);
            settings.Color = Color.Black;
            settings.GridColor = Color.Gray;
            settings.DrawDescription = false;
            settings.Description = "";
            settings.TickMarkFixedSpacing = false;
            // The distance is 1/10 of the default time span (10000 / 1000) and 1/24 of the default
            // y span (24 / 1). Fixed spacing itself stays off.
            settings.TickMarkFixedDistance = bTimeAxis ? 1000 : 1;
            settings.TickMarkFixedSubdivisions = 1;
            return settings;
        }

		#endregion
	}
}
