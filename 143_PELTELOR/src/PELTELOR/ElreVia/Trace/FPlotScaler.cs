/*
 * Sets plot axis ranges before drawing. FPlotScaler reads the ranges from the AxisViewSettings
 * attached to each axis config and, in automatic mode, fits the Y range to the plotted data and
 * writes it back into those settings. It also flags signals whose time range misses the visible X
 * range. FixedScaler instead asks caller-supplied functions for each axis's range and tick
 * spacing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

using PELTELOR.ElreVia.FPlot;
using PELTELOR.ElreVia.TraceObject;

namespace PELTELOR.ElreVia.Trace {
	
	// Scales axes according to user settings.

	internal class FPlotScaler : IAxisScaler {

		public FPlotScaler() {}


		/// <summary>
		/// Uses the first XBottom axis for the X range, or 0 to 10000 when there is none. Each
		/// diagram's Y range is then computed from its plots.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "FxCop fails to recognize the enumerator pattern")]
		public void SetAxisRanges(IList<PlotAxis> axes, IList<PlotDiagram> diags) {

			// Local constants
			Interval DefaultXInterval = new Interval(0, 10000);

			// Set x axis interval and compute value interval for each y axis.
			Interval axXI = DefaultXInterval;
			foreach(PlotAxis axis in axes) {

				if(axis.Type == PlotAxisConfig.EType.XBottom) {

					AxisViewSettings avs = (AxisViewSettings)axis.Config.tag;
					// An inverted setting is clamped to an empty interval at dTMin rather than
					// reversed.
					axXI = new Interval(avs.dTMin, Math.Max(avs.dTMin, avs.dTMax));
					axis.SetRange(axXI);
					axis.SetUseTickMarkFixedDistance(HasFixedSpacing(avs));
					break;
				}
			}

			foreach(PlotDiagram diag in diags) {

				AxisViewSettings avsY = (AxisViewSettings)diag.AxisY.Config.tag;

				// Compute value interval. Set plots' x intervals.
				Interval valIntLoc = Interval.Identity();

				foreach(Plot plot in diag.Plots) {

					plot.SetXRange(axXI);

					// Only automatic Y axes need the data extent, so plot min and max are computed
					// only in that mode.
					if(avsY.mode == EAxisScaleMode.Automatic) {

						Interval plotValInt = plot.ComputeMinMaxY();
						valIntLoc = Interval.Union(valIntLoc, plotValInt);
					}

					TraceSignal ts = (TraceSignal)plot.Config.tag;
					// A signal whose buffered time range does not meet the X range is marked out
					// of range.
					ts.SetOutOfRange(!Interval.Intersects(axXI, ts.Buffer.GetTimeRange(-1)));
				}

				// Build new interval for this y axis.
				Interval valInt = Interval.Identity();
				// Automatic mode pads the data range by 5 % on each side: 10..30 becomes 9..31. A
				// constant value v is padded by |v| / 2 (4 gives 2..6), and a constant 0 by 1
				// (-1..1). With no data, or in manual mode, the saved range is used.
				if(avsY.mode == EAxisScaleMode.Automatic && !valIntLoc.IsIdentity()) {

					// Set 5 % height shift.
					double dShift = (valIntLoc.Length == 0 ? (valIntLoc.Min == 0 ? 1.0 : Math.Abs(valIntLoc.Min) * 0.5) : valIntLoc.Length * 0.05);
					double dMin = Math.Max(double.MinValue, valIntLoc.Min - dShift);
					double dMax = Math.Min(double.MaxValue, valIntLoc.Max + dShift);

					// Catch overflow of the interval length
					if(-dMin > 1.7976931348623121e+308 - dMax) {

						// When the padded span would exceed the largest double, the interval is
						// recentred on its midpoint with a span that fits, so its length stays
						// finite.
						double dMid = (dMin / 2.0) + (dMax / 2.0);
						dMin = dMid - 8.98846567431157e+307;
						dMax = dMid + 8.98846567431157e+307;
					}

					valInt = new Interval(dMin, dMax);

				}
				else {

					valInt = new Interval(avsY.dTMin, Math.Max(avsY.dTMin, avsY.dTMax));
				}

				// Set valInt at axis model and view settings
				diag.AxisY.SetRange(valInt);
				// Writing the range back keeps the saved view settings in step with what an
				// automatic axis shows.
				avsY.dTMin = valInt.Min;
				avsY.dTMax = valInt.Max;

				diag.AxisY.SetUseTickMarkFixedDistance(HasFixedSpacing(avsY));
			}
		}

        // Return the 'real' setting depending on the display mode.
        private static bool HasFixedSpacing(AxisViewSettings vs) {
            return EditAppearanceDialog.HasFixedSpacing(vs.mode, vs.bTickMarkFixedDistance);
        }
    }

	// Sets given fixed interval.
	internal class FixedScaler: IAxisScaler {

		/// <summary>
		/// Each function is called per axis during scaling, so results can change between calls.
		/// </summary>
		public FixedScaler(Utilities.Fun1<PlotAxis, Interval> getXInterval, Utilities.Fun1<PlotAxis, Interval> getYInterval, Utilities.Fun1<PlotAxis, bool> getXTickMarkFixedSpacing, Utilities.Fun1<PlotAxis, bool> getYTickMarkFixedSpacing) {
			m_getXInterval = getXInterval;
			m_getYInterval = getYInterval;
			m_getXTickMarkFixedSpacing = getXTickMarkFixedSpacing;
			m_getYTickMarkFixedSpacing = getYTickMarkFixedSpacing;
		}

		public void SetAxisRanges(IList<PlotAxis> axes, IList<PlotDiagram> diags) {
			// Set fixed intervals

			foreach(PlotAxis axis in axes) {
				PlotAxisConfig.EType t = axis.Type;

				// XBottom axes use the X functions, and every other axis type uses the Y
				// functions.
				if(t == PlotAxisConfig.EType.XBottom) {
					axis.SetRange(m_getXInterval(axis));
					axis.SetUseTickMarkFixedDistance(m_getXTickMarkFixedSpacing(axis));
				} else {
					axis.SetRange(m_getYInterval(axis));
					axis.SetUseTickMarkFixedDistance(m_getYTickMarkFixedSpacing(axis));
				}
			}
		}

		private Utilities.Fun1<PlotAxis, Interval> m_getXInterval;
		private Utilities.Fun1<PlotAxis, Interval> m_getYInterval;
		private Utilities.Fun1<PlotAxis, bool> m_getXTickMarkFixedSpacing;
		private Utilities.Fun1<PlotAxis, bool> m_getYTickMarkFixedSpacing;
	}
}
