/*
 * Edits an encoder's host device parameters (bit width, movement type, position period) and hosts
 * scaling, mapping and online-view child controls. ReadParams copies parameter values into the
 * controls, and _ehDataChanged writes the controls back through a connector opened for
 * modification. Both then re-run CheckIfInputsCorrect and SetVisibility. ReadParams, SetVisibility
 * and _ehDataChanged raise the shared _bUpdatingData flag, so that control events fired by their
 * own changes are not written back. The IsHidden setter suspends or resumes the online control's
 * watches.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.DeviceEditorSoftMotion
{
	[AssociatedOnlineHelpTopic("core_SoftMotion.chm::/device_softmotion_configuration.htm")]
    class EncoderPage : System.Windows.Forms.UserControl, ISMEditorPage
	{
        /// <summary>
        /// Device context behind every connector this page and its child controls use, reached
        /// through GetConnector.
        /// </summary>
        private ISMDeviceContext m_smc;

        private System.ComponentModel.IContainer components;

		/// <summary>
		/// True while the page itself is changing controls, so _ehDataChanged ignores the events
		/// that causes instead of writing values straight back.
		/// </summary>
		private bool _bUpdatingData;

		private System.Windows.Forms.GroupBox gbGeneralSettings;
		private System.Windows.Forms.RadioButton rbLinear;
		private System.Windows.Forms.RadioButton rbRotary;
		private System.Windows.Forms.GroupBox gbRotarySettings;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.TextBox tbPositionPeriod;
		private System.Windows.Forms.GroupBox gbScaling;
		private System.Windows.Forms.ComboBox cbBitWidth;
		private System.Windows.Forms.Label lBitWidth;
		private System.Windows.Forms.GroupBox gbMapping;
        private PELTELOR.ElreVia.DeviceEditorSoftMotion.OnlineControl oc;
        private ScalingSettings_Encoder m_scalingEncoder;
		private ErrorProvider epPositionPeriod;
		private bool m_bIsHidden;
        private ScalingSettings_ScalingInDrive m_scalingDrive;
		private MappingControl m_mappingControl;

		public EncoderPage(ISMDeviceContext smc)
		{         
            m_smc = smc;

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// special handling of comboboxes that will not contain data from the drive
			cbBitWidth.Items.AddRange(new string[]{"12","16","24","32"});


            // On login the online control gets the current period text and rotary choice, the same
            // values ReadParams pushes at its end; the linear view is always turned off.
            oc.AfterLogin +=
           delegate(object sender, EventArgs e)
           {
               oc.RotaryPeriod = tbPositionPeriod.Text;
               oc.ShowLinearDrive = false;
               oc.ShowRotaryDrive = rbRotary.Checked;
           };

		    oc.Initialize(m_smc);
            // The scaling controls receive this page's GetConnector, so they read and write the
            // same device context.
            m_scalingEncoder.Initialize(new GetConnectorT(this.GetConnector));
            m_scalingDrive.Initialize(new GetConnectorT(this.GetConnector));
            m_mappingControl.Initialize(new SoftMotionService(ScalingMappingPage.SMEditorS, m_smc));

            m_bIsHidden = false;
            // The page starts visible, so watches are resumed here.
            UpdateWatchState(m_bIsHidden);
        }

        /// <summary>
        /// Fetches each of the nine listed IDs from a read-only connector and returns false at the
        /// first one missing; SCALINGSETTINGSINDRIVE is not among them.
        /// </summary>
        public bool AllNeededParamsPresent()
        {
            IConnector restcon = m_smc.GetConnector(/*bToModify*/ false);
            uint[] IECParameters = new uint[]{  DeviceParameter.MOVEMENTTYPE,
                                                DeviceParameter.POSITIONPERIOD,
												DeviceParameter.SCALINGINCS,
												DeviceParameter.SCALINGENCODERTURNS1,
                                                    DeviceParameter.SCALINGENCODERTURNS2,
                                                    DeviceParameter.SCALINGUNITS,
                                                    DeviceParameter.ENCODERBITWIDTH,
                                                DeviceParameter.RATIOTECHUNITSNUM,
                                                DeviceParameter.RATIOTECHUNITSDENOM
            };

            foreach(uint iecID in IECParameters)
            {
				IParameter par = restcon.HostParameterSet.GetParameter(iecID);
                if(null == par)
                    return false;
            }
            return true;
        }

        private IConnector GetConnector(bool bToModify)
        {
            return m_smc.GetConnector(bToModify);
        }


        /// <summary>
        /// An editor is shown only when its parameter exists and is ReadWrite. The flag is raised
        /// because changing visibility can fire control events.
        /// </summary>
        public void SetVisibility()
        {
			_bUpdatingData = true;
            IConnector mc=GetConnector(false);
			var languageManager=SystemInstances.LanguageModelMgr;
			IConverterFromIEC convIEC=languageManager.GetConverterFromIEC();
			
			try
			{
                //bit resolution
				IParameter par=mc.HostParameterSet.GetParameter(DeviceParameter.ENCODERBITWIDTH);
				if(par!=null)
				{
					cbBitWidth.Visible = (par.GetAccessRight(false)==AccessRight.ReadWrite);
					lBitWidth.Visible=cbBitWidth.Visible;
				}
				else
                {
                    lBitWidth.Visible = cbBitWidth.Visible = false;
                }

				par=mc.HostParameterSet.GetParameter(DeviceParameter.MOVEMENTTYPE);
				if(par!=null)
				{
					rbRotary.Visible=(par.GetAccessRight(false)==AccessRight.ReadWrite);
					rbLinear.Visible=(par.GetAccessRight(false)==AccessRight.ReadWrite);
					gbRotarySettings.Visible=rbRotary.Checked;
				}
				else
				{
                    // Without a movement-type parameter both radio buttons stay visible, but the
                    // period group is hidden.
                    rbRotary.Visible = true;
					rbLinear.Visible=true;
					gbRotarySettings.Visible=false;
				}

				par=mc.HostParameterSet.GetParameter(DeviceParameter.POSITIONPERIOD);
				if(par!=null)
				{
					tbPositionPeriod.Visible=(par.GetAccessRight(false)==AccessRight.ReadWrite);
				}
				else
					tbPositionPeriod.Visible=false; 

                // The mapping group shows only if the mapping control reports mappings; any
                // exception in this block hides it.
                gbMapping.Visible = m_mappingControl.HasMappings();
			}
			catch(Exception)
			{
                gbMapping.Visible = false;
			}
			_bUpdatingData = false;
			CheckIfInputsCorrect();
        }


		
		/// <summary>
		/// Returns at once when an update is already running, so a read triggered from a change
		/// event cannot recurse.
		/// </summary>
		public void ReadParams()
		{			
			object objValue;
			TypeClass typeClass;

			if (!_bUpdatingData) // Only if plugin is not updating already, e.g. during handling of datachanged-event
			{
				// To prevent events fired during reloading of data (e.g. comboboxes are reset, selected item changed)
				_bUpdatingData = true;

                IConnector mc = GetConnector(false);

				var languageManager=SystemInstances.LanguageModelMgr;
				IConverterFromIEC convIEC=languageManager.GetConverterFromIEC();

                //Independent scaling settings
                //set which scaling settings are to use
                IParameter par = mc.HostParameterSet.GetParameter(DeviceParameter.SCALINGSETTINGSINDRIVE);
                // Drive-side scaling is used only if the parameter exists and converts to true;
                // exactly one of the two scaling controls is shown, enabled and read.
                bool bIndependent = par != null && ParamAccessor.ToBool(par.Value);

                m_scalingDrive.Visible = bIndependent;
                m_scalingDrive.Enabled = bIndependent;
                m_scalingEncoder.Visible = !bIndependent;
                m_scalingEncoder.Enabled = !bIndependent;

				if(bIndependent)
					m_scalingDrive.ReadParams();
				else
                    m_scalingEncoder.ReadParams();

				try
				{
					par=mc.HostParameterSet.GetParameter(DeviceParameter.ENCODERBITWIDTH);
					// FindString matches by prefix and returns -1 when nothing matches, which
					// clears the selection of this drop-down list.
					if(par!=null)
						cbBitWidth.SelectedIndex=cbBitWidth.FindString(par.Value);
					
					par=mc.HostParameterSet.GetParameter(DeviceParameter.MOVEMENTTYPE);
					if(par!=null)
					{
						// The IEC literal is converted and parsed as a long. 0 checks rotary and 1
						// checks linear; any other value, e.g. 2, unchecks both.
						convIEC.GetInteger(par.Value,out objValue,out typeClass);
						long movementType=long.Parse(objValue.ToString());
						rbRotary.Checked = (movementType == 0);
						rbLinear.Checked = (movementType == 1);
					}

					par=mc.HostParameterSet.GetParameter(DeviceParameter.POSITIONPERIOD);
					if (par!=null)
						tbPositionPeriod.Text=par.Value;

                    m_mappingControl.ReadParams();
				}
				catch(Exception)
				{
					// A read failure hides the mapping group, but SetVisibility below sets it
					// again from HasMappings.
					gbMapping.Visible = false;
				}
				// Cleared before the checks because SetVisibility raises and clears the flag
				// itself.
				_bUpdatingData = false;
				CheckIfInputsCorrect();
				SetVisibility();

                oc.RotaryPeriod = tbPositionPeriod.Text;
                oc.ShowLinearDrive = false;
                oc.ShowRotaryDrive = rbRotary.Checked;
			}
        }

		/// <summary>
		/// Wired to the bit-width selection, the period text and both radio buttons. Every change
		/// writes all three values, each only if the writable set contains it.
		/// </summary>
		private void _ehDataChanged(object sender, System.EventArgs e)
		{
			if (!_bUpdatingData) // Only if plugin is not updating already, e.g. during initial read, to avoid endless dataChanged loop
			{
				_bUpdatingData=true;		

				// A null connector skips the write, but validation and visibility still run.
				IConnector restcon=GetConnector(true);

				if (restcon!=null)
				{
					try
					{
						if(restcon.HostParameterSet.Contains(DeviceParameter.ENCODERBITWIDTH))
							restcon.HostParameterSet.GetParameter(DeviceParameter.ENCODERBITWIDTH).Value=cbBitWidth.Text;

						if(restcon.HostParameterSet.Contains(DeviceParameter.MOVEMENTTYPE))
							restcon.HostParameterSet.GetParameter(DeviceParameter.MOVEMENTTYPE).Value = ((rbRotary.Checked) ? "0" : "1");

						if(restcon.HostParameterSet.Contains(DeviceParameter.POSITIONPERIOD))
							restcon.HostParameterSet.GetParameter(DeviceParameter.POSITIONPERIOD).Value=tbPositionPeriod.Text;

						gbRotarySettings.Visible = rbRotary.Checked;
					}
					catch(Exception)
					{
					}
				}

				_bUpdatingData=false;
				CheckIfInputsCorrect();
				SetVisibility();
			}
        }

		/// <summary>
		/// The REAL syntax check sets bInputsOk and the error provider. CheckPositionPeriod then
		/// checks the period against the read-only connector, but only the first check decides the
		/// result.
		/// </summary>
		private bool CheckIfInputsCorrect()
		{
			bool bInputsOk = true;

			// Check position period
			General.CheckREALSetEP(epPositionPeriod,tbPositionPeriod,tbPositionPeriod.Text,true,false,false,out bInputsOk);
			ScalingSettings_Full.CheckPositionPeriod(GetConnector(false), epPositionPeriod, tbPositionPeriod);

			return bInputsOk;
		}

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
        /// The control showing the page
        /// </summary>
        public System.Windows.Forms.Control Control
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Icon
        /// </summary>
        public System.Drawing.Icon Icon
        {
            get
            {  
                return null;
            }
        }

        /// <summary>
        /// The name of the page
        /// </summary>
        public string PageName
        {
            get
            {
                return Strings.EncoderPageName;
            }
        }

        /// <summary>
        /// The indentifier. 
        /// </summary>
        public string PageIdentifier
        {
            get
            {                
                return("SM_EncoderPage");
            }
        }

        /// <summary>
        /// yes, if page is hidden
        /// </summary>
        public bool IsHidden
        {
			get
			{
				return m_bIsHidden;
			}
			// Storing the flag and switching watches together keeps polling off while the page is
			// not shown.
			set
			{
				m_bIsHidden = value;
				UpdateWatchState(m_bIsHidden);
			}
        }
		private void UpdateWatchState(bool bIsHidden)
		{
			if(bIsHidden)
				oc.SuspendWatches();
			else
				oc.ResumeWatches();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code

		/// <summary>
		/// cbBitWidth is a DropDownList, so the text written back is one of the items added in the
		/// constructor or empty.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EncoderPage));
            this.gbGeneralSettings = new System.Windows.Forms.GroupBox();
            this.cbBitWidth = new System.Windows.Forms.ComboBox();
            this.lBitWidth = new System.Windows.Forms.Label();
            this.gbRotarySettings = new System.Windows.Forms.GroupBox();
            this.label6 = new System.Windows.Forms.Label();
            this.tbPositionPeriod = new System.Windows.Forms.TextBox();
            this.rbLinear = new System.Windows.Forms.RadioButton();
            this.rbRotary = new System.Windows.Forms.RadioButton();
            this.gbScaling = new System.Windows.Forms.GroupBox();
            this.m_scalingEncoder = new PELTELOR.ElreVia.DeviceEditorSoftMotion.ScalingSettings_Encoder();
            this.m_scalingDrive = new PELTELOR.ElreVia.DeviceEditorSoftMotion.ScalingSettings_ScalingInDrive();
            this.gbMapping = new System.Windows.Forms.GroupBox();
            this.m_mappingControl = new PELTELOR.ElreVia.DeviceEditorSoftMotion.MappingControl();
            this.oc = new PELTELOR.ElreVia.DeviceEditorSoftMotion.OnlineControl();
            this.epPositionPeriod = new System.Windows.Forms.ErrorProvider(this.components);
            this.gbGeneralSettings.SuspendLayout();
            this.gbRotarySettings.SuspendLayout();
            this.gbScaling.SuspendLayout();
            this.gbMapping.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.epPositionPeriod)).BeginInit();
            this.SuspendLayout();
            // 
            // gbGeneralSettings
            // 
            this.gbGeneralSettings.Controls.Add(this.cbBitWidth);
            this.gbGeneralSettings.Controls.Add(this.lBitWidth);
            this.gbGeneralSettings.Controls.Add(this.gbRotarySettings);
            this.gbGeneralSettings.Controls.Add(this.rbLinear);
            this.gbGeneralSettings.Controls.Add(this.rbRotary);
            resources.ApplyResources(this.gbGeneralSettings, "gbGeneralSettings");
            this.gbGeneralSettings.Name = "gbGeneralSettings";
            this.gbGeneralSettings.TabStop = false;
            // 
            // cbBitWidth
            // 
            this.cbBitWidth.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.cbBitWidth, "cbBitWidth");
            this.cbBitWidth.Name = "cbBitWidth";
            this.cbBitWidth.SelectedIndexChanged += new System.EventHandler(this._ehDataChanged);
            // 
            // lBitWidth
            // 
            resources.ApplyResources(this.lBitWidth, "lBitWidth");
            this.lBitWidth.Name = "lBitWidth";
            // 
            // gbRotarySettings
            // 
            this.gbRotarySettings.Controls.Add(this.label6);
            this.gbRotarySettings.Controls.Add(this.tbPositionPeriod);
            resources.ApplyResources(this.gbRotarySettings, "gbRotarySettings");
            this.gbRotarySettings.Name = "gbRotarySettings";
            this.gbRotarySettings.TabStop = false;
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // tbPositionPeriod
            // 
            resources.ApplyResources(this.tbPositionPeriod, "tbPositionPeriod");
            this.tbPositionPeriod.Name = "tbPositionPeriod";
            this.tbPositionPeriod.TextChanged += new System.EventHandler(this._ehDataChanged);
            // 
            // rbLinear
            // 
            resources.ApplyResources(this.rbLinear, "rbLinear");
            this.rbLinear.Name = "rbLinear";
            this.rbLinear.CheckedChanged += new System.EventHandler(this._ehDataChanged);
            // 
            // rbRotary
            // 
            resources.ApplyResources(this.rbRotary, "rbRotary");
            this.rbRotary.Name = "rbRotary";
            this.rbRotary.CheckedChanged += new System.EventHandler(this._ehDataChanged);
            // 
            // gbScaling
            // 
            this.gbScaling.Controls.Add(this.m_scalingEncoder);
            this.gbScaling.Controls.Add(this.m_scalingDrive);
            resources.ApplyResources(this.gbScaling, "gbScaling");
            this.gbScaling.Name = "gbScaling";
            this.gbScaling.TabStop = false;
            // 
            // m_scalingEncoder
            // 
            resources.ApplyResources(this.m_scalingEncoder, "m_scalingEncoder");
            this.m_scalingEncoder.Name = "m_scalingEncoder";
            // 
            // m_scalingDrive
            // 
            resources.ApplyResources(this.m_scalingDrive, "m_scalingDrive");
            this.m_scalingDrive.Name = "m_scalingDrive";
            // 
            // gbMapping
            // 
            resources.ApplyResources(this.gbMapping, "gbMapping");
            this.gbMapping.Controls.Add(this.m_mappingControl);
            this.gbMapping.Name = "gbMapping";
            this.gbMapping.TabStop = false;
            // 
            // m_mappingControl
            // 
            resources.ApplyResources(this.m_mappingControl, "m_mappingControl");
            this.m_mappingControl.MinimumSize = new System.Drawing.Size(330, 200);
            this.m_mappingControl.Name = "m_mappingControl";
            // 
            // oc
            // 
            resources.ApplyResources(this.oc, "oc");
            this.oc.Name = "oc";
            // 
            // epPositionPeriod
            // 
            this.epPositionPeriod.ContainerControl = this;
            // 
            // EncoderPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.oc);
            this.Controls.Add(this.gbMapping);
            this.Controls.Add(this.gbScaling);
            this.Controls.Add(this.gbGeneralSettings);
            this.Name = "EncoderPage";
            this.gbGeneralSettings.ResumeLayout(false);
            this.gbRotarySettings.ResumeLayout(false);
            this.gbRotarySettings.PerformLayout();
            this.gbScaling.ResumeLayout(false);
            this.gbMapping.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.epPositionPeriod)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion
	}
}
