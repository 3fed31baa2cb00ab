/*
 * Edits one localization table as a grid, one language at a time. The combo box holds the table's
 * cultures, and each selection reloads the grid with that culture's id/value pairs, wrapped in
 * TableEntry objects bound through a BindingList and BindingSource. The culture whose display name
 * is "neutral" allows adding, renaming and deleting ids. Every other culture lists all ids, with
 * ids read-only and only values editable. Renaming an id raises TableEntry.IdChanged; for file
 * tables this also moves the id's localized-files directory and rewrites stored paths, then rekeys
 * every localization. Edits reach the ITable through SaveChanges, which runs on combo drop-down,
 * when adding a language, on a click in empty grid space and when the view raises
 * StringTableShown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Globalization;
using System.IO;
using System.ComponentModel;
using static PELTELOR.ElreVia.Core.SystemInstances;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.PackageManagement
{
    internal partial class TableControl : UserControl
    {
        #region TableEntry
        /// <summary>
        /// One grid row: an id and its value for the current language. Its events let the control
        /// react to id renames and to file paths picked in the grid.
        /// </summary>
        private class TableEntry
        {
            private string _stId;
            /// <summary>
            /// Holds the id from before the most recent Id assignment. Only one step is kept, so a
            /// second rename overwrites the first old id.
            /// </summary>
            private string _stOldId;
            private string _stValue;

            /// <summary>
            /// IdChanged is attached to every entry the control creates. ValueChanged is attached
            /// only briefly while a picked file path is assigned.
            /// </summary>
            public event EventHandler IdChanged;
            public event EventHandler ValueChanged;

            /// <summary>
            /// Initializes a new instance of the <see cref="TableEntry"/> class.
            /// </summary>
            public TableEntry()
            { }

            /// <summary>
            /// Initializes a new instance of the <see cref="TableEntry"/> class.
            /// </summary>
            /// <param name="key">The key.</param>
            /// <param name="value">The value.</param>
            public TableEntry(string key, string value)
            {
                _stId = key;
                _stValue = value;
            }

            /// <summary>
            /// Gets or sets the id.
            /// </summary>
            /// <value>The id.</value>
            public string Id
            {
                get { return _stId; }
                // The old id is stored before the new one and the event is raised last, so a
                // handler can read both OldId and Id. The event fires even when the new id equals
                // the current one.
                set { _stOldId = _stId; _stId = value; if (IdChanged != null) IdChanged(this, EventArgs.Empty); }
            }

            /// <summary>
            /// Gets or sets the value.
            /// </summary>
            /// <value>The value.</value>
            public string Value
            {
                get { return _stValue; }
                // Raises ValueChanged after storing, so a handler sees the new value and may
                // replace it.
                set { _stValue = value; if (ValueChanged != null) ValueChanged(this, EventArgs.Empty); }
            }
            
            /// <summary>
            /// Gets the old id.
            /// </summary>
            /// <value>The old id.</value>
            [Browsable(false)]
            public string OldId
            {
                get { return _stOldId; }
            }
        } 
        #endregion

        #region fields
        /// <summary>
        /// _bList holds the rows of the current language, and _bs wraps it as the grid's
        /// DataSource. _bs.AddNew therefore goes through _bList.AddingNew to
        /// OnBindingListAddingNew.
        /// </summary>
        private BindingList<TableEntry> _bList = new BindingList<TableEntry>();
        private BindingSource _bs = new BindingSource();
        private ITable _table;
        private IView _view;
        /// <summary>
        /// Chooses between a button value column (file paths picked through a dialog) and a text
        /// column. It also decides the default value of new entries.
        /// </summary>
        private DataGridViewValueColumnTypes _columtype;
        /// <summary>
        /// Shared by both language buttons for hover hints and disposed in Dispose.
        /// </summary>
        private readonly ToolTip _toolTip = new ToolTip();
        #endregion

        #region construction & destruction
        /// <summary>
        /// Initializes a new instance of the <see cref="TableControl"/> class.
        /// </summary>
        /// <param name="table">The table.</param>
        internal TableControl(ITable table, IView view, DataGridViewValueColumnTypes columntype)
        {
            _table = table;

            // The table's ItemChanged event makes the grid reload whenever the table changes.
            if(_table != null)
                _table.ItemChanged += OnItemChanged;

            _view = view;
            _columtype = columntype;
            // Controls exist only after InitializeComponent, and _bList is bound to _bs before
            // InitTable sets up the language list that drives the first grid fill.
            InitializeComponent();
            _bs.DataSource = _bList;
            this._cmTranslations.Font = new System.Drawing.Font("Tahoma", 8.25F);
            
            // Registers the grid and binding handlers and fills the combo box. The selection set
            // there reaches FillDataGridView through SelectedValueChanged.
            InitTable();
        }

        /// <summary>
        /// Reloads the grid for the language still selected. SaveChanges detaches this handler
        /// while it writes, so its own writes don't rebuild the grid.
        /// </summary>
        private void OnItemChanged(object sender, EventArgs e)
        {
            FillDataGridView(_cboLanguage.SelectedItem);
        } 
        #endregion

        #region private methods
        /// <summary>
        /// Inits the table.
        /// </summary>
        private void InitTable()
        {
            // Enable control styles
            Application.EnableVisualStyles();
            
            // Register for events
            _lvTranslations.DataError += new DataGridViewDataErrorEventHandler(_lvTranslations_DataError);
            // The empty DataError handler registered just above keeps the grid from showing its
            // default error dialog on binding errors.
            _lvTranslations.SizeChanged += new EventHandler(OnTranslationsSizeChanged);
            _lvTranslations.ColumnWidthChanged += OnLvTranslationsColumnWidthChanged;
            // Lets the control supply preconfigured entries for new rows instead of blank
            // default-constructed ones.
            _bList.AddingNew += OnBindingListAddingNew;

            // Fill the language combobox
            SetLanguageDataSource(_table.GetDefinedLanguages(), false);

            // Only a PackageDesignerView raises StringTableShown, which flushes pending edits into
            // the table.
            if (_view is PackageDesignerView)
                ((PackageDesignerView)_view).StringTableShown += OnStringTableShown;
        }

        /// <summary>
        /// Persists the user-set width of the Id column, the first column, separately for file
        /// tables and string tables. The option is written only when the width actually differs.
        /// </summary>
        private void OnLvTranslationsColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
        {
            int iIndex = _lvTranslations.Columns.IndexOf(e.Column);

            // FileTable is tested first; any other table type that is neither FileTable nor
            // StringTable stores nothing.
            if(_table is FileTable)
            {	
			    if(iIndex == 0 && e.Column.Width != OptionsHelper.FileTableColumnWidth)
				    OptionsHelper.FileTableColumnWidth = e.Column.Width;
            }
		    else if(_table is StringTable && iIndex == 0 && e.Column.Width != OptionsHelper.StringTableColumnWidth)
			    OptionsHelper.StringTableColumnWidth = e.Column.Width;
        }

        /// <summary>
        /// Called when [string table shown].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void OnStringTableShown(object sender, EventArgs e)
        {
            // Flushes pending edits when the view signals that the string table is shown.
            SaveChanges();
        }

        /// <summary>
        /// Attaches to column width events.
        /// </summary>
        public void AttachToColumnWidthEvents()
        {
            // Each call adds one more subscription, and InitTable already added one. Calls must be
            // balanced with DetachFromColumnWithEvents or the handlers run several times.
            _lvTranslations.ColumnWidthChanged += OnLvTranslationsColumnWidthChanged;
            _lvTranslations.SizeChanged += OnTranslationsSizeChanged;
        }

        /// <summary>
        /// Detaches from column with events.
        /// </summary>
        public void DetachFromColumnWithEvents()
        {
            // Removes one subscription of each handler added by InitTable or
            // AttachToColumnWidthEvents.
            _lvTranslations.ColumnWidthChanged -= OnLvTranslationsColumnWidthChanged;
            _lvTranslations.SizeChanged -= OnTranslationsSizeChanged;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is placeholder read only.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is placeholder read only; otherwise, <c>false</c>.
        /// </value>
        private bool IsPlaceholderReadOnly
        {
            // False only for the culture whose DisplayName equals "neutral" (case-insensitive).
            // For every other culture ids are fixed and only values are translated. A CultureInfo
            // must be selected, since a null selection would fail on DisplayName.
            get { return !((CultureInfo)_cboLanguage.SelectedValue).DisplayName.Equals("neutral", StringComparison.OrdinalIgnoreCase); }
        }

        /// <summary>
        /// Gets the width of the column.
        /// </summary>
        /// <value>The width of the column.</value>
        private int ColumnWidth
        {
            get
            {
                // Returns 0 for other table types. InitColumns then falls back to half of the grid
                // width.
                if (_table is StringTable)
                    return OptionsHelper.StringTableColumnWidth;
                else if (_table is FileTable)
                    return OptionsHelper.FileTableColumnWidth;
                else
                    return 0;
            }
        }
        #endregion

        #region internal methods
        /// <summary>
        /// Gets the table.
        /// </summary>
        /// <value>The table.</value>
        internal ITable Table
        {
            get { return _table; }
        }


        /// <summary>
        /// Called when [translations size changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void OnTranslationsSizeChanged(object sender, EventArgs e)
        {
            // The handler is detached around this resize so the computed half width isn't saved as
            // a user choice. For example, a grid 600 px wide gets a 300 px Id column, and
            // OptionsHelper keeps its previous value.
            _lvTranslations.ColumnWidthChanged -= OnLvTranslationsColumnWidthChanged;
            _lvTranslations.Columns[0].Width = _lvTranslations.Width / 2;
            _lvTranslations.ColumnWidthChanged += OnLvTranslationsColumnWidthChanged;
        } 
        #endregion

        #region event handler implementation
        /// <summary>
        /// Called when [binding list adding new].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.AddingNewEventArgs"/> instance containing the event data.</param>
        private void OnBindingListAddingNew(object sender, AddingNewEventArgs e)
        {
            // When the grid's row count matches the source count, the last source item is removed
            // before the new entry is supplied.
            if (_lvTranslations.Rows.Count == _bs.Count)
                _bs.RemoveAt(_bs.Count - 1);

            // Supplies an entry with the placeholder id and a default value, already hooked to
            // IdChanged.
            e.NewObject = CreateNewTableEntry();
        }

        /// <summary>
        /// Handles the DataError event of the _lvTranslations control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.DataGridViewDataErrorEventArgs"/> instance containing the event data.</param>
        private void _lvTranslations_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
        }
        #endregion

        #region private methods
        /// <summary>
        /// Any change of the selected language reloads the grid from the table.
        /// </summary>
        private void OnLanguageSelectedValueChanged(object sender, EventArgs e)
        {
            FillDataGridView(_cboLanguage.SelectedItem);
        }

        private void FillDataGridView(object selectedLanguage)
        {
            // A null selection (nothing selected) leaves the grid untouched.
            CultureInfo language = (CultureInfo)selectedLanguage;

            if (language != null)
            {
                // Holds only the ids that have a value in this culture.
                Dictionary<string, string> dict = _table.GetStringByCulture(language); 

                // Placeholders of the neutral language should be translated
                if (IsPlaceholderReadOnly)
                {
                    // Pads missing ids with empty values so a translator sees every id. For
                    // example, ids {a, b} with German holding only a="x" show a="x" and b="".
                    List<string> stList = _table.GetIdList().ToList();
                    stList.Where(p => !dict.Any(x => x.Key == p)).ToList().ForEach(u => dict.Add(u, string.Empty));
                }

                // The delete-language button is enabled only for non-neutral cultures, so the
                // neutral one can't be removed here.
                _btnDeleteLanguage.Enabled = IsPlaceholderReadOnly;

                // If clearing throws, a new list is created, rewired to AddingNew and rebound to
                // _bs so later adds still reach the grid.
                try
                {
                    _bList.Clear();
                }
                catch (Exception)
                {
                    _bList = new BindingList<TableEntry>();
                    _bList.AddingNew += OnBindingListAddingNew;
                    _bs.DataSource = _bList;
                }

                // Rows are ordered by key with the default string comparer.
                foreach (KeyValuePair<string, string> pair in from p in dict orderby p.Key select p)
                {
                    TableEntry entry = new TableEntry(pair.Key, pair.Value);

                    // Every loaded row reacts to renames; ValueChanged is not attached here.
                    entry.IdChanged += OnTableEntryIdChanged;
                    _bList.Add(entry);
                }

                // Rebinding, rebuilding columns and setting the add row follow each fill. New rows
                // can be added only in the neutral culture.
                _lvTranslations.DataSource = _bs;
                InitColumns();
                _lvTranslations.AllowUserToAddRows = !IsPlaceholderReadOnly;
                _lvTranslations.ClearSelection();
            }
        }

        /// <summary>
        /// Inits the columns.
        /// </summary>
        private void InitColumns()
        {
            // Columns are rebuilt on every fill, so old ones are removed first to avoid
            // duplicates.
            if(_lvTranslations.Columns.Count > 0)
            {
                _lvTranslations.Columns.Clear();
            }

            DataGridViewTextBoxColumn colReadonly = new DataGridViewTextBoxColumn();

            colReadonly.Name = "Id";
            // Ids can be edited only in the neutral culture, where renames propagate to all
            // cultures.
            colReadonly.ReadOnly = IsPlaceholderReadOnly;
            colReadonly.HeaderText = Properties.Resources.StringTableIdColumnText;
            colReadonly.DataPropertyName = "Id";

            // The stored user width wins. With no stored width the Id column takes half of the
            // grid.
            if (ColumnWidth != 0)
                colReadonly.Width = ColumnWidth;
            else
                colReadonly.Width = _lvTranslations.Width / 2;

            _lvTranslations.Columns.Add(colReadonly);

            switch (_columtype)
            {
                // Button mode: UseColumnTextForButtonValue is false, so each button shows the
                // bound Value (the file path) rather than the column text.
                case (DataGridViewValueColumnTypes.Button):
                    {
                        DataGridViewCellStyle cellStyle = new DataGridViewCellStyle();
                        cellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;

                        DataGridViewButtonColumn colValue = new DataGridViewButtonColumn();

                        colValue.DefaultCellStyle = cellStyle;
                        colValue.UseColumnTextForButtonValue = false;
                        colValue.Text = "...";
                        colValue.Name = "Value";
                        colValue.DataPropertyName = "Value";
                        // Fill makes the value column take the width left beside the Id column.
                        colValue.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                        colValue.HeaderText = Properties.Resources.ValueColumnText;

                        _lvTranslations.Columns.Add(colValue);
                    }
                    break;

                default:
                    {
                        DataGridViewTextBoxColumn colValue = new DataGridViewTextBoxColumn();

                        colValue.Name = "Value";
                        colValue.DataPropertyName = "Value";
                        colValue.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                        colValue.HeaderText = Properties.Resources.ValueColumnText;

                        _lvTranslations.Columns.Add(colValue);
                    }
                    break;
            }                                                
        }

        /// <summary>
        /// Runs Manager.CheckDuplicateStringId over the current ids and shows its message when the
        /// result is true and a message exists. OnTableEntryIdChanged treats a true result as
        /// duplicates being present.
        /// </summary>
        private bool CheckDuplicates()
        {
            bool bCorrectly = false;
            List<TableEntry> list = _bList.ToList();
            string errorMessage = null;

            bCorrectly = Manager.CheckDuplicateStringId((from p in list select p.Id).ToList(), out errorMessage);

            if ((bCorrectly) && (!string.IsNullOrEmpty(errorMessage)))
                Engine.MessageService.Error(errorMessage);

            return bCorrectly;
        }

        private void OnContextMenuTranslationsOpening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            //disabled when language is not neutral
            addValueToolStripMenuItem.Enabled = !IsPlaceholderReadOnly;

            // Delete is offered only with at least one selected row. Add is offered only in the
            // neutral culture, as set above.
            if (_lvTranslations.SelectedRows.Count > 0)
                deleteValueToolStripMenuItem.Enabled = true;
            else
                deleteValueToolStripMenuItem.Enabled = false;
        }

        private void OnAddValueToolStripMenuItemClick(object sender, EventArgs e)
        {
            // Raises _bList.AddingNew, where OnBindingListAddingNew provides the entry.
            _bs.AddNew();
        }

        private TableEntry CreateNewTableEntry()
        {
            // Button columns start new rows with "...", the value that the rename and file
            // handlers skip.
            if (_columtype == DataGridViewValueColumnTypes.Button)
            {
                TableEntry entry = new TableEntry(Properties.Resources.StringTableNewPlaceholder, "...");
                entry.IdChanged += OnTableEntryIdChanged;

                return entry;
            }
            else
            {
                TableEntry entry = new TableEntry(Properties.Resources.StringTableNewPlaceholder, Properties.Resources.StringTableNewValue);
                entry.IdChanged += OnTableEntryIdChanged;

                return entry;
            }
        }

        /// <summary>
        /// Runs only while OnLvTranslationsCellContentClick assigns a picked file. Empty values are
        /// ignored.
        /// </summary>
        private void OnTableEntryValueChanged(object sender, EventArgs e)
        {
            if (!(sender is TableEntry) || string.IsNullOrEmpty(((TableEntry)sender).Value)) 
                return;

            // Gets the localized-files directory for this entry's id, creating it if needed.
            string localizedFilesPath = DirectoryOperation.CreateLocalizedFilesDirectory(((TableEntry)sender).Id);

            // The "..." placeholder means no file was chosen, so nothing is copied.
            if (!string.IsNullOrEmpty(localizedFilesPath) && ((TableEntry)sender).Value.ToString() != "...")
            {
                // copy neutral file to localized folder, if not already done
                localizedFilesPath = DirectoryOperation.CopyLocalizedFile((CultureInfo)_cboLanguage.SelectedItem, localizedFilesPath, ((TableEntry)sender).Value);

                // The value is replaced only when the copy produced a different path. Rooted paths
                // are stored relative to the package base directory.
                if (((TableEntry)sender).Value != localizedFilesPath)
                {
                    if (System.IO.Path.IsPathRooted(localizedFilesPath))
                        ((TableEntry)sender).Value = DirectoryOperation.GetRelativePath(Manager.Package.BaseDirectory, localizedFilesPath);
                    else
                        ((TableEntry)sender).Value = localizedFilesPath;
                }
            }
        }

        private void UpDisplayValue()
        {
            for (int i = 0; i < _lvTranslations.Rows.Count; i++)
            {
                bool bTableEntryValueChanged = false;
                if (_lvTranslations.Rows[i].Cells[Properties.Resources.ValueColumnText] is DataGridViewButtonCell)
                {
                    DataGridViewRow row = _lvTranslations.Rows[i];
                    TableEntry entryT = (TableEntry)row.DataBoundItem;

                    if (entryT != null)
                    {
                        entryT.ValueChanged -= OnTableEntryValueChanged;
                        bTableEntryValueChanged = true;
                    }

                    DataGridViewButtonCell cell = (DataGridViewButtonCell)_lvTranslations.Rows[i].Cells["Value"];
                    cell.UseColumnTextForButtonValue = false;

                    if (cell.Value != null && !string.IsNullOrEmpty(cell.Value.ToString()) && System.IO.Path.IsPathRooted(cell.Value.ToString()))
                        cell.Value = DirectoryOperation.GetRelativePath(Manager.Package.BaseDirectory, cell.Value.ToString());

                    if (bTableEntryValueChanged)
                        entryT.ValueChanged += OnTableEntryValueChanged;
                }
            }
        }

        /// <summary>
        /// Handles renames. File tables first move files and rewrite paths; then any table has
        /// duplicate ids rejected and the table entries rekeyed.
        /// </summary>
        private void OnTableEntryIdChanged(object sender, EventArgs e)
        {
            // Exact type match, unlike the `is` checks elsewhere, so subclasses of FileTable skip
            // the file handling.
            if (_table.GetType() == typeof(FileTable))
            {
                if (sender is TableEntry && ((TableEntry)sender).Value != "...")
                {
                    // Each id owns a folder under LocalizedFilesPath named after it.
                    string newFilePath = System.IO.Path.Combine(DirectoryOperation.LocalizedFilesPath, ((TableEntry)sender).Id);
                    string oldFilePath = System.IO.Path.Combine(DirectoryOperation.LocalizedFilesPath, ((TableEntry)sender).OldId);
                    // The folder is moved only when no folder exists yet for the new id.
                    if (!Directory.Exists(newFilePath))
                    {
                        DirectoryOperation.MoveDirectory(oldFilePath, newFilePath);
                        // neutral part
                        string stValue = ((TableEntry)sender).Value.Replace("/" + ((TableEntry)sender).OldId + "/", "/" + ((TableEntry)sender).Id + "/");
                        ((TableEntry)sender).Value = stValue;
                        // Stored under OldId on purpose: RenameId later moves everything from
                        // OldId to the new id. For example, renaming "logo" to "icon" turns
                        // ".../logo/a.png" into ".../icon/a.png".
                        _table.SetNeutralString(((TableEntry)sender).OldId, stValue);

                        // Rewrites the "/OldId/" segment in the stored path of every non-neutral
                        // culture in the combo box, still keyed by OldId.
                        foreach (object item in _cboLanguage.Items)
                        {
                            CultureInfo culture = (item as CultureInfo);

                            if ((culture != null) && !(culture is NeutralCulture))
                            {
                                string oldFilename = _table.GetLocalizedString(((TableEntry)sender).OldId, culture);
                                string newFilename = oldFilename.Replace("/" + ((TableEntry)sender).OldId + "/", "/" + ((TableEntry)sender).Id + "/");

                                _table.SetLocalizedString(((TableEntry)sender).OldId, culture, newFilename);
                            }
                        }

                        // Repaints so the rewritten neutral path shows in the grid.
                        _lvTranslations.Refresh();
                    }
                }
            }

            string stError;
            // On a true result the rename is undone. The handler is detached while Id is reset so
            // the reset doesn't re-enter this method, and the method returns before the table is
            // changed.
            if (Manager.CheckDuplicateStringId((from p in _bList select p.Id).ToList(), out stError))
            {
                // Duplicate keys are forbidden
                Engine.MessageService.Error(string.Format(Properties.Resources.TableDuplicatePlaceholdersError, _table.GetType().Name));
                ((TableEntry)sender).IdChanged -= OnTableEntryIdChanged;
                ((TableEntry)sender).Id = ((TableEntry)sender).OldId;
                ((TableEntry)sender).IdChanged += OnTableEntryIdChanged;
                return;
            }

            // Moves all stored data from the old id to the new one.
            RenameId(((TableEntry)sender).Id, ((TableEntry)sender).OldId);
        }


        /// <summary>
        /// Rekeys an entry: reads its neutral value and all localizations, deletes the old id, then
        /// writes everything under the new id. It does nothing when the old id isn't in the table
        /// yet, such as a new unsaved row.
        /// </summary>
        private void RenameId(string stNewId, string stOldId)
        {
            if (_table.GetIdList().Contains(stOldId))
            {
                Dictionary<CultureInfo, string> dict = _table.GetLocalizations(stOldId);
                string stNeutralValue = _table.GetNeutralString(stOldId);

                // The data is read before the delete because DeleteEntry removes it from the
                // table.
                _table.DeleteEntry(stOldId);
                _table.SetNeutralString(stNewId, stNeutralValue);

                foreach (KeyValuePair<CultureInfo, string> loc in dict)
                    _table.SetLocalizedString(stNewId, loc.Key, loc.Value);
            }
        }

        private void OnDeleteValueToolStripMenuItemClick(object sender, EventArgs e)
        {
            // Acts on every selected row.
            DeleteStringTableEntry(_lvTranslations.SelectedRows);
        }

        /// <summary>
        /// Deletes the string table entry.
        /// </summary>
        /// <param name="items">The items.</param>
        private void DeleteStringTableEntry(DataGridViewSelectedRowCollection items)
        {
            foreach (DataGridViewRow row in items)
            {
                TableEntry entry = row.DataBoundItem as TableEntry;

                if (entry != null)
                {
                    // In a non-neutral culture the row stays and only its value is cleared;
                    // SaveChanges then deletes that culture's string because the value is empty.
                    if (IsPlaceholderReadOnly)
                    {
                        ((TableEntry)_bs[_bs.IndexOf(entry)]).Value = string.Empty;
                        _lvTranslations.Invalidate();
                    }
                    else
                    {
                        // In the neutral culture the entry leaves the list and the table. The
                        // ternary yields null here because this branch runs only for neutral.
                        _bs.Remove(entry);
                        _table.DeleteString(entry.Id, ((CultureInfo)_cboLanguage.SelectedValue).DisplayName.Equals("neutral", StringComparison.OrdinalIgnoreCase) ? null : (CultureInfo)_cboLanguage.SelectedValue);
                    }

                    // Unhooks the entry so a removed or cleared row no longer reacts to edits.
                    entry.IdChanged -= OnTableEntryIdChanged;
                    entry.ValueChanged -= OnTableEntryValueChanged;
                }
            }
        }

        /// <summary>
        /// Before the list opens, duplicate ids block saving. Otherwise the current language is
        /// saved, and the language list is rebuilt if its count no longer matches the table.
        /// </summary>
        private void OnCboLanguageDropDown(object sender, EventArgs e)
        {
            bool bCorrectly = CheckDuplicates();

            if (bCorrectly) //Refresh ComboBox String after CheckDuplicates messagebox.
            {
                // Toggling IntegralHeight twice leaves the setting unchanged but forces the combo
                // box to redraw after the message box.
                _cboLanguage.IntegralHeight = !_cboLanguage.IntegralHeight;
                _cboLanguage.IntegralHeight = !_cboLanguage.IntegralHeight;
            }
            else
            {
                // Saves only when CheckDuplicates returned false.
                if (!SaveChanges()) //Save current language
                    return;
            }
            
            //Refresh Languages
            if (_cboLanguage.Items.Count != (_table.GetDefinedLanguages() != null ? _table.GetDefinedLanguages().Length : 0))
                SetLanguageDataSource(_table.GetDefinedLanguages(), true);
        }

        /// <summary>
        /// Saves the changes.
        /// </summary>
        /// <returns><c>true</c> when the changes have been saved.</returns>
        public bool SaveChanges()
        {
            // Detached so the table's change events don't rebuild the grid during these writes.
            _table.ItemChanged -= OnItemChanged;

            foreach (TableEntry entry in _bList.ToList())
            {
                // Rows still carrying the placeholder id are skipped until they get a real id.
                if (!entry.Id.Equals(Properties.Resources.StringTableNewPlaceholder))
                {
                    // An empty value deletes the string for the selected culture, or for neutral.
                    if (!string.IsNullOrEmpty(entry.Value))
                    {
                        // In the neutral culture the value is written as both the neutral string
                        // and a localized string with a null culture.
                        if (!IsPlaceholderReadOnly)
                        {
                            _table.SetNeutralString(entry.Id, entry.Value);
                            _table.SetLocalizedString(entry.Id, IsPlaceholderReadOnly ? (CultureInfo)_cboLanguage.SelectedValue : null, entry.Value);
                        }
                        else
                            _table.SetLocalizedString(entry.Id, IsPlaceholderReadOnly ? (CultureInfo)_cboLanguage.SelectedValue : null, entry.Value);
                    }
                    else
                        _table.DeleteString(entry.Id, IsPlaceholderReadOnly ? (CultureInfo) _cboLanguage.SelectedValue : null);
                }
            }

            // After saving, localized-file folders whose id is no longer in the table are deleted.
            if(_table.GetType() == typeof(FileTable))
                DirectoryOperation.DeleteUnusedLocalizedFilesDirectories(_table.GetIdList());
            
            _table.ItemChanged += OnItemChanged;

            // Returns true on every path shown, so callers proceed after it.
            return true;
        }

        /// <summary>
        /// Handles the Click event of the _btnDeleteLanguage control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void OnBtnDeleteLanguageClick(object sender, EventArgs e)
        {
            DeleteLanguage();
        }

        /// <summary>
        /// Deletes the language.
        /// </summary>
        private void DeleteLanguage()
        {
            // Removes the selected culture from the table and from the combo box.
            CultureInfo culture = (CultureInfo)_cboLanguage.SelectedValue;
            _table.DeleteLanguage(culture);

            List<CultureInfo> list = ((CultureInfo[])_cboLanguage.DataSource).ToList();
            list.Remove(culture);
            // Rebuilding in refresh mode re-sorts by display name and selects neutral again.
            SetLanguageDataSource(list.ToArray(), true);

            // File tables also delete that culture's files for every id.
            if (_table.GetType() == typeof(FileTable))
                DeleteCultureFiles(culture);
        }

        /// <summary>
        /// Deletes the culture files.
        /// </summary>
        /// <param name="culture">The culture.</param>
        private void DeleteCultureFiles(CultureInfo culture)
        {
            DirectoryOperation.DeleteCultureFiles(_table.GetIdList(), culture, DirectoryOperation.LocalizedFilesPath);
        }

        /// <summary>
        /// Sets the language data source.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="bRefreshFromDatasource">if set to <c>true</c> [refresh from datasource].</param>
        private void SetLanguageDataSource(CultureInfo[] source, bool bRefreshFromDatasource)
        {
            // The previous combo box list is kept so merge mode preserves its order.
            List<CultureInfo> lastlist = null;

            if (_cboLanguage.DataSource is CultureInfo[])
                lastlist = ((CultureInfo[])_cboLanguage.DataSource).ToList();

            // DataSource is cleared first so the new array is taken as a fresh binding.
            _cboLanguage.DataSource = null;

            // Merge mode appends only unseen cultures. For example, [neutral, de] plus source
            // [neutral, de, fr] gives [neutral, de, fr]. Refresh mode or a first fill sorts the
            // source by DisplayName.
            if (lastlist != null && !bRefreshFromDatasource)
            {
                lastlist.AddRange(source.Except(lastlist.ToList()));
                _cboLanguage.DataSource = lastlist.ToArray();
            }
            else
                _cboLanguage.DataSource = (from p in source.ToList() orderby p.DisplayName select p).ToArray();

            _cboLanguage.DisplayMember = "DisplayName";
            // The source must contain a culture named "neutral", or First throws
            // InvalidOperationException.
            _cboLanguage.SelectedItem = source.First(p => p.DisplayName.Equals("neutral", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Handles the Click event of the _btnAddLanguage control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void OnBtnAddLanguageClick(object sender, EventArgs e)
        {
            // Commits any cell still being edited so SaveChanges includes it.
            _lvTranslations.EndEdit();

            if (!SaveChanges())
                return;

            // The current cultures are passed to the dialog along with the list.
            List<CultureInfo> list = ((CultureInfo[])_cboLanguage.DataSource).ToList();

            using (CultureSelectionDialog msd = new CultureSelectionDialog(list))
            {
                if (msd.ShowDialog(FrameForm) == DialogResult.OK)
                {
                    // The chosen culture is appended in merge mode and then selected, replacing
                    // the neutral selection made by SetLanguageDataSource.
                    list.Add(msd.SelectedCulture);
                    SetLanguageDataSource(list.ToArray(), false);
                    _cboLanguage.SelectedItem = msd.SelectedCulture;
                }
            }
        }

        /// <summary>
        /// Handles the MouseDown event of the _lvTranslations control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.MouseEventArgs"/> instance containing the event data.</param>
        private void OnLvTranslationsMouseDown(object sender, MouseEventArgs e)
        {
            // Only clicks outside all cells and headers (hit type None) save and reset the grid.
            DataGridView.HitTestInfo hitTest = _lvTranslations.HitTest(e.X, e.Y);
            
            // Reset on every click into the empty table area
		    if (hitTest.Type == DataGridViewHitTestType.None)
		    {
			    // Save Changes
			    if(!SaveChanges())
				    return;

			    // Deactivate Focus
			    _lvTranslations.ClearSelection();
			    // Clearing CurrentCell removes the focus cell, so no cell stays in edit mode after
			    // the save.
			    _lvTranslations.CurrentCell = null;
		    }
        }

        private void OnBtnAddLanguageMouseHover(object sender, EventArgs e)
        {
            // Sets the hint on hover, so the tooltip is registered only once the button is
            // hovered.
            SetToolTip((Button)sender, Properties.Resources.ButtonAddLanguageToolTipText);
        }

        private void OnBtnDeleteLanguageMouseHover(object sender, EventArgs e)
        {
            // Uses the shared tooltip with the delete-language text.
            SetToolTip((Button)sender, Properties.Resources.ButtonDeleteLanguageToolTipText);
        }

        /// <summary>
        /// Sets the tool tip.
        /// </summary>
        /// <param name="control">The control.</param>
        /// <param name="text">The text.</param>
        private void SetToolTip(Control control, string text)
        {
            // Replaces any hint already registered for this control.
            _toolTip.SetToolTip(control, text);
        }

        private void OnLvTranslationsCellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // Column 1 is the Value column, the second one added by InitColumns; only button mode
            // opens the file dialog.
            if (e.ColumnIndex == 1 && _columtype == DataGridViewValueColumnTypes.Button)
            {
                DataGridViewRow row = _lvTranslations.Rows[e.RowIndex];
                TableEntry entryT = (TableEntry)row.DataBoundItem;


                // The grid's new row has no bound entry, so the user must define an id first.
                if (entryT == null)
                {
                    Engine.MessageService.Information(Properties.Resources.PleaseDefineThePlaceholderFirstText);
                    return;
                }

                using (OpenFileDialog fileDlg = new OpenFileDialog())
                {
                    if (fileDlg.ShowDialog(FrameForm) == DialogResult.OK && !String.IsNullOrEmpty(fileDlg.FileName))
                    {
                        // ValueChanged is hooked only for this assignment, so only a picked file
                        // triggers copying into the localized folder.
                        entryT.ValueChanged += OnTableEntryValueChanged;
                        DataGridViewButtonCell cell = (DataGridViewButtonCell)_lvTranslations.Rows[e.RowIndex].Cells[e.ColumnIndex];
                        cell.UseColumnTextForButtonValue = false;
                        // Writing the cell pushes the path into entryT.Value through the binding,
                        // which raises ValueChanged.
                        _lvTranslations.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = fileDlg.FileName;
                        entryT.ValueChanged -= OnTableEntryValueChanged;
                    }
                }

            }
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><see langword="true"/> to release both managed and unmanaged resources; <see langword="false"/> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Unsubscribes from the grid, binding list, table and view, so those publishers no
            // longer hold delegates to this control.
            _lvTranslations.DataError -= _lvTranslations_DataError;
            _lvTranslations.SizeChanged -= OnTranslationsSizeChanged;
            _lvTranslations.ColumnWidthChanged -= OnLvTranslationsColumnWidthChanged;
            _bList.AddingNew -= OnBindingListAddingNew;
            _table.ItemChanged -= OnItemChanged;

            if (_view is PackageDesignerView)
                ((PackageDesignerView)_view).StringTableShown -= OnStringTableShown;

            // Designer components and the tooltip are released only on explicit disposal.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing)
                _toolTip.Dispose();

            base.Dispose(disposing);
        } 
        #endregion
    }
}
