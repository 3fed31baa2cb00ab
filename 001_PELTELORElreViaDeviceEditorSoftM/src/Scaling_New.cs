/*
 * Two WinForms panels edit a drive's position-scaling parameters in the host parameter set of the
 * connector that the GetConnectorT delegate returns. ScalingSettings_Encoder exposes increments,
 * two encoder-turn counts, units and a direction flag, and derives the tech-units ratio from them.
 * ScalingSettings_ScalingInDrive exposes only a decimal-place count and writes the ratio 1/10^n.
 * In each panel, Initialize must run before ReadParams or any input event. ReadParams fills the
 * inputs, the change handler writes parameters back, and CheckIfInputsCorrect then shows
 * validation errors. The m_bUpdatingData flag stops text set by code from being written straight
 * back.
 */
using System;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.DeviceEditorSoftMotion
{
	public class ScalingSettings_Encoder : UserControl
	{
		/// <summary>
		/// Set by Initialize and null until then; ReadParams checks it, but the other methods call
		/// it directly.
		/// </summary>
		GetConnectorT m_getConnector;
		/// <summary>
		/// True while code is filling or writing fields, so that the TextChanged and CheckedChanged
		/// events raised meanwhile return from _ehDataChanged without writing.
		/// </summary>
		bool m_bUpdatingData;
		System.ComponentModel.IContainer components;
		CheckBox cbInvertDir;
		TextBox tbUnits;
		Label label2;
		TextBox tbEncoderTurns2;
		TextBox tbEncoderTurns1;
		TextBox tbInc;
		Label label1;
		ErrorProvider epUnits;
		ErrorProvider epEncoderTurns1;
		ErrorProvider epEncoderTurns2;
		ErrorProvider epInc;

		public ScalingSettings_Encoder()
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
			// A missing delegate or connector makes the whole method do nothing.
			IConnector con = (m_getConnector != null) ? m_getConnector(false) : null;
			if (!m_bUpdatingData && con != null)
			{
				m_bUpdatingData = true;
				ParamAccessor pa = new ParamAccessor(con.HostParameterSet);
				try
				{
					// Determine ratio from current parameters
					long lIncs = pa.GetLongDef(DeviceParameter.SCALINGINCS, 1);
					long lTurns1 = pa.GetLongDef(DeviceParameter.SCALINGENCODERTURNS1, 1);
					long lTurns2 = pa.GetLongDef(DeviceParameter.SCALINGENCODERTURNS2, 1);
					long lUnits = pa.GetLongDef(DeviceParameter.SCALINGUNITS, 1);
					bool bInvert = pa.GetBoolDef(DeviceParameter.INVERTDIRECTION, false);
					// Ratio = turns1·units / (incs·turns2); e.g. incs 4096, turns 1/1, units 360
					// gives 360/4096, or -360/4096 when the direction is inverted.
					long lRatioNum = lTurns1 * lUnits;
					long lRatioDenom = lIncs * lTurns2;
					if (bInvert)
					{
						lRatioNum *= -1;
					}
					long lNum, lDenom;
					DeviceParameter.MakeProperFraction(lRatioNum, lRatioDenom, out lNum, out lDenom);
					
					// If either stored ratio parameter is absent, no input is filled and the boxes
					// keep their current text.
					if (pa.Contains(DeviceParameter.RATIOTECHUNITSNUM) && pa.Contains(DeviceParameter.RATIOTECHUNITSDENOM))
					{
						long lRealRatioNum = pa.GetLong(DeviceParameter.RATIOTECHUNITSNUM);
						long lRealRatioDenom = pa.GetLong(DeviceParameter.RATIOTECHUNITSDENOM);
						// The stored ratio disagrees with the separate factors, so the inputs are
						// rebuilt from the ratio alone; e.g. a stored -5/1000 shows increments
						// 1000, turns 1 and 1, units 5, inverted checked.
						if (lRealRatioNum != lNum || lRealRatioDenom != lDenom)
						{
							// Set default values
							tbInc.Text = pa.GetText(DeviceParameter.RATIOTECHUNITSDENOM);
							tbEncoderTurns1.Text = "1";
							tbEncoderTurns2.Text = "1";
							tbUnits.Text = ParamAccessor.FromLong(Math.Abs(lRealRatioNum));
							cbInvertDir.Checked = (lRealRatioNum < 0);
						}
						else
						{
							tbInc.Text = pa.GetTextDef(DeviceParameter.SCALINGINCS, "1");
							tbEncoderTurns1.Text = pa.GetTextDef(DeviceParameter.SCALINGENCODERTURNS1, "1");
							tbEncoderTurns2.Text = pa.GetTextDef(DeviceParameter.SCALINGENCODERTURNS2, "1");
							tbUnits.Text = pa.GetTextDef(DeviceParameter.SCALINGUNITS, "1");
							cbInvertDir.Checked = pa.GetBoolDef(DeviceParameter.INVERTDIRECTION, false);
						}
					}
				}
				catch
				{
				}
				// Reached even after a swallowed exception, so the guard is always released.
				m_bUpdatingData = false;
				SetVisibility();
				CheckIfInputsCorrect();
			}
		}
		
		/// <summary>
		/// Hides each text box whose parameter is missing or not ReadWrite; the invert check box
		/// stays visible. An exception leaves the remaining boxes as they were.
		/// </summary>
		public void SetVisibility()
		{
			m_bUpdatingData = true;
			IConnector con = m_getConnector(false);
			try
			{
				tbInc.Visible = IsParamPresentAndWritable(con, DeviceParameter.SCALINGINCS);
				tbEncoderTurns1.Visible = IsParamPresentAndWritable(con, DeviceParameter.SCALINGENCODERTURNS1);
				tbEncoderTurns2.Visible = IsParamPresentAndWritable(con, DeviceParameter.SCALINGENCODERTURNS2);
				tbUnits.Visible = IsParamPresentAndWritable(con, DeviceParameter.SCALINGUNITS);
			}
			catch
			{
			}
			m_bUpdatingData = false;
		}

		static bool IsParamPresentAndWritable(IConnector con, long lParameterId)
		{
			IParameter par = con.HostParameterSet.GetParameter(lParameterId);
			return (par != null && par.GetAccessRight(false) == AccessRight.ReadWrite);
		}
		
		/// <summary>
		/// Runs on every keystroke or check change. The invert flag is written whenever it exists,
		/// while the four factors and the ratio are written only if all six parameters exist.
		/// </summary>
		private void _ehDataChanged(object sender, EventArgs e)
		{
			if (!m_bUpdatingData)
			{
				m_bUpdatingData = true;
				IConnector con = m_getConnector(true);
				if (con != null)
				{
					ParamAccessor pa = new ParamAccessor(con.HostParameterSet);
					try
					{
						if (pa.Contains(DeviceParameter.INVERTDIRECTION))
						{
							pa.SetBool(DeviceParameter.INVERTDIRECTION, cbInvertDir.Checked);
						}
						if (pa.Contains(DeviceParameter.SCALINGINCS)
							&& pa.Contains(DeviceParameter.SCALINGENCODERTURNS1) 
							&& pa.Contains(DeviceParameter.SCALINGENCODERTURNS2)
							&& pa.Contains(DeviceParameter.SCALINGUNITS)
							&& pa.Contains(DeviceParameter.RATIOTECHUNITSNUM)
							&& pa.Contains(DeviceParameter.RATIOTECHUNITSDENOM))
						{
							// The raw texts are stored before parsing, so text that ToLong rejects
							// is already written when the exception skips the ratio update.
							pa.SetText(DeviceParameter.SCALINGINCS, tbInc.Text);
							pa.SetText(DeviceParameter.SCALINGENCODERTURNS1, tbEncoderTurns1.Text);
							pa.SetText(DeviceParameter.SCALINGENCODERTURNS2, tbEncoderTurns2.Text);
							pa.SetText(DeviceParameter.SCALINGUNITS, tbUnits.Text);
							
							long lUnits = ParamAccessor.ToLong(tbUnits.Text);
							long lTurns1 = ParamAccessor.ToLong(tbEncoderTurns1.Text);
							long lIncs = ParamAccessor.ToLong(tbInc.Text);
							long lTurns2 = ParamAccessor.ToLong(tbEncoderTurns2.Text);
							long lRatioNum = lTurns1 * lUnits;
							long lRatioDenom = lIncs * lTurns2;
							if (cbInvertDir.Checked)
							{
								lRatioNum *= -1;
							}
							long lLong, lDenom;
							// Mirrors the calculation in ReadParams, so a later read finds the
							// stored ratio equal to the factors and shows them unchanged.
							DeviceParameter.MakeProperFraction(lRatioNum, lRatioDenom, out lLong, out lDenom);
							pa.SetLong(DeviceParameter.RATIOTECHUNITSNUM, lLong);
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
		
		/// <summary>
		/// Scale-factor and position-period results go to tbInc's provider, followed by a
		/// positivity check of each factor that exists; tbInc's provider gets three checks in that
		/// order.
		/// </summary>
		private void CheckIfInputsCorrect()
		{
			IConnector con = m_getConnector(false);
			if (con == null)
			{
				return;
			}
			ParamAccessor pa = new ParamAccessor(con.HostParameterSet);

			long lRatioNum, lRatioDenom;
			string strReason = ScalingSettings_Full.CheckScaleFactor(pa, Strings.InvalidRatio, out lRatioNum, out lRatioDenom);
			epInc.SetError(tbInc, strReason);
			ScalingSettings_Full.CheckPositionPeriod(pa, lRatioNum, lRatioDenom, epInc, tbInc);

			CheckPositiveIfPresent(pa, DeviceParameter.SCALINGINCS, epInc, tbInc);
			CheckPositiveIfPresent(pa, DeviceParameter.SCALINGENCODERTURNS1, epEncoderTurns1, tbEncoderTurns1);
			CheckPositiveIfPresent(pa, DeviceParameter.SCALINGENCODERTURNS2, epEncoderTurns2, tbEncoderTurns2);
			CheckPositiveIfPresent(pa, DeviceParameter.SCALINGUNITS, epUnits, tbUnits);
		}

		/// <summary>
		/// Parameters absent from the set are skipped, leaving that box's error untouched.
		/// </summary>
		static void CheckPositiveIfPresent(ParamAccessor parAcc, long lParameterId, ErrorProvider ep, Control c)
		{
			if (parAcc.Contains(lParameterId))
			{
				ScalingSettings_Full.CheckPositive(parAcc, lParameterId, ep, c);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the controls, applies localized layout from resources, and wires every input's
		/// change event to _ehDataChanged.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PELTELOR.ElreVia.DeviceEditorSoftMotion.ScalingSettings_Encoder));
			this.cbInvertDir = new System.Windows.Forms.CheckBox();
			this.tbUnits = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.tbEncoderTurns2 = new System.Windows.Forms.TextBox();
			this.tbEncoderTurns1 = new System.Windows.Forms.TextBox();
			this.tbInc = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.epUnits = new System.Windows.Forms.ErrorProvider(this.components);
			this.epEncoderTurns1 = new System.Windows.Forms.ErrorProvider(this.components);
			this.epEncoderTurns2 = new System.Windows.Forms.ErrorProvider(this.components);
			this.epInc = new System.Windows.Forms.ErrorProvider(this.components);
			((System.ComponentModel.ISupportInitialize)(this.epUnits)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.epEncoderTurns1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.epEncoderTurns2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.epInc)).BeginInit();
			this.SuspendLayout();

			resources.ApplyResources(this.cbInvertDir, "cbInvertDir");
			this.cbInvertDir.Name = "cbInvertDir";
			this.cbInvertDir.CheckedChanged += new System.EventHandler(this._ehDataChanged);
			resources.ApplyResources(this.tbUnits, "tbUnits");
			this.tbUnits.Name = "tbUnits";
			this.tbUnits.TextChanged += new System.EventHandler(this._ehDataChanged);
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			resources.ApplyResources(this.tbEncoderTurns2, "tbEncoderTurns2");
			this.tbEncoderTurns2.Name = "tbEncoderTurns2";
			this.tbEncoderTurns2.TextChanged += new System.EventHandler(this._ehDataChanged);
			resources.ApplyResources(this.tbEncoderTurns1, "tbEncoderTurns1");
			this.tbEncoderTurns1.Name = "tbEncoderTurns1";
			this.tbEncoderTurns1.TextChanged += new System.EventHandler(this._ehDataChanged);
			resources.ApplyResources(this.tbInc, "tbInc");
			this.tbInc.Name = "tbInc";
			this.tbInc.TextChanged += new System.EventHandler(this._ehDataChanged);
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			this.epUnits.ContainerControl = this;
			this.epEncoderTurns1.ContainerControl = this;
			this.epEncoderTurns2.ContainerControl = this;
			this.epInc.ContainerControl = this;

			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.cbInvertDir);
			this.Controls.Add(this.tbUnits);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.tbEncoderTurns2);
			this.Controls.Add(this.tbEncoderTurns1);
			this.Controls.Add(this.tbInc);
			this.Controls.Add(this.label1);
			this.Name = "ScalingSettings_Encoder";
			((System.ComponentModel.ISupportInitialize)(this.epUnits)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.epEncoderTurns1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.epEncoderTurns2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.epInc)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}

	public class ScalingSettings_ScalingInDrive : UserControl
	{
		GetConnectorT m_getConnector;
		bool m_bUpdatingData;
		System.ComponentModel.IContainer components;
		/// <summary>
		/// Number of decimal places n; valid values are 0 to 9.
		/// </summary>
		TextBox m_tbPlaces;
		Label m_lbPlaces;
		ErrorProvider m_epPlaces;

		public ScalingSettings_ScalingInDrive()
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
					// Determine ratio from current parameters
					long lIncs = pa.GetLongDef(DeviceParameter.SCALINGINCS, 1);
					long lMotorTurns1 = pa.GetLongDef(DeviceParameter.SCALINGMOTORTURNS1, 1);
					long lMotorTurns2 = pa.GetLongDef(DeviceParameter.SCALINGMOTORTURNS2, 1);
					long lOutputTurns1 = pa.GetLongDef(DeviceParameter.SCALINGGEAROUTPUT1, 1);
					long lOutputTurns2 = pa.GetLongDef(DeviceParameter.SCALINGGEAROUTPUT2, 1);
					long lUnits = pa.GetLongDef(DeviceParameter.SCALINGUNITS, 1);
					long lRatioNum = lMotorTurns1 * lOutputTurns1 * lUnits;
					long lRatioDenom = lIncs * lMotorTurns2* lOutputTurns2;
					bool bInvert = pa.GetBoolDef(DeviceParameter.INVERTDIRECTION, false);
					if (bInvert)
					{
						lRatioNum *= -1;
					}
					long lNum, lDenom;
					DeviceParameter.MakeProperFraction(lRatioNum, lRatioDenom, out lNum, out lDenom);
					
					long lRealRatioNum = pa.GetLongDef(DeviceParameter.RATIOTECHUNITSNUM, 1);
					long lRealRatioDenom = pa.GetLongDef(DeviceParameter.RATIOTECHUNITSDENOM, 1);
					// The count is shown only if the stored ratio matches the factors and is
					// 1/10^n, e.g. 1/1000 shows 3; any other ratio shows the default 4.
					if (lRealRatioNum != lNum || lRealRatioDenom != lDenom
						|| lNum != 1 || !IsPowerOfTen(lDenom))
					{
						m_tbPlaces.Text = "4";
					}
					else
					{
						m_tbPlaces.Text = ParamAccessor.FromLong(Log10(lDenom));
					}
				}
				catch
				{
					// An exception while reading also falls back to 4 places.
					m_tbPlaces.Text = "4";
				}
				m_bUpdatingData = false;
				CheckIfInputsCorrect();
			}
		}
		
		/// <summary>
		/// Floor of the base-10 logarithm, e.g. 500 gives 2; zero or negative input gives -1.
		/// </summary>
		private static long Log10(long l) 
		{ 
			if (l <= 0)
			{
				return -1;
			}
			else
			{
				return (long)Math.Floor(Math.Log10(l)); 
			}
		}
		
		/// <summary>
		/// Returns -1 outside 0 to 18, since 10^19 does not fit in a long.
		/// </summary>
		private static long Pow10(long l) 
		{ 
			if (l < 0 || l > 18)
			{
				return -1;
			}
			else
			{
				return (long)Math.Pow(10.0, l); 
			}
		}
		
		/// <summary>
		/// Rounds down to a power and compares: 100 gives 2, then 100, true; 250 gives 2, then 100,
		/// false. A -1 from Log10 turns into -1 from Pow10, which never equals l.
		/// </summary>
		private static bool IsPowerOfTen(long l) 
		{ 
			return (l >= 1 && Pow10(Log10(l)) == l);
		}
		
		/// <summary>
		/// Replaces every scaling factor with a neutral value, so the ratio depends only on the
		/// place count; e.g. 3 places writes increments 1000, all turns and units 1, no inversion,
		/// ratio 1/1000.
		/// </summary>
		private void _ehDataChanged(object sender, EventArgs e)
		{
			if (!m_bUpdatingData)
			{
				m_bUpdatingData = true;
				IConnector con = m_getConnector(true);
				if (con != null)
				{
					ParamAccessor pa = new ParamAccessor(con.HostParameterSet);
					try
					{
						long lNumPlaces = ParamAccessor.ToLong(m_tbPlaces.Text);
						// A count outside 0 to 9 writes nothing; CheckIfInputsCorrect then reports
						// it.
						if (lNumPlaces >= 0 && lNumPlaces < 10)
						{
							long lDenom = Pow10(lNumPlaces);
							
							SetLongIfPresent(pa, DeviceParameter.SCALINGINCS, lDenom);
							SetLongIfPresent(pa, DeviceParameter.SCALINGMOTORTURNS1, 1);
							SetLongIfPresent(pa, DeviceParameter.SCALINGMOTORTURNS2, 1);
							SetLongIfPresent(pa, DeviceParameter.SCALINGGEAROUTPUT1, 1);
							SetLongIfPresent(pa, DeviceParameter.SCALINGGEAROUTPUT2, 1);
							SetLongIfPresent(pa, DeviceParameter.SCALINGUNITS, 1);
							SetBoolIfPresent(pa, DeviceParameter.INVERTDIRECTION, false);
							SetLongIfPresent(pa, DeviceParameter.RATIOTECHUNITSNUM, 1);
							SetLongIfPresent(pa, DeviceParameter.RATIOTECHUNITSDENOM, lDenom);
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

		/// <summary>
		/// Only parameters the device has are written, so devices lacking some factors still accept
		/// the rest.
		/// </summary>
		static void SetLongIfPresent(ParamAccessor parAcc, long lParameterId, long lValue)
		{
			if (parAcc.Contains(lParameterId))
			{
				parAcc.SetLong(lParameterId, lValue);
			}
		}

		static void SetBoolIfPresent(ParamAccessor parAcc, long lParameterId, bool bValue)
		{
			if (parAcc.Contains(lParameterId))
			{
				parAcc.SetBool(lParameterId, bValue);
			}
		}

		/// <summary>
		/// All messages share one provider on m_tbPlaces, and each stage returns once an error is
		/// shown, so only the first failing check is displayed: place count, then scale factor,
		/// then position period, then the positivity of each factor.
		/// </summary>
		private void CheckIfInputsCorrect()
		{
			IConnector con = m_getConnector(false);
			if (con == null)
			{
				return;
			}
			ParamAccessor pa = new ParamAccessor(con.HostParameterSet);
			
			long lNumPlaces;
			try
			{
				lNumPlaces = ParamAccessor.ToLong(m_tbPlaces.Text);
				if (lNumPlaces >= 0 && lNumPlaces < 10)
				{
					m_epPlaces.SetError(m_tbPlaces, "");
				}
				else
				{
					m_epPlaces.SetError(m_tbPlaces, Strings.InvalidNumberOfPlaces);
				}
			}
			catch
			{
				m_epPlaces.SetError(m_tbPlaces, Strings.NoCorrectINT);
			}
			// ErrorProvider.GetError returns an empty string when no error is set.
			if (m_epPlaces.GetError(m_tbPlaces) != "")
			{
				return;
			}

			long lRatioNum, lRatioDenom;
			string strReason = ScalingSettings_Full.CheckScaleFactor(pa, Strings.InvalidNumberOfPlaces, out lRatioNum, out lRatioDenom);
			m_epPlaces.SetError(m_tbPlaces, strReason);
			if (m_epPlaces.GetError(m_tbPlaces) != "")
			{
				return;
			}
			
			ScalingSettings_Full.CheckPositionPeriod(pa, lRatioNum, lRatioDenom, m_epPlaces, m_tbPlaces);
			if (m_epPlaces.GetError(m_tbPlaces) != "")
			{
				return;
			}

			CheckPositiveIfPresent(pa, DeviceParameter.SCALINGINCS);
			CheckPositiveIfPresent(pa, DeviceParameter.SCALINGMOTORTURNS1);
			CheckPositiveIfPresent(pa, DeviceParameter.SCALINGMOTORTURNS2);
			CheckPositiveIfPresent(pa, DeviceParameter.SCALINGGEAROUTPUT1);
			CheckPositiveIfPresent(pa, DeviceParameter.SCALINGGEAROUTPUT2);
			CheckPositiveIfPresent(pa, DeviceParameter.SCALINGUNITS);
		}

		/// <summary>
		/// Skips the check once an earlier one has set an error, so that message is not replaced.
		/// </summary>
		void CheckPositiveIfPresent(ParamAccessor parAcc, long lParameterId)
		{
			if (m_epPlaces.GetError(m_tbPlaces) == "" && parAcc.Contains(lParameterId))
			{
				ScalingSettings_Full.CheckPositive(parAcc, lParameterId, m_epPlaces, m_tbPlaces);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the label, text box and error provider from resources and wires the text box's
		/// change event to _ehDataChanged.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PELTELOR.ElreVia.DeviceEditorSoftMotion.ScalingSettings_ScalingInDrive));
			this.m_lbPlaces = new System.Windows.Forms.Label();
			this.m_tbPlaces = new System.Windows.Forms.TextBox();
			this.m_epPlaces = new System.Windows.Forms.ErrorProvider(this.components);
			((System.ComponentModel.ISupportInitialize)(this.m_epPlaces)).BeginInit();
			this.SuspendLayout();

			resources.ApplyResources(this.m_lbPlaces, "m_lbPlaces");
			this.m_lbPlaces.Name = "m_lbPlaces";
			resources.ApplyResources(this.m_tbPlaces, "m_tbPlaces");
			this.m_tbPlaces.Name = "m_tbPlaces";
			this.m_tbPlaces.TextChanged += new System.EventHandler(this._ehDataChanged);
			this.m_epPlaces.ContainerControl = this;

			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.m_tbPlaces);
			this.Controls.Add(this.m_lbPlaces);
			this.Name = "ScalingSettings_ScalingInDrive";
			((System.ComponentModel.ISupportInitialize)(this.m_epPlaces)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
