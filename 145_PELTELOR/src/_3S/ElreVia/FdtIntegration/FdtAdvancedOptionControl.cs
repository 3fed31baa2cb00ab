/*
 * Shows a modal dialog that copies a set of advanced FDT options into checkboxes and spin boxes,
 * lets the user edit them, and returns them through the AdvancedOptions property. The constructor
 * first loads the passed values. It then lets OEM customization entries read from the engine
 * override and lock some of them. The instance-restriction checkbox decides whether the maximum
 * count, minimum memory and unlock controls can be edited, both when the dialog opens and on every
 * toggle. The OK and Cancel buttons set DialogResult, and the caller reads AdvancedOptions to get
 * the control state at that moment.
 */
namespace PELTELOR.ElreVia.FdtIntegration
{
    using PELTELOR.ElreVia.Core;
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using System.ComponentModel;

    /// <summary>
    /// Dialog for editing "advanced" options in the FDT plugin.
    /// </summary>
    public class FdtAdvancedOptionControl : System.Windows.Forms.Form
    {
        private System.ComponentModel.Container components = null;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.CheckBox _cbEnableDtmErrorPopups;
        private System.Windows.Forms.CheckBox _cbDownloadDtmsBeforeLogin;
        private System.Windows.Forms.CheckBox _cbSetDtmsOfflineAfterLogout;
        private System.Windows.Forms.CheckBox _cbVerboseMode;
        private System.Windows.Forms.CheckBox _cbFdtUserMgr;
        private System.Windows.Forms.CheckBox _cbCreateTemporaryDevdescFiles;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Button _cancelButton;
        private System.Windows.Forms.Button _okButton;
        private System.Windows.Forms.CheckBox _cbRestrictInstanceCount;
        private System.Windows.Forms.NumericUpDown _numMaxNumber;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label _lbOpenProject;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.NumericUpDown _numMinMemory;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.CheckBox _cbUnlockWhenEditorClosed;
        /// <summary>
        /// The getter overwrites and returns this one instance on every read. Any field it does not
        /// set keeps the default from this construction, because the constructor only reads its
        /// argument and never stores it.
        /// </summary>
        private FdtOptionControl.AdvancedOptions _advOptions = new FdtOptionControl.AdvancedOptions();

        public FdtAdvancedOptionControl(FdtOptionControl.AdvancedOptions advOptions)
        {
            // This must run first so the controls exist. It also sets the designer ranges: max
            // count 1..255, starting at 2, and min memory 0..1024 in steps of 64, starting at 256.
            InitializeComponent();

            _cbCreateTemporaryDevdescFiles.Checked = advOptions.CreateTemporaryDevdescFiles;
            _cbDownloadDtmsBeforeLogin.Checked = advOptions.DownloadDtmsBeforeLogin;
            _cbEnableDtmErrorPopups.Checked = advOptions.EnableDtmErrorPopups;
            _cbFdtUserMgr.Checked = advOptions.FdtUserManagement;
            _cbSetDtmsOfflineAfterLogout.Checked = advOptions.SetDtmsOfflineAfterLogout;
            _cbVerboseMode.Checked = advOptions.VerboseMode;
            _cbRestrictInstanceCount.Checked = advOptions.RestrictDtmInstanceCount;
            // Value is set while Maximum is still the designer's 255, so a stored count outside
            // 1..255 throws. Lowering Maximum on the next line clamps Value: a value of 10 with a
            // configurable limit of 4 becomes 4.
            _numMaxNumber.Value = advOptions.MaxNumberOfDtms;
            _numMaxNumber.Maximum = DtmInstanceController.MaxNumberOfDtmInstancesConfigurable;
            // NumericUpDown throws ArgumentOutOfRangeException if MinMemory lies outside 0..1024.
            _numMinMemory.Value = advOptions.MinMemory;
            _cbUnlockWhenEditorClosed.Checked = advOptions.UnlockWhenEditorIsClosed;
            _lbOpenProject.Visible = false;
            if (PELTELOR.ElreVia.Core.SystemInstances.Engine.Projects.PrimaryProject != null)
                _lbOpenProject.Visible = true;
            bool bOemValue = false;
            // When the OEM entry exists, its value replaces the passed option and the checkbox is
            // locked, so the getter reports the OEM value.
            if (UseOemValueForTemporaryDevdescCreation(out bOemValue))
            {
                _cbCreateTemporaryDevdescFiles.Enabled = false;
                _cbCreateTemporaryDevdescFiles.Checked = bOemValue;
            }
            if (UseOemValueForDtmInstanceRestriction(out bOemValue))
            {
                _cbRestrictInstanceCount.Enabled = false;
                // Setting Checked can raise CheckedChanged, which re-enables the dependent
                // controls. The disabling lines must therefore follow it.
                _cbRestrictInstanceCount.Checked = bOemValue;
                _numMaxNumber.Enabled = false;
                _numMinMemory.Enabled = false;
                _cbUnlockWhenEditorClosed.Enabled = false;
            }
            else
            {
                // This repeats the handler because CheckedChanged fires only when Checked changes.
                // An unchecked stored value leaves the box at its unchecked default, so without
                // this the dependent controls would stay enabled.
                if (_cbRestrictInstanceCount.Checked)
                {
                    _numMaxNumber.Enabled = true;
                    _numMinMemory.Enabled = true;
                    _cbUnlockWhenEditorClosed.Enabled = true;
                }
                else
                {
                    _numMaxNumber.Enabled = false;
                    _numMinMemory.Enabled = false;
                    _cbUnlockWhenEditorClosed.Enabled = false;
                }
            }
            // The checkbox is forced to false only when the OEM entry exists and is true. It is
            // cleared as well as locked so the getter returns false.
            if (DisableFdtUserManagement())
            {
                _cbFdtUserMgr.Enabled = false;
                _cbFdtUserMgr.Checked = false;
            }
        }

        /// <summary>
        /// Each read copies the current control state. The decimal values are cast to int. ReadOnly
        /// spin boxes change only through their buttons, so the values stay whole numbers.
        /// </summary>
        public FdtOptionControl.AdvancedOptions AdvancedOptions
        {
            get
            {
                _advOptions.CreateTemporaryDevdescFiles = _cbCreateTemporaryDevdescFiles.Checked;
                _advOptions.DownloadDtmsBeforeLogin = _cbDownloadDtmsBeforeLogin.Checked;
                _advOptions.EnableDtmErrorPopups = _cbEnableDtmErrorPopups.Checked;
                _advOptions.FdtUserManagement = _cbFdtUserMgr.Checked;
                _advOptions.SetDtmsOfflineAfterLogout = _cbSetDtmsOfflineAfterLogout.Checked;
                _advOptions.VerboseMode = _cbVerboseMode.Checked;
                _advOptions.RestrictDtmInstanceCount = _cbRestrictInstanceCount.Checked;
                _advOptions.UnlockWhenEditorIsClosed = _cbUnlockWhenEditorClosed.Checked;
                _advOptions.MaxNumberOfDtms = (int)_numMaxNumber.Value;
                _advOptions.MinMemory = (int)_numMinMemory.Value;
                return _advOptions;
            }
        }

        /// <summary>
        /// Wired in InitializeComponent. It keeps the three dependent controls enabled exactly when
        /// the checkbox is checked.
        /// </summary>
        private void _cbRestrictInstanceCount_CheckedChanged(object sender, EventArgs e)
        {
            if (_cbRestrictInstanceCount.Checked)
            {
                _numMaxNumber.Enabled = true;
                _numMinMemory.Enabled = true;
                _cbUnlockWhenEditorClosed.Enabled = true;
            }
            else
            {
                _numMaxNumber.Enabled = false;
                _numMinMemory.Enabled = false;
                _cbUnlockWhenEditorClosed.Enabled = false;
            }
        }

        /// <summary>
        /// Returns true only when the engine implements IEngine3 and the
        /// FDT/DisableFdtUserManagement entry exists and reads true. A missing entry or an engine
        /// without IEngine3 yields false.
        /// </summary>
        private bool DisableFdtUserManagement()
        {
            bool bDisableFdtUserManagement = false;
            if (PELTELOR.ElreVia.Core.SystemInstances.Engine is PELTELOR.ElreVia.Core.IEngine3)
            {
                if (((PELTELOR.ElreVia.Core.IEngine3)PELTELOR.ElreVia.Core.SystemInstances.Engine).OEMCustomization.HasValue("FDT", "DisableFdtUserManagement"))
                {
                    bDisableFdtUserManagement = ((PELTELOR.ElreVia.Core.IEngine3)PELTELOR.ElreVia.Core.SystemInstances.Engine).OEMCustomization.GetBoolValue("FDT", "DisableFdtUserManagement");
                }
            }
            return bDisableFdtUserManagement;
        }

        /// <summary>
        /// The return value says whether the FDT/DtmInstanceRestriction entry exists. bOemValue
        /// holds that entry's value, or false when the return is false.
        /// </summary>
        private bool UseOemValueForDtmInstanceRestriction(out bool bOemValue)
        {
            bool bUseOemValue = false;
            bOemValue = false;
            if (PELTELOR.ElreVia.Core.SystemInstances.Engine is PELTELOR.ElreVia.Core.IEngine3)
            {
                if (((PELTELOR.ElreVia.Core.IEngine3)PELTELOR.ElreVia.Core.SystemInstances.Engine).OEMCustomization.HasValue("FDT", "DtmInstanceRestriction"))
                {
                    bUseOemValue = true;
                    bOemValue = ((PELTELOR.ElreVia.Core.IEngine3)PELTELOR.ElreVia.Core.SystemInstances.Engine).OEMCustomization.GetBoolValue("FDT", "DtmInstanceRestriction");
                }
            }
            return bUseOemValue;
        }

        /// <summary>
        /// Same pattern as the instance-restriction lookup, applied to the
        /// FDT/TemporaryDevdescCreation entry.
        /// </summary>
        private bool UseOemValueForTemporaryDevdescCreation(out bool bOemValue)
        {
            bool bUseOemValue = false;
            bOemValue = false;
            if (PELTELOR.ElreVia.Core.SystemInstances.Engine is PELTELOR.ElreVia.Core.IEngine3)
            {
                if (((PELTELOR.ElreVia.Core.IEngine3)PELTELOR.ElreVia.Core.SystemInstances.Engine).OEMCustomization.HasValue("FDT", "TemporaryDevdescCreation"))
                {
                    bUseOemValue = true;
                    bOemValue = ((PELTELOR.ElreVia.Core.IEngine3)PELTELOR.ElreVia.Core.SystemInstances.Engine).OEMCustomization.GetBoolValue("FDT", "TemporaryDevdescCreation");
                }
            }
            return bUseOemValue;
        }

        protected override void Dispose( bool disposing )
        {
            // When called from the finalizer, disposing is false and the managed components are
            // left alone.
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Text, positions and sizes come from the form's resources. Both buttons set DialogResult,
        /// which closes the modal dialog. CancelButton maps Escape to Cancel. The dialog is
        /// fixed-size, stays on top and does not appear in the taskbar.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FdtAdvancedOptionControl));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this._cbDownloadDtmsBeforeLogin = new System.Windows.Forms.CheckBox();
            this._cbSetDtmsOfflineAfterLogout = new System.Windows.Forms.CheckBox();
            this._cbFdtUserMgr = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this._numMinMemory = new System.Windows.Forms.NumericUpDown();
            this._lbOpenProject = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this._numMaxNumber = new System.Windows.Forms.NumericUpDown();
            this._cbRestrictInstanceCount = new System.Windows.Forms.CheckBox();
            this._cbEnableDtmErrorPopups = new System.Windows.Forms.CheckBox();
            this._cbVerboseMode = new System.Windows.Forms.CheckBox();
            this._cbCreateTemporaryDevdescFiles = new System.Windows.Forms.CheckBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this._cancelButton = new System.Windows.Forms.Button();
            this._okButton = new System.Windows.Forms.Button();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this._cbUnlockWhenEditorClosed = new System.Windows.Forms.CheckBox();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._numMinMemory)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._numMaxNumber)).BeginInit();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this._cbDownloadDtmsBeforeLogin);
            this.groupBox1.Controls.Add(this._cbSetDtmsOfflineAfterLogout);
            this.groupBox1.Controls.Add(this._cbFdtUserMgr);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // _cbDownloadDtmsBeforeLogin
            // 
            resources.ApplyResources(this._cbDownloadDtmsBeforeLogin, "_cbDownloadDtmsBeforeLogin");
            this._cbDownloadDtmsBeforeLogin.Name = "_cbDownloadDtmsBeforeLogin";
            // 
            // _cbSetDtmsOfflineAfterLogout
            // 
            resources.ApplyResources(this._cbSetDtmsOfflineAfterLogout, "_cbSetDtmsOfflineAfterLogout");
            this._cbSetDtmsOfflineAfterLogout.Name = "_cbSetDtmsOfflineAfterLogout";
            // 
            // _cbFdtUserMgr
            // 
            resources.ApplyResources(this._cbFdtUserMgr, "_cbFdtUserMgr");
            this._cbFdtUserMgr.Name = "_cbFdtUserMgr";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // _numMinMemory
            // 
            this._numMinMemory.Increment = new decimal(new int[] {
            64,
            0,
            0,
            0});
            resources.ApplyResources(this._numMinMemory, "_numMinMemory");
            this._numMinMemory.Maximum = new decimal(new int[] {
            1024,
            0,
            0,
            0});
            this._numMinMemory.Name = "_numMinMemory";
            this._numMinMemory.ReadOnly = true;
            this._numMinMemory.Value = new decimal(new int[] {
            256,
            0,
            0,
            0});
            // 
            // _lbOpenProject
            // 
            resources.ApplyResources(this._lbOpenProject, "_lbOpenProject");
            this._lbOpenProject.ForeColor = System.Drawing.SystemColors.HotTrack;
            this._lbOpenProject.Name = "_lbOpenProject";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // _numMaxNumber
            // 
            resources.ApplyResources(this._numMaxNumber, "_numMaxNumber");
            this._numMaxNumber.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this._numMaxNumber.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this._numMaxNumber.Name = "_numMaxNumber";
            this._numMaxNumber.ReadOnly = true;
            this._numMaxNumber.Value = new decimal(new int[] {
            2,
            0,
            0,
            0});
            // 
            // _cbRestrictInstanceCount
            // 
            resources.ApplyResources(this._cbRestrictInstanceCount, "_cbRestrictInstanceCount");
            this._cbRestrictInstanceCount.Name = "_cbRestrictInstanceCount";
            this._cbRestrictInstanceCount.UseVisualStyleBackColor = true;
            this._cbRestrictInstanceCount.CheckedChanged += new System.EventHandler(this._cbRestrictInstanceCount_CheckedChanged);
            // 
            // _cbEnableDtmErrorPopups
            // 
            resources.ApplyResources(this._cbEnableDtmErrorPopups, "_cbEnableDtmErrorPopups");
            this._cbEnableDtmErrorPopups.Name = "_cbEnableDtmErrorPopups";
            // 
            // _cbVerboseMode
            // 
            resources.ApplyResources(this._cbVerboseMode, "_cbVerboseMode");
            this._cbVerboseMode.Name = "_cbVerboseMode";
            // 
            // _cbCreateTemporaryDevdescFiles
            // 
            resources.ApplyResources(this._cbCreateTemporaryDevdescFiles, "_cbCreateTemporaryDevdescFiles");
            this._cbCreateTemporaryDevdescFiles.Name = "_cbCreateTemporaryDevdescFiles";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this._cbEnableDtmErrorPopups);
            this.groupBox2.Controls.Add(this._cbCreateTemporaryDevdescFiles);
            this.groupBox2.Controls.Add(this._cbVerboseMode);
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // _cancelButton
            // 
            this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this._cancelButton, "_cancelButton");
            this._cancelButton.Name = "_cancelButton";
            // 
            // _okButton
            // 
            this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this._okButton, "_okButton");
            this._okButton.Name = "_okButton";
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this._cbUnlockWhenEditorClosed);
            this.groupBox3.Controls.Add(this.label2);
            this.groupBox3.Controls.Add(this._lbOpenProject);
            this.groupBox3.Controls.Add(this._numMinMemory);
            this.groupBox3.Controls.Add(this._cbRestrictInstanceCount);
            this.groupBox3.Controls.Add(this._numMaxNumber);
            this.groupBox3.Controls.Add(this.label1);
            resources.ApplyResources(this.groupBox3, "groupBox3");
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.TabStop = false;
            // 
            // _cbUnlockWhenEditorClosed
            // 
            resources.ApplyResources(this._cbUnlockWhenEditorClosed, "_cbUnlockWhenEditorClosed");
            this._cbUnlockWhenEditorClosed.Name = "_cbUnlockWhenEditorClosed";
            // 
            // FdtAdvancedOptionControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._cancelButton;
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this._cancelButton);
            this.Controls.Add(this._okButton);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FdtAdvancedOptionControl";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.groupBox1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._numMinMemory)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._numMaxNumber)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.ResumeLayout(false);

        }
    }
}
