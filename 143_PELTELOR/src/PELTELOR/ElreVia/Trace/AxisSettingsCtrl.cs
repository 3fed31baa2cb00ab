using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;
using System.Globalization;
using System.Drawing;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.Controls;

namespace PELTELOR.ElreVia.Trace
{
	public partial class AxisSettingsCtrl : System.Windows.Forms.UserControl
	{
		public AxisSettingsCtrl()
		{
			InitializeComponent();			
		}

		#region Public Members

		/// <summary>Show settings of one or more axes. Config changes will set all axes.</summary>
		/// <param name="acs"></param>
		/// <param name="bMicroSeconds">True if time values are shown as LTIME, false if they are shown as TIME.</param>
		public void Init(IEnumerable<IAxisSettings2> acs, bool bMicroSeconds)
		{
			// Init rejects a null or empty list because the other methods call First().
			if (acs == null)
				throw new ArgumentNullException("acs");
			if (!acs.Any())
				throw new ArgumentException("acs is empty");
			m_acs = acs;
			m_bMicroSeconds = bMicroSeconds;
			
			FillControl();
		}

		public bool IsTimeAxis
		{
			get { return m_bIsTimeAxis; }
			set { m_bIsTimeAxis = value; }
		}

		#endregion

		#region Data

		IEnumerable<IAxisSettings2> m_acs = null; // null before Init()

		/// <summary>
		/// Starts true so events raised while the designer builds the controls are ignored before
		/// Init has set m_acs.
		/// </summary>
		bool m_bInInit = true;

		bool m_bMicroSeconds = false;
		bool m_bIsTimeAxis = false;

		#endregion

		#region Fill Control

		/// <summary>Get the properties from the axis object and fill the controls in the page.</summary>
		private void FillControl()
		{
			// Stops the change handlers from writing the first axis's values back to all axes and
			// raising ConfigChanged while the boxes are filled.
			m_bInInit = true;
			// Only the first axis is shown. Any change is then written to every axis.
			IAxisSettings2 ac = m_acs.First();

			// IsTimeAxis must be set before Init. The controls hidden here are never made visible
			// again in this class.
			if (IsTimeAxis)
			{
				m_cbDesc.Visible = false;
				m_tbDesc.Visible = false;
			}
			else
			{
				m_rbFixedLength.Visible = false;
				// The Fixed radio button takes the place left by the hidden fixed-length button.
				m_rbFixed.Location = m_rbFixedLength.Location;
				m_tbLength.Visible = false;
				m_lbLength.Visible = false;
			}
			
			// Any mode other than Auto or FixedRange is shown as Fixed.
			if (ac.Mode == EAxisScaleMode.Auto)
				m_rbAuto.Checked = true;
			else if (ac.Mode == EAxisScaleMode.FixedRange)
				m_rbFixedLength.Checked = true;
			else
				m_rbFixed.Checked = true;

			m_tbMin.Text = ValueToStr(ac.MinVal);
			m_tbMax.Text = ValueToStr(ac.MaxVal);
			m_tbLength.Text = ValueToStr(ac.Range);
			m_cbDesc.Checked = ac.DrawDescription;
			m_tbDesc.Text = ac.Description;
			m_cbGrid.Checked = ac.DrawGrid;
			m_colorPickerGrid.Color = ac.GridColor;
			m_cbFixedSpacing.Checked = ac.TickMarkFixedSpacing;
			m_tbTickMarkDistance.Text = ValueToStr(ac.TickMarkFixedDistance);
			// Uses the invariant culture, matching the parse in CheckTickMarkSubdivisions.
			m_tbTickMarkSubdivisions.Text = ac.TickMarkFixedSubdivisions.ToString(NumberFormatInfo.InvariantInfo);
			
			UpdateControlStates();
			m_bInInit = false;
		}

		/// <summary>Enable or disable edit controls based on the enable/disable state of check controls</summary>
		private void UpdateControlStates()
		{
			// States follow the first axis's mode. The mode handlers set all axes before calling
			// this.
			IAxisSettings ac = m_acs.First();
			if (ac.Mode == EAxisScaleMode.Auto)
			{
				m_tbMin.Enabled = false;
				m_tbMax.Enabled = false;
				m_tbLength.Enabled = false;
			}
			else if (ac.Mode == EAxisScaleMode.FixedRange)
			{
				m_tbMin.Enabled = false;
				m_tbMax.Enabled = false;
				m_tbLength.Enabled = true;

				double dLengthTmp;
				CheckLength(out dLengthTmp); //update error state of length edit
			}
			else
			{
				m_tbMin.Enabled = true;
				m_tbMax.Enabled = true;
				m_tbLength.Enabled = false;

				double dMinTmp, dMaxTmp;
				CheckMinMax(true, out dMinTmp, out dMaxTmp);
			}
			
			// Tick spacing can't be fixed in Auto mode.
			m_cbFixedSpacing.Enabled = ac.Mode != EAxisScaleMode.Auto;
			m_tbTickMarkDistance.Enabled = ac.Mode != EAxisScaleMode.Auto && m_cbFixedSpacing.Checked;
			m_tbTickMarkSubdivisions.Enabled = ac.Mode != EAxisScaleMode.Auto && m_cbFixedSpacing.Checked;

			double dDistTmp;
			CheckTickMarkDistance(out dDistTmp); //update error state of tick mark distance edit (range may have changed)
		}

		#endregion

		#region GUI event handling

		public event EventHandler ConfigChanged;

		/// <summary>User changes first value to invalid string</summary>
		public event EventHandler ErrorSet;

		/// <summary>User corrects last value error</summary>
		public event EventHandler ErrorCleared;

		private List<Control> m_errorCtrls = new List<Control>(); // list keeps order of appearance

		private void m_rbAuto_CheckedChanged(object sender, System.EventArgs e)
		{
			// CheckedChanged also fires on the button being unchecked. The Checked test acts only
			// on the newly selected one.
			if (!m_bInInit && m_rbAuto.Checked)
			{
				foreach (IAxisSettings ac in m_acs)
					ac.Mode = EAxisScaleMode.Auto;
				UpdateControlStates();
				ValueChanged();
			}
		}

		private void m_rbFixedLength_CheckedChanged(object sender, System.EventArgs e)
		{
			if (!m_bInInit && m_rbFixedLength.Checked)
			{
				foreach (IAxisSettings ac in m_acs)
					ac.Mode = EAxisScaleMode.FixedRange;
				UpdateControlStates();
				ValueChanged();
			}
		}

		private void m_rbFixed_CheckedChanged(object sender, System.EventArgs e)
		{
			if (!m_bInInit && m_rbFixed.Checked)
			{
				foreach (IAxisSettings ac in m_acs)
					ac.Mode = EAxisScaleMode.Fixed;
				UpdateControlStates();
				ValueChanged();
			}
		}

		private void m_tbMin_TextChanged(object sender, System.EventArgs e)
		{
			double dMin, dMax;
			// Invalid input leaves the axes unchanged and raises no ConfigChanged. Only the error
			// mark shows.
			if (!m_bInInit && CheckMinMax(true, out dMin, out dMax))
			{
				foreach(IAxisSettings ac in m_acs)
				{
					ac.MinVal = dMin;
					ac.MaxVal = dMax;
				}

				double dDistTmp;
				// Runs after MinVal is written because the allowed tick distance depends on the
				// range.
				CheckTickMarkDistance(out dDistTmp); //update tick distance (range has changed)
				ValueChanged();
			}
		}

		private void m_tbMax_TextChanged(object sender, System.EventArgs e)
		{
			double dMin, dMax;
			if (!m_bInInit && CheckMinMax(false, out dMin, out dMax))
			{
				foreach (IAxisSettings ac in m_acs)
				{
					ac.MinVal = dMin;
					ac.MaxVal = dMax;
				}

				double dDistTmp;
				CheckTickMarkDistance(out dDistTmp); //update tick distance (range has changed)
				ValueChanged();
			}
		}

		private void m_tbLength_TextChanged(object sender, System.EventArgs e)
		{
			double dLength;
			if (!m_bInInit && CheckLength(out dLength))
			{
				foreach (IAxisSettings ac in m_acs)
					ac.Range = dLength;

				double dDistTmp;
				CheckTickMarkDistance(out dDistTmp); //update tick distance (range has changed)
				ValueChanged();
			}
		}

		private void m_cbGrid_CheckedChanged(object sender, System.EventArgs e)
		{
			if (!m_bInInit)
			{
				foreach (IAxisSettings ac in m_acs)
					ac.DrawGrid = m_cbGrid.Checked;
				ValueChanged();
			}
		}

		private void m_colorPickerGrid_SelectedColorChanged(object sender, System.EventArgs e)
		{
			if (!m_bInInit)
			{
				foreach (IAxisSettings ac in m_acs)
					ac.GridColor = m_colorPickerGrid.Color;
				ValueChanged();
			}
		}

		private void m_cbDesc_CheckedChanged(object sender, System.EventArgs e)
		{
			if (!m_bInInit)
			{
				foreach (IAxisSettings ac in m_acs)
					ac.DrawDescription = m_cbDesc.Checked;
				ValueChanged();
			}
		}

		private void m_tbDesc_TextChanged(object sender, System.EventArgs e)
		{
			if (!m_bInInit)
			{
				foreach (IAxisSettings ac in m_acs)
					ac.Description = m_tbDesc.Text;
				ValueChanged();
			}
		}

		private void m_btFont_Click(object sender, System.EventArgs e)
		{
			using (FontDialog dlg = new FontDialog())
			{
				IAxisSettings ac = m_acs.First();
				// Only font name and size are passed to the dialog and written back.
				Font dlgFont = new Font(ac.Font.Name, ac.Font.Size);
				dlg.Font = dlgFont;
				dlg.Color = ac.Color;
				if (dlg.ShowDialog(this) == DialogResult.OK)
				{
					foreach (IAxisSettings ac2 in m_acs)
					{
						ac2.Font.Name = dlg.Font.Name;
						ac2.Font.Size = dlg.Font.Size;
						ac2.Color = dlg.Color;
					}
					ValueChanged();
				}
				dlgFont.Dispose();
			}
		}

		private void m_cbFixedSpacing_CheckedChanged(object sender, System.EventArgs e)
		{
			if (!m_bInInit)
			{
				foreach (IAxisSettings2 ac in m_acs)
					ac.TickMarkFixedSpacing = m_cbFixedSpacing.Checked;
				UpdateControlStates();
				double dTmp;
				// Unchecking fixed spacing clears the tick error marks, since the checks pass when
				// spacing is not fixed.
				CheckTickMarkDistance(out dTmp); //update error state of tick mark distance edit
				int iTmp;
				CheckTickMarkSubdivisions(out iTmp); //update error state of tick mark subdivisions edit
				ValueChanged();
			}
		}

		private void m_tbTickMarkDistance_TextChanged(object sender, System.EventArgs e)
		{
			double dTickMarkDistance;
			if (!m_bInInit && CheckTickMarkDistance(out dTickMarkDistance))
			{
				foreach (IAxisSettings2 ac in m_acs)
					ac.TickMarkFixedDistance = dTickMarkDistance;
				ValueChanged();
			}
		}

		private void m_tbTickMarkSubdivisions_TextChanged(object sender, System.EventArgs e)
		{
			int i;
			if (!m_bInInit && CheckTickMarkSubdivisions(out i))
			{
				foreach (IAxisSettings2 ac in m_acs)
					ac.TickMarkFixedSubdivisions = i;
				ValueChanged();
			}
		}

		//check min and max controls, set or clear error mark - returns true if value and error state are OK
		private bool CheckMinMax(bool bMin, out double dMin, out double dMax)
		{
			dMin = 0;
			dMax = 0;
			// The min-not-less-than-max error goes on the box being edited. Format errors go on
			// whichever box fails to parse, and min is parsed first.
			Control c = bMin ? m_tbMin : m_tbMax;

			if (!ParseAxisVal(m_tbMin.Text, out dMin)) //check IEC format
			{
				SetError(m_tbMin, Strings.ErrInvalidFormat);
				return false;
			}
			if (!ParseAxisVal(m_tbMax.Text, out dMax)) //check IEC format
			{
				SetError(m_tbMax, Strings.ErrInvalidFormat);
				return false;
			}
			// Equal values are rejected too, e.g. min 10 and max 10.
			if (dMin >= dMax)
			{
				SetError(c, Strings.ErrMinNotLessThanMax);
				return false;
			}
			//no more errors
			ClearError(m_tbMin);
			ClearError(m_tbMax);
			return true;
		}

		//check length control, set or clear error mark - returns true if value and error state are OK
		private bool CheckLength(out double d)
		{
			if (!ParseAxisVal(m_tbLength.Text, out d)) //check IEC format
			{
				SetError(m_tbLength, Strings.ErrInvalidFormat);
				return false;
			}
			if (d <= 0)
			{
				SetError(m_tbLength, Strings.ErrLengthNotPositive);
				return false;
			}
			//no errors
			ClearError(m_tbLength);
			return true;
		}

		//check tick mark distance control, set or clear error mark - returns true if value and error state are OK
		private bool CheckTickMarkDistance(out double d)
		{
			// GetRange reads the first axis, not the edit boxes, so handlers must write min, max
			// or length to the axes before calling this check.
			double dRange = GetRange();
			d = 0;
			// When spacing is not fixed or the mode is Auto (the edit is disabled then), d stays 0
			// and the check passes.
			if (!m_cbFixedSpacing.Checked || m_acs.First().Mode == EAxisScaleMode.Auto)
			{
				ClearError(m_tbTickMarkDistance);
				return true;
			}
			if (!ParseAxisVal(m_tbTickMarkDistance.Text, out d)) //check IEC format
			{
				SetError(m_tbTickMarkDistance, Strings.ErrInvalidFormat);
				return false;
			}
			if (d <= 0)
			{
				SetError(m_tbTickMarkDistance, Strings.ErrTickMarkDistanceNotPositive);
				return false;
			}
			// The range must hold more than 1 and at most 20 tick distances. With range 100,
			// distance 5 gives 20 and passes, 4 gives 25 (too small) and 100 gives 1 (too large).
			if (dRange / d > 20)
			{
				SetError(m_tbTickMarkDistance, Strings.ErrTickMarkDistanceTooSmall);
				return false;
			}
			if (dRange / d <= 1)
			{
				SetError(m_tbTickMarkDistance, Strings.ErrTickMarkDistanceTooLarge);
				return false;
			}
			//no errors
			ClearError(m_tbTickMarkDistance);
			return true;
		}

		//check tick mark subdivisions control, set or clear error mark - returns true if value and error state are OK
		private bool CheckTickMarkSubdivisions(out int i)
		{
			i = 0;
			if (!m_cbFixedSpacing.Checked)
			{
				ClearError(m_tbTickMarkSubdivisions);
				return true;
			}
			if (!int.TryParse(m_tbTickMarkSubdivisions.Text, NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out i))
			{
				SetError(m_tbTickMarkSubdivisions, Strings.ErrInvalidFormat);
				return false;
			}
			// Subdivisions must be 1 to 10.
			if (i <= 0)
			{
				SetError(m_tbTickMarkSubdivisions, Strings.ErrTickMarkSubdivisionsNotPositive);
				return false;
			}
			if (i > 10)
			{
				SetError(m_tbTickMarkSubdivisions, Strings.ErrTickMarkSubdivisionsTooMany);
				return false;
			}
			//no errors
			ClearError(m_tbTickMarkSubdivisions);
			return true;
		}

		/// <summary>Get range of axis regardless of scale mode.</summary>
		/// <returns>Range in axis units</returns>
		private double GetRange()
		{
			IAxisSettings2 ac = m_acs.First();
			switch (ac.Mode)
			{
				case EAxisScaleMode.Auto:
					return 0;
				case EAxisScaleMode.Fixed:
					return ac.MaxVal - ac.MinVal;
				case EAxisScaleMode.FixedRange:
					return ac.Range;
				default:
					// Debug.Fail only stops debug builds. Otherwise 0 is returned.
					Debug.Fail("Internal error");
					return 0;
			}
		}

		/// <summary>Helper to work with ErrorProvider. Adds control to error list, shows error, and if error state becomes activated invokes event.</summary>
		/// <param name="c"></param>
		/// <param name="stErrorMsg"></param>
		private void SetError(Control c, string stErrorMsg)
		{
			m_errorProvider.SetError(c, stErrorMsg); // shows error
			// ErrorSet fires only when the error list goes from empty to non-empty. The Contains
			// test keeps each control in the list once, so a single Remove in ClearError takes it
			// out.
			bool bWasError = m_errorCtrls.Count != 0;
			if (!m_errorCtrls.Contains(c))
				m_errorCtrls.Add(c);
			if (!bWasError)
			{
				if (ErrorSet != null)
					ErrorSet(this, new EventArgs());
			}
		}

		/// <summary>Helper to work with ErrorProvider. Removes control from error list, clears error, and if error state becomes deactivated invokes event.</summary>
		/// <param name="c"></param>
		private void ClearError(Control c)
		{
			bool bWasError = m_errorCtrls.Count != 0;
			m_errorProvider.SetError(c, "");  // clears error
			m_errorCtrls.Remove(c);
			// ErrorCleared fires only when the last error goes away.
			if (bWasError && m_errorCtrls.Count == 0)
			{
				if (ErrorCleared != null)
					ErrorCleared(this, new EventArgs());
			}
		}

		private void ValueChanged()
		{
			if (ConfigChanged != null)
				ConfigChanged(this, new EventArgs());
		}

		#endregion

		#region Parsing and formatting

		public bool ParseAxisVal(string st, out double d)
		{
			if (IsTimeAxis)
			{
				double dTmp;
				bool bRet = PaH.ParseDuration(st, m_bMicroSeconds, out dTmp);
				// The parsed duration is in units a thousand times smaller than the axis value,
				// and ValueToStr multiplies by 1e3 to go back. For example, a parsed 2500 becomes
				// an axis value of 2.5. d is set even when parsing fails, but callers ignore it
				// then.
				d = dTmp / 1e3; //time axes are in µs
				return bRet;
			}
			else
				return PaH.ParseIECToDouble(st, out d);
		}

		private string ValueToStr(double d)
		{
			if (IsTimeAxis)
			{
				if (m_bMicroSeconds)
					return CnfH.LTimeToStr(d * 1e3, 1);
				else
					return CnfH.TimeToStr(d * 1e3, 1);
			}
			else
				return CnfH.ValueToStrFree(d, FPTraitsDouble.Inst);
		}

		#endregion
	}
}
