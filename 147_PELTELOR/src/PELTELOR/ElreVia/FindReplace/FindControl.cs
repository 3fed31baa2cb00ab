/*
 * Hosts a find panel: it loads search options from OptionsHelper into its combo boxes and check
 * boxes, writes each option back to OptionsHelper as soon as the user changes it, and on Find Next
 * or Find All copies the current control values into FindReplace.Singleton before calling it.
 * Initialize must supply the view that the close button closes. OnLoad fills the controls and
 * subscribes to primary project switches, and Dispose removes that subscription. A timer keeps
 * recording the caret of the find text while it has focus, so regex snippets picked from a popup
 * menu, which takes focus away, are inserted where the caret was.
 */
namespace PELTELOR.ElreVia.FindReplace
{
	using System;
	using System.Diagnostics;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Text.RegularExpressions;
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Objects;
	using PELTELOR.ElreVia.Core.Views;
	using PELTELOR.ElreVia.OnlineUI;
	using PELTELOR.ElreVia.Core.OnlineHelp;

	[AssociatedOnlineHelpTopicAttribute(	@"core.FindReplace.FindReplace.chm::/find_command.htm")]
	public class FindControl : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// InitializeComponent creates every child control and wires its events, so no field below
		/// is usable before it runs.
		/// </summary>
		public FindControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// _view stays null until this runs, and OnCloseButtonClick passes _view to CloseView as it
		/// is, so hosts call this right after construction.
		/// </summary>
		public void Initialize(IView view)
		{
			if (view == null)
			{
				throw new ArgumentNullException("view");
			}
			_view = view;
		}

		public void UpdateSettings(string findWhat)
		{
			// Save search filter scopes in combo box for fust use.
			_searchComboBox.Items.Clear();
			// This item is kept in a variable because the Selection Only fallback below looks it
			// up by reference.
			SearchFilterItem entireProjectItem = new SearchFilterItem(new EntireProjectSearchFilter());
			_searchComboBox.Items.Add(entireProjectItem);
			_searchComboBox.Items.Add(new SearchFilterItem(new AllOpenEditorsSearchFilter()));
			_searchComboBox.Items.Add(new SearchFilterItem(new ActiveEditorSearchFilter()));
			// User-defined filters follow the three built-in scopes; the combo box is sorted, so
			// the order of adding does not decide the order shown.
			string[] userDefinedSearchFilterNames = OptionsHelper.UserDefinedSearchFilterNames;
			Debug.Assert(userDefinedSearchFilterNames != null);
			foreach (string name in userDefinedSearchFilterNames)
			{
				ISearchFilter searchFilter = OptionsHelper.GetUserDefinedSearchFilter(name);
				Debug.Assert(searchFilter != null);
				_searchComboBox.Items.Add(new SearchFilterItem(searchFilter));
			}
			// IndexOf finds the saved filter only if SearchFilterItem equality treats a new
			// wrapper around an equal filter as the same item; if it does not, the saved filter is
			// appended as an extra entry.
			SearchFilterItem searchFilterItem = new SearchFilterItem(OptionsHelper.SelectedSearchFilter);
			int index = _searchComboBox.Items.IndexOf(searchFilterItem);
			// A negative index means the saved filter is not in the rebuilt list, for example a
			// user-defined filter that no longer has a name in the options.
			if (index < 0)
			{
				if (searchFilterItem.Filter is SelectionOnlySearchFilter)
				{
					// If the Selection Only search filter is saved as the selected search filter,
					// overwrite it to Entire Project search filter.
					index = _searchComboBox.Items.IndexOf(entireProjectItem);
				}
				else
				{
					// On a sorted ComboBox, Add returns the position where the item landed, so
					// this index can be used directly as SelectedIndex.
					index = _searchComboBox.Items.Add(searchFilterItem);
				}
			}
			// Setting SelectedIndex raises SelectedIndexChanged, which writes the shown filter
			// back to OptionsHelper. A saved Selection Only filter is therefore replaced by the
			// Entire Project item.
			_searchComboBox.SelectedIndex = index;
			// Setting Checked raises CheckedChanged only when the value changes, and the handlers
			// then write the same value back to OptionsHelper.
			_matchCaseCheckBox.Checked = OptionsHelper.MatchCase;
			_matchWholeWordCheckBox.Checked = OptionsHelper.MatchWholeWord;
			_searchUpCheckBox.Checked = OptionsHelper.SearchUp;
			// A change here also runs UpdateControlStates, which enables the regex helper button
			// and disables Search Up.
			_useRegularExpressionsCheckBox.Checked = OptionsHelper.UseRegularExpressions;
			string[] findWhatPickList = OptionsHelper.FindWhatPickList;
			string[] replaceWithPickList = OptionsHelper.ReplaceWithPickList;

			Debug.Assert(findWhatPickList != null);
			Debug.Assert(replaceWithPickList != null);

			// The most recent pick-list entry seeds the find text. If the list is empty, the text
			// is left as it was.
			if (findWhatPickList.Length > 0)
			{
				_findWhatComboBox.Text = findWhatPickList[0];
			}
			// An explicit search string overrides the pick-list entry. OnLoad passes null, so at
			// load time the pick-list text stays. Setting Text raises TextChanged, which refreshes
			// the button states.
			if (findWhat != null)
			{
				_findWhatComboBox.Text = findWhat;
			}
		}

		/// <summary>
		/// Returns the raw combo text, which can be empty; it is not trimmed or added to the pick
		/// list here.
		/// </summary>
		public string FindWhat
		{
			get
			{
				return _findWhatComboBox.Text;
			}
		}

		/// <summary>
		/// The engine's project collection holds a delegate to this control. Removing it stops
		/// OnPrimaryProjectSwitched from running against disposed controls. A new delegate instance
		/// removes the old one because delegates compare by target and method.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				SystemInstances.Engine.Projects.PrimaryProjectSwitched -= new PrimaryProjectSwitchedEventHandler(OnPrimaryProjectSwitched);
			}
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}


		/// <summary>
		/// Settings are filled only once the control loads and its handle exists. The subscription
		/// made here is undone in Dispose.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);
			UpdateSettings(null);
			SystemInstances.Engine.Projects.PrimaryProjectSwitched +=new PrimaryProjectSwitchedEventHandler(OnPrimaryProjectSwitched);
		}

		/// <summary>
		/// Both find buttons need non-empty text and an open primary project. For example, text
		/// "foo" with no project leaves both disabled. In regex mode Search Up is disabled, but its
		/// Checked value is kept and still copied into FindReplace.
		/// </summary>
		private void UpdateControlStates()
		{
			IProject primaryProject = SystemInstances.Engine.Projects.PrimaryProject;
			bool hasFindWhat = (_findWhatComboBox.Text.Length > 0);
			bool useRegularExpressions = _useRegularExpressionsCheckBox.Checked;
			_findNextButton.Enabled = hasFindWhat && (primaryProject != null);
			_findAllButton.Enabled = hasFindWhat && (primaryProject != null);
			_findWhatButton.Enabled = useRegularExpressions;
			_searchUpCheckBox.Enabled = !useRegularExpressions;
		}

		/// <summary>
		/// The popup menu has taken focus, so the selection saved by the timer is restored first
		/// and replaced with the snippet. The caret then lands after the inserted text. That
		/// position is stored so a second snippet follows the first. Finally the caret moves back
		/// nCursorLeft characters and selects nSelectionLength characters, so a placeholder is
		/// highlighted and ready to be typed over.
		/// </summary>
		private void InsertFindWhatRegex(string stRegex, int nCursorLeft, int nSelectionLength)
		{
			_findWhatComboBox.SelectionStart = _nFindWhatSelectionStart;
			_findWhatComboBox.SelectionLength = _nFindWhatSelectionLength;
			_findWhatComboBox.SelectedText = stRegex;
			_nFindWhatSelectionStart = _findWhatComboBox.SelectionStart;
			_nFindWhatSelectionLength = _findWhatComboBox.SelectionLength;
			_findWhatComboBox.Focus();
			_findWhatComboBox.SelectionStart = _nFindWhatSelectionStart - nCursorLeft;
			_findWhatComboBox.SelectionLength = nSelectionLength;
		}

		/// <summary>
		/// Every option is copied on each call, so FindReplace always runs with exactly what the
		/// panel shows. ReplaceWith is cleared because this panel has no replace text.
		/// </summary>
		private void UpdateFindReplace()
		{
			FindReplace.Singleton.FindWhat = _findWhatComboBox.Text;
			FindReplace.Singleton.ReplaceWith = String.Empty;
			FindReplace.Singleton.MatchCase = _matchCaseCheckBox.Checked;
			FindReplace.Singleton.MatchWholeWord = _matchWholeWordCheckBox.Checked;
			FindReplace.Singleton.SearchUp = _searchUpCheckBox.Checked;
			FindReplace.Singleton.UseRegularExpressions = _useRegularExpressionsCheckBox.Checked;
			FindReplace.Singleton.Filter = (_searchComboBox.SelectedItem as SearchFilterItem).Filter;
		}

		/// <summary>
		/// The search combo box is sorted here, which UpdateSettings and OnSearchButtonClick rely
		/// on when they use the index returned by Add. The timer starts enabled at the default
		/// WinForms interval.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FindControl));
			this._closeButton = new System.Windows.Forms.Button();
			this._replaceButton = new System.Windows.Forms.Button();
			this._findNextButton = new System.Windows.Forms.Button();
			this._searchButton = new System.Windows.Forms.Button();
			this._findWhatButton = new System.Windows.Forms.Button();
			this._timer = new System.Windows.Forms.Timer(this.components);
			this._searchComboBox = new System.Windows.Forms.ComboBox();
			this._findWhatComboBox = new System.Windows.Forms.ComboBox();
			this._searchLabel = new System.Windows.Forms.Label();
			this._useRegularExpressionsCheckBox = new System.Windows.Forms.CheckBox();
			this._searchUpCheckBox = new System.Windows.Forms.CheckBox();
			this._matchWholeWordCheckBox = new System.Windows.Forms.CheckBox();
			this._matchCaseCheckBox = new System.Windows.Forms.CheckBox();
			this._findWhatLabel = new System.Windows.Forms.Label();
			this._findAllButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// _closeButton
			// 
			resources.ApplyResources(this._closeButton, "_closeButton");
			this._closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._closeButton.Name = "_closeButton";
			this._closeButton.Click += new System.EventHandler(this.OnCloseButtonClick);
			// 
			// _replaceButton
			// 
			resources.ApplyResources(this._replaceButton, "_replaceButton");
			this._replaceButton.Name = "_replaceButton";
			this._replaceButton.Click += new System.EventHandler(this.OnReplaceButtonClick);
			// 
			// _findNextButton
			// 
			resources.ApplyResources(this._findNextButton, "_findNextButton");
			this._findNextButton.Name = "_findNextButton";
			this._findNextButton.Click += new System.EventHandler(this.OnFindNextButtonClick);
			// 
			// _searchButton
			// 
			resources.ApplyResources(this._searchButton, "_searchButton");
			this._searchButton.Name = "_searchButton";
			this._searchButton.Click += new System.EventHandler(this.OnSearchButtonClick);
			// 
			// _findWhatButton
			// 
			resources.ApplyResources(this._findWhatButton, "_findWhatButton");
			this._findWhatButton.Name = "_findWhatButton";
			this._findWhatButton.Click += new System.EventHandler(this.OnFindWhatButtonClick);
			// 
			// _timer
			// 
			this._timer.Enabled = true;
			this._timer.Tick += new System.EventHandler(this.OnTimerTick);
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
			// _findWhatComboBox
			// 
			resources.ApplyResources(this._findWhatComboBox, "_findWhatComboBox");
			this._findWhatComboBox.Name = "_findWhatComboBox";
			this._findWhatComboBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnFindWhatComboBoxKeyPress);
			this._findWhatComboBox.Validated += new System.EventHandler(this.OnFindWhatComboBoxValidated);
			this._findWhatComboBox.DropDown += new System.EventHandler(this.OnFindWhatComboBoxDropDown);
			this._findWhatComboBox.TextChanged += new System.EventHandler(this.OnFindWhatComboBoxTextChanged);
			// 
			// _searchLabel
			// 
			resources.ApplyResources(this._searchLabel, "_searchLabel");
			this._searchLabel.Name = "_searchLabel";
			// 
			// _useRegularExpressionsCheckBox
			// 
			resources.ApplyResources(this._useRegularExpressionsCheckBox, "_useRegularExpressionsCheckBox");
			this._useRegularExpressionsCheckBox.Name = "_useRegularExpressionsCheckBox";
			this._useRegularExpressionsCheckBox.CheckedChanged += new System.EventHandler(this.OnUseRegularExpressionsCheckBoxCheckedChanged);
			// 
			// _searchUpCheckBox
			// 
			resources.ApplyResources(this._searchUpCheckBox, "_searchUpCheckBox");
			this._searchUpCheckBox.Name = "_searchUpCheckBox";
			this._searchUpCheckBox.CheckedChanged += new System.EventHandler(this.OnSearchUpCheckBoxCheckedChanged);
			// 
			// _matchWholeWordCheckBox
			// 
			resources.ApplyResources(this._matchWholeWordCheckBox, "_matchWholeWordCheckBox");
			this._matchWholeWordCheckBox.Name = "_matchWholeWordCheckBox";
			this._matchWholeWordCheckBox.CheckedChanged += new System.EventHandler(this.OnMatchWholeWordCheckBoxCheckedChanged);
			// 
			// _matchCaseCheckBox
			// 
			resources.ApplyResources(this._matchCaseCheckBox, "_matchCaseCheckBox");
			this._matchCaseCheckBox.Name = "_matchCaseCheckBox";
			this._matchCaseCheckBox.CheckedChanged += new System.EventHandler(this.OnMatchCaseCheckBoxCheckedChanged);
			// 
			// _findWhatLabel
			// 
			resources.ApplyResources(this._findWhatLabel, "_findWhatLabel");
			this._findWhatLabel.Name = "_findWhatLabel";
			// 
			// _findAllButton
			// 
			resources.ApplyResources(this._findAllButton, "_findAllButton");
			this._findAllButton.Name = "_findAllButton";
			this._findAllButton.Click += new System.EventHandler(this.OnFindAllButtonClick);
			// 
			// FindControl
			// 
			this.Controls.Add(this._findAllButton);
			this.Controls.Add(this._replaceButton);
			this.Controls.Add(this._findNextButton);
			this.Controls.Add(this._searchButton);
			this.Controls.Add(this._findWhatButton);
			this.Controls.Add(this._searchComboBox);
			this.Controls.Add(this._findWhatComboBox);
			this.Controls.Add(this._searchLabel);
			this.Controls.Add(this._useRegularExpressionsCheckBox);
			this.Controls.Add(this._searchUpCheckBox);
			this.Controls.Add(this._matchWholeWordCheckBox);
			this.Controls.Add(this._matchCaseCheckBox);
			this.Controls.Add(this._findWhatLabel);
			this.Controls.Add(this._closeButton);
			resources.ApplyResources(this, "$this");
			this.Name = "FindControl";
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Closes the view passed to Initialize rather than this control.
		/// </summary>
		private void OnCloseButtonClick(object sender, EventArgs e)
		{
			Debug.Assert(SystemInstances.Engine.Frame != null);
			SystemInstances.Engine.Frame.CloseView(_view);
		}

		private void OnFindWhatComboBoxTextChanged(object sender, EventArgs e)
		{
			UpdateControlStates();
		}

		/// <summary>
		/// The button states are refreshed and the choice is saved at once, like the other check
		/// boxes.
		/// </summary>
		private void OnUseRegularExpressionsCheckBoxCheckedChanged(object sender, EventArgs e)
		{
			UpdateControlStates();
			OptionsHelper.UseRegularExpressions = _useRegularExpressionsCheckBox.Checked; 
		}

		/// <summary>
		/// A new menu is built on every click, with menu text read from resources. It has five
		/// groups of 11, 11, 3, 8 and 12 items, and each item's handler inserts one fixed pattern.
		/// The menu is shown just below the helper button.
		/// </summary>
		private void OnFindWhatButtonClick(object sender, EventArgs e)
		{
			ContextMenu cm = new ContextMenu();

			MenuItem miGroupMetaChars		= cm.MenuItems.Add(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExpCategory_0"));
			MenuItem miGroupQuantifiers		= cm.MenuItems.Add(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExpCategory_1"));
			MenuItem miGroupAlternationClass = cm.MenuItems.Add(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExpCategory_2"));
			MenuItem miGroupGrouping		= cm.MenuItems.Add(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExpCategory_3"));
			MenuItem miGroupSpecialChars	= cm.MenuItems.Add(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExpCategory_4"));

			// insert Meta Characters
			miGroupMetaChars.MenuItems.Add(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_00"), new System.EventHandler(this.OnRegExp00Clicked));
			miGroupMetaChars.MenuItems.Add(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_01"), new System.EventHandler(this.OnRegExp01Clicked));
			miGroupMetaChars.MenuItems.Add(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_02"), new System.EventHandler(this.OnRegExp02Clicked));
			miGroupMetaChars.MenuItems.Add(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_03"), new System.EventHandler(this.OnRegExp03Clicked));
			miGroupMetaChars.MenuItems.Add(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_04"), new System.EventHandler(this.OnRegExp04Clicked));
			miGroupMetaChars.MenuItems.Add(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_05"), new System.EventHandler(this.OnRegExp05Clicked));
			miGroupMetaChars.MenuItems.Add(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_06"), new System.EventHandler(this.OnRegExp06Clicked));
			miGroupMetaChars.MenuItems.Add(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_07"), new System.EventHandler(this.OnRegExp07Clicked));
			miGroupMetaChars.MenuItems.Add(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_08"), new System.EventHandler(this.OnRegExp08Clicked));
			miGroupMetaChars.MenuItems.Add(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_09"), new System.EventHandler(this.OnRegExp09Clicked));
			miGroupMetaChars.MenuItems.Add(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_0A"), new System.EventHandler(this.OnRegExp0AClicked));

			// insert Quantifiers
			miGroupQuantifiers.MenuItems.Add(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_10"), new System.EventHandler(this.OnRegExp10Clicked));
			miGroupQuantifiers.MenuItems.Add(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_11"), new System.EventHandler(this.OnRegExp11Clicked));
			miGroupQuantifiers.MenuItems.Add(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_12"), new System.EventHandler(this.OnRegExp12Clicked));
			miGroupQuantifiers.MenuItems.Add(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_13"), new System.EventHandler(this.OnRegExp13Clicked));
			miGroupQuantifiers.MenuItems.Add(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_14"), new System.EventHandler(this.OnRegExp14Clicked));
			miGroupQuantifiers.MenuItems.Add(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_15"), new System.EventHandler(this.OnRegExp15Clicked));
			miGroupQuantifiers.MenuItems.Add(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_16"), new System.EventHandler(this.OnRegExp16Clicked));
			miGroupQuantifiers.MenuItems.Add(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_17"), new System.EventHandler(this.OnRegExp17Clicked));
			miGroupQuantifiers.MenuItems.Add(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_18"), new System.EventHandler(this.OnRegExp18Clicked));
			miGroupQuantifiers.MenuItems.Add(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_19"), new System.EventHandler(this.OnRegExp19Clicked));
			miGroupQuantifiers.MenuItems.Add(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_1A"), new System.EventHandler(this.OnRegExp1AClicked));
			
			// insert Alternation and Character Classes
			miGroupAlternationClass.MenuItems.Add(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_20"), new System.EventHandler(this.OnRegExp20Clicked));
			miGroupAlternationClass.MenuItems.Add(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_21"), new System.EventHandler(this.OnRegExp21Clicked));
			miGroupAlternationClass.MenuItems.Add(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_22"), new System.EventHandler(this.OnRegExp22Clicked));

			// insert Grouping Constructs
			miGroupGrouping.MenuItems.Add(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_30"), new System.EventHandler(this.OnRegExp30Clicked));
			miGroupGrouping.MenuItems.Add(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_31"), new System.EventHandler(this.OnRegExp31Clicked));
			miGroupGrouping.MenuItems.Add(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_32"), new System.EventHandler(this.OnRegExp32Clicked));
			miGroupGrouping.MenuItems.Add(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_33"), new System.EventHandler(this.OnRegExp33Clicked));
			miGroupGrouping.MenuItems.Add(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_34"), new System.EventHandler(this.OnRegExp34Clicked));
			miGroupGrouping.MenuItems.Add(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_35"), new System.EventHandler(this.OnRegExp35Clicked));
			miGroupGrouping.MenuItems.Add(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_36"), new System.EventHandler(this.OnRegExp36Clicked));
			miGroupGrouping.MenuItems.Add(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_37"), new System.EventHandler(this.OnRegExp37Clicked));

			// insert Special Characters
			miGroupSpecialChars.MenuItems.Add(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_40"), new System.EventHandler(this.OnRegExp40Clicked));
			miGroupSpecialChars.MenuItems.Add(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_41"), new System.EventHandler(this.OnRegExp41Clicked));
			miGroupSpecialChars.MenuItems.Add(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_42"), new System.EventHandler(this.OnRegExp42Clicked));
			miGroupSpecialChars.MenuItems.Add(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_43"), new System.EventHandler(this.OnRegExp43Clicked));
			miGroupSpecialChars.MenuItems.Add(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_44"), new System.EventHandler(this.OnRegExp44Clicked));
			miGroupSpecialChars.MenuItems.Add(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_45"), new System.EventHandler(this.OnRegExp45Clicked));
			miGroupSpecialChars.MenuItems.Add(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_46"), new System.EventHandler(this.OnRegExp46Clicked));
			miGroupSpecialChars.MenuItems.Add(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_47"), new System.EventHandler(this.OnRegExp47Clicked));
			miGroupSpecialChars.MenuItems.Add(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_48"), new System.EventHandler(this.OnRegExp48Clicked));
			miGroupSpecialChars.MenuItems.Add(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_49"), new System.EventHandler(this.OnRegExp49Clicked));
			miGroupSpecialChars.MenuItems.Add(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_4A"), new System.EventHandler(this.OnRegExp4AClicked));
			miGroupSpecialChars.MenuItems.Add(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "RegExp_4B"), new System.EventHandler(this.OnRegExp4BClicked));

			cm.Show(this, new Point(_findWhatButton.Left, _findWhatButton.Bottom));
		}

		# region Regex Options actions
		/// <summary>
		/// Handlers that pass 0, 0 leave the caret right after the inserted text with nothing
		/// selected.
		/// </summary>
		private void OnRegExp00Clicked(object sender, EventArgs e)
		{
			// insert "."
			InsertFindWhatRegex(@".", 0, 0);
		}
		private void OnRegExp01Clicked(object sender, EventArgs e)
		{
			// insert "\w"
			InsertFindWhatRegex(@"\w", 0, 0);
		}
		private void OnRegExp02Clicked(object sender, EventArgs e)
		{
			// insert "\s"
			InsertFindWhatRegex(@"\s", 0, 0);
		}
		private void OnRegExp03Clicked(object sender, EventArgs e)
		{
			// insert "\d"
			InsertFindWhatRegex(@"\d", 0, 0);
		}
		private void OnRegExp04Clicked(object sender, EventArgs e)
		{
			// insert "\b"
			InsertFindWhatRegex(@"\b", 0, 0);
		}
		private void OnRegExp05Clicked(object sender, EventArgs e)
		{
			// insert "\W"
			InsertFindWhatRegex(@"\W", 0, 0);
		}
		private void OnRegExp06Clicked(object sender, EventArgs e)
		{
			// insert "\S"
			InsertFindWhatRegex(@"\S", 0, 0);
		}
		private void OnRegExp07Clicked(object sender, EventArgs e)
		{
			// insert "\D"
			InsertFindWhatRegex(@"\D", 0, 0);
		}
		private void OnRegExp08Clicked(object sender, EventArgs e)
		{
			// insert "\B"
			InsertFindWhatRegex(@"\B", 0, 0);
		}
		private void OnRegExp09Clicked(object sender, EventArgs e)
		{
			// insert "^"
			InsertFindWhatRegex(@"^", 0, 0);
		}
		private void OnRegExp0AClicked(object sender, EventArgs e)
		{
			// insert "$"
			InsertFindWhatRegex(@"$", 0, 0);
		}
		private void OnRegExp10Clicked(object sender, EventArgs e)
		{
			// insert "*"
			InsertFindWhatRegex(@"*", 0, 0);
		}
		private void OnRegExp11Clicked(object sender, EventArgs e)
		{
			// insert "+"
			InsertFindWhatRegex(@"+", 0, 0);
		}
		private void OnRegExp12Clicked(object sender, EventArgs e)
		{
			// insert "?"
			InsertFindWhatRegex(@"?", 0, 0);
		}
		/// <summary>
		/// Inserted at position p, the caret ends at p+3. Moving back 2 puts the start at p+1, and
		/// a length of 1 selects "n".
		/// </summary>
		private void OnRegExp13Clicked(object sender, EventArgs e)
		{
			// insert "{n}"
			InsertFindWhatRegex(@"{n}", 2, 1);
		}
		/// <summary>
		/// The caret ends at p+5. Moving back 4 gives p+1, and a length of 3 selects "n,m".
		/// </summary>
		private void OnRegExp14Clicked(object sender, EventArgs e)
		{
			// insert "{n,m}"
			InsertFindWhatRegex(@"{n,m}", 4, 3);
		}
		/// <summary>
		/// The caret ends at p+4. Moving back 3 gives p+1, and a length of 1 selects "n".
		/// </summary>
		private void OnRegExp15Clicked(object sender, EventArgs e)
		{
			// insert "{n,}"
			InsertFindWhatRegex(@"{n,}", 3, 1);
		}
		private void OnRegExp16Clicked(object sender, EventArgs e)
		{
			// insert "*?"
			InsertFindWhatRegex(@"*?", 0, 0);
		}
		private void OnRegExp17Clicked(object sender, EventArgs e)
		{
			// insert "+?"
			InsertFindWhatRegex(@"+?", 0, 0);
		}
		private void OnRegExp18Clicked(object sender, EventArgs e)
		{
			// insert "??"
			InsertFindWhatRegex(@"??", 0, 0);
		}
		/// <summary>
		/// The caret ends at p+6. Moving back 5 gives p+1, and a length of 3 selects "n,m" ahead of
		/// the lazy "?".
		/// </summary>
		private void OnRegExp19Clicked(object sender, EventArgs e)
		{
			// insert "{n,m}?"
			InsertFindWhatRegex(@"{n,m}?", 5, 3);
		}
		/// <summary>
		/// The caret ends at p+5. Moving back 4 gives p+1, and a length of 1 selects "n".
		/// </summary>
		private void OnRegExp1AClicked(object sender, EventArgs e)
		{
			// insert "{n,}?"
			InsertFindWhatRegex(@"{n,}?", 4, 1);
		}
		/// <summary>
		/// The caret ends at p+7. Moving back 6 gives p+1, and a length of 5 selects "aeiou" inside
		/// the brackets.
		/// </summary>
		private void OnRegExp20Clicked(object sender, EventArgs e)
		{
			// insert "[aeiou]"
			InsertFindWhatRegex(@"[aeiou]", 6, 5);	
		}
		/// <summary>
		/// The caret ends at p+8. Moving back 6 gives p+2, which skips "[^", and a length of 5
		/// selects "aeiou".
		/// </summary>
		private void OnRegExp21Clicked(object sender, EventArgs e)
		{
			// insert "[^aeiou]"
			InsertFindWhatRegex(@"[^aeiou]", 6, 5);	
		}
		private void OnRegExp22Clicked(object sender, EventArgs e)
		{
			// insert "|"
			InsertFindWhatRegex(@"|", 0, 0);
		}
		/// <summary>
		/// The caret ends at p+5. Moving back 4 gives p+1, and a length of 3 selects "exp".
		/// </summary>
		private void OnRegExp30Clicked(object sender, EventArgs e)
		{
			// insert "(exp)"
			InsertFindWhatRegex(@"(exp)", 4, 3);
		}
		/// <summary>
		/// The caret ends at p+12. Moving back 9 gives p+3, and a length of 4 selects "name".
		/// </summary>
		private void OnRegExp31Clicked(object sender, EventArgs e)
		{
			// insert "(?<name>exp)"
			InsertFindWhatRegex(@"(?<name>exp)", 9, 4);
		}
		/// <summary>
		/// The caret ends at p+7. Moving back 4 gives p+3, and a length of 3 selects "exp".
		/// </summary>
		private void OnRegExp32Clicked(object sender, EventArgs e)
		{
			// insert "(?:exp)"
			InsertFindWhatRegex(@"(?:exp)", 4, 3);
		}
		private void OnRegExp33Clicked(object sender, EventArgs e)
		{
			// insert "(?=exp)"
			InsertFindWhatRegex(@"(?=exp)", 4, 3);
		}
		/// <summary>
		/// The caret ends at p+8. Moving back 4 gives p+4, and a length of 3 selects "exp".
		/// </summary>
		private void OnRegExp34Clicked(object sender, EventArgs e)
		{
			// insert "(?<=exp)"
			InsertFindWhatRegex(@"(?<=exp)", 4, 3);
		}
		private void OnRegExp35Clicked(object sender, EventArgs e)
		{
			// insert "(?!exp)"
			InsertFindWhatRegex(@"(?!exp)", 4, 3);
		}
		private void OnRegExp36Clicked(object sender, EventArgs e)
		{
			// insert "(?<!exp)"
			InsertFindWhatRegex(@"(?<!exp)", 4, 3);
		}
		/// <summary>
		/// The caret ends at p+11. Moving back 8 gives p+3, and a length of 7 selects "comment".
		/// </summary>
		private void OnRegExp37Clicked(object sender, EventArgs e)
		{
			// insert "(?#comment)"
			InsertFindWhatRegex(@"(?#comment)", 8, 7);
		}
		private void OnRegExp40Clicked(object sender, EventArgs e)
		{
			// insert "\a"
			InsertFindWhatRegex(@"\a", 0, 0);
		}
		private void OnRegExp41Clicked(object sender, EventArgs e)
		{
			// insert "\b"
			InsertFindWhatRegex(@"\b", 0, 0);
		}
		private void OnRegExp42Clicked(object sender, EventArgs e)
		{
			// insert "\t"
			InsertFindWhatRegex(@"\t", 0, 0);
		}
		private void OnRegExp43Clicked(object sender, EventArgs e)
		{
			// insert "\r"
			InsertFindWhatRegex(@"\r", 0, 0);
		}
		private void OnRegExp44Clicked(object sender, EventArgs e)
		{
			// insert "\v"
			InsertFindWhatRegex(@"\v", 0, 0);
		}
		private void OnRegExp45Clicked(object sender, EventArgs e)
		{
			// insert "\f"
			InsertFindWhatRegex(@"\f", 0, 0);
		}
		private void OnRegExp46Clicked(object sender, EventArgs e)
		{
			// insert "\n"
			InsertFindWhatRegex(@"\n", 0, 0);
		}
		private void OnRegExp47Clicked(object sender, EventArgs e)
		{
			// insert "\e"
			InsertFindWhatRegex(@"\e", 0, 0);
		}
		/// <summary>
		/// The caret ends at p+4. Moving back 3 gives p+1, and a length of 3 selects "nnn".
		/// </summary>
		private void OnRegExp48Clicked(object sender, EventArgs e)
		{
			// insert "\nnn"
			InsertFindWhatRegex(@"\nnn", 3, 3);
		}
		/// <summary>
		/// The caret ends at p+4. Moving back 2 gives p+2, and a length of 2 selects "nn".
		/// </summary>
		private void OnRegExp49Clicked(object sender, EventArgs e)
		{
			// insert "\xnn"
			InsertFindWhatRegex(@"\xnn", 2, 2);
		}
		/// <summary>
		/// The caret ends at p+6. Moving back 4 gives p+2, and a length of 4 selects "nnnn".
		/// </summary>
		private void OnRegExp4AClicked(object sender, EventArgs e)
		{
			// insert "\unnnn"
			InsertFindWhatRegex(@"\unnnn", 4, 4);
		}
		/// <summary>
		/// The caret ends at p+8. Moving back 5 gives p+3, and a length of 4 selects "name".
		/// </summary>
		private void OnRegExp4BClicked(object sender, EventArgs e)
		{
			// insert "\p{name}"
			InsertFindWhatRegex(@"\p{name}", 5, 4)	;
		}
		# endregion 

		/// <summary>
		/// The selection is recorded only while focus is inside the find combo box. Once focus
		/// moves to the helper button or its menu, the fields keep the last position the user had
		/// there.
		/// </summary>
		private void OnTimerTick(object sender, EventArgs e)
		{
			if (_findWhatComboBox.ContainsFocus)
			{
				_nFindWhatSelectionStart = _findWhatComboBox.SelectionStart;
				_nFindWhatSelectionLength = _findWhatComboBox.SelectionLength;
			}
		}

		/// <summary>
		/// On OK the chosen filter is saved and then selected in the combo box, being added first
		/// if it is new. Cancel changes nothing. The using block disposes the dialog either way.
		/// </summary>
		private void OnSearchButtonClick(object sender, EventArgs e)
		{
			using (SearchDialog dialog = new SearchDialog())
			{
				dialog.Filter = OptionsHelper.SelectedSearchFilter;
				if (DialogResult.OK == dialog.ShowDialog(this))
				{
					OptionsHelper.SelectedSearchFilter = dialog.Filter;
					SearchFilterItem searchFilterItem = new SearchFilterItem(dialog.Filter);
					int index = _searchComboBox.Items.IndexOf(searchFilterItem);
					if (index < 0)
					{
						index = _searchComboBox.Items.Add(searchFilterItem);
					}
					_searchComboBox.SelectedIndex = index;
				}
			}
		}

		/// <summary>
		/// This runs on every SelectedIndex change, including the ones UpdateSettings and
		/// OnSearchButtonClick make in code, so the stored filter always follows the one shown.
		/// </summary>
		private void OnSearchComboBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			SearchFilterItem item = _searchComboBox.SelectedItem as SearchFilterItem;
			Debug.Assert(item != null);
			OptionsHelper.SelectedSearchFilter = item.Filter;
		}

		private void OnMatchCaseCheckBoxCheckedChanged(object sender, EventArgs e)
		{
			OptionsHelper.MatchCase = _matchCaseCheckBox.Checked;
		}

		private void OnMatchWholeWordCheckBoxCheckedChanged(object sender, EventArgs e)
		{
			OptionsHelper.MatchWholeWord = _matchWholeWordCheckBox.Checked;
		}

		private void OnSearchUpCheckBoxCheckedChanged(object sender, EventArgs e)
		{
			OptionsHelper.SearchUp = _searchUpCheckBox.Checked;
		}

		/// <summary>
		/// Runs when focus leaves the find box after validation. Empty text is never added to the
		/// pick list.
		/// </summary>
		private void OnFindWhatComboBoxValidated(object sender, EventArgs e)
		{
			if (_findWhatComboBox.Text.Length > 0)
			{
				OptionsHelper.AddToFindWhatPickList(_findWhatComboBox.Text);
			}
		}

		/// <summary>
		/// The list is rebuilt from the options each time it opens, so entries added on Validated
		/// show up at the next drop-down.
		/// </summary>
		private void OnFindWhatComboBoxDropDown(object sender, EventArgs e)
		{
			_findWhatComboBox.Items.Clear();
			string[] findWhatPickList = OptionsHelper.FindWhatPickList;
			Debug.Assert(findWhatPickList != null);
			foreach (string findWhat in findWhatPickList)
			{
				_findWhatComboBox.Items.Add(findWhat);
			}
		}

		/// <summary>
		/// A project opening or closing changes whether the find buttons can be enabled.
		/// </summary>
		private void OnPrimaryProjectSwitched(IProject oldProject, IProject newProject)
		{
			UpdateControlStates();
		}

		/// <summary>
		/// Only exceptions thrown by FindNext are shown as an error message. The finally block
		/// restores the cursor and returns focus to the panel whether or not the search succeeded.
		/// </summary>
		private void OnFindNextButtonClick(object sender, EventArgs e)
		{
			UpdateFindReplace();
			try
			{
				Cursor = Cursors.WaitCursor;
				FindReplace.Singleton.FindNext();
			}
			catch (Exception exception)
			{
				SystemInstances.Engine.MessageService.Error(exception.Message);
			}
			finally
			{
				Cursor = Cursors.Default;
				Focus();
			}
		}

		/// <summary>
		/// Runs the replace command with an empty argument list. The panel's current values are not
		/// copied into FindReplace first.
		/// </summary>
		private void OnReplaceButtonClick(object sender, EventArgs e)
		{
			ReplaceCommand command = new ReplaceCommand();
			command.ExecuteBatch(new string[]{});
		}

		/// <summary>
		/// Follows the same steps as Find Next, but calls FindAll on the singleton.
		/// </summary>
		private void OnFindAllButtonClick(object sender, EventArgs e)
		{
			UpdateFindReplace();
			try
			{
				Cursor = Cursors.WaitCursor;
				FindReplace.Singleton.FindAll();
			}
			catch (Exception exception)
			{
				SystemInstances.Engine.MessageService.Error(exception.Message);
			}
			finally
			{
				Cursor = Cursors.Default;
				Focus();
			}
		}
	
		/// <summary>
		/// KeyPress reports Enter as '\r', which starts Find Next. Other keys pass through, and
		/// e.Handled is not set.
		/// </summary>
		private void HandleEnter(KeyPressEventArgs e)
		{
			if (e.KeyChar == '\r')
			{
				OnFindNextButtonClick(this, EventArgs.Empty);
			}
		}

		#region "EventHandlers"
		/// <summary>
		/// The find text and the scope list share the same Enter handling.
		/// </summary>
		private void OnFindWhatComboBoxKeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			HandleEnter(e);
		}

		private void OnSearchComboBoxKeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			HandleEnter(e);
		}
		#endregion
		
		/// <summary>
		/// Set by Initialize and used only by the close button.
		/// </summary>
		Core.Views.IView _view;

		/// <summary>
		/// The last caret position and selection in the find text, written by OnTimerTick and by
		/// InsertFindWhatRegex and read when a regex snippet is inserted.
		/// </summary>
		int _nFindWhatSelectionStart;
		int _nFindWhatSelectionLength;

		private System.Windows.Forms.Button _closeButton;
		private System.Windows.Forms.Button _replaceButton;
		private System.Windows.Forms.Button _findNextButton;
		private System.Windows.Forms.Button _searchButton;
		private System.Windows.Forms.Button _findWhatButton;
		/// <summary>
		/// Drives OnTimerTick, which keeps the two selection fields current.
		/// </summary>
		private System.Windows.Forms.Timer _timer;
		private System.Windows.Forms.ComboBox _searchComboBox;
		private System.Windows.Forms.ComboBox _findWhatComboBox;
		private System.Windows.Forms.Label _searchLabel;
		private System.Windows.Forms.CheckBox _useRegularExpressionsCheckBox;
		private System.Windows.Forms.CheckBox _searchUpCheckBox;
		private System.Windows.Forms.CheckBox _matchWholeWordCheckBox;
		private System.Windows.Forms.CheckBox _matchCaseCheckBox;
		private System.Windows.Forms.Label _findWhatLabel;
		private System.Windows.Forms.Button _findAllButton;
		private System.ComponentModel.IContainer components; // Required designer variable.

	}
}
