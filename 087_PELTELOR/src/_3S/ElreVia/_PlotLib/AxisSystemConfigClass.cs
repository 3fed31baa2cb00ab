/*
 * Holds the settings of one plot axis system and moves them to and from a Hashtable. The plain
 * constructors give a default pen, arrow, direction and position. WriteToHashtable flattens every
 * setting into entries whose keys end in the plot and axis IDs, and hands each subdivision to
 * SubDivisionConfigClass. The Hashtable constructor reads the same keys back. Key texts, IDs and
 * the subdivision index scheme (odd for X, even for Y) must match on both sides, or values are
 * lost or reading throws.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Collections;

namespace PELTELOR.ElreVia._PlotLib
{
	#region AxisSystemConfigClass

	/// <summary>
	/// Configuration of an axis system: frontiers, position, direction, pen, arrows,
	/// axis descriptions and subdivisions.
	/// </summary>
	public class AxisSystemConfigClass
	{
        /// <summary>
        /// Holds two entries: index 0 is saved as the left frontier and index 1 as the right. It
        /// must have at least two elements before WriteToHashtable is called.
        /// </summary>
        private object[] oFrontiersX;
        /// <summary>
        /// Index 0 is saved as the top frontier and index 1 as the bottom.
        /// </summary>
        private object[] oFrontiersY;
		/// <summary>
		/// Turns frontier objects into numbers for saving. The plain constructors leave both
		/// converters null, so they must be assigned before writing.
		/// </summary>
		public PlotLibTypeConverter tcConverterX;				// X-Axis-Converter
		public PlotLibTypeConverter tcConverterY;				// Y-Axis-Converter
		public System.Drawing.Point pPosition;					// xy-position of the axis,form the bottom,left point of the axissystem
		public System.Drawing.Point pDirection;					// increasing direction for x and y axis
		/// <summary>
		/// Either array may stay null, and then no subdivision entries are written for that axis.
		/// </summary>
		public SubDivisionConfigClass[] psubX;					// description of the value axis
		public SubDivisionConfigClass[] psubY;
		public int nForceFrontiers;								// auto scale
		public Pen pPen;										// axis pen
		public int nPaintArrow;									// arrow at the end of the axis
		public int nArrowSize;									// size of the arrow
        public string stDescriptionXText;						// description text of the x axis
        public int nDescriptionXStyle;
        public string stDescriptionYText;
        public Font fDescriptionXFont;							// font of the description
        public Font fDescriptionYFont;
        public int nDescriptionYStyle;

        /// <summary>
        /// Hands out and replaces the array itself, so the caller and this object share one array.
        /// </summary>
        public object[] XFrontiers
        {
            get { return oFrontiersX; }
            set
            {
                oFrontiersX = value;
            }

        }

        public object[] YFrontiers
        {
            get { return oFrontiersY; }
            set
            {
                oFrontiersY = value;
            }

        }

        #region constructors

		/// <summary>
		/// Leaves frontiers, converters and subdivisions null, so these must be set before
		/// WriteToHashtable is called.
		/// </summary>
		public AxisSystemConfigClass()
		{
			// defaults
			nPaintArrow = 1;
			nArrowSize = 3;
			stDescriptionXText = "";
			nDescriptionXStyle = 0;
			stDescriptionYText = "";
			nDescriptionYStyle = 0;
			pPen = new System.Drawing.Pen(System.Drawing.Color.Black,1.0f);
			nForceFrontiers = 8;
			pDirection = new System.Drawing.Point(1,-1);
			pPosition = new System.Drawing.Point(-1,1);
			fDescriptionYFont = null;
			fDescriptionXFont = null;
			
		}

		/// <summary>
		/// Keeps references to the given arrays, so later changes made through them show up here.
		/// </summary>
		public AxisSystemConfigClass(object[] pX,object[] pY)
		{
			// the constructor with initialization
			oFrontiersX = pX;
			oFrontiersY = pY;
			// defaults
			nPaintArrow = 1;
			nArrowSize = 3;
			stDescriptionXText = "";
			nDescriptionXStyle = 0;
			stDescriptionYText = "";
			nDescriptionYStyle = 0;
			pPen = new System.Drawing.Pen(System.Drawing.Color.Black,1.0f);
			nForceFrontiers = 8;
			pDirection = new System.Drawing.Point(1,-1);
			pPosition = new System.Drawing.Point(-1,1);
			fDescriptionYFont = null;
			fDescriptionXFont = null;
		}
        #endregion constructors


        #region serialization

        /// <summary>
        /// Each key is a name followed by the plot ID and the axis ID, separated by spaces. For
        /// example, nIDPlotLib 2 and nIDAxis 0 give "Axis AutoScale 2 0". Hashtable.Add throws when
        /// a key already exists, so writing the same IDs twice into one table fails. The result is
        /// true unless a subdivision write returns false.
        /// </summary>
        public bool WriteToHashtable(Hashtable hash, int nIDPlotLib, int nIDAxis)
        {
            bool bError = true;
            System.ComponentModel.StringConverter myStringConverter = new System.ComponentModel.StringConverter();

            hash.Add("Axis SubDivision Direction X " + nIDPlotLib + " " + nIDAxis, pDirection.X);
            // Frontiers are stored as the converter's number, not as the original objects.
            hash.Add("Axis VirutalFrontier Left " + nIDPlotLib + " " + nIDAxis, tcConverterX.ConvertToNumber(oFrontiersX[0]));
            hash.Add("Axis VirutalFrontier Right " + nIDPlotLib + " " + nIDAxis, tcConverterX.ConvertToNumber(oFrontiersX[1]));
            hash.Add("Axis VirutalFrontier Top " + nIDPlotLib + " " + nIDAxis, tcConverterY.ConvertToNumber(oFrontiersY[0]));
            hash.Add("Axis VirutalFrontier Bottom " + nIDPlotLib + " " + nIDAxis, tcConverterY.ConvertToNumber(oFrontiersY[1]));
            hash.Add("Axis AxisPosition X " + nIDPlotLib + " " + nIDAxis, pPosition.X);
            hash.Add("Axis AxisPosition Y " + nIDPlotLib + " " + nIDAxis, pPosition.Y);
            hash.Add("Axis AxisDirection X " + nIDPlotLib + " " + nIDAxis, pDirection.X);
            hash.Add("Axis AxisDirection Y " + nIDPlotLib + " " + nIDAxis, pDirection.Y);
            hash.Add("Axis AutoScale " + nIDPlotLib + " " + nIDAxis, nForceFrontiers);
            hash.Add("Axis Pen Width " + nIDPlotLib + " " + nIDAxis, pPen.Width);
            // The colour is kept as an ARGB int so that Color.FromArgb can rebuild it on reading.
            hash.Add("Axis Pen Color " + nIDPlotLib + " " + nIDAxis, pPen.Color.ToArgb());
            // DashStyle is stored as its int value, and the reading constructor casts it back.
            hash.Add("Axis Pen Dashstyle " + nIDPlotLib + " " + nIDAxis, (int)pPen.DashStyle);
            hash.Add("Axis Arrow Style " + nIDPlotLib + " " + nIDAxis, nPaintArrow);
            hash.Add("Axis Arrow Size " + nIDPlotLib + " " + nIDAxis, nArrowSize);
            hash.Add("Axis LegendX Text " + nIDPlotLib + " " + nIDAxis, stDescriptionXText);
            hash.Add("Axis LegendX Style " + nIDPlotLib + " " + nIDAxis, nDescriptionXStyle);
            hash.Add("Axis LegendY Text " + nIDPlotLib + " " + nIDAxis, stDescriptionYText);
            hash.Add("Axis LegendY Style " + nIDPlotLib + " " + nIDAxis, nDescriptionYStyle);
            if (psubX != null)
            {
                hash.Add("Axis X SubDivision Number " + nIDPlotLib + " " + nIDAxis, psubX.Length);
                // X subdivisions use indices i*2+1 (1, 3, 5 …) and Y subdivisions use i*2 (0, 2, 4
                // …), so both can share one key range without clashing.
                for (int i = 0; i < psubX.Length; i++)
                {
                    // Because && short-circuits, once one call returns false the later
                    // subdivisions are not written at all.
                    bError = bError && psubX[i].WriteToHashtable(hash, nIDPlotLib, nIDAxis, i * 2 + 1);
                }
            }
            if (psubY != null)
            {
                hash.Add("Axis Y SubDivision Number " + nIDPlotLib + " " + nIDAxis, psubY.Length);
                for (int i = 0; i < psubY.Length; i++)
                {
                    bError = bError && psubY[i].WriteToHashtable(hash, nIDPlotLib, nIDAxis, i * 2 );
                }
            }
            // A font is written only when one is set. Without these keys the reading constructor
            // leaves the font null.
            if (fDescriptionXFont != null)
            {
                hash.Add("Axis LegendX Font Size " + nIDPlotLib + " " + nIDAxis, fDescriptionXFont.Size);
                hash.Add("Axis LegendX Font Name " + nIDPlotLib + " " + nIDAxis, fDescriptionXFont.Name);
            }
            if (fDescriptionYFont != null)
            {
                hash.Add("Axis LegendY Font Size " + nIDPlotLib + " " + nIDAxis, fDescriptionYFont.Size);
                hash.Add("Axis LegendY Font Name " + nIDPlotLib + " " + nIDAxis, fDescriptionYFont.Name);
            }
            return bError;
        }

        /// <summary>
        /// Rebuilds an object from entries written by WriteToHashtable with the same IDs. Required
        /// keys are unboxed directly, so a missing key or a value of another type throws. Legend
        /// text and style, subdivisions and fonts are optional.
        /// </summary>
        public AxisSystemConfigClass(Hashtable hash, int nIDPlotLib, int nIDAxis)
        {
            pDirection.X = (int)(hash["Axis SubDivision Direction X " + nIDPlotLib + " " + nIDAxis]);
            oFrontiersX = new object[2];
            oFrontiersY = new object[2];
            // The stored numbers go into the arrays as they are and are not converted back to the
            // objects first written.
            oFrontiersX[0] = hash["Axis VirutalFrontier Left " + nIDPlotLib + " " + nIDAxis];
            oFrontiersX[1] = hash["Axis VirutalFrontier Right " + nIDPlotLib + " " + nIDAxis];
            oFrontiersY[0] = hash["Axis VirutalFrontier Top " + nIDPlotLib + " " + nIDAxis];
            oFrontiersY[1] = hash["Axis VirutalFrontier Bottom " + nIDPlotLib + " " + nIDAxis];
            // Converters are not part of the table, so fresh default ones are created here.
            tcConverterX = new PlotLibTypeConverter();
            tcConverterY = new PlotLibTypeConverter();
            pPosition = new Point();
            pPosition.X = (int)(hash["Axis AxisPosition X " + nIDPlotLib + " " + nIDAxis]);
            pPosition.Y = (int)(hash["Axis AxisPosition Y " + nIDPlotLib + " " + nIDAxis]);
            pDirection = new Point();
            pDirection.X = (int)(hash["Axis AxisDirection X " + nIDPlotLib + " " + nIDAxis]);
            pDirection.Y = (int)(hash["Axis AxisDirection Y " + nIDPlotLib + " " + nIDAxis]);
            nForceFrontiers = (int)(hash["Axis AutoScale " + nIDPlotLib + " " + nIDAxis]);
            // Unboxing needs a float, which matches the Pen.Width value boxed by WriteToHashtable.
            float fWidth = (float)(hash["Axis Pen Width " + nIDPlotLib + " " + nIDAxis]);
            pPen = new System.Drawing.Pen(System.Drawing.Color.FromArgb((int)hash["Axis Pen Color " + nIDPlotLib + " " + nIDAxis]), fWidth);
            // Unboxes to int first, because the value was stored as int, and then casts it to the
            // enum.
            pPen.DashStyle = (DashStyle)(int)(hash["Axis Pen Dashstyle " + nIDPlotLib + " " + nIDAxis]);
            nPaintArrow = (int)(hash["Axis Arrow Style " + nIDPlotLib + " " + nIDAxis]);
            nArrowSize = (int)(hash["Axis Arrow Size " + nIDPlotLib + " " + nIDAxis]);
            // Missing legend entries fall back to the same defaults the plain constructors use: an
            // empty text and style 0.
            if (hash.Contains("Axis LegendX Text " + nIDPlotLib + " " + nIDAxis))
            {
                stDescriptionXText = (string)(hash["Axis LegendX Text " + nIDPlotLib + " " + nIDAxis]);
            }
            else stDescriptionXText = "";
            if (hash.Contains("Axis LegendX Style " + nIDPlotLib + " " + nIDAxis))
            {
                nDescriptionXStyle = (int)(hash["Axis LegendX Style " + nIDPlotLib + " " + nIDAxis]);
            }
            else nDescriptionXStyle = 0;
            if (hash.Contains("Axis LegendY Text " + nIDPlotLib + " " + nIDAxis))
            {
                stDescriptionYText = (string)(hash["Axis LegendY Text " + nIDPlotLib + " " + nIDAxis]);
            }
            else stDescriptionYText = "";
            if (hash.Contains("Axis LegendY Style " + nIDPlotLib + " " + nIDAxis))
            {
                nDescriptionYStyle = (int)(hash["Axis LegendY Style " + nIDPlotLib + " " + nIDAxis]);
            }
            else nDescriptionYStyle = 0;
            // A missing count leaves psubX null, while a count of 0 gives an empty array.
            if (hash.Contains("Axis X SubDivision Number " + nIDPlotLib + " " + nIDAxis))
            {
                psubX = new SubDivisionConfigClass[(int)(hash["Axis X SubDivision Number " + nIDPlotLib + " " + nIDAxis])];
                for (int i = 0; i < psubX.Length; i++)
                {
                    // Uses the same odd index as the writer, so the X entries are found again.
                    psubX[i] = new SubDivisionConfigClass(hash, nIDPlotLib, nIDAxis, i * 2 + 1);
                }
            }
            if (hash.Contains("Axis Y SubDivision Number " + nIDPlotLib + " " + nIDAxis))
            {
                psubY = new SubDivisionConfigClass[(int)(hash["Axis Y SubDivision Number " + nIDPlotLib + " " + nIDAxis])];
                for (int i = 0; i < psubY.Length; i++)
                {
                    // Even indices match the Y subdivisions written by WriteToHashtable.
                    psubY[i] = new SubDivisionConfigClass(hash, nIDPlotLib, nIDAxis, i * 2);
                }
            }
            // The font is built only when both size and name are present. Otherwise the field
            // keeps its default of null.
            if (hash.Contains("Axis LegendX Font Size " + nIDPlotLib + " " + nIDAxis))
            {
                if (hash.Contains("Axis LegendX Font Name " + nIDPlotLib + " " + nIDAxis))
                {
                    fDescriptionXFont = new System.Drawing.Font((string)(hash["Axis LegendX Font Name " + nIDPlotLib + " " + nIDAxis]), (float)(hash["Axis LegendX Font Size " + nIDPlotLib + " " + nIDAxis]));
                }

            }
            if (hash.Contains("Axis LegendY Font Size " + nIDPlotLib + " " + nIDAxis))
            {
                if (hash.Contains("Axis LegendY Font Name " + nIDPlotLib + " " + nIDAxis))
                {
                    fDescriptionYFont = new System.Drawing.Font((string)(hash["Axis LegendY Font Name " + nIDPlotLib + " " + nIDAxis]), (float)(hash["Axis LegendY Font Size " + nIDPlotLib + " " + nIDAxis]));
                }

            }

        }

        #endregion serialization


    }

	#endregion AxisSystemConfigClass
}
