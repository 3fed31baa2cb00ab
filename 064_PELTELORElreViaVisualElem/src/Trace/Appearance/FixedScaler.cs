/*
 * Axis scaler that gives each plot axis a fixed range taken from an appearance settings working
 * copy: X axes use the time axis settings, and every other axis uses the common Y axis settings.
 * Each axis also gets its fixed tick-spacing flag from the same settings.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.FPlot;
using PELTELOR.ElreVia.TraceObject;
namespace PELTELOR.ElreVia.VisualElem.Trace.Appearance
{
	internal sealed class FixedScaler	: IAxisScaler
	{
		private IAppearanceSettings _appearanceSettingsWorkingCopy;
			
		#region Konstruktoren ...
		internal FixedScaler(IAppearanceSettings appearanceSettingsWorkingCopy)
		{
			_appearanceSettingsWorkingCopy = appearanceSettingsWorkingCopy;
		}
		#endregion	
		
		public void SetAxisRanges(IList<PlotAxis> axes, IList<PlotDiagram> diags)
		{
			IAxisSettings2 settings2;
			bool	bUseTickMarkFixedDistance;
			
			foreach (PlotAxis a in axes)
			{
				settings2	= null;
				
				bUseTickMarkFixedDistance	= false;

				if (a.Type == PlotAxisConfig.EType.XAxis)
				{
					a.SetRange(GetTInterval(a));
					settings2	=  _appearanceSettingsWorkingCopy.TimeAxis as IAxisSettings2;
				}
				else
				{
					a.SetRange(GetYInterval(a));
					settings2 = _appearanceSettingsWorkingCopy.YAxisCommon as IAxisSettings2;
				}
				
				// Settings that do not implement IAxisSettings2 leave fixed tick spacing off.
				if (settings2 != null)
				{
					bUseTickMarkFixedDistance = settings2.TickMarkFixedSpacing;
				}
				
				a.SetUseTickMarkFixedDistance(bUseTickMarkFixedDistance);
			}
		}

		private Interval GetTInterval(PlotAxis aT)
		{
			IAxisSettings s = _appearanceSettingsWorkingCopy.TimeAxis;
			
			Interval r = Interval.Identity();
			
			// Example: MinVal 5 with MaxVal 2 gives [5, 5]; a Range of -3 in MinRangeAdaptInBounds
			// gives [0, 0]. Any other mode keeps Interval.Identity().
			switch (s.Mode)
			{
				case EAxisScaleMode.MinMaxFixed:
				case EAxisScaleMode.MinMaxAdaptInBounds:
					r = new Interval(s.MinVal, Math.Max(s.MinVal, s.MaxVal));
					break;
				case EAxisScaleMode.MinRangeAdaptInBounds:
					r = new Interval(0.0, Math.Max(0, s.Range));
					break;
			}
			
			return r;
		}
		
		private Interval GetYInterval(PlotAxis aY)
		{
			IAxisSettings s = _appearanceSettingsWorkingCopy.YAxisCommon;
			
			// The scale mode is not consulted here: the Y range is always MinVal to max(MinVal,
			// MaxVal).
			return new Interval(s.MinVal, Math.Max(s.MinVal, s.MaxVal));
		}
	}
}
