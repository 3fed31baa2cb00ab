namespace PELTELOR.ElreVia.Ethercat
{
    partial class EthercatSlaveEditorPage
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>

        private System.ComponentModel.IContainer components;

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EthercatSlaveEditorPage));
            this._numAutoIncAdr = new System.Windows.Forms.NumericUpDown();
            this._numETCAdr = new System.Windows.Forms.NumericUpDown();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this._grpDistributedClock = new System.Windows.Forms.GroupBox();
            this.label7 = new System.Windows.Forms.Label();
            this._cbSelectDC = new System.Windows.Forms.ComboBox();
            this._grpSync1 = new System.Windows.Forms.GroupBox();
            this._numShiftTime1 = new System.Windows.Forms.NumericUpDown();
            this.label9 = new System.Windows.Forms.Label();
            this._numCycleTimeSync1 = new System.Windows.Forms.NumericUpDown();
            this._cbSync1UnitCycle = new System.Windows.Forms.ComboBox();
            this._rbSync1UserDefined = new System.Windows.Forms.RadioButton();
            this._rbSync1UnitCycle = new System.Windows.Forms.RadioButton();
            this.label3 = new System.Windows.Forms.Label();
            this._ckbSync1 = new System.Windows.Forms.CheckBox();
            this.label6 = new System.Windows.Forms.Label();
            this._tbCycleTime = new System.Windows.Forms.TextBox();
            this._ckbDCEnable = new System.Windows.Forms.CheckBox();
            this._grpSync0 = new System.Windows.Forms.GroupBox();
            this._numShiftTime0 = new System.Windows.Forms.NumericUpDown();
            this.label8 = new System.Windows.Forms.Label();
            this._numCycleTimeSync0 = new System.Windows.Forms.NumericUpDown();
            this._cbSync0UnitCycle = new System.Windows.Forms.ComboBox();
            this._rbSync0UserDefined = new System.Windows.Forms.RadioButton();
            this._rbSync0UnitCycle = new System.Windows.Forms.RadioButton();
            this.label4 = new System.Windows.Forms.Label();
            this._ckBSync0 = new System.Windows.Forms.CheckBox();
            this._tbSlaveState = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this._ckbExpert = new System.Windows.Forms.CheckBox();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this._ckbOptional = new System.Windows.Forms.CheckBox();
            this._ckbProductID = new System.Windows.Forms.CheckBox();
            this._ckbVendorID = new System.Windows.Forms.CheckBox();
            this._gbStartCheck = new System.Windows.Forms.GroupBox();
            this._cbRevisionNbr = new System.Windows.Forms.ComboBox();
            this._ckbRevisionNbr = new System.Windows.Forms.CheckBox();
            this._gBTimeouts = new System.Windows.Forms.GroupBox();
            this._lblms3 = new System.Windows.Forms.Label();
            this._lblPreop = new System.Windows.Forms.Label();
            this._numPreopSafe = new System.Windows.Forms.NumericUpDown();
            this._lblms2 = new System.Windows.Forms.Label();
            this._lblInit = new System.Windows.Forms.Label();
            this._numInitPreop = new System.Windows.Forms.NumericUpDown();
            this._lblms1 = new System.Windows.Forms.Label();
            this._lblSDO = new System.Windows.Forms.Label();
            this._numSDOAccess = new System.Windows.Forms.NumericUpDown();
            this._gbCyclicUnitControl = new System.Windows.Forms.GroupBox();
            this._ckbLatchUnit1 = new System.Windows.Forms.CheckBox();
            this._ckbLatchUnit0 = new System.Windows.Forms.CheckBox();
            this._ckbCyclicUnit = new System.Windows.Forms.CheckBox();
            this.panel3 = new System.Windows.Forms.Panel();
            this._panelStationAlias = new System.Windows.Forms.Panel();
            this._grpStationAlias = new System.Windows.Forms.GroupBox();
            this._lblActualAddress = new System.Windows.Forms.Label();
            this._tbActualAddress = new System.Windows.Forms.TextBox();
            this._btWriteEEprom = new System.Windows.Forms.Button();
            this._ckbStationAlias = new System.Windows.Forms.CheckBox();
            this._numStationAlias = new System.Windows.Forms.NumericUpDown();
            this._panelExpert = new System.Windows.Forms.Panel();
            this._grpWatchdog = new System.Windows.Forms.GroupBox();
            this.label13 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this._tbReg420 = new System.Windows.Forms.TextBox();
            this.label11 = new System.Windows.Forms.Label();
            this._tbReg410 = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this._numReg420 = new System.Windows.Forms.NumericUpDown();
            this._ckbRegister420 = new System.Windows.Forms.CheckBox();
            this._numReg410 = new System.Windows.Forms.NumericUpDown();
            this._ckbRegister410 = new System.Windows.Forms.CheckBox();
            this._numReg400 = new System.Windows.Forms.NumericUpDown();
            this._ckbRegister400 = new System.Windows.Forms.CheckBox();
            this._panelDiagnosis = new System.Windows.Forms.Panel();
            this._panelSettings = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this._numAutoIncAdr)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._numETCAdr)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.groupBox1.SuspendLayout();
            this._grpDistributedClock.SuspendLayout();
            this._grpSync1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._numShiftTime1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._numCycleTimeSync1)).BeginInit();
            this._grpSync0.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._numShiftTime0)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._numCycleTimeSync0)).BeginInit();
            this.groupBox3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.groupBox5.SuspendLayout();
            this._gbStartCheck.SuspendLayout();
            this._gBTimeouts.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._numPreopSafe)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._numInitPreop)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._numSDOAccess)).BeginInit();
            this._gbCyclicUnitControl.SuspendLayout();
            this.panel3.SuspendLayout();
            this._panelStationAlias.SuspendLayout();
            this._grpStationAlias.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._numStationAlias)).BeginInit();
            this._panelExpert.SuspendLayout();
            this._grpWatchdog.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._numReg420)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._numReg410)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._numReg400)).BeginInit();
            this._panelDiagnosis.SuspendLayout();
            this._panelSettings.SuspendLayout();
            this.SuspendLayout();
            // 
            // _numAutoIncAdr
            // 
            resources.ApplyResources(this._numAutoIncAdr, "_numAutoIncAdr");
            this._numAutoIncAdr.Name = "_numAutoIncAdr";
            this._numAutoIncAdr.TextChanged += new System.EventHandler(this._tbAutoIncAdr_TextChanged);
            // 
            // _numETCAdr
            // 
            resources.ApplyResources(this._numETCAdr, "_numETCAdr");
            this._numETCAdr.Name = "_numETCAdr";
            this._numETCAdr.TextChanged += new System.EventHandler(this._tbETCAdr_TextChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this._numAutoIncAdr);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this._numETCAdr);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // _grpDistributedClock
            // 
            this._grpDistributedClock.Controls.Add(this.label7);
            this._grpDistributedClock.Controls.Add(this._cbSelectDC);
            this._grpDistributedClock.Controls.Add(this._grpSync1);
            this._grpDistributedClock.Controls.Add(this.label6);
            this._grpDistributedClock.Controls.Add(this._tbCycleTime);
            this._grpDistributedClock.Controls.Add(this._ckbDCEnable);
            this._grpDistributedClock.Controls.Add(this._grpSync0);
            resources.ApplyResources(this._grpDistributedClock, "_grpDistributedClock");
            this._grpDistributedClock.Name = "_grpDistributedClock";
            this._grpDistributedClock.TabStop = false;
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // _cbSelectDC
            // 
            this._cbSelectDC.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._cbSelectDC.FormattingEnabled = true;
            resources.ApplyResources(this._cbSelectDC, "_cbSelectDC");
            this._cbSelectDC.Name = "_cbSelectDC";
            this._cbSelectDC.SelectedIndexChanged += new System.EventHandler(this._cbSelectDC_SelectedIndexChanged);
            // 
            // _grpSync1
            // 
            this._grpSync1.Controls.Add(this._numShiftTime1);
            this._grpSync1.Controls.Add(this.label9);
            this._grpSync1.Controls.Add(this._numCycleTimeSync1);
            this._grpSync1.Controls.Add(this._cbSync1UnitCycle);
            this._grpSync1.Controls.Add(this._rbSync1UserDefined);
            this._grpSync1.Controls.Add(this._rbSync1UnitCycle);
            this._grpSync1.Controls.Add(this.label3);
            this._grpSync1.Controls.Add(this._ckbSync1);
            resources.ApplyResources(this._grpSync1, "_grpSync1");
            this._grpSync1.Name = "_grpSync1";
            this._grpSync1.TabStop = false;
            // 
            // _numShiftTime1
            // 
            resources.ApplyResources(this._numShiftTime1, "_numShiftTime1");
            this._numShiftTime1.Name = "_numShiftTime1";
            this._numShiftTime1.TextChanged += new System.EventHandler(this._tbShiftTime1_TextChanged);
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // _numCycleTimeSync1
            // 
            resources.ApplyResources(this._numCycleTimeSync1, "_numCycleTimeSync1");
            this._numCycleTimeSync1.Name = "_numCycleTimeSync1";
            this._numCycleTimeSync1.TextChanged += new System.EventHandler(this._tbCycleTimeSync1_TextChanged);
            // 
            // _cbSync1UnitCycle
            // 
            this._cbSync1UnitCycle.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this._cbSync1UnitCycle, "_cbSync1UnitCycle");
            this._cbSync1UnitCycle.Items.AddRange(new object[] {
            resources.GetString("_cbSync1UnitCycle.Items"),
            resources.GetString("_cbSync1UnitCycle.Items1"),
            resources.GetString("_cbSync1UnitCycle.Items2"),
            resources.GetString("_cbSync1UnitCycle.Items3"),
            resources.GetString("_cbSync1UnitCycle.Items4"),
            resources.GetString("_cbSync1UnitCycle.Items5"),
            resources.GetString("_cbSync1UnitCycle.Items6"),
            resources.GetString("_cbSync1UnitCycle.Items7"),
            resources.GetString("_cbSync1UnitCycle.Items8"),
            resources.GetString("_cbSync1UnitCycle.Items9"),
            resources.GetString("_cbSync1UnitCycle.Items10"),
            resources.GetString("_cbSync1UnitCycle.Items11"),
            resources.GetString("_cbSync1UnitCycle.Items12"),
            resources.GetString("_cbSync1UnitCycle.Items13"),
            resources.GetString("_cbSync1UnitCycle.Items14")});
            this._cbSync1UnitCycle.Name = "_cbSync1UnitCycle";
            this._cbSync1UnitCycle.SelectedIndexChanged += new System.EventHandler(this._cbSync1UnitCycle_SelectedIndexChanged);
            // 
            // _rbSync1UserDefined
            // 
            resources.ApplyResources(this._rbSync1UserDefined, "_rbSync1UserDefined");
            this._rbSync1UserDefined.Name = "_rbSync1UserDefined";
            this._rbSync1UserDefined.CheckedChanged += new System.EventHandler(this._rbSync1UserDefined_CheckedChanged);
            // 
            // _rbSync1UnitCycle
            // 
            resources.ApplyResources(this._rbSync1UnitCycle, "_rbSync1UnitCycle");
            this._rbSync1UnitCycle.Name = "_rbSync1UnitCycle";
            this._rbSync1UnitCycle.CheckedChanged += new System.EventHandler(this._rbSync1UnitCycle_CheckedChanged);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // _ckbSync1
            // 
            resources.ApplyResources(this._ckbSync1, "_ckbSync1");
            this._ckbSync1.Name = "_ckbSync1";
            this._ckbSync1.CheckedChanged += new System.EventHandler(this._ckbSync1_CheckedChanged);
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // _tbCycleTime
            // 
            resources.ApplyResources(this._tbCycleTime, "_tbCycleTime");
            this._tbCycleTime.Name = "_tbCycleTime";
            this._tbCycleTime.ReadOnly = true;
            // 
            // _ckbDCEnable
            // 
            resources.ApplyResources(this._ckbDCEnable, "_ckbDCEnable");
            this._ckbDCEnable.Name = "_ckbDCEnable";
            this._ckbDCEnable.CheckedChanged += new System.EventHandler(this._ckbDCEnable_CheckedChanged);
            // 
            // _grpSync0
            // 
            this._grpSync0.Controls.Add(this._numShiftTime0);
            this._grpSync0.Controls.Add(this.label8);
            this._grpSync0.Controls.Add(this._numCycleTimeSync0);
            this._grpSync0.Controls.Add(this._cbSync0UnitCycle);
            this._grpSync0.Controls.Add(this._rbSync0UserDefined);
            this._grpSync0.Controls.Add(this._rbSync0UnitCycle);
            this._grpSync0.Controls.Add(this.label4);
            this._grpSync0.Controls.Add(this._ckBSync0);
            resources.ApplyResources(this._grpSync0, "_grpSync0");
            this._grpSync0.Name = "_grpSync0";
            this._grpSync0.TabStop = false;
            // 
            // _numShiftTime0
            // 
            resources.ApplyResources(this._numShiftTime0, "_numShiftTime0");
            this._numShiftTime0.Name = "_numShiftTime0";
            this._numShiftTime0.TextChanged += new System.EventHandler(this._tbShiftTime0_TextChanged);
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // _numCycleTimeSync0
            // 
            resources.ApplyResources(this._numCycleTimeSync0, "_numCycleTimeSync0");
            this._numCycleTimeSync0.Name = "_numCycleTimeSync0";
            this._numCycleTimeSync0.TextChanged += new System.EventHandler(this._tbCycleTimeSync0_TextChanged);
            // 
            // _cbSync0UnitCycle
            // 
            this._cbSync0UnitCycle.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this._cbSync0UnitCycle, "_cbSync0UnitCycle");
            this._cbSync0UnitCycle.Items.AddRange(new object[] {
            resources.GetString("_cbSync0UnitCycle.Items"),
            resources.GetString("_cbSync0UnitCycle.Items1"),
            resources.GetString("_cbSync0UnitCycle.Items2"),
            resources.GetString("_cbSync0UnitCycle.Items3"),
            resources.GetString("_cbSync0UnitCycle.Items4"),
            resources.GetString("_cbSync0UnitCycle.Items5"),
            resources.GetString("_cbSync0UnitCycle.Items6"),
            resources.GetString("_cbSync0UnitCycle.Items7"),
            resources.GetString("_cbSync0UnitCycle.Items8"),
            resources.GetString("_cbSync0UnitCycle.Items9"),
            resources.GetString("_cbSync0UnitCycle.Items10"),
            resources.GetString("_cbSync0UnitCycle.Items11"),
            resources.GetString("_cbSync0UnitCycle.Items12"),
            resources.GetString("_cbSync0UnitCycle.Items13"),
            resources.GetString("_cbSync0UnitCycle.Items14")});
            this._cbSync0UnitCycle.Name = "_cbSync0UnitCycle";
            this._cbSync0UnitCycle.SelectedIndexChanged += new System.EventHandler(this._cbSync0UnitCycle_SelectedIndexChanged);
            // 
            // _rbSync0UserDefined
            // 
            resources.ApplyResources(this._rbSync0UserDefined, "_rbSync0UserDefined");
            this._rbSync0UserDefined.Name = "_rbSync0UserDefined";
            this._rbSync0UserDefined.CheckedChanged += new System.EventHandler(this._rbSync0UserDefined_CheckedChanged);
            // 
            // _rbSync0UnitCycle
            // 
            resources.ApplyResources(this._rbSync0UnitCycle, "_rbSync0UnitCycle");
            this._rbSync0UnitCycle.Name = "_rbSync0UnitCycle";
            this._rbSync0UnitCycle.CheckedChanged += new System.EventHandler(this._rbSync0UnitCycle_CheckedChanged);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // _ckBSync0
            // 
            resources.ApplyResources(this._ckBSync0, "_ckBSync0");
            this._ckBSync0.Name = "_ckBSync0";
            this._ckBSync0.CheckedChanged += new System.EventHandler(this._ckBSync0_CheckedChanged);
            // 
            // _tbSlaveState
            // 
            resources.ApplyResources(this._tbSlaveState, "_tbSlaveState");
            this._tbSlaveState.Name = "_tbSlaveState";
            this._tbSlaveState.ReadOnly = true;
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this._tbSlaveState);
            this.groupBox3.Controls.Add(this.label5);
            resources.ApplyResources(this.groupBox3, "groupBox3");
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.TabStop = false;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::PELTELOR.ElreVia.Ethercat.Strings.logo;
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // _ckbExpert
            // 
            resources.ApplyResources(this._ckbExpert, "_ckbExpert");
            this._ckbExpert.Name = "_ckbExpert";
            this._ckbExpert.CheckedChanged += new System.EventHandler(this._ckbExpert_CheckedChanged);
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this._ckbOptional);
            this.groupBox5.Controls.Add(this._ckbExpert);
            resources.ApplyResources(this.groupBox5, "groupBox5");
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.TabStop = false;
            // 
            // _ckbOptional
            // 
            resources.ApplyResources(this._ckbOptional, "_ckbOptional");
            this._ckbOptional.Name = "_ckbOptional";
            this._ckbOptional.UseVisualStyleBackColor = true;
            this._ckbOptional.CheckedChanged += new System.EventHandler(this._ckbOptional_CheckedChanged);
            // 
            // _ckbProductID
            // 
            resources.ApplyResources(this._ckbProductID, "_ckbProductID");
            this._ckbProductID.Name = "_ckbProductID";
            this._ckbProductID.CheckedChanged += new System.EventHandler(this._ckbProductID_CheckedChanged);
            // 
            // _ckbVendorID
            // 
            resources.ApplyResources(this._ckbVendorID, "_ckbVendorID");
            this._ckbVendorID.Name = "_ckbVendorID";
            this._ckbVendorID.CheckedChanged += new System.EventHandler(this._ckbVendorID_CheckedChanged);
            // 
            // _gbStartCheck
            // 
            this._gbStartCheck.Controls.Add(this._cbRevisionNbr);
            this._gbStartCheck.Controls.Add(this._ckbRevisionNbr);
            this._gbStartCheck.Controls.Add(this._ckbProductID);
            this._gbStartCheck.Controls.Add(this._ckbVendorID);
            resources.ApplyResources(this._gbStartCheck, "_gbStartCheck");
            this._gbStartCheck.Name = "_gbStartCheck";
            this._gbStartCheck.TabStop = false;
            // 
            // _cbRevisionNbr
            // 
            this._cbRevisionNbr.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this._cbRevisionNbr, "_cbRevisionNbr");
            this._cbRevisionNbr.FormattingEnabled = true;
            this._cbRevisionNbr.Items.AddRange(new object[] {
            resources.GetString("_cbRevisionNbr.Items"),
            resources.GetString("_cbRevisionNbr.Items1"),
            resources.GetString("_cbRevisionNbr.Items2"),
            resources.GetString("_cbRevisionNbr.Items3"),
            resources.GetString("_cbRevisionNbr.Items4"),
            resources.GetString("_cbRevisionNbr.Items5")});
            this._cbRevisionNbr.Name = "_cbRevisionNbr";
            this._cbRevisionNbr.SelectedIndexChanged += new System.EventHandler(this.RevisionNbr_CheckedChanged);
            // 
            // _ckbRevisionNbr
            // 
            resources.ApplyResources(this._ckbRevisionNbr, "_ckbRevisionNbr");
            this._ckbRevisionNbr.Name = "_ckbRevisionNbr";
            this._ckbRevisionNbr.CheckedChanged += new System.EventHandler(this.RevisionNbr_CheckedChanged);
            // 
            // _gBTimeouts
            // 
            this._gBTimeouts.Controls.Add(this._lblms3);
            this._gBTimeouts.Controls.Add(this._lblPreop);
            this._gBTimeouts.Controls.Add(this._numPreopSafe);
            this._gBTimeouts.Controls.Add(this._lblms2);
            this._gBTimeouts.Controls.Add(this._lblInit);
            this._gBTimeouts.Controls.Add(this._numInitPreop);
            this._gBTimeouts.Controls.Add(this._lblms1);
            this._gBTimeouts.Controls.Add(this._lblSDO);
            this._gBTimeouts.Controls.Add(this._numSDOAccess);
            resources.ApplyResources(this._gBTimeouts, "_gBTimeouts");
            this._gBTimeouts.Name = "_gBTimeouts";
            this._gBTimeouts.TabStop = false;
            // 
            // _lblms3
            // 
            resources.ApplyResources(this._lblms3, "_lblms3");
            this._lblms3.Name = "_lblms3";
            // 
            // _lblPreop
            // 
            resources.ApplyResources(this._lblPreop, "_lblPreop");
            this._lblPreop.Name = "_lblPreop";
            // 
            // _numPreopSafe
            // 
            resources.ApplyResources(this._numPreopSafe, "_numPreopSafe");
            this._numPreopSafe.Name = "_numPreopSafe";
            this._numPreopSafe.ValueChanged += new System.EventHandler(this._numPreopSafe_ValueChanged);
            // 
            // _lblms2
            // 
            resources.ApplyResources(this._lblms2, "_lblms2");
            this._lblms2.Name = "_lblms2";
            // 
            // _lblInit
            // 
            resources.ApplyResources(this._lblInit, "_lblInit");
            this._lblInit.Name = "_lblInit";
            // 
            // _numInitPreop
            // 
            resources.ApplyResources(this._numInitPreop, "_numInitPreop");
            this._numInitPreop.Name = "_numInitPreop";
            this._numInitPreop.ValueChanged += new System.EventHandler(this._numInitPreop_ValueChanged);
            // 
            // _lblms1
            // 
            resources.ApplyResources(this._lblms1, "_lblms1");
            this._lblms1.Name = "_lblms1";
            // 
            // _lblSDO
            // 
            resources.ApplyResources(this._lblSDO, "_lblSDO");
            this._lblSDO.Name = "_lblSDO";
            // 
            // _numSDOAccess
            // 
            resources.ApplyResources(this._numSDOAccess, "_numSDOAccess");
            this._numSDOAccess.Name = "_numSDOAccess";
            this._numSDOAccess.ValueChanged += new System.EventHandler(this._numSDOAccess_ValueChanged);
            // 
            // _gbCyclicUnitControl
            // 
            this._gbCyclicUnitControl.Controls.Add(this._ckbLatchUnit1);
            this._gbCyclicUnitControl.Controls.Add(this._ckbLatchUnit0);
            this._gbCyclicUnitControl.Controls.Add(this._ckbCyclicUnit);
            resources.ApplyResources(this._gbCyclicUnitControl, "_gbCyclicUnitControl");
            this._gbCyclicUnitControl.Name = "_gbCyclicUnitControl";
            this._gbCyclicUnitControl.TabStop = false;
            // 
            // _ckbLatchUnit1
            // 
            resources.ApplyResources(this._ckbLatchUnit1, "_ckbLatchUnit1");
            this._ckbLatchUnit1.Name = "_ckbLatchUnit1";
            this._ckbLatchUnit1.UseVisualStyleBackColor = true;
            this._ckbLatchUnit1.CheckedChanged += new System.EventHandler(this._ckbCyclicUnit_CheckedChanged);
            // 
            // _ckbLatchUnit0
            // 
            resources.ApplyResources(this._ckbLatchUnit0, "_ckbLatchUnit0");
            this._ckbLatchUnit0.Name = "_ckbLatchUnit0";
            this._ckbLatchUnit0.UseVisualStyleBackColor = true;
            this._ckbLatchUnit0.CheckedChanged += new System.EventHandler(this._ckbCyclicUnit_CheckedChanged);
            // 
            // _ckbCyclicUnit
            // 
            resources.ApplyResources(this._ckbCyclicUnit, "_ckbCyclicUnit");
            this._ckbCyclicUnit.Name = "_ckbCyclicUnit";
            this._ckbCyclicUnit.UseVisualStyleBackColor = true;
            this._ckbCyclicUnit.CheckedChanged += new System.EventHandler(this._ckbCyclicUnit_CheckedChanged);
            // 
            // panel3
            // 
            resources.ApplyResources(this.panel3, "panel3");
            this.panel3.Controls.Add(this._panelStationAlias);
            this.panel3.Controls.Add(this._panelExpert);
            this.panel3.Controls.Add(this._panelDiagnosis);
            this.panel3.Controls.Add(this._panelSettings);
            this.panel3.Name = "panel3";
            // 
            // _panelStationAlias
            // 
            this._panelStationAlias.Controls.Add(this._grpStationAlias);
            resources.ApplyResources(this._panelStationAlias, "_panelStationAlias");
            this._panelStationAlias.Name = "_panelStationAlias";
            // 
            // _grpStationAlias
            // 
            this._grpStationAlias.Controls.Add(this._lblActualAddress);
            this._grpStationAlias.Controls.Add(this._tbActualAddress);
            this._grpStationAlias.Controls.Add(this._btWriteEEprom);
            this._grpStationAlias.Controls.Add(this._ckbStationAlias);
            this._grpStationAlias.Controls.Add(this._numStationAlias);
            resources.ApplyResources(this._grpStationAlias, "_grpStationAlias");
            this._grpStationAlias.Name = "_grpStationAlias";
            this._grpStationAlias.TabStop = false;
            // 
            // _lblActualAddress
            // 
            resources.ApplyResources(this._lblActualAddress, "_lblActualAddress");
            this._lblActualAddress.Name = "_lblActualAddress";
            // 
            // _tbActualAddress
            // 
            resources.ApplyResources(this._tbActualAddress, "_tbActualAddress");
            this._tbActualAddress.Name = "_tbActualAddress";
            this._tbActualAddress.ReadOnly = true;
            // 
            // _btWriteEEprom
            // 
            resources.ApplyResources(this._btWriteEEprom, "_btWriteEEprom");
            this._btWriteEEprom.Name = "_btWriteEEprom";
            this._btWriteEEprom.UseVisualStyleBackColor = true;
            this._btWriteEEprom.Click += new System.EventHandler(this._btWriteEEprom_Click);
            // 
            // _ckbStationAlias
            // 
            resources.ApplyResources(this._ckbStationAlias, "_ckbStationAlias");
            this._ckbStationAlias.Name = "_ckbStationAlias";
            this._ckbStationAlias.UseVisualStyleBackColor = true;
            this._ckbStationAlias.CheckedChanged += new System.EventHandler(this._numStationAlias_ValueChanged);
            // 
            // _numStationAlias
            // 
            resources.ApplyResources(this._numStationAlias, "_numStationAlias");
            this._numStationAlias.Name = "_numStationAlias";
            this._numStationAlias.ValueChanged += new System.EventHandler(this._numStationAlias_ValueChanged);
            // 
            // _panelExpert
            // 
            this._panelExpert.Controls.Add(this._grpWatchdog);
            this._panelExpert.Controls.Add(this._gbStartCheck);
            this._panelExpert.Controls.Add(this._gbCyclicUnitControl);
            this._panelExpert.Controls.Add(this._gBTimeouts);
            resources.ApplyResources(this._panelExpert, "_panelExpert");
            this._panelExpert.Name = "_panelExpert";
            // 
            // _grpWatchdog
            // 
            this._grpWatchdog.Controls.Add(this.label13);
            this._grpWatchdog.Controls.Add(this.label12);
            this._grpWatchdog.Controls.Add(this._tbReg420);
            this._grpWatchdog.Controls.Add(this.label11);
            this._grpWatchdog.Controls.Add(this._tbReg410);
            this._grpWatchdog.Controls.Add(this.label10);
            this._grpWatchdog.Controls.Add(this._numReg420);
            this._grpWatchdog.Controls.Add(this._ckbRegister420);
            this._grpWatchdog.Controls.Add(this._numReg410);
            this._grpWatchdog.Controls.Add(this._ckbRegister410);
            this._grpWatchdog.Controls.Add(this._numReg400);
            this._grpWatchdog.Controls.Add(this._ckbRegister400);
            resources.ApplyResources(this._grpWatchdog, "_grpWatchdog");
            this._grpWatchdog.Name = "_grpWatchdog";
            this._grpWatchdog.TabStop = false;
            // 
            // label13
            // 
            resources.ApplyResources(this.label13, "label13");
            this.label13.Name = "label13";
            // 
            // label12
            // 
            resources.ApplyResources(this.label12, "label12");
            this.label12.Name = "label12";
            // 
            // _tbReg420
            // 
            resources.ApplyResources(this._tbReg420, "_tbReg420");
            this._tbReg420.Name = "_tbReg420";
            this._tbReg420.ReadOnly = true;
            // 
            // label11
            // 
            resources.ApplyResources(this.label11, "label11");
            this.label11.Name = "label11";
            // 
            // _tbReg410
            // 
            resources.ApplyResources(this._tbReg410, "_tbReg410");
            this._tbReg410.Name = "_tbReg410";
            this._tbReg410.ReadOnly = true;
            // 
            // label10
            // 
            resources.ApplyResources(this.label10, "label10");
            this.label10.Name = "label10";
            // 
            // _numReg420
            // 
            resources.ApplyResources(this._numReg420, "_numReg420");
            this._numReg420.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this._numReg420.Name = "_numReg420";
            this._numReg420.Value = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this._numReg420.ValueChanged += new System.EventHandler(this.watchdog_Changed);
            // 
            // _ckbRegister420
            // 
            resources.ApplyResources(this._ckbRegister420, "_ckbRegister420");
            this._ckbRegister420.Name = "_ckbRegister420";
            this._ckbRegister420.UseVisualStyleBackColor = true;
            this._ckbRegister420.CheckedChanged += new System.EventHandler(this.watchdog_Changed);
            // 
            // _numReg410
            // 
            resources.ApplyResources(this._numReg410, "_numReg410");
            this._numReg410.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this._numReg410.Name = "_numReg410";
            this._numReg410.Value = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this._numReg410.ValueChanged += new System.EventHandler(this.watchdog_Changed);
            // 
            // _ckbRegister410
            // 
            resources.ApplyResources(this._ckbRegister410, "_ckbRegister410");
            this._ckbRegister410.Name = "_ckbRegister410";
            this._ckbRegister410.UseVisualStyleBackColor = true;
            this._ckbRegister410.CheckedChanged += new System.EventHandler(this.watchdog_Changed);
            // 
            // _numReg400
            // 
            resources.ApplyResources(this._numReg400, "_numReg400");
            this._numReg400.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this._numReg400.Name = "_numReg400";
            this._numReg400.Value = new decimal(new int[] {
            2498,
            0,
            0,
            0});
            this._numReg400.ValueChanged += new System.EventHandler(this.watchdog_Changed);
            // 
            // _ckbRegister400
            // 
            resources.ApplyResources(this._ckbRegister400, "_ckbRegister400");
            this._ckbRegister400.Name = "_ckbRegister400";
            this._ckbRegister400.UseVisualStyleBackColor = true;
            this._ckbRegister400.CheckedChanged += new System.EventHandler(this.watchdog_Changed);
            // 
            // _panelDiagnosis
            // 
            this._panelDiagnosis.Controls.Add(this.groupBox3);
            resources.ApplyResources(this._panelDiagnosis, "_panelDiagnosis");
            this._panelDiagnosis.Name = "_panelDiagnosis";
            // 
            // _panelSettings
            // 
            this._panelSettings.Controls.Add(this._grpDistributedClock);
            this._panelSettings.Controls.Add(this.groupBox5);
            this._panelSettings.Controls.Add(this.groupBox1);
            this._panelSettings.Controls.Add(this.pictureBox1);
            resources.ApplyResources(this._panelSettings, "_panelSettings");
            this._panelSettings.Name = "_panelSettings";
            // 
            // EthercatSlaveEditorPage
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.panel3);
            this.Name = "EthercatSlaveEditorPage";
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.EthercatSlaveEditorPage_Paint);
            ((System.ComponentModel.ISupportInitialize)(this._numAutoIncAdr)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._numETCAdr)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this._grpDistributedClock.ResumeLayout(false);
            this._grpDistributedClock.PerformLayout();
            this._grpSync1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._numShiftTime1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._numCycleTimeSync1)).EndInit();
            this._grpSync0.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._numShiftTime0)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._numCycleTimeSync0)).EndInit();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            this._gbStartCheck.ResumeLayout(false);
            this._gBTimeouts.ResumeLayout(false);
            this._gBTimeouts.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._numPreopSafe)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._numInitPreop)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._numSDOAccess)).EndInit();
            this._gbCyclicUnitControl.ResumeLayout(false);
            this._gbCyclicUnitControl.PerformLayout();
            this.panel3.ResumeLayout(false);
            this._panelStationAlias.ResumeLayout(false);
            this._grpStationAlias.ResumeLayout(false);
            this._grpStationAlias.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._numStationAlias)).EndInit();
            this._panelExpert.ResumeLayout(false);
            this._grpWatchdog.ResumeLayout(false);
            this._grpWatchdog.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._numReg420)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._numReg410)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._numReg400)).EndInit();
            this._panelDiagnosis.ResumeLayout(false);
            this._panelSettings.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.NumericUpDown _numAutoIncAdr;
        private System.Windows.Forms.NumericUpDown _numETCAdr;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox _grpDistributedClock;
        private System.Windows.Forms.TextBox _tbSlaveState;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.CheckBox _ckbDCEnable;
        private System.Windows.Forms.TextBox _tbCycleTime;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.NumericUpDown _numCycleTimeSync0;
        private System.Windows.Forms.ComboBox _cbSync0UnitCycle;
        private System.Windows.Forms.RadioButton _rbSync0UserDefined;
        private System.Windows.Forms.CheckBox _ckBSync0;
        private System.Windows.Forms.RadioButton _rbSync0UnitCycle;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.GroupBox _grpSync0;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.CheckBox _ckbExpert;
        private System.Windows.Forms.GroupBox _gBTimeouts;
        private System.Windows.Forms.Label _lblms3;
        private System.Windows.Forms.Label _lblPreop;
        private System.Windows.Forms.NumericUpDown _numPreopSafe;
        private System.Windows.Forms.Label _lblms2;
        private System.Windows.Forms.Label _lblInit;
        private System.Windows.Forms.NumericUpDown _numInitPreop;
        private System.Windows.Forms.Label _lblms1;
        private System.Windows.Forms.Label _lblSDO;
        private System.Windows.Forms.NumericUpDown _numSDOAccess;
        private System.Windows.Forms.GroupBox _gbStartCheck;
        private System.Windows.Forms.CheckBox _ckbProductID;
        private System.Windows.Forms.CheckBox _ckbVendorID;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.GroupBox _grpSync1;
        private System.Windows.Forms.NumericUpDown _numCycleTimeSync1;
        private System.Windows.Forms.ComboBox _cbSync1UnitCycle;
        private System.Windows.Forms.RadioButton _rbSync1UserDefined;
        private System.Windows.Forms.RadioButton _rbSync1UnitCycle;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.CheckBox _ckbSync1;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.ComboBox _cbSelectDC;
        private System.Windows.Forms.NumericUpDown _numShiftTime1;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.NumericUpDown _numShiftTime0;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.ErrorProvider errorProvider;
        private System.Windows.Forms.GroupBox _gbCyclicUnitControl;
        private System.Windows.Forms.CheckBox _ckbLatchUnit1;
        private System.Windows.Forms.CheckBox _ckbLatchUnit0;
        private System.Windows.Forms.CheckBox _ckbCyclicUnit;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Panel _panelExpert;
        private System.Windows.Forms.Panel _panelDiagnosis;
        private System.Windows.Forms.Panel _panelSettings;
        private System.Windows.Forms.Panel _panelStationAlias;
        private System.Windows.Forms.CheckBox _ckbOptional;
        private System.Windows.Forms.GroupBox _grpStationAlias;
        private System.Windows.Forms.Button _btWriteEEprom;
        private System.Windows.Forms.CheckBox _ckbStationAlias;
        private System.Windows.Forms.NumericUpDown _numStationAlias;
        private System.Windows.Forms.Label _lblActualAddress;
        private System.Windows.Forms.TextBox _tbActualAddress;
        private System.Windows.Forms.GroupBox _grpWatchdog;
        private System.Windows.Forms.TextBox _tbReg420;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.TextBox _tbReg410;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.NumericUpDown _numReg420;
        private System.Windows.Forms.CheckBox _ckbRegister420;
        private System.Windows.Forms.NumericUpDown _numReg410;
        private System.Windows.Forms.CheckBox _ckbRegister410;
        private System.Windows.Forms.NumericUpDown _numReg400;
        private System.Windows.Forms.CheckBox _ckbRegister400;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.ComboBox _cbRevisionNbr;
        private System.Windows.Forms.CheckBox _ckbRevisionNbr;

    }
}
