/*
 * Exposes a visual element's axis configuration to the trace runtime as getters and setters.
 * Minimum and maximum are cached as doubles at construction, and the setters write both the
 * underlying settings and this cache. Tick-mark options are read through an IAxisSettings2 cast,
 * and style colors and fonts through IAxisSettings3, each with a fixed fallback when the cast
 * fails or the style lookup on the shared TraceComplexElementCall2 returns nothing. Only
 * GetGridColor and GetFont use the global context argument; every other method ignores it.
 */
using System;
using System.Diagnostics;
using PELTELOR.ElreVia.VisuInterfaceExtensions.Trace;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.ConvertedIECCode ;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisuElementImplementationExtensions.Trace
{
	/// <summary>
	/// Implements the runtime functions for a variable axis display.
	/// </summary>
	internal sealed class AxisSettings : PELTELOR.ElreVia.VisuInterfaceExtensions.Trace.IAxisSettings4
	{
		/// <summary>
		/// The actual axis settings from the visual element.
		/// </summary>
		private PELTELOR.ElreVia.VisualElem.IAxisSettings  _axisSettings;
		/// <summary>
		/// The actual axis settings as IAxisSettings3.
		/// </summary>
		private PELTELOR.ElreVia.VisualElem.IAxisSettings3 _axisSettings3;
		/// <summary>
		/// Cached minimum returned by GetMinVal and GetMinVal2; it starts as MinVal, or 0 in
		/// absolute range mode, and changes only through SetMinVal and SetMinVal2.
		/// </summary>
		private double _dMinVal;
		private double _dMaxVal;
		private TraceComplexElementCall2 _traceComplexElementCall2;
		
		#region construction work

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="axisSettings">Corresponding IAxisSettings for this axis.</param>
		/// <param name="traceComplexElementCall2">A reference to TraceComplexElementCall2.</param>
		internal AxisSettings(PELTELOR.ElreVia.VisualElem.IAxisSettings  axisSettings, TraceComplexElementCall2 traceComplexElementCall2)
		{
			_axisSettings = axisSettings;
			// Stays null when the settings object lacks IAxisSettings3, and GetGridColor and
			// GetFont check for that before using style values.
			_axisSettings3 = axisSettings as PELTELOR.ElreVia.VisualElem.IAxisSettings3;
			_dMinVal = _axisSettings.MinVal;
			_dMaxVal = _axisSettings.MaxVal;
			_traceComplexElementCall2 = traceComplexElementCall2;
			// In absolute range mode the cached span runs from 0 to Range, so Range 50 gives 0..50
			// whatever MinVal and MaxVal hold.
			if (EAxisScaleMode.AXISSCALEMODE_ABSOLUTE_RANGE == axisSettings.Mode)
			{
				_dMinVal = 0;
				_dMaxVal = _axisSettings.Range;
			}
		}
		
		#endregion

		#region IAxisSettings4 implementation
		/// <summary>
		/// Returns false when the settings object does not implement IAxisSettings2.
		/// </summary>
		public bool IsTickMarkFixedSpacing(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext)
		{
			bool bIsTickMarkFixedSpacing = false;
			PELTELOR.ElreVia.VisualElem.IAxisSettings2 axisSettings2 = _axisSettings as PELTELOR.ElreVia.VisualElem.IAxisSettings2;
			if (axisSettings2 != null)
			{
				bIsTickMarkFixedSpacing = axisSettings2.TickMarkFixedSpacing;
			}
			return bIsTickMarkFixedSpacing;
		}
		#endregion

		#region IAxisSettings3 implementation
		public float GetMinVal(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext)
		{
			// Narrows the cached double to float, which can drop precision for large or finely
			// divided values.
			return (float)_dMinVal;
		}
		public void SetMinVal(float rVal, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext)
		{
			// Writing the cache as well makes the next GetMinVal return rVal, even in absolute
			// range mode where the cache started at 0.
			_axisSettings.MinVal = rVal;
			_dMinVal = rVal;
		}
		public float GetTickMarkFixedDistance( PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext)
		{
			// Distance defaults to 1 when IAxisSettings2 is not available.
			float rTickMarkFixedDistance = 1;
			PELTELOR.ElreVia.VisualElem.IAxisSettings2 axisSettings2 = _axisSettings as PELTELOR.ElreVia.VisualElem.IAxisSettings2;
			if (axisSettings2 != null)
			{
				rTickMarkFixedDistance = (float)axisSettings2.TickMarkFixedDistance;
			}
			return rTickMarkFixedDistance;
		}
		public char[] GetDescription(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext)
		{
			// The description goes through ToIecString before it is returned as a character array.
			string stText = TraceComplexElementCall2.ToIecString(_axisSettings.Description);
			return stText.ToCharArray();
		}
		public long GetGridColor(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext)
		{
			// A style color is tried first; the plain GridColor is used when there is no
			// IAxisSettings3, no style color, or the lookup yields no value.
			if (_axisSettings3 != null && _axisSettings3.GridStyleColor != null)
			{
				int? iGridColor = _traceComplexElementCall2.RetrieveStyleColorValue(_axisSettings3.GridStyleColor, globalContext);
				if (iGridColor.HasValue)
				{
					return iGridColor.Value;
				}
			}
			System.Drawing.Color color = _axisSettings.GridColor;
			// The ARGB value is a 32-bit int widened to long, so any color with alpha 255 sets the
			// top bit and comes back negative.
			return color.ToArgb();
		}
		#endregion

		#region IAxisSettings implementation
		public float GetMaxVal(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext)
		{
			return (float)_dMaxVal;
		}
		public void SetMaxVal(float rVal, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext)
		{
			_axisSettings.MaxVal = rVal;
			_dMaxVal = rVal;
		}
		public float GetRange(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext)
		{
			// Range is read live from the settings, not from the min/max cache.
			return (float)_axisSettings.Range;
		}
		public void SetRange(float rRange, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext)
		{
			// Only Range changes here; the cached minimum and maximum keep their earlier values.
			_axisSettings.Range = rRange;
		}
		public short GetMode(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext)
		{
			return (short)_axisSettings.Mode;
		}
		public PELTELOR.ElreVia.VisuInterfaceExtensions.Trace.IFontDesc GetFont(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext)
		{
			if (_axisSettings3 != null && _axisSettings3.StyleFont != null)
			{
				PELTELOR.ElreVia.VisuInterfaceExtensions.Trace.IFontDesc fontDesc = _traceComplexElementCall2.RetrieveStyleFont(_axisSettings3.StyleFont, globalContext);
				if (fontDesc != null)
				{
					return fontDesc;
				}
			}
			// Falls back to the element's own font when no style font is set or found; the as cast
			// passes null into the wrapper if Font is not an IFontDesc2.
			return new FontDescBasedOnFontDesc2(_axisSettings.Font as IFontDesc2);
		}
		public long GetTickMarkFixedSubdivisions(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext)
		{
			// Subdivisions default to 1 when IAxisSettings2 is not available.
			long lTickMarkFixedSubdivisions = 1;
			PELTELOR.ElreVia.VisualElem.IAxisSettings2 axisSettings2 = _axisSettings as PELTELOR.ElreVia.VisualElem.IAxisSettings2;
			if (axisSettings2 != null)
			{
				lTickMarkFixedSubdivisions = (long)axisSettings2.TickMarkFixedSubdivisions;
			}
			return lTickMarkFixedSubdivisions;
		}
		public long GetColor(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext)
		{
			System.Drawing.Color color = _axisSettings.Color;
			return color.ToArgb();
		}
		public bool IsDrawGrid(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext)
		{
			return (bool)_axisSettings.DrawGrid;
		}
		public bool IsDrawDescription(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext)
		{
			return (bool)_axisSettings.DrawDescription;
		}
		#endregion

		#region deprecated methods
		public char[] GetDescription2(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext)
		{
			return GetDescription(globalContext);
		}
		/// <summary>
		/// Integer variant of SetRange; like it, it leaves the cached minimum and maximum alone.
		/// </summary>
		public void SetRange2(long /* UDINT */ liRange, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext)
		{
			_axisSettings.Range = liRange;
		}
		public void SetMinVal2(long liVal, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext)
		{
			_axisSettings.MinVal = liVal;
			_dMinVal = liVal;
		}
		public long GetMinVal2(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext)
		{
			// The cast truncates toward zero, so a cached 2.7 returns 2 and -2.7 returns -2.
			return (long)_dMinVal;
		}
		public void SetMaxVal2(long liVal, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext)
		{
			_axisSettings.MaxVal = liVal;
			_dMaxVal = liVal;
		}
		public long GetMaxVal2(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext)
		{
			return (long)_dMaxVal;
		}
		public long GetRange2(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext)
		{
			return (long)_axisSettings.Range;
		}
		#endregion
	}
}
