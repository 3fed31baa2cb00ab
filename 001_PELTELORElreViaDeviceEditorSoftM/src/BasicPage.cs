/*
 * Shows and edits a set of motion-axis parameters kept in the host parameter set of the device
 * connector. ReadParams copies parameter values into the controls while _bUpdatingData is set, so
 * the change events raised by those assignments do not write anything back. _ehDataChanged works
 * the other way: any user edit writes the control contents into the parameters. Both then run
 * CheckIfInputsCorrect to set error markers and HidePassiveElements to show the linear or rotary
 * settings. The embedded online control receives the period, the limits and the drive kind after
 * each read and after login, and its watches are paused while the page is hidden.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.LanguageModel;


namespace PELTELOR.ElreVia.DeviceEditorSoftMotion
{
	/// <summary>
	/// Every read and write on this page goes through the device context passed to the constructor.
	/// </summary>
	[AssociatedOnlineHelpTopic("core_SoftMotion.chm::/device_softmotion_configuration.htm")]
	internal class BasicPage : UserControl, ISMEditorPage
	{
		#region constructor and destructor

		/// <summary>
		/// The four lag-mode entries are added in this order so that their indices 0 to 3 equal the
		/// integer stored in ECHECKPOSITIONLAG, which ReadParams uses as SelectedIndex and
		/// _ehDataChanged writes back.
		/// </summary>
		public BasicPage(ISMDeviceContext smc)
		{
			InitializeComponent();

			m_smc = smc;

			// fill items
			cbPositionLagModes.Items.AddRange( new object[]{Strings.LagMode_None, 
														    Strings.LagMode_Disable, 
														    Strings.LagMode_Halt,
														    Strings.LagMode_Enable});
			// On login the online control receives the current text of the period and limit boxes
			// and the radio-button state, the same values ReadParams pushes at its end.
			oc.AfterLogin += delegate(object o, EventArgs e)
			{
				oc.RotaryPeriod = tbPositionPeriod.Text;
				oc.LinearStartPos = tbSWLimitNeg.Text;
				oc.LinearEndPos = tbSWLimitPos.Text;
				oc.ShowLinearDrive = rbLinear.Checked;
				oc.ShowRotaryDrive = rbRotary.Checked;
			};
			oc.Initialize(m_smc);

			// The page starts out visible, so the online control's watches are resumed straight
			// away.
			m_bIsHidden = false;
			UpdateWatchState(m_bIsHidden);
		}

		/// <summary>
		/// Ensures each of the thirteen listed parameters exists, adding any missing one under its
		/// numeric id as name with the access rights shown. Returns false as soon as an add returns
		/// null, and parameters added before that point stay in place. ECHECKPOSITIONLAG,
		/// MAXPOSITIONLAG and MAXDISTANCE are not in the list, and ReadParams checks those for null
		/// before using them.
		/// </summary>
		public bool AllNeededParamsPresent()
		{
			IConnector conn = m_smc.GetConnector(false);
			uint[] uiEParams = { DeviceParameter.DRIVEID,
								 DeviceParameter.VIRTUAL,
								 DeviceParameter.MOVEMENTTYPE,
								 DeviceParameter.POSITIONPERIOD,
								 DeviceParameter.SWLIMITENABLE,
							   	 DeviceParameter.SWLIMITPOSITIVE,
								 DeviceParameter.SWLIMITNEGATIVE,
								 DeviceParameter.RAMPTYPE,
							     DeviceParameter.RAMPJERK,
								 DeviceParameter.SWMAXVELOCITY,
								 DeviceParameter.SWMAXACCELERATION,
								 DeviceParameter.SWMAXDECELERATION,
								 DeviceParameter.SWLIMITDECELERATION
							   };

			// Must stay aligned with uiEParams: entry i is the type class used when parameter i is
			// created.
			string[] arTypeClasses = { "std:WORD",
									   "std:BOOL",
									   "std:INT",
									   "std:LREAL",
									   "std:BOOL",
									   "std:LREAL",
									   "std:LREAL",
									   "std:INT",
									   "std:LREAL",
									   "std:LREAL",
									   "std:LREAL",
									   "std:LREAL",
									   "std:LREAL"
									 };
			for (int i = 0; i < uiEParams.Length; i++)
			{
				if (conn.HostParameterSet.GetParameter(uiEParams[i]) == null)
				{
					if (conn.HostParameterSet.AddParameter(uiEParams[i],
																uiEParams[i].ToString(),
																AccessRight.Read,
                                                                AccessRight.ReadWrite,
																ChannelType.None,
																arTypeClasses[i]) == null)
						return false;
				}
			}
			return true;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Implementation of IEditorPage

		public void BeforeLogin()
		{
		}

		public void AfterLogin()
		{
		}

		public void BeforeLogout()
		{
		}

		/// <summary>
		/// Does nothing while another read or write is in progress, or when the context has no
		/// connector editor frame.
		/// </summary>
		public void ReadParams()
		{
			if (!_bUpdatingData && m_smc.GetConnectorEditorFrame() != null)
			{
				// Setting the flag first makes _ehDataChanged return at once for the events these
				// assignments raise, so half-loaded values are never written back.
				_bUpdatingData = true;

				// show data
				IConnector conn = m_smc.GetConnector(false);
				IConverterFromIEC convFromIec = SystemInstances.LanguageModelMgr.GetConverterFromIEC();

				object value;
				TypeClass typeClass;
				long lRotLinIdx;

				// A missing parameter or an unparsable value throws, and the catch ends this block
				// silently. Controls after the failing line keep their previous contents.
				try
				{
					// Px_DriveID
					tbID.Text = conn.HostParameterSet.GetParameter(DeviceParameter.DRIVEID).Value;

					// Px_MovementType
					convFromIec.GetInteger(conn.HostParameterSet.GetParameter(DeviceParameter.MOVEMENTTYPE).Value, out value, out typeClass);
					// 0 checks rotary and 1 checks linear; any other value leaves both radio
					// buttons unchecked.
					lRotLinIdx = long.Parse(value.ToString());
					rbRotary.Checked = (lRotLinIdx == 0);
					rbLinear.Checked = (lRotLinIdx == 1);

					// Px_SWLimitEnable
					cbSWLimitsActive.Checked = conn.HostParameterSet.GetParameter(DeviceParameter.SWLIMITENABLE).Value.ToUpper().Equals("TRUE");
					tbSWLimitNeg.Text = conn.HostParameterSet.GetParameter(DeviceParameter.SWLIMITNEGATIVE).Value;
					tbSWLimitPos.Text = conn.HostParameterSet.GetParameter(DeviceParameter.SWLIMITPOSITIVE).Value;

					// Px_PositionPeriod
					tbPositionPeriod.Text = conn.HostParameterSet.GetParameter(DeviceParameter.POSITIONPERIOD).Value;
				
					// Px_RampType
					convFromIec.GetInteger(conn.HostParameterSet.GetParameter(DeviceParameter.RAMPTYPE).Value, out value, out typeClass);
					lRotLinIdx = long.Parse(value.ToString());
					// Ramp type values 0 to 3 map to the four ramp buttons in order; for example,
					// 2 checks rbVelQuadratic only.
					rbVelTrapez.Checked = (lRotLinIdx == 0);
					rbVelSin2.Checked = (lRotLinIdx == 1);
					rbVelQuadratic.Checked = (lRotLinIdx == 2);
					rbVelQuadraticSmooth.Checked = (lRotLinIdx == 3);

					// Px_Virtual
					cbVirtual.Checked = conn.HostParameterSet.GetParameter(DeviceParameter.VIRTUAL).Value.ToUpper().Equals("TRUE");
					// The virtual box can only be changed when the parameter grants read/write
					// access.
					cbVirtual.Enabled = conn.HostParameterSet.GetParameter(DeviceParameter.VIRTUAL).GetAccessRight(false) == AccessRight.ReadWrite;
					
					// Px_MaxVelocitySW
					tbSWMaxVelocity.Text = conn.HostParameterSet.GetParameter(DeviceParameter.SWMAXVELOCITY).Value;

					// Px_MaxAccelerationSW
					tbSWMaxAcceleration.Text = conn.HostParameterSet.GetParameter(DeviceParameter.SWMAXACCELERATION).Value;

					// Px_MaxDecelerationSW
					tbSWMaxDeceleration.Text = conn.HostParameterSet.GetParameter(DeviceParameter.SWMAXDECELERATION).Value;					
				}
				catch
				{
				}

				// position lag check
				try
				{
					// Px_ECheckPositionLag
					convFromIec.GetInteger(conn.HostParameterSet.GetParameter(DeviceParameter.ECHECKPOSITIONLAG).Value, out value, out typeClass);
					// The stored integer is used directly as the combo index. An out-of-range
					// value throws and is caught below, which also skips loading the max lag.
					cbPositionLagModes.SelectedIndex = int.Parse(value.ToString());
					// Px_MaxPositionLag
					tbMaxPosLag.Text = conn.HostParameterSet.GetParameter(DeviceParameter.MAXPOSITIONLAG).Value;
				}
				catch
				{
				}

				// ramp down
				bool bRampDownEnable = conn.HostParameterSet.GetParameter(DeviceParameter.SWLIMITDECELERATION) != null;
				// Whether each optional parameter exists decides whether its box and label are
				// shown.
				bool bMaxDistEnable  = conn.HostParameterSet.GetParameter(DeviceParameter.MAXDISTANCE)         != null;
				
				cbRampDown.Visible = (bRampDownEnable || bMaxDistEnable);

				IParameter parTmp;
				
				// Px_RampDownEnable									
				parTmp = conn.HostParameterSet.GetParameter (DeviceParameter.SWLIMITDECELERATION);	
				if (parTmp != null)
					tbSWLimitDeceleration.Text = parTmp.Value;			
				tbSWLimitDeceleration.Visible = bRampDownEnable;
				label5.Visible = bRampDownEnable;

				// Px_MaxDistanceEnable
				parTmp = conn.HostParameterSet.GetParameter (DeviceParameter.MAXDISTANCE);	
				if (parTmp != null)
					tbMaxDistance.Text = parTmp.Value;
				tbMaxDistance.Visible = bMaxDistEnable;
				label8.Visible = bMaxDistEnable;			

				// Both flags are reused here for the result of CheckREALSetEP on each box text,
				// with no error provider. cbRampDown is ticked when either result is true. The
				// flag is still set, so the CheckedChanged this raises is ignored.
				General.CheckREALSetEP(null, null, tbSWLimitDeceleration.Text, true, false, false, out bRampDownEnable);						
				General.CheckREALSetEP(null, null, tbMaxDistance.Text, true, false, false, out bMaxDistEnable);
				
				cbRampDown.Checked = bRampDownEnable || bMaxDistEnable;
				
				tbSWLimitDeceleration.Enabled = cbRampDown.Checked;
				tbMaxDistance.Enabled = cbRampDown.Checked;

				// position lag
				if (conn.HostParameterSet.GetParameter(DeviceParameter.MAXPOSITIONLAG) == null ||
						conn.HostParameterSet.GetParameter(DeviceParameter.ECHECKPOSITIONLAG) == null)
					gbPositionLag.Visible = false;
				else
					gbPositionLag.Visible = true;
								
				// The flag is cleared only after every control is filled; validation, visibility
				// and the online control then see the complete loaded state.
				_bUpdatingData = false;
				CheckIfInputsCorrect();
				HidePassiveElements();

				// oc -> data changed
				oc.RotaryPeriod = tbPositionPeriod.Text;
				oc.LinearStartPos = tbSWLimitNeg.Text;
				oc.LinearEndPos = tbSWLimitPos.Text;
				oc.ShowLinearDrive = rbLinear.Checked;
				oc.ShowRotaryDrive = rbRotary.Checked;
			}
		}

		/// <summary>
		/// This is the shared change handler of every editable control. It writes the control
		/// contents into the parameters of the connector returned by GetConnector(true).
		/// </summary>
		private void _ehDataChanged(object sender, System.EventArgs e)
		{
			if (!_bUpdatingData)
			{
				// Enabling or disabling boxes below raises no further writes while the flag is
				// set.
				_bUpdatingData = true;
				// Convert data to string
				IConverterToIEC	convToIEC = SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, DisplayMode.Decimal);

				// Get connector
				IConnector conn = m_smc.GetConnector(true);
				if (conn != null)
				{
					// Px_DriveID
					try
					{
						conn.HostParameterSet.GetParameter(DeviceParameter.DRIVEID).Value = tbID.Text;
						// Px_Virtual
                        conn.HostParameterSet.GetParameter(DeviceParameter.VIRTUAL).Value = convToIEC.GetBoolean(cbVirtual.Checked);
						// Px_MovementType
						// = rotary
						conn.HostParameterSet.GetParameter(DeviceParameter.MOVEMENTTYPE).Value = (rbRotary.Checked ? "0" : "1");
						// Px_SWLimitEnable
						conn.HostParameterSet.GetParameter(DeviceParameter.SWLIMITENABLE).Value = convToIEC.GetBoolean(cbSWLimitsActive.Checked);
						conn.HostParameterSet.GetParameter(DeviceParameter.SWLIMITNEGATIVE).Value = tbSWLimitNeg.Text;
						conn.HostParameterSet.GetParameter(DeviceParameter.SWLIMITPOSITIVE).Value = tbSWLimitPos.Text;
						// Px_PositionPeriod
						conn.HostParameterSet.GetParameter(DeviceParameter.POSITIONPERIOD).Value = tbPositionPeriod.Text;
						// Px_RampType
						string sRampType = "";
						// If no ramp button is checked, an empty string is written.
						if (rbVelTrapez.Checked)
							sRampType = "0";
						else if (rbVelSin2.Checked)
							sRampType = "1";
						else if (rbVelQuadratic.Checked)
							sRampType = "2";
						else if (rbVelQuadraticSmooth.Checked)
							sRampType = "3";
						conn.HostParameterSet.GetParameter(DeviceParameter.RAMPTYPE).Value = sRampType;
						// Px_MaxVelocitySW
						conn.HostParameterSet.GetParameter(DeviceParameter.SWMAXVELOCITY).Value = tbSWMaxVelocity.Text;
						// Px_MaxAccelerationSW
						conn.HostParameterSet.GetParameter(DeviceParameter.SWMAXACCELERATION).Value = tbSWMaxAcceleration.Text;
						// Px_MaxDecelerationSW
						conn.HostParameterSet.GetParameter(DeviceParameter.SWMAXDECELERATION).Value = tbSWMaxDeceleration.Text;
					}
					catch { }
					// position lag check
					try
					{
						// Px_ECheckPositionLag
						conn.HostParameterSet.GetParameter(DeviceParameter.ECHECKPOSITIONLAG).Value = cbPositionLagModes.SelectedIndex.ToString();
						// This has its own try, so a device without position-lag parameters does
						// not stop the writes above.
						conn.HostParameterSet.GetParameter(DeviceParameter.MAXPOSITIONLAG).Value = tbMaxPosLag.Text;
					}
					catch {}
					
					// Px_RampDownEnable
					// Px_MaxDistanceEnable				
					if (cbRampDown.Checked)
					{
						// Each parameter is written in its own try, so a missing MAXDISTANCE does
						// not prevent writing the deceleration.
						try
						{
							conn.HostParameterSet.GetParameter(DeviceParameter.SWLIMITDECELERATION).Value = tbSWLimitDeceleration.Text;
							tbSWLimitDeceleration.Enabled = true;
						}
						catch{}
						try
						{
							conn.HostParameterSet.GetParameter(DeviceParameter.MAXDISTANCE).Value = tbMaxDistance.Text;
							tbMaxDistance.Enabled = true;
						}
						catch{}
					}
					else
					{	
						try
						{
							// When ramp-down is off, both values are reset to "0.0" and their
							// boxes are locked.
							conn.HostParameterSet.GetParameter(DeviceParameter.SWLIMITDECELERATION).Value = "0.0";
							tbSWLimitDeceleration.Enabled = false;
						}
						catch{}
						try
						{
							conn.HostParameterSet.GetParameter(DeviceParameter.MAXDISTANCE).Value = "0.0";
							tbMaxDistance.Enabled = false;
						}
						catch{}
					}					
				}
				else
				{
					// The flag must be cleared first, because ReadParams returns at once while it
					// is set. The controls are then reloaded through GetConnector(false).
					_bUpdatingData = false;
					ReadParams();
				}

				_bUpdatingData = false;
				CheckIfInputsCorrect();
				HidePassiveElements();
			}
		}

		/// <summary>
		/// Returns true only when every check passes. Despite its name, bError holds "all valid"
		/// and is ANDed with each result. It also sets or clears the error marker next to each
		/// field.
		/// </summary>
		private bool CheckIfInputsCorrect()
		{
			bool bError = true;
			bool bCheck;
			double dSWLimitNeg = 0.0, dSWLimitPos = 0.0;

			TypeClass	typeClass;
			object		oValue;

			IConverterFromIEC convFromIec = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
			IConnector conn = m_smc.GetConnector(false);
			// check
			dSWLimitNeg = General.CheckREALSetEP(epSWLimitNeg, tbSWLimitNeg, tbSWLimitNeg.Text, true, true, true, out bError);
			dSWLimitPos = General.CheckREALSetEP(epSWLimitPos, tbSWLimitPos, tbSWLimitPos.Text, true, true, true, out bCheck);
			bError = bError && bCheck;
			// The ordering check runs only when both limits passed their own check (empty error
			// text). For example, -10 and 5 pass, while 20 and 5 mark both boxes.
			if (dSWLimitNeg > dSWLimitPos &&
					epSWLimitNeg.GetError(tbSWLimitNeg) == "" && epSWLimitPos.GetError(tbSWLimitPos) == "")
			{
				bError = false;
				epSWLimitNeg.SetError(tbSWLimitNeg, Strings.NegativeValueLessPositive);
				epSWLimitPos.SetError(tbSWLimitPos, Strings.NegativeValueLessPositive);
			}

            General.CheckREALSetEP(epPositionPeriod, tbPositionPeriod, tbPositionPeriod.Text, true, false, false, out bCheck);
            bError = bError && bCheck;
            // The extra period check does not affect the returned value.
            ScalingSettings_Full.CheckPositionPeriod(conn, epPositionPeriod, tbPositionPeriod);
			
			try
			{
				// The ID only needs to parse as an IEC integer; the parsed value is discarded.
				convFromIec.GetInteger(tbID.Text, out oValue, out typeClass);
				epID.SetError(tbID, null);
			}
			catch
			{
				bError = false;
				epID.SetError(tbID, Strings.NoCorrectIDValue);			
			}
	
			// Names of up to 15 characters pass; a 16-character name is rejected.
			if (tbName.Text.Length < 16) 
				epName.SetError(tbName, null);
			else
			{
				bError = false;
				epName.SetError(tbName, Strings.MaxChars15);	
			}
			
			General.CheckREALSetEP(epCAVelocity, tbSWMaxVelocity, tbSWMaxVelocity.Text, true, false, false, out bCheck);
			bError = bError && bCheck;
			General.CheckREALSetEP(epCAAcceleration, tbSWMaxAcceleration, tbSWMaxAcceleration.Text, true, false, false, out bCheck);
			bError = bError && bCheck;
			General.CheckREALSetEP(epCADeceleration, tbSWMaxDeceleration, tbSWMaxDeceleration.Text, true, false, false, out bCheck);
			bError = bError && bCheck;

			General.CheckREALSetEP(epMaxPosLag, tbMaxPosLag, tbMaxPosLag.Text, true, false, false, out bCheck);
			bError = bError && bCheck;

			// The visibility set by ReadParams decides whether a box is checked; a hidden box has
			// its marker cleared so no stale error remains.
			if (tbSWLimitDeceleration.Visible)
			{
				General.CheckREALSetEP(epSWLimitDeceleration, tbSWLimitDeceleration, tbSWLimitDeceleration.Text, true, true, false, out bCheck);
				bError = bError && bCheck;
			}
			else
				epSWLimitDeceleration.SetError(tbSWLimitDeceleration, null);
			
			if (tbMaxDistance.Visible)
			{
				General.CheckREALSetEP(epMaxDistance, tbMaxDistance, tbMaxDistance.Text, true, true, false, out bCheck);
				bError = bError && bCheck;
			}
			else
				epMaxDistance.SetError(tbMaxDistance, null);
						
			return bError;
		}

		/// <summary>
		/// Exactly one settings group is shown: linear when rbLinear is checked, otherwise rotary.
		/// This includes the case where neither drive button is checked.
		/// </summary>
		private void HidePassiveElements()
		{			
			if (rbLinear.Checked)
			{
				gbLinearSettings.Visible = true;
				gbRotarySettings.Visible = false;
			}
			else
			{
				gbLinearSettings.Visible = false;
				gbRotarySettings.Visible = true;
			}
			oc.ShowLinearDrive = rbLinear.Checked;
			oc.ShowRotaryDrive = rbRotary.Checked;
			
			// position lag
			tbMaxPosLag.Enabled = (cbPositionLagModes.SelectedIndex != 0);
		}

		#endregion

		/// <summary>
		/// Builds the controls, applies the localized resources, and subscribes _ehDataChanged to
		/// the change event of every text box, check box, radio button and the combo box, tbName
		/// included.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container ();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager (typeof(BasicPage));
			this.gbIdentification = new System.Windows.Forms.GroupBox ();
			this.tbName = new System.Windows.Forms.TextBox ();
			this.label3 = new System.Windows.Forms.Label ();
			this.label1 = new System.Windows.Forms.Label ();
			this.tbID = new System.Windows.Forms.TextBox ();
			this.gbAxisType = new System.Windows.Forms.GroupBox ();
			this.gbSWErrorReaction = new System.Windows.Forms.GroupBox ();
			this.tbMaxDistance = new System.Windows.Forms.TextBox ();
			this.label8 = new System.Windows.Forms.Label ();
			this.tbSWLimitDeceleration = new System.Windows.Forms.TextBox ();
			this.label5 = new System.Windows.Forms.Label ();
			this.cbRampDown = new System.Windows.Forms.CheckBox ();
			this.gbPositionLag = new System.Windows.Forms.GroupBox ();
			this.label7 = new System.Windows.Forms.Label ();
			this.cbPositionLagModes = new System.Windows.Forms.ComboBox ();
			this.tbMaxPosLag = new System.Windows.Forms.TextBox ();
			this.groupBox1 = new System.Windows.Forms.GroupBox ();
			this.tbSWMaxVelocity = new System.Windows.Forms.TextBox ();
			this.label14 = new System.Windows.Forms.Label ();
			this.tbSWMaxAcceleration = new System.Windows.Forms.TextBox ();
			this.label12 = new System.Windows.Forms.Label ();
			this.tbSWMaxDeceleration = new System.Windows.Forms.TextBox ();
			this.label13 = new System.Windows.Forms.Label ();
			this.cbVirtual = new System.Windows.Forms.CheckBox ();
			this.gbLinearSettings = new System.Windows.Forms.GroupBox ();
			this.cbSWLimitsActive = new System.Windows.Forms.CheckBox ();
			this.label4 = new System.Windows.Forms.Label ();
			this.label2 = new System.Windows.Forms.Label ();
			this.tbSWLimitPos = new System.Windows.Forms.TextBox ();
			this.tbSWLimitNeg = new System.Windows.Forms.TextBox ();
			this.rbLinear = new System.Windows.Forms.RadioButton ();
			this.rbRotary = new System.Windows.Forms.RadioButton ();
			this.gbRotarySettings = new System.Windows.Forms.GroupBox ();
			this.label6 = new System.Windows.Forms.Label ();
			this.tbPositionPeriod = new System.Windows.Forms.TextBox ();
			this.epSWLimitNeg = new System.Windows.Forms.ErrorProvider (this.components);
			this.epSWLimitPos = new System.Windows.Forms.ErrorProvider (this.components);
			this.epPositionPeriod = new System.Windows.Forms.ErrorProvider (this.components);
			this.epID = new System.Windows.Forms.ErrorProvider (this.components);
			this.gbVelocityRamp = new System.Windows.Forms.GroupBox ();
			this.rbVelQuadraticSmooth = new System.Windows.Forms.RadioButton ();
			this.rbVelQuadratic = new System.Windows.Forms.RadioButton ();
			this.rbVelSin2 = new System.Windows.Forms.RadioButton ();
			this.rbVelTrapez = new System.Windows.Forms.RadioButton ();
			this.epName = new System.Windows.Forms.ErrorProvider (this.components);
			this.epCAVelocity = new System.Windows.Forms.ErrorProvider (this.components);
			this.epCAAcceleration = new System.Windows.Forms.ErrorProvider (this.components);
			this.epCADeceleration = new System.Windows.Forms.ErrorProvider (this.components);
			this.oc = new PELTELOR.ElreVia.DeviceEditorSoftMotion.OnlineControl ();
			this.toolTip1 = new System.Windows.Forms.ToolTip (this.components);
			this.epMaxPosLag = new System.Windows.Forms.ErrorProvider (this.components);
			this.epSWLimitDeceleration = new System.Windows.Forms.ErrorProvider (this.components);
			this.epMaxDistance = new System.Windows.Forms.ErrorProvider (this.components);
			this.gbIdentification.SuspendLayout ();
			this.gbAxisType.SuspendLayout ();
			this.gbSWErrorReaction.SuspendLayout ();
			this.gbPositionLag.SuspendLayout ();
			this.groupBox1.SuspendLayout ();
			this.gbLinearSettings.SuspendLayout ();
			this.gbRotarySettings.SuspendLayout ();
			((System.ComponentModel.ISupportInitialize)(this.epSWLimitNeg)).BeginInit ();
			((System.ComponentModel.ISupportInitialize)(this.epSWLimitPos)).BeginInit ();
			((System.ComponentModel.ISupportInitialize)(this.epPositionPeriod)).BeginInit ();
			((System.ComponentModel.ISupportInitialize)(this.epID)).BeginInit ();
			this.gbVelocityRamp.SuspendLayout ();
			((System.ComponentModel.ISupportInitialize)(this.epName)).BeginInit ();
			((System.ComponentModel.ISupportInitialize)(this.epCAVelocity)).BeginInit ();
			((System.ComponentModel.ISupportInitialize)(this.epCAAcceleration)).BeginInit ();
			((System.ComponentModel.ISupportInitialize)(this.epCADeceleration)).BeginInit ();
			((System.ComponentModel.ISupportInitialize)(this.epMaxPosLag)).BeginInit ();
			((System.ComponentModel.ISupportInitialize)(this.epSWLimitDeceleration)).BeginInit ();
			((System.ComponentModel.ISupportInitialize)(this.epMaxDistance)).BeginInit ();
			this.SuspendLayout ();
			// 
			// gbIdentification
			// 
			this.gbIdentification.Controls.Add (this.tbName);
			this.gbIdentification.Controls.Add (this.label3);
			this.gbIdentification.Controls.Add (this.label1);
			this.gbIdentification.Controls.Add (this.tbID);
			resources.ApplyResources (this.gbIdentification, "gbIdentification");
			this.gbIdentification.Name = "gbIdentification";
			this.gbIdentification.TabStop = false;
			// 
			// tbName
			// 
			resources.ApplyResources (this.tbName, "tbName");
			this.tbName.Name = "tbName";
			this.tbName.TextChanged += new System.EventHandler (this._ehDataChanged);
			// 
			// label3
			// 
			resources.ApplyResources (this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// label1
			// 
			resources.ApplyResources (this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// tbID
			// 
			resources.ApplyResources (this.tbID, "tbID");
			this.tbID.Name = "tbID";
			this.tbID.TextChanged += new System.EventHandler (this._ehDataChanged);
			// 
			// gbAxisType
			// 
			this.gbAxisType.Controls.Add (this.gbSWErrorReaction);
			this.gbAxisType.Controls.Add (this.gbPositionLag);
			this.gbAxisType.Controls.Add (this.groupBox1);
			this.gbAxisType.Controls.Add (this.cbVirtual);
			this.gbAxisType.Controls.Add (this.gbLinearSettings);
			this.gbAxisType.Controls.Add (this.rbLinear);
			this.gbAxisType.Controls.Add (this.rbRotary);
			this.gbAxisType.Controls.Add (this.gbRotarySettings);
			resources.ApplyResources (this.gbAxisType, "gbAxisType");
			this.gbAxisType.Name = "gbAxisType";
			this.gbAxisType.TabStop = false;
			// 
			// gbSWErrorReaction
			// 
			this.gbSWErrorReaction.Controls.Add (this.tbMaxDistance);
			this.gbSWErrorReaction.Controls.Add (this.label8);
			this.gbSWErrorReaction.Controls.Add (this.tbSWLimitDeceleration);
			this.gbSWErrorReaction.Controls.Add (this.label5);
			this.gbSWErrorReaction.Controls.Add (this.cbRampDown);
			resources.ApplyResources (this.gbSWErrorReaction, "gbSWErrorReaction");
			this.gbSWErrorReaction.Name = "gbSWErrorReaction";
			this.gbSWErrorReaction.TabStop = false;
			// 
			// tbMaxDistance
			// 
			resources.ApplyResources (this.tbMaxDistance, "tbMaxDistance");
			this.tbMaxDistance.Name = "tbMaxDistance";
			this.tbMaxDistance.TextChanged += new System.EventHandler (this._ehDataChanged);
			// 
			// label8
			// 
			resources.ApplyResources (this.label8, "label8");
			this.label8.Name = "label8";
			// 
			// tbSWLimitDeceleration
			// 
			resources.ApplyResources (this.tbSWLimitDeceleration, "tbSWLimitDeceleration");
			this.tbSWLimitDeceleration.Name = "tbSWLimitDeceleration";
			this.tbSWLimitDeceleration.TextChanged += new System.EventHandler (this._ehDataChanged);
			// 
			// label5
			// 
			resources.ApplyResources (this.label5, "label5");
			this.label5.Name = "label5";
			// 
			// cbRampDown
			// 
			resources.ApplyResources (this.cbRampDown, "cbRampDown");
			this.cbRampDown.Name = "cbRampDown";
			this.cbRampDown.CheckedChanged += new System.EventHandler (this._ehDataChanged);
			// 
			// gbPositionLag
			// 
			this.gbPositionLag.Controls.Add (this.label7);
			this.gbPositionLag.Controls.Add (this.cbPositionLagModes);
			this.gbPositionLag.Controls.Add (this.tbMaxPosLag);
			resources.ApplyResources (this.gbPositionLag, "gbPositionLag");
			this.gbPositionLag.Name = "gbPositionLag";
			this.gbPositionLag.TabStop = false;
			// 
			// label7
			// 
			resources.ApplyResources (this.label7, "label7");
			this.label7.Name = "label7";
			// 
			// cbPositionLagModes
			// 
			this.cbPositionLagModes.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources (this.cbPositionLagModes, "cbPositionLagModes");
			this.cbPositionLagModes.Name = "cbPositionLagModes";
			this.cbPositionLagModes.SelectedIndexChanged += new System.EventHandler (this._ehDataChanged);
			// 
			// tbMaxPosLag
			// 
			resources.ApplyResources (this.tbMaxPosLag, "tbMaxPosLag");
			this.tbMaxPosLag.Name = "tbMaxPosLag";
			this.tbMaxPosLag.TextChanged += new System.EventHandler (this._ehDataChanged);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add (this.tbSWMaxVelocity);
			this.groupBox1.Controls.Add (this.label14);
			this.groupBox1.Controls.Add (this.tbSWMaxAcceleration);
			this.groupBox1.Controls.Add (this.label12);
			this.groupBox1.Controls.Add (this.tbSWMaxDeceleration);
			this.groupBox1.Controls.Add (this.label13);
			resources.ApplyResources (this.groupBox1, "groupBox1");
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// tbSWMaxVelocity
			// 
			resources.ApplyResources (this.tbSWMaxVelocity, "tbSWMaxVelocity");
			this.tbSWMaxVelocity.Name = "tbSWMaxVelocity";
			this.tbSWMaxVelocity.TextChanged += new System.EventHandler (this._ehDataChanged);
			// 
			// label14
			// 
			resources.ApplyResources (this.label14, "label14");
			this.label14.Name = "label14";
			// 
			// tbSWMaxAcceleration
			// 
			resources.ApplyResources (this.tbSWMaxAcceleration, "tbSWMaxAcceleration");
			this.tbSWMaxAcceleration.Name = "tbSWMaxAcceleration";
			this.tbSWMaxAcceleration.TextChanged += new System.EventHandler (this._ehDataChanged);
			// 
			// label12
			// 
			resources.ApplyResources (this.label12, "label12");
			this.label12.Name = "label12";
			// 
			// tbSWMaxDeceleration
			// 
			resources.ApplyResources (this.tbSWMaxDeceleration, "tbSWMaxDeceleration");
			this.tbSWMaxDeceleration.Name = "tbSWMaxDeceleration";
			this.tbSWMaxDeceleration.TextChanged += new System.EventHandler (this._ehDataChanged);
			// 
			// label13
			// 
			resources.ApplyResources (this.label13, "label13");
			this.label13.Name = "label13";
			// 
			// cbVirtual
			// 
			resources.ApplyResources (this.cbVirtual, "cbVirtual");
			this.cbVirtual.Name = "cbVirtual";
			this.cbVirtual.UseVisualStyleBackColor = true;
			this.cbVirtual.CheckedChanged += new System.EventHandler (this._ehDataChanged);
			// 
			// gbLinearSettings
			// 
			this.gbLinearSettings.Controls.Add (this.cbSWLimitsActive);
			this.gbLinearSettings.Controls.Add (this.label4);
			this.gbLinearSettings.Controls.Add (this.label2);
			this.gbLinearSettings.Controls.Add (this.tbSWLimitPos);
			this.gbLinearSettings.Controls.Add (this.tbSWLimitNeg);
			resources.ApplyResources (this.gbLinearSettings, "gbLinearSettings");
			this.gbLinearSettings.Name = "gbLinearSettings";
			this.gbLinearSettings.TabStop = false;
			// 
			// cbSWLimitsActive
			// 
			resources.ApplyResources (this.cbSWLimitsActive, "cbSWLimitsActive");
			this.cbSWLimitsActive.Name = "cbSWLimitsActive";
			this.cbSWLimitsActive.CheckedChanged += new System.EventHandler (this._ehDataChanged);
			// 
			// label4
			// 
			resources.ApplyResources (this.label4, "label4");
			this.label4.Name = "label4";
			// 
			// label2
			// 
			resources.ApplyResources (this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// tbSWLimitPos
			// 
			resources.ApplyResources (this.tbSWLimitPos, "tbSWLimitPos");
			this.tbSWLimitPos.Name = "tbSWLimitPos";
			this.tbSWLimitPos.TextChanged += new System.EventHandler (this._ehDataChanged);
			// 
			// tbSWLimitNeg
			// 
			resources.ApplyResources (this.tbSWLimitNeg, "tbSWLimitNeg");
			this.tbSWLimitNeg.Name = "tbSWLimitNeg";
			this.tbSWLimitNeg.TextChanged += new System.EventHandler (this._ehDataChanged);
			// 
			// rbLinear
			// 
			resources.ApplyResources (this.rbLinear, "rbLinear");
			this.rbLinear.Name = "rbLinear";
			this.rbLinear.CheckedChanged += new System.EventHandler (this._ehDataChanged);
			// 
			// rbRotary
			// 
			resources.ApplyResources (this.rbRotary, "rbRotary");
			this.rbRotary.Name = "rbRotary";
			this.rbRotary.CheckedChanged += new System.EventHandler (this._ehDataChanged);
			// 
			// gbRotarySettings
			// 
			this.gbRotarySettings.Controls.Add (this.label6);
			this.gbRotarySettings.Controls.Add (this.tbPositionPeriod);
			resources.ApplyResources (this.gbRotarySettings, "gbRotarySettings");
			this.gbRotarySettings.Name = "gbRotarySettings";
			this.gbRotarySettings.TabStop = false;
			// 
			// label6
			// 
			resources.ApplyResources (this.label6, "label6");
			this.label6.Name = "label6";
			// 
			// tbPositionPeriod
			// 
			resources.ApplyResources (this.tbPositionPeriod, "tbPositionPeriod");
			this.tbPositionPeriod.Name = "tbPositionPeriod";
			this.tbPositionPeriod.TextChanged += new System.EventHandler (this._ehDataChanged);
			// 
			// epSWLimitNeg
			// 
			this.epSWLimitNeg.ContainerControl = this;
			// 
			// epSWLimitPos
			// 
			this.epSWLimitPos.ContainerControl = this;
			// 
			// epPositionPeriod
			// 
			this.epPositionPeriod.ContainerControl = this;
			// 
			// epID
			// 
			this.epID.ContainerControl = this;
			// 
			// gbVelocityRamp
			// 
			this.gbVelocityRamp.Controls.Add (this.rbVelQuadraticSmooth);
			this.gbVelocityRamp.Controls.Add (this.rbVelQuadratic);
			this.gbVelocityRamp.Controls.Add (this.rbVelSin2);
			this.gbVelocityRamp.Controls.Add (this.rbVelTrapez);
			resources.ApplyResources (this.gbVelocityRamp, "gbVelocityRamp");
			this.gbVelocityRamp.Name = "gbVelocityRamp";
			this.gbVelocityRamp.TabStop = false;
			// 
			// rbVelQuadraticSmooth
			// 
			resources.ApplyResources (this.rbVelQuadraticSmooth, "rbVelQuadraticSmooth");
			this.rbVelQuadraticSmooth.Name = "rbVelQuadraticSmooth";
			this.rbVelQuadraticSmooth.CheckedChanged += new System.EventHandler (this._ehDataChanged);
			// 
			// rbVelQuadratic
			// 
			resources.ApplyResources (this.rbVelQuadratic, "rbVelQuadratic");
			this.rbVelQuadratic.Name = "rbVelQuadratic";
			this.rbVelQuadratic.CheckedChanged += new System.EventHandler (this._ehDataChanged);
			// 
			// rbVelSin2
			// 
			resources.ApplyResources (this.rbVelSin2, "rbVelSin2");
			this.rbVelSin2.Name = "rbVelSin2";
			this.rbVelSin2.CheckedChanged += new System.EventHandler (this._ehDataChanged);
			// 
			// rbVelTrapez
			// 
			resources.ApplyResources (this.rbVelTrapez, "rbVelTrapez");
			this.rbVelTrapez.Name = "rbVelTrapez";
			this.rbVelTrapez.CheckedChanged += new System.EventHandler (this._ehDataChanged);
			// 
			// epName
			// 
			this.epName.ContainerControl = this;
			// 
			// epCAVelocity
			// 
			this.epCAVelocity.ContainerControl = this;
			// 
			// epCAAcceleration
			// 
			this.epCAAcceleration.ContainerControl = this;
			// 
			// epCADeceleration
			// 
			this.epCADeceleration.ContainerControl = this;
			// 
			// oc
			// 
			resources.ApplyResources (this.oc, "oc");
			this.oc.Name = "oc";
			this.oc.ShowLinearDrive = false;
			this.oc.ShowRotaryDrive = false;
			// 
			// epMaxPosLag
			// 
			this.epMaxPosLag.ContainerControl = this;
			// 
			// epSWLimitDeceleration
			// 
			this.epSWLimitDeceleration.ContainerControl = this;
			// 
			// epMaxDistance
			// 
			this.epMaxDistance.ContainerControl = this;
			// 
			// BasicPage
			// 
			this.Controls.Add (this.gbVelocityRamp);
			this.Controls.Add (this.gbIdentification);
			this.Controls.Add (this.oc);
			this.Controls.Add (this.gbAxisType);
			this.Name = "BasicPage";
			resources.ApplyResources (this, "$this");
			this.gbIdentification.ResumeLayout (false);
			this.gbIdentification.PerformLayout ();
			this.gbAxisType.ResumeLayout (false);
			this.gbAxisType.PerformLayout ();
			this.gbSWErrorReaction.ResumeLayout (false);
			this.gbSWErrorReaction.PerformLayout ();
			this.gbPositionLag.ResumeLayout (false);
			this.gbPositionLag.PerformLayout ();
			this.groupBox1.ResumeLayout (false);
			this.groupBox1.PerformLayout ();
			this.gbLinearSettings.ResumeLayout (false);
			this.gbLinearSettings.PerformLayout ();
			this.gbRotarySettings.ResumeLayout (false);
			this.gbRotarySettings.PerformLayout ();
			((System.ComponentModel.ISupportInitialize)(this.epSWLimitNeg)).EndInit ();
			((System.ComponentModel.ISupportInitialize)(this.epSWLimitPos)).EndInit ();
			((System.ComponentModel.ISupportInitialize)(this.epPositionPeriod)).EndInit ();
			((System.ComponentModel.ISupportInitialize)(this.epID)).EndInit ();
			this.gbVelocityRamp.ResumeLayout (false);
			((System.ComponentModel.ISupportInitialize)(this.epName)).EndInit ();
			((System.ComponentModel.ISupportInitialize)(this.epCAVelocity)).EndInit ();
			((System.ComponentModel.ISupportInitialize)(this.epCAAcceleration)).EndInit ();
			((System.ComponentModel.ISupportInitialize)(this.epCADeceleration)).EndInit ();
			((System.ComponentModel.ISupportInitialize)(this.epMaxPosLag)).EndInit ();
			((System.ComponentModel.ISupportInitialize)(this.epSWLimitDeceleration)).EndInit ();
			((System.ComponentModel.ISupportInitialize)(this.epMaxDistance)).EndInit ();
			this.ResumeLayout (false);
		}

		#region Implementation of IVisibleEditor

		/// <summary>
		/// The page serves as its own visible control.
		/// </summary>
		public Control Control
		{
			get { return this; }
		}

		public Icon Icon
		{
			get { return null; }
		}

		public string PageName
		{
			get { return Strings.BasicPageName;}
		}

		public string PageIdentifier
		{
			// This fixed identifier is what distinguishes this page from other editor pages.
			get { return "SM_Basic"; }
		}

		/// <summary>
		/// Setting this property also pauses or resumes the online control's watches.
		/// </summary>
		public bool IsHidden
		{
			get
			{
				return m_bIsHidden;
			}
			set
			{
				m_bIsHidden = value;
				UpdateWatchState(m_bIsHidden);
			}
		}

		/// <summary>
		/// Hidden pages suspend watches; visible pages resume them.
		/// </summary>
		private void UpdateWatchState(bool bIsHidden)
		{
			if (bIsHidden)
			{
				oc.SuspendWatches();
			}
			else
			{
				oc.ResumeWatches();
			}
		}

		#endregion

		#region members

		GroupBox gbIdentification;
		TextBox tbName;
		TextBox tbID;
		Label label3;
		Label label1;
		GroupBox gbAxisType;
		RadioButton rbLinear;
		RadioButton rbRotary;
		GroupBox gbLinearSettings;
		TextBox tbSWLimitNeg;
		TextBox tbSWLimitPos;
		Label label2;
		Label label4;
		System.ComponentModel.IContainer components;
		CheckBox cbSWLimitsActive;
		/// <summary>
		/// This device context is the source of the connector for every parameter read and write.
		/// </summary>
		ISMDeviceContext m_smc;
		ErrorProvider epSWLimitNeg;
		ErrorProvider epSWLimitPos;
		ErrorProvider epPositionPeriod;
		ErrorProvider epID;
		GroupBox gbRotarySettings;		
		Label label6;
		TextBox tbPositionPeriod;
		GroupBox gbVelocityRamp;
		RadioButton rbVelTrapez;
		RadioButton rbVelSin2;
		RadioButton rbVelQuadratic;		
		ErrorProvider epName;
		CheckBox cbVirtual;
		GroupBox groupBox1;
		Label label12;
		TextBox tbSWMaxVelocity;
		Label label14;
		TextBox tbSWMaxDeceleration;
		Label label13;
		TextBox tbSWMaxAcceleration;
		ErrorProvider epCAVelocity;
		ErrorProvider epCAAcceleration;
		ErrorProvider epCADeceleration;
		/// <summary>
		/// This re-entrancy guard is shared by ReadParams and _ehDataChanged; while it is true,
		/// control events do not touch the parameters.
		/// </summary>
		bool _bUpdatingData = false;
		ToolTip toolTip1;
		GroupBox gbPositionLag;
		TextBox tbMaxPosLag;
		Label label7;
		ErrorProvider epMaxPosLag;
		ComboBox cbPositionLagModes;
		RadioButton rbVelQuadraticSmooth;
		ErrorProvider epSWLimitDeceleration;
		GroupBox gbSWErrorReaction;
		TextBox tbSWLimitDeceleration;
		Label label5;
		CheckBox cbRampDown;

		TextBox tbMaxDistance;
		Label label8;

		ErrorProvider epMaxDistance;

		/// <summary>
		/// This online control is kept in step with the period, limits and drive kind shown on this
		/// page.
		/// </summary>
		OnlineControl oc;
		/// <summary>
		/// Holds the last value given to IsHidden, mirrored in the watch state.
		/// </summary>
		bool m_bIsHidden;
		#endregion		
	}
}
