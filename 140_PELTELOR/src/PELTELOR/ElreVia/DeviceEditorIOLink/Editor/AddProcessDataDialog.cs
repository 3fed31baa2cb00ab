/*
 * Collects the description of one process data entry in a dialog: name, input or output channel,
 * datatype, bit offset, bit length, fixed length and encoding. The public properties read the
 * controls at the moment they are called, so a caller reads them after the dialog closes with
 * DialogResult.OK. Choosing a datatype enables only the length and encoding controls that apply to
 * it. Typing in the name box turns the OK button on or off according to the name's length.
 */
using System;

using System.Windows.Forms;

namespace PELTELOR.ElreVia.DeviceEditorIOLink.Editor
{
    public partial class AddProcessDataDialog : Form
    {
        public string VarName
        {
            get { return this.txtName.Text; }
        }

        /// <summary>
        /// The designer limits numBitOffset to 0..255, numBitLength to 2..64 and numFixedLength to
        /// 1..32, so these casts to ushort and byte always fit.
        /// </summary>
        public ushort BitOffset
        {
            get { return (ushort)numBitOffset.Value; }
        }

        public string Channel
        {
            get { return rbInput.Checked ? "Input" : "Output"; }
        }

        /// <summary>
        /// This is not null after construction, because the constructor selects item 0 and the
        /// DropDownList style leaves no way to clear the selection by typing.
        /// </summary>
        public string Datatype
        {
            get { return this.comboBoxDatatype.SelectedItem.ToString(); }
        }

        public ushort BitLength
        {
            get { return (ushort)numBitLength.Value; }
        }

        public byte FixedLength
        {
            get { return (byte)numFixedLength.Value; }
        }

        public string Encoding
        {
            get { return rbUTF8.Checked ? "UTF8" : "USASCII"; }
        }

        public AddProcessDataDialog()
        {
            InitializeComponent();

            // Setting the index raises SelectedIndexChanged, which sets the enabled state of the
            // length and encoding controls for the first datatype before the dialog is shown.
            this.comboBoxDatatype.SelectedIndex = 0;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Setting DialogResult is how a ShowDialog caller tells OK from Cancel before it reads
            // the properties.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void comboBoxDatatype_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Everything is disabled first and the switch turns back on only what the chosen type
            // needs. A type not listed keeps all of them disabled. The properties still return the
            // values of disabled controls.
            this.lblBitLength.Enabled = false;
            this.numBitLength.Enabled = false;
            this.lblFixedLength.Enabled = false;
            this.numFixedLength.Enabled = false;
            this.lblEncoding.Enabled = false;
            this.rbUSASCII.Enabled = false;
            this.rbUTF8.Enabled = false;
            switch (comboBoxDatatype.SelectedItem.ToString())
            {
                case "IntegerT":
                    this.lblBitLength.Enabled = true;
                    this.numBitLength.Enabled = true;
                    break;
                case "UIntegerT":
                    this.lblBitLength.Enabled = true;
                    this.numBitLength.Enabled = true;
                    break;

                case "OctetStringT":
                    this.lblFixedLength.Enabled = true;
                    this.numFixedLength.Enabled = true;
                    break;

                case "StringT":
                    this.lblFixedLength.Enabled = true;
                    this.numFixedLength.Enabled = true;
                    this.lblEncoding.Enabled = true;
                    this.rbUSASCII.Enabled = true;
                    this.rbUTF8.Enabled = true;
                    break;
                default:
                    break;
            }
        }

        private void txtName_TextChanged(object sender, EventArgs e)
        {
            // The name needs at least two characters, so "A" keeps OK disabled and "AB" enables
            // it.
            this.btnOK.Enabled = this.txtName.Text.Length > 1;
        }
    }
}
