using System;
using System.Collections;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorSercos3
{
    /// <summary>
    /// Dialog of the init page to add or edit a startup IDN: the IDN (typed in, or picked from the
    /// object directory, several at once) and the value to write.
    /// </summary>
    public class ModuleIDNSelect : Form
    {
        private ListBox _lbDirectory = new ListBox();
        private TextBox _tbIDN = new TextBox();
        private TextBox _tbValue = new TextBox();
        private Button _btOK = new Button();
        private Button _btCancel = new Button();
        private ArrayList _directory = new ArrayList();

        public ModuleIDNSelect()
        {
            Text = strings.IDNSelectTitle;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ClientSize = new System.Drawing.Size(360, 260);
            Label lblDirectory = new Label() { Text = strings.IDNSelectDirectory, Left = 10, Top = 10, Width = 340 };
            _lbDirectory.SetBounds(10, 30, 340, 110);
            _lbDirectory.Name = "_lbDirectory";
            _lbDirectory.SelectionMode = SelectionMode.MultiExtended;
            _lbDirectory.SelectedIndexChanged += new EventHandler(_lbDirectory_SelectedIndexChanged);
            Label lblIDN = new Label() { Text = strings.IDNSelectIDN, Left = 10, Top = 153, Width = 80 };
            _tbIDN.SetBounds(100, 150, 250, 20);
            _tbIDN.Name = "_tbIDN";
            Label lblValue = new Label() { Text = strings.IDNSelectValue, Left = 10, Top = 183, Width = 80 };
            _tbValue.SetBounds(100, 180, 250, 20);
            _tbValue.Name = "_tbValue";
            _btOK.SetBounds(190, 220, 75, 25);
            _btOK.Name = "_btOK";
            _btOK.Text = "OK";
            _btOK.Click += new EventHandler(_btOK_Click);
            _btCancel.SetBounds(275, 220, 75, 25);
            _btCancel.Text = "Cancel";
            _btCancel.DialogResult = DialogResult.Cancel;
            AcceptButton = _btOK;
            CancelButton = _btCancel;
            Controls.AddRange(new Control[] { lblDirectory, _lbDirectory, lblIDN, _tbIDN, lblValue, _tbValue, _btOK, _btCancel });
        }

        /// <summary>Lists the IDNs of the connector's object directory that may be written in the phase (2, 3 or 4).</summary>
        public void LoadObjectDirectory(IConnector connector, bool bAll, int nPhase)
        {
            _directory.Clear();
            _lbDirectory.Items.Clear();
            foreach (IDNITEM item in new Sercos3ConfigHelper(connector).GetAvailableIDN())
            {
                if (bAll || (nPhase == 2 && item.bPhase2Writeable) || (nPhase == 3 && item.bPhase3Writeable) || (nPhase == 4 && item.bPhase4Writeable))
                {
                    _directory.Add(item);
                    _lbDirectory.Items.Add(item.EIDN + " " + item.stName);
                }
            }
        }

        /// <summary>Shows the item; bOnlyFromDirectory: the IDN can only be picked from the directory;
        /// bModule: the dialog edits a module's IDN (several may be picked).</summary>
        public void SetFormData(IDNITEM item, bool bOnlyFromDirectory, bool bModule)
        {
            _tbIDN.Text = item.EIDN.Bin != 0 ? item.EIDN.ToString() : string.Empty;
            _tbValue.Text = item.stValue;
            _tbIDN.ReadOnly = bOnlyFromDirectory;
            _lbDirectory.SelectionMode = bModule ? SelectionMode.MultiExtended : SelectionMode.One;
        }

        /// <summary>The number of IDNs picked: those selected in the directory, at least one.</summary>
        public int GetNumberSelected()
        {
            return Math.Max(1, _lbDirectory.SelectedIndices.Count);
        }

        public void GetFormData(IDNITEM item)
        {
            EIDN eidn = EIDN.Parse(_tbIDN.Text);
            // The name belongs to the IDN: another IDN takes the directory's name, or none.
            if (eidn.Bin != item.EIDN.Bin)
                item.stName = string.Empty;
            item.EIDN = eidn;
            item.stValue = _tbValue.Text;
            foreach (IDNITEM entry in _directory)
            {
                if (entry.EIDN.Bin == item.EIDN.Bin)
                    Take(entry, item);
            }
        }

        /// <summary>Fills the items with the IDNs selected in the directory, all with the value typed in.</summary>
        public void GetFormData(IDNITEM[] items)
        {
            for (int i = 0; i < items.Length && i < _lbDirectory.SelectedIndices.Count; i++)
            {
                IDNITEM entry = (IDNITEM)_directory[_lbDirectory.SelectedIndices[i]];
                items[i] = new IDNITEM();
                Take(entry, items[i]);
                items[i].EIDN = entry.EIDN;
                items[i].stValue = _tbValue.Text;
            }
        }

        private static void Take(IDNITEM entry, IDNITEM item)
        {
            item.stName = entry.stName;
            item.bPhase2Writeable = entry.bPhase2Writeable;
            item.bPhase3Writeable = entry.bPhase3Writeable;
            item.bPhase4Writeable = entry.bPhase4Writeable;
        }

        private void _lbDirectory_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_lbDirectory.SelectedIndices.Count > 0)
                _tbIDN.Text = ((IDNITEM)_directory[_lbDirectory.SelectedIndices[0]]).EIDN.ToString();
        }

        private void _btOK_Click(object sender, EventArgs e)
        {
            // Several picked IDNs come from the directory; a single one must be a valid IDN.
            if (_lbDirectory.SelectedIndices.Count <= 1 && EIDN.Parse(_tbIDN.Text) == null)
            {
                SystemInstances.Engine.MessageService.Error(string.Format(strings.InvalidIDN, _tbIDN.Text));
                return;
            }
            DialogResult = DialogResult.OK;
        }
    }

    /// <summary>The IDN dialog of a slave's init page.</summary>
    public class SlaveIDNSelect : ModuleIDNSelect
    {
    }
}
