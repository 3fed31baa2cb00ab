/*
 * WinForms dialogs for the EtherCAT editors, all built on EthercatDialog: a two-column table of
 * label and control rows above OK and Cancel. Each subclass adds its controls with AddRow in its
 * constructor. Callers fill a dialog (SetFormData, LoadXMLFile, AddAdapter, AddListItem), show it
 * modally, and read it back with GetFormData or properties once it has closed. The buttons close
 * the dialog through their DialogResult, with no click handlers. ParseNumber is the shared reader
 * of numeric text fields, and it gives 0 for anything it cannot read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Ethercat
{
    /// <summary>A dialog of labelled rows above OK and Cancel (the layout of the EtherCAT dialogs).</summary>
    public class EthercatDialog : Form
    {
        /// <summary>
        /// AddRow fills this table. With two columns, each row holds a label followed by its
        /// control.
        /// </summary>
        private readonly TableLayoutPanel _table = new TableLayoutPanel();

        public EthercatDialog(string stTitle)
        {
            Text = stTitle;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            // The dialog opens centred over its owner and cannot be resized, maximized or
            // minimized.
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(420, 320);
            _table.Dock = DockStyle.Fill;
            _table.ColumnCount = 2;
            // The label column is a fixed 130 pixels wide, and the control column takes the rest
            // of the width.
            _table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 130));
            _table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            FlowLayoutPanel buttons = new FlowLayoutPanel();
            buttons.Dock = DockStyle.Bottom;
            // Flowing right to left with Cancel added first puts Cancel at the right edge and OK
            // to its left.
            buttons.FlowDirection = FlowDirection.RightToLeft;
            buttons.Height = 36;
            Button cancel = new Button();
            cancel.Name = "_btCancel";
            cancel.Text = Strings.Cancel;
            // A button with a DialogResult closes a modal form and returns that result, so no
            // Click handler is needed.
            cancel.DialogResult = DialogResult.Cancel;
            Button ok = new Button();
            ok.Name = "_btOK";
            ok.Text = Strings.OK;
            ok.DialogResult = DialogResult.OK;
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            // Enter triggers OK and Escape triggers Cancel.
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.Add(_table);
            // The bottom panel is added after the fill table, which puts it later in the docking
            // order. The buttons therefore take the bottom strip first, and the table fills only
            // the space above them.
            Controls.Add(buttons);
        }

        /// <summary>Adds a row with a label and the control.</summary>
        protected T AddRow<T>(string stLabel, T control) where T : Control
        {
            Label label = new Label();
            label.Text = stLabel;
            label.AutoSize = true;
            // The control fills its cell. The table places the label and the control into the next
            // two cells, row by row.
            control.Dock = DockStyle.Fill;
            _table.Controls.Add(label);
            _table.Controls.Add(control);
            // The control is returned so that callers can set its Name in the same statement.
            return control;
        }

        protected static uint ParseNumber(string stText)
        {
            uint ui;
            string st = (stText ?? string.Empty).Trim();
            // "16#1A_2B" gives 6699 (underscores are removed only after "16#"), "0x10" and "#x10"
            // give 16, and "42" gives 42. "16#" is case-sensitive, while "0x" and "#x" are not.
            if (st.StartsWith("16#"))
                uint.TryParse(st.Substring(3).Replace("_", ""), System.Globalization.NumberStyles.HexNumber, null, out ui);
            else if (st.StartsWith("0x", StringComparison.OrdinalIgnoreCase) || st.StartsWith("#x", StringComparison.OrdinalIgnoreCase))
                uint.TryParse(st.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out ui);
            else
                uint.TryParse(st, out ui);
            // uint.TryParse sets ui to 0 on failure, so empty text, a negative number or one too
            // large also return 0.
            return ui;
        }
    }

    /// <summary>
    /// Picks start-up SDOs: the objects of the slave's dictionary (from its description) to choose
    /// from, and the index, subindex, value and complete access of the entry.
    /// </summary>
    public class EthercatSDOSelect : EthercatDialog
    {
        private readonly ListView _list = new ListView();
        private readonly TextBox _tbIndex = new TextBox();
        private readonly TextBox _tbSubIndex = new TextBox();
        private readonly TextBox _tbValue = new TextBox();
        private readonly TextBox _tbBitLength = new TextBox();
        private readonly TextBox _tbComment = new TextBox();
        private readonly CheckBox _ckbCompleteAccess = new CheckBox();
        /// <summary>
        /// Kept parallel to _list.Items: row i shows _objects[i], because LoadXMLFile always adds
        /// both together.
        /// </summary>
        private readonly List<SDOITEM> _objects = new List<SDOITEM>();

        public EthercatSDOSelect() : base(Strings.SDOSelect_Title)
        {
            _list.Name = "_list";
            _list.View = System.Windows.Forms.View.Details;
            _list.FullRowSelect = true;
            _list.Columns.Add(Strings.TreetableColumnIndexSubIndex, 110);
            _list.Columns.Add(Strings.TreetableColumnName, 200);
            _list.Height = 140;
            _list.SelectedIndexChanged += delegate
            {
                // Only a single selection is copied into the fields; with several rows selected,
                // the fields keep what they show.
                if (_list.SelectedIndices.Count == 1)
                    Show(_objects[_list.SelectedIndices[0]]);
            };
            AddRow(Strings.TreetableColumnName, _list);
            AddRow(Strings.TreetableColumnIndexSubIndex, _tbIndex).Name = "_tbIndex";
            // The subindex row has an empty label and sits under the index row.
            AddRow(string.Empty, _tbSubIndex).Name = "_tbSubIndex";
            AddRow(Strings.TreetableColumnBitLength, _tbBitLength).Name = "_tbBitLength";
            AddRow(Strings.TreetableColumnValue, _tbValue).Name = "_tbValue";
            AddRow(Strings.TreetableColumnComment, _tbComment).Name = "_tbComment";
            AddRow(Strings.CompleteAccess, _ckbCompleteAccess).Name = "_ckbCompleteAccess";
        }

        /// <summary>Lists the writable objects of the slave's dictionary (its description, or its EDS).</summary>
        public void LoadXMLFile(XMLFileHelper helper, bool bAll)
        {
            ArrayList objects = helper.CreateObjectDirectoryFromXML();
            // The EDS is read only when the XML dictionary is missing or empty and the EDS opens;
            // it is closed again straight after.
            if ((objects == null || objects.Count == 0) && helper.OpenEdsFile() != null)
            {
                objects = helper.CreateObjectDirectoryFromEDS();
                helper.CloseEdsFile();
            }
            if (objects == null)
                return;
            foreach (SDOITEM item in objects)
            {
                // Read-only objects are listed only when bAll is set.
                if (!bAll && item.bReadOnly)
                    continue;
                _objects.Add(item);
                // Index 0x6040, subindex 0 shows as "16#6040:16#00".
                ListViewItem row = new ListViewItem(string.Format("16#{0:X4}:16#{1:X2}", item.uiIndex, item.usSubIndex));
                row.SubItems.Add(item.sName);
                _list.Items.Add(row);
            }
        }

        public void SetFormData(SDOITEM item, bool bCompleteAccessAvailable)
        {
            Show(item);
            _ckbCompleteAccess.Enabled = bCompleteAccessAvailable;
        }

        private void Show(SDOITEM item)
        {
            _tbIndex.Text = string.Format("16#{0:X4}", item.uiIndex);
            _tbSubIndex.Text = string.Format("16#{0:X2}", item.usSubIndex);
            // Without a bit size, the byte size times 8 is shown, so a 2-byte object shows 16.
            _tbBitLength.Text = (item.uiBitSize != 0 ? item.uiBitSize : item.uiSize * 8).ToString();
            // A value that is not set falls back to the object's default value.
            _tbValue.Text = string.IsNullOrEmpty(item.sValue) ? item.sDefault : item.sValue;
            _tbComment.Text = item.sComment;
            _ckbCompleteAccess.Checked = item.bCompleteAccess;
        }

        /// <summary>The number of dictionary objects chosen (at least 1: the entry of the fields).</summary>
        public int GetNumberSelected()
        {
            // With no rows selected this still gives 1, because the fields themselves form one
            // entry.
            return Math.Max(1, _list.SelectedIndices.Count);
        }

        /// <summary>The entry of the fields, with name and type of the dictionary object it names.</summary>
        public void GetFormData(SDOITEM item)
        {
            item.uiIndex = ParseNumber(_tbIndex.Text);
            // The subindex text goes through the same parser as the other fields and is then
            // narrowed to ushort.
            item.usSubIndex = (ushort)ParseNumber(_tbSubIndex.Text);
            uint uiBits = ParseNumber(_tbBitLength.Text);
            item.uiBitSize = uiBits;
            // The byte size is rounded up from the bits: 12 bits give 2 bytes, and 0 bits give 0.
            item.uiSize = (uiBits + 7) / 8;
            item.sValue = _tbValue.Text;
            item.sComment = _tbComment.Text;
            item.bCompleteAccess = _ckbCompleteAccess.Checked;
            // When several dictionary objects match, the last one wins; when none matches, the
            // item keeps its name, type and enum texts.
            foreach (SDOITEM obj in _objects)
            {
                if (obj.uiIndex == item.uiIndex && obj.usSubIndex == item.usSubIndex)
                {
                    item.sName = obj.sName;
                    item.sDataType = obj.sDataType;
                    item.htEnumTexts = obj.htEnumTexts;
                }
            }
        }

        /// <summary>The chosen dictionary objects, each with its default value.</summary>
        public void GetFormData(SDOITEM[] items)
        {
            // Fills at most as many items as there are selected rows and leaves the rest of the
            // array as it was. The value is the object's default, not the value field, and all
            // items share the complete-access checkbox.
            for (int i = 0; i < items.Length && i < _list.SelectedIndices.Count; i++)
            {
                SDOITEM obj = _objects[_list.SelectedIndices[i]];
                SDOITEM item = new SDOITEM();
                item.uiIndex = obj.uiIndex;
                item.usSubIndex = obj.usSubIndex;
                item.uiSize = obj.uiSize;
                item.uiBitSize = obj.uiBitSize;
                item.sName = obj.sName;
                item.sDataType = obj.sDataType;
                item.sValue = obj.sDefault;
                item.htEnumTexts = obj.htEnumTexts;
                item.bCompleteAccess = _ckbCompleteAccess.Checked;
                items[i] = item;
            }
        }
    }

    /// <summary>Picks start-up IDNs of a Sercos (SoE) slave: IDN, drive channel, size and value.</summary>
    public class EthercatIDNSelect : EthercatDialog
    {
        private readonly TextBox _tbIdn = new TextBox();
        private readonly NumericUpDown _numChannel = new NumericUpDown();
        private readonly TextBox _tbSize = new TextBox();
        private readonly TextBox _tbValue = new TextBox();
        private readonly TextBox _tbComment = new TextBox();

        public EthercatIDNSelect() : base(Strings.IDNSelect_Title)
        {
            AddRow(Strings.TreetableColumnIndexSubIndex, _tbIdn).Name = "_tbIdn";
            AddRow(Strings.Channel, _numChannel).Name = "_numChannel";
            AddRow(Strings.TreetableColumnBitLength, _tbSize).Name = "_tbSize";
            AddRow(Strings.TreetableColumnValue, _tbValue).Name = "_tbValue";
            AddRow(Strings.TreetableColumnComment, _tbComment).Name = "_tbComment";
        }

        /// <summary>
        /// A SoE slave has no dictionary to list here, so this does nothing and the IDN is typed
        /// in.
        /// </summary>
        public void LoadXMLFile(XMLFileHelper helper, bool bAll)
        {
        }

        public void SetFormData(SDOITEM item, int countChannels)
        {
            // The IDN is shown in decimal; ParseNumber reads it back and also accepts a hex
            // prefix.
            _tbIdn.Text = item.uiIndex.ToString();
            _numChannel.Minimum = 0;
            // The maximum is set before the value, because NumericUpDown rejects a value outside
            // its range. With 2 channels and iSercosChannel 5, the value shown is 1, and 0 or 1
            // channels give the range 0 to 0.
            _numChannel.Maximum = Math.Max(0, countChannels - 1);
            _numChannel.Value = Math.Min(_numChannel.Maximum, Math.Max(0, item.iSercosChannel));
            // The size is stored in bytes and shown in bits.
            _tbSize.Text = (item.uiSize * 8).ToString();
            _tbValue.Text = item.sValue;
            _tbComment.Text = item.sComment;
        }

        public int GetNumberSelected()
        {
            // Only one IDN is entered at a time.
            return 1;
        }

        public void GetFormData(SDOITEM item)
        {
            item.uiIndex = ParseNumber(_tbIdn.Text);
            item.iSercosChannel = (int)_numChannel.Value;
            // Bits are rounded up to bytes: 9 gives 2.
            item.uiSize = (ParseNumber(_tbSize.Text) + 7) / 8;
            item.sValue = _tbValue.Text;
            item.sComment = _tbComment.Text;
            // Marks the entry as a SoE entry for the caller.
            item.bIsSercos3 = true;
        }

        public void GetFormData(SDOITEM[] items)
        {
            // Every array element gets its own new item filled from the same fields.
            for (int i = 0; i < items.Length; i++)
            {
                items[i] = new SDOITEM();
                GetFormData(items[i]);
            }
        }
    }

    /// <summary>Asks for the file name on the slave and the password of a file (FoE) transfer.</summary>
    public class FileUpDownloadForm : EthercatDialog
    {
        private readonly TextBox _tbFileName = new TextBox();
        private readonly TextBox _tbPassword = new TextBox();

        public FileUpDownloadForm() : base(Strings.FileUpDownload_Title)
        {
            AddRow(Strings.FileName, _tbFileName).Name = "_tbFileName";
            AddRow(Strings.Password, _tbPassword).Name = "_tbPassword";
        }

        public string FileName
        {
            get { return _tbFileName.Text; }
            set { _tbFileName.Text = value; }
        }

        /// <summary>The password as a number (decimal or hex); 0 where none is given.</summary>
        public uint Password
        {
            // Read through ParseNumber, so "0x1234" gives 4660 and text that cannot be read gives
            // 0.
            get { return ParseNumber(_tbPassword.Text); }
        }
    }

    /// <summary>Lets the user pick one of the network adapters of the controller.</summary>
    public class NetworkAdaptersForm : EthercatDialog
    {
        private readonly ListBox _list = new ListBox();

        public NetworkAdaptersForm() : base(Strings.NetworkAdapters_Title)
        {
            _list.Name = "_list";
            _list.Height = 200;
            AddRow(Strings.NetworkAdapters_Title, _list);
        }

        public void AddAdapter(NetworkAdapter adapter)
        {
            // The list box shows each adapter through ToString, as "name (MAC)".
            _list.Items.Add(adapter);
        }

        /// <summary>The chosen adapter; null where none is chosen or the dialog was cancelled.</summary>
        public NetworkAdapter GetSelectedAdapter()
        {
            // The selection counts only when the dialog closed with OK.
            return DialogResult == DialogResult.OK ? _list.SelectedItem as NetworkAdapter : null;
        }
    }

    /// <summary>Shows the version history of the safety project (entry, version, user, time, CRC).</summary>
    public class VersionHistoryForm : EthercatDialog
    {
        public VersionHistoryForm(SortedList<byte, VersionHistoryData> listVersions) : base(Strings.VersionHistory_Title)
        {
            ListView list = new ListView();
            list.Name = "_list";
            list.View = System.Windows.Forms.View.Details;
            list.Columns.Add(Strings.Version, 70);
            list.Columns.Add(Strings.User, 110);
            list.Columns.Add(Strings.Timestamp, 130);
            list.Columns.Add("CRC", 70);
            list.Height = 240;
            // SortedList enumerates by its byte key, so rows appear in ascending key order.
            foreach (KeyValuePair<byte, VersionHistoryData> entry in listVersions)
            {
                ListViewItem row = new ListViewItem(entry.Value.uiVersion.ToString());
                row.SubItems.Add(entry.Value.stUserName);
                row.SubItems.Add(entry.Value.Timestamp.ToString());
                // The CRC is shown with at least four hex digits, for example 16#00FF.
                row.SubItems.Add(string.Format("16#{0:X4}", entry.Value.uiCRC));
                list.Items.Add(row);
            }
            AddRow(Strings.Version, list);
        }
    }

    /// <summary>Chooses the logical I/Os whose safety CRC is kept (restore mode) and the number of CRC slaves.</summary>
    public class RestoreMode : EthercatDialog
    {
        private readonly CheckedListBox _list = new CheckedListBox();
        private readonly NumericUpDown _numSlaves = new NumericUpDown();
        /// <summary>
        /// Kept parallel to _list.Items by AddListItem, so a guid's index is its row.
        /// </summary>
        private readonly List<Guid> _guids = new List<Guid>();

        public RestoreMode() : base(Strings.RestoreMode_Title)
        {
            _list.Name = "_list";
            _list.Height = 180;
            _numSlaves.Name = "_numSlaves";
            // The minimum stays at the NumericUpDown default of 0, so the count ranges from 0 to
            // 255.
            _numSlaves.Maximum = 255;
            AddRow(Strings.RestoreMode_Title, _list);
            AddRow(Strings.NumberOfCRCSlaves, _numSlaves);
        }

        public void AddListItem(string stName, Guid guid)
        {
            _guids.Add(guid);
            _list.Items.Add(stName);
        }

        public void CheckItem(Guid guid)
        {
            int i = _guids.IndexOf(guid);
            // A guid that is not in the list is ignored.
            if (i >= 0)
                _list.SetItemChecked(i, true);
        }

        public uint NumberOfCRCSlaves
        {
            get { return (uint)_numSlaves.Value; }
            // Values above 255 are clamped to 255 instead of being rejected.
            set { _numSlaves.Value = Math.Min(_numSlaves.Maximum, value); }
        }

        /// <summary>Each listed logical I/O with whether it is checked.</summary>
        public Dictionary<Guid, bool> GetCheckedItems
        {
            get
            {
                Dictionary<Guid, bool> items = new Dictionary<Guid, bool>();
                // Unchecked items are included as false. If a guid was added twice, its later row
                // overwrites the earlier one.
                for (int i = 0; i < _guids.Count; i++)
                    items[_guids[i]] = _list.GetItemChecked(i);
                return items;
            }
        }
    }
}
