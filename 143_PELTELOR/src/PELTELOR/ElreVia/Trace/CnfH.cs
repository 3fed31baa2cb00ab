/*
 * Turns trace axis settings into plot configuration and view settings, and formats tick labels as
 * IEC duration text or fixed-point numbers. Minimum, maximum, range and fixed tick distance are
 * all multiplied by 1000 on the way into the plot, which the code marks as ms to us.
 * CnvtAxisSettings chooses a label formatter from the axis type. The time formatters go through
 * TToStr, which uses an IEC converter fetched from the language model manager on first use.
 * CreateViewSettings, CopyViewSettings and ViewSettingsEqualToConfig apply the same scaling, so a
 * freshly built view compares equal to its source settings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using PELTELOR.ElreVia.FPlot;
using PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Utilities;
using System.Diagnostics;

namespace PELTELOR.ElreVia.Trace
{
    public static class CnfH
    {
        /// <summary>
        /// Shared by all calls and set only by the IECConverter getter on its first access; it
        /// stays null until then.
        /// </summary>
        private static IConverterToIEC2 s_converter;

        #region Convert settings

        /// <summary>
        /// The settings object must also implement IAxisSettings2, or the cast throws
        /// InvalidCastException. Major ticks are 8 long and use the grid color as given. Minor
        /// ticks are 5 long and use the grid color after ColH.ChangeLuminance with 3.
        /// </summary>
        public static PlotAxisConfig CnvtAxisSettings(IAxisSettings ac, PlotAxisConfig.EType type, object tag, bool bMicroSeconds)
        {
            IAxisSettings2 ac2 = (IAxisSettings2)ac;
            return new PlotAxisConfig(type)
            {
                bDrawDescription = ac.DrawDescription,
                bLabelMajorTickMarks = true,
                colLabel = ac.Color,
                dTickMarkBaseDistance = 1.0,
                dTickMarkFixedDistance = ac2.TickMarkFixedDistance * 1000.0,	// ms -> us
                iTickMarkFixedSubdivisions = ac2.TickMarkFixedSubdivisions,
                stDescription = ac.Description,
                fntLabel = new FontConfig(ac.Font.Name, ac.Font.Size),
                sclMajor = CreateAxisScaleConfig(ac.Color, 8.0, ac.DrawGrid, ac.GridColor),
                sclMinor = CreateAxisScaleConfig(ac.Color, 5.0, ac.DrawGrid, ColH.ChangeLuminance(ac.GridColor, 3)),
                eTickMarkGrowFactors = GetDefaultTickGrowFactors(type),
                eTickMarkShrinkDivisors = GetDefaultTickShrinkDivisors(),
                tValueToStr = GetValueToStr(type, bMicroSeconds),
                tag = tag
            };
        }

        private static AxisScaleConfig CreateAxisScaleConfig(Color col, double dTickMarkLength, bool bGrid, Color colGrid)
        {
            return new AxisScaleConfig()
            {
                pen = new PenConfig(col),
                dTickMarkLength = dTickMarkLength,
                bGrid = bGrid,
                penGrid = new PenConfig(colGrid, EDashing.Dashed)
            };
        }

        /// <summary>
        /// A time axis gets LTimeToStr when bMicroSeconds is set and TimeToStr otherwise. A value
        /// axis gets ValueToStr. Any other type hits Debug.Fail and yields a null formatter.
        /// </summary>
        private static TValueToStr GetValueToStr(PlotAxisConfig.EType type, bool bMicroSeconds)
        {
            switch (type)
            {
            case PlotAxisConfig.EType.Time:
                return (bMicroSeconds) ? (TValueToStr)LTimeToStr : TimeToStr;
            case PlotAxisConfig.EType.Value:
                return ValueToStr;
            default:
                Debug.Fail("Internal error");
                return null;
            }
        }

        /// <summary>
        /// For time axes Fun.Join receives sequence a twice, then b, then c, then an endless 5, 2
        /// cycle. For value axes the result is the endless cycle 2, 5, 2, 5 and so on. The endless
        /// parts mean consumers must read only as many factors as they need.
        /// </summary>
        private static IEnumerable<uint> GetDefaultTickGrowFactors(PlotAxisConfig.EType type)
        {
            switch (type)
            {
            case PlotAxisConfig.EType.Time:
                {
                    IEnumerable<uint> a = Fun.Tuple(5u, 2u, 5u, 2u, 5u, 2u);
                    IEnumerable<uint> b = Fun.Tuple(10u, 3u, 2u, 10u, 3u, 2u);
                    IEnumerable<uint> c = Fun.Tuple(6u, 2u, 2u);
                    return Fun.Join(a,
                        a,
                        b,
                        c,
                        CyclicEnum(5u, 2u));
                }
            case PlotAxisConfig.EType.Value:
                return CyclicEnum(2u, 5u);
            default:
                Debug.Fail("Internal error");
                return null;
            }
        }

        /// <summary>
        /// This sequence is endless too, alternating 2 and 5, so it must only be read step by step.
        /// </summary>
        private static IEnumerable<uint> GetDefaultTickShrinkDivisors()
        {
            return CyclicEnum(2u, 5u);
        }

        #endregion Convert settings

        #region Convert view settings

        /// <summary>
        /// Converts data object view settings to FPlot view settings
        /// </summary>
        /// <param name="vsDst">destination axisViewSettings</param>
        public static void CopyViewSettings(AxisViewSettings vsDst, PELTELOR.ElreVia.TraceObject.IAxisSettings ac)
        {
            // Uses the same factor of 1000 as CreateViewSettings, so a MinVal of 2.5 becomes a
            // dTMin of 2500.
            vsDst.mode = ac.Mode;
            vsDst.dTMin = ac.MinVal * 1000.0;
            vsDst.dTMax = ac.MaxVal * 1000.0;
            vsDst.dTRange = ac.Range * 1000.0;
            vsDst.bTickMarkFixedDistance = ((IAxisSettings2)ac).TickMarkFixedSpacing;
        }
        #endregion

        #region Convert to string

        private static IConverterToIEC2 IECConverter
        {
            get {
                // The converter is built once with fixed arguments and reused for every later
                // label.
                if (s_converter == null)
                {
                    ILanguageModelManager cl = SystemInstances.LanguageModelMgr;
                    s_converter = (IConverterToIEC2)cl.GetConverterToIEC(true, true, DisplayMode.Decimal);
                }
                return s_converter;
            }
        }

        /// <summary>
        /// For TIME the value is divided by 1000 and rounded, so 1500.4 becomes 2. For LTIME it is
        /// rounded and then multiplied by 1000, so 1500.4 becomes 1500000. Any other type class
        /// leaves the value at 0, so the result is "0". Values outside the Int64 range give
        /// "overflow" before Convert.ToInt64 could throw.
        /// </summary>
        private static string TToStr(double dMicros, TypeClass  tc)
        {
            double dNano = 0.0;
            switch (tc)
            {
            case TypeClass.TIME:
                dNano = Math.Round(dMicros / 1000);
                break;
            case TypeClass.LTIME:
                dNano = Math.Round(dMicros) * 1000;
                break;
            default:
                Debug.Fail("Internal error, expected Time or LTime");
                break;
            }

            if (dNano == 0.0)
                return "0";

            if (dNano < Int64.MinValue || Int64.MaxValue < dNano)
                return "overflow";

            // Duration: even negative times (according to LanguageModelTypeStdInt.CheckValue) may occur.

            if (tc == TypeClass.TIME)
                return CutPrefix(IECConverter.GetDuration(Convert.ToInt64(dNano)));
            else
            {
                // Negative LTIME values are negated before GetLDuration, and a "-" is put in front
                // of the result. This check catches values whose negation would no longer fit in
                // Int64, such as Int64.MinValue.
                if (dNano < 0 && -dNano > Int64.MaxValue)
                    return "overflow";
                else if (dNano >= 0)
                    return CutPrefix(IECConverter.GetLDuration(Convert.ToInt64(dNano)));
                else
                    return "-" + CutPrefix(IECConverter.GetLDuration(Convert.ToInt64(-dNano)));
                
            }
        }

        /// <summary>
        /// Drops everything up to and including the first '#', so "T#1s" becomes "1s". Text without
        /// '#' is returned unchanged.
        /// </summary>
        private static string CutPrefix(string st)
        {
            int iPos = st.IndexOf('#');
            return iPos < 0 ? st : st.Substring(iPos + 1);
        }

        /// <summary>
        /// dTickDist is not used here; the parameter keeps the same shape as the other formatters.
        /// </summary>
        public static string TimeToStr(double dTMicros, double dTickDist)
        {
            return TToStr(dTMicros, TypeClass.TIME);
        }

        public static string LTimeToStr(double dTMicros, double dTickDist)
        {
            return TToStr(dTMicros, TypeClass.LTIME);
        }

        /// <summary>
        /// The digit position is the floor of log10 of the tick distance. A tick distance of 0.25
        /// gives log10 of about -0.6, which floors to -1.
        /// </summary>
        public static string ValueToStr(double dT, double dTickDist)
        {
            return ValueToStrAbs(dT, (int)Math.Floor(Math.Log10(dTickDist)));
        }

        public static string ValueToStrAbs(double dT, int iAbsDigitPos)
        {
            return FloatFormat.FixedAbs(FPTraitsDouble.Inst, FormatTraitsTrace.Instance, dT, iAbsDigitPos);
        }

        public static string ValueToStrFree<T>(T dT, PELTELOR.ElreVia.Utilities.IFPTraits<T> traits)
        {
            return FloatFormat.Free(traits, FormatTraitsTrace.Instance, dT);
        }


        /// <summary>
        /// Gives FloatFormat base-10 output with "E+" and "E-" exponent markers.
        /// </summary>
        private class FormatTraitsTrace : IFormatTraits
        {
            private static FormatTraitsTrace s_instance = new FormatTraitsTrace();

            public static FormatTraitsTrace Instance
            {
                get { return s_instance; }
            }

            #region IFormatTraits Members

            public int OutputBase
            {
                get
                {
                    return 10;
                }
            }

            /// <summary>
            /// Exponents from -6 to 6 map to 0, so the number is written without an exponent.
            /// Larger ones are truncated to a multiple of 3 by integer division: 7 becomes 6, and
            /// -8 becomes -6.
            /// </summary>
            public int GetOutputExponent(int iExp)
            {
                return ( Math.Abs(iExp) > 6 ? (iExp / 3) * 3 : 0 );
            }

            public string NegativeExponentSymbol
            {
                get { return "E-"; }
            }

            public string PositiveExponentSymbol
            {
                get { return "E+"; }
            }
        #endregion
        }

        #endregion Convert to string

        /// <summary>
        /// Returns enumeration of cyclic numbers.
        /// (1, 2, 3, 4) -> 
		/// 1 2 3 4 1 2 3 4 1 2 3 4 ...
        /// </summary>
        /// <param name="uis">Base numbers</param>
        /// <returns>Enumeration producing cycles of uis (infinite)</returns>
        private static IEnumerable<uint> CyclicEnum(params uint[] uis)
        {
            // The outer loop never ends, so callers must stop enumerating on their own.
            while (true)
				foreach (uint ui in uis)
					yield return ui;
        }

        #region View Settings
        /// <summary>
        /// A mode mismatch returns false at once. In Auto the numeric fields are ignored.
        /// CenteredRange compares only the range and the fixed-spacing flag. FixedOrigMinMax
        /// compares min, max and the flag. The doubles are compared exactly, which holds for values
        /// produced by the same multiplication by 1000.
        /// </summary>
        public static bool ViewSettingsEqualToConfig(AxisViewSettings vs, IAxisSettings ac)
        {
            if (vs.mode != ac.Mode) return false;
            IAxisSettings2 ac2 = (IAxisSettings2)ac;
            switch (vs.mode)
            {
                case EAxisScaleMode.Auto:
                    return true;
                case EAxisScaleMode.CenteredRange:
                    return vs.dTRange == ac.Range * 1000.0 && vs.bTickMarkFixedDistance == ac2.TickMarkFixedSpacing;
                case EAxisScaleMode.FixedOrigMinMax:
                    return vs.dTMin == ac.MinVal * 1000.0 && vs.dTMax == ac.MaxVal * 1000.0 && vs.bTickMarkFixedDistance == ac2.TickMarkFixedSpacing;
                default:
                    Debug.Fail("Internal error");
                    return false;
            }
        }

        /// <summary>
        /// Scales by 1000 in the same way as CopyViewSettings, so the result passes
        /// ViewSettingsEqualToConfig for the same settings.
        /// </summary>
        public static AxisViewSettings CreateViewSettings(IAxisSettings ac)
        {
            return new AxisViewSettings(
                ac.Mode,
                ac.MinVal * 1000.0,
                ac.MaxVal * 1000.0,
                ac.Range * 1000.0,
                ((IAxisSettings2)ac).TickMarkFixedSpacing);
        }
        #endregion
    }

    /// <summary>
    /// A mutable holder of an axis scale mode with its bounds and range, already multiplied by
    /// 1000, plus the fixed tick spacing flag.
    /// </summary>
    public class AxisViewSettings
    {
        public EAxisScaleMode mode;

        public double dTMin;
        public double dTMax;
        public double dTRange;
        public bool bTickMarkFixedDistance;
        public AxisViewSettings(EAxisScaleMode m, double dTMin_, double dTMax_, double dTRange_, bool bTickMarkFixedDistance_)
        {
            mode = m;
            dTMin = dTMin_;
            dTMax = dTMax_;
            dTRange = dTRange_;
            bTickMarkFixedDistance = bTickMarkFixedDistance_;
        }

        /// <summary>
        /// Copies each field from another instance, so later changes to one do not affect the
        /// other.
        /// </summary>
        public AxisViewSettings(AxisViewSettings avs)
            : this(avs.mode, avs.dTMin, avs.dTMax, avs.dTRange, avs.bTickMarkFixedDistance)
        {
        }
    }
}
