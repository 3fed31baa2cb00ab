/*
 * Holds the drawing settings of one graph in a plot axis system: a graph type code, a name, a pen,
 * a label flag, and optional maximum and minimum warning thresholds with their own pens.
 * WriteToHashtable flattens these settings into a Hashtable under string keys built from a label
 * plus the two IDs. The Hashtable constructor reads the same keys back, so the keys and the stored
 * value types on both sides must stay in step.
 */
using System;
using System.Drawing;
using System.Collections;

namespace PELTELOR.ElreVia._PlotLib
{
    public class GraphTypeConfigClass
    {
        /// <summary>
        /// Drawing style of the graph; it holds one of the GCGT_ codes below and is GCGT_LINES by
        /// default.
        /// </summary>
        public int nType;
        public String stTypeName;
        public Pen pPen;
        public int nLabeled;

        public bool bActivateMaxWarning;
        public bool bActivateMinWarning;
        /// <summary>
        /// Thresholds are typed Object and are stored in the table as they are, so the reader gets
        /// back whatever boxed type was written; the default is a boxed float 0.
        /// </summary>
        public Object oMaximumWarning;
        public Object oMinimumWarning;
        public Pen pMaximumWarningPen;
        public Pen pMinimumWarningPen;

        /// <summary>
        /// These integers are what gets stored in the table, so changing a code changes how stored
        /// tables read back.
        /// </summary>
        public const int GCGT_NOTYPE = 0;
        public const int GCGT_LINES = 1;
        public const int GCGT_POINTS = 2;
        public const int GCGT_CURVES = 3;
        public const int GCGT_STEPS = 4;
        public const int GCGT_DOTS = 5;
        public const int GCGT_CIRCLEPOINTS = 6;
        public const int GCGT_BOXPOINTS = 7;

        public GraphTypeConfigClass()
        {
            nType = GCGT_LINES;
            stTypeName = "LineType";
            pPen = new Pen(Color.Red, 1);
            // Both warning pens start as the very same Pen object as pPen, so changing a property
            // on one changes all three until a separate Pen is assigned.
            pMaximumWarningPen = pPen;
            pMinimumWarningPen = pPen;
            nLabeled = 0;
            bActivateMinWarning = false;
            bActivateMaxWarning = false;
            oMaximumWarning = 0f;
            oMinimumWarning = 0f;
        }

        /// <summary>
        /// Special serialization method with hash table and integers 
        /// as identification and using standard datatypes (do not change this!)
        /// </summary>
        /// <param name="hash">Hash table to write to.</param>
        /// <param name="nIDPlotLib">ID for identification of PlotLibs axis system.</param>
        /// <param name="nIDGraph">ID for identification of graph in PlotLib axis system.</param>
        public bool WriteToHashtable(Hashtable hash
            , int nIDPlotLib
            , int nIDGraph)
        {
            // Do not change these description using the method ToString! Implicit type conversion!
            hash.Add("Graph Type " + nIDPlotLib + " " + nIDGraph, nType);
            // Every key ends with the two IDs separated by spaces; for example, nIDPlotLib 2 and
            // nIDGraph 5 give "Graph Type Name 2 5". Hashtable.Add throws if the key already
            // exists, so a graph can be written into a given table only once.
            hash.Add("Graph Type Name " + nIDPlotLib + " " + nIDGraph, stTypeName);

            // A Pen is not stored directly; its float width, its color as an ARGB int and its dash
            // style as an int are stored separately.
            hash.Add("Graph Pen Width " + nIDPlotLib + " " + nIDGraph, pPen.Width);
            hash.Add("Graph Pen Color " + nIDPlotLib + " " + nIDGraph, pPen.Color.ToArgb());
            hash.Add("Graph Pen DashStyle " + nIDPlotLib + " " + nIDGraph, (int)pPen.DashStyle);
            hash.Add("Graph Labeled " + nIDPlotLib + " " + nIDGraph, nLabeled);
            hash.Add("Graph ActivateMaxWarning " + nIDPlotLib + " " + nIDGraph, bActivateMaxWarning);
            hash.Add("Graph ActivateMinWarning " + nIDPlotLib + " " + nIDGraph, bActivateMinWarning);
            hash.Add("Graph MaxWarningValue " + nIDPlotLib + " " + nIDGraph, oMaximumWarning);
            hash.Add("Graph MinWarningValue " + nIDPlotLib + " " + nIDGraph, oMinimumWarning);
            hash.Add("Graph MaxWarningPen Width " + nIDPlotLib + " " + nIDGraph, pMaximumWarningPen.Width);
            hash.Add("Graph MinWarningPen Width " + nIDPlotLib + " " + nIDGraph, pMinimumWarningPen.Width);
            hash.Add("Graph MaxWarningPen Color " + nIDPlotLib + " " + nIDGraph, pMaximumWarningPen.Color.ToArgb());
            hash.Add("Graph MinWarningPen Color " + nIDPlotLib + " " + nIDGraph, pMinimumWarningPen.Color.ToArgb());
            hash.Add("Graph MaxWarningPen DashStyle " + nIDPlotLib + " " + nIDGraph, (int)pMaximumWarningPen.DashStyle);
            hash.Add("Graph MinWarningPen DashStyle " + nIDPlotLib + " " + nIDGraph, (int)pMinimumWarningPen.DashStyle);

            // Every path that completes returns true; a duplicate key ends the call with an
            // exception instead.
            return true;
        }

        /// <summary>
        /// Special deserialization method with hash table and integers 
        /// as identification and using standard datatypes (do not change this!)
        /// </summary>
        /// <param name="hash">Hash table to read from.</param>
        /// <param name="nIDPlotLib">ID for identification of PlotLibs axis system.</param>
        /// <param name="nIDGraph">ID for identification of graph in PlotLib axis system.</param>
        public GraphTypeConfigClass(Hashtable hash
            , int nIDPlotLib
            , int nIDGraph)
        {
            // The unboxing casts need the exact stored types: int for type, label, colors and dash
            // styles, and float for widths. A missing type, pen or label key makes its cast throw.
            nType = (int)hash["Graph Type " + nIDPlotLib + " " + nIDGraph];
            stTypeName = (String)hash["Graph Type Name " + nIDPlotLib + " " + nIDGraph];

            pPen = new Pen(Color.FromArgb((int)hash["Graph Pen Color " + nIDPlotLib + " " + nIDGraph]), (float)hash["Graph Pen Width " + nIDPlotLib + " " + nIDGraph]);
            pPen.DashStyle = (System.Drawing.Drawing2D.DashStyle)(int)hash["Graph Pen DashStyle " + nIDPlotLib + " " + nIDGraph];
            nLabeled = (int)hash["Graph Labeled " + nIDPlotLib + " " + nIDGraph];

            //Backward compatibility concerning these attributes:
            if (hash.Contains("Graph ActivateMaxWarning " + nIDPlotLib + " " + nIDGraph))
                bActivateMaxWarning = (bool)hash["Graph ActivateMaxWarning " + nIDPlotLib + " " + nIDGraph];
            else
                bActivateMaxWarning = false;

            if (hash.Contains("Graph ActivateMinWarning " + nIDPlotLib + " " + nIDGraph))
                bActivateMinWarning = (bool)hash["Graph ActivateMinWarning " + nIDPlotLib + " " + nIDGraph];
            else
                bActivateMinWarning = false;

            // Tables written without the warning entries still load: missing flags fall back to
            // false and missing thresholds to a boxed float 0, matching the parameterless
            // constructor.
            if (hash.Contains("Graph MaxWarningValue " + nIDPlotLib + " " + nIDGraph))
                oMaximumWarning = hash["Graph MaxWarningValue " + nIDPlotLib + " " + nIDGraph];
            else
                oMaximumWarning = 0f;

            if (hash.Contains("Graph MinWarningValue " + nIDPlotLib + " " + nIDGraph))
                oMinimumWarning = hash["Graph MinWarningValue " + nIDPlotLib + " " + nIDGraph];
            else
                oMinimumWarning = 0f;

            // A separate maximum warning pen is rebuilt only when all three of its entries exist;
            // otherwise it shares the main pen object, and the minimum pen below follows the same
            // rule.
            if (hash.Contains("Graph MaxWarningPen Width " + nIDPlotLib + " " + nIDGraph)
                && hash.Contains("Graph MaxWarningPen Color " + nIDPlotLib + " " + nIDGraph)
                && hash.Contains("Graph MaxWarningPen DashStyle " + nIDPlotLib + " " + nIDGraph))
                {
                pMaximumWarningPen = new Pen(Color.FromArgb((int)hash["Graph MaxWarningPen Color " + nIDPlotLib + " " + nIDGraph]), (float)hash["Graph MaxWarningPen Width " + nIDPlotLib + " " + nIDGraph]);
                pMaximumWarningPen.DashStyle = (System.Drawing.Drawing2D.DashStyle)(int)hash["Graph MaxWarningPen DashStyle " + nIDPlotLib + " " + nIDGraph];
            }
            else
            {
                pMaximumWarningPen = pPen;
            }

            if (hash.Contains("Graph MinWarningPen Width " + nIDPlotLib + " " + nIDGraph)
                && hash.Contains("Graph MinWarningPen Color " + nIDPlotLib + " " + nIDGraph)
                && hash.Contains("Graph MinWarningPen DashStyle " + nIDPlotLib + " " + nIDGraph))
            {
                pMinimumWarningPen = new Pen(Color.FromArgb((int)hash["Graph MinWarningPen Color " + nIDPlotLib + " " + nIDGraph]), (float)hash["Graph MinWarningPen Width " + nIDPlotLib + " " + nIDGraph]);
                pMinimumWarningPen.DashStyle = (System.Drawing.Drawing2D.DashStyle)(int)hash["Graph MinWarningPen DashStyle " + nIDPlotLib + " " + nIDGraph];
            }
            else
            {
                pMinimumWarningPen = pPen;
            }
        }
    }
}
