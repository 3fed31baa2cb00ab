/*
 * Converts trace-plot appearance settings and trace variables to and from a flat Hashtable. The
 * table's string keys name plot properties and often end in an axis, scale or graph index. Legacy
 * reads the two axes and the diagram colours into settings objects, and writes them back together
 * with each visible variable into a new table. HH supplies typed lookups, the per-axis key names
 * held in AxisHashKeys, and the scale indexes. It also maps the pair of axis scale modes to and
 * from one integer flag stored under a key both axes share.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;

namespace PELTELOR.ElreVia.TraceObject
{
	#region legacy support
	static class Legacy
	{
		/// <summary>
		/// Reads the time axis first and the Y axis second from the same table; a missing
		/// frontier-mode key makes either axis read throw.
		/// </summary>
		public static IAppearanceSettings htPlotLib2AppearanceSettings(Hashtable/*<key, value>*/ ht)
		{
			return new AppearanceSettings(htPLotLib2AxisSettings(ht, true),
				htPLotLib2AxisSettings(ht, false),
				htPlotLib2DiagSettings(ht));
		}

		private static IDiagramSettings htPlotLib2DiagSettings(Hashtable ht)
		{
			return new DiagramSettings(
				HH.GetColOpt(ht, "DrawingSpace BackColor 0", Color.White),
				HH.GetColOpt(ht, "DrawingSpace BackColorOnSelection 0", Color.Beige));
		}

		public static IAxisSettings htPLotLib2AxisSettings(Hashtable ht, bool bIsTimeAxis)
		{
			AxisSettings axs = new AxisSettings();
			AxisHashKeys keys = HH.GetAxisHashKeys(bIsTimeAxis);
			// The flag covers both axes, and each axis decodes its own half; e.g. flag 8 gives
			// MinPlusMax for the time axis and Actual for the Y axis. The unboxing cast needs a
			// boxed int.
			int nAxMode = (int)ht[keys.ForceFrontiers];
			axs.Mode = bIsTimeAxis ? HH.GetFronierModeX(nAxMode) : HH.GetFronierModeY(nAxMode);
			axs.MinVal = Convert.ToDouble(ht[keys.VirtualFrontierMin]);
			axs.MaxVal = Convert.ToDouble(ht[keys.VirtualFrontierMax]);
			axs.Range = axs.MaxVal - axs.MinVal;
			if (ht.Contains(keys.LegendText))
				axs.Description = (string)ht[keys.LegendText];
			// A missing style counts as 0. WriteAxisSettings stores style 0 for the time axis and
			// 8 for the Y axis, so after a round trip this is false and true respectively,
			// whatever DrawDescription held before.
			axs.DrawDescription = (HH.GetOpt(ht, keys.LegendStyle, (int)0)/*style*/ != 0);
			
			axs.Color = HH.GetCol(ht, keys.PenColor);

			int nSubDivisions = HH.GetOpt(ht, keys.NumSubDivisions, (int)0);
			int nMajorIndex = HH.GetMajorScaleIndex(bIsTimeAxis);
			// The major scale entries are read at index 3 for the time axis and 2 for the Y axis.
			// WriteAxisSettings always stores 2 subdivisions, so its tables take this branch. The
			// casts need a string name, a boxed float size and a boxed bool grid flag.
			if (nSubDivisions > 1)//first scale config does not exist
			{
				axs.Font = new FontDesc((string)ht[keys.SubDivisionFontName + nMajorIndex],
					(float)ht[keys.SubDivisionFontSize + nMajorIndex]);
				axs.DrawGrid = (bool)ht[keys.SubDivisionGridPaint + nMajorIndex];
				axs.GridColor = HH.GetCol(ht, keys.SubDivisionGridColor + nMajorIndex);
			}
			else
			{
				axs.Font = new FontDesc("Arial", 8.0f);
				axs.DrawGrid = true;
				axs.GridColor = Color.Gray;
			}

			return axs;
		}

		/// <summary>
		/// Writes in a fixed order: time axis, Y axis, diagram, then variables. Most entries use
		/// Add, which throws on a duplicate key, so each writer must produce keys no other writer
		/// uses.
		/// </summary>
		public static Hashtable AppearanceSettings2htPlotLib(IAppearanceSettings aps, ITraceVariableList vars)
		{
			Hashtable ht = new Hashtable();
			WriteAxisSettings(aps.TimeAxis, true, aps.YAxisCommon.Mode, ht);
			WriteAxisSettings(aps.YAxisCommon, false, aps.TimeAxis.Mode, ht);
			WriteDiagSettings(aps.Diagram, ht);
			WriteVariables(vars, ht);
			return ht;
		}

		private static void WriteAxisSettings(IAxisSettings axs, bool bIsTimeAxis, EAxisScaleMode modeOtherAxis, Hashtable ht)
		{
			AxisHashKeys keys = HH.GetAxisHashKeys(bIsTimeAxis);
			ht.Add(keys.VirtualFrontierMin, (float)axs.MinVal);
			ht.Add(keys.VirtualFrontierMax, (float)axs.MaxVal);
			ht.Add(keys.AxisPosition, (bIsTimeAxis ? -1 : 1)); //left or bottom
			int direction = (bIsTimeAxis ? 1 : -1); //x to the right or y to the top
			ht.Add(keys.AxisDirection, direction);
			// The time-axis mode always goes first, so both axis calls compute the same value;
			// e.g. a Constant time axis with a MinPlusMax Y axis gives 18 from either call.
			int frontierMode = bIsTimeAxis ?
				HH.MakeFrontierModeFlag(axs.Mode, modeOtherAxis) :	//X-Axis
				HH.MakeFrontierModeFlag(modeOtherAxis, axs.Mode);	//Y-Axis
			// Keys shared by both axes are set through the indexer, not Add, so the second axis
			// write replaces the first instead of throwing. The pen colour left in the table is
			// therefore the Y axis colour.
			ht[keys.ForceFrontiers] = frontierMode;
			ht["Axis Pen Width 0 0"] = 1.0f;
			ht[keys.PenColor] = axs.Color.ToArgb();
			ht["Axis Pen Dashstyle 0 0"] = 0;
			ht["Axis Arrow Style 0 0"] = 3;
			ht["Axis Arrow Size 0 0"] = 3;
			ht.Add(keys.LegendText, axs.Description);
			int legendStyle = bIsTimeAxis ? 0 : 8;
			ht.Add(keys.LegendStyle, legendStyle/*style*/);
			//major scales
			ht.Add(keys.NumSubDivisions, 2);
			// Each axis gets a minor scale without label or grid and a major scale with both. The
			// time axis uses indexes 1 and 3 with distances 5000 and 10000, and the Y axis uses 0
			// and 2 with distances 1 and 2, so the indexed keys never collide.
			WriteAxisScaleConfig(ht, keys, 2, //size of minor tick
				bIsTimeAxis ? (int)5000 : (int)1, //dist
				axs.Color, axs.GridColor, axs.Font,
				false/*no text*/, false/*no grid*/, HH.GetMinorScaleIndex(bIsTimeAxis));
			WriteAxisScaleConfig(ht, keys, 5, //size of major tick
				bIsTimeAxis ? (int)10000 : (int)2, //dist
				axs.Color, axs.GridColor, axs.Font,
				true/*text*/, true/*grid*/, HH.GetMajorScaleIndex(bIsTimeAxis));
			if (!bIsTimeAxis)//copy settings for legend
			{
				ht.Add(keys.LegendFontSize, axs.Font.Size);
				ht.Add(keys.LegendFontName, axs.Font.Name);
			}
		}

		/// <summary>
		/// Writes one full subdivision entry set, each key suffixed with idx; tick and label share
		/// the axis colour.
		/// </summary>
		private static void WriteAxisScaleConfig(Hashtable ht, AxisHashKeys keys,
			int nTickSize, float fDist, 
			Color col, Color colGrid,
			IFontDesc fnt, bool bLabel, bool bGrid, int idx)
		{
			ht.Add("Axis SubDivision Direction X 0 0 " + idx, 1);
			ht.Add("Axis SubDivision Direction Y 0 0 " + idx, -1);
			ht.Add("Axis SubDivision Pen Width 0 0 " + idx, 1.0f);
			ht.Add(keys.SubDivisionColor + idx, col.ToArgb()); //tick color
			ht.Add("Axis SubDivision Pen DashStyle 0 0 " + idx, 0);
			ht.Add(keys.SubDivisionSize + idx, nTickSize);
			ht.Add("Axis SubDivision NumberOfDivisions 0 0 " + idx, 0.0f);
			ht.Add("Axis SubDivision DistanceBetweenDivisions 0 0 " + idx, fDist);//distance between ticks
			const int right = 6;
			ht.Add("Axis SubDivision Label AlignmentType 0 0 " + idx, right);
			int nLbl = bLabel ? 1 : 0;
			ht.Add("Axis SubDivision Label Type 0 0 " + idx, nLbl);
			ht.Add("Axis SubDivision Label Font Size 0 0 " + idx, fnt.Size);
			ht.Add("Axis SubDivision Label Font Name 0 0 " + idx, fnt.Name);
			ht.Add("Axis SubDivision Label Font Style 0 0 " + idx, (int)FontStyle.Regular);
			ht.Add("Axis SubDivision Label Brush Color 0 0 " + idx, col.ToArgb());
			using (StringFormat fmt = new StringFormat())
				ht.Add("Axis SubDivision Label Format Alignment 0 0 " + idx, (int)fmt.Alignment);
			ht.Add(keys.SubDivisionGridPaint + idx, bGrid);//ScaleIdx 0=minor, 1=intermed, 2=major
			ht.Add("Axis SubDivision Grid Pen Width 0 0 " + idx, 1.0f);
			ht.Add(keys.SubDivisionGridColor + idx, colGrid.ToArgb());
			ht.Add("Axis SubDivision Grid Pen DashStyle 0 0 " + idx, 1);
		}

		private static void WriteDiagSettings(IDiagramSettings ds, Hashtable ht)
		{
			// This key has no scale index, so it differs from the indexed subdivision keys added
			// earlier and Add does not throw.
			ht.Add("Axis SubDivision Direction X 0 0", 1);
			ht["DrawingSpace NumberOfAxis 0"] = 1;
			ht["DrawingSpace BackColor 0"] = ds.BgColor.ToArgb();
			ht["DrawingSpace BackColorOnSelection 0"] = ds.BgColorSel.ToArgb();
			ht["DrawingSpace Corner Left 0"] = 0;
			ht["DrawingSpace Corner Top 0"] = 0;
			ht["DrawingSpace Size Width 0"] = 320;
			ht["DrawingSpace Size Height 0"] = 240;
		}

		/// <summary>
		/// Only visible variables are written, under consecutive graph indexes. E.g. with three
		/// variables and the middle one hidden, the output has graphs 0 and 1 and a final count of
		/// 2. Each variable must implement ITraceVariable2, or the cast throws.
		/// </summary>
		private static void WriteVariables(ITraceVariableList vars, Hashtable ht)
		{
			ht["DrawingSpace NumberOfGraph 0"] = vars.Count;
			int nIdx = 0;
			foreach (ITraceVariable tv in vars)
			{
				ITraceVariable2 tv2 = (ITraceVariable2)tv;
				if (tv2.bVisible)
				{
					ht.Add("DrawingSpace Graph AxisID 0 " + nIdx, 0);
					WriteVar(tv, nIdx, ht);
					nIdx++;
				}
			}
			ht["DrawingSpace NumberOfGraph 0"] = nIdx;
		}
		private static void WriteVar(ITraceVariable tv, int idx, Hashtable ht)
		{
			ht.Add("Graph Type 0 " + idx, tv.nGraphType);
			ht.Add("Graph Type Name 0 " + idx, tv.stGraphName);
			ht.Add("Graph Pen Width 0 " + idx, 1.0f);
			ht.Add("Graph Pen Color 0 " + idx, tv.nGraphColor);
			ht.Add("Graph Pen DashStyle 0 " + idx, 0);
			ht.Add("Graph Labeled 0 " + idx, 0);
			ht.Add("Graph ActivateMaxWarning 0 " + idx, tv.bActivateMaxWarning);
			ht.Add("Graph ActivateMinWarning 0 " + idx, tv.bActivateMinWarning);
			ht.Add("Graph MaxWarningValue 0 " + idx, tv.fMaxWarningArea);
			ht.Add("Graph MinWarningValue 0 " + idx, tv.fMinWarningArea);
			ht.Add("Graph MaxWarningPen Width 0 " + idx, 1.0f);
			ht.Add("Graph MaxWarningPen Color 0 " + idx, tv.nMaxColor);
			ht.Add("Graph MaxWarningPen DashStyle 0 " + idx, 0);
			ht.Add("Graph MinWarningPen Width 0 " + idx, 1.0f);
			ht.Add("Graph MinWarningPen Color 0 " + idx, tv.nMinColor);
			ht.Add("Graph MinWarningPen DashStyle 0 " + idx, 0);
		}
	}


	static class HH
	{
		/// <summary>
		/// For a value type T the stored object must be exactly a boxed T; a missing key yields
		/// def.
		/// </summary>
		public static T GetOpt<T>(Hashtable ht, string stKey, T def)
		{
			return ht.Contains(stKey) ? (T)ht[stKey] : def;
		}

		/// <summary>
		/// Expects a boxed ARGB int, the form every writer here stores.
		/// </summary>
		public static Color GetCol(Hashtable ht, string stKey)
		{
			return Color.FromArgb((int)ht[stKey]);
		}
		public static Color GetColOpt(Hashtable ht, string stKey, Color colDef)
		{
			return ht.Contains(stKey) ? GetCol(ht, stKey) : colDef;
		}

		/// <summary>
		/// The time axis uses odd scale indexes and the Y axis even ones, so both share one table.
		/// </summary>
		public static int GetMajorScaleIndex(bool bIsTimeAxis)
		{
			// 0 minor, 1 intermed, 2 major 
			return bIsTimeAxis ? 3 : 2;
		}
		public static int GetMinorScaleIndex(bool bIsTimeAxis)
		{
			// 0 minor, 1 intermed, 2 major 
			return bIsTimeAxis ? 1 : 0;
		}

		/// <summary>
		/// Returns a new key set on each call. The frontier-mode, pen-colour and subdivision keys
		/// are the same for both axes, and the subdivision keys end in a space so that a scale
		/// index can be appended.
		/// </summary>
		public static AxisHashKeys GetAxisHashKeys(bool bIsTimeAxis)
		{
			AxisHashKeys keys = new AxisHashKeys();
			keys.ForceFrontiers = "Axis AutoScale 0 0";
			keys.PenColor = "Axis Pen Color 0 0";
			keys.SubDivisionColor = "Axis SubDivision Pen Color 0 0 ";
			keys.SubDivisionGridPaint = "Axis Grid Paint 0 0 ";
			keys.SubDivisionGridColor = "Axis SubDivision Grid Pen Color 0 0 ";
			keys.SubDivisionSize = "Axis SubDivision Size 0 0 ";
			keys.SubDivisionDistance = "Axis SubDivision DistanceBetweenDivisions 0 0 ";
			keys.SubDivisionFontName = "Axis SubDivision Label Font Name 0 0 ";
			keys.SubDivisionFontSize = "Axis SubDivision Label Font Size 0 0 ";
			keys.SubDivisionLabelType = "Axis SubDivision Label Type 0 0 ";
			if (bIsTimeAxis)
			{
				keys.VirtualFrontierMin = "Axis VirutalFrontier Left 0 0";
				keys.VirtualFrontierMax = "Axis VirutalFrontier Right 0 0";
				keys.LegendText = "Axis LegendX Text 0 0";
				keys.LegendStyle = "Axis LegendX Style 0 0";
				keys.LegendFontSize = "Axis LegendX Font Size 0 0";
				keys.LegendFontName = "Axis LegendX Font Name 0 0";
				keys.NumSubDivisions = "Axis X SubDivision Number 0 0";
				keys.AxisPosition = "Axis AxisPosition X 0 0";
				keys.AxisDirection = "Axis AxisDirection X 0 0";
			}
			else
			{
				keys.VirtualFrontierMin = "Axis VirutalFrontier Top 0 0";
				keys.VirtualFrontierMax = "Axis VirutalFrontier Bottom 0 0";
				keys.LegendText = "Axis LegendY Text 0 0";
				keys.LegendStyle = "Axis LegendY Style 0 0";
				keys.LegendFontSize = "Axis LegendY Font Size 0 0";
				keys.LegendFontName = "Axis LegendY Font Name 0 0";
				keys.NumSubDivisions = "Axis Y SubDivision Number 0 0";
				keys.AxisPosition = "Axis AxisPosition Y 0 0";
				keys.AxisDirection = "Axis AxisDirection Y 0 0";
			}
			return keys;
		}

		/// <summary>
		/// Recovers the x argument of MakeFrontierModeFlag from any of its nine flags; e.g. 12, 24
		/// and 8 all come from a MinPlusMax time axis. Unknown flags give Constant.
		/// </summary>
		public static EAxisScaleMode GetFronierModeX(int nFrontierFlag)
		{
			switch (nFrontierFlag)
			{
				case 4:  //frontier minX conflict mit actual mixX
				case 16: //dito maxX
				case 0:  //actY == const, ActX maps to Actual
					return EAxisScaleMode.Actual;
				case 12: //Y==frontMin && X==frontMin
				case 24: //Y==frontMax && X==frontMax
				case 8:
					return EAxisScaleMode.MinPlusMax;
				case 1:  //Y == actual && X == actual
				case 18: //X == actual && Y==frontMin
				case 2://X==actual && Y==frontMax
					return EAxisScaleMode.Constant;
			}
			return EAxisScaleMode.Constant;
		}
		/// <summary>
		/// Only 0, 2 and 8 give Actual. The MinPlusMax flags 18, 24 and 16 give MinPlusMax, and
		/// other values give Constant.
		/// </summary>
		public static EAxisScaleMode GetFronierModeY(int nFrontierFlag)
		{
			// Flags 1, 12 and 4, made for a Constant Y axis, fall through to the default.
			switch (nFrontierFlag)
			{
				case 2:  //frontier minY conflict mit actual minY
				case 8:  //dito maxY
				case 0:  //actX == const, ActY maps to Actual
					return EAxisScaleMode.Actual;
				case 18:
				case 24:
				case 16:
					return EAxisScaleMode.MinPlusMax;
			}
			return EAxisScaleMode.Constant;
		}

		/// <summary>
		/// Encodes the time-axis mode x and the Y-axis mode y into one of nine distinct flags.
		/// </summary>
		public static int MakeFrontierModeFlag(EAxisScaleMode x, EAxisScaleMode y)
		{
			switch (x)
			{
				case EAxisScaleMode.Constant:
					switch (y)
					{
						case EAxisScaleMode.Constant: return 1;
						case EAxisScaleMode.MinPlusMax: return 18;
						case EAxisScaleMode.Actual: return 2;
						default: break;
					}
					break;
				case EAxisScaleMode.MinPlusMax:
					switch (y)
					{
						case EAxisScaleMode.Constant: return 12;
						case EAxisScaleMode.MinPlusMax: return 24;
						case EAxisScaleMode.Actual: return 8;
						default: break;
					}
					break;
				case EAxisScaleMode.Actual:
					switch (y)
					{
						case EAxisScaleMode.Constant: return 4;
						case EAxisScaleMode.MinPlusMax: return 16;
						case EAxisScaleMode.Actual: return 0;
						default: break;
					}
					break;
				default: break;
			}//switch
			// Reached only for enum values outside the three modes; both decoders turn the
			// returned -1 into Constant.
			Debug.Fail("Invalid Flags.");
			return -1;
		}
	} //class HH


	/// <summary>
	/// Key strings for one axis; the SubDivision fields are prefixes that need a scale index
	/// appended.
	/// </summary>
	class AxisHashKeys
	{
		public string ForceFrontiers;
		public string VirtualFrontierMin;
		public string VirtualFrontierMax;
		public string LegendText;
		public string LegendStyle; //0 hidden, 1-5 TopLeft...BottomRight
		public string LegendFontSize;
		public string LegendFontName;
		public string PenColor;
		public string NumSubDivisions;
		public string SubDivisionColor;
		public string SubDivisionGridPaint;
		public string SubDivisionGridColor;
		public string SubDivisionSize; //size of tick
		public string SubDivisionDistance; //distance of the ticks in logic units
		public string SubDivisionFontName;
		public string SubDivisionFontSize;
		public string SubDivisionLabelType; //0 hidden 1 asc 2 desc

		public string AxisPosition; //left/bottom = -1 right/top = 1
		public string AxisDirection; //x: to the right=1 //y: to the top=1
	}//class AxisHashKeys
	#endregion
}
