using System;
using System.Collections;
using System.Drawing;

namespace PELTELOR.ElreVia._PlotLib
{
	/// <summary>
	/// Summary description for SubDivisionConfigClass.
	/// </summary>
	public class SubDivisionConfigClass
	{
		/// <summary>
		/// These are the defaults for a new subdivision: a direction of (1, -1), 1-pixel black
		/// ticks and grid lines in dashed gray.
		/// </summary>
		public SubDivisionConfigClass()
		{
            pDirection.X = 1;
            pDirection.Y = -1;

            pPen = new Pen(Color.Black, 1);
            sfLabelFormat = new StringFormat();
            sfLabelFormat.Alignment = StringAlignment.Center;
            fLabelFont = new Font("Arial", 10);
            bLabelColor = new SolidBrush(Color.Black);

            nSize = 3;
            fDivision = 0;
            fDistance = 1;
            nLabelAlignmentType = 6;
            nTypeOfLabel = 0;
            bGrid = true;
            pGridPen = new Pen(Color.Gray, 1);
            pGridPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
		}

		/// <summary>
		/// Write all valuable class member to a hashtable with values transformed to a recreate able string to save and exchange informations.
		/// </summary>
		/// <param name="hash">write in the hashtable</param>
		/// <param name="nIDPlotLib">the ID of the PlotLib inside the hashtable</param>
		/// <param name="nIDAxis">the ID of the axis inside the hashtable</param>
		/// <param name="nIDSubDivision">the ID of the sub division inside the hashtable</param>
		/// <returns>true if all information were found</returns>
		public bool WriteToHashtable(Hashtable hash, int nIDPlotLib, int nIDAxis, int nIDSubDivision)
		{
			// A false result means at least one pen, font, brush or format group was skipped. Its
			// keys are then absent, and the Hashtable constructor cannot read such a table back.
			bool bAllValuesFound = true;

			//Hashtable for Point
            hash.Add("Axis SubDivision Direction X " + nIDPlotLib + " " + nIDAxis + " " + nIDSubDivision, pDirection.X);
			hash.Add("Axis SubDivision Direction Y " + nIDPlotLib + " " + nIDAxis + " " + nIDSubDivision, pDirection.Y);
            
            //Hashtable for Pen
			if (pPen != null)
			{
                // Pen.Width is stored as a boxed float. The reader unboxes with (float), so a
                // table built elsewhere must use exactly float here, not double.
                hash.Add("Axis SubDivision Pen Width " + nIDPlotLib + " " + nIDAxis + " " + nIDSubDivision, pPen.Width);
                // Colours are stored as ARGB ints. A named colour such as Color.Black comes back
                // with the same ARGB value but is not equal to the named colour under
                // Color.Equals.
                hash.Add("Axis SubDivision Pen Color " + nIDPlotLib + " " + nIDAxis + " " + nIDSubDivision, pPen.Color.ToArgb());
                // Only the DashStyle enum value is kept. Any other pen settings return to their
                // defaults on reading.
                hash.Add("Axis SubDivision Pen DashStyle " + nIDPlotLib + " " + nIDAxis + " " + nIDSubDivision, (int)pPen.DashStyle);
			}
			else
				bAllValuesFound = false;

			// Keys end with the three IDs, for example "Axis SubDivision Size 0 1 2".
			// Hashtable.Add throws on a duplicate key, so the same IDs can be written only once
			// per table.
			hash.Add("Axis SubDivision Size " + nIDPlotLib + " " + nIDAxis + " " + nIDSubDivision, nSize);
            // Despite the key name, this holds the float fDivision, and it is read back with
            // (float).
            hash.Add("Axis SubDivision NumberOfDivisions " + nIDPlotLib + " " + nIDAxis + " " + nIDSubDivision, fDivision);
            hash.Add("Axis SubDivision DistanceBetweenDivisions " + nIDPlotLib + " " + nIDAxis + " " + nIDSubDivision, fDistance);
            hash.Add("Axis SubDivision Label AlignmentType " + nIDPlotLib + " " + nIDAxis + " " + nIDSubDivision, nLabelAlignmentType);
            hash.Add("Axis SubDivision Label Type " + nIDPlotLib + " " + nIDAxis + " " + nIDSubDivision, nTypeOfLabel);

            //Hashtable for Font
			if (fLabelFont != null)
			{
				hash.Add("Axis SubDivision Label Font Size " + nIDPlotLib + " " + nIDAxis + " " + nIDSubDivision, fLabelFont.Size);
				hash.Add("Axis SubDivision Label Font Name " + nIDPlotLib + " " + nIDAxis + " " + nIDSubDivision, fLabelFont.Name);
				hash.Add("Axis SubDivision Label Font Style " + nIDPlotLib + " " + nIDAxis + " " + nIDSubDivision, (int)fLabelFont.Style);
			}
			else
				bAllValuesFound = false;

			//Hashtable for Brush
			if (bLabelColor != null)
				hash.Add("Axis SubDivision Label Brush Color " + nIDPlotLib + " " + nIDAxis + " " + nIDSubDivision, bLabelColor.Color.ToArgb());
			else
				bAllValuesFound = false;

			//Hashtable for StringFormat
			if (sfLabelFormat != null)
				hash.Add("Axis SubDivision Label Format Alignment " + nIDPlotLib + " " + nIDAxis + " " + nIDSubDivision, (int)sfLabelFormat.Alignment);
			else
				bAllValuesFound = false;

			// This key has no "SubDivision" in it, unlike the others. It must stay identical to
			// the key read in the Hashtable constructor.
			hash.Add("Axis Grid Paint " + nIDPlotLib + " " + nIDAxis + " " + nIDSubDivision, bGrid);

            //Hashtable for Pen
            if (pGridPen != null)
            {
                hash.Add("Axis SubDivision Grid Pen Width " + nIDPlotLib + " " + nIDAxis + " " + nIDSubDivision, pGridPen.Width);
                hash.Add("Axis SubDivision Grid Pen Color " + nIDPlotLib + " " + nIDAxis + " " + nIDSubDivision, pGridPen.Color.ToArgb());
                hash.Add("Axis SubDivision Grid Pen DashStyle " + nIDPlotLib + " " + nIDAxis + " " + nIDSubDivision, (int)pGridPen.DashStyle);
            }
            else
                bAllValuesFound = false;
            
            return bAllValuesFound;
		}

		/// <summary>
		/// read from hashtable class member
		/// </summary>  
		/// <param name="hash">read from hashtable</param>
		/// <param name="nIDPlotLib">the ID of the PlotLib inside the hashtable</param>
		/// <param name="nIDAxis">the ID of the axis inside the hashtable</param>
		/// <param name="nIDSubDivision">the ID of the sub division inside the hashtable</param>
		public SubDivisionConfigClass(Hashtable hash, int nIDPlotLib, int nIDAxis, int nIDSubDivision)
		{
            //Hashtable for Point
            pDirection = new Point();
            // Tables without the X key still load, and X falls back to 1, the same value the
            // default constructor uses.
            if (hash.Contains("Axis SubDivision Direction X " + nIDPlotLib + " " + nIDAxis + " " + nIDSubDivision))
                pDirection.X = (int)hash["Axis SubDivision Direction X " + nIDPlotLib + " " + nIDAxis + " " + nIDSubDivision];
            else
                pDirection.X = 1;

            // The remaining keys are required. A missing key returns null from the Hashtable, and
            // the unboxing cast then throws, so only the X direction and the font style may be
            // absent.
            pDirection.Y = (int)hash["Axis SubDivision Direction Y " + nIDPlotLib + " " + nIDAxis + " " + nIDSubDivision];

            //Hashtable for Pen
            this.pPen = new Pen(Color.FromArgb((int)hash["Axis SubDivision Pen Color " + nIDPlotLib + " " + nIDAxis + " " + nIDSubDivision]),
                (float)hash["Axis SubDivision Pen Width " + nIDPlotLib + " " + nIDAxis + " " + nIDSubDivision]);
            this.pPen.DashStyle = (System.Drawing.Drawing2D.DashStyle)(int)hash["Axis SubDivision Pen DashStyle " + nIDPlotLib + " " + nIDAxis + " " + nIDSubDivision];
            
            // These must be boxed int and float exactly as written, because unboxing to a
            // different numeric type throws.
            this.nSize = (int)hash["Axis SubDivision Size " + nIDPlotLib + " " + nIDAxis + " " + nIDSubDivision];
            this.fDivision = (float)hash["Axis SubDivision NumberOfDivisions " + nIDPlotLib + " " + nIDAxis + " " + nIDSubDivision];
            this.fDistance = (float)hash["Axis SubDivision DistanceBetweenDivisions " + nIDPlotLib + " " + nIDAxis + " " + nIDSubDivision];
            this.nLabelAlignmentType = (int)hash["Axis SubDivision Label AlignmentType " + nIDPlotLib + " " + nIDAxis + " " + nIDSubDivision];
            this.nTypeOfLabel = (int)hash["Axis SubDivision Label Type " + nIDPlotLib + " " + nIDAxis + " " + nIDSubDivision];

            //Hashtable for Font
            if (hash.Contains("Axis SubDivision Label Font Style " + nIDPlotLib + " " + nIDAxis + " " + nIDSubDivision))
            {
                // The style key is optional when reading. Without it the two-argument Font
                // constructor gives a regular style.
                this.fLabelFont = new Font(
                    (string)hash["Axis SubDivision Label Font Name " + nIDPlotLib + " " + nIDAxis + " " + nIDSubDivision],
                    (float)hash["Axis SubDivision Label Font Size " + nIDPlotLib + " " + nIDAxis + " " + nIDSubDivision],
                    (FontStyle)(int)hash["Axis SubDivision Label Font Style " + nIDPlotLib + " " + nIDAxis + " " + nIDSubDivision]);
            }
            else
            {
                this.fLabelFont = new Font(
                    (string)hash["Axis SubDivision Label Font Name " + nIDPlotLib + " " + nIDAxis + " " + nIDSubDivision],
                    (float)hash["Axis SubDivision Label Font Size " + nIDPlotLib + " " + nIDAxis + " " + nIDSubDivision]
                    );
            }

            //Hashtable for Brush
            this.bLabelColor = new SolidBrush(
                Color.FromArgb((int)hash["Axis SubDivision Label Brush Color " + nIDPlotLib + " " + nIDAxis + " " + nIDSubDivision]
                ));

            //Hashtable for StringFormat
            this.sfLabelFormat = new StringFormat();
            // Only the alignment of the StringFormat is saved. Every other format setting is the
            // default of a new StringFormat.
            this.sfLabelFormat.Alignment =
                (StringAlignment)(int)hash["Axis SubDivision Label Format Alignment " + nIDPlotLib + " " + nIDAxis + " " + nIDSubDivision];

            bGrid = (bool)hash["Axis Grid Paint " + nIDPlotLib + " " + nIDAxis + " " + nIDSubDivision];

            //Hashtable for Pen
            this.pGridPen = new Pen(Color.FromArgb((int)hash["Axis SubDivision Grid Pen Color " + nIDPlotLib + " " + nIDAxis + " " + nIDSubDivision]),
                (float)hash["Axis SubDivision Grid Pen Width " + nIDPlotLib + " " + nIDAxis + " " + nIDSubDivision]);
            this.pGridPen.DashStyle = (System.Drawing.Drawing2D.DashStyle)(int)hash["Axis SubDivision Grid Pen DashStyle " + nIDPlotLib + " " + nIDAxis + " " + nIDSubDivision];
		}

		///<summary> Point for the direction </summary>
		public Point pDirection;
		///<summary> Pen for the sub division </summary>
		public Pen pPen;
		public int nSize;
		///<summary> Number of sub divisions </summary>
		public float fDivision;
		///<summary> Distance between two sub divisions </summary>
		public float fDistance;
		public int nLabelAlignmentType;
		public int nTypeOfLabel;
		///<summary> Font of the labeling axis </summary>
		public Font fLabelFont;
		///<summary> Color of the text of the labeling axis </summary>
		public SolidBrush bLabelColor;
		public StringFormat sfLabelFormat;
        public bool bGrid;
        public Pen pGridPen;
	}
}
