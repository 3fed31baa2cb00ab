/*
 * Dialog for choosing the parameter groups to add to an ECU page. The database tab fills a tree
 * from a SQLite DAO, either through the Search button or through the LocalDevice setter. The
 * user-defined tab binds text boxes to a CustomPGModel, whose Error check stops OK from closing
 * the dialog. After the dialog closes with OK, the caller reads GetSelectedPGs, which takes the
 * groups from whichever tab is active. The DAO is opened and closed again on each load, so no
 * connection stays open between searches.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.DeviceEditorJ1939.DAOLayer;

namespace PELTELOR.ElreVia.DeviceEditorJ1939
{
    /// <summary>
    /// Picks the parameter groups to add to an ECU's Tx or Rx page: groups of the manager's J1939
    /// database (with their signals; a search text narrows them, % and _ as in LIKE), or one group
    /// defined by the user. A Tx page of another ECU offers broadcast groups only.
    /// </summary>
    public class AddPGDialog : Form
    {
        /// <summary>
        /// Never null; the constructor stores a null path as an empty string.
        /// </summary>
        private readonly string _sDatabasePath;
        /// <summary>
        /// Fixed at construction. It sets the title and, together with _bLocalDevice, decides
        /// whether peer-to-peer groups are filtered out.
        /// </summary>
        private readonly bool _bTx;
        /// <summary>
        /// Not readonly because the LocalDevice setter changes it, and each change reloads the
        /// tree.
        /// </summary>
        private bool _bLocalDevice;
        /// <summary>
        /// Source of the user-defined tab's bindings and of the single group returned when that tab
        /// is active.
        /// </summary>
        private readonly CustomPGModel _customPG = new CustomPGModel();
        private readonly TabControl _tabs = new TabControl();
        private readonly TabPage _tabDatabase = new TabPage("Database");
        private readonly TabPage _tabCustom = new TabPage("User defined");
        private readonly TextBox _tbSearch = new TextBox();
        private readonly Button _btSearch = new Button();
        private readonly TreeTableView _treePGs = new TreeTableView();
        private readonly Button _btOK = new Button();
        private readonly Button _btCancel = new Button();
        private readonly ErrorProvider _errorProvider = new ErrorProvider();
        /// <summary>
        /// Replaced with a new instance on every load, so earlier nodes and selections are
        /// discarded.
        /// </summary>
        private PGSelectModel _model;

        /// <summary>
        /// The tree starts empty: the constructor does not load groups. They appear only after
        /// LocalDevice is set or Search is clicked, so callers set LocalDevice before showing the
        /// dialog.
        /// </summary>
        public AddPGDialog(string sDatabasePath, bool bTx)
        {
            _sDatabasePath = sDatabasePath ?? string.Empty;
            _bTx = bTx;
            // Runs after _bTx is assigned, because InitializeComponent reads it to choose the
            // window title.
            InitializeComponent();
        }

        /// <summary>The database the groups are read from.</summary>
        public string sDatabasePath
        {
            get { return _sDatabasePath; }
        }

        /// <summary>The device is the PLC itself (it may send and receive peer-to-peer groups).</summary>
        public bool LocalDevice
        {
            get { return _bLocalDevice; }
            set
            {
                _bLocalDevice = value;
                // Keeps the user-defined model in step with the dialog before the list is rebuilt.
                _customPG.LocalDevice = value;
                // Reloads the full list without the search text, since the peer-to-peer filter
                // depends on _bLocalDevice. Setting the same value again still reloads.
                LoadPGs(null);
            }
        }

        /// <summary>
        /// Builds all controls in code. The five user-page boxes are bound to CustomPGModel members
        /// of the same name, and OnPropertyChanged writes each keystroke to the model.
        /// </summary>
        private void InitializeComponent()
        {
            Text = _bTx ? "Add Tx Parameter Group" : "Add Rx Parameter Group";
            ClientSize = new Size(620, 440);
            StartPosition = FormStartPosition.CenterParent;
            _tabs.SetBounds(5, 5, 610, 390);
            _tabs.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _tbSearch.SetBounds(5, 8, 400, 22);
            _tbSearch.Name = "_tbSearch";
            _btSearch.SetBounds(410, 6, 90, 25);
            _btSearch.Text = "Search";
            _btSearch.Click += delegate { LoadPGs(_tbSearch.Text.Length == 0 ? null : _tbSearch.Text); };
            _treePGs.SetBounds(5, 38, 590, 320);
            _treePGs.Name = "_treePGs";
            _treePGs.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _treePGs.MultiSelect = true;
            _tabDatabase.Controls.AddRange(new Control[] { _tbSearch, _btSearch, _treePGs });

            string[] labels = { Strings.Name, "PGN", Strings.Length, "Priority", Strings.Description };
            string[] members = { "Name", "PGN", "Length", "Priority", "Description" };
            for (int i = 0; i < labels.Length; i++)
            {
                Label label = new Label();
                label.SetBounds(10, 15 + i * 30, 120, 22);
                label.Text = labels[i] + ":";
                TextBox box = new TextBox();
                box.SetBounds(140, 12 + i * 30, 250, 22);
                box.Name = "_tbCustom" + members[i];
                box.DataBindings.Add("Text", _customPG, members[i], true, DataSourceUpdateMode.OnPropertyChanged);
                _tabCustom.Controls.Add(label);
                _tabCustom.Controls.Add(box);
            }
            _tabs.TabPages.Add(_tabDatabase);
            _tabs.TabPages.Add(_tabCustom);

            _btOK.SetBounds(430, 405, 85, 25);
            _btOK.Text = "OK";
            _btOK.Name = "_btOK";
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

        /// <summary>Lists the database's groups (those matching the search text, if one is given).</summary>
        private void LoadPGs(string stSearchText)
        {
            // EndUpdate sits in the outer finally, so the tree is redrawn even when a query
            // throws.
            _treePGs.BeginUpdate();
            try
            {
                _model = new PGSelectModel(_treePGs);
                DAOFactory factory = DAOFactory.getDAOFactory(DAOFactory.SQLITE, _sDatabasePath);
                IPGDAO pgDAO = factory.GetPgDAO();
                try
                {
                    // The Search handler turns an empty box into null, which lists every group;
                    // any other text goes to FindByText as a LIKE pattern.
                    List<ParameterGroup> list = stSearchText == null ? pgDAO.GetAllPGs() : pgDAO.FindByText(stSearchText);
                    // Example: on a Tx page of another ECU (_bTx true, _bLocalDevice false), a P2P
                    // group is dropped. On an Rx page, or on a local device, every non-null group
                    // is kept.
                    list.RemoveAll(pg => pg == null || (_bTx && !_bLocalDevice && pg.Type == ParameterGroup.PGType.P2P));
                    // Signals are loaded only after filtering, so no signal lookup is spent on
                    // groups that were removed.
                    pgDAO.LoadSignalRelations(list);
                    foreach (ParameterGroup pg in list)
                        _model.AddPGNode(pg);
                }
                finally
                {
                    // Closes the DAO whether or not the query or node building threw.
                    pgDAO.Close();
                }
                // The new model is attached only after it is fully built and the DAO is closed.
                _treePGs.Model = _model;
            }
            finally
            {
                _treePGs.EndUpdate();
            }
        }

        /// <summary>
        /// Only the user-defined tab is validated. On the database tab, OK closes even with nothing
        /// selected, and GetSelectedPGs then returns an empty list.
        /// </summary>
        private void _btOK_Click(object sender, EventArgs e)
        {
            if (_tabs.SelectedTab == _tabCustom && !string.IsNullOrEmpty(_customPG.Error))
            {
                // The error icon is shown next to the OK button, and the dialog stays open.
                _errorProvider.SetError(_btOK, _customPG.Error);
                return;
            }
            // Setting DialogResult closes a modally shown form with OK.
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// The chosen groups: on the database page the selected groups (a selected signal stands for
        /// its group), each once; on the user page the defined group.
        /// </summary>
        public List<ParameterGroup> GetSelectedPGs()
        {
            List<ParameterGroup> list = new List<ParameterGroup>();
            if (_tabs.SelectedTab == _tabCustom)
            {
                // Returns exactly one group, the user-defined one, whatever is selected on the
                // database tab.
                list.Add(_customPG.PG);
                // Taking the group resets the user-defined model, and LocalDevice is then applied
                // to it again, as the LocalDevice setter does.
                _customPG.SetDefaultValues();
                _customPG.LocalDevice = _bLocalDevice;
                return list;
            }
            foreach (TreeTableViewNode viewNode in _treePGs.SelectedNodes)
            {
                ITreeTableNode node = _treePGs.GetModelNode(viewNode);
                // A selected signal node stands for its parent group. A node that is neither a
                // group nor the child of one is skipped.
                PGNode pgNode = (node as PGNode) ?? (node != null ? node.Parent as PGNode : null);
                // Example: selecting a group and one of its signals returns that group once,
                // because the second hit is already in the list.
                if (pgNode != null && !list.Contains(pgNode.ItemData))
                    list.Add(pgNode.ItemData);
            }
            return list;
        }
    }
}
