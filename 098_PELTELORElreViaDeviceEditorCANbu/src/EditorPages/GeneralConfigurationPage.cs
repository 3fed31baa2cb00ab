/*
 * Shows and edits a CAN slave's general settings, taken from the editor's SlaveParams: node ID,
 * product and vendor names, and the vendor, product and revision numbers held in its object
 * dictionary. Reload fills the controls while _bReloadActive is set, because every edit control's
 * change event runs SetProjectChange, which copies all values back and marks the connector
 * changed. A frame parameter change only sets _bReload, and the actual reload waits until IsHidden
 * turns false. The buttons edit I/O ranges or SDO parameters through dialogs, replace the whole
 * dictionary from an EDS file, or export one. Each path that changes data ends with
 * _editor.Save(true). Editor must be set before the I/O, SDO and export buttons are used.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditorCANbusDevice.Controls;
using PELTELOR.ElreVia.DeviceEditorCANbusDevice.ObjectDictionary;
using PELTELOR.ElreVia.DeviceEditor;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice.EditorPages
{
   [AssociatedOnlineHelpTopic("core_canbus_configuration_editor.chm::/general_configuration.htm")]
   public class GeneralConfigurationPage : UserControl, IEditorPage, IEditorPageAppearance3
   {
      #region private vars
      /// <summary>
      /// Passed to GetConnector in SetProjectChange to mark this connector as changed.
      /// </summary>
      private int _nConnectorID;
      private IConnectorEditorFrame frame;
      private CANBusLocalDeviceEditor _editor;
      /// <summary>
      /// Pending-reload flag: set by frame_ParameterChanged and cleared by IsHidden when the page
      /// is shown.
      /// </summary>
      private bool _bReload;
      /// <summary>
      /// True only while Reload runs, so that control events raised by filling the controls are not
      /// taken as user edits.
      /// </summary>
      private bool _bReloadActive;
      private bool _bIsHidden;
      private bool _bIsOnline;
      #endregion
      #region controls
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
      private System.Windows.Forms.Button _btSaveEDS;
      private System.Windows.Forms.NumericUpDown _numRevisionNumber;
      private System.Windows.Forms.NumericUpDown _numProductNumber;
      private System.Windows.Forms.NumericUpDown _numVendorNumber;
      private System.Windows.Forms.Button _btLoadEDS;
      private System.Windows.Forms.OpenFileDialog _openFileDialog;
      #endregion
      #region Constructor
      public GeneralConfigurationPage()
      {
         InitializeComponent();
      }
      #endregion
      #region IEditorPage Members

      public string PageName
      {
         get
         {
            return Strings.GeneralConfigPage;
         }
      }

      public System.Drawing.Icon Icon
      {
         get { return null; }
      }

      public System.Windows.Forms.Control Control
      {
         get { return this; }
      }
      #endregion
      #region IConnectorEditorPage Members
      public string PageIdentifier { get { return "CANbusLocalDeviceConfigPage"; } }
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
      #region IConnectorEditorPage Members
      public IConnectorEditorFrame ConnectorEditorFrame
      {
         get
         {
            return frame;
         }
         set
         {
            // A null value detaches the handler from the current frame, if any, and clears it.
            if (value == null)
            {
               if (frame != null)
                  frame.ParameterChanged -= frame_ParameterChanged;
               frame = null;
            }
            else
            {
               frame = value;
               // Once subscribed, later parameter changes in the frame flag this page for reload.
               frame.ParameterChanged += frame_ParameterChanged;
            }
         }
      }
      #endregion
      #region IConnectorEditorPage Members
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

      #endregion
      #region IEditorPage

      public void Reload()
      {
         // The flag is reset in finally, so it does not stay set even when an exception inside is
         // caught and dropped.
         try
         {
            _bReloadActive = true;

            // set the range for all controls
            _numNodeId.Minimum = 1;
            _numNodeId.Maximum = 127;

            _numProductNumber.Minimum = 0;
            // Identity numbers are 32-bit unsigned, so each box accepts 0 to 4294967295. The
            // ranges are set before any Value because a NumericUpDown throws
            // ArgumentOutOfRangeException for a value outside Minimum..Maximum.
            _numProductNumber.Maximum = uint.MaxValue;

            _numVendorNumber.Minimum = 0;
            _numVendorNumber.Maximum = uint.MaxValue;

            _numRevisionNumber.Minimum = 0;
            _numRevisionNumber.Maximum = uint.MaxValue;


            if (_editor != null)
            {
               // The stored node ID is clamped into 1..127 instead of assigned directly. For
               // example, a stored 0 shows as 1 and 200 shows as 127. uiNodeID itself is not
               // changed here, because SetProjectChange ignores the resulting ValueChanged while
               // reloading.
               if (_editor.SlaveParams.uiNodeID < _numNodeId.Minimum)
               {
                  _numNodeId.Value = _numNodeId.Minimum;
               }
               else if (_editor.SlaveParams.uiNodeID > _numNodeId.Maximum)
               {
                  _numNodeId.Value = _numNodeId.Maximum;
               }
               else
               {
                  _numNodeId.Value = _editor.SlaveParams.uiNodeID;
               }
               // Each field can be edited only when its access right is ReadWrite.
               _numNodeId.Enabled = _editor.SlaveParams.nodeIdAccess == AccessRight.ReadWrite;

               _tbProductName.Text = _editor.SlaveParams.stProductName;
               _tbProductName.Enabled = (_editor.SlaveParams.ProductNameAccess == AccessRight.ReadWrite);

               _tbVendorName.Text = _editor.SlaveParams.stVendorName;
               _tbVendorName.Enabled = (_editor.SlaveParams.vendorNameAccess == AccessRight.ReadWrite);

               // The identity numbers are read fresh from the dictionary. A box whose dictionary
               // entry is missing is disabled whatever its access right.
               IdentityObject identity = new IdentityObject(_editor.SlaveParams.OD);

               _numVendorNumber.Value = identity.uiVendorID;
               if (identity.VendorObj != null)
                  _numVendorNumber.Enabled = _editor.SlaveParams.VendorNumberAccess == AccessRight.ReadWrite;
               else _numVendorNumber.Enabled = false;

               _numProductNumber.Value = identity.uiProductCode;
               if (identity.ProductObj != null)
                  _numProductNumber.Enabled = (_editor.SlaveParams.ProductNumberAccess == AccessRight.ReadWrite);
               else
                  _numProductNumber.Enabled = false;

               _numRevisionNumber.Value = identity.uiRevision;
               if (identity.RevisionObj != null)
                  _numRevisionNumber.Enabled = (_editor.SlaveParams.RevisionNumberAccess == AccessRight.ReadWrite);
               else
                  _numRevisionNumber.Enabled = false;
            }
         }
         catch { }
         finally
         {
            _bReloadActive = false;
         }

      }
      #endregion

      #endregion
      #region private methods/member
      /// <summary>
      /// Only flags the page, so a hidden page is not rebuilt on every parameter change.
      /// </summary>
      private void frame_ParameterChanged(object sender, ParameterChangedEventArgs e)
      {
         _bReload = true;
      }
      #endregion
      #region EventHandler
      /// <summary>
      /// called if the process image editor button is clicked
      /// </summary>
      /// <param name="sender"> the button </param>
      /// <param name="e">event data</param>
      private void _btEditIO_Click(object sender, EventArgs e)
      {
         // On OK with changes, the steps run in this order: the edited ranges become PDO mappings,
         // are written into the dictionary, the page's fields are copied back, the new list
         // replaces liIoRange, and the editor saves.
         FormEditIORange frm = new FormEditIORange(_editor.SlaveParams);
         if (frm.ShowDialog() == DialogResult.OK)
         {
            if (frm.bConfigChanged)
            {
               IoRangeHelper helper = new IoRangeHelper(_editor.SlaveParams.OD, frm.IoRangeList);
               helper.CreatePDOMappings();

               helper.SaveToOD();
               SetProjectChange(this, new EventArgs());

               //Damit man es schließen kann bzw. am Editor einen Änderung erkennt.
               _editor.SlaveParams.liIoRange = frm.IoRangeList;
               // Saving reloads the pages, so the dictionary and PDO pages show the new objects.
               _editor.Save(true);
            }
         }
      }
      /// <summary>
      /// Called if the SDO Parameter Editor button is clicked
      /// </summary>
      /// <param name="sender"> the button</param>
      /// <param name="e">Event data</param>
      private void _btEditSDOParam_Click(object sender, EventArgs e)
      {
         // The dialog receives new SDOParameter objects built from each stored one, not the stored
         // objects, and its list is swapped into liSdoRange only on OK with changes.
         FormEditSDORange frm = new FormEditSDORange(_editor.SlaveParams);
         List<SDOParameter> lst = new List<SDOParameter>();
         foreach (SDOParameter para in _editor.SlaveParams.liSdoRange)
            lst.Add(new SDOParameter(para));
         frm.SdoRangeList = lst;

         if (frm.ShowDialog() == DialogResult.OK)
         {
            if (frm.bConfigChanged)
            {
               SdoRangeHelper helper = new SdoRangeHelper(_editor.SlaveParams.OD, frm.SdoRangeList);

               helper.SaveToOD();
               SetProjectChange(this, new EventArgs());

               _editor.SlaveParams.liSdoRange = frm.SdoRangeList;
               _editor.Save(true);
            }
         }
      }

      private void _btGenEDSFile_Click(object sender, EventArgs e)
      {
         // The editor is saved before the export reads SlaveParams.
         _editor.Save(true);

         EDSExport eds = new EDSExport();
         // A dictionary without its mandatory objects (no EDS in the description) is told, as the import tells its errors.
         try
         {
            eds.ExportEDSFile(_editor.SlaveParams.stProductName, _editor.SlaveParams);
         }
         catch (Exception ex)
         {
            SystemInstances.Engine.MessageService.Error(ex.Message);
         }
      }
      /// <summary>
      /// Changed in the Controls. 
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void SetProjectChange(object sender, EventArgs e)
      {
         // Requires ConnectorEditorFrame to be set. Every control value is copied back, not only
         // the one that changed. For example, editing the vendor name also rewrites uiNodeID and
         // the three identity entries from their boxes.
         if (!_bReloadActive)
         {
            ConnectorEditorFrame.GetConnector(ConnectorId, true);   //Set Changed-Property
            if (_editor != null)
            {
               _editor.SlaveParams.bChanged = true;
               // The cast cannot overflow, since the box is limited to 1..127.
               _editor.SlaveParams.uiNodeID = (uint)_numNodeId.Value;
               _editor.SlaveParams.stProductName = _tbProductName.Text;
               _editor.SlaveParams.stVendorName = _tbVendorName.Text;

               IdentityObject identity = new IdentityObject(_editor.SlaveParams.OD);
               // Identity numbers are stored as decimal strings in each existing entry's
               // DefaultValue; for example, a vendor box value of 4660 becomes "4660".
               if (identity.VendorObj != null)
                  identity.VendorObj.DefaultValue = _numVendorNumber.Value.ToString();
               if (identity.ProductObj != null)
                  identity.ProductObj.DefaultValue = _numProductNumber.Value.ToString();
               if (identity.RevisionObj != null)
                  identity.RevisionObj.DefaultValue = _numRevisionNumber.Value.ToString();
            }
         }
      }
      #endregion EventHandler
      #region IEditorPageAppearance implementierung

      public bool IsHidden
      {
         get
         {
            return _bIsHidden;
         }
         set
         {
            _bIsHidden = value;
            // Showing the page with a reload pending clears the flag first and then reloads.
            // Hiding the page, or showing it with nothing pending, only stores the state.
            if (!_bIsHidden && _bReload)
            {
               _bReload = false;
               this.Reload();
            }
         }
      }

      #endregion

      #region IEditorPageAppearance Members
      public System.Collections.Generic.IList<System.Windows.Forms.Control> OnlineModeExcludeList
      {
         get
         {
            // A new list is built on each call and holds only the EDS export button.
            List<Control> list = new List<Control>();
            list.Add(this._btSaveEDS);
            return list;
         }
      }

      public bool IsOnline
      {
         set
         {
            _bIsOnline = value;
         }
      }

      public bool HasOnlineMode
      {
         get
         {
            return false;
         }
      }
      #endregion

      private void _btLoadEDS_Click(object sender, EventArgs e)
      {
         // Unlike the other buttons, loading does nothing while no editor is set.
         if (_editor == null)
            return;

         

         if (_openFileDialog.ShowDialog(SystemInstances.FrameForm) == DialogResult.OK)
         {
            try
            {
               Cursor.Current = Cursors.WaitCursor;
               EDSImport import = new EDSImport(_openFileDialog.FileName);
               List<string> liObjectNotImported;
               // Parses the chosen file into a separate dictionary, so the current one stays
               // untouched until both prompts are passed.
               CANObjectDictionary od = import.GetObjectDictionary(out liObjectNotImported);

               // The cursor is reset before any prompt is shown. The finally block resets it again
               // for the early returns and the error path.
               Cursor.Current = Cursors.Default;
               if (liObjectNotImported.Count > 0)
               {
                  // The message is the prefix followed by each skipped object name with a trailing
                  // space, for example prefix + "a b ". Answering No, which is the default,
                  // cancels the import.
                  string stError = Strings.EDSImportObjectSkipped;
                  foreach (string st in liObjectNotImported)
                     stError += st + " ";
                  if (SystemInstances.Engine.MessageService.Prompt(stError, PromptChoice.YesNo, PromptResult.No) == PromptResult.No)
                     return;
               }

               // The warning is asked only when either range list has entries, since both lists
               // are cleared below.
               if (_editor.SlaveParams.liIoRange.Count > 0 || _editor.SlaveParams.liSdoRange.Count > 0)
               {
                  if(SystemInstances.Engine.MessageService.Prompt(Strings.WarningImportEDSFile,PromptChoice.YesNo,PromptResult.No)==PromptResult.No)
                     return;
               }

               // Indices are collected first and removed in a second loop, so the dictionary is
               // not modified while it is being enumerated.
               List<uint> lstRemove = new List<uint>();
               //Delete all user objects:
               _editor.SlaveParams.OD.dtSRDODirection = od.dtSRDODirection;
               foreach (IODObject obj in _editor.SlaveParams.OD)
                  lstRemove.Add(obj.Index);
               foreach (uint nIndex in lstRemove)
                  _editor.SlaveParams.OD.RemoveObject(nIndex);

               //Add all new:
               foreach (IODObject obj in od)
                  _editor.SlaveParams.OD.AddObject(obj);

               // The range lists are cleared to match the newly loaded dictionary.
               _editor.SlaveParams.liIoRange.Clear();
               _editor.SlaveParams.liSdoRange.Clear();
               _editor.SlaveParams.stVendorName = import.VendorName;
               _editor.SlaveParams.stProductName = import.ProductName;

               // Reload first puts the imported names and identity numbers into the controls.
               // SetProjectChange then copies them back and marks the change; its sender and null
               // event data are not read.
               Reload();
               SetProjectChange(this._btLoadEDS, null);
               _editor.Save(true);
            }
            catch (Exception ex)
            {
               SystemInstances.Engine.MessageService.Error(ex.Message);
            }
            finally
            {
               Cursor.Current = Cursors.Default;
            }
         }
      }

      #region Component Designer generated code
      /// <summary>
      /// Disposes the designer component container together with the control.
      /// </summary>
      protected override void Dispose(bool disposing)
      {
         if (disposing && (components != null))
         {
            components.Dispose();
         }
         base.Dispose(disposing);
      }

      /// <summary>
      /// Wires each edit box's ValueChanged or TextChanged to SetProjectChange and each button to
      /// its handler; the export button runs _btGenEDSFile_Click. The node ID range of 1..127 set
      /// here is the same as in Reload.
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
         this._btLoadEDS = new System.Windows.Forms.Button();
         this._numRevisionNumber = new System.Windows.Forms.NumericUpDown();
         this._numProductNumber = new System.Windows.Forms.NumericUpDown();
         this._numVendorNumber = new System.Windows.Forms.NumericUpDown();
         this.label6 = new System.Windows.Forms.Label();
         this.label5 = new System.Windows.Forms.Label();
         this._tbProductName = new System.Windows.Forms.TextBox();
         this.label4 = new System.Windows.Forms.Label();
         this.label3 = new System.Windows.Forms.Label();
         this._btSaveEDS = new System.Windows.Forms.Button();
         this._tbVendorName = new System.Windows.Forms.TextBox();
         this.label2 = new System.Windows.Forms.Label();
         this._openFileDialog = new System.Windows.Forms.OpenFileDialog();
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
         this._numNodeId.Maximum = new decimal(new int[] { 127, 0, 0, 0 });
         this._numNodeId.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
         this._numNodeId.Name = "_numNodeId";
         this._numNodeId.Value = new decimal(new int[] { 1, 0, 0, 0 });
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
         this._grpEDSFile.Controls.Add(this._btLoadEDS);
         this._grpEDSFile.Controls.Add(this._numRevisionNumber);
         this._grpEDSFile.Controls.Add(this._numProductNumber);
         this._grpEDSFile.Controls.Add(this._numVendorNumber);
         this._grpEDSFile.Controls.Add(this.label6);
         this._grpEDSFile.Controls.Add(this.label5);
         this._grpEDSFile.Controls.Add(this._tbProductName);
         this._grpEDSFile.Controls.Add(this.label4);
         this._grpEDSFile.Controls.Add(this.label3);
         this._grpEDSFile.Controls.Add(this._btSaveEDS);
         this._grpEDSFile.Controls.Add(this._tbVendorName);
         this._grpEDSFile.Controls.Add(this.label2);
         this._grpEDSFile.Name = "_grpEDSFile";
         this._grpEDSFile.TabStop = false;
         // 
         // _btLoadEDS
         // 
         resources.ApplyResources(this._btLoadEDS, "_btLoadEDS");
         this._btLoadEDS.Name = "_btLoadEDS";
         this._btLoadEDS.UseVisualStyleBackColor = true;
         this._btLoadEDS.Click += new System.EventHandler(this._btLoadEDS_Click);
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
         // _btSaveEDS
         // 
         resources.ApplyResources(this._btSaveEDS, "_btSaveEDS");
         this._btSaveEDS.Name = "_btSaveEDS";
         this._btSaveEDS.UseVisualStyleBackColor = true;
         this._btSaveEDS.Click += new System.EventHandler(this._btGenEDSFile_Click);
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
         // _openFileDialog
         // 
         resources.ApplyResources(this._openFileDialog, "_openFileDialog");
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
