/*
 * User control that lets the user browse installed libraries by category or as a flat list, or
 * search them by text, and then reports the chosen library. Every tool-strip change, and the
 * initial load, goes through UpdateFromToolStrip. That method syncs the buttons with the view and
 * advanced settings stored in OptionsHelper, builds or reuses a tree-table model, and assigns it
 * to the result view. Each model captures the filter from Initialize when it is created, so
 * Initialize should be called before the control loads. A timer forwards ticks to the current
 * model, and selection and double-click events are relayed with the control as sender.
 */
using System;
using System.Windows.Forms;

using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.LibManEditor
{
    public partial class LibraryBrowserControl2 : UserControl
    {
        public delegate bool FilterCallback(IManagedLibrary library, bool advanced);
        private FilterCallback _filterCallback;

        private ToolStripSpringTextBox _fullTextSearchTextBox;

        /// <summary>
        /// Blocks nested rebuilds: clearing the search box inside UpdateFromToolStrip raises
        /// TextChanged, which calls UpdateFromToolStrip again.
        /// </summary>
        private bool _updatingFromToolStrip;

        /// <summary>
        /// False until the first rebuild, which derives the column widths from the view width.
        /// Later rebuilds keep the widths the columns have at that moment.
        /// </summary>
        private bool _adjustedColumnWidths;

        #region Construction

        public LibraryBrowserControl2()
        {
            InitializeComponent();
            _fullTextSearchTextBox = new ToolStripSpringTextBox();
            _fullTextSearchTextBox.CueBannerText = Strings.SearchCue;
            _fullTextSearchTextBox.TextChanged += new EventHandler(OnFullTextSearchTextBoxTextChanged);

            _toolStrip.Renderer = new PELTELOR.ElreVia.Controls.Common.ProfessionalToolStripRenderer();
            // Inserted at index 0 so the search box comes before the designer-created buttons.
            _toolStrip.Items.Insert(0, _fullTextSearchTextBox);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Models built after this call use the callback. A model already shown keeps the one it
        /// was created with until the next rebuild.
        /// </summary>
        public void Initialize(FilterCallback filterCallback)
        {
            _filterCallback = filterCallback;
        }

        public bool GetSelection(out string libraryDisplayName, out Guid objectGuid)
        {
            // Only a single selected row can give a result; with zero or several selected rows,
            // null is passed to GetModelNode. The method returns false, with null and Guid.Empty,
            // when the model node is not a library-browser node or has no display name.
            TreeTableViewNode node = _resultView.SelectedNodes.Count == 1 ? _resultView.SelectedNodes[0] : null;
            AbstractLibraryBrowserTreeTableNode libNode = (_resultView.GetModelNode(node) as AbstractLibraryBrowserTreeTableNode);
            if (libNode != null && libNode.LibraryDisplayName != null)
            {
                libraryDisplayName = libNode.LibraryDisplayName;
                objectGuid = libNode.ObjectGuid;                
                return true;
            }
            libraryDisplayName = null;
            objectGuid = Guid.Empty;
            return false;
        }

        #endregion

        #region Events

        public event EventHandler SelectionChanged;
        public event EventHandler ItemDoubleClick;

        #endregion

        #region Overrides

        /// <summary>
        /// The first model is built here with ToolStripAction.None, which clears the search text
        /// and restores the buttons from the saved options.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Update UI from ToolStrip state.
            UpdateFromToolStrip(ToolStripAction.None);
        }

        #endregion

        #region Internals

        private void UpdateFromToolStrip(ToolStripAction action)
        {
            // ReEntrance would mess up everything
            if (_updatingFromToolStrip)
            {
                return;
            }

            if (DesignMode)
            {
                return;
            }

            try
            {
                _updatingFromToolStrip = true;

                // Remember the column widths. They will be set to the original value when the TreeTableView is rebuilt.

                int primaryMinWidth;
                int secondaryMinWidth;

                if (_adjustedColumnWidths)
                {
                    primaryMinWidth = _resultView.Columns[0].Width;
                    secondaryMinWidth = _resultView.Columns[1].Width;
                }
                else
                {
                    // Two thirds and one third of the width beside the vertical scroll bar, less 2
                    // each. With a 400 px view and a 17 px scroll bar, 383 px remain, giving 253
                    // and 125.
                    primaryMinWidth = (2 * (_resultView.Width - SystemInformation.VerticalScrollBarWidth)) / 3 - 2;
                    secondaryMinWidth = ((_resultView.Width - SystemInformation.VerticalScrollBarWidth) / 3) - 2;
                    _adjustedColumnWidths = true;
                }

                switch (action)
                {
                    case ToolStripAction.None:
                        _fullTextSearchTextBox.Text = string.Empty;
                        _categoryViewButton.Checked = !OptionsHelper.LibraryBrowser2ListView;
                        _listViewButton.Checked = OptionsHelper.LibraryBrowser2ListView;
                        _advancedButton.Checked = OptionsHelper.LibraryBrowser2AdvancedLibraries;
                        break;
                    case ToolStripAction.FullTextSearch:
                        // While search text is present, neither view button shows as checked. The
                        // saved view option is untouched, so clearing the text restores the
                        // buttons and rebuilds the saved view.
                        _categoryViewButton.Checked = !OptionsHelper.LibraryBrowser2ListView && string.IsNullOrWhiteSpace(_fullTextSearchTextBox.Text);
                        _listViewButton.Checked = OptionsHelper.LibraryBrowser2ListView && string.IsNullOrWhiteSpace(_fullTextSearchTextBox.Text);
                        break;
                    case ToolStripAction.CategoryView:
                        _fullTextSearchTextBox.Text = string.Empty;
                        OptionsHelper.LibraryBrowser2ListView = false;
                        _categoryViewButton.Checked = true;
                        _listViewButton.Checked = false;
                        break;
                    case ToolStripAction.ListView:
                        _fullTextSearchTextBox.Text = string.Empty;
                        OptionsHelper.LibraryBrowser2ListView = true;
                        _categoryViewButton.Checked = false;
                        _listViewButton.Checked = true;
                        break;
                    case ToolStripAction.Advanced:
                        // Toggles and persists the option. The model is rebuilt below even in
                        // search mode, because each model captures the advanced flag when it is
                        // created.
                        OptionsHelper.LibraryBrowser2AdvancedLibraries = !OptionsHelper.LibraryBrowser2AdvancedLibraries;
                        _advancedButton.Checked = OptionsHelper.LibraryBrowser2AdvancedLibraries;
                        break;
                }

                AbstractLibraryBrowserTreeTableModel model;
                try
                {
                    Cursor = Cursors.WaitCursor;
                    _resultView.BeginUpdate();


                    if (string.IsNullOrWhiteSpace(_fullTextSearchTextBox.Text))
                    {
                        //We are not in full text search mode. This means we need a new model.

                        if (_listViewButton.Checked)
                        {
                            model = new ListViewLibraryBrowserTreeTableModel(_filterCallback, _advancedButton.Checked, BeginUpdate, EndUpdate);
                        }
                        else
                        {
                            model = new CategoryViewLibraryBrowserTreeTableModel(_filterCallback, _advancedButton.Checked, BeginUpdate, EndUpdate);
                        }
                    }
                    else
                    {
                        // Further typing reuses the current full-text model and only updates its
                        // search string. After an Advanced toggle the old model is dropped so that
                        // the new flag takes effect.
                        model = action == ToolStripAction.Advanced ? null : _resultView.Model as FullTextSearchLibraryBrowserTreeTableModel;
                        if (model == null)
                        {
                            //The current model is not a full text search model (or null). Create a new one.
                            model = new FullTextSearchLibraryBrowserTreeTableModel(_filterCallback, _advancedButton.Checked, BeginUpdate, EndUpdate);
                        }
                        ((FullTextSearchLibraryBrowserTreeTableModel)model).SetSearchString(_fullTextSearchTextBox.Text);
                    }

                    model.SetHighlightText(_fullTextSearchTextBox.Text);

                    _resultView.Model = model;
                }
                finally
                {
                    // Adjust column widths.
                    _resultView.Columns[0].Width = primaryMinWidth;
                    // These widths are reapplied in the finally block, so they are restored even
                    // when building the model throws.
                    _resultView.Columns[1].Width = secondaryMinWidth;

                    _resultView.EndUpdate();
                    Cursor = Cursors.Default;
                }
            }
            finally
            {
                _updatingFromToolStrip = false;
            }
        }

        /// <summary>
        /// Passed to each model as its begin-update callback. It must be paired with EndUpdate,
        /// which releases the view and restores the default cursor.
        /// </summary>
        private void BeginUpdate()
        {
            Cursor = Cursors.WaitCursor;
            _resultView.BeginUpdate();
        }

        private void EndUpdate()
        {
            _resultView.EndUpdate();
            Cursor = Cursors.Default;
        }

        #endregion

        #region Handlers

        private void OnFullTextSearchTextBoxTextChanged(object sender, EventArgs e)
        {
            UpdateFromToolStrip(ToolStripAction.FullTextSearch);
        }

        private void OnListViewButtonClick(object sender, EventArgs e)
        {
            UpdateFromToolStrip(ToolStripAction.ListView);
        }

        private void OnCategoryViewButtonClick(object sender, EventArgs e)
        {
            UpdateFromToolStrip(ToolStripAction.CategoryView);
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            // The designer enables the timer from creation. Ticks that arrive before a
            // library-browser model is assigned are ignored.
            AbstractLibraryBrowserTreeTableModel model = _resultView.Model as AbstractLibraryBrowserTreeTableModel;
            if (model != null)
            {
                model.HandleTimerTick();
            }
        }

        private void OnResultViewSelectionChanged(object sender, EventArgs e)
        {
            // The event carries this control as sender and empty arguments, so handlers read the
            // result through GetSelection.
            if (SelectionChanged != null)
            {
                SelectionChanged(this, EventArgs.Empty);
            }
        }

        private void OnResultViewDoubleClick(object sender, EventArgs e)
        {
            if (ItemDoubleClick != null)
            {
                ItemDoubleClick(this, EventArgs.Empty);
            }
        }

        private void OnAdvancedButtonClick(object sender, EventArgs e)
        {
            UpdateFromToolStrip(ToolStripAction.Advanced);
        }

        #endregion

        /// <summary>
        /// Forwards cancellation to the current model, and does nothing when no library-browser
        /// model is assigned.
        /// </summary>
        internal void Cancel()
        {
            if(_resultView.Model is AbstractLibraryBrowserTreeTableModel)
            {
                ((AbstractLibraryBrowserTreeTableModel)_resultView.Model).Cancel();
            }
        }

        /// <summary>
        /// None is used for the initial sync in OnLoad. The other values name the tool-strip
        /// control that triggered the rebuild.
        /// </summary>
        private enum ToolStripAction
        {
            None,
            FullTextSearch,
            CategoryView,
            ListView,
            Advanced
        }
    }
}
