using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice.OldImplementation.EditorPages
{
    [global::PELTELOR.ElreVia.Core.OnlineHelp.AssociatedOnlineHelpTopic("core_canbus_configuration_editor.chm::/general_configuration.htm")]
    public class GeneralConfigurationPage : UserControl, DeviceEditor.IEditorPage, DeviceEditor.IEditorPageAppearance, DeviceEditor.IVisibleEditor
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.GroupBox _grpGeneral;
        private System.Windows.Forms.NumericUpDown _numNodeId;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Button _btEditSDOParam;
        private System.Windows.Forms.Button _btEditIO;
        private System.Windows.Forms.GroupBox _grpEDSFile;
        private System.Windows.Forms.TextBox _tbVendorName;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox _tbProductName;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button _btGenEDSFile;
        private System.Windows.Forms.NumericUpDown _numRevisionNumber;
        private System.Windows.Forms.NumericUpDown _numProductNumber;
        private System.Windows.Forms.NumericUpDown _numVendorNumber;

        public GeneralConfigurationPage()
            : base()
        {
            //This call is required by the Windows.Forms Designer.
            InitializeComponent();
        }
        public string PageName
        {
            get
            {  
                return Strings.GeneralConfigPage;
            }
        }

        public Icon Icon
        {
            get
            {
                return null;
            }
        }

        public Control Control
        {
            get
            {
                return this; 
            }
        }

        public string PageIdentifier
        {
            get
            {
                return "CANbusLocalDeviceConfigPage";
            }
         }

        private int _nConnectorID = 0;
        public int ConnectorId
        {
            get
            {
                return _nConnectorID;
            }
            set
            {
                _nConnectorID = value;
            }
        }

        /// <summary>
        /// gets or sets the editor parameter set frame        
        /// </summary>
        private DeviceEditor.IConnectorEditorFrame frame = null;
        public DeviceEditor.IConnectorEditorFrame ConnectorEditorFrame
        {
            get { return frame; }
            set
            {
                if (value == null)
                {
                    if (this.frame != null)
                        ((DeviceEditor.IParameterSetEditorFrame)this.frame).ParameterChanged -= frame_ParameterChanged;
                    this.frame = null;
                }
                else
                {
                    this.frame = value;
                    ((DeviceEditor.IParameterSetEditorFrame)this.frame).ParameterChanged += frame_ParameterChanged;
                }
            }
        }
        

        private CANBusLocalDeviceEditor _editor;
        public CANBusLocalDeviceEditor Editor
        {
            get
            {
                return _editor;
            }
            set
            {
                _editor = value;
            }
        }


        private bool _bReload = false;
        private bool _bReloadActive;
        /// <summary>
        /// Method to reload control settings.
        /// </summary>
        public void Reload()
        {
            try
            {
                _bReloadActive = true;

                _numNodeId.Minimum = 1;
                _numNodeId.Maximum = 127;

                _numProductNumber.Minimum = 0;
                _numProductNumber.Maximum = uint.MaxValue;

                _numVendorNumber.Minimum = 0;
                _numVendorNumber.Maximum = uint.MaxValue;

                _numRevisionNumber.Minimum = 0;
                _numRevisionNumber.Maximum = uint.MaxValue;

                if (_editor != null)
                {
                    if ((decimal)_editor.SlaveParams.uiNodeID < _numNodeId.Minimum)
                    {
                        _numNodeId.Value = _numNodeId.Minimum;
                    }
                    else if ((decimal)_editor.SlaveParams.uiNodeID > _numNodeId.Maximum)
                    {
                        _numNodeId.Value = _numNodeId.Maximum;
                    }
                    else
                    {
                        _numNodeId.Value = (decimal)_editor.SlaveParams.uiNodeID;
                    }
                    _numNodeId.Enabled = (_editor.SlaveParams.nodeIdAccess == ElreVia.DeviceObject.AccessRight.read_write);

                    _tbProductName.Text = _editor.SlaveParams.stProductName;
                    _tbProductName.Enabled = (_editor.SlaveParams.ProductNameAccess == ElreVia.DeviceObject.AccessRight.read_write);

                    _tbVendorName.Text = _editor.SlaveParams.stVendorName;
                    _tbVendorName.Enabled = (_editor.SlaveParams.vendorNameAccess == ElreVia.DeviceObject.AccessRight.read_write);

                    ObjectDictionary.IdentityObject id = new ObjectDictionary.IdentityObject(_editor.SlaveParams.OD);

                    _numVendorNumber.Value = id.uiVendorID;
                    if (id.VendorObj != null)
                    {
                        _numVendorNumber.Enabled = (_editor.SlaveParams.VendorNumberAccess == ElreVia.DeviceObject.AccessRight.read_write);
                    }
                    else
                    {
                        _numVendorNumber.Enabled = false;
                    }

                    _numProductNumber.Value = id.uiProductCode;
                    if (id.ProductObj != null)
                    {
                        _numProductNumber.Enabled = (_editor.SlaveParams.ProductNumberAccess == ElreVia.DeviceObject.AccessRight.read_write);
                    }
                    else
                    {
                        _numProductNumber.Enabled = false;
                    }
                    _numRevisionNumber.Value = id.uiRevision;
                    if (id.RevisionObj != null)
                    {
                        _numRevisionNumber.Enabled = (_editor.SlaveParams.RevisionNumberAccess == ElreVia.DeviceObject.AccessRight.read_write);
                    }
                    else
                    {
                        _numRevisionNumber.Enabled = false;
                    }
                }
            }
            catch
            {
                //ignore any exception
            }
            finally
            {
                _bReloadActive = false;
            }
        }
        
        private void frame_ParameterChanged(object sender, ElreVia.DeviceObject.ParameterChangedEventArgs e)
        {
            _bReload = true;
        }

        private void _btEditIO_Click(object sender, EventArgs e)
        {
            DeviceEditorCANbusDevice.Controls.FormEditIORange dlg = new PELTELOR.ElreVia.DeviceEditorCANbusDevice.Controls.FormEditIORange(_editor.SlaveParams);
            List<IORange> copyList = new List<IORange>();
            foreach (IORange range in _editor.SlaveParams.liIoRange)
            {
                copyList.Add(new IORange(range));
            }
            dlg.IoRangeList = copyList;
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                bool bChanged = false;
                if (_editor.SlaveParams.liIoRange.Count != dlg.IoRangeList.Count)
                {
                    bChanged = true;
                }
                else
                {
                    int i = 0;
                    foreach (IORange rangeorg in _editor.SlaveParams.liIoRange)
                    {
                        if (!dlg.IoRangeList[i++].Equals(rangeorg))
                        {
                            bChanged = true;
                        }
                    }
                }
                if (bChanged)
                {
                    SetProjectChange(this, new EventArgs());
                    _editor.SlaveParams.liIoRange = dlg.IoRangeList;
                }
            }
        }

        private void _btEditSDOParam_Click(object sender, EventArgs e)
        {
            DeviceEditorCANbusDevice.Controls.FormEditSDORange dlg = new DeviceEditorCANbusDevice.Controls.FormEditSDORange(_editor.SlaveParams);
            List<SDOParameter> copyList = new List<SDOParameter>();
            foreach (SDOParameter range in _editor.SlaveParams.liSdoRange)
            {
                copyList.Add(new SDOParameter(range));
            }
            dlg.SdoRangeList = copyList;
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                bool bChanged = false;
                if (_editor.SlaveParams.liSdoRange.Count != dlg.SdoRangeList.Count)
                {
                    bChanged = true;
                }
                else
                {
                    int i = 0;
                    foreach (SDOParameter rangeorg in _editor.SlaveParams.liSdoRange)
                    {
                        if (!dlg.SdoRangeList[i++].Equals(rangeorg))
                        {
                            bChanged = true;
                        }
                    }
                }
                if (bChanged)
                {
                    SetProjectChange(this, new EventArgs());
                    _editor.SlaveParams.liSdoRange = dlg.SdoRangeList;
                }
            }
        }

        private void _btGenEDSFile_Click(object sender, EventArgs e)
        {
            _editor.Save(true);

            ObjectDictionary.EDSExport edsexport = new ObjectDictionary.EDSExport();

            edsexport.ExportEDSFile(_editor.SlaveParams.stProductName, _editor.SlaveParams);
        }

        private void SetProjectChange(object sender, EventArgs e)
        {           
           if (!_bReloadActive)
           {
              ConnectorEditorFrame.GetConnector(ConnectorId, true);
              if (_editor != null)
              {
                 _editor.SlaveParams.bChanged = true;
                 _editor.SlaveParams.uiNodeID = (uint)_numNodeId.Value;
                 _editor.SlaveParams.stProductName = _tbProductName.Text;
                 _editor.SlaveParams.stVendorName = _tbVendorName.Text;

                 ObjectDictionary.IdentityObject id = new ObjectDictionary.IdentityObject(_editor.SlaveParams.OD);
                 if (id.VendorObj != null)
                 {
                     id.VendorObj.DefaultValue = _numVendorNumber.Value.ToString();
                 }
                 if (id.ProductObj != null)
                 {
                     id.ProductObj.DefaultValue = _numProductNumber.Value.ToString();
                 }
                 if (id.RevisionObj != null)
                 {
                     id.RevisionObj.DefaultValue = _numRevisionNumber.Value.ToString();
                 }
              }
           }           
        }
        
        private bool _bIsHidden = false;
        public bool IsHidden
        {
            get
            {
                return _bIsHidden;
            }
            set
            {
                _bIsHidden = value;
                if (!_bIsHidden && _bReload == true)
                {
                    _bReload = false;
                    Reload();
                }
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if ( disposing )
            {
                if ( components != null )
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GeneralConfigurationPage));
            this._grpGeneral = new System.Windows.Forms.GroupBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this._btEditSDOParam = new System.Windows.Forms.Button();
            this._btEditIO = new System.Windows.Forms.Button();
            this._numNodeId = new System.Windows.Forms.NumericUpDown();
            this.label1 = new System.Windows.Forms.Label();
            this._grpEDSFile = new System.Windows.Forms.GroupBox();
            this._numRevisionNumber = new System.Windows.Forms.NumericUpDown();
            this._numProductNumber = new System.Windows.Forms.NumericUpDown();
            this._numVendorNumber = new System.Windows.Forms.NumericUpDown();
            this.label6 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this._tbProductName = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this._btGenEDSFile = new System.Windows.Forms.Button();
            this._tbVendorName = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this._grpGeneral.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._numNodeId)).BeginInit();
            this._grpEDSFile.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._numRevisionNumber)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._numProductNumber)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._numVendorNumber)).BeginInit();
            this.SuspendLayout();
            // 
            // _grpGeneral
            // 
            resources.ApplyResources(this._grpGeneral, "_grpGeneral");
            this._grpGeneral.Controls.Add(this.pictureBox1);
            this._grpGeneral.Controls.Add(this._btEditSDOParam);
            this._grpGeneral.Controls.Add(this._btEditIO);
            this._grpGeneral.Controls.Add(this._numNodeId);
            this._grpGeneral.Controls.Add(this.label1);
            this._grpGeneral.Name = "_grpGeneral";
            this._grpGeneral.TabStop = false;
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // _btEditSDOParam
            // 
            resources.ApplyResources(this._btEditSDOParam, "_btEditSDOParam");
            this._btEditSDOParam.Name = "_btEditSDOParam";
            this._btEditSDOParam.UseVisualStyleBackColor = true;
            this._btEditSDOParam.Click += new System.EventHandler(this._btEditSDOParam_Click);
            // 
            // _btEditIO
            // 
            resources.ApplyResources(this._btEditIO, "_btEditIO");
            this._btEditIO.Name = "_btEditIO";
            this._btEditIO.UseVisualStyleBackColor = true;
            this._btEditIO.Click += new System.EventHandler(this._btEditIO_Click);
            // 
            // _numNodeId
            // 
            resources.ApplyResources(this._numNodeId, "_numNodeId");
            this._numNodeId.Maximum = new decimal(new int[] {
            127,
            0,
            0,
            0});
            this._numNodeId.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this._numNodeId.Name = "_numNodeId";
            this._numNodeId.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this._numNodeId.ValueChanged += new System.EventHandler(this.SetProjectChange);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // _grpEDSFile
            // 
            resources.ApplyResources(this._grpEDSFile, "_grpEDSFile");
            this._grpEDSFile.Controls.Add(this._numRevisionNumber);
            this._grpEDSFile.Controls.Add(this._numProductNumber);
            this._grpEDSFile.Controls.Add(this._numVendorNumber);
            this._grpEDSFile.Controls.Add(this.label6);
            this._grpEDSFile.Controls.Add(this.label5);
            this._grpEDSFile.Controls.Add(this._tbProductName);
            this._grpEDSFile.Controls.Add(this.label4);
            this._grpEDSFile.Controls.Add(this.label3);
            this._grpEDSFile.Controls.Add(this._btGenEDSFile);
            this._grpEDSFile.Controls.Add(this._tbVendorName);
            this._grpEDSFile.Controls.Add(this.label2);
            this._grpEDSFile.Name = "_grpEDSFile";
            this._grpEDSFile.TabStop = false;
            // 
            // _numRevisionNumber
            // 
            resources.ApplyResources(this._numRevisionNumber, "_numRevisionNumber");
            this._numRevisionNumber.Name = "_numRevisionNumber";
            this._numRevisionNumber.ValueChanged += new System.EventHandler(this.SetProjectChange);
            // 
            // _numProductNumber
            // 
            resources.ApplyResources(this._numProductNumber, "_numProductNumber");
            this._numProductNumber.Name = "_numProductNumber";
            this._numProductNumber.ValueChanged += new System.EventHandler(this.SetProjectChange);
            // 
            // _numVendorNumber
            // 
            resources.ApplyResources(this._numVendorNumber, "_numVendorNumber");
            this._numVendorNumber.Name = "_numVendorNumber";
            this._numVendorNumber.ValueChanged += new System.EventHandler(this.SetProjectChange);
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // _tbProductName
            // 
            resources.ApplyResources(this._tbProductName, "_tbProductName");
            this._tbProductName.Name = "_tbProductName";
            this._tbProductName.TextChanged += new System.EventHandler(this.SetProjectChange);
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
            // _btGenEDSFile
            // 
            resources.ApplyResources(this._btGenEDSFile, "_btGenEDSFile");
            this._btGenEDSFile.Name = "_btGenEDSFile";
            this._btGenEDSFile.UseVisualStyleBackColor = true;
            this._btGenEDSFile.Click += new System.EventHandler(this._btGenEDSFile_Click);
            // 
            // _tbVendorName
            // 
            resources.ApplyResources(this._tbVendorName, "_tbVendorName");
            this._tbVendorName.Name = "_tbVendorName";
            this._tbVendorName.TextChanged += new System.EventHandler(this.SetProjectChange);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // GeneralConfigurationPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._grpEDSFile);
            this.Controls.Add(this._grpGeneral);
            this.Name = "GeneralConfigurationPage";
            this._grpGeneral.ResumeLayout(false);
            this._grpGeneral.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._numNodeId)).EndInit();
            this._grpEDSFile.ResumeLayout(false);
            this._grpEDSFile.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._numRevisionNumber)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._numProductNumber)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._numVendorNumber)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

    }
}
