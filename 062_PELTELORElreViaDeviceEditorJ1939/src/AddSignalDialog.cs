/*
 * Dialog for choosing the signals to add to a parameter group. The database tab shows a list
 * filled from the SQLite signal DAO, with each signal kept in its row's Tag. The user-defined tab
 * binds text boxes to a CustomSignalModel, whose Error blocks OK. GetSelectedSignals wraps the
 * chosen database rows, or the user-defined signal, as ConfigSignal objects.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.DeviceEditorJ1939.DAOLayer;

namespace PELTELOR.ElreVia.DeviceEditorJ1939
{
    /// <summary>
    /// Picks the signals to add to a parameter group: signals of the manager's J1939 database (a
    /// search text narrows them, % and _ as in LIKE), or one signal defined by the user.
    /// </summary>
    public class AddSignalDialog : Form
    {
        /// <summary>
        /// A null path passed to the constructor is stored as an empty string.
        /// </summary>
        private readonly string _sDatabasePath;
        /// <summary>
        /// Bound to the user-defined tab's four boxes and reset after GetSelectedSignals takes its
        /// signal.
        /// </summary>
        private readonly CustomSignalModel _customSignal = new CustomSignalModel();
        private readonly TabControl _tabs = new TabControl();
        private readonly TabPage _tabDatabase = new TabPage("Database");
        private readonly TabPage _tabCustom = new TabPage("User defined");
        private readonly TextBox _tbSearch = new TextBox();
        private readonly Button _btSearch = new Button();
        private readonly ListView _lvSignals = new ListView();
        private readonly Button _btOK = new Button();
        private readonly Button _btCancel = new Button();
        private readonly ErrorProvider _errorProvider = new ErrorProvider();

        public AddSignalDialog(string sDatabasePath)
        {
            _sDatabasePath = sDatabasePath ?? string.Empty;
            InitializeComponent();
            // The full signal list is loaded at once, so the dialog opens already populated.
            LoadSignals(null);
        }

        /// <summary>The database the signals are read from.</summary>
        public string sDatabasePath
        {
            get { return _sDatabasePath; }
        }

        private void InitializeComponent()
        {
            Text = "Add Signal";
            ClientSize = new Size(620, 440);
            StartPosition = FormStartPosition.CenterParent;
            _tabs.SetBounds(5, 5, 610, 390);
            _tabs.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _tbSearch.SetBounds(5, 8, 400, 22);
            _btSearch.SetBounds(410, 6, 90, 25);
            _btSearch.Text = "Search";
            _btSearch.Click += delegate { LoadSignals(_tbSearch.Text.Length == 0 ? null : _tbSearch.Text); };
            _lvSignals.SetBounds(5, 38, 590, 320);
            _lvSignals.Name = "_lvSignals";
            _lvSignals.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _lvSignals.View = View.Details;
            _lvSignals.FullRowSelect = true;
            _lvSignals.Columns.Add(Strings.SPN, 80);
            _lvSignals.Columns.Add(Strings.Name, 200);
            _lvSignals.Columns.Add(Strings.Description, 300);
            _tabDatabase.Controls.AddRange(new Control[] { _tbSearch, _btSearch, _lvSignals });

            string[] labels = { Strings.SPN, Strings.Name, Strings.LengthBits, Strings.Description };
            string[] members = { "SPN", "Name", "BitSize", "Description" };
            for (int i = 0; i < labels.Length; i++)
            {
                Label label = new Label();
                label.SetBounds(10, 15 + i * 30, 120, 22);
                label.Text = labels[i] + ":";
                TextBox box = new TextBox();
                box.SetBounds(140, 12 + i * 30, 250, 22);
                box.DataBindings.Add("Text", _customSignal, members[i], true, DataSourceUpdateMode.OnPropertyChanged);
                _tabCustom.Controls.Add(label);
                _tabCustom.Controls.Add(box);
            }
            _tabs.TabPages.Add(_tabDatabase);
            _tabs.TabPages.Add(_tabCustom);

            _btOK.SetBounds(430, 405, 85, 25);
            _btOK.Text = "OK";
            _btOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _btOK.Click += _btOK_Click;
            _btCancel.SetBounds(525, 405, 85, 25);
            _btCancel.Text = "Cancel";
            _btCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _btCancel.DialogResult = DialogResult.Cancel;
            Controls.AddRange(new Control[] { _tabs, _btOK, _btCancel });
            AcceptButton = _btOK;
            CancelButton = _btCancel;
        }

        /// <summary>Lists the database's signals (those matching the search text, if one is given).</summary>
        private void LoadSignals(string stSearchText)
        {
            // EndUpdate runs in the outer finally, even when the query throws.
            _lvSignals.BeginUpdate();
            try
            {
                // Each load replaces the previous rows, which also drops the current selection.
                _lvSignals.Items.Clear();
                ISignalDAO signalDAO = DAOFactory.getDAOFactory(DAOFactory.SQLITE, _sDatabasePath).GetSignalDAO();
                try
                {
                    // Null lists all signals. Other text is passed to FindByText as a LIKE
                    // pattern, and an empty search box arrives here as null.
                    foreach (Signal signal in stSearchText == null ? signalDAO.GetAllSignals() : signalDAO.FindByText(stSearchText))
                    {
                        // Null entries from the DAO are skipped, so no row is created without a
                        // Tag.
                        if (signal == null)
                            continue;
                        // The cell order SPN, name, description matches the three columns added in
                        // InitializeComponent.
                        ListViewItem item = new ListViewItem(new string[] { signal.uiSPN.ToString(), signal.sName, signal.sDescription });
                        // GetSelectedSignals reads the signal back from this Tag.
                        item.Tag = signal;
                        _lvSignals.Items.Add(item);
                    }
                }
                finally
                {
                    // Closes the DAO whether or not the loop threw.
                    signalDAO.Close();
                }
            }
            finally
            {
                _lvSignals.EndUpdate();
            }
        }

        /// <summary>
        /// Only the user-defined tab is validated; the database tab accepts an empty selection.
        /// </summary>
        private void _btOK_Click(object sender, EventArgs e)
        {
            if (_tabs.SelectedTab == _tabCustom && !string.IsNullOrEmpty(_customSignal.Error))
            {
                _errorProvider.SetError(_btOK, _customSignal.Error);
                return;
            }
            DialogResult = DialogResult.OK;
        }

        /// <summary>The chosen signals: the selected database signals, or the signal defined by the user.</summary>
        public List<ConfigSignal> GetSelectedSignals()
        {
            List<ConfigSignal> list = new List<ConfigSignal>();
            if (_tabs.SelectedTab == _tabCustom)
            {
                // Returns only the user-defined signal, ignoring any list selection, and resets
                // the model afterwards.
                list.Add(_customSignal.Signal);
                _customSignal.SetDefaultValues();
                return list;
            }
            foreach (ListViewItem item in _lvSignals.SelectedItems)
                list.Add(new ConfigSignal((Signal)item.Tag));
            return list;
        }
    }
}
