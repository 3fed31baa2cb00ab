/*
 * Provides a commissioning page for a motion device: once logged in to a suitable application, the
 * user can switch drive power, run homing, reset errors, jog in both directions and read or write
 * a drive parameter. OnAfterLogin checks the application name and the compiler version, loads the
 * stored jog settings and parameter number into the text boxes, writes them to the controller and
 * creates the watches. Watch callbacks set flags, and UpdateButtonIcons turns those flags into
 * images. Button handlers write command variables of the instance named "_Comm_" plus the device
 * name, and the Done/Error callbacks set Execute back to false. Watches are suspended while the
 * page is hidden, resumed or created when it is shown, and released on logout and on dispose.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceObject;
using Resources = PELTELOR.ElreVia.DeviceEditorSoftMotion.Strings;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;


namespace PELTELOR.ElreVia.DeviceEditorSoftMotion
{
	/// <summary>
	/// Links the page to its online help topic.
	/// </summary>
	[AssociatedOnlineHelpTopic("core_SoftMotion.chm::/device_softmotion_commissioning.htm")]
	internal class CommissioningPage : UserControl, ISMEditorPage
	{
		/// <summary>
		/// Device context supplying the application guid, the device and the connectors that every
		/// read and write below goes through.
		/// </summary>
		private ISMDeviceContext m_smc;

		/// <summary>
		/// Raises the login and logout events handled by OnAfterLogin and OnAfterLogout.
		/// </summary>
		private AppStateWatcher m_appStateWatcher;

		/// <summary>
		/// Starts as true, so watches are not treated as running until the IsHidden setter shows
		/// the page.
		/// </summary>
		private bool m_bIsHidden;

		/// <summary>
		/// Command flags hold what this page last wrote; status flags hold what the watches last
		/// reported. UpdateButtonIcons renders both.
		/// </summary>
		private bool m_bPowerCommand, m_bPowerStatus;
        private bool m_bHomeCommand, m_bHomeBusy;
        private bool m_bResetCommand, m_bError;
        private bool m_bInchNeg, m_bInchPos;
        /// <summary>
        /// While true, the Validating handlers and ActivateParameterInput skip their writes, so
        /// text set by code is not written back to the controller.
        /// </summary>
        private bool m_xUpdateTextFields;
        /// <summary>
        /// True from a successful btWrite_Click until OnWriteDone sees Done or Error, and blocks a
        /// second write in between.
        /// </summary>
        private bool m_bWriteCommand;

		/// <summary>
		/// Static, so once the power warning has been confirmed on one page, no page in the process
		/// asks again.
		/// </summary>
		private static bool s_xWarningShowed;

        private OnlineControl oc;

        /// <summary>
        /// Watches created by CreateWatches. An empty list means no watches exist, and
        /// UpdateWatchState relies on that.
        /// </summary>
        private List<IOnlineVarRef> m_ovrs;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox gbControl;
        private System.Windows.Forms.Button bPower;
        private System.Windows.Forms.PictureBox pbPowerStatusOff;
        private System.Windows.Forms.PictureBox pbPowerStatusOn;
        private System.Windows.Forms.ImageList ilPower;
        private System.Windows.Forms.GroupBox gbError;
        private System.Windows.Forms.PictureBox pbError;
        private System.Windows.Forms.PictureBox pbErrorFree;
        private System.Windows.Forms.Button bReset;
        private System.Windows.Forms.ImageList ilReset;
        private System.Windows.Forms.GroupBox gbHoming;
        private System.Windows.Forms.PictureBox pbHomeOn;
        private System.Windows.Forms.PictureBox pbHomeOff;
        private System.Windows.Forms.Button bHome;
        private System.Windows.Forms.ImageList ilHome;
        private System.Windows.Forms.GroupBox gbInch;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox tbJerk;
        private System.Windows.Forms.TextBox tbDeceleration;
        private System.Windows.Forms.TextBox tbAcceleration;
        private System.Windows.Forms.TextBox tbVelocity;
        private System.Windows.Forms.TextBox tbDistance;
        private System.Windows.Forms.Button bInchPos;
        private System.Windows.Forms.Button bInchNeg;
        private System.Windows.Forms.Label lbConfigMode;
        private System.Windows.Forms.GroupBox gbRead;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.TextBox tbPreparedValue;
        private System.Windows.Forms.TextBox tbValue;
        private System.Windows.Forms.TextBox tbParameter;
        private System.Windows.Forms.Button btWrite;
        private System.Windows.Forms.ImageList ilRight;
        private System.Windows.Forms.ImageList ilLeft;
        private System.Windows.Forms.Label lbCompilerVersion;

		public CommissioningPage(ISMDeviceContext smc)
		{
			InitializeComponent();
			m_smc = smc;
            m_ovrs = new List<IOnlineVarRef>();
			m_bIsHidden = true;
			
            // Must follow InitializeComponent, which is where oc is constructed.
            oc.Initialize(m_smc);

			m_appStateWatcher = new AppStateWatcher(smc);
			m_appStateWatcher.AfterLogin += new AppStateWatcher.AppStateEventHandler(OnAfterLogin);
			m_appStateWatcher.AfterLogout += new AppStateWatcher.AppStateEventHandler(OnAfterLogout);
			
			// The login event has already passed if the user logged in before this page was built,
			// so the login handling runs directly.
			if (m_appStateWatcher.IsLoggedIn())
			    OnAfterLogin(this, EventArgs.Empty);
            else
            {
                // Not logged in: hide every group and show only the configuration-mode label.
                SetVisibility(false);
                lbConfigMode.Visible = true;
                lbCompilerVersion.Visible = false;
            }
		}
        /// <summary>
        /// Reports true unconditionally; this page has no required parameters to check.
        /// </summary>
        public bool AllNeededParamsPresent()
        {
            return true;
        }
        public void ReadParams()
        {
        }

        /// <summary>
        /// Copies a stored host parameter into the text box, then writes it to the controller
        /// variable through CheckAndWriteLREALValue. Passing null for the event args means invalid
        /// text cancels nothing. Any exception, such as a missing parameter, is swallowed and
        /// leaves the text box unchanged.
        /// </summary>
        private void ReadAndWriteParam(string stVar, TextBox tb, uint Param)
        {
            IConnector connector = m_smc.GetConnector(false);
            try
            {
                // Throws if the parameter is missing, which jumps to the empty catch and skips the
                // write.
                tb.Text = ((IDataElement)connector.HostParameterSet.GetParameter(Param)).Value;
                CheckAndWriteLREALValue(stVar, tb, Param, null);
            }
            catch
            {
            }
        }

		protected override void Dispose(bool disposing)
		{
			//Absungsroutine auf alle Fälle aufrufen, da in ihr auch Unsubscribes stattfinden!
			ReleaseWatches();
            // Only components created by the designer container are disposed here; watches were
            // released above.
            if( disposing && components != null) components.Dispose();
			base.Dispose (disposing);
        }


		#region { IEditorPage Member }

		/// <summary>
		/// Login and logout hooks of the page interface are left empty; the page reacts to the
		/// AppStateWatcher events instead.
		/// </summary>
		public void BeforeLogin()		
		{}

		public void AfterLogin()		
		{}

		public void BeforeLogout()		
		{}

		public Control Control
		{
			get { return this; }
		}

		public Icon Icon
		{
			// The page supplies no icon of its own.
			get { return null; }
		}

		public string PageName
		{
			get { return Resources.CommissioningPageName; }
		}

		public string PageIdentifier
		{
			// Fixed identifier for this page, independent of the localized PageName.
			get { return "SM_Commissioning"; }
		}
		#endregion

		#region Designer generated code
		/// <summary>
		/// Designer-built layout; sizes, positions and texts come from the resource file through
		/// ApplyResources. Each image list holds the off image at index 0 and the on image at index
		/// 1, which is the index UpdateButtonIcons sets.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CommissioningPage));
            this.gbControl = new System.Windows.Forms.GroupBox();
            this.pbPowerStatusOn = new System.Windows.Forms.PictureBox();
            this.pbPowerStatusOff = new System.Windows.Forms.PictureBox();
            this.bPower = new System.Windows.Forms.Button();
            this.ilPower = new System.Windows.Forms.ImageList(this.components);
            this.gbError = new System.Windows.Forms.GroupBox();
            this.pbError = new System.Windows.Forms.PictureBox();
            this.pbErrorFree = new System.Windows.Forms.PictureBox();
            this.bReset = new System.Windows.Forms.Button();
            this.ilReset = new System.Windows.Forms.ImageList(this.components);
            this.gbHoming = new System.Windows.Forms.GroupBox();
            this.pbHomeOn = new System.Windows.Forms.PictureBox();
            this.pbHomeOff = new System.Windows.Forms.PictureBox();
            this.bHome = new System.Windows.Forms.Button();
            this.ilHome = new System.Windows.Forms.ImageList(this.components);
            this.gbInch = new System.Windows.Forms.GroupBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.tbJerk = new System.Windows.Forms.TextBox();
            this.tbDeceleration = new System.Windows.Forms.TextBox();
            this.tbAcceleration = new System.Windows.Forms.TextBox();
            this.tbVelocity = new System.Windows.Forms.TextBox();
            this.tbDistance = new System.Windows.Forms.TextBox();
            this.bInchPos = new System.Windows.Forms.Button();
            this.ilRight = new System.Windows.Forms.ImageList(this.components);
            this.bInchNeg = new System.Windows.Forms.Button();
            this.ilLeft = new System.Windows.Forms.ImageList(this.components);
            this.lbConfigMode = new System.Windows.Forms.Label();
            this.gbRead = new System.Windows.Forms.GroupBox();
            this.label9 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.tbPreparedValue = new System.Windows.Forms.TextBox();
            this.tbValue = new System.Windows.Forms.TextBox();
            this.tbParameter = new System.Windows.Forms.TextBox();
            this.btWrite = new System.Windows.Forms.Button();
            this.oc = new PELTELOR.ElreVia.DeviceEditorSoftMotion.OnlineControl();
            this.lbCompilerVersion = new System.Windows.Forms.Label();
            this.gbControl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbPowerStatusOn)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbPowerStatusOff)).BeginInit();
            this.gbError.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbError)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbErrorFree)).BeginInit();
            this.gbHoming.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbHomeOn)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbHomeOff)).BeginInit();
            this.gbInch.SuspendLayout();
            this.gbRead.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbControl
            // 
            this.gbControl.Controls.Add(this.pbPowerStatusOn);
            this.gbControl.Controls.Add(this.pbPowerStatusOff);
            this.gbControl.Controls.Add(this.bPower);
            resources.ApplyResources(this.gbControl, "gbControl");
            this.gbControl.Name = "gbControl";
            this.gbControl.TabStop = false;
            // 
            // pbPowerStatusOn
            // 
            resources.ApplyResources(this.pbPowerStatusOn, "pbPowerStatusOn");
            this.pbPowerStatusOn.Name = "pbPowerStatusOn";
            this.pbPowerStatusOn.TabStop = false;
            // 
            // pbPowerStatusOff
            // 
            resources.ApplyResources(this.pbPowerStatusOff, "pbPowerStatusOff");
            this.pbPowerStatusOff.Name = "pbPowerStatusOff";
            this.pbPowerStatusOff.TabStop = false;
            // 
            // bPower
            // 
            resources.ApplyResources(this.bPower, "bPower");
            this.bPower.ImageList = this.ilPower;
            this.bPower.Name = "bPower";
            this.bPower.UseVisualStyleBackColor = true;
            this.bPower.Click += new System.EventHandler(this.bPower_Click);
            // 
            // ilPower
            // 
            this.ilPower.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilPower.ImageStream")));
            this.ilPower.TransparentColor = System.Drawing.Color.White;
            this.ilPower.Images.SetKeyName(0, "Element-Switch-PowerSwitch-Red-Off.bmp");
            this.ilPower.Images.SetKeyName(1, "Element-Switch-PowerSwitch-Red-On.bmp");
            // 
            // gbError
            // 
            this.gbError.Controls.Add(this.pbError);
            this.gbError.Controls.Add(this.pbErrorFree);
            this.gbError.Controls.Add(this.bReset);
            resources.ApplyResources(this.gbError, "gbError");
            this.gbError.Name = "gbError";
            this.gbError.TabStop = false;
            // 
            // pbError
            // 
            resources.ApplyResources(this.pbError, "pbError");
            this.pbError.Name = "pbError";
            this.pbError.TabStop = false;
            // 
            // pbErrorFree
            // 
            resources.ApplyResources(this.pbErrorFree, "pbErrorFree");
            this.pbErrorFree.Name = "pbErrorFree";
            this.pbErrorFree.TabStop = false;
            // 
            // bReset
            // 
            resources.ApplyResources(this.bReset, "bReset");
            this.bReset.ImageList = this.ilReset;
            this.bReset.Name = "bReset";
            this.bReset.UseVisualStyleBackColor = true;
            this.bReset.Click += new System.EventHandler(this.bReset_Click);
            // 
            // ilReset
            // 
            this.ilReset.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilReset.ImageStream")));
            this.ilReset.TransparentColor = System.Drawing.Color.White;
            this.ilReset.Images.SetKeyName(0, "Element-Switch-PushSwitch-Blue-Off.bmp");
            this.ilReset.Images.SetKeyName(1, "Element-Switch-PushSwitch-Blue-On.bmp");
            // 
            // gbHoming
            // 
            this.gbHoming.Controls.Add(this.pbHomeOn);
            this.gbHoming.Controls.Add(this.pbHomeOff);
            this.gbHoming.Controls.Add(this.bHome);
            resources.ApplyResources(this.gbHoming, "gbHoming");
            this.gbHoming.Name = "gbHoming";
            this.gbHoming.TabStop = false;
            // 
            // pbHomeOn
            // 
            resources.ApplyResources(this.pbHomeOn, "pbHomeOn");
            this.pbHomeOn.Name = "pbHomeOn";
            this.pbHomeOn.TabStop = false;
            // 
            // pbHomeOff
            // 
            resources.ApplyResources(this.pbHomeOff, "pbHomeOff");
            this.pbHomeOff.Name = "pbHomeOff";
            this.pbHomeOff.TabStop = false;
            // 
            // bHome
            // 
            resources.ApplyResources(this.bHome, "bHome");
            this.bHome.ImageList = this.ilHome;
            this.bHome.Name = "bHome";
            this.bHome.UseVisualStyleBackColor = true;
            this.bHome.Click += new System.EventHandler(this.bHome_Click);
            // 
            // ilHome
            // 
            this.ilHome.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilHome.ImageStream")));
            this.ilHome.TransparentColor = System.Drawing.Color.White;
            this.ilHome.Images.SetKeyName(0, "Element-Switch-PushSwitch-Blue-Off.bmp");
            this.ilHome.Images.SetKeyName(1, "Element-Switch-PushSwitch-Blue-On.bmp");
            // 
            // gbInch
            // 
            this.gbInch.Controls.Add(this.label5);
            this.gbInch.Controls.Add(this.label4);
            this.gbInch.Controls.Add(this.label3);
            this.gbInch.Controls.Add(this.label2);
            this.gbInch.Controls.Add(this.label1);
            this.gbInch.Controls.Add(this.tbJerk);
            this.gbInch.Controls.Add(this.tbDeceleration);
            this.gbInch.Controls.Add(this.tbAcceleration);
            this.gbInch.Controls.Add(this.tbVelocity);
            this.gbInch.Controls.Add(this.tbDistance);
            this.gbInch.Controls.Add(this.bInchPos);
            this.gbInch.Controls.Add(this.bInchNeg);
            resources.ApplyResources(this.gbInch, "gbInch");
            this.gbInch.Name = "gbInch";
            this.gbInch.TabStop = false;
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // tbJerk
            // 
            resources.ApplyResources(this.tbJerk, "tbJerk");
            this.tbJerk.Name = "tbJerk";
            this.tbJerk.Validating += new System.ComponentModel.CancelEventHandler(this.tbJerk_Validating);
            // 
            // tbDeceleration
            // 
            resources.ApplyResources(this.tbDeceleration, "tbDeceleration");
            this.tbDeceleration.Name = "tbDeceleration";
            this.tbDeceleration.Validating += new System.ComponentModel.CancelEventHandler(this.tbDeceleration_Validating);
            // 
            // tbAcceleration
            // 
            resources.ApplyResources(this.tbAcceleration, "tbAcceleration");
            this.tbAcceleration.Name = "tbAcceleration";
            this.tbAcceleration.Validating += new System.ComponentModel.CancelEventHandler(this.tbAcceleration_Validating);
            // 
            // tbVelocity
            // 
            resources.ApplyResources(this.tbVelocity, "tbVelocity");
            this.tbVelocity.Name = "tbVelocity";
            this.tbVelocity.Validating += new System.ComponentModel.CancelEventHandler(this.tbVelocity_Validating);
            // 
            // tbDistance
            // 
            resources.ApplyResources(this.tbDistance, "tbDistance");
            this.tbDistance.Name = "tbDistance";
            this.tbDistance.Validating += new System.ComponentModel.CancelEventHandler(this.tbDistance_Validating);
            // 
            // bInchPos
            // 
            resources.ApplyResources(this.bInchPos, "bInchPos");
            this.bInchPos.ImageList = this.ilRight;
            this.bInchPos.Name = "bInchPos";
            this.bInchPos.UseVisualStyleBackColor = true;
            this.bInchPos.MouseDown += new System.Windows.Forms.MouseEventHandler(this.bInchPos_Down);
            this.bInchPos.MouseUp += new System.Windows.Forms.MouseEventHandler(this.bInchPos_Up);
            // 
            // ilRight
            // 
            this.ilRight.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilRight.ImageStream")));
            this.ilRight.TransparentColor = System.Drawing.Color.White;
            this.ilRight.Images.SetKeyName(0, "Element-Switch-PushSwitch-Blue-Off-Right.bmp");
            this.ilRight.Images.SetKeyName(1, "Element-Switch-PushSwitch-Blue-Right.bmp");
            // 
            // bInchNeg
            // 
            resources.ApplyResources(this.bInchNeg, "bInchNeg");
            this.bInchNeg.ImageList = this.ilLeft;
            this.bInchNeg.Name = "bInchNeg";
            this.bInchNeg.UseVisualStyleBackColor = true;
            this.bInchNeg.MouseDown += new System.Windows.Forms.MouseEventHandler(this.bInchNeg_Down);
            this.bInchNeg.MouseUp += new System.Windows.Forms.MouseEventHandler(this.bInchNeg_Up);
            // 
            // ilLeft
            // 
            this.ilLeft.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilLeft.ImageStream")));
            this.ilLeft.TransparentColor = System.Drawing.Color.White;
            this.ilLeft.Images.SetKeyName(0, "Element-Switch-PushSwitch-Blue-Off-Left.bmp");
            this.ilLeft.Images.SetKeyName(1, "Element-Switch-PushSwitch-Blue-Left.bmp");
            // 
            // lbConfigMode
            // 
            resources.ApplyResources(this.lbConfigMode, "lbConfigMode");
            this.lbConfigMode.Name = "lbConfigMode";
            // 
            // gbRead
            // 
            this.gbRead.Controls.Add(this.label9);
            this.gbRead.Controls.Add(this.label10);
            this.gbRead.Controls.Add(this.label11);
            this.gbRead.Controls.Add(this.tbPreparedValue);
            this.gbRead.Controls.Add(this.tbValue);
            this.gbRead.Controls.Add(this.tbParameter);
            this.gbRead.Controls.Add(this.btWrite);
            resources.ApplyResources(this.gbRead, "gbRead");
            this.gbRead.Name = "gbRead";
            this.gbRead.TabStop = false;
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // label10
            // 
            resources.ApplyResources(this.label10, "label10");
            this.label10.Name = "label10";
            // 
            // label11
            // 
            resources.ApplyResources(this.label11, "label11");
            this.label11.Name = "label11";
            // 
            // tbPreparedValue
            // 
            resources.ApplyResources(this.tbPreparedValue, "tbPreparedValue");
            this.tbPreparedValue.Name = "tbPreparedValue";
            // 
            // tbValue
            // 
            resources.ApplyResources(this.tbValue, "tbValue");
            this.tbValue.Name = "tbValue";
            // 
            // tbParameter
            // 
            resources.ApplyResources(this.tbParameter, "tbParameter");
            this.tbParameter.Name = "tbParameter";
            this.tbParameter.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tbParameter_KeyDown);
            this.tbParameter.Validating += new System.ComponentModel.CancelEventHandler(this.tbParameter_Validating);
            // 
            // btWrite
            // 
            resources.ApplyResources(this.btWrite, "btWrite");
            this.btWrite.Name = "btWrite";
            this.btWrite.UseVisualStyleBackColor = true;
            this.btWrite.Click += new System.EventHandler(this.btWrite_Click);
            // 
            // oc
            // 
            resources.ApplyResources(this.oc, "oc");
            this.oc.Name = "oc";
            // 
            // lbCompilerVersion
            // 
            resources.ApplyResources(this.lbCompilerVersion, "lbCompilerVersion");
            this.lbCompilerVersion.Name = "lbCompilerVersion";
            // 
            // CommissioningPage
            // 
            this.Controls.Add(this.lbCompilerVersion);
            this.Controls.Add(this.gbRead);
            this.Controls.Add(this.lbConfigMode);
            this.Controls.Add(this.gbInch);
            this.Controls.Add(this.gbHoming);
            this.Controls.Add(this.gbError);
            this.Controls.Add(this.gbControl);
            this.Controls.Add(this.oc);
            this.Name = "CommissioningPage";
            resources.ApplyResources(this, "$this");
            this.gbControl.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pbPowerStatusOn)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbPowerStatusOff)).EndInit();
            this.gbError.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pbError)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbErrorFree)).EndInit();
            this.gbHoming.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pbHomeOn)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbHomeOff)).EndInit();
            this.gbInch.ResumeLayout(false);
            this.gbInch.PerformLayout();
            this.gbRead.ResumeLayout(false);
            this.gbRead.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

		#endregion

        #region Ehandling

		public bool IsHidden
		{
			get { return m_bIsHidden; }
			// Every change of the flag also suspends or resumes the watches, so a hidden page
			// stops receiving updates.
			set 
			{
				m_bIsHidden = value;
				UpdateWatchState(m_bIsHidden);
			}
		}

		/// <summary>
		/// When showing the page with no watches yet, creation is attempted here. CreateWatches
		/// creates nothing without a device and an application guid, so the next show tries again.
		/// </summary>
		private void UpdateWatchState(bool bIsHidden)
		{
			if(bIsHidden)
			{
				if(m_ovrs.Count > 0)
					OCH.SuspendWatches(m_ovrs);
				oc.SuspendWatches();
			}
			else
			{
				if (m_ovrs.Count > 0)
					OCH.ResumeWatches(m_ovrs);
				else
					CreateWatches();
				oc.ResumeWatches();
			}
		}

        /// <summary>
        /// Each command flag picks image 1 (on) or 0 (off) on its button. Each status flag shows
        /// exactly one of its two picture boxes, for example m_bError true shows pbError and hides
        /// pbErrorFree.
        /// </summary>
        private void UpdateButtonIcons()
        {
            bPower.ImageIndex = (m_bPowerCommand ? 1 : 0);
            pbPowerStatusOff.Visible = !m_bPowerStatus;
            pbPowerStatusOn.Visible = m_bPowerStatus;
            bReset.ImageIndex = (m_bResetCommand ? 1 : 0);
            pbErrorFree.Visible = !m_bError;
            pbError.Visible = m_bError;
            bHome.ImageIndex = (m_bHomeCommand ? 1 : 0);
            pbHomeOff.Visible = !m_bHomeBusy;
            pbHomeOn.Visible = m_bHomeBusy;
            bInchNeg.ImageIndex = (m_bInchNeg ? 1 : 0);
            bInchPos.ImageIndex = (m_bInchPos ? 1 : 0);
        }

        private bool IsLoggedIn()
        {
            return m_appStateWatcher.IsLoggedIn();
        }

		/// <summary>
		/// Shows the controls only when the application name contains the hidden commissioning
		/// marker and the compiler is at least 3.5.4.0. Otherwise it shows the warning label for
		/// whichever check failed.
		/// </summary>
		private void OnAfterLogin(object sender, EventArgs e)
		{
            string stAppName = SystemInstances.LanguageModelMgr.GetApplicationNameByGuid(m_smc.GetAppGuid());
			bool bShowCommissioning = ( stAppName != null && stAppName.Contains(SMConstants.HIDDENONLINECONFIGAPPLICATION));            
            bool showCommissioningForCompiler = General.CompilerVersionToUse >= new Version(3, 5, 4, 0);
			
			if( bShowCommissioning && showCommissioningForCompiler)
			{
                // Suppresses validation writes while the stored values are loaded and written once
                // by ReadAndWriteParam.
                m_xUpdateTextFields = true;
                ReadAndWriteParam("smci.Distance", tbDistance, DeviceParameter.COMM_INCH_DISTANCE);
                ReadAndWriteParam("smci.Velocity", tbVelocity, DeviceParameter.COMM_INCH_VELOCITY);
                ReadAndWriteParam("smci.Acceleration", tbAcceleration, DeviceParameter.COMM_INCH_ACCELERATION);
                ReadAndWriteParam("smci.Deceleration", tbDeceleration, DeviceParameter.COMM_INCH_DECELERATION);
                ReadAndWriteParam("smci.Jerk", tbJerk, DeviceParameter.COMM_INCH_JERK);
                // Both read and write parameter numbers are loaded from the same stored parameter
                // and share tbParameter. A stored "5" sends 5.0 to both mcrp and mcwp.
                ReadAndWriteParam("mcrp.ParameterNumber", tbParameter, DeviceParameter.COMM_MCRP_PARAM);
                ReadAndWriteParam("mcwp.ParameterNumber", tbParameter, DeviceParameter.COMM_MCRP_PARAM);
                ReadAndWriteParam("mcwp.Value", tbPreparedValue, DeviceParameter.COMM_MCWP_VALUE);
                m_xUpdateTextFields = false;
				
                // Watches are created only after the stored values have been written, so the first
                // monitored values already reflect them.
                CreateWatches();

                // hide configuration warning
                lbConfigMode.Visible = false;
                lbCompilerVersion.Visible = false;
                SetVisibility(true);
                return;
			}
			
			// show configuration warning
            lbConfigMode.Visible = !(bShowCommissioning);
            lbCompilerVersion.Visible = !(showCommissioningForCompiler);
            SetVisibility(false);
		}

        /// <summary>
        /// Shows or hides every functional group together, including oc; the warning labels are
        /// handled by the callers.
        /// </summary>
        private void SetVisibility(bool b)
        {
            gbControl.Visible = b;
            gbError.Visible = b;
            gbHoming.Visible = b;
            gbInch.Visible = b;
            gbRead.Visible = b;
            oc.Visible = b;
        }

		/// <summary>
		/// Only the power command is cleared here; the other flags keep their last values until
		/// later watch updates or clicks change them. Releasing empties m_ovrs, so the next login
		/// or show builds fresh watches.
		/// </summary>
		private void OnAfterLogout(object sender, EventArgs e)
		{
            SetVisibility(false);
			m_bPowerCommand = false;
			ReleaseWatches();
		}

		#endregion

		#region Watch handling

		/// <summary>
		/// Pairs each monitored variable with its handler. Several variables share a handler, for
		/// example mcr.Done and mcr.Error both go to OnResetDone, so success or failure both end
		/// the command. If watches already exist it does nothing, which makes repeated calls from
		/// login and show harmless.
		/// </summary>
		private void CreateWatches()
		{
			if (m_ovrs.Count == 0)
			{
				List<Tuple<string, OnlineVarRefEventHandler> > veInfos = new List<Tuple<string, OnlineVarRefEventHandler>>();
				
				veInfos.Add(Tuple.Create("mcp.Status", new OnlineVarRefEventHandler(OnPowerStatusChanged)));
                veInfos.Add(Tuple.Create("mcr.Done", new OnlineVarRefEventHandler(OnResetDone)));
                veInfos.Add(Tuple.Create("mcr.Error", new OnlineVarRefEventHandler(OnResetDone)));
                veInfos.Add(Tuple.Create("bError", new OnlineVarRefEventHandler(OnError)));
                veInfos.Add(Tuple.Create("mch.Done", new OnlineVarRefEventHandler(OnHomeDone)));
                veInfos.Add(Tuple.Create("mch.Busy", new OnlineVarRefEventHandler(OnHomeBusy)));
                veInfos.Add(Tuple.Create("mch.Error", new OnlineVarRefEventHandler(OnHomeDone)));
                veInfos.Add(Tuple.Create("mch.CommandAborted", new OnlineVarRefEventHandler(OnHomeDone)));
                veInfos.Add(Tuple.Create("smci.Distance", new OnlineVarRefEventHandler(OnInchDistance)));
                veInfos.Add(Tuple.Create("smci.Velocity", new OnlineVarRefEventHandler(OnInchVelocity)));
                veInfos.Add(Tuple.Create("smci.Acceleration", new OnlineVarRefEventHandler(OnInchAcceleration)));
                veInfos.Add(Tuple.Create("smci.Deceleration", new OnlineVarRefEventHandler(OnInchDeceleration)));
                veInfos.Add(Tuple.Create("smci.Jerk", new OnlineVarRefEventHandler(OnInchJerk)));
                veInfos.Add(Tuple.Create("mcwp.Done", new OnlineVarRefEventHandler(OnWriteDone)));
                veInfos.Add(Tuple.Create("mcwp.Error", new OnlineVarRefEventHandler(OnWriteDone)));
                veInfos.Add(Tuple.Create("mcrp.Value", new OnlineVarRefEventHandler(OnReadValue)));
                veInfos.Add(Tuple.Create("mcrp.Valid", new OnlineVarRefEventHandler(OnReadValid)));
                IDeviceObject target = m_smc.GetDevice(false);
				if (target != null)
				{
					Guid appGuid = m_smc.GetAppGuid();
					if (appGuid != Guid.Empty)
					{
						// Watches are created under the "_Comm_" instance of this device, the same
						// path every write in this page uses.
						m_ovrs.AddRange(OCH.CreateWatches(veInfos, m_smc, "_Comm_" + m_smc.GetDevice(false).MetaObject.Name));
					}
				}
			}
		}

		/// <summary>
		/// Clearing the list after releasing lets CreateWatches rebuild later and keeps a second
		/// release from touching old references.
		/// </summary>
		private void ReleaseWatches()
		{
			if (m_ovrs.Count > 0)
			{
				OCH.ReleaseWatches(m_ovrs);
				m_ovrs.Clear();
			}
		}
		#endregion

		#region NavigatorInfoProvider Members

		/// <summary>
		/// Tells the navigator that this page has an online mode.
		/// </summary>
		public bool HasOnlineMode
		{
			get { return true; }
		}

        #endregion

        #region Button handling

        /// <summary>
        /// The first power click, across all pages, asks for confirmation; any answer other than
        /// Yes leaves the command unchanged. Each accepted click toggles mcp.bRegulatorOn. The
        /// status picture follows mcp.Status through OnPowerStatusChanged, not this command.
        /// </summary>
        private void bPower_Click(object sender, EventArgs e)
        {
            if (!s_xWarningShowed)
            {
                if (SystemInstances.Engine.MessageService.Prompt(Resources.Info_Commissioning, PromptChoice.YesNo, PromptResult.No) != PromptResult.Yes)
                    return;
                s_xWarningShowed = true;
            }
            m_bPowerCommand = !m_bPowerCommand;
            Guid appGuid = m_smc.GetAppGuid();
            OCH.WriteValue("mcp.bRegulatorOn", appGuid, "_Comm_" + m_smc.GetDevice(false).MetaObject.Name, m_bPowerCommand);
            UpdateButtonIcons();
        }

        /// <summary>
        /// Sets mch.Execute to true. OnHomeDone sets it back to false when Done, Error or
        /// CommandAborted turns true, so the next click writes true again starting from false.
        /// </summary>
        private void bHome_Click(object sender, EventArgs e)
        {
            m_bHomeCommand = true;
            Guid appGuid = m_smc.GetAppGuid();
            OCH.WriteValue("mch.Execute", appGuid, "_Comm_" + m_smc.GetDevice(false).MetaObject.Name, true);
            UpdateButtonIcons();
        }

        /// <summary>
        /// Same pattern as homing: mcr.Execute stays true until OnResetDone sees mcr.Done or
        /// mcr.Error.
        /// </summary>
        private void bReset_Click(object sender, EventArgs e)
        {
            m_bResetCommand = true;
            Guid appGuid = m_smc.GetAppGuid();
            OCH.WriteValue("mcr.Execute", appGuid, "_Comm_" + m_smc.GetDevice(false).MetaObject.Name, true);
            UpdateButtonIcons();
        }

		/// <summary>
		/// Values are taken only from an active watch with no prepared value pending. The cast
		/// expects a boolean variable.
		/// </summary>
		void OnPowerStatusChanged(IOnlineVarRef varRef)
		{
			if (varRef.State == VarRefState.Active && varRef.PreparedValue == null)
			{
				m_bPowerStatus = (bool)varRef.Value;
				UpdateButtonIcons();
			}
		}

        /// <summary>
        /// The icons are refreshed on every notification, even when the guid is empty or the value
        /// is false.
        /// </summary>
        void OnResetDone(IOnlineVarRef varRef)
        {
            Guid appGuid = m_smc.GetAppGuid();
            if (appGuid != Guid.Empty)
                if (varRef.State == VarRefState.Active && varRef.PreparedValue == null)
                    if ((bool)varRef.Value == true)
                    {
                        m_bResetCommand = false;
                        OCH.WriteValue("mcr.Execute", appGuid, "_Comm_" + m_smc.GetDevice(false).MetaObject.Name, false);
                    }

            UpdateButtonIcons();
        }

        void OnHomeDone(IOnlineVarRef varRef)
        {
            Guid appGuid = m_smc.GetAppGuid();
            if (appGuid != Guid.Empty)
                if (varRef.State == VarRefState.Active && varRef.PreparedValue == null)
                    if ((bool)varRef.Value == true)
                    {
                        m_bHomeCommand = false;
                        OCH.WriteValue("mch.Execute", appGuid, "_Comm_" + m_smc.GetDevice(false).MetaObject.Name, false);
                    }

            UpdateButtonIcons();
        }

        /// <summary>
        /// Drives only the busy picture; the Execute handshake is handled in OnHomeDone.
        /// </summary>
        void OnHomeBusy(IOnlineVarRef varRef)
        {
            if (varRef.State == VarRefState.Active && varRef.PreparedValue == null)
            {
                m_bHomeBusy = (bool)varRef.Value;
                UpdateButtonIcons();
            }
        }

        void OnError(IOnlineVarRef varRef)
        {
            if (varRef.State == VarRefState.Active && varRef.PreparedValue == null)
            {
                m_bError = (bool)varRef.Value;
                UpdateButtonIcons();
            }
        }
		#endregion

        /// <summary>
        /// First reads the text as a real, then as an integer if that throws or gives a negative
        /// value, and accepts only values of 0 or more. "1.5" writes 1.5, and "abc" or "-2" cancels
        /// validation when e is given. Accepted text is also stored as an LREAL host parameter
        /// unless Param is 0. The original text is stored, not the converted number.
        /// </summary>
        private  void CheckAndWriteLREALValue(string stVar, TextBox tb, uint Param, System.ComponentModel.CancelEventArgs e)
        {
            TypeClass typeClass;
            object value;
            IConverterFromIEC converter = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
            bool bIsCorrect = false;
            double dValue=0;
            string stTextBoxValue = tb.Text;

            try
            {
                converter.GetReal(stTextBoxValue, out value, out typeClass);
                if ( (double)value >= 0.0 )
                {
                    dValue = (double)value;
                    bIsCorrect = true;
                }
            }
            catch
            {
            }

            if (!bIsCorrect)
            {
                try
                {
                    converter.GetInteger(stTextBoxValue, out value, out typeClass);
                    // Goes through the value's string form, so whatever integer type the converter
                    // returns ends up as a long.
                    long lValue = long.Parse(value.ToString());
                    if (lValue >= 0)
                    {
                        dValue = (double)lValue;
                        bIsCorrect = true;
                    }
                }
                catch
                {
                }
            }
            if (bIsCorrect)
            {
                Guid appGuid = m_smc.GetAppGuid();
                OCH.WriteValue(stVar, appGuid, "_Comm_" + m_smc.GetDevice(false).MetaObject.Name, dValue);
                if (Param != 0)
                    StoreSettingInParameter(Param, stVar, "std:LREAL", stTextBoxValue);
            }
            else
            {
                // A null e comes from ReadAndWriteParam, where an invalid stored value is simply
                // not written.
                if( e != null )
                    e.Cancel = true;
            }
        }

        /// <summary>
        /// Looks the parameter up through the connector obtained with false first. A connector
        /// obtained with true is requested only when something must change: either to add a missing
        /// parameter, which is created with no access rights and SetDownload(false), or to update a
        /// value whose text differs. Equal text is left alone, but "1" and "1.0" count as
        /// different.
        /// </summary>
        private void StoreSettingInParameter(uint Param, string stVar, string stType, string stValue)
        {
            IConnector connector = m_smc.GetConnector(false);
            if (connector != null)
            {
                IParameter4 parameter = connector.HostParameterSet.GetParameter(Param) as IParameter4;
                if (parameter == null)
                {
                    connector = m_smc.GetConnector(true);
                    parameter = connector.HostParameterSet.AddParameter(Param, "Commisioning." + stVar, AccessRight.None, AccessRight.None, ChannelType.None, stType ) as IParameter4;
                    if (parameter != null)
                    {
                        parameter.Value = stValue;
                        parameter.SetDownload(false);
                    }
                }
                else
                {
                    if ( parameter.Value != stValue )
                    {
                        connector = m_smc.GetConnector(true);		//connector in ClearArea änderbar, da bei echter Änderung gleich behandelt wie Clear
                        if (connector != null)
                        {
                            // Fetched again through the connector obtained with true, so the
                            // change goes to that parameter set.
                            parameter = connector.HostParameterSet.GetParameter(Param) as IParameter4;
                            if (parameter != null)
                                parameter.Value = stValue;
                        }
                    }
               }
            }
        }

        /// <summary>
        /// Each jog field validates and writes when it loses focus, unless the text was set by
        /// code.
        /// </summary>
        private void tbDistance_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if( m_xUpdateTextFields == false )
                CheckAndWriteLREALValue("smci.Distance", tbDistance, DeviceParameter.COMM_INCH_DISTANCE, e);
        }

        /// <summary>
        /// Same check-and-write as distance, for velocity.
        /// </summary>
        private void tbVelocity_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (m_xUpdateTextFields == false)
                CheckAndWriteLREALValue("smci.Velocity", tbVelocity, DeviceParameter.COMM_INCH_VELOCITY, e);
        }

        /// <summary>
        /// Same check-and-write as distance, for acceleration.
        /// </summary>
        private void tbAcceleration_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (m_xUpdateTextFields == false)
                CheckAndWriteLREALValue("smci.Acceleration", tbAcceleration, DeviceParameter.COMM_INCH_ACCELERATION, e);
        }

        /// <summary>
        /// Same check-and-write as distance, for deceleration.
        /// </summary>
        private void tbDeceleration_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (m_xUpdateTextFields == false)
                CheckAndWriteLREALValue("smci.Deceleration", tbDeceleration, DeviceParameter.COMM_INCH_DECELERATION, e);
        }

        /// <summary>
        /// Same check-and-write as distance, for jerk.
        /// </summary>
        private void tbJerk_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (m_xUpdateTextFields == false)
                CheckAndWriteLREALValue("smci.Jerk", tbJerk, DeviceParameter.COMM_INCH_JERK, e);
        }

        /// <summary>
        /// Formats a monitored number as a decimal LREAL. The flag is raised around the assignment
        /// so this text is not validated and written back. Conversion errors leave the previous
        /// text in place.
        /// </summary>
        private void SetMonitorValueIntoTextbox(TextBox tb, object o)
        {
            IConverterToIEC c = SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, DisplayMode.Decimal);
            m_xUpdateTextFields = true;
            try
            {
                tb.Text = c.GetReal(Convert.ToDouble(o), TypeClass.LReal);
            }
            catch
            {
            }
            m_xUpdateTextFields = false;
        }

        /// <summary>
        /// Monitored jog values overwrite the text box, so an edit that was not yet validated is
        /// replaced when the controller value arrives.
        /// </summary>
        void OnInchDistance(IOnlineVarRef varRef)
        {
            if (varRef.State == VarRefState.Active && varRef.PreparedValue == null)
                SetMonitorValueIntoTextbox(tbDistance, varRef.Value);
        }

        void OnInchVelocity(IOnlineVarRef varRef)
        {
            if (varRef.State == VarRefState.Active && varRef.PreparedValue == null)
                SetMonitorValueIntoTextbox(tbVelocity, varRef.Value);
        }
        void OnInchAcceleration(IOnlineVarRef varRef)
        {
            if (varRef.State == VarRefState.Active && varRef.PreparedValue == null)
                SetMonitorValueIntoTextbox(tbAcceleration, varRef.Value);
        }

        void OnInchDeceleration(IOnlineVarRef varRef)
        {
            if (varRef.State == VarRefState.Active && varRef.PreparedValue == null)
                SetMonitorValueIntoTextbox(tbDeceleration, varRef.Value);
        }

        void OnInchJerk(IOnlineVarRef varRef)
        {
            if (varRef.State == VarRefState.Active && varRef.PreparedValue == null)
                SetMonitorValueIntoTextbox(tbJerk, varRef.Value);
        }

        /// <summary>
        /// The jog buttons write true on mouse down and false on mouse up, so the axis is commanded
        /// only while the button is held. Without an application guid nothing is written, but the
        /// icons are still refreshed.
        /// </summary>
        private void bInchNeg_Down(object sender, EventArgs e)
        {
            Guid appGuid = m_smc.GetAppGuid();
            if (appGuid != Guid.Empty)
            {
                m_bInchNeg = true;
                OCH.WriteValue("smci.InchBackward", appGuid, "_Comm_" + m_smc.GetDevice(false).MetaObject.Name, m_bInchNeg);
            }
            UpdateButtonIcons();
        }

        /// <summary>
        /// Release of the backward jog button writes false.
        /// </summary>
        private void bInchNeg_Up(object sender, EventArgs e)
        {
            Guid appGuid = m_smc.GetAppGuid();
            if (appGuid != Guid.Empty)
            {
                m_bInchNeg = false;
                OCH.WriteValue("smci.InchBackward", appGuid, "_Comm_" + m_smc.GetDevice(false).MetaObject.Name, m_bInchNeg);
            }
            UpdateButtonIcons();
        }

        /// <summary>
        /// Forward jog mirrors the backward pair on smci.InchForward.
        /// </summary>
        private void bInchPos_Down(object sender, EventArgs e)
        {
            Guid appGuid = m_smc.GetAppGuid();
            if (appGuid != Guid.Empty)
            {
                m_bInchPos = true;
                OCH.WriteValue("smci.InchForward", appGuid, "_Comm_" + m_smc.GetDevice(false).MetaObject.Name, m_bInchPos);
            }
            UpdateButtonIcons();
        }

        /// <summary>
        /// Release of the forward jog button writes false.
        /// </summary>
        private void bInchPos_Up(object sender, EventArgs e)
        {
            Guid appGuid = m_smc.GetAppGuid();
            if (appGuid != Guid.Empty)
            {
                m_bInchPos = false;
                OCH.WriteValue("smci.InchForward", appGuid, "_Comm_" + m_smc.GetDevice(false).MetaObject.Name, m_bInchPos);
            }
            UpdateButtonIcons();
        }

        /// <summary>
        /// Acts only while a write started by btWrite_Click is pending. It then clears mcwp.Execute
        /// and m_bWriteCommand, so the next click can start a new write.
        /// </summary>
        private void OnWriteDone(IOnlineVarRef varRef)
        {
            Guid appGuid = m_smc.GetAppGuid();
            if (appGuid != Guid.Empty && m_bWriteCommand)
                if (varRef.State == VarRefState.Active && varRef.PreparedValue == null)
                    if ((bool) varRef.Value == true)
                    {
                        m_bWriteCommand = false;
                        OCH.WriteValue("mcwp.Execute", appGuid, "_Comm_" + m_smc.GetDevice(false).MetaObject.Name, false);
                    }
        }

        /// <summary>
        /// Shows the read parameter's value; tbValue's visibility is driven separately by
        /// mcrp.Valid.
        /// </summary>
        void OnReadValue(IOnlineVarRef varRef)
        {
            Guid appGuid = m_smc.GetAppGuid();
            if (appGuid != Guid.Empty)
            if (varRef.State == VarRefState.Active && varRef.PreparedValue == null)
                SetMonitorValueIntoTextbox(tbValue, varRef.Value);
        }

        /// <summary>
        /// Hides the read value while the controller reports it as not valid.
        /// </summary>
        void OnReadValid(IOnlineVarRef varRef)
        {
            if (varRef.State == VarRefState.Active && varRef.PreparedValue == null)
                tbValue.Visible = (bool) varRef.Value;
        }

        /// <summary>
        /// Ignored while a write is pending. A local CancelEventArgs tells whether tbPreparedValue
        /// was accepted; only then is mcwp.Execute set and the pending flag raised. Invalid text
        /// writes nothing.
        /// </summary>
        private void btWrite_Click(object sender, EventArgs e)
        {
            Guid appGuid = m_smc.GetAppGuid();
            if (appGuid != Guid.Empty && !m_bWriteCommand)
            {
                System.ComponentModel.CancelEventArgs ce = new System.ComponentModel.CancelEventArgs();
                CheckAndWriteLREALValue("mcwp.Value", tbPreparedValue, DeviceParameter.COMM_MCWP_VALUE, ce);
                if (!ce.Cancel)
                {
                    OCH.WriteValue("mcwp.Execute", appGuid, "_Comm_" + m_smc.GetDevice(false).MetaObject.Name, true);
                    m_bWriteCommand = true;
                }
            }
            UpdateButtonIcons();
        }

        /// <summary>
        /// Leaving the parameter field applies the number the same way Enter does.
        /// </summary>
        private void tbParameter_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ActivateParameterInput();
        }

        /// <summary>
        /// Reads the text as an integer, stores it as a UDINT host parameter, then sends it to both
        /// the write and read blocks, so "12" selects parameter 12 for both. Negative numbers are
        /// not rejected here. If parsing or storing throws, the remaining writes are skipped.
        /// </summary>
        private void ActivateParameterInput()
        {
            TypeClass typeClass;
            object value;

            if (m_xUpdateTextFields == false)
            {
                IConverterFromIEC converter = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
                bool bIsCorrect = false;
                long lValue = 0;
                string stParamValue = tbParameter.Text;

                if (bIsCorrect == false)
                {
                    Guid appGuid = m_smc.GetAppGuid();
                    try
                    {
                            converter.GetInteger(stParamValue, out value, out typeClass);
                            lValue = long.Parse(value.ToString());
                            StoreSettingInParameter(DeviceParameter.COMM_MCRP_PARAM, "mcrp.ParameterNumber", "std:UDINT", stParamValue);
                            OCH.WriteValue("mcwp.ParameterNumber", appGuid, "_Comm_" + m_smc.GetDevice(false).MetaObject.Name, lValue);
                            OCH.WriteValue("mcrp.ParameterNumber", appGuid, "_Comm_" + m_smc.GetDevice(false).MetaObject.Name, lValue);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Enter applies the number without leaving the field; leaving afterwards applies it again
        /// through Validating.
        /// </summary>
        private void tbParameter_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                ActivateParameterInput();
            }
        }

    }

}
