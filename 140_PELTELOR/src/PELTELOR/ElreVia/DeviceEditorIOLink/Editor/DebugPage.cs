/*
 * Gives an editor page for reading or writing raw parameter bytes at a typed index and subindex.
 * btnExecute_Click parses the inputs in decimal or hexadecimal, as chosen in cmbboxHexDec, and
 * hands a read or write service with Callback attached to environment.ServiceHandler. Callback
 * then shows the read bytes in the values box in the current number format or passes an error to
 * environment.ParameterError.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;

using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceEditorIOLink.Resources;
using PELTELOR.ElreVia.DeviceEditorIOLink.Services;

namespace PELTELOR.ElreVia.DeviceEditorIOLink.Editor
{
    public class DebugPage : UserControl, IEditorPage, IEditorPageAppearance2, IEditorPageAppearance
    {
        private IOLinkEditorEnvironment environment;

        private System.ComponentModel.IContainer components;
        private Label lblIndex;
        private Label lblSubindex;
        private Label lblValues;
        private TextBox txtboxIndex;
        private TextBox txtboxValues;
        private TextBox txtboxSubindex;
        private Button btnExecute;
        private ComboBox cmbboxHexDec;
        private ComboBox cmbboxReadWrite;

        public DebugPage(IOLinkEditorEnvironment environment)
            : base()
        {
            this.environment = environment;

            InitializeComponent();
        }



        #region IEditorPage Members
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
            get { return Strings.DebugPageName; }
        }

        public string PageIdentifier
        {
            get { return "IOLinkDebugPage"; }
        }
        #endregion

        /// <summary>
        /// Only ReadOk changes the page; on either error the sender and the returned bytes go to
        /// DisplayError, and WriteOk or any other result is ignored.
        /// </summary>
        private void Callback(ParameterServiceResult result, object sender, byte[] values)
        {
            switch (result)
            {
                case ParameterServiceResult.ReadOk:
                    setReadValues(values);
                    break;
                case ParameterServiceResult.WriteOk:
                    // success
                    break;
                case ParameterServiceResult.ReadError:
                case ParameterServiceResult.WriteError:
                    environment.ParameterError.DisplayError(sender, values);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// An invalid index, subindex or write value ends the click silently with nothing sent;
        /// text other than "Read" or "Write" also sends nothing.
        /// </summary>
        private void btnExecute_Click(object sender, EventArgs e)
        {
            int? index = this.getIndex();
            if (index == null)
                return;

            int? subindex = this.getSubindex();
            if (subindex == null)
                return;

            switch (this.cmbboxReadWrite.Text)
            {
                case "Read":
                    environment.ServiceHandler.Work(new ReadParameterService(index.Value, subindex.Value, null, Callback));
                    break;
                case "Write":
                    byte[] arr = this.getWriteValues();
                    if (arr == null)
                        return;
                    environment.ServiceHandler.Work(new WriteParameterService(index.Value, subindex.Value, null, Callback, arr));
                    break;
            }
        }

        private NumberStyles getFormat()
        {
            // Only the exact text "Dec" selects decimal; any other text, including an empty box,
            // parses as hex, so "10" means 16.
            return this.cmbboxHexDec.Text == "Dec" ? NumberStyles.Number : NumberStyles.HexNumber;
        }

        private string getFormater()
        {
            // In hex each byte shows as two lowercase digits, 10 as "0a"; in decimal as "10".
            return this.cmbboxHexDec.Text == "Dec" ? "{0}" : "{0:x2}";
        }

        private int? getIndex()
        {
            try
            {
                // Any parse failure or overflow is caught and turned into null; the parsed int is
                // passed on as is.
                return int.Parse(this.txtboxIndex.Text, this.getFormat());
            }
            catch
            {
                return null;
            }
        }

        private int? getSubindex()
        {
            try
            {
                return int.Parse(this.txtboxSubindex.Text, this.getFormat());
            }
            catch
            {
                return null;
            }
        }

        private byte[] getWriteValues()
        {
            try
            {
                // Splits on spaces, dropping empty tokens, and parses each as a byte, so hex "0A
                // ff" gives {10, 255}. One bad token, or one above 255 such as hex "100", makes
                // the whole result null; an empty box gives an empty array, which is still
                // written.
                return Array.ConvertAll<string, byte>
                (
                    this.txtboxValues.Text.Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries),
                    delegate(string s) { return byte.Parse(s, this.getFormat()); }
                );
            }
            catch
            {
                return null;
            }
        }

        private void setReadValues(byte[] arr)
        {
            // The format is read per byte when the result arrives, so the current mode is used,
            // not the one chosen at request time.
            this.txtboxValues.Text = String.Join
            (
                " ",
                Array.ConvertAll<byte, string>
                (
                    arr,
                    delegate(Byte b) { return String.Format(this.getFormater(), b); }
                )
            );
        }

        private void cmbboxReadWrite_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Values are editable only for writes; for reads Callback fills the box.
            this.txtboxValues.Enabled = this.cmbboxReadWrite.Text == "Write";
        }

        public bool HasOnlineMode
        {
            get { return true; }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DebugPage));
            this.lblIndex = new Label();
            this.lblSubindex = new Label();
            this.lblValues = new Label();
            this.txtboxIndex = new TextBox();
            this.txtboxValues = new TextBox();
            this.txtboxSubindex = new TextBox();
            this.btnExecute = new Button();
            this.cmbboxHexDec = new ComboBox();
            this.cmbboxReadWrite = new ComboBox();
            this.SuspendLayout();
            // 
            // lblIndex
            // 
            resources.ApplyResources(this.lblIndex, "lblIndex");
            this.lblIndex.Name = "lblIndex";
            // 
            // lblSubindex
            // 
            resources.ApplyResources(this.lblSubindex, "lblSubindex");
            this.lblSubindex.Name = "lblSubindex";
            // 
            // lblValues
            // 
            resources.ApplyResources(this.lblValues, "lblValues");
            this.lblValues.Name = "lblValues";
            // 
            // txtboxIndex
            // 
            resources.ApplyResources(this.txtboxIndex, "txtboxIndex");
            this.txtboxIndex.Name = "txtboxIndex";
            // 
            // txtboxValues
            // 
            resources.ApplyResources(this.txtboxValues, "txtboxValues");
            this.txtboxValues.Name = "txtboxValues";
            // 
            // txtboxSubindex
            // 
            resources.ApplyResources(this.txtboxSubindex, "txtboxSubindex");
            this.txtboxSubindex.Name = "txtboxSubindex";
            // 
            // btnExecute
            // 
            resources.ApplyResources(this.btnExecute, "btnExecute");
            this.btnExecute.Name = "btnExecute";
            this.btnExecute.UseVisualStyleBackColor = true;
            this.btnExecute.Click += new EventHandler(this.btnExecute_Click);
            // 
            // cmbboxHexDec
            // 
            this.cmbboxHexDec.FormattingEnabled = true;
            this.cmbboxHexDec.Items.AddRange(new object[] {
                resources.GetString("cmbboxHexDec.Items"),
                resources.GetString("cmbboxHexDec.Items1")});
            resources.ApplyResources(this.cmbboxHexDec, "cmbboxHexDec");
            this.cmbboxHexDec.Name = "cmbboxHexDec";
            // 
            // cmbboxReadWrite
            // 
            this.cmbboxReadWrite.FormattingEnabled = true;
            this.cmbboxReadWrite.Items.AddRange(new object[] {
                resources.GetString("cmbboxReadWrite.Items"),
                resources.GetString("cmbboxReadWrite.Items1")});
            resources.ApplyResources(this.cmbboxReadWrite, "cmbboxReadWrite");
            this.cmbboxReadWrite.Name = "cmbboxReadWrite";
            this.cmbboxReadWrite.SelectedIndexChanged += new EventHandler(this.cmbboxReadWrite_SelectedIndexChanged);
            // 
            // DebugPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.cmbboxReadWrite);
            this.Controls.Add(this.cmbboxHexDec);
            this.Controls.Add(this.btnExecute);
            this.Controls.Add(this.txtboxSubindex);
            this.Controls.Add(this.txtboxValues);
            this.Controls.Add(this.txtboxIndex);
            this.Controls.Add(this.lblValues);
            this.Controls.Add(this.lblSubindex);
            this.Controls.Add(this.lblIndex);
            this.Name = "DebugPage";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
