/*
 * Editor page that shows and edits the process-data parameters held in the host parameter set of
 * the environment's connector. refreshList rebuilds the list view from that set after construction
 * and after every change. The add button builds one typed parameter from a dialog, the remove
 * button clears all of them through ProcessDataManager, and autodetect clears them and then asks
 * the device for its input and output process-data lengths. Those reads finish in readCallback,
 * which decodes each one-byte length, adds matching parameters and refreshes the list once the
 * service handler reports it is done.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceEditorIOLink.Services;
using PELTELOR.ElreVia.DeviceEditorIOLink.Resources;
using PELTELOR.ElreVia.DeviceEditorIOLink.IODD_generic;

namespace PELTELOR.ElreVia.DeviceEditorIOLink.Editor
{
    public class ProcessDataEditor : System.Windows.Forms.UserControl, PELTELOR.ElreVia.DeviceEditor.IEditorPage, PELTELOR.ElreVia.DeviceEditor.IEditorPageAppearance
    {
        #region Declare

        /// <summary>
        /// Supplies the connector frame, connector id, IODD tools, variable instances, service
        /// handler and error display used by the handlers.
        /// </summary>
        private IOLinkEditorEnvironment environment = null;

        /// <summary>
        /// Does the actual adding and removing of IO parameters; this control only gathers the
        /// values.
        /// </summary>
        private ProcessDataManager processDataManager = null;

        private System.ComponentModel.IContainer components = null;
        public System.Windows.Forms.Button btnAddProcessData;
        public System.Windows.Forms.Button btnRemoveProcessData;
        private System.Windows.Forms.ListView listViewPD;
        private System.Windows.Forms.ColumnHeader columnName;
        private System.Windows.Forms.ColumnHeader columnDatatype;
        private System.Windows.Forms.ColumnHeader columnDirection;
        private System.Windows.Forms.ColumnHeader columnBitOffset;
        private System.Windows.Forms.ColumnHeader columnBitLength;
        private System.Windows.Forms.Label lblProcessData;
        public System.Windows.Forms.Button btnAutodetect;
        private System.Windows.Forms.PictureBox pB_VendorLogo;
        private System.Windows.Forms.PictureBox pictureBox4;
        private System.Windows.Forms.PictureBox pictureBox5;

        #endregion

        #region Properties

        public System.Windows.Forms.Control Control { get { return this; } }

        public System.Drawing.Icon Icon { get { return null; } }

        public string PageName { get { return Strings.ProcessDataEditorPageName; } }

        /// <summary>
        /// Fixed identifier, independent of the localized PageName.
        /// </summary>
        public string PageIdentifier { get { return "IOLinkProcessDataEditor"; } }

        #endregion

        #region Constructors

        public ProcessDataEditor(IOLinkEditorEnvironment environment, ProcessDataManager processDataManager)
        {
            this.environment = environment;
            this.processDataManager = processDataManager;
            // Must run before refreshList, which fills the list view created here.
            this.InitializeComponent();

            this.refreshList();
        }

        #endregion

        #region public operations

        /// <summary>
        /// Clears and refills the list from the host parameter set. Only Input and Output channel
        /// parameters are shown. For each one, the parameter with the next Id is read for its
        /// bitOffset and bitLength sub-elements, so the list depends on that pairing being kept
        /// wherever the parameters are added.
        /// </summary>
        public void refreshList()
        {
            this.listViewPD.Items.Clear();

            // Reading passes false here, while the handlers that change the set pass true.
            IConnector connector = this.environment.ConnectorEditorFrame.GetConnector(this.environment.ConnectorId, false);
            IParameterSet2 deviceParameterSet = connector.HostParameterSet as IParameterSet2;

            foreach (IParameter param in deviceParameterSet)
            {
                if (param.ChannelType == ChannelType.Input || param.ChannelType == ChannelType.Output)
                {
                    IParameter paramInfo = deviceParameterSet.GetParameter(param.Id + 1);
                    ListViewItem item = new ListViewItem(new string[] { param.VisibleName, param.GetTypeString(), param.ChannelType.ToString(), paramInfo.SubElements["bitOffset"].Value, paramInfo.SubElements["bitLength"].Value });
                    this.listViewPD.Items.Add(item);
                }
            }
        }
        #endregion


        #region UI Events

        private void btnAddProcessData_Click(object sender, EventArgs e)
        {
            AddProcessDataDialog dlg = new AddProcessDataDialog();
            dlg.ShowDialog();

            // Any result other than OK adds nothing; the dialog is still disposed.
            if (dlg.DialogResult != DialogResult.OK)
            {
                dlg.Dispose();
                return;
            }

            IConnector connector = this.environment.ConnectorEditorFrame.GetConnector(this.environment.ConnectorId, true);
            IParameterSet2 deviceParameterSet = connector.HostParameterSet as IParameterSet2;

            SimpleDatatypeT datatypeClass = null;
            // Same string-to-type mapping as in GenericParameter; an unknown Datatype leaves
            // datatypeClass null when it is handed to RichSimpleDatatype.
            switch (dlg.Datatype)
            {
                case "IntegerT":
                    datatypeClass = new IntegerT(dlg.BitLength);
                    break;
                case "UIntegerT":
                    datatypeClass = new UIntegerT(dlg.BitLength);
                    break;
                case "Float32T":
                    datatypeClass = new Float32T();
                    break;
                case "BooleanT":
                    datatypeClass = new BooleanT();
                    break;
                case "OctetStringT":
                    datatypeClass = new OctetStringT(dlg.FixedLength);
                    break;
                case "StringT":
                    CharacterEncodingT characterEncoding = dlg.Encoding == "UTF8" ? CharacterEncodingT.UTF8 : CharacterEncodingT.ISO_8859_1;
                    datatypeClass = new StringT(dlg.FixedLength, characterEncoding);
                    break;
                case "TimeT":
                    datatypeClass = new TimeT();
                    break;
                case "TimeSpanT":
                    datatypeClass = new TimeSpanT();
                    break;
            }
            RichSimpleDatatype datatype = new RichSimpleDatatype(this.environment.IODDTools, datatypeClass);
            datatype.name = dlg.VarName;
            datatype.bitOffset = dlg.BitOffset;

            // Any channel text other than "Input" yields an output parameter.
            ChannelType channelType = dlg.Channel == "Input" ? ChannelType.Input : ChannelType.Output;
            // Disposed only after every dialog value has been read.
            dlg.Dispose();
            this.processDataManager.addIOParameter(deviceParameterSet, datatype, channelType, null);
            this.refreshList();
        }

        private void btnRemoveProcessData_Click(object sender, EventArgs e)
        {
            IConnector connector = this.environment.ConnectorEditorFrame.GetConnector(this.environment.ConnectorId, true);
            IParameterSet deviceParameterSet = connector.HostParameterSet;
            // Removes every IO parameter at once; there is no per-row removal.
            this.processDataManager.removeAllIOParameter(deviceParameterSet);
            this.refreshList();
        }

        private void btnAutodetect_Click(object sender, EventArgs e)
        {
            // Clears existing process data first, so detected parameters replace the old ones
            // rather than adding to them.
            btnRemoveProcessData_Click(null, null);
            // Subindices 6 and 7 are the only two that readCallback accepts; it maps 6 to input
            // and 7 to output.
            VariableInstance pdInLength = environment.VariableInstances.GetInstance("V_DirectParameters_1", 6);
            VariableInstance pdOutLength = environment.VariableInstances.GetInstance("V_DirectParameters_1", 7);
            List<IIOLinkService> serviceList = new List<IIOLinkService>();
            serviceList.Add(new ReadParameterService(pdInLength, readCallback));
            serviceList.Add(new ReadParameterService(pdOutLength, readCallback));
            // Both reads go to the service handler in one batch, and each result arrives
            // separately through readCallback.
            environment.ServiceHandler.Work(serviceList, false);
        }

        /// <summary>
        /// Handles one read result. A successful read is ignored unless it comes from a
        /// VariableInstance at index 0, subindex 6 or 7, with exactly one byte; an ignored read
        /// also skips the refresh check. Failures go to the error display, with the sender cast to
        /// ParameterService.
        /// </summary>
        private void readCallback(ParameterServiceResult result, object sender, byte[] values)
        {
            if (result == ParameterServiceResult.ReadOk)
            {
                if (!(sender is VariableInstance) || values.Length != 1)
                    return;

                VariableInstance request = sender as VariableInstance;
                if (request.Index != 0 || (request.Subindex != 6 && request.Subindex != 7))
                    return;

                ChannelType channelType = request.Subindex == 6 ? ChannelType.Input : ChannelType.Output;

                // Bit 7 selects the layout and the low five bits hold the length; bits 5 and 6 are
                // ignored. With bit 7 set the length is one more than the field, so 0x83 gives
                // four byte-wide fields. With it clear, 0x0C gives one 12-bit field and 0x00 adds
                // nothing.
                bool bitFieldEncoding = (values[0] & 0x80) > 0;
                byte length = (byte)(values[0] & 0x1F);
                if (bitFieldEncoding)
                    ++length;
                if (length > 0)
                {
                    IConnector connector = this.environment.ConnectorEditorFrame.GetConnector(this.environment.ConnectorId, true);
                    IParameterSet2 deviceParameterSet = connector.HostParameterSet as IParameterSet2;

                    if (bitFieldEncoding)
                    {
                        // Structure of UINT fields
                        for (ushort i = 0; i < length; i++)
                        {
                            UIntegerT datatypeClass = new UIntegerT(8);
                            RichSimpleDatatype datatype = new RichSimpleDatatype(this.environment.IODDTools, datatypeClass);
                            // Offsets run downwards, so with length 4 field [0] sits at bit 24 and
                            // field [3] at bit 0.
                            datatype.bitOffset = (ushort)((length - 1 - i) * 8);
                            datatype.name = (channelType == ChannelType.Input) ? Strings.ProcessDataIn : Strings.ProcessDataOut;
                            datatype.name += " [" + i.ToString() + "]";
                            this.processDataManager.addIOParameter(deviceParameterSet, datatype, channelType, null);
                        }
                    }
                    else
                    {
                        // Structure of BitFields packed in USINTs/UINTs
                        UIntegerT datatypeClass = new UIntegerT((ushort)length);
                        RichSimpleDatatype datatype = new RichSimpleDatatype(this.environment.IODDTools, datatypeClass);
                        // A length from 1 to 8 gives a USINT bit-field type such as
                        // TBitFieldUSINT5; 9 to 31 gives a UINT type such as TBitFieldUINT12.
                        if (length <= 8)
                            datatype.type = "localTypes:TBitFieldUSINT" + length.ToString();
                        else
                            datatype.type = "localTypes:TBitFieldUINT" + length.ToString();
                        datatype.name = (channelType == ChannelType.Input) ? Strings.ProcessDataIn : Strings.ProcessDataOut;
                        this.processDataManager.addIOParameter(deviceParameterSet, datatype, channelType, null);
                    }
                }

                // Refreshes only once the handler reports its queued services done, so the list is
                // rebuilt after the last read rather than after each one.
                if (this.environment.ServiceHandler.Done)
                {
                    this.refreshList();
                }
            }
            else
            {
                this.environment.ParameterError.DisplayError((ParameterService)sender, values);
            }
        }
        #endregion

        #region Designer

        /// <summary>
        /// Disposes the designer components container before the base control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-generated layout: texts, sizes and positions come from the control's resources,
        /// and the three buttons are wired to their click handlers here.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProcessDataEditor));
            this.btnAddProcessData = new System.Windows.Forms.Button();
            this.btnRemoveProcessData = new System.Windows.Forms.Button();
            this.listViewPD = new System.Windows.Forms.ListView();
            this.columnName = new System.Windows.Forms.ColumnHeader();
            this.columnDatatype = new System.Windows.Forms.ColumnHeader();
            this.columnDirection = new System.Windows.Forms.ColumnHeader();
            this.columnBitOffset = new System.Windows.Forms.ColumnHeader();
            this.columnBitLength = new System.Windows.Forms.ColumnHeader();
            this.lblProcessData = new System.Windows.Forms.Label();
            this.btnAutodetect = new System.Windows.Forms.Button();
            this.pB_VendorLogo = new System.Windows.Forms.PictureBox();
            this.pictureBox4 = new System.Windows.Forms.PictureBox();
            this.pictureBox5 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pB_VendorLogo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox5)).BeginInit();
            this.SuspendLayout();
            // 
            // btnAddProcessData
            // 
            this.btnAddProcessData.BackColor = System.Drawing.Color.FromArgb(128, 255, 255, 255);
            this.btnAddProcessData.FlatAppearance.BorderColor = System.Drawing.SystemColors.ControlDark;
            this.btnAddProcessData.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(120, 185, 255);
            this.btnAddProcessData.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(120, 185, 255);
            resources.ApplyResources(this.btnAddProcessData, "btnAddProcessData");
            this.btnAddProcessData.Name = "btnAddProcessData";
            this.btnAddProcessData.UseVisualStyleBackColor = false;
            this.btnAddProcessData.Click += new System.EventHandler(this.btnAddProcessData_Click);
            // 
            // btnRemoveProcessData
            // 
            this.btnRemoveProcessData.BackColor = System.Drawing.Color.FromArgb(128, 255, 255, 255);
            this.btnRemoveProcessData.FlatAppearance.BorderColor = System.Drawing.SystemColors.ControlDark;
            this.btnRemoveProcessData.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(120, 185, 255);
            this.btnRemoveProcessData.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(120, 185, 255);
            resources.ApplyResources(this.btnRemoveProcessData, "btnRemoveProcessData");
            this.btnRemoveProcessData.Name = "btnRemoveProcessData";
            this.btnRemoveProcessData.UseVisualStyleBackColor = false;
            this.btnRemoveProcessData.Click += new System.EventHandler(this.btnRemoveProcessData_Click);
            // 
            // listViewPD
            // 
            resources.ApplyResources(this.listViewPD, "listViewPD");
            this.listViewPD.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnName,
            this.columnDatatype,
            this.columnDirection,
            this.columnBitOffset,
            this.columnBitLength});
            this.listViewPD.GridLines = true;
            this.listViewPD.Name = "listViewPD";
            this.listViewPD.UseCompatibleStateImageBehavior = false;
            this.listViewPD.View = System.Windows.Forms.View.Details;
            // 
            // columnName
            // 
            resources.ApplyResources(this.columnName, "columnName");
            // 
            // columnDatatype
            // 
            resources.ApplyResources(this.columnDatatype, "columnDatatype");
            // 
            // columnDirection
            // 
            resources.ApplyResources(this.columnDirection, "columnDirection");
            // 
            // columnBitOffset
            // 
            resources.ApplyResources(this.columnBitOffset, "columnBitOffset");
            // 
            // columnBitLength
            // 
            resources.ApplyResources(this.columnBitLength, "columnBitLength");
            // 
            // lblProcessData
            // 
            resources.ApplyResources(this.lblProcessData, "lblProcessData");
            this.lblProcessData.BackColor = System.Drawing.Color.FromArgb(128, 255, 255, 255);
            this.lblProcessData.Name = "lblProcessData";
            // 
            // btnAutodetect
            // 
            this.btnAutodetect.BackColor = System.Drawing.Color.FromArgb(128, 255, 255, 255);
            this.btnAutodetect.FlatAppearance.BorderColor = System.Drawing.SystemColors.ControlDark;
            this.btnAutodetect.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(120, 185, 255);
            this.btnAutodetect.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(120, 185, 255);
            resources.ApplyResources(this.btnAutodetect, "btnAutodetect");
            this.btnAutodetect.Name = "btnAutodetect";
            this.btnAutodetect.UseVisualStyleBackColor = false;
            this.btnAutodetect.Click += new System.EventHandler(this.btnAutodetect_Click);
            // 
            // pB_VendorLogo
            // 
            this.pB_VendorLogo.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.pB_VendorLogo, "pB_VendorLogo");
            this.pB_VendorLogo.Name = "pB_VendorLogo";
            this.pB_VendorLogo.TabStop = false;
            // 
            // pictureBox4
            // 
            resources.ApplyResources(this.pictureBox4, "pictureBox4");
            this.pictureBox4.BackColor = System.Drawing.Color.FromArgb(128, 255, 255, 255);
            this.pictureBox4.Name = "pictureBox4";
            this.pictureBox4.TabStop = false;
            // 
            // pictureBox5
            // 
            resources.ApplyResources(this.pictureBox5, "pictureBox5");
            this.pictureBox5.BackColor = System.Drawing.Color.FromArgb(128, 255, 255, 255);
            this.pictureBox5.Name = "pictureBox5";
            this.pictureBox5.TabStop = false;
            // 
            // ProcessDataEditor
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btnAddProcessData);
            this.Controls.Add(this.btnRemoveProcessData);
            this.Controls.Add(this.btnAutodetect);
            this.Controls.Add(this.lblProcessData);
            this.Controls.Add(this.pB_VendorLogo);
            this.Controls.Add(this.listViewPD);
            this.Controls.Add(this.pictureBox5);
            this.Controls.Add(this.pictureBox4);
            this.Name = "ProcessDataEditor";
            ((System.ComponentModel.ISupportInitialize)(this.pB_VendorLogo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox5)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
