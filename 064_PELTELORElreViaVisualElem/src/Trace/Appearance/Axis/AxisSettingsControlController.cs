/*
 * Edits one axis's settings for the appearance dialog. The same class serves the time axis and the
 * common Y axis, chosen by the EAxis passed to Initialize. Initialize takes the axis settings
 * object and pushes its values to the view. Each view callback then validates the text input,
 * writes accepted values straight into that object and calls ValueChanged. Minimum, maximum and
 * length failures are recorded in a dictionary keyed by editor position, and HasValidConfiguration
 * reports whether it is empty. ValueChanged raises ConfigChanged and, for the time axis with no
 * recorded errors, recalculates the trace buffer size.
 */
using System.Collections.Generic;
using System;
using PELTELOR.ElreVia.VisualElem.Trace.Objects;
using PELTELOR.ElreVia.VisualElem.Trace.Common;
using PELTELOR.ElreVia.VisualStyles;
using System.Drawing;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.TraceObject;


namespace PELTELOR.ElreVia.VisualElem.Trace.Appearance.Axis
{
	internal sealed class AxisSettingsControlController : IAxisSettingsControlViewListener
	{
		private IAxisSettingsControlModelListener _axisSettingsControlModelListener;

		/// <summary>
		/// Set by Initialize, not by the constructor; every change handler dereferences it, so
		/// Initialize must run first.
		/// </summary>
		private IAxisSettings2 _axisSettingsWorkingCopy;
		private ITraceMgrPacket _traceMgrPacketWorkingCopy;
		/// <summary>
		/// Cycle time in microseconds, possibly null, handed to the buffer size calculation.
		/// </summary>
		private ulong? _ulTaskCycleTimeMicros;
		private IVisualElem _element;

		private EAxis _eAxis;
		/// <summary>
		/// Chooses microsecond parsing and formatting (LTimeToStr) over TimeToStr for the time
		/// axis.
		/// </summary>
		private bool _bMicroSeconds;
		/// <summary>
		/// Raw text of the tick mark distance. CheckTickMarkDistance re-parses it whenever the
		/// mode, min/max or length change, so it is checked against the new range.
		/// </summary>
		private string _stTickMarkDistance;
		/// <summary>
		/// Used as a set: keys are editor positions whose input failed, and values are always null.
		/// </summary>
		private Dictionary<EditorPosition, object> _htErrors;

		private ICollection<IVisualizationStyleEntry> _styleColors;
		private ICollection<IVisualizationStyleEntry> _styleFonts;

		#region IAxisController Members

		internal AxisSettingsControlController(IAxisSettingsControlModelListener axisSettingsControlModelListener, ITraceMgrPacket traceMgrPacketWorkingCopy, 
			ulong? ulTaskCycleTimeMicros, int iProjectHandle, Guid gdVisualization, IVisualElem element)
		{
			this._axisSettingsControlModelListener = axisSettingsControlModelListener;
			this._traceMgrPacketWorkingCopy = traceMgrPacketWorkingCopy;
			this._ulTaskCycleTimeMicros = ulTaskCycleTimeMicros;

			_htErrors = new Dictionary<EditorPosition, object>();

			string stError = null;
			_styleColors = Utils.GetStyleColors(iProjectHandle, gdVisualization, out stError);
			_styleFonts = Utils.GetStyleFonts(iProjectHandle, gdVisualization, out stError);

			_element = element;
		}


		/// <summary>
		/// Dictionary.Add throws on a duplicate key, so the key is added only when it is absent.
		/// </summary>
		private void AddError(EditorPosition eEditorPosition)
		{
			if (!_htErrors.ContainsKey(eEditorPosition))
			{
				_htErrors.Add(eEditorPosition, null);
			}
		}

		/// <summary>
		/// Remove on a missing key simply returns false, so no check is needed.
		/// </summary>
		private void RemoveError(EditorPosition eEditorPosition)
		{
			_htErrors.Remove(eEditorPosition);
		}

		/// <summary>
		/// Returns the named font when one is set. Otherwise it wraps the raw font description in
		/// an ExplicitFontDescription, passing it again as IFontDesc2 (null if it isn't one). It
		/// returns null only when both inputs are null.
		/// </summary>
		internal INamedFontDescription DeriveNamedStyleFont(INamedFontDescription namedFont, IFontDesc fontDesc)
		{
			if (namedFont == null)
			{
				if (fontDesc == null)
				{
					return null;
				}
				return new ExplicitFontDescription(fontDesc, fontDesc as IFontDesc2);
			}
			return namedFont;
		}

		#endregion

		#region IAxisControllerView Members

		/// <summary>
		/// Only minimum, maximum and length failures are recorded in _htErrors. Tick mark errors
		/// are displayed but do not affect this value.
		/// </summary>
		public bool HasValidConfiguration
		{
			get { return (0 == _htErrors.Count); }
		}

		/// <summary>
		/// The cast throws InvalidCastException unless the object implements IAxisSettings2. _eAxis
		/// and _bMicroSeconds are assigned before any ValueToStr or ParseAxisVal call, because both
		/// read them.
		/// </summary>
		public void Initialize(IAxisSettings axisSettings, EAxis eAxis, ITraceMgrPacket traceMgrPacketWorkingCopy)
		{
			this._axisSettingsWorkingCopy = (IAxisSettings2)axisSettings;
			this._eAxis = eAxis;
			this._bMicroSeconds = Utils.IsResolutionMicroseconds(traceMgrPacketWorkingCopy);

			//[CDS-39354] Description Settings of X-Axis should not be visible
			_axisSettingsControlModelListener.SetVisible(EditorPosition.DescriptionAvailable, EAxis.YCommon == this._eAxis);
			_axisSettingsControlModelListener.SetVisible(EditorPosition.DescriptionText, EAxis.YCommon == this._eAxis);

			//[CDS-39129] Max Axis Length of Time Axis should be hidden. Only fixed should be available in property dialog
			_axisSettingsControlModelListener.SetVisible(EditorPosition.FixedLength, EAxis.TimeAxis == this._eAxis);
			// This shows Length for the time axis, but the trend branch below can hide it again,
			// so the order of these calls matters.
			_axisSettingsControlModelListener.SetVisible(EditorPosition.Length, EAxis.TimeAxis == this._eAxis);

			// [CDS-54502] Hide scale option for trend
			if (Utils.IsTrendElement(_element) && (byte)this._eAxis == (byte)EAxis.TimeAxis)
			{
				// Auto, Manual and Fixed ... it does not matter what the value is we set it hidden always
				_axisSettingsControlModelListener.SetVisible(EditorPosition.DisplayMode, false);
				_axisSettingsControlModelListener.SetVisible(EditorPosition.Maximum, false);
				_axisSettingsControlModelListener.SetVisible(EditorPosition.Minimum, false);
				_axisSettingsControlModelListener.SetVisible(EditorPosition.Length, false);
				// [CDS-75164] hide Tick-Marks
				_axisSettingsControlModelListener.SetVisible(EditorPosition.TickMarks, false); 
			}

			// AdjustAccessibility reads TickMarkFixedSpacing from the working copy, so it can only
			// run after the assignment at the top.
			_axisSettingsControlModelListener.ShowDisplayMode(_axisSettingsWorkingCopy.Mode);
			AdjustAccessibility(_axisSettingsWorkingCopy.Mode);

			#region Axis.Values, min, max, length
			_axisSettingsControlModelListener.ShowMinimumValue(ValueToStr(_axisSettingsWorkingCopy.MinVal));
			_axisSettingsControlModelListener.ShowMaximumValue(ValueToStr(_axisSettingsWorkingCopy.MaxVal));
			_axisSettingsControlModelListener.ShowRange(ValueToStr(_axisSettingsWorkingCopy.Range));
			#endregion Axis.Values, min, max, length

			#region Axis.Grid, Toggle, Color, Editor
			_axisSettingsControlModelListener.ShowGrid(_axisSettingsWorkingCopy.DrawGrid);
			_axisSettingsControlModelListener.SetEnabled(EditorPosition.GridColor, _axisSettingsWorkingCopy.DrawGrid);
			// Settings without IAxisSettings3 have no named grid color or named font; the font
			// shown is then an explicit description of the raw Font.
			IAxisSettings3 axisSettings3 = _axisSettingsWorkingCopy as IAxisSettings3;
			INamedStyleColor namedGridStyleColor = null;
			INamedFontDescription namedStyleFont = null;
			if (axisSettings3 == null)
			{
				namedStyleFont = DeriveNamedStyleFont(null, _axisSettingsWorkingCopy.Font);
			}
			else
			{
				namedGridStyleColor = axisSettings3.GridStyleColor;
				namedStyleFont = DeriveNamedStyleFont(axisSettings3.StyleFont, axisSettings3.Font);
			}
			_axisSettingsControlModelListener.ShowStyleColors(_styleColors);
			_axisSettingsControlModelListener.ShowGridColor(namedGridStyleColor, _axisSettingsWorkingCopy.GridColor.ToArgb());
			#endregion Axis.Grid, Toggle, Color, Editor
			#region Axis.Description
			// The bool overload sets the description toggle and the string overload below sets its
			// text.
			_axisSettingsControlModelListener.ShowDescription(_axisSettingsWorkingCopy.DrawDescription);
			_axisSettingsControlModelListener.SetEnabled(EditorPosition.DescriptionText, _axisSettingsWorkingCopy.DrawDescription);
			_axisSettingsControlModelListener.ShowDescription(_axisSettingsWorkingCopy.Description);
			#endregion Axis.Description
			#region Axis.TickMarks, Fixed, Distance, Subdivision
			// Seeds the distance text from the stored value, so later checks parse this string
			// until the user types a new one.
			_stTickMarkDistance = ValueToStr(_axisSettingsWorkingCopy.TickMarkFixedDistance);

			_axisSettingsControlModelListener.ShowFixedSpacing(_axisSettingsWorkingCopy.TickMarkFixedSpacing);
			_axisSettingsControlModelListener.ShowTickMarkDistance(_stTickMarkDistance);
			_axisSettingsControlModelListener.ShowTickMarkSubdivisions(_axisSettingsWorkingCopy.TickMarkFixedSubdivisions);
			#endregion Axis.TickMarks, Fixed, Distance, Subdivision
			#region Axis.Fonts
			_axisSettingsControlModelListener.ShowStyleFonts(_styleFonts);
			_axisSettingsControlModelListener.ShowFont(namedStyleFont);
			#endregion Axis.Fonts
		}

		/// <summary>
		/// Raised by ValueChanged after each handled edit; the dialog controller listens to refresh
		/// its preview and OK button.
		/// </summary>
		public event EventHandler ConfigChanged;

		/// <summary>
		/// The mode is stored before the checks because GetRange and both tick mark checks read
		/// Mode from the working copy.
		/// </summary>
		public void DisplayModeChanged(EAxisScaleMode eAxisScaleMode)
		{
			this._axisSettingsWorkingCopy.Mode = eAxisScaleMode;
			this.AdjustAccessibility(eAxisScaleMode);
			double d;
			CheckTickMarkDistance(out d);
			this.CheckTickMarkSubdivisions(_axisSettingsWorkingCopy.TickMarkFixedSubdivisions);
			ValueChanged();
		}

		/// <summary>
		/// Passing true reports a min-not-less-than-max failure on the Minimum editor. The tick
		/// checks run again because a new span changes the allowed distance.
		/// </summary>
		public void MinimumValueChanged(string stMinimumValue, string stMaximumValue)
		{
			double dMin;
			double dMax;
			// A valid pair stores both bounds. A rejected pair leaves the previous values in the
			// working copy.
			if (CheckMinMax(true, stMinimumValue, stMaximumValue, out dMin, out dMax))
			{
				_axisSettingsWorkingCopy.MinVal = dMin;
				_axisSettingsWorkingCopy.MaxVal = dMax;
			}
			double dummy;
			this.CheckTickMarkDistance(out dummy);
			this.CheckTickMarkSubdivisions(_axisSettingsWorkingCopy.TickMarkFixedSubdivisions);
			ValueChanged();
		}

		/// <summary>
		/// Same as MinimumValueChanged, except that an ordering failure is flagged on the Maximum
		/// editor.
		/// </summary>
		public void MaximumValueChanged(string stMinimumValue, string stMaximumValue)
		{
			double dMin;
			double dMax;
			if (CheckMinMax(false, stMinimumValue, stMaximumValue, out dMin, out dMax))
			{
				_axisSettingsWorkingCopy.MinVal = dMin;
				_axisSettingsWorkingCopy.MaxVal = dMax;
			}
			double dummy;
			this.CheckTickMarkDistance(out dummy);
			this.CheckTickMarkSubdivisions(_axisSettingsWorkingCopy.TickMarkFixedSubdivisions);
			ValueChanged();
		}

		/// <summary>
		/// CheckLength only shows or clears the message, so the error set for Length is maintained
		/// here. Range is the span GetRange uses in VARIABLE mode.
		/// </summary>
		public void LengthChanged(string stLength)
		{
			double d;
			if (CheckLength(stLength, out d))
			{
				_axisSettingsWorkingCopy.Range = d;
				RemoveError(EditorPosition.Length);
			}
			else
			{
				AddError(EditorPosition.Length);
			}
			double dummy;
			this.CheckTickMarkDistance(out dummy);
			this.CheckTickMarkSubdivisions(_axisSettingsWorkingCopy.TickMarkFixedSubdivisions);
			ValueChanged();
		}

		public void GridChanged(bool bGrid)
		{
			this._axisSettingsWorkingCopy.DrawGrid = bGrid;
			_axisSettingsControlModelListener.SetEnabled(EditorPosition.GridColor, bGrid);
			ValueChanged();
		}

		/// <summary>
		/// As with the background color, the named color is stored where supported and its
		/// OriginalColor always goes to GridColor. The color must not be null.
		/// </summary>
		public void GridColorChanged(INamedStyleColor color)
		{
			IAxisSettings3 axisSettings3 = _axisSettingsWorkingCopy as IAxisSettings3;
			if (axisSettings3 != null)
			{
				axisSettings3.GridStyleColor = color;
			}
			this._axisSettingsWorkingCopy.GridColor = color.OriginalColor;
			this.ValueChanged();
		}

		public void DescriptionChanged(bool bDescriptionAvailable)
		{
			this._axisSettingsWorkingCopy.DrawDescription = bDescriptionAvailable;
			_axisSettingsControlModelListener.SetEnabled(EditorPosition.DescriptionText, bDescriptionAvailable);
			ValueChanged();
		}

		public void DescriptionChanged(string stDescriptionText)
		{
			this._axisSettingsWorkingCopy.Description = stDescriptionText;
			ValueChanged();
		}

		/// <summary>
		/// Mutates the existing Font object's name, size (cast to float) and, for IFontDesc2, its
		/// style flags. The font must not be null.
		/// </summary>
		public void FontChanged(INamedFontDescription font)
		{
			IAxisSettings3 axisSettings3 = _axisSettingsWorkingCopy as IAxisSettings3;
			if (axisSettings3 != null)
			{
				axisSettings3.StyleFont = font;
			}
			this._axisSettingsWorkingCopy.Font.Name = font.Name;
			this._axisSettingsWorkingCopy.Font.Size = (float)font.Size;
			IFontDesc2 fontDesc2 = _axisSettingsWorkingCopy.Font as IFontDesc2;
			if (fontDesc2 != null)
			{
				fontDesc2.Flags = (uint)Common.Utils.GetFontFlags(font.Style);
			}
			this.ValueChanged();
		}

		/// <summary>
		/// Only editor enabling is updated here; the distance and subdivisions are re-checked on
		/// the next mode or range change.
		/// </summary>
		public void FixedSpacingChanged(bool bFixedSpacing)
		{
			_axisSettingsWorkingCopy.TickMarkFixedSpacing = bFixedSpacing;
			this.AdjustAccessibility(_axisSettingsWorkingCopy.Mode);
			ValueChanged();
		}

		/// <summary>
		/// The text is stored before checking, because CheckTickMarkDistance parses the field
		/// rather than an argument. On a Y axis in FIXED mode from 0 to 100, a value parsed as 10
		/// gives a ratio of 10, which passes.
		/// </summary>
		public void TickMarkDistanceChanged(string stDistance)
		{
			this._stTickMarkDistance = stDistance;
			double d;
			CheckTickMarkDistance(out d);
			// d stays 0 when fixed spacing is off or the mode is auto-scale, so nothing is stored
			// then. A parsed positive distance is stored even if the ratio check failed.
			if (0.0000000001 < d)
			{
				this._axisSettingsWorkingCopy.TickMarkFixedDistance = d;
				ValueChanged();
			}
		}

		/// <summary>
		/// i starts at 1 and is not parsed when fixed spacing is off or the mode is auto-scale, so
		/// 1 is stored then. A failed TryParse sets i to 0 and nothing is stored. "15" parses to 15
		/// and is stored while the too-many message is shown.
		/// </summary>
		public void TickMarkSubdivisionsChanged(string stCountSubdivisions)
		{
			int i = 1;
			CheckTickMarkSubdivisions(stCountSubdivisions, ref i);
			if (0 < i)
			{
				this._axisSettingsWorkingCopy.TickMarkFixedSubdivisions = i;
				ValueChanged();
			}
		}

		#endregion

		#region private members

		/// <summary>
		/// The byte casts compare the enum values. Time-axis text is parsed as a duration at the
		/// packet's resolution and other axes as IEC numbers.
		/// </summary>
		private bool ParseAxisVal(string st, out double d)
		{
			if ((byte)this._eAxis == (byte)EAxis.TimeAxis)
			{
				return Common.Utils.TraceConfigurationUtilities.ParseDuration(st, _bMicroSeconds, out d);
			}
			return Common.Utils.TraceConfigurationUtilities.ParseIECToDouble(st, out d);
		}

		/// <summary>
		/// Each step runs only if the previous one passed and sets the editor and message to
		/// report, so the first failure wins. For example, with bMin false, min "5" and max "3"
		/// report ErrMinNotLessThanMax on Maximum. Equal values also fail, because the comparison
		/// is strict. Success clears both editors and both error keys; failure adds only the
		/// failing editor.
		/// </summary>
		private bool CheckMinMax(bool bMin, string stMinVal, string stMaxVal, out double dMin, out double dMax)
		{
			dMin = 0.0f;
			dMax = 0.0f;
			bool bValidInput = true;

			EditorPosition eEditorPosition = EditorPosition.Undefined;
			string stError = string.Empty;

			if (bValidInput)
			{
				bValidInput = ParseAxisVal(stMinVal, out dMin);
				eEditorPosition = EditorPosition.Minimum;
				stError = Strings.ErrInvalidFormat;
			}
			if (bValidInput)
			{
				bValidInput = ParseAxisVal(stMaxVal, out dMax);
				eEditorPosition = EditorPosition.Maximum;
				stError = Strings.ErrInvalidFormat;
			}
			if (bValidInput)
			{
				bValidInput = dMin < dMax;
				if (bMin)
				{
					eEditorPosition = EditorPosition.Minimum;
				}
				else
				{
					eEditorPosition = EditorPosition.Maximum;
				}
				stError = Strings.ErrMinNotLessThanMax;
			}

			if (bValidInput)
			{
				this._axisSettingsControlModelListener.ShowError(EditorPosition.Minimum, string.Empty);
				this._axisSettingsControlModelListener.ShowError(EditorPosition.Maximum, string.Empty);
				this.RemoveError(EditorPosition.Minimum);
				this.RemoveError(EditorPosition.Maximum);
			}
			else
			{
				this._axisSettingsControlModelListener.ShowError(eEditorPosition, stError);
				AddError(eEditorPosition);
			}

			return bValidInput;
		}

		/// <summary>
		/// The input must parse and be strictly positive. The message is shown or cleared here, but
		/// _htErrors is left to LengthChanged.
		/// </summary>
		private bool CheckLength(string stLength, out double d)
		{
			d = 0.0f;
			bool bValidInput = true;

			string stError = string.Empty;

			if (bValidInput)
			{
				bValidInput = ParseAxisVal(stLength, out d);
				stError = Strings.ErrInvalidFormat;
			}
			if (bValidInput)
			{
				bValidInput = 0.0f < d;
				stError = Strings.ErrLengthNotPositive;
			}

			if (bValidInput)
			{
				stError = string.Empty;
			}

			_axisSettingsControlModelListener.ShowError(EditorPosition.Length, stError);
			return bValidInput;
		}

		/// <summary>
		/// Chooses the formatter by axis and resolution; each call passes 1.0 as the second
		/// argument.
		/// </summary>
		private string ValueToStr(double dValue)
		{
			if ((byte)this._eAxis == (byte)EAxis.TimeAxis)
			{
				if (_bMicroSeconds)
				{
					return Common.Utils.TraceConfigurationUtilities.LTimeToStr(dValue, 1.0f);
				}
				return Common.Utils.TraceConfigurationUtilities.TimeToStr(dValue, 1.0f);
			}
			return Common.Utils.TraceConfigurationUtilities.ValueToStr(dValue, 1.0f);
		}

		/// <summary>
		/// FIXED enables min and max, VARIABLE enables length, and AUTO_SCALE enables neither. A
		/// mode matching no case leaves those three editors as they were. Tick marks and fixed
		/// spacing are enabled unless the mode is auto-scale. Distance and subdivisions
		/// additionally require fixed spacing to be on.
		/// </summary>
		private void AdjustAccessibility(EAxisScaleMode eAxisScaleMode)
		{
			switch (eAxisScaleMode)
			{
				case EAxisScaleMode.AUTO_SCALE:
					_axisSettingsControlModelListener.SetEnabled(EditorPosition.Minimum, false);
					_axisSettingsControlModelListener.SetEnabled(EditorPosition.Maximum, false);
					_axisSettingsControlModelListener.SetEnabled(EditorPosition.Length, false);
					break;
				case EAxisScaleMode.FIXED:
					_axisSettingsControlModelListener.SetEnabled(EditorPosition.Minimum, true);
					_axisSettingsControlModelListener.SetEnabled(EditorPosition.Maximum, true);
					_axisSettingsControlModelListener.SetEnabled(EditorPosition.Length, false);
					break;
				case EAxisScaleMode.VARIABLE:
					_axisSettingsControlModelListener.SetEnabled(EditorPosition.Minimum, false);
					_axisSettingsControlModelListener.SetEnabled(EditorPosition.Maximum, false);
					_axisSettingsControlModelListener.SetEnabled(EditorPosition.Length, true);
					break;
			}

			bool bEnabled = (EAxisScaleMode.AUTO_SCALE != eAxisScaleMode);
			_axisSettingsControlModelListener.SetEnabled(EditorPosition.TickMarks, bEnabled);
			_axisSettingsControlModelListener.SetEnabled(EditorPosition.FixedSpacing, bEnabled);
			bEnabled = bEnabled && _axisSettingsWorkingCopy.TickMarkFixedSpacing;
			_axisSettingsControlModelListener.SetEnabled(EditorPosition.TickMarkDistance, bEnabled);
			_axisSettingsControlModelListener.SetEnabled(EditorPosition.TickMarkSubdivisions, bEnabled);
		}

		/// <summary>
		/// The event fires first. The buffer size is recalculated only for the time axis while no
		/// errors are recorded, using the range derived at the current resolution and the packet's
		/// EveryNCycles.
		/// </summary>
		private void ValueChanged()
		{
			if (ConfigChanged != null)
			{
				ConfigChanged(this, new EventArgs());
			}

			if ((byte)this._eAxis == (byte)(EAxis.TimeAxis))
			{
				if (_htErrors.Count == 0)
				{
					ulong ulRange = Common.Utils.GetTimeAxisRange(_axisSettingsWorkingCopy, _bMicroSeconds);
					Common.Utils.CalculateBufferSize(ulRange, _ulTaskCycleTimeMicros, _traceMgrPacketWorkingCopy.EveryNCycles, _traceMgrPacketWorkingCopy);
				}
			}
		}

		/// <summary>
		/// Validates only with fixed spacing on and a non-auto mode; otherwise it clears the
		/// message and returns true. The ratio range/distance must lie in (1, 20]. With FIXED 0 to
		/// 100, a distance of 5 gives 20 (valid), 4 gives 25 (too small) and 100 gives 1 (too
		/// large).
		/// </summary>
		private bool CheckTickMarkDistance(out double dDistance)
		{
			dDistance = 0.0f;
			bool bValidInput = true;

			string stError = null;

			double dRange = GetRange();

			if ((_axisSettingsWorkingCopy.TickMarkFixedSpacing) && (_axisSettingsWorkingCopy.Mode != EAxisScaleMode.AUTO_SCALE))
			{
				if (bValidInput)
				{
					bValidInput = ParseAxisVal(_stTickMarkDistance, out dDistance);
					stError = Strings.ErrInvalidFormat;
				}

				if (bValidInput)
				{
					bValidInput = 0f < dDistance;
					stError = Strings.ErrTickMarkDistanceNotPositive;
				}

				if (bValidInput)
				{
					bValidInput = dRange/dDistance <= 20;
					stError = Strings.ErrTickMarkDistanceTooSmall;
				}

				if (bValidInput)
				{
					bValidInput = dRange / dDistance > 1;
					stError = Strings.ErrTickMarkDistanceTooLarge;
				}
			}

			if (bValidInput)
			{
				stError = string.Empty;
			}

			_axisSettingsControlModelListener.ShowError(EditorPosition.TickMarkDistance, stError);

			return bValidInput;
		}

		/// <summary>
		/// A null text skips parsing, so only the currently stored count is range-checked.
		/// </summary>
		private bool CheckTickMarkSubdivisions(int iCountSubdivisions)
		{
			return CheckTickMarkSubdivisions(null, ref iCountSubdivisions);
		}

		/// <summary>
		/// A valid count is 1 to 10 inclusive, and ref passes the parsed value back to the caller.
		/// InvariantInfo makes parsing independent of the culture. A failed TryParse sets the count
		/// to 0.
		/// </summary>
		private bool CheckTickMarkSubdivisions(string stTickMarkSubdivisions, ref int iCountSubdivisions)
		{
			bool bValidInput = true;

			string stError = null;

			if ((_axisSettingsWorkingCopy.TickMarkFixedSpacing) && (_axisSettingsWorkingCopy.Mode != EAxisScaleMode.AUTO_SCALE))
			{
				if (bValidInput && stTickMarkSubdivisions != null)
				{
					bValidInput = Int32.TryParse(stTickMarkSubdivisions, System.Globalization.NumberStyles.Integer, System.Globalization.NumberFormatInfo.InvariantInfo, out iCountSubdivisions);
					stError = Strings.ErrInvalidFormat;
				}

				if (bValidInput)
				{
					bValidInput = 0 < iCountSubdivisions;
					stError = Strings.ErrTickMarkSubdivisionsNotPositive;
				}

				if (bValidInput)
				{
					bValidInput = iCountSubdivisions <= 10;
					stError = Strings.ErrTickMarkSubdivisionsTooMany;
				}
			}

			if (bValidInput)
			{
				stError = string.Empty;
			}

			_axisSettingsControlModelListener.ShowError(EditorPosition.TickMarkSubdivisions, stError);
			return bValidInput;
		}

		/// <summary>
		/// Returns the span the tick ratio is measured against: 0 for auto-scale, max minus min for
		/// FIXED, Range for VARIABLE, and 0 for any other mode.
		/// </summary>
		private double GetRange()
		{
			double dRange = 0.0f;
			switch (_axisSettingsWorkingCopy.Mode)
			{
				case EAxisScaleMode.AUTO_SCALE:
					dRange = 0;
					break;
				case EAxisScaleMode.FIXED:
					dRange = _axisSettingsWorkingCopy.MaxVal - _axisSettingsWorkingCopy.MinVal;
					break;
				case EAxisScaleMode.VARIABLE:
					dRange = _axisSettingsWorkingCopy.Range;
					break;
			}

			return dRange;
		}

		#endregion private members

		#region internal helper methods

		/// <summary>
		/// overwrite the content of target with that of source
		/// </summary>
		internal static void CopyTo(IAxisSettings source, IAxisSettings target)
		{
			// Font name, size and flags are written into the target's existing Font object. Tick
			// mark and named-style fields are copied only when both sides implement the interface,
			// and the named grid color and font are copied by reference.
			target.Color = source.Color;
			target.Description = source.Description;
			target.DrawDescription = source.DrawDescription;
			target.DrawGrid = source.DrawGrid;
			target.Font.Name = source.Font.Name;
			target.Font.Size = source.Font.Size;
			if (target.Font is IFontDesc2 && source.Font is IFontDesc2)
			{
				((IFontDesc2)target.Font).Flags = ((IFontDesc2)source.Font).Flags;
			}
			target.GridColor = source.GridColor;
			target.MaxVal = source.MaxVal;
			target.MinVal = source.MinVal;
			target.Mode = source.Mode;
			target.Range = source.Range;
			IAxisSettings2 axisSettings2 = source as IAxisSettings2;
			IAxisSettings2 axisSettings2Trg = target as IAxisSettings2;
			if (axisSettings2 != null && axisSettings2Trg != null)
			{
				axisSettings2Trg.TickMarkFixedSpacing = axisSettings2.TickMarkFixedSpacing;
				axisSettings2Trg.TickMarkFixedDistance = axisSettings2.TickMarkFixedDistance;
				axisSettings2Trg.TickMarkFixedSubdivisions = axisSettings2.TickMarkFixedSubdivisions;
			}
			IAxisSettings3 axisSettings3 = source as IAxisSettings3;
			IAxisSettings3 axisSettings3Trg = target as IAxisSettings3;
			if (axisSettings3 != null && axisSettings3Trg != null)
			{
				axisSettings3Trg.GridStyleColor = axisSettings3.GridStyleColor;
				axisSettings3Trg.StyleFont = axisSettings3.StyleFont;
			}
		}

		#endregion

	}
}
