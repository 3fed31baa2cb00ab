/*
 * Shows a find-and-replace panel whose search text, replacement text, option check boxes and
 * search-scope list are loaded from OptionsHelper when the control loads and written back to
 * OptionsHelper as the user edits them. Each action button first copies the whole panel state into
 * the shared FindReplace.Singleton and then calls its FindNext, FindAll, Replace or ReplaceAll,
 * showing any exception as an error message. The two regex helper buttons open menus that insert
 * tokens into the find or replace field at a caret position that a timer keeps recording while
 * that field has focus, because clicking the button takes focus away from the field. Initialize
 * must supply the hosting view before the Close button is used. The primary-project subscription
 * made in OnLoad is removed again in Dispose, and that event together with text edits drives which
 * buttons are enabled.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;

using Core = PELTELOR.ElreVia.Core;

using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.FindReplace
{
    /// <summary>
    /// Summary description for ReplaceControl.
    /// </summary>
    [AssociatedOnlineHelpTopic("core.FindReplace.FindReplace.chm::/replace_command.htm")]
    [AssociatedOnlineHelpTopic("core.FindReplace.FindReplace.chm::/Replace.htm")]
    public class ReplaceControl : UserControl
    {
        /// <summary>
        /// Only builds the designer controls; settings are not read until OnLoad, and the hosting
        /// view is not known until Initialize.
        /// </summary>
        public ReplaceControl()
        {
            //
            // Standard calls needed by the designer.
            //
            InitializeComponent();
        }

        /// <summary>
        /// Stores the view that the Close button later asks the engine frame to close, so it has to
        /// be called before the user can click Close.
        /// </summary>
        public void Initialize(IView view)
        {
            // Rejecting null here keeps CloseView from later being handed a null view.
            if (view == null)
                throw new System.ArgumentNullException("view");
            
            _view = view;
        }

        /// <summary>
        /// Rebuilds the scope list and reloads every option and text field from OptionsHelper; a
        /// non-null findWhat overrides the remembered search text, while null keeps the first
        /// pick-list entry.
        /// </summary>
        public void UpdateSettings(string findWhat)
        {
            // Clearing first lets this method run more than once without piling up duplicate
            // entries in the scope list.
            _searchComboBox.Items.Clear();
            // The four built-in scopes are always added, each wrapped in a SearchFilterItem so the
            // combo box can hold it; the list is Sorted, so the displayed order comes from the
            // items' text and not from the order of these calls.
            _searchComboBox.Items.Add(new SearchFilterItem(new EntireProjectSearchFilter()));
            _searchComboBox.Items.Add(new SearchFilterItem(new AllOpenEditorsSearchFilter()));
            _searchComboBox.Items.Add(new SearchFilterItem(new ActiveEditorSearchFilter()));
            _searchComboBox.Items.Add(new SearchFilterItem(new SelectionOnlySearchFilter()));
            // The user-defined scopes are looked up by name and wrapped the same way as the
            // built-in ones.
            string[] filterNames = OptionsHelper.UserDefinedSearchFilterNames;
            Debug.Assert(filterNames != null);
            foreach(string s in filterNames) 
            {
                ISearchFilter filter = OptionsHelper.GetUserDefinedSearchFilter(s);
                Debug.Assert(filter != null);
                _searchComboBox.Items.Add(new SearchFilterItem(filter));
            }

            // The stored selection is found with IndexOf, which only matches if an existing item
            // compares equal to this fresh wrapper; otherwise the wrapper is added so the stored
            // scope can still be selected.
            SearchFilterItem searchFilterItem = new SearchFilterItem(OptionsHelper.SelectedSearchFilter);
            int i = _searchComboBox.Items.IndexOf(searchFilterItem);
            
            // On a sorted combo box Items.Add returns the position where the item was inserted, so
            // i is the correct index to select either way.
            if (i < 0)
                i = _searchComboBox.Items.Add(searchFilterItem);

            // Changing the selection raises SelectedIndexChanged, which writes the same filter
            // back to OptionsHelper.SelectedSearchFilter.
            _searchComboBox.SelectedIndex = i;

            // Setting Checked raises the CheckedChanged handlers only when the value changes, and
            // those handlers store the same value back in OptionsHelper, so loading does not alter
            // the options.
            _matchCaseCheckBox.Checked = OptionsHelper.MatchCase;
            _matchWholeWordCheckBox.Checked = OptionsHelper.MatchWholeWord;
            _searchUpCheckBox.Checked = OptionsHelper.SearchUp;
            _useRegularExpressionsCheckBox.Checked = OptionsHelper.UseRegularExpressions;
            _keepOpenCheckBox.Checked = OptionsHelper.KeepModifiedObjectsOpen;

            // Element zero of each pick list is taken as the text to show, so an empty list leaves
            // the field's current text untouched.
            string[] findOptions = OptionsHelper.FindWhatPickList;
            string[] replaceOptions = OptionsHelper.ReplaceWithPickList;
            Debug.Assert(findOptions != null);
            Debug.Assert(replaceOptions != null);
            
            if (findOptions.Length > 0)
                _findWhatComboBox.Text = findOptions[0];
            
            if (replaceOptions.Length > 0)
                _replaceWithComboBox.Text = replaceOptions[0];
            
            // Applied last, so a caller-supplied search string wins over the remembered one.
            if (findWhat != null) 
            {
                _findWhatComboBox.Text = findWhat;
            }
        }


        /// <summary>
        /// Returns whatever text the find field currently shows, whether typed or picked from the
        /// list.
        /// </summary>
        public string FindWhat
        {
            get { return _findWhatComboBox.Text; }
        }


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Managed cleanup only runs on an explicit Dispose, not during finalization.
            if( disposing )
            {
                // Removes the handler that OnLoad added, so the engine's project collection no
                // longer refers to this control or calls it after disposal.
                Core.SystemInstances.Engine.Projects.PrimaryProjectSwitched -= new Core.PrimaryProjectSwitchedEventHandler(OnPrimaryProjectSwitched);
                if(components != null)
                {
                    components.Dispose();
                }
            }
            // The base class is disposed last, after this control has released its own
            // subscription and components.
            base.Dispose( disposing );
        }


        /// <summary>
        /// Loads the settings and only then subscribes, so a project switch cannot call
        /// UpdateControlStates before the fields are filled.
        /// </summary>
        protected override void OnLoad(System.EventArgs e)
        {            
            base.OnLoad(e);

            // Null keeps the remembered search text instead of forcing a new one.
            UpdateSettings(null);
            Core.SystemInstances.Engine.Projects.PrimaryProjectSwitched += new Core.PrimaryProjectSwitchedEventHandler(OnPrimaryProjectSwitched);
        }


        /// <summary>
        /// Works out which buttons make sense for the current text, regex option and project, and
        /// is called again whenever any of these changes.
        /// </summary>
        private void UpdateControlStates()
        {
            Core.IProject primaryProject = Core.SystemInstances.Engine.Projects.PrimaryProject;
            // Any non-empty find text counts, even whitespace only.
            bool bEnableFindReplace1 = _findWhatComboBox.Text.Length > 0;
            bool bUseRegEx = _useRegularExpressionsCheckBox.Checked;

            // The four action buttons need both a search string and an open primary project; for
            // example, empty text or a null PrimaryProject disables all four.
            _findNextButton.Enabled     = bEnableFindReplace1 && primaryProject != null;
            _findAllButton.Enabled      = bEnableFindReplace1 && primaryProject != null;
            _replaceButton.Enabled      = bEnableFindReplace1 && primaryProject != null;
            _replaceAllButton.Enabled   = bEnableFindReplace1 && primaryProject != null;
            // The regex helper buttons are only useful when the search is a regular expression.
            _findWhatButton.Enabled     = bUseRegEx;
            _replaceWithButton.Enabled  = bUseRegEx;
            // Search Up is greyed out while regular expressions are on.
            _searchUpCheckBox.Enabled   = !bUseRegEx;
        }


        /// <summary>
        /// Puts a regex token in the find field in place of the remembered selection, then selects
        /// the part of the token the user is meant to edit; nCursorLeft counts characters back from
        /// the end of the token and nSelectionLength is how many to select.
        /// </summary>
        private void InsertFindWhatRegex(string stRegex, int nCursorLeft, int nSelectionLength)
        {
            // The saved start and length come from OnTimerTick, because by the time a menu item is
            // clicked the field has lost focus and its live selection cannot be relied on.
            _findWhatComboBox.SelectionStart = _nFindWhatSelectionStart;
            _findWhatComboBox.SelectionLength = _nFindWhatSelectionLength;
            // Assigning SelectedText replaces the selected characters and leaves the caret just
            // after the inserted token.
            _findWhatComboBox.SelectedText = stRegex;
            // Remembers the caret position after the insert, so another insert made before the
            // next timer tick goes after this token.
            _nFindWhatSelectionStart = _findWhatComboBox.SelectionStart;
            _nFindWhatSelectionLength = _findWhatComboBox.SelectionLength;

            // Focus is returned first so the selection set below is visible and the user can type
            // over it.
            _findWhatComboBox.Focus();
            // Example with "(exp)", 4, 3 at caret 10: after the insert the caret is at 15, the
            // start becomes 15 - 4 = 11 and three characters are selected, which is "exp"; zero
            // and zero leave the caret after the token.
            _findWhatComboBox.SelectionStart = _nFindWhatSelectionStart - nCursorLeft;
            _findWhatComboBox.SelectionLength = nSelectionLength;
        }


        /// <summary>
        /// Same as the find-field insert but with no placeholder step: the caret ends just after
        /// the inserted group reference.
        /// </summary>
        private void InsertReplaceWithRegex(string stRegex)
        {
            // Restores the selection that OnTimerTick saved while the replace field still had
            // focus.
            _replaceWithComboBox.SelectionStart = _nReplaceWithSelectionStart;
            _replaceWithComboBox.SelectionLength = _nReplaceWithSelectionLength;
            _replaceWithComboBox.SelectedText = stRegex;
            _nReplaceWithSelectionStart = _replaceWithComboBox.SelectionStart;
            _nReplaceWithSelectionLength = _replaceWithComboBox.SelectionLength;

            _replaceWithComboBox.Focus();
            // Setting the selection again after Focus keeps the caret after the inserted text
            // instead of wherever focusing the field would put it.
            _replaceWithComboBox.SelectionStart = _nReplaceWithSelectionStart;
            _replaceWithComboBox.SelectionLength = _nReplaceWithSelectionLength;
        }


        /// <summary>
        /// Copies every visible setting into the shared FindReplace.Singleton; each action handler
        /// calls this first so that the engine acts on what the panel shows right now.
        /// </summary>
        private void UpdateFindReplace()
        {
            FindReplace.Singleton.FindWhat = _findWhatComboBox.Text;
            FindReplace.Singleton.ReplaceWith = _replaceWithComboBox.Text;
            FindReplace.Singleton.MatchCase = _matchCaseCheckBox.Checked;
            FindReplace.Singleton.MatchWholeWord = _matchWholeWordCheckBox.Checked;
            FindReplace.Singleton.SearchUp = _searchUpCheckBox.Checked;
            FindReplace.Singleton.UseRegularExpressions = _useRegularExpressionsCheckBox.Checked;
            FindReplace.Singleton.KeepModifiedObjectsOpen = _keepOpenCheckBox.Checked;
            // Needs an item to be selected in the scope list; UpdateSettings always selects one.
            FindReplace.Singleton.Filter = (_searchComboBox.SelectedItem as SearchFilterItem).Filter;
        }


        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReplaceControl));
            this._findWhatLabel = new System.Windows.Forms.Label();
            this._replaceWithLabel = new System.Windows.Forms.Label();
            this._matchCaseCheckBox = new System.Windows.Forms.CheckBox();
            this._matchWholeWordCheckBox = new System.Windows.Forms.CheckBox();
            this._searchUpCheckBox = new System.Windows.Forms.CheckBox();
            this._useRegularExpressionsCheckBox = new System.Windows.Forms.CheckBox();
            this._searchLabel = new System.Windows.Forms.Label();
            this._findWhatComboBox = new System.Windows.Forms.ComboBox();
            this._replaceWithComboBox = new System.Windows.Forms.ComboBox();
            this._searchComboBox = new System.Windows.Forms.ComboBox();
            this._findWhatButton = new System.Windows.Forms.Button();
            this._replaceWithButton = new System.Windows.Forms.Button();
            this._searchButton = new System.Windows.Forms.Button();
            this._keepOpenCheckBox = new System.Windows.Forms.CheckBox();
            this._findNextButton = new System.Windows.Forms.Button();
            this._findAllButton = new System.Windows.Forms.Button();
            this._replaceButton = new System.Windows.Forms.Button();
            this._replaceAllButton = new System.Windows.Forms.Button();
            this._closeButton = new System.Windows.Forms.Button();
            this._timer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // _findWhatLabel
            // 
            resources.ApplyResources(this._findWhatLabel, "_findWhatLabel");
            this._findWhatLabel.Name = "_findWhatLabel";
            // 
            // _replaceWithLabel
            // 
            resources.ApplyResources(this._replaceWithLabel, "_replaceWithLabel");
            this._replaceWithLabel.Name = "_replaceWithLabel";
            // 
            // _matchCaseCheckBox
            // 
            resources.ApplyResources(this._matchCaseCheckBox, "_matchCaseCheckBox");
            this._matchCaseCheckBox.Name = "_matchCaseCheckBox";
            this._matchCaseCheckBox.CheckedChanged += new System.EventHandler(this.OnMatchCaseCheckBoxCheckedChanged);
            // 
            // _matchWholeWordCheckBox
            // 
            resources.ApplyResources(this._matchWholeWordCheckBox, "_matchWholeWordCheckBox");
            this._matchWholeWordCheckBox.Name = "_matchWholeWordCheckBox";
            this._matchWholeWordCheckBox.CheckedChanged += new System.EventHandler(this.OnMatchWholeWordCheckBoxCheckedChanged);
            // 
            // _searchUpCheckBox
            // 
            resources.ApplyResources(this._searchUpCheckBox, "_searchUpCheckBox");
            this._searchUpCheckBox.Name = "_searchUpCheckBox";
            this._searchUpCheckBox.CheckedChanged += new System.EventHandler(this.OnSearchUpCheckBoxCheckedChanged);
            // 
            // _useRegularExpressionsCheckBox
            // 
            resources.ApplyResources(this._useRegularExpressionsCheckBox, "_useRegularExpressionsCheckBox");
            this._useRegularExpressionsCheckBox.Name = "_useRegularExpressionsCheckBox";
            this._useRegularExpressionsCheckBox.CheckedChanged += new System.EventHandler(this.OnUseRegularExpressionsCheckBoxCheckedChanged);
            // 
            // _searchLabel
            // 
            resources.ApplyResources(this._searchLabel, "_searchLabel");
            this._searchLabel.Name = "_searchLabel";
            // 
            // _findWhatComboBox
            // 
            resources.ApplyResources(this._findWhatComboBox, "_findWhatComboBox");
            this._findWhatComboBox.Name = "_findWhatComboBox";
            this._findWhatComboBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnFindWhatComboBoxKeyPress);
            this._findWhatComboBox.Validated += new System.EventHandler(this.OnFindWhatComboBoxValidated);
            this._findWhatComboBox.DropDown += new System.EventHandler(this.OnFindWhatComboBoxDropDown);
            this._findWhatComboBox.TextChanged += new System.EventHandler(this.OnFindWhatComboBoxTextChanged);
            // 
            // _replaceWithComboBox
            // 
            resources.ApplyResources(this._replaceWithComboBox, "_replaceWithComboBox");
            this._replaceWithComboBox.Name = "_replaceWithComboBox";
            this._replaceWithComboBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnReplaceWithComboBoxKeyPress);
            this._replaceWithComboBox.Validated += new System.EventHandler(this.OnReplaceWithComboBoxValidated);
            this._replaceWithComboBox.DropDown += new System.EventHandler(this.OnReplaceWithComboBoxDropDown);
            this._replaceWithComboBox.TextChanged += new System.EventHandler(this.OnReplaceWithComboBoxTextChanged);
            // 
            // _searchComboBox
            // 
            resources.ApplyResources(this._searchComboBox, "_searchComboBox");
            this._searchComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._searchComboBox.Name = "_searchComboBox";
            this._searchComboBox.Sorted = true;
            this._searchComboBox.SelectedIndexChanged += new System.EventHandler(this.OnSearchComboBoxSelectedIndexChanged);
            this._searchComboBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnSearchComboBoxKeyPress);
            // 
            // _findWhatButton
            // 
            resources.ApplyResources(this._findWhatButton, "_findWhatButton");
            this._findWhatButton.Name = "_findWhatButton";
            this._findWhatButton.Click += new System.EventHandler(this.OnFindWhatButtonClick);
            // 
            // _replaceWithButton
            // 
            resources.ApplyResources(this._replaceWithButton, "_replaceWithButton");
            this._replaceWithButton.Name = "_replaceWithButton";
            this._replaceWithButton.Click += new System.EventHandler(this.OnReplaceWithButtonClick);
            // 
            // _searchButton
            // 
            resources.ApplyResources(this._searchButton, "_searchButton");
            this._searchButton.Name = "_searchButton";
            this._searchButton.Click += new System.EventHandler(this.OnSearchButtonClick);
            // 
            // _keepOpenCheckBox
            // 
            resources.ApplyResources(this._keepOpenCheckBox, "_keepOpenCheckBox");
            this._keepOpenCheckBox.Name = "_keepOpenCheckBox";
            this._keepOpenCheckBox.CheckedChanged += new System.EventHandler(this.OnKeepOpenCheckBoxCheckedChanged);
            // 
            // _findNextButton
            // 
            resources.ApplyResources(this._findNextButton, "_findNextButton");
            this._findNextButton.Name = "_findNextButton";
            this._findNextButton.Click += new System.EventHandler(this.OnFindNextButtonClick);
            // 
            // _findAllButton
            // 
            resources.ApplyResources(this._findAllButton, "_findAllButton");
            this._findAllButton.Name = "_findAllButton";
            this._findAllButton.Click += new System.EventHandler(this.OnFindAllButtonClick);
            // 
            // _replaceButton
            // 
            resources.ApplyResources(this._replaceButton, "_replaceButton");
            this._replaceButton.Name = "_replaceButton";
            this._replaceButton.Click += new System.EventHandler(this.OnReplaceButtonClick);
            // 
            // _replaceAllButton
            // 
            resources.ApplyResources(this._replaceAllButton, "_replaceAllButton");
            this._replaceAllButton.Name = "_replaceAllButton";
            this._replaceAllButton.Click += new System.EventHandler(this.OnReplaceAllButtonClick);
            // 
            // _closeButton
            // 
            resources.ApplyResources(this._closeButton, "_closeButton");
            this._closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._closeButton.Name = "_closeButton";
            this._closeButton.Click += new System.EventHandler(this.OnCloseButtonClick);
            // 
            // _timer
            // 
            this._timer.Enabled = true;
            this._timer.Tick += new System.EventHandler(this.OnTimerTick);
            // 
            // ReplaceControl
            // 
            this.Controls.Add(this._closeButton);
            this.Controls.Add(this._replaceAllButton);
            this.Controls.Add(this._replaceButton);
            this.Controls.Add(this._findAllButton);
            this.Controls.Add(this._findNextButton);
            this.Controls.Add(this._keepOpenCheckBox);
            this.Controls.Add(this._searchButton);
            this.Controls.Add(this._replaceWithButton);
            this.Controls.Add(this._findWhatButton);
            this.Controls.Add(this._searchComboBox);
            this.Controls.Add(this._replaceWithComboBox);
            this.Controls.Add(this._findWhatComboBox);
            this.Controls.Add(this._searchLabel);
            this.Controls.Add(this._useRegularExpressionsCheckBox);
            this.Controls.Add(this._searchUpCheckBox);
            this.Controls.Add(this._matchWholeWordCheckBox);
            this.Controls.Add(this._matchCaseCheckBox);
            this.Controls.Add(this._replaceWithLabel);
            this.Controls.Add(this._findWhatLabel);
            resources.ApplyResources(this, "$this");
            this.Name = "ReplaceControl";
            this.ResumeLayout(false);

        }
        #endregion


        /// <summary>
        /// Asks the engine frame to close the view passed to Initialize; the panel does not hide
        /// itself.
        /// </summary>
        private void OnCloseButtonClick(object sender, System.EventArgs e)
        {
            Debug.Assert(Core.SystemInstances.Engine.Frame != null);
            Core.SystemInstances.Engine.Frame.CloseView(_view);   
        }


        /// <summary>
        /// Typing in the find field can turn the action buttons on or off.
        /// </summary>
        private void OnFindWhatComboBoxTextChanged(object sender, System.EventArgs e)
        {
            UpdateControlStates();
        }


        /// <summary>
        /// The result does not depend on the replacement text; this just re-runs the same state
        /// check.
        /// </summary>
        private void OnReplaceWithComboBoxTextChanged(object sender, System.EventArgs e)
        {
            UpdateControlStates();
        }


        /// <summary>
        /// Updates the buttons before storing the option, so the regex helpers and Search Up change
        /// as soon as the box is clicked.
        /// </summary>
        private void OnUseRegularExpressionsCheckBoxCheckedChanged(object sender, System.EventArgs e)
        {
            UpdateControlStates();
            OptionsHelper.UseRegularExpressions = _useRegularExpressionsCheckBox.Checked;   
        }


        /// <summary>
        /// Builds a new regex menu on each click, with five categories whose labels come from the
        /// engine's string resources and one handler for each token.
        /// </summary>
        private void OnFindWhatButtonClick(object sender, System.EventArgs e)
        {
            ContextMenu ctxMenu = new ContextMenu();
            MenuItem text = ctxMenu.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExpCategory_0"));
            MenuItem or = ctxMenu.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExpCategory_1"));
            MenuItem replacement = ctxMenu.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExpCategory_2"));
            MenuItem zero = ctxMenu.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExpCategory_3"));
            MenuItem other = ctxMenu.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExpCategory_4"));

            // Each handler below inserts one fixed token; the resource keys only supply the menu
            // text.
            text.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_00"), new EventHandler(OnRegExp00Clicked));
            text.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_01"), new EventHandler(OnRegExp01Clicked));
            text.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_02"), new EventHandler(OnRegExp02Clicked));
            text.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_03"), new EventHandler(OnRegExp03Clicked));
            text.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_04"), new EventHandler(OnRegExp04Clicked));
            text.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_05"), new EventHandler(OnRegExp05Clicked));
            text.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_06"), new EventHandler(OnRegExp06Clicked));
            text.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_07"), new EventHandler(OnRegExp07Clicked));
            text.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_08"), new EventHandler(OnRegExp08Clicked));
            text.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_09"), new EventHandler(OnRegExp09Clicked));
            text.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_0A"), new EventHandler(OnRegExp0AClicked));
            
            // Quantifier entries; the ones with n or m placeholders select those letters after
            // they are inserted.
            or.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_10"), new EventHandler(OnRegExp10Clicked));
            or.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_11"), new EventHandler(OnRegExp11Clicked));
            or.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_12"), new EventHandler(OnRegExp12Clicked));
            or.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_13"), new EventHandler(OnRegExp13Clicked));
            or.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_14"), new EventHandler(OnRegExp14Clicked));
            or.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_15"), new EventHandler(OnRegExp15Clicked));
            or.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_16"), new EventHandler(OnRegExp16Clicked));
            or.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_17"), new EventHandler(OnRegExp17Clicked));
            or.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_18"), new EventHandler(OnRegExp18Clicked));
            or.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_19"), new EventHandler(OnRegExp19Clicked));
            or.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_1A"), new EventHandler(OnRegExp1AClicked));

            // Character-class entries; the bracket forms select the sample letters between the
            // brackets.
            replacement.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_20"), new EventHandler(OnRegExp20Clicked));
            replacement.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_21"), new EventHandler(OnRegExp21Clicked));
            replacement.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_22"), new EventHandler(OnRegExp22Clicked));

            // Grouping and lookaround entries; most of them select the sample inner expression.
            zero.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_30"), new EventHandler(OnRegExp30Clicked));
            zero.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_31"), new EventHandler(OnRegExp31Clicked));
            zero.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_32"), new EventHandler(OnRegExp32Clicked));
            zero.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_33"), new EventHandler(OnRegExp33Clicked));
            zero.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_34"), new EventHandler(OnRegExp34Clicked));
            zero.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_35"), new EventHandler(OnRegExp35Clicked));
            zero.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_36"), new EventHandler(OnRegExp36Clicked));
            zero.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_37"), new EventHandler(OnRegExp37Clicked));

            // Escape entries; the forms with placeholders select the digits or name to fill in.
            other.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_40"), new EventHandler(OnRegExp40Clicked));
            other.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_41"), new EventHandler(OnRegExp41Clicked));
            other.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_42"), new EventHandler(OnRegExp42Clicked));
            other.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_43"), new EventHandler(OnRegExp43Clicked));
            other.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_44"), new EventHandler(OnRegExp44Clicked));
            other.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_45"), new EventHandler(OnRegExp45Clicked));
            other.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_46"), new EventHandler(OnRegExp46Clicked));
            other.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_47"), new EventHandler(OnRegExp47Clicked));
            other.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_48"), new EventHandler(OnRegExp48Clicked));
            other.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_49"), new EventHandler(OnRegExp49Clicked));
            other.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_4A"), new EventHandler(OnRegExp4AClicked));
            other.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_4B"), new EventHandler(OnRegExp4BClicked));
            
            // The menu opens at the bottom-left corner of the button, in this control's
            // coordinates.
            ctxMenu.Show(this, new Point(_findWhatButton.Left, _findWhatButton.Bottom));
        }


        /// <summary>
        /// Zero and zero leave the caret just after the inserted "." with nothing selected.
        /// </summary>
        private void OnRegExp00Clicked(object sender, EventArgs e)
        {
            InsertFindWhatRegex(".", 0, 0);
        }


        private void OnRegExp01Clicked(object sender, EventArgs e)
        {
            InsertFindWhatRegex("\\w", 0, 0);
        }


        private void OnRegExp02Clicked(object sender, EventArgs e)
        {
            InsertFindWhatRegex("\\s", 0, 0);
        }


        private void OnRegExp03Clicked(object sender, EventArgs e)
        {
            InsertFindWhatRegex("\\d", 0, 0);
        }


        private void OnRegExp04Clicked(object sender, EventArgs e)
        {
            InsertFindWhatRegex("\\b", 0, 0);
        }


        private void OnRegExp05Clicked(object sender, EventArgs e)
        {
            InsertFindWhatRegex("\\W", 0, 0);
        }


        private void OnRegExp06Clicked(object sender, EventArgs e)
        {
            InsertFindWhatRegex("\\S", 0, 0);
        }


        private void OnRegExp07Clicked(object sender, EventArgs e)
        {
            InsertFindWhatRegex("\\D", 0, 0);
        }


        private void OnRegExp08Clicked(object sender, EventArgs e)
        {
            InsertFindWhatRegex("\\B", 0, 0);
        }


        private void OnRegExp09Clicked(object sender, EventArgs e)
        {
            InsertFindWhatRegex("^", 0, 0);
        }


        private void OnRegExp0AClicked(object sender, EventArgs e)
        {
            InsertFindWhatRegex("$", 0, 0);
        }


        private void OnRegExp10Clicked(object sender, EventArgs e)
        {
            InsertFindWhatRegex("*", 0, 0);
        }


        private void OnRegExp11Clicked(object sender, EventArgs e)
        {
            InsertFindWhatRegex("+", 0, 0);
        }


        private void OnRegExp12Clicked(object sender, EventArgs e)
        {
            InsertFindWhatRegex("?", 0, 0);   
        }
        

        /// <summary>
        /// "{n}" is three characters; going back two from its end and selecting one highlights the
        /// "n".
        /// </summary>
        private void OnRegExp13Clicked(object sender, EventArgs e)
        {
            InsertFindWhatRegex("{n}", 2, 1);
        }

        
        /// <summary>
        /// "{n,m}" is five characters; going back four and selecting three highlights "n,m".
        /// </summary>
        private void OnRegExp14Clicked(object sender, EventArgs e)
        {
            InsertFindWhatRegex("{n,m}", 4, 3);
        }


        /// <summary>
        /// "{n,}" is four characters; going back three and selecting one highlights the "n".
        /// </summary>
        private void OnRegExp15Clicked(object sender, EventArgs e)
        {
            InsertFindWhatRegex("{n,}", 3, 1);
        }

        
        private void OnRegExp16Clicked(object sender, EventArgs e)
        {
            InsertFindWhatRegex("*?", 0, 0);
        }


        private void OnRegExp17Clicked(object sender, EventArgs e)
        {
            InsertFindWhatRegex("+?", 0, 0);	
        }


        private void OnRegExp18Clicked(object sender, EventArgs e)
        {	
            InsertFindWhatRegex("??", 0, 0);
        }

        
        /// <summary>
        /// "{n,m}?" is six characters; going back five and selecting three highlights "n,m".
        /// </summary>
        private void OnRegExp19Clicked(object sender, EventArgs e)
        {
            InsertFindWhatRegex("{n,m}?", 5, 3);
        }

        
        /// <summary>
        /// "{n,}?" is five characters; going back four and selecting one highlights the "n".
        /// </summary>
        private void OnRegExp1AClicked(object sender, EventArgs e)
        {
            InsertFindWhatRegex("{n,}?", 4, 1);
        }


        /// <summary>
        /// "[aeiou]" is seven characters; going back six and selecting five highlights "aeiou".
        /// </summary>
        private void OnRegExp20Clicked(object sender, EventArgs e)
        {
            InsertFindWhatRegex("[aeiou]", 6, 5);
        }

        
        /// <summary>
        /// "[^aeiou]" is eight characters; going back six skips the "[^" and selecting five
        /// highlights "aeiou".
        /// </summary>
        private void OnRegExp21Clicked(object sender, EventArgs e)
        {
            InsertFindWhatRegex("[^aeiou]", 6, 5);
        }


        private void OnRegExp22Clicked(object sender, EventArgs e)
        {
            InsertFindWhatRegex("|", 0, 0);
        }


        /// <summary>
        /// "(exp)" is five characters; going back four and selecting three highlights "exp".
        /// </summary>
        private void OnRegExp30Clicked(object sender, EventArgs e)
        {
            InsertFindWhatRegex("(exp)", 4, 3);
        }

        
        /// <summary>
        /// "(?&lt;name&gt;exp)" is twelve characters; going back nine lands after "(?&lt;" and
        /// selecting four highlights "name".
        /// </summary>
        private void OnRegExp31Clicked(object sender, EventArgs e)
        {
            InsertFindWhatRegex("(?<name>exp)", 9, 4);
        }

        
        /// <summary>
        /// "(?:exp)" is seven characters; going back four and selecting three highlights "exp", as
        /// in the other lookaround entries below.
        /// </summary>
        private void OnRegExp32Clicked(object sender, EventArgs e)
        {
            InsertFindWhatRegex("(?:exp)", 4, 3);
        }


        private void OnRegExp33Clicked(object sender, EventArgs e)
        {
            InsertFindWhatRegex("(?=exp)", 4, 3);
        }


        private void OnRegExp34Clicked(object sender, EventArgs e)
        {
            // "(?<=exp)" is one character longer, but the count back from the end is still four,
            // so "exp" is highlighted again.
            InsertFindWhatRegex("(?<=exp)", 4, 3);
        }

        
        private void OnRegExp35Clicked(object sender, EventArgs e)
        {
            InsertFindWhatRegex("(?!exp)", 4, 3);
        }


        private void OnRegExp36Clicked(object sender, EventArgs e)
        {
            InsertFindWhatRegex("(?<!exp)", 4, 3);
        }


        private void OnRegExp37Clicked(object sender, EventArgs e)
        {
            // "(?#comment)" is eleven characters; going back eight and selecting seven highlights
            // "comment".
            InsertFindWhatRegex("(?#comment)", 8, 7);
        }


        private void OnRegExp40Clicked(object sender, EventArgs e)
        {
            InsertFindWhatRegex("\\a", 0, 0);
        }


        private void OnRegExp41Clicked(object sender, EventArgs e)
        {
            InsertFindWhatRegex("\\b", 0, 0);
        }


        private void OnRegExp42Clicked(object sender, EventArgs e)
        {
            InsertFindWhatRegex("\\t", 0, 0);
        }


        private void OnRegExp43Clicked(object sender, EventArgs e)
        {
            InsertFindWhatRegex("\\r", 0, 0);
        }


        private void OnRegExp44Clicked(object sender, EventArgs e)
        {
            InsertFindWhatRegex("\\v", 0, 0);
        }


        private void OnRegExp45Clicked(object sender, EventArgs e)
        {
            InsertFindWhatRegex("\\f", 0, 0);
        }


        private void OnRegExp46Clicked(object sender, EventArgs e)
        {
            InsertFindWhatRegex("\\n", 0, 0);
        }


        private void OnRegExp47Clicked(object sender, EventArgs e)
        {
            InsertFindWhatRegex("\\e", 0, 0);
        }


        private void OnRegExp48Clicked(object sender, EventArgs e)
        {
            // The C# literal is four characters, a backslash followed by three n's; going back
            // three and selecting three highlights "nnn".
            InsertFindWhatRegex("\\nnn", 3, 3);
        }


        private void OnRegExp49Clicked(object sender, EventArgs e)
        {
            // "\xnn" is four characters; going back two and selecting two highlights the two hex
            // placeholders.
            InsertFindWhatRegex("\\xnn", 2, 2);
        }


        private void OnRegExp4AClicked(object sender, EventArgs e)
        {
            InsertFindWhatRegex("\\unnnn", 4, 4);
        }

        
        private void OnRegExp4BClicked(object sender, EventArgs e)
        {
            // "\p{name}" is eight characters; going back five and selecting four highlights
            // "name".
            InsertFindWhatRegex("\\p{name}", 5, 4);
        }


        /// <summary>
        /// Runs on every tick of the timer, which the designer enables with the default interval,
        /// and records the caret of whichever text field has focus so the regex inserts know where
        /// to go after focus moves to a helper button.
        /// </summary>
        private void OnTimerTick(object sender, System.EventArgs e)
        {
            // Only a focused field is sampled, so the saved values keep the last caret the user
            // left in the field rather than whatever the field reports once focus is gone.
            if (_findWhatComboBox.ContainsFocus)
            {
                _nFindWhatSelectionStart = _findWhatComboBox.SelectionStart;
                _nFindWhatSelectionLength = _findWhatComboBox.SelectionLength;
            }

            if (_replaceWithComboBox.ContainsFocus)
            {
                _nReplaceWithSelectionStart = _replaceWithComboBox.SelectionStart;
                _nReplaceWithSelectionLength = _replaceWithComboBox.SelectionLength;
            }
        }


        /// <summary>
        /// Opens the scope dialog already set to the stored filter; Cancel changes nothing.
        /// </summary>
        private void OnSearchButtonClick(object sender, System.EventArgs e)
        {
            using (SearchDialog searchDialog = new SearchDialog())
            {
                searchDialog.Filter = OptionsHelper.SelectedSearchFilter;

                if (searchDialog.ShowDialog(this) == DialogResult.OK) 
                {
                    // The new filter is stored before it is selected, and selecting it raises
                    // SelectedIndexChanged, which stores the same filter again.
                    OptionsHelper.SelectedSearchFilter = searchDialog.Filter;
                    SearchFilterItem searchFilterItem = new SearchFilterItem(searchDialog.Filter);
                    // A filter that does not match any listed item is added, and the sorted list
                    // returns the index where it went.
                    int i = _searchComboBox.Items.IndexOf(searchFilterItem);

                    if (i < 0)
                        i = _searchComboBox.Items.Add(searchFilterItem);

                    _searchComboBox.SelectedIndex = i;
                }
            }
        }


        /// <summary>
        /// Saves each new scope choice right away, so the choice holds even if no search is run.
        /// </summary>
        private void OnSearchComboBoxSelectedIndexChanged(object sender, System.EventArgs e)
        {
            SearchFilterItem searchFilterItem = _searchComboBox.SelectedItem as SearchFilterItem;
            Debug.Assert(searchFilterItem != null);
            OptionsHelper.SelectedSearchFilter = searchFilterItem.Filter;
        }


        /// <summary>
        /// This and the check-box handlers below write straight to OptionsHelper, so the options
        /// persist without any search being run.
        /// </summary>
        private void OnMatchCaseCheckBoxCheckedChanged(object sender, System.EventArgs e)
        {
            OptionsHelper.MatchCase = _matchCaseCheckBox.Checked;
        }


        private void OnMatchWholeWordCheckBoxCheckedChanged(object sender, System.EventArgs e)
        {
            OptionsHelper.MatchWholeWord = _matchWholeWordCheckBox.Checked;   
        }


        private void OnSearchUpCheckBoxCheckedChanged(object sender, System.EventArgs e)
        {
            OptionsHelper.SearchUp = _searchUpCheckBox.Checked;   
        }


        /// <summary>
        /// Adds the text to the find history when the field passes validation; empty text is never
        /// stored.
        /// </summary>
        private void OnFindWhatComboBoxValidated(object sender, System.EventArgs e)
        {
            if (_findWhatComboBox.Text.Length > 0)
                OptionsHelper.AddToFindWhatPickList(_findWhatComboBox.Text);
        }


        /// <summary>
        /// Rebuilds the drop-down from the stored history each time it opens, so entries added by
        /// validation appear without a reload.
        /// </summary>
        private void OnFindWhatComboBoxDropDown(object sender, System.EventArgs e)
        {
            _findWhatComboBox.Items.Clear();

            string[] options = OptionsHelper.FindWhatPickList;
            Debug.Assert(options != null);
            
            foreach (string option in options)
                _findWhatComboBox.Items.Add(option);
        }


        /// <summary>
        /// Same history rule as the find field, using the replace history.
        /// </summary>
        private void OnReplaceWithComboBoxValidated(object sender, System.EventArgs e)
        {
            if (_replaceWithComboBox.Text.Length > 0)
                OptionsHelper.AddToReplaceWithPickList(_replaceWithComboBox.Text);
        }


        /// <summary>
        /// Refills the replace drop-down from the stored history every time it opens.
        /// </summary>
        private void OnReplaceWithComboBoxDropDown(object sender, System.EventArgs e)
        {
            _replaceWithComboBox.Items.Clear();
            
            string[] options = OptionsHelper.ReplaceWithPickList;
            Debug.Assert(options != null);

            foreach (string option in options)
                _replaceWithComboBox.Items.Add(option);
        }


        /// <summary>
        /// Stores the option straight away; UpdateFindReplace reads the check box again before each
        /// action.
        /// </summary>
        private void OnKeepOpenCheckBoxCheckedChanged(object sender, System.EventArgs e)
        {
            OptionsHelper.KeepModifiedObjectsOpen = _keepOpenCheckBox.Checked; 
        }


        /// <summary>
        /// Builds the group-reference menu anew on each click and opens it below the replace helper
        /// button; it only appears while regular expressions are on, since the button is disabled
        /// otherwise.
        /// </summary>
        private void OnReplaceWithButtonClick(object sender, System.EventArgs e)
        {
            ContextMenu ctxMenu = new ContextMenu();

            ctxMenu.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_Repl0"), new EventHandler(OnRegExpRepl0Clicked));
            ctxMenu.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_Repl1"), new EventHandler(OnRegExpRepl1Clicked));
            ctxMenu.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_Repl2"), new EventHandler(OnRegExpRepl2Clicked));
            ctxMenu.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_Repl3"), new EventHandler(OnRegExpRepl3Clicked));
            ctxMenu.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_Repl4"), new EventHandler(OnRegExpRepl4Clicked));
            ctxMenu.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_Repl5"), new EventHandler(OnRegExpRepl5Clicked));
            ctxMenu.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_Repl6"), new EventHandler(OnRegExpRepl6Clicked));
            ctxMenu.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_Repl7"), new EventHandler(OnRegExpRepl7Clicked));
            ctxMenu.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_Repl8"), new EventHandler(OnRegExpRepl8Clicked));
            ctxMenu.MenuItems.Add(Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_Repl9"), new EventHandler(OnRegExpRepl9Clicked));

            ctxMenu.Show(this, new Point(_replaceWithButton.Left, _replaceWithButton.Bottom));
        }


        /// <summary>
        /// Inserts "$0" at the saved caret of the replace field; the following handlers insert "$1"
        /// to "$9" the same way.
        /// </summary>
        private void OnRegExpRepl0Clicked(object sender, EventArgs e)
        {
            InsertReplaceWithRegex("$0");
        }


        private void OnRegExpRepl1Clicked(object sender, EventArgs e)
        {
            InsertReplaceWithRegex("$1");   
        }


        private void OnRegExpRepl2Clicked(object sender, EventArgs e)
        {
            InsertReplaceWithRegex("$2");   
        }


        private void OnRegExpRepl3Clicked(object sender, EventArgs e)
        {
            InsertReplaceWithRegex("$3");   
        }


        private void OnRegExpRepl4Clicked(object sender, EventArgs e)
        {
            InsertReplaceWithRegex("$4");   
        }


        private void OnRegExpRepl5Clicked(object sender, EventArgs e)
        {
            InsertReplaceWithRegex("$5");   
        }


        private void OnRegExpRepl6Clicked(object sender, EventArgs e)
        {
            InsertReplaceWithRegex("$6");        
        }


        private void OnRegExpRepl7Clicked(object sender, EventArgs e)
        {
            InsertReplaceWithRegex("$7");          
        }


        private void OnRegExpRepl8Clicked(object sender, EventArgs e)
        {
            InsertReplaceWithRegex("$8");         
        }


        private void OnRegExpRepl9Clicked(object sender, EventArgs e)
        {
            InsertReplaceWithRegex("$9");           
        }


        /// <summary>
        /// Whether a primary project exists is one input to the button state, so a switch re-runs
        /// that check.
        /// </summary>
        private void OnPrimaryProjectSwitched(Core.IProject oldProject, Core.IProject newProject)
        {
            UpdateControlStates();
        }


        /// <summary>
        /// The wait cursor is set inside try so the finally block restores it even if FindAll
        /// throws.
        /// </summary>
        private void OnFindAllButtonClick(object sender, System.EventArgs e)
        {
            UpdateFindReplace();
            
            try
            {
                Cursor = Cursors.WaitCursor;
                FindReplace.Singleton.FindAll();
            }
            catch(Exception ex)
            {
                // Only the exception message is shown; the panel stays open and usable.
                Core.SystemInstances.Engine.MessageService.Error(ex.Message);
            }
            finally
            {
                Cursor = Cursors.Default;
                // Focus comes back to this panel after the search, whether it succeeded or failed.
                Focus();
            }
        }


        /// <summary>
        /// Used both by the button and by Enter in any of the three combo boxes, after the panel
        /// state has been copied into the engine.
        /// </summary>
        private void OnFindNextButtonClick(object sender, System.EventArgs e)
        {
            UpdateFindReplace();
            
            try
            {
                Cursor = Cursors.WaitCursor;
                FindReplace.Singleton.FindNext();
            }
            catch(Exception ex)
            {
                Core.SystemInstances.Engine.MessageService.Error(ex.Message);
            }
            finally
            {
                Cursor = Cursors.Default;
                Focus();
            }
        }


        /// <summary>
        /// Copies the panel state first, because the check below reads the scope from
        /// FindReplace.Singleton rather than from the combo box.
        /// </summary>
        private void OnReplaceAllButtonClick(object sender, System.EventArgs e)
        {
            UpdateFindReplace();

            // Replace all is possibly very time consuming. We create a possibility to cancel it from outside.
            if (FindReplace.Singleton.Filter is EntireProjectSearchFilter
                && Core.SystemInstances.Engine is Core.IEngine3
                && ((Core.IEngine3)Core.SystemInstances.Engine).OEMCustomization.HasValue("FindReplace", "CancelFindReplaceAll")
                && ((Core.IEngine3)Core.SystemInstances.Engine).OEMCustomization.GetBoolValue("FindReplace", "CancelFindReplaceAll"))
                return;

            // Reached only when the scope is not the entire project, when the engine does not
            // implement IEngine3, or when the FindReplace / CancelFindReplaceAll customization is
            // missing or false.
            try
            {
                Cursor = Cursors.WaitCursor;
                FindReplace.Singleton.ReplaceAll();
            }
            catch(Exception ex)
            {
                Core.SystemInstances.Engine.MessageService.Error(ex.Message);
            }
            finally
            {
                Cursor = Cursors.Default;
                Focus();
            }
        }


        /// <summary>
        /// Same wait-cursor, error-message and refocus pattern as the other action handlers, around
        /// a single Replace.
        /// </summary>
        private void OnReplaceButtonClick(object sender, System.EventArgs e)
        {
            UpdateFindReplace();
            
            try
            {
                Cursor = Cursors.WaitCursor;
                FindReplace.Singleton.Replace();
            }
            catch(Exception ex)
            {
                Core.SystemInstances.Engine.MessageService.Error(ex.Message);
            }
            finally
            {
                Cursor = Cursors.Default;
                Focus();
            }
        }


        /// <summary>
        /// Enter runs a Find Next; every other key is left for the combo box to handle.
        /// </summary>
        private void HandleEnter(System.Windows.Forms.KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)Keys.Enter)
                OnFindNextButtonClick(this, EventArgs.Empty);     
        }


        private void OnFindWhatComboBoxKeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            HandleEnter(e);
        }


        private void OnReplaceWithComboBoxKeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            HandleEnter(e);
        }


        private void OnSearchComboBoxKeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            HandleEnter(e);
        }

        
        /// <summary>
        /// The view set by Initialize and closed by the Close button.
        /// </summary>
        private IView _view;
        /// <summary>
        /// The caret start and length last seen in the find field while it had focus, written by
        /// OnTimerTick and by InsertFindWhatRegex.
        /// </summary>
        private int _nFindWhatSelectionStart;
        private int _nFindWhatSelectionLength;
        /// <summary>
        /// The same saved caret values for the replace field, used by InsertReplaceWithRegex.
        /// </summary>
        private int _nReplaceWithSelectionStart;
        private int _nReplaceWithSelectionLength;

        private System.Windows.Forms.Label _findWhatLabel;
        private System.Windows.Forms.Label _replaceWithLabel;
        private System.Windows.Forms.CheckBox _matchCaseCheckBox;
        private System.Windows.Forms.CheckBox _matchWholeWordCheckBox;
        private System.Windows.Forms.CheckBox _searchUpCheckBox;
        private System.Windows.Forms.CheckBox _useRegularExpressionsCheckBox;
        private System.Windows.Forms.Label _searchLabel;
        private System.Windows.Forms.ComboBox _findWhatComboBox;
        private System.Windows.Forms.ComboBox _replaceWithComboBox;
        /// <summary>
        /// A drop-down list of SearchFilterItem wrappers, kept sorted, where one entry is always
        /// selected after UpdateSettings.
        /// </summary>
        private System.Windows.Forms.ComboBox _searchComboBox;
        private System.Windows.Forms.Button _findWhatButton;
        private System.Windows.Forms.Button _replaceWithButton;
        private System.Windows.Forms.Button _searchButton;
        private System.Windows.Forms.CheckBox _keepOpenCheckBox;
        private System.Windows.Forms.Button _findNextButton;
        private System.Windows.Forms.Button _findAllButton;
        private System.Windows.Forms.Button _replaceButton;
        private System.Windows.Forms.Button _replaceAllButton;
        private System.Windows.Forms.Button _closeButton;

        /// <summary>
        /// Polls the caret positions for the regex helper menus; it is owned by components and is
        /// disposed with them.
        /// </summary>
        private System.Windows.Forms.Timer _timer;
		/// <summary>
		/// The designer container that owns the timer and is disposed in Dispose.
		/// </summary>
		private System.ComponentModel.IContainer components;
	}
}
