using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.VisualStyles.Resources;
using PELTELOR.ElreVia.Controls.Common;
namespace PELTELOR.ElreVia.VisualStyles
{
    /// <summary>
    /// Control for managing repositories
    /// </summary>
    public partial class RepositoryControl : UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public RepositoryControl()
            : base()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Occurs, when another style, location or repository is selected
        /// </summary>
        public event EventHandler SelectionChanged;

        /// <summary>
        /// Indicates if this control is in select mode.
        /// </summary>
        private Boolean _bSelectMode;

        /// <summary>
        /// Indicates the simple mode of this control used in IO config -> image pool.
        /// </summary>
        private Boolean _bSimpleMode;

        /// <summary>
        /// The key for restoring setting of the dialog hosting this control.
        /// </summary>
        private Guid _gdPersistenceKey;

        /// <summary>
        /// Event handler
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Skips repository access in the designer, where the control has no running engine to
            // read from.
            if (!this.DesignMode)
            {
                // Reads the mode flags and key stored by Initialize, so Initialize must be called
                // before the control is loaded.
                RefillContent();
            }
        }


        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="bSelectMode">Indicates, if this control is in select mode.</param>
        /// <param name="bSimpleMode">Indicates the simple mode of this control used in IO config -> image pool.</param>
        /// <param name="gdPersistenceKey">
        /// The key for restoring setting of the dialog hosting this control.
        /// </param>
        public void Initialize(Boolean bSelectMode, Boolean bSimpleMode, Guid gdPersistenceKey)
        {
            // Takes effect only if called before OnLoad, which is where these values are passed to
            // the style browser.
            _bSelectMode = bSelectMode;
            _bSimpleMode = bSimpleMode;
            _gdPersistenceKey = gdPersistenceKey;
        }


        /// <summary>
        /// Fill controls from repository.
        /// </summary>
        private void RefillContent()
        {
            try
            {
                this.Cursor = Cursors.WaitCursor;
                // Runs before RefillLocations because selecting a location fires
                // SetRepositoryFilter on the browser.
                _styleBrowserControl.Initialize(
                    Repository.Singleton,
                    _bSelectMode,
                    _bSimpleMode,
                    _gdPersistenceKey);
                RefillLocations();
                UpdateControlStates();
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Update enability of controls
        /// </summary>
        private void UpdateControlStates()
        {
            IRepositorySource repository = SelectedRepository;
            _btnInstall.Enabled = repository != null;
            // Uninstall needs a concrete repository and at least one selected style. The "(all)"
            // entry gives no repository, so both buttons are disabled.
            _btnUninstall.Enabled = repository != null && this.SelectedStyles.Length > 0;
            
            if (repository != null)
            {
                _locationPathLabel.Text = "(" + Utilities.NormalizePath(repository.RootFolder, false) + ")";
            }
            else
            {
                _locationPathLabel.Text = String.Empty;
            }
        }

        #region Repositories

        /// <summary>
        /// Fill location list with installed repositories
        /// </summary>
        private void RefillLocations()
        {
            // Kept so the selection can be restored after the list is rebuilt.
            object selected = _cbLocation.SelectedItem;
            try
            {
                _cbLocation.BeginUpdate();
                _cbLocation.Items.Clear();

                IRepositorySourceCollection repositories = Repository.Singleton.Sources;
                foreach (IRepositorySource repository in repositories)
                {
                    _cbLocation.Items.Add(repository);
                }
                // Appended last as a plain string, so SelectedRepository yields null for it.
                _cbLocation.Items.Add(Strings.AllRepositories_Name);
            }
            finally
            {
                // In the finally block so the combo box repaints even if reading the sources
                // throws.
                _cbLocation.EndUpdate();
                // On the first fill, defaults to the first repository, or to "(all)" when there
                // are no sources.
                if (selected == null && _cbLocation.Items.Count > 0)
                    selected = _cbLocation.Items[0];

                if (selected != null)
                    _cbLocation.SelectedItem = selected;
            }
        }
        
        /// <summary>
        /// Event handler for clicking on the configure location button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnEditLocationsButtonClick(object sender, EventArgs e)
        {
            // Captured before the dialog runs, because RefillLocations rebuilds the list
            // afterwards.
            IRepositorySource selected = this.SelectedRepository;

            EditRepositoryLocationsDialog dlg = new EditRepositoryLocationsDialog();
            // A fixed key, so the locations dialog keeps its position and state between openings.
            Guid persistenceKey = new Guid("{51E53C5E-FE8E-4a24-946D-40071DE85AAE}");
            DialogHelper.RestoreStateWithPosition(dlg, persistenceKey);
            dlg.ShowDialog(this);
            DialogHelper.StoreState(dlg, persistenceKey);
            dlg.Dispose();

            RefillLocations();

            if (selected != null)
                _cbLocation.SelectedItem = selected;
        }

        /// <summary>
        /// Event handler for changing the selection of a repository in the location combo box
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event data</param>
        private void OnLocationComboBoxSelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                this.Cursor = Cursors.WaitCursor;
                // A null filter, from "(all)", is passed on unchanged to the style browser.
                _styleBrowserControl.SetRepositoryFilter(SelectedRepository);
                UpdateControlStates();
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }

        #endregion

        #region SelectedItems

        /// <summary>
        /// Returns the selected repository.
        /// </summary>
        internal IRepositorySource SelectedRepository
        {
            // Null when nothing is selected or when the "(all)" string entry is selected.
            get { return _cbLocation.SelectedItem as IRepositorySource; }
        }

        /// <summary>
        /// Returns the selected styles.
        /// </summary>
        internal IVisualizationStyleIdentification[] SelectedStyles
        {
            get 
            {
                IVisualizationStyleIdentification[] arStyles;
                IRepositorySource[] arRepositories;

                // The repositories output is discarded; only the styles are returned.
                _styleBrowserControl.GetSelectedStyles(out arStyles, out arRepositories);

                return arStyles;
            }
        }

        #endregion

        #region Event Handlers
        private void _btnUninstall_Click(object sender, EventArgs e)
        {
            IVisualizationStyleIdentification[] arStyles = this.SelectedStyles;

            // Singular text for exactly one style. Any answer other than Yes cancels.
            if (SystemInstances.Engine.MessageService.Prompt(
                arStyles.Length == 1 ? Resources.Strings.DeleteStylePrompt:Resources.Strings.DeleteStylesPrompt,
                PromptChoice.YesNo,
                PromptResult.Yes) != PromptResult.Yes)
            {
                return;
            }

            StringBuilder query = new StringBuilder();
            try
            {
                this.Cursor = Cursors.WaitCursor;
                
                foreach (IVisualizationStyleIdentification style in arStyles)
                {
                    // Per-style handling, so one failure does not stop the remaining uninstalls.
                    try
                    {
                        Repository.Singleton.UninstallVisualizationStyle(this.SelectedRepository, style);
                    }
                    catch (Exception exc)
                    {
                        // One line per failure, holding the display name and the full exception
                        // text.
                        query.AppendLine(String.Format("{0}: {1}", style.LocalizedDisplayName, exc));
                    }
                }
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }

            // Shows a single error dialog after all attempts, and only if something failed.
            if (query.Length > 0)
            {
                SystemInstances.Engine.MessageService.Error(Utilities.LimitNumberOfLines(query));
            }
        }

        private void _btnInstall_Click(object sender, EventArgs e)
        {
            IEnumerable<IVisualizationStyleIdentification> newStyles;
            IEnumerable<IRepositorySource> newRepositories;

            // The new styles are selected only when the installation reports success.
            if (InstallationHelper.InstallStylesFromFiles(this, this.SelectedRepository, out newStyles, out newRepositories))
            {
                _styleBrowserControl.SetSelectedStyles(newStyles, newRepositories, true);
            }
        }

        private void OnStyleSelectionChanged(object sender, EventArgs e)
        {
            // Buttons are updated before subscribers are notified.
            UpdateControlStates();
            if (SelectionChanged != null)
                SelectionChanged(this, e);
        }
        #endregion

    }
}
