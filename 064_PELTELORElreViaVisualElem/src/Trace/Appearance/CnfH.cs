/*
 * Turns the stored axis settings into the plot library's axis configuration. The color, font, grid
 * and description are taken from the settings. Tick spacing sequences and a label formatter are
 * chosen by axis type, linear or semilog, and for linear axes also by whether times are in
 * microseconds or milliseconds. AxisViewSettings holds the scale mode, minimum, maximum and range
 * of an axis as a separate snapshot.
 */
using System;
using System.Collections.Generic;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.FPlot;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.VisualElem.Trace.Common;
using PELTELOR.ElreVia.VisualStyles;
using PELTELOR.ElreVia.TraceObject;

namespace PELTELOR.ElreVia.VisualElem.Trace.Appearance
{
	//the attributes holding the settings required to implement e.g. zooming out while keeping the zero point in the center
	internal class AxisViewSettings
	{
		public EAxisScaleMode mode;
		public double dTMin;
		public double dTMax;
		public double dTRange;

		/// <summary>
		/// Plain value holder; the copy constructor below gives an independent snapshot, since all
		/// fields are value types.
		/// </summary>
		public AxisViewSettings(EAxisScaleMode m, double dTMin_, double dTMax_, double dTRange_)
		{
			mode = m;
			dTMin = dTMin_;
			dTMax = dTMax_;
			dTRange = dTRange_;
		}


		public AxisViewSettings(AxisViewSettings avs) : this(avs.mode, avs.dTMin, avs.dTMax, avs.dTRange)
		{
		}
	}

	static partial class CnfH
	{
		public static PlotAxisConfig CnvtAxisSettings(IAxisSettings ac, PlotAxisConfig.EType type, Object tag, bool bMicroSeconds, IVisualizationStyle visualizationStyle, ICollection<IVisualizationStyleEntry> styleColors)
		{
			// A hard cast: an ac that does not implement IAxisSettings2 throws
			// InvalidCastException.
			IAxisSettings2 ac2 = (IAxisSettings2)ac;

			PlotAxisConfig acfg = new PlotAxisConfig(type);
			acfg.bDrawDescription = ac.DrawDescription;
			acfg.bLabelMajorTickMarks = true;
			acfg.colLabel = ac.Color;
			acfg.dTickMarkBaseDistance = 1;
			acfg.dTickMarkFixedDistance = ac2.TickMarkFixedDistance;
			acfg.iTickMarkFixedSubdivisions = ac2.TickMarkFixedSubdivisions;
			acfg.stDescription = ac.Description;
			acfg.fntLabel = new FontConfig(ac.Font.Name, ac.Font.Size);

			// Font flags are copied only when the font also implements IFontDesc2; otherwise the
			// FontConfig defaults remain.
			IFontDesc2 fd2 = ac.Font as IFontDesc2;
			if (null != fd2)
			{
				acfg.fntLabel.Flags = fd2.Flags;
			}

            System.Drawing.Color axisGridColor = ac.GridColor;

            // A style grid color replaces the plain GridColor only when the settings implement
            // IAxisSettings3 and set GridStyleColor.
            IAxisSettings3 ac3 = ac as IAxisSettings3;
            if (null != ac3 && null != ac3.GridStyleColor)
                axisGridColor = Utils.DeriveEffectiveStyleColor(visualizationStyle, styleColors, ac3.GridStyleColor, ac.GridColor.ToArgb());

            // Major ticks are 8 long and minor ticks 5; the minor grid uses the same grid color
            // with its luminance changed by ChangeLuminance.
            acfg.sclMajor = CreateAxisScaleConfig(ac.Color, 8, ac.DrawGrid, axisGridColor);
            acfg.sclMinor = CreateAxisScaleConfig(ac.Color, 5, ac.DrawGrid, Utils.TraceConfigurationUtilities.ChangeLuminance(axisGridColor, 3));

            acfg.eTickMarkGrowFactors = GetDefaultTickGrowFactors(type, bMicroSeconds);
			acfg.eTickMarkShrinkDivisors = GetDefaultTickShrinkDivisors();
            acfg.tValueToStr = GetValueToStr(type, bMicroSeconds);

            acfg.tag = tag;
			return acfg;
		}

		private static AxisScaleConfig CreateAxisScaleConfig(System.Drawing.Color col, double dTickMarkLength, bool bGrid, System.Drawing.Color colGrid)
		{
			return new AxisScaleConfig()
			{
				pen = new PenConfig(col, EDashing.Solid),
				dTickMarkLength = dTickMarkLength,
				bGrid = bGrid,
				penGrid = new PenConfig(colGrid, EDashing.Dashed),
			};
		}

		private static IEnumerable<uint> GetDefaultTickGrowFactors(PlotAxisConfig.EType type, bool bMicroSeconds)
		{
			switch (type)
			{
				case PlotAxisConfig.EType.Linear:
					// Each list multiplies out to one unit step: bareValues gives 5·2·5·2·5·2 =
					// 1000, millis 3600 and secsMinsHours 24. From the base distance of 1,
					// bareValues gives spacings 1, 5, 10, 50, 100, 500, 1000. Microsecond mode
					// puts one more factor of 1000 in front before the endless 5, 2 cycle.
					IEnumerable<uint> bareValues = Fun.Tuple<uint>(5, 2, 5, 2, 5, 2);
					IEnumerable<uint> millis = Fun.Tuple<uint>(10, 3, 2, 10, 3, 2);
					IEnumerable<uint> secsMinsHours = Fun.Tuple<uint>(6, 2, 2);

					if (bMicroSeconds)
						return Fun.Join(bareValues, bareValues, millis, secsMinsHours, FPlot.Util.CyclicEnum(5, 2));
					else
						return Fun.Join(bareValues, millis, secsMinsHours, FPlot.Util.CyclicEnum(5, 2));
                case PlotAxisConfig.EType.Semilog:
					return FPlot.Util.CyclicEnum(2, 5);
				default:
					// For any other axis type, a debug build asserts and a release build returns
					// null.
					System.Diagnostics.Debug.Fail("Internal error");
					return null;
			}
		}

		private static TValueToStr GetValueToStr(PlotAxisConfig.EType type, bool bMicroSeconds)
		{
			ITraceConfigurationUtilities utilities = Utils.TraceConfigurationUtilities;
			switch (type)
			{
				case PlotAxisConfig.EType.Linear:
					// Microsecond axes get LTimeToStr and millisecond axes TimeToStr, the same
					// pair AdvancedSettingsDialogController uses.
					return bMicroSeconds ? (TValueToStr)utilities.LTimeToStr : utilities.TimeToStr;
				case PlotAxisConfig.EType.Semilog:
					return utilities.ValueToStr;
				default:
					System.Diagnostics.Debug.Fail("Internal error");
					return null;
			}
		}

		private static IEnumerable<uint> GetDefaultTickShrinkDivisors()
		{
			// The shrink divisors alternate 2, 5, 2, 5, … without end for every axis type.
			return FPlot.Util.CyclicEnum(2, 5);
		}

        public static AxisViewSettings CreateViewSettings(IAxisSettings ac)
		{
			return new AxisViewSettings(ac.Mode, ac.MinVal, ac.MaxVal, ac.Range);
		}
	}
}
