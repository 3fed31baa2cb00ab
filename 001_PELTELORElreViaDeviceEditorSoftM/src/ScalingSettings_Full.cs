/*
 * Shows a drive's scaling as six integer fields and an invert check box, and keeps them in step
 * with the connector's host parameters. ReadParams fills the fields from the parameters, and each
 * edit runs _ehDataChanged, which writes the fields back and recomputes the ratio. Both share
 * m_bUpdatingData, so the text changes ReadParams makes do not write anything back. Each pass ends
 * in CheckIfInputsCorrect, which sets the error marks from the stored parameters rather than from
 * the field texts. Initialize must give the connector getter before either path does any work.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorSoftMotion
{
	/// <summary>
	/// Scaling of a drive: increments per motor turns, the gear from motor to output turns and the
	/// units per output turn. The ratio in units per increment is
	/// motorTurns1*gearOutput1*units / (incs*motorTurns2*gearOutput2), negative when the direction
	/// is inverted, and is written reduced into RATIOTECHUNITSNUM/RATIOTECHUNITSDENOM.
	/// </summary>
	public class ScalingSettings_Full : UserControl
	{
		/// <summary>
		/// Called with false when only reading and with true before writing, as ReadParams and
		/// _ehDataChanged do; it stays null until Initialize.
		/// </summary>
		GetConnectorT m_getConnector;
		/// <summary>
		/// True while values move between fields and parameters. Setting a Text or Checked here
		/// raises TextChanged or CheckedChanged, and this flag makes that handler return at once.
		/// </summary>
		bool m_bUpdatingData;
		System.ComponentModel.IContainer components;
		TextBox tbInc;
		TextBox tbMotorTurns1;
		TextBox tbMotorTurns2;
		TextBox tbGearOutput1;
		TextBox tbGearOutput2;
		TextBox tbUnits;
		CheckBox cbInvertDir;
		ErrorProvider epInc;
		ErrorProvider epMotorTurns1;
		ErrorProvider epMotorTurns2;
		ErrorProvider epGearOutput1;
		ErrorProvider epGearOutput2;
		ErrorProvider epUnits;

		public ScalingSettings_Full()
		{
			m_getConnector = null;
			m_bUpdatingData = false;
			InitializeComponent();
		}

		public void Initialize(GetConnectorT getConnector)
		{
			m_getConnector = getConnector;
		}

		public void ReadParams()
		{
			IConnector con = (m_getConnector != null) ? m_getConnector(false) : null;
			if (!m_bUpdatingData && con != null)
			{
				m_bUpdatingData = true;
				ParamAccessor pa = new ParamAccessor(con.HostParameterSet);
				try
				{
					long lNum, lDenom;
					// A missing single parameter counts as 1, so a set without any scaling
					// parameters yields the ratio 1/1.
					ReduceRatio(pa.GetLongDef(DeviceParameter.SCALINGINCS, 1), pa.GetLongDef(DeviceParameter.SCALINGMOTORTURNS1, 1),
						pa.GetLongDef(DeviceParameter.SCALINGMOTORTURNS2, 1), pa.GetLongDef(DeviceParameter.SCALINGGEAROUTPUT1, 1),
						pa.GetLongDef(DeviceParameter.SCALINGGEAROUTPUT2, 1), pa.GetLongDef(DeviceParameter.SCALINGUNITS, 1),
						pa.GetBoolDef(DeviceParameter.INVERTDIRECTION, false), out lNum, out lDenom);

					// Where the stored ratio is missing, it defaults to the computed one, so the
					// branch below is only taken for a ratio that really differs.
					long lRealRatioNum = pa.GetLongDef(DeviceParameter.RATIOTECHUNITSNUM, lNum);
					long lRealRatioDenom = pa.GetLongDef(DeviceParameter.RATIOTECHUNITSDENOM, lDenom);
					// A stored ratio that the single parameters don't give is shown as units per
					// increments with 1:1 turns, so writing the fields back keeps it.
					if (lRealRatioNum != lNum || lRealRatioDenom != lDenom)
					{
						// For example, a stored ratio of -3/7 gives Increments 7, units 3 and the
						// direction inverted. ReduceRatio then gives 1*1*3/(7*1*1) negated, which
						// is -3/7 again.
						tbInc.Text = ParamAccessor.FromLong(lRealRatioDenom);
						tbMotorTurns1.Text = "1";
						tbMotorTurns2.Text = "1";
						tbGearOutput1.Text = "1";
						tbGearOutput2.Text = "1";
						tbUnits.Text = ParamAccessor.FromLong(Math.Abs(lRealRatioNum));
						cbInvertDir.Checked = (lRealRatioNum < 0);
					}
					else
					{
						tbInc.Text = pa.GetTextDef(DeviceParameter.SCALINGINCS, "1");
						tbMotorTurns1.Text = pa.GetTextDef(DeviceParameter.SCALINGMOTORTURNS1, "1");
						tbMotorTurns2.Text = pa.GetTextDef(DeviceParameter.SCALINGMOTORTURNS2, "1");
						tbGearOutput1.Text = pa.GetTextDef(DeviceParameter.SCALINGGEAROUTPUT1, "1");
						tbGearOutput2.Text = pa.GetTextDef(DeviceParameter.SCALINGGEAROUTPUT2, "1");
						tbUnits.Text = pa.GetTextDef(DeviceParameter.SCALINGUNITS, "1");
						cbInvertDir.Checked = pa.GetBoolDef(DeviceParameter.INVERTDIRECTION, false);
					}
				}
				catch
				{
				}
				// The flag is reset before the check, so the check's error marks never count as an
				// update in progress.
				m_bUpdatingData = false;
				CheckIfInputsCorrect();
			}
		}

		/// <summary>
		/// Units per increment as a fraction. For example, 4096 increments per 1 motor turn, a 1:10
		/// gear and 360 units give 1*1*360 over 4096*1*10, so 360/40960 before
		/// DeviceParameter.MakeProperFraction.
		/// </summary>
		static void ReduceRatio(long lIncs, long lMotorTurns1, long lMotorTurns2, long lGearOutput1, long lGearOutput2, long lUnits, bool bInvert, out long lNum, out long lDenom)
		{
			long lRatioNum = lMotorTurns1 * lGearOutput1 * lUnits;
			long lRatioDenom = lIncs * lMotorTurns2 * lGearOutput2;
			if (bInvert)
				lRatioNum *= -1;
			DeviceParameter.MakeProperFraction(lRatioNum, lRatioDenom, out lNum, out lDenom);
		}

		private void _ehDataChanged(object sender, EventArgs e)
		{
			if (!m_bUpdatingData)
			{
				m_bUpdatingData = true;
				// The field texts are written as they stand, without checking that they are
				// integers.
				IConnector con = m_getConnector(true);
				if (con != null)
				{
					ParamAccessor pa = new ParamAccessor(con.HostParameterSet);
					try
					{
						// The check box is written first, so it is stored even when a text further
						// down fails to parse.
						if (pa.Contains(DeviceParameter.INVERTDIRECTION))
							pa.SetBool(DeviceParameter.INVERTDIRECTION, cbInvertDir.Checked);
						SetTextIfPresent(pa, DeviceParameter.SCALINGINCS, tbInc.Text);
						SetTextIfPresent(pa, DeviceParameter.SCALINGMOTORTURNS1, tbMotorTurns1.Text);
						SetTextIfPresent(pa, DeviceParameter.SCALINGMOTORTURNS2, tbMotorTurns2.Text);
						SetTextIfPresent(pa, DeviceParameter.SCALINGGEAROUTPUT1, tbGearOutput1.Text);
						SetTextIfPresent(pa, DeviceParameter.SCALINGGEAROUTPUT2, tbGearOutput2.Text);
						SetTextIfPresent(pa, DeviceParameter.SCALINGUNITS, tbUnits.Text);
						// The ratio follows only when both of its parameters exist and every field
						// is a number.
						if (pa.Contains(DeviceParameter.RATIOTECHUNITSNUM) && pa.Contains(DeviceParameter.RATIOTECHUNITSDENOM))
						{
							long lNum, lDenom;
							// A text that is no IEC integer literal makes ToLong throw, and the
							// catch below ends the handler. The single parameters written above
							// stay changed, while RATIOTECHUNITSNUM and RATIOTECHUNITSDENOM keep
							// their last values.
							ReduceRatio(ParamAccessor.ToLong(tbInc.Text), ParamAccessor.ToLong(tbMotorTurns1.Text), ParamAccessor.ToLong(tbMotorTurns2.Text),
								ParamAccessor.ToLong(tbGearOutput1.Text), ParamAccessor.ToLong(tbGearOutput2.Text), ParamAccessor.ToLong(tbUnits.Text),
								cbInvertDir.Checked, out lNum, out lDenom);
							pa.SetLong(DeviceParameter.RATIOTECHUNITSNUM, lNum);
							pa.SetLong(DeviceParameter.RATIOTECHUNITSDENOM, lDenom);
						}
					}
					catch
					{
					}
				}
				m_bUpdatingData = false;
				CheckIfInputsCorrect();
			}
		}

		static void SetTextIfPresent(ParamAccessor parAcc, long lParameterId, string stValue)
		{
			if (parAcc.Contains(lParameterId))
				parAcc.SetText(lParameterId, stValue);
		}

		/// <summary>
		/// The order sets the priority of the messages on tbInc. SetError first replaces the mark
		/// with the ratio's message or "". The period check and then the positive check add a
		/// message only while tbInc has none.
		/// </summary>
		private void CheckIfInputsCorrect()
		{
			IConnector con = m_getConnector(false);
			if (con == null)
				return;
			ParamAccessor pa = new ParamAccessor(con.HostParameterSet);

			long lRatioNum, lRatioDenom;
			// If the ratio cannot be read, both outs are 0, and CheckPositionPeriod returns at
			// once because the numerator is 0.
			epInc.SetError(tbInc, CheckScaleFactor(pa, Strings.InvalidRatio, out lRatioNum, out lRatioDenom));
			CheckPositionPeriod(pa, lRatioNum, lRatioDenom, epInc, tbInc);

			CheckPositiveIfPresent(pa, DeviceParameter.SCALINGINCS, epInc, tbInc);
			CheckPositiveIfPresent(pa, DeviceParameter.SCALINGMOTORTURNS1, epMotorTurns1, tbMotorTurns1);
			CheckPositiveIfPresent(pa, DeviceParameter.SCALINGMOTORTURNS2, epMotorTurns2, tbMotorTurns2);
			CheckPositiveIfPresent(pa, DeviceParameter.SCALINGGEAROUTPUT1, epGearOutput1, tbGearOutput1);
			CheckPositiveIfPresent(pa, DeviceParameter.SCALINGGEAROUTPUT2, epGearOutput2, tbGearOutput2);
			CheckPositiveIfPresent(pa, DeviceParameter.SCALINGUNITS, epUnits, tbUnits);
		}

		static void CheckPositiveIfPresent(ParamAccessor parAcc, long lParameterId, ErrorProvider ep, Control c)
		{
			if (parAcc.Contains(lParameterId))
				CheckPositive(parAcc, lParameterId, ep, c);
		}

		/// <summary>
		/// The stored ratio RATIOTECHUNITSNUM/RATIOTECHUNITSDENOM (1 where a parameter is missing).
		/// The drive keeps the numerator as DINT and the denominator as DWORD: a numerator of 0 or
		/// beyond DINT, or a denominator not in 1..16#FFFFFFFF, gives strInvalid; else "".
		/// </summary>
		public static string CheckScaleFactor(ParamAccessor pa, string strInvalid, out long lRatioNum, out long lRatioDenom)
		{
			// GetLongDef throws where a ratio parameter exists but its text is no integer, so that
			// case gives strInvalid too.
			try
			{
				lRatioNum = pa.GetLongDef(DeviceParameter.RATIOTECHUNITSNUM, 1);
				lRatioDenom = pa.GetLongDef(DeviceParameter.RATIOTECHUNITSDENOM, 1);
			}
			catch
			{
				lRatioNum = 0;
				lRatioDenom = 0;
				return strInvalid;
			}
			// For example, 3/7 passes, while 0/7, 3/0 and a numerator of 16#80000000 give
			// strInvalid. Two missing parameters read as 1/1 and pass.
			if (lRatioNum == 0 || lRatioNum < int.MinValue || lRatioNum > int.MaxValue
				|| lRatioDenom < 1 || lRatioDenom > uint.MaxValue)
				return strInvalid;
			return "";
		}

		/// <summary>
		/// As the other overload, with the ratio read from the connector; an invalid ratio gives
		/// InvalidPeriodRatio.
		/// </summary>
		public static void CheckPositionPeriod(IConnector con, ErrorProvider ep, Control c)
		{
			if (con == null)
				return;
			ParamAccessor pa = new ParamAccessor(con.HostParameterSet);
			long lRatioNum, lRatioDenom;
			string strReason = CheckScaleFactor(pa, Strings.InvalidPeriodRatio, out lRatioNum, out lRatioDenom);
			if (strReason != "")
			{
				// An earlier message on the control stays in place of the ratio message.
				if (ep.GetError(c) == "")
					ep.SetError(c, strReason);
				return;
			}
			CheckPositionPeriod(pa, lRatioNum, lRatioDenom, ep, c);
		}

		/// <summary>
		/// For a rotary axis (MOVEMENTTYPE 0) the position period in units times the ratio's
		/// denominator must be whole, and where the drive does the modulo (MODULODONEBYDRIVE) the
		/// period in increments, period*denominator/numerator, too. Sets the error only where the
		/// control has none yet, so an earlier message stays.
		/// </summary>
		public static void CheckPositionPeriod(ParamAccessor pa, long lRatioNum, long lRatioDenom, ErrorProvider ep, Control c)
		{
			if (ep.GetError(c) != "" || lRatioNum == 0 || !pa.Contains(DeviceParameter.POSITIONPERIOD))
				return;
			try
			{
				// A missing MOVEMENTTYPE counts as 1, so without it nothing is checked.
				if (pa.GetLongDef(DeviceParameter.MOVEMENTTYPE, 1) != 0)
					return;
				double dPeriod = double.Parse(pa.GetText(DeviceParameter.POSITIONPERIOD), NumberStyles.Float, CultureInfo.InvariantCulture);
				double dTimesDenom = dPeriod * lRatioDenom;
				// The tolerance is relative, 1e-6 of the product but at least 1e-6, so that the
				// rounding of a REAL period does not flag a whole product.
				if (Math.Abs(dTimesDenom - Math.Round(dTimesDenom)) > 1e-6 * Math.Max(1.0, Math.Abs(dTimesDenom)))
				{
					ep.SetError(c, Strings.PeriodTimesdwRatioTechUnitsDenomNotIntegral);
					return;
				}
				// For example, 2520 % 3 is 0 and passes, while 2520 % 11 is 1 and sets the
				// message. A negative numerator changes only the sign of the remainder, so the
				// test for 0 still holds.
				if (pa.GetBoolDef(DeviceParameter.MODULODONEBYDRIVE, false) && ((long)Math.Round(dTimesDenom)) % lRatioNum != 0)
					ep.SetError(c, Strings.PeriodNotIntegralModuleByDrive);
			}
			catch
			{
			}
		}

		/// <summary>
		/// A value that is no integer or not above 0 gives ValueMustBePositive. A right value
		/// clears only that message, not another one on the same control.
		/// </summary>
		public static void CheckPositive(ParamAccessor pa, long lParameterId, ErrorProvider ep, Control c)
		{
			bool bPositive;
			try
			{
				// GetLong throws for a missing parameter and for a text that is no integer; both
				// count as not positive.
				bPositive = pa.GetLong(lParameterId) > 0;
			}
			catch
			{
				bPositive = false;
			}
			if (!bPositive)
			{
				if (ep.GetError(c) == "")
					ep.SetError(c, Strings.ValueMustBePositive);
			}
			else if (ep.GetError(c) == Strings.ValueMustBePositive)
				ep.SetError(c, "");
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				// The error providers are created in this container by NewErrorProvider, so
				// disposing it disposes them too.
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private TextBox AddField(string stName, string stLabel, int iRow, int iColumn)
		{
			Label label = new Label();
			label.Text = stLabel;
			label.AutoSize = true;
			// Columns lie 200 px apart and rows 28 px apart; the label sits 3 px lower so that its
			// text lines up with the text box.
			label.Location = new Point(8 + iColumn * 200, 8 + iRow * 28 + 3);
			TextBox tb = new TextBox();
			tb.Name = stName;
			tb.Location = new Point(110 + iColumn * 200, 8 + iRow * 28);
			tb.Size = new Size(70, 20);
			tb.TextChanged += new EventHandler(this._ehDataChanged);
			this.Controls.Add(label);
			this.Controls.Add(tb);
			return tb;
		}

		private ErrorProvider NewErrorProvider()
		{
			ErrorProvider ep = new ErrorProvider(this.components);
			ep.ContainerControl = this;
			return ep;
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.SuspendLayout();
			this.tbInc = AddField("tbInc", "Increments", 0, 0);
			this.tbMotorTurns1 = AddField("tbMotorTurns1", "<=> motor turns", 0, 1);
			this.tbMotorTurns2 = AddField("tbMotorTurns2", "Motor turns", 1, 0);
			this.tbGearOutput1 = AddField("tbGearOutput1", "<=> gear output", 1, 1);
			this.tbGearOutput2 = AddField("tbGearOutput2", "Gear output turns", 2, 0);
			this.tbUnits = AddField("tbUnits", "<=> units", 2, 1);
			this.cbInvertDir = new CheckBox();
			this.cbInvertDir.Name = "cbInvertDir";
			this.cbInvertDir.Text = "Invert direction";
			this.cbInvertDir.AutoSize = true;
			this.cbInvertDir.Location = new Point(8, 8 + 3 * 28);
			this.cbInvertDir.CheckedChanged += new EventHandler(this._ehDataChanged);
			this.Controls.Add(this.cbInvertDir);
			this.epInc = NewErrorProvider();
			this.epMotorTurns1 = NewErrorProvider();
			this.epMotorTurns2 = NewErrorProvider();
			this.epGearOutput1 = NewErrorProvider();
			this.epGearOutput2 = NewErrorProvider();
			this.epUnits = NewErrorProvider();
			this.Name = "ScalingSettings_Full";
			this.Size = new Size(420, 8 + 4 * 28 + 8);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
