/*
 * Lets the user pick a language element, either from a category tree (or an owner-drawn image
 * list) or from a free-text search, and hands its name, with optional call arguments or namespace,
 * to an IInputAssistantTarget. The constructor applies persisted options and measures the layout.
 * Initialize must run before the dialog is shown, because the handlers and OnClosed use the models
 * it creates. Selection handlers then keep the OK button, the two option check boxes and the HTML
 * documentation pane, fed through one temporary file, in step with the current item.
 * InsertIntoTarget builds the insertion text, and OnClosed persists state and tears the views
 * down.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Drawing;
using System.Collections;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.LibManObject;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.InputAssistant
{
	/// <summary>
	/// Main implementation for the input assistant dialog.
	/// </summary>
	[AssociatedOnlineHelpTopic("core.InputAssistant.SmartCoding.chm::/Input_Assistant.htm")]
	public class InputAssistantDialog : System.Windows.Forms.Form
	{

		#region Initialization
		
		/// <summary>
		/// Layout values are read from the designer layout before anything resizes the form. The
		/// check boxes are then loaded from OptionsHelper, and their CheckedChanged handlers write
		/// the same values straight back.
		/// </summary>
		public InputAssistantDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Taken before UpdateShowDocumentation runs, so it is the full designer height used
			// whenever documentation is shown.
			_nLargeHeight = this.Height;
			// The collapsed height ends about 1.8 button heights below the documentation label's
			// top, plus caption and frame borders. For example, label top 400, caption 23,
			// multiplier 1, frame border 4 and button 23 give 400 + 23 + 8 + 41.4 = 472.
			_nSmallHeight = (int)(_documentationLabel.Top + SystemInformation.CaptionHeight + 2 * SystemInformation.BorderMultiplierFactor * SystemInformation.FrameBorderSize.Height + 1.8 * _okButton.Height);
			// The minimum width in both modes is the cancel button's right edge plus the margin
			// between the items view and the form's right edge.
			_nSmallWidth = _cancelButton.Right + this.Width - _itemsView.Right;
			// The tab panel's original top and height are kept so ShowIncompleteIndication always
			// offsets from these values and never from the current ones.
			_nOriginalY = _tabPanel.Top;
			_nOriginalHeight = _tabPanel.Height;
			// _itemModel is still null here, so OnStructuredViewCheckBoxCheckedChanged only stores
			// the option and returns before rebuilding anything.
			_structuredViewCheckBox.Checked = OptionsHelper.StructuredView;
			_showDocumentationCheckBox.Checked = OptionsHelper.ShowDocumentation;
			_argumentsCheckBox.Checked = OptionsHelper.WithArgumentsInImplementation;
			_checkBoxInsertWithNamespace.Checked = OptionsHelper.InsertWithNamespace;
			// Called explicitly because CheckedChanged only fires when the loaded value differs
			// from the designer default.
			UpdateShowDocumentation();

			// The saved size is applied after the Minimum and Maximum sizes are set, so the form
			// clamps it to the current documentation mode.
			if (OptionsHelper.HasDialogSize())
			{
				this.Size = OptionsHelper.DialogSize;
			}

			// GetTempFileName creates an empty .tmp file. Only its unique name is kept, and the
			// .html file itself is first written by UpdateDocumentation.
			_stDocumentationTempFile = Path.GetTempFileName();
			DeleteDocumentationTempFile(); // get rid of the file, because now we need an extension to your name
			_stDocumentationTempFile = Path.ChangeExtension(_stDocumentationTempFile, ".html");

			// Gives the browser a valid empty page from the start.
			UpdateDocumentation(null);

			_incompletePictureBox.Image = Bitmap.FromHicon(SystemIcons.Information.Handle);

			// Register incomplete indication and event handler
			ILanguageModelManager9 lmMan = SystemInstances.LanguageModelMgr as ILanguageModelManager9;
			// If libraries are still queued for loading, the item lists may be incomplete. The
			// banner is shown, and the one-second timer polls until the queue is empty.
			if (lmMan != null && lmMan.PendingLibrariesInLoadQueue > 0)
			{
				ShowIncompleteIndication(true);
				_incompleteTimer.Enabled = true;
			}

			// These two handlers are hooked here and unhooked again in OnClosed.
			_itemsView.ColumnClick += new ColumnClickEventHandler(OnItemsViewColumnClick);
			_itemsView.ColumnRClick += new MouseEventHandler(OnItemsViewColumnRClick);
		}

		/// <summary>
		/// Binds the dialog to a target and to a project handle and object Guid, builds the
		/// category, item and text-search models, and restores the last category, item, text-search
		/// filter and tab.
		/// </summary>
		public void Initialize(IInputAssistantTarget target, int nProjectHandle, Guid objectGuid)
		{
			_target = target;
			if (_target != null && _target is IInputAssistantTarget3)
			{
				IInputAssistantTarget3 target3 = _target as IInputAssistantTarget3;
				// _target is already assigned here, so the CheckedChanged handler stores this
				// value back under WithArgumentsInDeclaration, not under the implementation
				// option.
				if (target3.IsDeclarationEditor())
				{
					_argumentsCheckBox.Checked = OptionsHelper.WithArgumentsInDeclaration;
				}
			}

			// Initialize models
			_assistantScope = new InputAssistantScope(nProjectHandle, objectGuid);
			// The category and text-search models share one scope, so both see the same project
			// and object context.
			_categoryModel = new InputAssistantCategoryModel(target, _assistantScope);
			_categoryView.Model = _categoryModel;
			_itemModel = new InputAssistantItemModel(nProjectHandle, objectGuid, OptionsHelper.ShowAddressColumn, OptionsHelper.ShowOriginColumn, OptionsHelper.ShowTypeColumn, _itemsView);
			_itemsView.Model = _itemModel;
			// Column widths persisted by SaveColumnWidths in OnCategoryViewSelectionChanged and
			// OnClosed are applied here.
			_itemModel.RestoreColumnWidths();

			// Select last selected category
			string stLastCategory = OptionsHelper.SelectedCategoryName;
			string stLastItem = OptionsHelper.SelectedItem;
			bool bCategorySelected = true;
			// Only top-level category nodes are searched, and the match is by category Name. The
			// first node whose name equals the saved one is selected, focused and scrolled into
			// view.
			if (_categoryView.Model.Sentinel.ChildCount > 0)
			{
				bool bFound = false;

				foreach (TreeTableViewNode node in _categoryView.Nodes)
				{
					InputAssistantCategoryNode modelNode = _categoryView.GetModelNode(node) as InputAssistantCategoryNode;
					if (modelNode != null && modelNode.Category.Name == stLastCategory)
					{
						node.Selected = true;
						node.Focus(0);
						node.EnsureVisible(0);
						bFound = true;
						break;
					}
				}
				
				// When the saved category is absent, for instance on first use with an empty name,
				// the first category is selected instead.
				if (!bFound)
				{
					TreeTableViewNode node = _categoryView.GetViewNode(_categoryView.Model.Sentinel.GetChild(0));
					node.Selected = true;
					node.Focus(0);
				}
			}
			
			// Select last selected item - category tab
			if (_itemModel.Sentinel.ChildCount > 0 && !String.IsNullOrEmpty(stLastItem))
			{
				SelectItem(stLastItem);
			}

			// Initialize text search
			if (bCategorySelected)
			{
				// The text search spans every category of the category model, not just the
				// selected one.
				_textSearchModel = new TextSearchItemModel(_categoryModel.Categories, _assistantScope, _textSearchView);
				_textSearchView.Model = _textSearchModel;
				_textSearchModel.Initialize();

				_comboBoxFilterTextSearch.Items.Clear();
				TextSearchFilterItem selectedItem = null;
				Guid selectedCategory = OptionsHelper.SelectedTextSearchFilter;

				// add dummy item for all categories
				TextSearchFilterItem dummyItem = new TextSearchFilterItem(null);
				_comboBoxFilterTextSearch.Items.Add(dummyItem);
				foreach (IInputAssistantCategory category in _categoryModel.Categories)
				{
					TextSearchFilterItem filterItem = new TextSearchFilterItem(category);
					_comboBoxFilterTextSearch.Items.Add(filterItem);
					// Entries are matched by the Guid that TextSearchFilterItem.CategoryGuid reads
					// from the category's TypeGuidAttribute.
					if (selectedCategory == filterItem.CategoryGuid)
						selectedItem = filterItem;
				}

				// Setting SelectedItem raises SelectedValueChanged.
				// OnComboBoxTextSearchFilterSelectedValueChanged searches only if the Guid differs
				// from the one already stored, so restoring the saved filter does not search.
				if (selectedItem != null)
					_comboBoxFilterTextSearch.SelectedItem = selectedItem;
				else
					_comboBoxFilterTextSearch.SelectedItem = dummyItem;

				_tabControl.SelectedIndex = OptionsHelper.SelectedTab;
				// Called directly because SelectedIndexChanged is not raised when the restored
				// index equals the current one. The OK state and documentation must still be set
				// for the active tab.
				OnSelectedTabIndexChanged(null, null);
			}
			else
				_tabControl.TabPages.RemoveAt(0);
		}

		/// <summary>
		/// Selects an item by qualified name in the tree, expanding its ancestors. If no path is
		/// found it falls back to the first top-level item, and with no items it disables OK. The
		/// image list view is synchronised by item text as well.
		/// </summary>
		private void SelectItem(string stItemToSelect)
		{
			InputAssistantItemNode[] itemNodePath = _itemModel.FindItemNodePath(stItemToSelect);
			if (itemNodePath != null && itemNodePath.Length > 0)
			{
				// The path runs from the top-level node down to the item. For a path of three
				// nodes, indices 0 and 1 are expanded and index 2 is selected.
				for (int i = 0; i < itemNodePath.Length - 1; i++)
				{
					TreeTableViewNode viewNode = _itemsView.GetViewNode(itemNodePath[i]);
					Debug.Assert(viewNode != null);
					viewNode.Expand();
				}

				TreeTableViewNode node = _itemsView.GetViewNode(itemNodePath[itemNodePath.Length - 1]);
				Debug.Assert(node != null);
				node.Selected = true;
				node.Focus(0);
				node.EnsureVisible(0);
			}
			else if (_itemModel.Sentinel.ChildCount > 0)
			{
				TreeTableViewNode node = _itemsView.GetViewNode(_itemModel.Sentinel.GetChild(0));
				Debug.Assert(node != null);
				node.Selected = true;
				node.Focus(0);
				node.EnsureVisible(0);
			}
			else
			{
				_okButton.Enabled = false;
			}

			// When the image list view is the one shown, the item whose text equals the name is
			// selected and all others are deselected, inside one BeginUpdate/EndUpdate pair.
			if (!_itemsView.Visible)
			{
				_itemsViewImages.BeginUpdate();

				ListView.ListViewItemCollection items = _itemsViewImages.Items;
				foreach (ListViewItem item in items)
				{
					if (item.Text.Equals(stItemToSelect))
					{
						if (!item.Selected)
							item.Selected = true;
					}
					else
					{
						if (item.Selected)
							item.Selected = false;
					}
				}

				_itemsViewImages.EndUpdate();
			}
		}

		#endregion

		#region Disposal

		protected override void Dispose(bool disposing) 
		{
			if( disposing ) 
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}
		
		/// <summary>
		/// Teardown order matters: model roots are detached before each view is cleared and
		/// disposed, and every field is nulled afterwards. Handlers that test _itemModel for null
		/// therefore do nothing if they run after this.
		/// </summary>
		protected override void OnClosed(EventArgs e)
		{
			// Removal with a new delegate instance works because delegates compare equal when
			// target and method match.
			_itemsView.ColumnClick -= new ColumnClickEventHandler(OnItemsViewColumnClick);
			_itemsView.ColumnRClick -= new MouseEventHandler(OnItemsViewColumnRClick);

			// Read back by the constructor the next time the dialog opens.
			OptionsHelper.DialogSize = this.Size;

			if (_textSearchModel != null)
				_textSearchModel.SetRootNodes(null);
			if (_textSearchView != null)
			{
		    _textSearchView.Clear();
				_textSearchView.Dispose();
				_textSearchModel = null;
				_textSearchView = null;
			}
			
			// Column widths are stored before the model's roots are released.
			_itemModel.SaveColumnWidths();
			_itemModel.SetRootNodes(null);
			
			// The cache only holds scaled bitmaps created in _itemsViewImages_DrawItem, never the
			// items' own images, so disposing them here is confined to what the dialog made.
			foreach (Image image in _ImageCache.Values)
			{
				image.Dispose();
			}
			_ImageCache.Clear();

			_itemsView.Clear();
			_itemsViewImages.Clear();
			_imageList1.Dispose();
			_imageList2.Dispose();
			_itemsView.Dispose();
			_itemsViewImages.Dispose();

			(_categoryView.Model as InputAssistantCategoryModel).ClearRootNodes();
			_categoryView.Clear();
			_categoryView.Dispose();
			
			_itemModel = null;
			_itemsView = null;
			_itemsViewImages = null;
			_categoryView = null;
			_target = null;
			_incompleteTimer.Dispose();
			_incompleteTimer = null;
			
			base.OnClosed (e);
			// The temp file is removed last, after the form has finished closing.
			DeleteDocumentationTempFile();
		}

		/// <summary>
		/// Any exception from the check or the delete is swallowed, so neither closing nor
		/// construction can fail over the temp file.
		/// </summary>
		private void DeleteDocumentationTempFile()
		{
			try
			{
				if (File.Exists(_stDocumentationTempFile))
				{
					File.Delete(_stDocumentationTempFile);
				}
			} 
			catch 
			{
			}
		}

		/// <summary>
		/// Switches between the expanded layout and the collapsed one and stores the choice.
		/// Expanded allows heights from _nLargeHeight to 1000; collapsed fixes the height at
		/// _nSmallHeight. Width ranges from _nSmallWidth to 1500 in both cases.
		/// </summary>
		private void UpdateShowDocumentation()
		{
			if (_showDocumentationCheckBox.Checked)
			{
				_documentationLabel.Visible = true;
				_documentationView.Visible = true;
				this.Height = _nLargeHeight;

				// Size is a struct, so the copy is changed and then assigned back. Changing
				// this.MinimumSize.Height directly would not compile.
				Size size = this.MinimumSize;
				size.Height = _nLargeHeight;
				size.Width = _nSmallWidth;
				this.MinimumSize = size;
				size = this.MaximumSize;
				size.Height = 1000;
				size.Width = 1500;
				this.MaximumSize = size;

				OptionsHelper.ShowDocumentation = true;
			}
			else
			{
				Size size = this.MinimumSize;
				size.Height = _nSmallHeight;
				size.Width = _nSmallWidth;
				this.MinimumSize = size;
				size = this.MaximumSize;
				size.Height = _nSmallHeight;
				size.Width = 1500;
				this.MaximumSize = size;

				_documentationLabel.Visible = false;
				_documentationView.Visible = false;
				// Height is set after MaximumSize has already been lowered to the collapsed
				// height.
				this.Height = _nSmallHeight;
				OptionsHelper.ShowDocumentation = false;
			}
		}

		/// <summary>
		/// Writes HTML to the temp file and points the browser at it. Null produces a minimal empty
		/// document. Each call overwrites the same file, so only the latest page exists.
		/// </summary>
		private void UpdateDocumentation(string stHtml)
		{
			if (stHtml == null)
			{
				stHtml = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">";
				stHtml += "<HTML>";
				stHtml += "<BODY>";
				stHtml += "</BODY>";
				stHtml += "</HTML>";
			}

			StreamWriter writer = null;
			try
			{
				// append is false, so the previous page is replaced. Encoding.Unicode writes
				// UTF-16 with a byte-order mark, from which the browser detects the encoding.
				writer = new StreamWriter(_stDocumentationTempFile, false, Encoding.Unicode);
				writer.Write(stHtml);
			}
			finally
			{
				// The writer is closed before Navigate, so the browser reads a complete file even
				// if Write throws.
				if (writer != null)
					writer.Close();
			}
			
			_documentationView.Navigate(_stDocumentationTempFile);
		}

		/// <summary>
		/// Shows or hides the loading banner by pushing the tab panel down by the label height plus
		/// 8 and shrinking it by the same amount, so its bottom edge stays put. With a 20-pixel
		/// label the offset is 28; false restores the saved values exactly.
		/// </summary>
		private void ShowIncompleteIndication(bool bShow)
		{
			int offset = bShow ? _incompleteLabel.Height + 8 : 0;
			_incompletePictureBox.Visible = bShow;
			_incompleteLabel.Visible = bShow;
			_tabPanel.Location = new Point(_tabPanel.Left, _nOriginalY + offset);
			_tabPanel.Height = _nOriginalHeight - offset;
		}

		#endregion

		#region Members

		/// <summary>
		/// Full form height, used while documentation is shown.
		/// </summary>
		private int _nLargeHeight;
		/// <summary>
		/// Collapsed form height, used while documentation is hidden.
		/// </summary>
		private int _nSmallHeight;
		/// <summary>
		/// Minimum form width in both layouts.
		/// </summary>
		private int _nSmallWidth;
		private int _nOriginalY;
		private int _nOriginalHeight;
		private IInputAssistantTarget _target;
		private InputAssistantItemModel _itemModel;
		/// <summary>
		/// Maps an item's Name to its IInputAssistantItem6 for the image list view, whose
		/// ListViewItems carry only text.
		/// </summary>
		Hashtable _htImageItems = new Hashtable();
		private string _stDocumentationTempFile;
		/// <summary>
		/// Created by InitializeComponent with a 1000 ms interval. OnClosed disposes it and sets it
		/// to null.
		/// </summary>
		private Timer _incompleteTimer;
		/// <summary>
		/// Scaled-down bitmaps keyed by item. They are filled by _itemsViewImages_DrawItem and
		/// disposed when UpdateItems switches to an image list category and in OnClosed.
		/// </summary>
		Dictionary<IInputAssistantItem6, Image> _ImageCache = new Dictionary<IInputAssistantItem6, Image>();

		#endregion

		#region Designer generated members and methods

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.ImageList _imageList2;
		private System.Windows.Forms.ImageList _imageList1;
		private System.Windows.Forms.ContextMenuStrip _contextMenuStrip1;
		private System.Windows.Forms.ToolStripMenuItem _viewToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem _largeIconsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem _smallIconsToolStripMenuItem;
		private System.Windows.Forms.Panel _documentationViewPanel;
		private System.Windows.Forms.WebBrowser _documentationView;
		private System.Windows.Forms.Label _documentationLabel;
		private System.Windows.Forms.CheckBox _showDocumentationCheckBox;
		private System.Windows.Forms.Panel _tabPanel;
		private System.Windows.Forms.TabControl _tabControl;
		private System.Windows.Forms.TabPage _tabPageTextSearch;
		private System.Windows.Forms.TabPage _tabPageCategories;
		private System.Windows.Forms.CheckBox _checkBoxInsertWithNamespace;
		private System.Windows.Forms.ComboBox _comboBoxFilterCategories;
		private System.Windows.Forms.CheckBox _structuredViewCheckBox;
		private System.Windows.Forms.CheckBox _argumentsCheckBox;
		private PELTELOR.ElreVia.Controls.Controls.TreeTableView _itemsView;
		private PELTELOR.ElreVia.Controls.Controls.TreeTableView _categoryView;
		private InputAssistantCategoryModel _categoryModel;
		private System.Windows.Forms.Button _cancelButton;
		private System.Windows.Forms.Button _okButton;
		private System.Windows.Forms.Label _labelFilterCategories;
		private System.Windows.Forms.ListView _itemsViewImages;
		private System.Windows.Forms.PictureBox _incompletePictureBox;
		private System.Windows.Forms.Label _incompleteLabel;
		private System.Windows.Forms.TextBox _findWhatTextBox;
		private System.Windows.Forms.Label _resultLabelTextSearch;
		private PELTELOR.ElreVia.Controls.Controls.TreeTableView _textSearchView;
		private TextSearchItemModel _textSearchModel;
		private System.Windows.Forms.Label _labelFilterTextSearch;
		private System.Windows.Forms.ComboBox _comboBoxFilterTextSearch;
		private System.Windows.Forms.ErrorProvider _errorProvider;
		private InputAssistantScope _assistantScope;

		/// <summary>
		/// True while UpdateItems refills the category filter combo, so
		/// OnComboBoxCategoryFilterSelectedValueChanged ignores the resulting programmatic
		/// selection changes.
		/// </summary>
		private bool _bInUpdateItems;

		/// <summary>
		/// Entry of the category filter combo. ToString supplies the text the ComboBox displays,
		/// and Filter is the value applied when the entry is picked.
		/// </summary>
		public class CategoryFilterItem
		{
			private Filter _filter;
			private string _stText = String.Empty;

			public CategoryFilterItem(Filter filter, string stText)
			{
				_filter = filter;
				_stText = stText;
			}

			public override string ToString()
			{
				return _stText;
			}

			public Filter Filter
			{
				get { return _filter; }
			}
		}

		/// <summary>
		/// Entry of the text-search filter combo. A null category means "no restriction" and
		/// displays "None".
		/// </summary>
		public class TextSearchFilterItem
		{
			private IInputAssistantCategory _category;

			public TextSearchFilterItem(IInputAssistantCategory category)
			{
				_category = category;
			}

			public override string ToString()
			{
				if (_category == null)
					return "None";
				else
					return _category.Name;
			}

			public IInputAssistantCategory Category
			{
				get { return _category; }
			}

			/// <summary>
			/// This Guid is what gets persisted as SelectedTextSearchFilter. It is Guid.Empty both
			/// for the "None" entry and for a category whose type has no TypeGuidAttribute.
			/// </summary>
			public Guid CategoryGuid
			{
				get 
				{ 
					if (_category == null)
						return Guid.Empty;

					TypeGuidAttribute attribute = TypeGuidAttribute.FromObject(_category);
					if (attribute != null)
						return attribute.Guid;

					return Guid.Empty;
				}
			}
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InputAssistantDialog));
			this._incompleteTimer = new System.Windows.Forms.Timer(this.components);
			this._contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
			this._viewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this._largeIconsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this._smallIconsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this._imageList2 = new System.Windows.Forms.ImageList(this.components);
			this._imageList1 = new System.Windows.Forms.ImageList(this.components);
			this._documentationViewPanel = new System.Windows.Forms.Panel();
			this._documentationView = new System.Windows.Forms.WebBrowser();
			this._documentationLabel = new System.Windows.Forms.Label();
			this._showDocumentationCheckBox = new System.Windows.Forms.CheckBox();
			this._tabPanel = new System.Windows.Forms.Panel();
			this._tabControl = new System.Windows.Forms.TabControl();
			this._tabPageTextSearch = new System.Windows.Forms.TabPage();
			this._labelFilterTextSearch = new System.Windows.Forms.Label();
			this._comboBoxFilterTextSearch = new System.Windows.Forms.ComboBox();
			this._textSearchView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
			this._resultLabelTextSearch = new System.Windows.Forms.Label();
			this._findWhatTextBox = new System.Windows.Forms.TextBox();
			this._tabPageCategories = new System.Windows.Forms.TabPage();
			this._labelFilterCategories = new System.Windows.Forms.Label();
			this._comboBoxFilterCategories = new System.Windows.Forms.ComboBox();
			this._structuredViewCheckBox = new System.Windows.Forms.CheckBox();
			this._itemsView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
			this._categoryView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
			this._itemsViewImages = new System.Windows.Forms.ListView();
			this._checkBoxInsertWithNamespace = new System.Windows.Forms.CheckBox();
			this._argumentsCheckBox = new System.Windows.Forms.CheckBox();
			this._incompletePictureBox = new System.Windows.Forms.PictureBox();
			this._incompleteLabel = new System.Windows.Forms.Label();
			this._cancelButton = new System.Windows.Forms.Button();
			this._okButton = new System.Windows.Forms.Button();
			this._errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this._contextMenuStrip1.SuspendLayout();
			this._documentationViewPanel.SuspendLayout();
			this._tabPanel.SuspendLayout();
			this._tabControl.SuspendLayout();
			this._tabPageTextSearch.SuspendLayout();
			this._tabPageCategories.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._incompletePictureBox)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._errorProvider)).BeginInit();
			this.SuspendLayout();
			// 
			// _incompleteTimer
			// 
			this._incompleteTimer.Interval = 1000;
			this._incompleteTimer.Tick += new System.EventHandler(this._incompleteTimer_Tick);
			// 
			// _contextMenuStrip1
			// 
			this._contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._viewToolStripMenuItem});
			this._contextMenuStrip1.Name = "_contextMenuStrip1";
			resources.ApplyResources(this._contextMenuStrip1, "_contextMenuStrip1");
			// 
			// _viewToolStripMenuItem
			// 
			this._viewToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._largeIconsToolStripMenuItem,
            this._smallIconsToolStripMenuItem});
			this._viewToolStripMenuItem.Name = "_viewToolStripMenuItem";
			resources.ApplyResources(this._viewToolStripMenuItem, "_viewToolStripMenuItem");
			// 
			// _largeIconsToolStripMenuItem
			// 
			this._largeIconsToolStripMenuItem.Name = "_largeIconsToolStripMenuItem";
			resources.ApplyResources(this._largeIconsToolStripMenuItem, "_largeIconsToolStripMenuItem");
			this._largeIconsToolStripMenuItem.Click += new System.EventHandler(this.largeIconsToolStripMenuItem_Click);
			// 
			// _smallIconsToolStripMenuItem
			// 
			this._smallIconsToolStripMenuItem.Name = "_smallIconsToolStripMenuItem";
			resources.ApplyResources(this._smallIconsToolStripMenuItem, "_smallIconsToolStripMenuItem");
			this._smallIconsToolStripMenuItem.Click += new System.EventHandler(this.smallIconsToolStripMenuItem_Click);
			// 
			// _imageList2
			// 
			this._imageList2.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			resources.ApplyResources(this._imageList2, "_imageList2");
			this._imageList2.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// _imageList1
			// 
			this._imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			resources.ApplyResources(this._imageList1, "_imageList1");
			this._imageList1.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// _documentationViewPanel
			// 
			resources.ApplyResources(this._documentationViewPanel, "_documentationViewPanel");
			this._documentationViewPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this._documentationViewPanel.Controls.Add(this._documentationView);
			this._documentationViewPanel.Name = "_documentationViewPanel";
			// 
			// _documentationView
			// 
			this._documentationView.AllowWebBrowserDrop = false;
			resources.ApplyResources(this._documentationView, "_documentationView");
			this._documentationView.IsWebBrowserContextMenuEnabled = false;
			this._documentationView.MinimumSize = new System.Drawing.Size(20, 20);
			this._documentationView.Name = "_documentationView";
			this._documentationView.ScriptErrorsSuppressed = true;
			this._documentationView.WebBrowserShortcutsEnabled = false;
			// 
			// _documentationLabel
			// 
			resources.ApplyResources(this._documentationLabel, "_documentationLabel");
			this._documentationLabel.Name = "_documentationLabel";
			// 
			// _showDocumentationCheckBox
			// 
			resources.ApplyResources(this._showDocumentationCheckBox, "_showDocumentationCheckBox");
			this._showDocumentationCheckBox.Name = "_showDocumentationCheckBox";
			this._showDocumentationCheckBox.CheckedChanged += new System.EventHandler(this.OnShowDocumentationCheckBoxCheckedChanged);
			// 
			// _tabPanel
			// 
			resources.ApplyResources(this._tabPanel, "_tabPanel");
			this._tabPanel.Controls.Add(this._tabControl);
			this._tabPanel.Name = "_tabPanel";
			// 
			// _tabControl
			// 
			this._tabControl.Controls.Add(this._tabPageTextSearch);
			this._tabControl.Controls.Add(this._tabPageCategories);
			resources.ApplyResources(this._tabControl, "_tabControl");
			this._tabControl.Name = "_tabControl";
			this._tabControl.SelectedIndex = 0;
			this._tabControl.SelectedIndexChanged += new System.EventHandler(this.OnSelectedTabIndexChanged);
			// 
			// _tabPageTextSearch
			// 
			this._tabPageTextSearch.Controls.Add(this._labelFilterTextSearch);
			this._tabPageTextSearch.Controls.Add(this._comboBoxFilterTextSearch);
			this._tabPageTextSearch.Controls.Add(this._textSearchView);
			this._tabPageTextSearch.Controls.Add(this._resultLabelTextSearch);
			this._tabPageTextSearch.Controls.Add(this._findWhatTextBox);
			resources.ApplyResources(this._tabPageTextSearch, "_tabPageTextSearch");
			this._tabPageTextSearch.Name = "_tabPageTextSearch";
			this._tabPageTextSearch.UseVisualStyleBackColor = true;
			// 
			// _labelFilterTextSearch
			// 
			resources.ApplyResources(this._labelFilterTextSearch, "_labelFilterTextSearch");
			this._labelFilterTextSearch.AutoEllipsis = true;
			this._labelFilterTextSearch.Name = "_labelFilterTextSearch";
			// 
			// _comboBoxFilterTextSearch
			// 
			resources.ApplyResources(this._comboBoxFilterTextSearch, "_comboBoxFilterTextSearch");
			this._comboBoxFilterTextSearch.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._comboBoxFilterTextSearch.ForeColor = System.Drawing.SystemColors.WindowFrame;
			this._comboBoxFilterTextSearch.FormattingEnabled = true;
			this._comboBoxFilterTextSearch.Name = "_comboBoxFilterTextSearch";
			this._comboBoxFilterTextSearch.SelectedValueChanged += new System.EventHandler(this.OnComboBoxTextSearchFilterSelectedValueChanged);
			// 
			// _textSearchView
			// 
			resources.ApplyResources(this._textSearchView, "_textSearchView");
			this._textSearchView.BackColor = System.Drawing.SystemColors.Window;
			this._textSearchView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._textSearchView.DoNotShrinkColumnsAutomatically = false;
			this._textSearchView.ForceFocusOnClick = false;
			this._textSearchView.GridLines = false;
			this._textSearchView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this._textSearchView.HideSelection = false;
			this._textSearchView.ImmediateEdit = false;
			this._textSearchView.Indent = 20;
			this._textSearchView.KeepColumnWidthsAdjusted = false;
			this._textSearchView.Model = null;
			this._textSearchView.MultiSelect = false;
			this._textSearchView.Name = "_textSearchView";
			this._textSearchView.OpenEditOnDblClk = false;
			this._textSearchView.ReadOnly = false;
			this._textSearchView.Scrollable = true;
			this._textSearchView.ShowLines = true;
			this._textSearchView.ShowPlusMinus = true;
			this._textSearchView.ShowRootLines = false;
			this._textSearchView.ToggleOnDblClk = false;
			this._textSearchView.SelectionChanged += new System.EventHandler(this.OnResultViewSelectionChanged);
			this._textSearchView.DoubleClick += new System.EventHandler(this.OnResultViewDoubleClick);
			// 
			// _resultLabelTextSearch
			// 
			resources.ApplyResources(this._resultLabelTextSearch, "_resultLabelTextSearch");
			this._resultLabelTextSearch.Name = "_resultLabelTextSearch";
			// 
			// _findWhatTextBox
			// 
			resources.ApplyResources(this._findWhatTextBox, "_findWhatTextBox");
			this._findWhatTextBox.Name = "_findWhatTextBox";
			this._findWhatTextBox.TextChanged += new System.EventHandler(this.OnFindWhatTextBox_TextChanged);
			// 
			// _tabPageCategories
			// 
			this._tabPageCategories.Controls.Add(this._labelFilterCategories);
			this._tabPageCategories.Controls.Add(this._comboBoxFilterCategories);
			this._tabPageCategories.Controls.Add(this._structuredViewCheckBox);
			this._tabPageCategories.Controls.Add(this._itemsView);
			this._tabPageCategories.Controls.Add(this._categoryView);
			this._tabPageCategories.Controls.Add(this._itemsViewImages);
			resources.ApplyResources(this._tabPageCategories, "_tabPageCategories");
			this._tabPageCategories.Name = "_tabPageCategories";
			this._tabPageCategories.UseVisualStyleBackColor = true;
			// 
			// _labelFilterCategories
			// 
			resources.ApplyResources(this._labelFilterCategories, "_labelFilterCategories");
			this._labelFilterCategories.Name = "_labelFilterCategories";
			// 
			// _comboBoxFilterCategories
			// 
			resources.ApplyResources(this._comboBoxFilterCategories, "_comboBoxFilterCategories");
			this._comboBoxFilterCategories.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._comboBoxFilterCategories.ForeColor = System.Drawing.SystemColors.WindowFrame;
			this._comboBoxFilterCategories.FormattingEnabled = true;
			this._comboBoxFilterCategories.Name = "_comboBoxFilterCategories";
			this._comboBoxFilterCategories.SelectedValueChanged += new System.EventHandler(this.OnComboBoxCategoryFilterSelectedValueChanged);
			// 
			// _structuredViewCheckBox
			// 
			resources.ApplyResources(this._structuredViewCheckBox, "_structuredViewCheckBox");
			this._structuredViewCheckBox.Name = "_structuredViewCheckBox";
			this._structuredViewCheckBox.CheckedChanged += new System.EventHandler(this.OnStructuredViewCheckBoxCheckedChanged);
			// 
			// _itemsView
			// 
			resources.ApplyResources(this._itemsView, "_itemsView");
			this._itemsView.BackColor = System.Drawing.SystemColors.Window;
			this._itemsView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._itemsView.DoNotShrinkColumnsAutomatically = false;
			this._itemsView.ForceFocusOnClick = false;
			this._itemsView.GridLines = false;
			this._itemsView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Clickable;
			this._itemsView.HideSelection = false;
			this._itemsView.ImmediateEdit = false;
			this._itemsView.Indent = 20;
			this._itemsView.KeepColumnWidthsAdjusted = false;
			this._itemsView.Model = null;
			this._itemsView.MultiSelect = false;
			this._itemsView.Name = "_itemsView";
			this._itemsView.OpenEditOnDblClk = false;
			this._itemsView.ReadOnly = false;
			this._itemsView.Scrollable = true;
			this._itemsView.ShowLines = true;
			this._itemsView.ShowPlusMinus = true;
			this._itemsView.ShowRootLines = true;
			this._itemsView.ToggleOnDblClk = false;
			this._itemsView.SelectionChanged += new System.EventHandler(this.OnItemsViewSelectionChanged);
			this._itemsView.DoubleClick += new System.EventHandler(this.OnItemsViewDoubleClick);
			// 
			// _categoryView
			// 
			this._categoryView.BackColor = System.Drawing.SystemColors.Window;
			this._categoryView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._categoryView.DoNotShrinkColumnsAutomatically = false;
			this._categoryView.ForceFocusOnClick = false;
			this._categoryView.GridLines = false;
			this._categoryView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this._categoryView.HideSelection = false;
			this._categoryView.ImmediateEdit = false;
			this._categoryView.Indent = 20;
			this._categoryView.KeepColumnWidthsAdjusted = true;
			resources.ApplyResources(this._categoryView, "_categoryView");
			this._categoryView.Model = null;
			this._categoryView.MultiSelect = false;
			this._categoryView.Name = "_categoryView";
			this._categoryView.OpenEditOnDblClk = false;
			this._categoryView.ReadOnly = false;
			this._categoryView.Scrollable = true;
			this._categoryView.ShowLines = false;
			this._categoryView.ShowPlusMinus = false;
			this._categoryView.ShowRootLines = false;
			this._categoryView.ToggleOnDblClk = false;
			this._categoryView.SelectionChanged += new System.EventHandler(this.OnCategoryViewSelectionChanged);
			// 
			// _itemsViewImages
			// 
			resources.ApplyResources(this._itemsViewImages, "_itemsViewImages");
			this._itemsViewImages.ContextMenuStrip = this._contextMenuStrip1;
			this._itemsViewImages.LargeImageList = this._imageList2;
			this._itemsViewImages.MultiSelect = false;
			this._itemsViewImages.Name = "_itemsViewImages";
			this._itemsViewImages.OwnerDraw = true;
			this._itemsViewImages.SmallImageList = this._imageList1;
			this._itemsViewImages.UseCompatibleStateImageBehavior = false;
			this._itemsViewImages.DrawItem += new System.Windows.Forms.DrawListViewItemEventHandler(this._itemsViewImages_DrawItem);
			this._itemsViewImages.SelectedIndexChanged += new System.EventHandler(this.OnItemsViewSelectionChanged);
			this._itemsViewImages.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this._itemsViewImages_MouseDoubleClick);
			// 
			// _checkBoxInsertWithNamespace
			// 
			this._checkBoxInsertWithNamespace.AllowDrop = true;
			resources.ApplyResources(this._checkBoxInsertWithNamespace, "_checkBoxInsertWithNamespace");
			this._checkBoxInsertWithNamespace.Name = "_checkBoxInsertWithNamespace";
			this._checkBoxInsertWithNamespace.CheckedChanged += new System.EventHandler(this.OnInsertWithNamespaceCheckedChanged);
			// 
			// _argumentsCheckBox
			// 
			resources.ApplyResources(this._argumentsCheckBox, "_argumentsCheckBox");
			this._argumentsCheckBox.Name = "_argumentsCheckBox";
			this._argumentsCheckBox.CheckedChanged += new System.EventHandler(this.OnArgumentsCheckBoxCheckedChanged);
			// 
			// _incompletePictureBox
			// 
			resources.ApplyResources(this._incompletePictureBox, "_incompletePictureBox");
			this._incompletePictureBox.Name = "_incompletePictureBox";
			this._incompletePictureBox.TabStop = false;
			// 
			// _incompleteLabel
			// 
			resources.ApplyResources(this._incompleteLabel, "_incompleteLabel");
			this._incompleteLabel.BackColor = System.Drawing.SystemColors.Info;
			this._incompleteLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._incompleteLabel.Name = "_incompleteLabel";
			// 
			// _cancelButton
			// 
			resources.ApplyResources(this._cancelButton, "_cancelButton");
			this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._cancelButton.Name = "_cancelButton";
			// 
			// _okButton
			// 
			resources.ApplyResources(this._okButton, "_okButton");
			this._okButton.Name = "_okButton";
			this._okButton.Click += new System.EventHandler(this.OnOkButtonClick);
			// 
			// _errorProvider
			// 
			this._errorProvider.ContainerControl = this;
			// 
			// InputAssistantDialog
			// 
			this.AcceptButton = this._okButton;
			resources.ApplyResources(this, "$this");
			this.CancelButton = this._cancelButton;
			this.Controls.Add(this._tabPanel);
			this.Controls.Add(this._incompletePictureBox);
			this.Controls.Add(this._documentationViewPanel);
			this.Controls.Add(this._documentationLabel);
			this.Controls.Add(this._incompleteLabel);
			this.Controls.Add(this._checkBoxInsertWithNamespace);
			this.Controls.Add(this._cancelButton);
			this.Controls.Add(this._argumentsCheckBox);
			this.Controls.Add(this._okButton);
			this.Controls.Add(this._showDocumentationCheckBox);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "InputAssistantDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this._contextMenuStrip1.ResumeLayout(false);
			this._documentationViewPanel.ResumeLayout(false);
			this._tabPanel.ResumeLayout(false);
			this._tabControl.ResumeLayout(false);
			this._tabPageTextSearch.ResumeLayout(false);
			this._tabPageTextSearch.PerformLayout();
			this._tabPageCategories.ResumeLayout(false);
			this._tabPageCategories.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this._incompletePictureBox)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._errorProvider)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Shows the image list with large icons.
		/// </summary>
		private void largeIconsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			_itemsViewImages.View = View.LargeIcon;
		}

		/// <summary>
		/// The small-icons command switches to List view, not SmallIcon view.
		/// </summary>
		private void smallIconsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			_itemsViewImages.View = View.List;
		}

		/// <summary>
		/// Moves rToAdjust so its centre matches rect's, keeping its size, with integer division.
		/// For rect (0,0,100,80) and a 40x20 rectangle the result is (30,30,40,20).
		/// </summary>
		private void Center(ref Rectangle rToAdjust, ref Rectangle rect)
		{
			Point center = new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
			Rectangle centered = new Rectangle(center.X - rToAdjust.Width / 2, center.Y - rToAdjust.Height / 2, rToAdjust.Width, rToAdjust.Height);
			rToAdjust = centered;
		}

		/// <summary>
		/// Owner-draws one image list entry. A bottom text band of one or two font lines is
		/// reserved, and the item's image is scaled down proportionally into the space above and
		/// centred there. Downscaled bitmaps are cached, a blue highlight marks selection, and the
		/// name is drawn centred with an ellipsis.
		/// </summary>
		private void _itemsViewImages_DrawItem(object sender, DrawListViewItemEventArgs e)
		{
			int nTextHeight = _itemsViewImages.Font.Height;
			SizeF textSize = e.Graphics.MeasureString(e.Item.Text, _itemsViewImages.Font);
			// Names wider than the cell get two lines: for example, font height 15 with 130 pixels
			// of text in a 100-pixel cell reserves 30 pixels.
			if (textSize.Width > e.Bounds.Width)
				nTextHeight *= 2;

			// If the cell is no taller than the text band nothing is drawn, not even the
			// background.
			if (e.Bounds.Height <= nTextHeight)
				return;

			Rectangle itemRect = new Rectangle(e.Bounds.X, e.Bounds.Y, e.Bounds.Width, e.Bounds.Height);
			Rectangle imageRect = new Rectangle(e.Bounds.X, e.Bounds.Y, e.Bounds.Width, e.Bounds.Height - nTextHeight);
			if (_itemsViewImages.View == View.LargeIcon)
			{
				// In LargeIcon view the cell is taken as 128 pixels high regardless of
				// e.Bounds.Height.
				itemRect = new Rectangle(e.Bounds.X, e.Bounds.Y, e.Bounds.Width, 128);
				imageRect = new Rectangle(e.Bounds.X, e.Bounds.Y, e.Bounds.Width, 128 - nTextHeight);
			}

			Rectangle drawRect = new Rectangle();
			Rectangle textRect = itemRect;
			textRect.X += 2;
			textRect.Width -= 4;
			textRect.Y += imageRect.Height;
			textRect.Height = nTextHeight;

			e.DrawBackground();

			IInputAssistantItem6 item = _htImageItems[e.Item.Text] as IInputAssistantItem6;
			Image image = null;
			if (item != null && item.Image != null)
			{
				image = item.Image;
				GraphicsUnit unit = GraphicsUnit.Pixel;
				drawRect = Rectangle.Truncate(image.GetBounds(ref unit));
				// Scale factors greater than 1 mean the image is too large in that direction. For
				// a 256x128 image in a 100x98 area, scaleX is 2.56 and scaleY about 1.31, so both
				// sides are divided by 2.56, giving 100x50.
				double dScaleX = drawRect.Width * 1d / imageRect.Width;
				double dScaleY = drawRect.Height * 1d / imageRect.Height;
				// Both factors at or below 1 leave the image at its own size, so small images are
				// never enlarged.
				if (dScaleX > dScaleY && dScaleX > 1d)
				{
					drawRect.Width = (int)(drawRect.Width / dScaleX);
					drawRect.Height = (int)(drawRect.Height / dScaleX);
				}
				else if (dScaleY > dScaleX && dScaleY > 1d)
				{
					drawRect.Width = (int)(drawRect.Width / dScaleY);
					drawRect.Height = (int)(drawRect.Height / dScaleY);
				}
				Center(ref drawRect, ref imageRect);

				Image imageToDraw = image;
				// Only downscaled images are cached. A cached bitmap is drawn into the current
				// drawRect, so it is stretched if the available size has changed since it was
				// created.
				if (dScaleX > 1d || dScaleY > 1d)
				{
					if (!_ImageCache.TryGetValue(item, out imageToDraw))
					{
						Bitmap bitmap = new Bitmap(drawRect.Width, drawRect.Height);
						Graphics graphics = Graphics.FromImage(bitmap);
						graphics.DrawImage(image, 0, 0, drawRect.Width, drawRect.Height);
						graphics.Dispose();
						imageToDraw = bitmap;
						_ImageCache.Add(item, imageToDraw);
					}
				}
				e.Graphics.DrawImage(imageToDraw, drawRect);
			}

			bool bSelected = false;
			// Selection puts a half-transparent (alpha 128) blue over the image and an opaque blue
			// behind the text, and switches the text to white.
			if ((e.State & ListViewItemStates.Selected) != 0)
			{
				Brush imageBrush = new SolidBrush(Color.FromArgb(128, 51, 153, 255));
				Brush textBrush = new SolidBrush(Color.FromArgb(255, 51, 153, 255));
				if (image != null)
					e.Graphics.FillRectangle(imageBrush, drawRect);
				e.Graphics.FillRectangle(textBrush, textRect);
				imageBrush.Dispose();
				textBrush.Dispose();
				bSelected = true;
			}

			StringFormat format = new StringFormat();
			format.Trimming = StringTrimming.EllipsisCharacter;
			format.Alignment = StringAlignment.Center;
			format.LineAlignment = StringAlignment.Far;
			Brush fontBrush = new SolidBrush(bSelected ? Color.White : Color.Black);
			e.Graphics.DrawString(e.Item.Text, _itemsViewImages.Font, fontBrush, textRect, format);
			fontBrush.Dispose();
			format.Dispose();
		}

		/// <summary>
		/// Gives every column the same width from the items view's width minus 25 pixels. For
		/// example, 425 pixels and 4 columns give 100 each. Nothing happens without a model or when
		/// the model reports no columns.
		/// </summary>
		private void AdjustColumnWith()
		{
			if (_itemModel == null || _itemModel.ColumnCount == 0)
				return;

			_itemsView.SuspendLayout();
			try
			{
				int width = (_itemsView.Width - 25) / _itemsView.Columns.Count;
				for (int i = 0; i < _itemModel.ColumnCount; i++)
				{
					_itemsView.Columns[i].Width = width;
				}
			}
			finally
			{
				_itemsView.ResumeLayout();
			}
		}
		/// <summary>
		/// Sorting by the clicked column is left entirely to the item model.
		/// </summary>
		private void OnItemsViewColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
			_itemModel.Sort(e.Column);
		}

		/// <summary>
		/// Header right-click offers a checked menu entry for each optional column (type, address,
		/// origin) that the selected category's flags permit. Picking one flips the persisted
		/// option and the model's display flag, then evens out the widths. Categories without
		/// IInputAssistantCategory2, or permitting no optional column, get no menu.
		/// </summary>
		private void OnItemsViewColumnRClick(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			IInputAssistantCategory2 categoy = SelectedCategory as IInputAssistantCategory2;
			if (categoy == null)
				return;

			Controls.Menus.MenuCommand typeColumnMenuCommand = null;
			Controls.Menus.MenuCommand originColumnMenuCommand = null;
			Controls.Menus.MenuCommand addressColumnMenuCommand = null;
			Controls.Menus.PopupMenu popupMenu = new Controls.Menus.PopupMenu();

			if (categoy.GetFlag(CategoryFlags.CatFlagDisplayType))
			{
				String stType = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Type");
				typeColumnMenuCommand = new Controls.Menus.MenuCommand(stType);
				typeColumnMenuCommand.Checked = OptionsHelper.ShowTypeColumn;
				popupMenu.MenuCommands.Add(typeColumnMenuCommand);
			}
			if (categoy.GetFlag(CategoryFlags.CatFlagDisplayAddress))
			{
				String stAddress = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Address");
				addressColumnMenuCommand = new Controls.Menus.MenuCommand(stAddress);
				addressColumnMenuCommand.Checked = OptionsHelper.ShowAddressColumn;
				popupMenu.MenuCommands.Add(addressColumnMenuCommand);
			}
			if (categoy.GetFlag(CategoryFlags.CatFlagDisplayOrigin))
			{
				String stOrigin = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Origin");
				originColumnMenuCommand = new Controls.Menus.MenuCommand(stOrigin);
				originColumnMenuCommand.Checked = OptionsHelper.ShowOriginColumn;
				popupMenu.MenuCommands.Add(originColumnMenuCommand);	
			}

			if (popupMenu.MenuCommands.Count == 0)
				return;

			// A null result means the menu was dismissed. Commands are compared by reference, and
			// the ones never created stay null, so they cannot match.
			Controls.Menus.MenuCommand cmd = popupMenu.TrackPopup(new Point(e.X, e.Y));
			if (cmd == null)
				return;

			_itemsView.BeginUpdate();
			try
			{
				if (cmd == originColumnMenuCommand)
				{
					OptionsHelper.ShowOriginColumn = !OptionsHelper.ShowOriginColumn;
					_itemModel.bDisplayOrigin = OptionsHelper.ShowOriginColumn;
					AdjustColumnWith();
				}
				else if (cmd == typeColumnMenuCommand)
				{
					OptionsHelper.ShowTypeColumn = !OptionsHelper.ShowTypeColumn;
					_itemModel.bDisplayType = OptionsHelper.ShowTypeColumn;
					AdjustColumnWith();
				}
				else if (cmd == addressColumnMenuCommand)
				{
					OptionsHelper.ShowAddressColumn = !OptionsHelper.ShowAddressColumn;
					_itemModel.bDisplayAddress = OptionsHelper.ShowAddressColumn;
					AdjustColumnWith();
				}
			}
			finally
			{
				_itemsView.EndUpdate();
			}
		}

		private void OnShowDocumentationCheckBoxCheckedChanged(object sender, System.EventArgs e)
		{
			UpdateShowDocumentation();
		}

		/// <summary>
		/// Rebuilds the items for the newly selected category. Widths are saved first for the
		/// outgoing columns and restored after UpdateItems. The arguments check box is decided from
		/// the category flags, or from the selected item for plain categories. The first item is
		/// then selected, or OK is disabled when there are none.
		/// </summary>
		private void OnCategoryViewSelectionChanged(object sender, System.EventArgs e)
		{
			// Save current column widths
			_itemModel.SaveColumnWidths();

			_itemsView.BeginUpdate();
			int numberOfColumns = _itemsView.Columns.Count;
		
			try
			{
				// Update items
				UpdateItems();

				IInputAssistantCategory category = SelectedCategory;
				if (category != null)
				{
					IInputAssistantCategory2 category2 = category as IInputAssistantCategory2;
					if (category2 == null)
					{
						// Plain categories enable the arguments box only when GetCallingSignatures
						// reports the selected item as callable. The out values are not used here.
						IInputAssistantItem item = SelectedCategoryViewItem;
						ISignature[] callingSignatures;
						IPreCompileContext pcc;
						_argumentsCheckBox.Enabled = GetCallingSignatures(item, out pcc, out callingSignatures);
					}
					else if (category2 != null && !category2.GetFlag(CategoryFlags.CatFlagFormatParameters))
					{
						_argumentsCheckBox.Enabled = false;
					}
					else
					{
						_argumentsCheckBox.Enabled = true;
					}

					OptionsHelper.SelectedCategoryName = category.Name;

					// A column's model flag follows the category flag only while its persisted
					// option is on. When the option is off, the model flag keeps its previous
					// value.
					if (category2 != null)
					{
						if ( OptionsHelper.ShowTypeColumn)
							_itemModel.bDisplayType = category2.GetFlag(CategoryFlags.CatFlagDisplayType);

						if (OptionsHelper.ShowAddressColumn)
							_itemModel.bDisplayAddress = category2.GetFlag(CategoryFlags.CatFlagDisplayAddress);

						if (OptionsHelper.ShowOriginColumn)
							_itemModel.bDisplayOrigin = category2.GetFlag(CategoryFlags.CatFlagDisplayOrigin);
					}
				}
				else
				{
					_argumentsCheckBox.Enabled = false;
				}

				// Documentation is cleared first. Selecting the first item below lets
				// OnItemsViewSelectionChanged show that item's page.
				UpdateDocumentation(null);
				_itemModel.RestoreColumnWidths();
				if (_itemModel.Sentinel.ChildCount > 0)
				{
					TreeTableViewNode node = _itemsView.GetViewNode(_itemModel.Sentinel.GetChild(0));
					Debug.Assert(node != null);
					node.Selected = true;
					node.Focus(0);
					node.EnsureVisible(0);
				}
				else
				{
					_okButton.Enabled = false;
				}
			}
			finally
			{
				_itemsView.EndUpdate();
			}
		}

		/// <summary>
		/// Stores the active tab index and refreshes OK and documentation for that tab. On the
		/// categories tab this follows the selected item. On the text-search tab, OK needs exactly
		/// one selected result, and the find box gets the focus.
		/// </summary>
		private void OnSelectedTabIndexChanged(object sender, System.EventArgs e)
		{
			OptionsHelper.SelectedTab = _tabControl.SelectedIndex;

			if (_tabControl.SelectedIndex == OptionsHelper.nTABINDEX_CATEGORIES)
			{
				IInputAssistantItem item = SelectedCategoryViewItem;
				if (item != null)
				{
					_okButton.Enabled = item.Selectable;
					UpdateDocumentation(item.HtmlDocumentation);
				}
				else
				{
					_okButton.Enabled = false;
					UpdateDocumentation(null);
				}
			}
			else
			{
				TextSearchFilterItem filterItem = _comboBoxFilterTextSearch.SelectedItem as TextSearchFilterItem;
				if (filterItem != null)
				{
					if (filterItem.Category != null)
					{
						// An image list category is not kept as the text-search filter. Index 0 is
						// the "None" entry, and choosing it raises the filter handler, which
						// searches again if the stored Guid differs.
						if (filterItem.Category is IInputAssistantImageListCategory)
						{
							_comboBoxFilterTextSearch.SelectedIndex = 0;
						}
					}
				}

				_findWhatTextBox.Focus();
				_findWhatTextBox.Select();

				_okButton.Enabled = _textSearchView.SelectedNodes.Count == 1;
				UpdateDocumentation(null);
			}
		}
	
		/// <summary>
		/// Text-search results can come from different categories, so the check box rules use the
		/// result node's own category. The qualified name is stored as the shared SelectedItem that
		/// Initialize restores on the categories tab.
		/// </summary>
		private void OnResultViewSelectionChanged(object sender, System.EventArgs e)
		{
			TextSearchItemNode node = SelectedTextSearchNode;
			if (node != null)
			{
				IInputAssistantItem item = node.Item;
				_okButton.Enabled = item.Selectable;
				UpdateCheckBoxes(node.Category, item);
				UpdateDocumentation(item.HtmlDocumentation);
				OptionsHelper.SelectedItem = item.QualifiedName;
			}
			else
			{
				_okButton.Enabled = false;
				_argumentsCheckBox.Enabled = false;
				UpdateDocumentation(null);
			}
		}
		/// <summary>
		/// Handles selection in both the tree and the image list, because both raise this handler.
		/// </summary>
		private void OnItemsViewSelectionChanged(object sender, System.EventArgs e)
		{
			IInputAssistantItem item = SelectedCategoryViewItem;
			if (item != null)
			{
				IInputAssistantCategory category = SelectedCategory;
				_okButton.Enabled = item.Selectable;
				UpdateCheckBoxes(category, item);
				UpdateDocumentation(item.HtmlDocumentation);
				OptionsHelper.SelectedItem = item.QualifiedName;
			}
			else
			{
				_okButton.Enabled = false;
				_argumentsCheckBox.Enabled = false;
				UpdateDocumentation(null);
			}
		}

		/// <summary>
		/// Enables the namespace box only when the item is selectable, the category allows
		/// namespaces, and the item is a normal variable or has a namespace, but not when it is an
		/// instance path. The arguments box is disabled when the category lacks the
		/// format-parameters flag. Otherwise it is enabled when there is exactly one calling
		/// signature that is not a parameter list; with zero or several signatures its previous
		/// state stays.
		/// </summary>
		private void UpdateCheckBoxes(IInputAssistantCategory category, IInputAssistantItem item)
		{
			IInputAssistantCategory2 category2 = category as IInputAssistantCategory2;
			IInputAssistantItem5 item5 = item as IInputAssistantItem5;

			if (item.Selectable && category2 != null && category2.GetFlag(CategoryFlags.CatFlagShowNamespace) && item5 != null &&
				(item5.GetFlag(ItemFlags.ItemFlagNormalVariable) || !String.IsNullOrEmpty(item5.Namespace)))
			{
				if (item5.GetFlag(ItemFlags.InstancePath))
					_checkBoxInsertWithNamespace.Enabled = false;
				else
					_checkBoxInsertWithNamespace.Enabled = true;
			}
			else
			{
				_checkBoxInsertWithNamespace.Enabled = false;
			}

			if (category2 != null && !category2.GetFlag(CategoryFlags.CatFlagFormatParameters))
			{
				_argumentsCheckBox.Enabled = false;
			}
			else
			{
				IPreCompileContext pcc;
				ISignature[] callingSignatures;
				GetCallingSignatures(item, out pcc, out callingSignatures);
				if (callingSignatures != null && callingSignatures.Length == 1 && callingSignatures[0] != null)
				{
					if (!callingSignatures[0].GetFlag(SignatureFlag.IsParaList))
					{
						_argumentsCheckBox.Enabled = true;
					}
					else
					{
						_argumentsCheckBox.Enabled = false;
					}
				}
			}
		}

		/// <summary>
		/// Persists the option, then rebuilds the items and reselects the previous item by
		/// qualified name so the selection survives the switch between flat and structured layout.
		/// Before Initialize there is no model, and only the option is stored.
		/// </summary>
		private void OnStructuredViewCheckBoxCheckedChanged(object sender, System.EventArgs e)
		{
			OptionsHelper.StructuredView = _structuredViewCheckBox.Checked;

			if (_itemModel == null)
				return;

			string stItem = String.Empty;
			IInputAssistantItem item = SelectedCategoryViewItem;
			if (item != null)
				stItem = item.QualifiedName;

			UpdateItems();

			if (item != null)
				SelectItem(stItem);

			AdjustColumnWith();
		}

		private void OnOkButtonClick(object sender, System.EventArgs e)
		{
			// The dialog closes with OK once something was inserted and stays open otherwise. (The
			// button carries no DialogResult: Mono closes a modal form as soon as a button sets it,
			// before this handler runs.)
			if (InsertIntoTarget())
				DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// Resolves the selected item for the active tab and builds the text to insert: FB_INIT
		/// arguments in declarations, call arguments if requested, and a namespace added or a GVL
		/// prefix removed. The result goes to the target. It returns false when nothing selectable
		/// is chosen, or when arguments were requested but no single usable signature exists. Once
		/// the target is called it returns true, even if the target throws.
		/// </summary>
		private bool InsertIntoTarget()
		{
			// Get selected item
			IInputAssistantItem item = null;
			if (_tabControl.SelectedIndex == OptionsHelper.nTABINDEX_CATEGORIES)
				item = SelectedCategoryViewItem;
			else
				item = SelectedTextSearchItem;

			if (item != null && item.Selectable)
			{
				// Check state of arguments check box -> Get format string
				string stArguments = String.Empty;
				// In a declaration editor, a function block instance gets initialisation arguments
				// formatted from its FB_INIT method, and only when that method has more than two
				// inputs.
				if (InDeclaration && item is ISignatureInputAssistantItem)
				{
					ISignatureInputAssistantItem signatureItem = item as ISignatureInputAssistantItem;
					ISignature signature = signatureItem.Signature;
					if (signature != null && signature.POUType == Operator.FunctionBlock)
					{
						// Find initialization method
						ISignature signInit = FindFBInitSignature(signature, signatureItem.PreCompileContext);
						if (signInit != null)
						{
							IVariable[] arrayInputsInit = signInit.Inputs;

							if (arrayInputsInit.Length > 2)
							{
								stArguments = FBInitArgumentsFormatter.FormatString(signInit);
							}
						}
					}
				}
				// Arguments are added only when the box is both enabled and checked. They are
				// appended to any FB_INIT text built above.
				if (this._argumentsCheckBox.Enabled && this._argumentsCheckBox.Checked)
				{
					IInputAssistantArgumentsFormatter argFormatter = null;

					ISignature signature = null;
					IPreCompileContext pcc;
					ISignature[] callingSignatures;
					GetCallingSignatures(item, out pcc, out callingSignatures);
					// Same rule as UpdateCheckBoxes: exactly one non-null calling signature that
					// is not a parameter list.
					if (callingSignatures != null && callingSignatures.Length == 1 && callingSignatures[0] != null && !callingSignatures[0].GetFlag(SignatureFlag.IsParaList))
					{
						signature = callingSignatures[0];
					}

					if (signature != null)
					{
						// Signatures carrying the property attribute get no argument text,
						// although insertion still continues.
						if (!signature.HasAttribute(CompileAttributes.ATTRIBUTE_PROPERTY))
						{
							// A property call whose single input is a user-defined type resolving
							// to exactly one function block is formatted as that function block.
							if (signature.GetFlag(SignatureFlag.PropertyCall))
							{
								IVariable[] inputs = signature.All;
								if (inputs != null && inputs.Length == 1 && inputs[0].Type != null && inputs[0].Type.Class == TypeClass.Userdef)
								{
									ISignature[] inputSignature = pcc.FindSignature(inputs[0].Type.ToString());
									if (inputSignature != null && inputSignature.Length == 1 && inputSignature[0].POUType == Operator.FunctionBlock)
									{
										signature = inputSignature[0];
									}
								}
							}
							// The formatter is chosen by POU type, and properties share the
							// function block formatter. Any other type leaves argFormatter null,
							// so no arguments are added.
							switch (signature.POUType)
							{
								case Operator.Action:
									argFormatter = _target.ActionArgumentsFormatter;
									break;
								case Operator.FunctionBlock:
								case Operator.Property:
									argFormatter = _target.FunctionBlockArgumentsFormatter;
									break;
								case Operator.Function:
									argFormatter = _target.FunctionArgumentsFormatter;
									break;
								case Operator.Program:
									argFormatter = _target.ProgramArgumentsFormatter;
									break;
								case Operator.Method:
									argFormatter = _target.MethodArgumentsFormatter;
									break;
							}
							if (argFormatter != null)
								stArguments += argFormatter.FormatString(signature);
						}
					}
					else
					{
						// Keeps the dialog open and does nothing when arguments were requested but
						// cannot be formatted.
						return false;
					}
				}

				// Get name for insertion
				string stQualifiedName = item.QualifiedName;
				IInputAssistantItem5 item5 = item as IInputAssistantItem5;
				// Remove namespace prefix for GVLs on demand
				if (_checkBoxInsertWithNamespace.Enabled && item5 != null && !_checkBoxInsertWithNamespace.Checked &&
					item5.GetFlag(ItemFlags.ItemFlagNormalVariable) && !item5.GetFlag(ItemFlags.InstancePath))
				{
					stQualifiedName = stQualifiedName.Replace(item5.GVLPrefix + ".", "");
				}

				// Add namespace on demand
				if (item5 != null)
				{
					// The namespace is added when the box is enabled and checked, or always for
					// instance paths, where the box is disabled. A name that already starts with
					// "namespace." is left unchanged: with namespace Lib, "Foo" becomes "Lib.Foo".
					if ((_checkBoxInsertWithNamespace.Enabled && _checkBoxInsertWithNamespace.Checked) || 
						(!_checkBoxInsertWithNamespace.Enabled && item5.GetFlag(ItemFlags.InstancePath)))
					{
						string stNameSpace = item5.Namespace;
						if (!String.IsNullOrEmpty(stNameSpace))
						{
							if (!stQualifiedName.StartsWith(stNameSpace + "."))
							{
								stQualifiedName = stNameSpace + "." + stQualifiedName;
							}
						}
					}
				}

				// Insert into target
				try
				{
					// Dispatch depends on the interfaces present. An extended target with an
					// extended category gets name, arguments and category separately. A default
					// image category inserts "<default>". An image list category prefixes the
					// category name. Everything else gets the name and arguments joined.
					// Exceptions from the target are ignored.
					IInputAssistantTarget3 target = _target as IInputAssistantTarget3;
					IInputAssistantCategory2 category = SelectedCategory as IInputAssistantCategory2;
					if (target != null && category != null)
					{
						target.InputAssistantCompleted(stQualifiedName, stArguments, category);
					}
					else if (SelectedCategory is IInputAssistantImageDefaultCategory)
					{
						_target.InputAssistantCompleted("<default>");
					}
					else if (SelectedCategory is IInputAssistantImageListCategory)
					{
						if (_tabControl.SelectedIndex == OptionsHelper.nTABINDEX_TEXTSEARCH && SelectedTextSearchNode.Category != null)
						{
							// take the name of the category from the node because the items can be from a different category
							IInputAssistantCategory resultCategory = SelectedTextSearchNode.Category;
							_target.InputAssistantCompleted(resultCategory.Name + "." + stQualifiedName);
						}
						else
						{
							_target.InputAssistantCompleted(SelectedCategory.Name + "." + stQualifiedName);
						}
					}
					else
					{
						_target.InputAssistantCompleted(stQualifiedName + stArguments);
					}
				}
				catch 
				{
				}
				return true;
			}

			return false;
		}

		/// <summary>
		/// True only for targets implementing IInputAssistantTarget3 that report a declaration
		/// editor.
		/// </summary>
		private bool InDeclaration
		{
			get
			{
				if (_target != null && _target is IInputAssistantTarget3)
				{
					IInputAssistantTarget3 target3 = _target as IInputAssistantTarget3;
					return target3.IsDeclarationEditor();
				}
				return false;
			}
		}

		/// <summary>
		/// Declaration and implementation editors keep separate persisted states of the arguments
		/// box.
		/// </summary>
		private void OnArgumentsCheckBoxCheckedChanged(object sender, System.EventArgs e)
		{
			if (this.InDeclaration)
				OptionsHelper.WithArgumentsInDeclaration = _argumentsCheckBox.Checked;
			else
				OptionsHelper.WithArgumentsInImplementation = _argumentsCheckBox.Checked;
		}

		private void OnInsertWithNamespaceCheckedChanged(object sender, System.EventArgs e)
		{
			OptionsHelper.InsertWithNamespace = _checkBoxInsertWithNamespace.Checked;
		}

		/// <summary>
		/// Inserts and closes on success. Unlike OnOkButtonClick, it does not set DialogResult
		/// first.
		/// </summary>
		private void OnItemsViewDoubleClick(object sender, System.EventArgs e)
		{
			if (InsertIntoTarget())
				Close();
		}
		
		private void OnResultViewDoubleClick(object sender, EventArgs e)
		{
			if (InsertIntoTarget())
				Close();
		}

		/// <summary>
		/// Collects the precompile contexts relevant to a scope in lookup order: application
		/// contexts first, then built-in ones, then namespaced libraries. Errors from a single
		/// context are swallowed so the remaining ones are still processed. htlibManItem is
		/// assigned before the loop, so the caller receives it even when no context qualifies.
		/// </summary>
		public static LList<IAPreCompileContext> GetPreCompileContexs(InputAssistantScope iaScope, out LDictionary<string, ILibManItem> htlibManItem)
		{
			IPreCompileContext[] arrayPCCs = SystemInstances.LanguageModelMgr.AllPreCompileContexts(true, true);
			LList<Guid> applGuids = Common.FindApplicationGuids(iaScope);

			htlibManItem = Common.GetLibManItems(iaScope);
			LList<IAPreCompileContext> htLib = new LList<IAPreCompileContext>();
			LList<IAPreCompileContext> htObject = new LList<IAPreCompileContext>();
			LList<IAPreCompileContext> htBuiltIn = new LList<IAPreCompileContext>();
			foreach (IPreCompileContext pcc in arrayPCCs)
			{
				try
				{
					if (pcc.ApplicationGuid == Guid.Empty)
					{
						if (!string.IsNullOrEmpty(pcc.LibraryPath))
						{
							// Libraries are matched by the upper-invariant form of their path, and
							// only those listed among the library manager items are kept. Each is
							// kept with that item's namespace and, when available, its
							// QualifiedOnly setting.
							string stPathUpper = pcc.LibraryPath.ToUpperInvariant();
							if (htlibManItem != null && htlibManItem.ContainsKey(stPathUpper))
							{
								// A library with namespace
								bool qualified = false;
								ILibManItem libManItem = htlibManItem[stPathUpper];
								if (libManItem is IExtendedLibManItemAttributes4)
									qualified = (libManItem as IExtendedLibManItemAttributes4).QualifiedOnly;
								htLib.Add(new IAPreCompileContext(pcc, htlibManItem[stPathUpper].Namespace, qualified));
							}
						}
						else
						{
							// System library or builtins
							htBuiltIn.Add(new IAPreCompileContext(pcc));
						}
					}
					else
					{
						// A null list of application Guids skips every application context. An
						// empty list means no application, and only contexts without a library
						// path that know the scope's object are taken.
						if (applGuids != null)
						{
							if (applGuids.Count > 0)
							{
								// use last and last is first for now
								for (int i = 0; i < applGuids.Count; i++)
								{
									if (applGuids[i] == pcc.ApplicationGuid)
									{
										// Inserting at index 0 reverses the order of discovery: if
										// context A is matched before B, the list reads B, A.
										htObject.Insert(0, new IAPreCompileContext(pcc));
										break;
									}
								}
							}
							else
							{
								if (String.IsNullOrEmpty(pcc.LibraryPath) && pcc.GetSignature(iaScope.ObjectGuid) != null)
								{
									// If there is no application - the system is offline!
									// Add the variables and functions from the engineering plugins to 
									// the list of the precompile contexts

									// If we are offline, the preCompileContext is stored at
									// the first position and marked as addFirst.
									// Other PreCompileContexts that were already added an shall be 
									// place AFTER this new context, as the variables from the
									// engineering-plugins shall shadow the application.

									htObject.Insert(0, new IAPreCompileContext(pcc));
								}
							}
						}
					}
				}
				catch
				{}
			}
			// The final order is application contexts, then built-ins, then libraries.
			LList<IAPreCompileContext> allResult = new LList<IAPreCompileContext>();
			allResult.AddRange(htObject);
			allResult.AddRange(htBuiltIn);
			allResult.AddRange(htLib);

			return allResult;
		}

		/// <summary>
		/// Polls every second until the library queue is empty, then removes the banner, reloads
		/// the items and stops.
		/// </summary>
		private void _incompleteTimer_Tick(object sender, System.EventArgs e)
		{
			ILanguageModelManager9 lmMan = SystemInstances.LanguageModelMgr as ILanguageModelManager9;
			Debug.Assert(lmMan != null);

			if (lmMan.PendingLibrariesInLoadQueue == 0)
			{
				ShowIncompleteIndication(false);
				UpdateItems();
				_incompleteTimer.Enabled = false;
			}
		}

		/// <summary>
		/// Searches again only when the chosen filter's Guid differs from the stored one, and
		/// stores the new Guid after the search.
		/// </summary>
		private void OnComboBoxTextSearchFilterSelectedValueChanged(object sender, EventArgs e)
		{
			Guid lastGuid = OptionsHelper.SelectedTextSearchFilter;
			TextSearchFilterItem item = _comboBoxFilterTextSearch.SelectedItem as TextSearchFilterItem;
			if (lastGuid != item.CategoryGuid)
			{
				UpdateTextSearch();
				OptionsHelper.SelectedTextSearchFilter = item.CategoryGuid;
			}
		}

		/// <summary>
		/// Applies a newly chosen variable filter. It is ignored while UpdateItems fills the combo
		/// and before Initialize. When the filter differs from the stored one, it is persisted per
		/// category, passed to a variables category and the item model is rebuilt. The previous
		/// item is reselected by name either way.
		/// </summary>
		private void OnComboBoxCategoryFilterSelectedValueChanged(object sender, EventArgs e)
		{
			if (_bInUpdateItems || _itemModel == null)
				return;

			String stItem = String.Empty;
			IInputAssistantItem item = SelectedCategoryViewItem;
			if (item != null)
				stItem = item.QualifiedName;

			try
			{
				// Update items
				_itemsView.BeginUpdate();
				Filter lastFilter = OptionsHelper.GetCategoryFilter(SelectedCategory);
				CategoryFilterItem filterItem = _comboBoxFilterCategories.SelectedItem as CategoryFilterItem;
				if (filterItem.Filter != lastFilter)
				{
					OptionsHelper.SetCategoryFilter(SelectedCategory, filterItem.Filter);
					IVariablesInputAssistantCategory2 category = SelectedCategory as IVariablesInputAssistantCategory2;
					if (category != null)
					{
						category.SetFilter(filterItem.Filter);
					}

					IInputAssistantCategory2 category2 = SelectedCategory as IInputAssistantCategory2;
					// flatListView ends up with the same value UpdateItems computes as
					// bStructuredView, and is passed to SetCategory in that position.
					bool flatListView = _structuredViewCheckBox.Checked;
					if (category2 != null && !flatListView && category2.GetFlag(CategoryFlags.CatFlagStructuredView))
						flatListView = true;

					_itemModel.SetCategory(SelectedCategory, flatListView, _assistantScope);
				}
			}
			finally
			{
				if (item != null)
					SelectItem(stItem);
				_itemsView.EndUpdate();
			}
		}
		/// <summary>
		/// Runs the model's search with the find text and the selected filter. The result label
		/// shows either the count or, when the search was aborted, a stopped message marked by the
		/// error provider. The first result is selected, or the documentation cleared. OK is
		/// enabled whenever there are results, and the wait cursor is reset in finally.
		/// </summary>
		private void UpdateTextSearch()
		{
			try
			{
				_textSearchView.BeginUpdate();
				this.Cursor = System.Windows.Forms.Cursors.WaitCursor;

				bool bAborted = false;
				TextSearchFilterItem item = _comboBoxFilterTextSearch.SelectedItem as TextSearchFilterItem;
				int nResults = _textSearchModel.Find(_findWhatTextBox.Text, item, out bAborted);

				if (bAborted)
				{
					_resultLabelTextSearch.Text = String.Format(PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "SearchStopped"), nResults);
					_errorProvider.SetError(_resultLabelTextSearch, _resultLabelTextSearch.Text);
				}
				else
				{
					_resultLabelTextSearch.Text = String.Format(PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ResultCount"), nResults);
					_errorProvider.SetError(_resultLabelTextSearch, null);
				}

				if (_textSearchView.Nodes.Count > 0)
				{
					TreeTableViewNode node = _textSearchView.GetViewNode(_textSearchModel.Sentinel.GetChild(0));
					Debug.Assert(node != null);
					node.Selected = true;
					node.Focus(0);
					node.EnsureVisible(0);
					_textSearchView.Nodes[0].Selected = true;
					_textSearchView.Nodes[0].Focus(0);
				}
				else
				{
					UpdateDocumentation(null);
				}

				_okButton.Enabled = _textSearchView.Nodes.Count > 0;
			}
			finally
			{
				this.Cursor = System.Windows.Forms.Cursors.Default;
				_textSearchView.EndUpdate();
			}
		}

		/// <summary>
		/// Every keystroke in the find box starts a new search.
		/// </summary>
		private void OnFindWhatTextBox_TextChanged(object sender, EventArgs e)
		{
			UpdateTextSearch();
		}

		private void _itemsViewImages_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (InsertIntoTarget())
				Close();
		}

		/// <summary>
		/// Rebuilds the item display for the selected category. The tree is structured when the
		/// check box or the category's flag asks for it. A variables category with the filter flag
		/// gets its filter combo rebuilt and restored. Image list categories switch to the
		/// owner-drawn list view. Afterwards the namespace box is disabled until an item selection
		/// re-enables it, and the structured box follows the category.
		/// </summary>
		private void UpdateItems()
		{
			if (_itemModel == null)
				return;

			IInputAssistantCategory category = null;
			try
			{
				_bInUpdateItems = true;
				category = SelectedCategory;
				IInputAssistantCategory2 category2 = category as IInputAssistantCategory2;

				bool bStructuredView = _structuredViewCheckBox.Checked;
				if (category2 != null && !bStructuredView && category2.GetFlag(CategoryFlags.CatFlagStructuredView))
					bStructuredView = true;
				this.Cursor = Cursors.WaitCursor;
				_itemsView.BeginUpdate();
				
				_itemsView.ShowRootLines = bStructuredView;

				// Special logic for variables category (display detail filters)
				IVariablesInputAssistantCategory2 varCat = category as IVariablesInputAssistantCategory2;
				Filter lastFilter = Filter.NoFilter;
				if (varCat != null && varCat.GetFlag(CategoryFlags.CatFlagVariableFilter))
				{
					_comboBoxFilterCategories.Items.Clear();
					CategoryFilterItem cfiNone = new CategoryFilterItem(Filter.NoFilter, SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "None"));
					_comboBoxFilterCategories.Items.Add(cfiNone);
					_comboBoxFilterCategories.Items.Add(new CategoryFilterItem(Filter.VarAll, SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "LocalVariables")));
					_comboBoxFilterCategories.Items.Add(new CategoryFilterItem(Filter.VarEditor, SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "GlobalVariables")));
					_comboBoxFilterCategories.Items.Add(new CategoryFilterItem(Filter.VarInput, SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Inputs")));
					_comboBoxFilterCategories.Items.Add(new CategoryFilterItem(Filter.VarOutput, SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Outputs")));
					_comboBoxFilterCategories.Items.Add(new CategoryFilterItem(Filter.VarIoMapping, SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Mappings")));
					_comboBoxFilterCategories.Items.Add(new CategoryFilterItem(Filter.VarParam, SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Parameter")));
					_comboBoxFilterCategories.Items.Add(new CategoryFilterItem(Filter.VarConstant, SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Constants")));
					_comboBoxFilterCategories.Items.Add(new CategoryFilterItem(Filter.VarDirectLocation, SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Address")));
					lastFilter = OptionsHelper.GetCategoryFilter(category);
					// "None" is selected first, so a stored filter missing from the list falls
					// back to it.
					_comboBoxFilterCategories.SelectedItem = cfiNone;
					foreach (CategoryFilterItem cfi in _comboBoxFilterCategories.Items)
					{
						if (cfi.Filter == lastFilter)
						{
							_comboBoxFilterCategories.SelectedItem = cfi;
							break;
						}
					}
					_labelFilterCategories.Visible = true;
					_comboBoxFilterCategories.Visible = true;
				}
				else
				{
					_labelFilterCategories.Visible = false;
					_comboBoxFilterCategories.Visible = false;
				}
				// A variables category without the filter flag still receives a filter,
				// Filter.NoFilter, so a filter set earlier does not linger.
				if (varCat != null)
				{
					varCat.SetFilter(lastFilter);
				}
				_itemModel.SetCategory(category, bStructuredView, _assistantScope);

				IInputAssistantImageListCategory listCategory = category as IInputAssistantImageListCategory;
				if (category != null && listCategory != null)
				{
					_itemsView.Visible = false;
					_itemsViewImages.Visible = true;
					_itemsViewImages.Items.Clear();

					// Clear Cache
					foreach (Image image in _ImageCache.Values)
					{
						image.Dispose();
					}
					_ImageCache.Clear();
					
					// Cached bitmaps and the name map belong to the previous category and are
					// discarded before the new items are added.
					_htImageItems.Clear();

					// Add dummy images
					if (_imageList1.Images.Count == 0)
					{
						_imageList1.Images.Add((Bitmap.FromHicon(SystemIcons.Information.Handle)));
						_imageList2.Images.Add((Bitmap.FromHicon(SystemIcons.Information.Handle)));
					}

					IInputAssistantItem[] items = category.GetItems(false, 0, Guid.Empty);
					foreach (IInputAssistantItem itemItem in items)
					{
						// Items of an image list category must implement IInputAssistantItem6, or
						// the cast throws. Their names must also be unique, because Hashtable.Add
						// throws on a duplicate key.
						IInputAssistantItem6 item = (IInputAssistantItem6)itemItem;

						_itemsViewImages.Items.Add(item.Name, 0);
						_htImageItems.Add(item.Name, item);
					}
				}
				else
				{
					_itemsView.Visible = true;
					_itemsViewImages.Visible = false;
				}
			}
			finally
			{
				_itemsView.EndUpdate();
				this.Cursor = Cursors.Default;
				_checkBoxInsertWithNamespace.Enabled = false;
				if (category != null)
				{
					// The structured box is disabled when the category forces a structured view,
					// because the layout is already fixed.
					bool bStructuredViewCheckBoxEnabled = category.EnableStructuredView;
					IInputAssistantCategory2 category2 = category as IInputAssistantCategory2;
					if (category2 != null && category2.GetFlag(CategoryFlags.CatFlagStructuredView))
					{
						bStructuredViewCheckBoxEnabled = false;
					}
					_structuredViewCheckBox.Enabled = bStructuredViewCheckBoxEnabled;
				}
				else
				{
					_structuredViewCheckBox.Enabled = false;
				}
				_bInUpdateItems = false;
			}
		}

		/// <summary>
		/// Walks the tree depth-first from node, or from the top level when node is null.
		/// Non-selectable nodes are expanded and descended into, and the first selectable node in
		/// visiting order is stored. nodeToSelect is only set while still null, so the caller
		/// passes null to obtain the first one.
		/// </summary>
		private void ExpandItems(TreeTableViewNode node, ref TreeTableViewNode nodeToSelect)
		{
			TreeTableViewNodeCollection nodes = (node != null) ? node.Nodes : _itemsView.Nodes;
			Debug.Assert(nodes != null);
			foreach (TreeTableViewNode viewNode in nodes)
			{
				InputAssistantItemNode modelNode = _itemsView.GetModelNode(viewNode) as InputAssistantItemNode;
				if (modelNode != null && modelNode.Item != null)
				{
					if (modelNode.Item.Selectable)
					{
						if (nodeToSelect == null)
						{
							nodeToSelect = viewNode;
						}
					}
					else
					{
						viewNode.Expand();
						ExpandItems(viewNode, ref nodeToSelect);
					}
				}
			}
		}

		/// <summary>
		/// Category of the first selected category node, or null when nothing is selected.
		/// </summary>
		private IInputAssistantCategory SelectedCategory
		{
			get
			{
				if (_categoryView.SelectedNodes.Count > 0)
				{
					TreeTableViewNode viewNode = _categoryView.SelectedNodes[0];
					InputAssistantCategoryNode modelNode = _categoryView.GetModelNode(viewNode) as InputAssistantCategoryNode;
					if (modelNode != null)
						return modelNode.Category;
				}
				return null;
			}
		}

		/// <summary>
		/// While the image list view is shown, its selection is looked up in _htImageItems by entry
		/// text. Otherwise the first selected tree node's item is returned, or null.
		/// </summary>
		private IInputAssistantItem SelectedCategoryViewItem
		{
			get
			{
				if (!_itemsView.Visible && _itemsViewImages.SelectedItems.Count > 0)
				{
					return _htImageItems[_itemsViewImages.SelectedItems[0].Text] as IInputAssistantItem6;
				}
				if (_itemsView.SelectedNodes.Count > 0)
				{
					TreeTableViewNode viewNode = _itemsView.SelectedNodes[0];
					InputAssistantItemNode modelNode = _itemsView.GetModelNode(viewNode) as InputAssistantItemNode;
					if (modelNode != null)
						return modelNode.Item;
				}
				return null;
			}
		}

		private IInputAssistantItem SelectedTextSearchItem
		{
			get
			{	
				TreeTableViewNode viewNode = _textSearchView.SelectedNodes.Count > 0 ? _textSearchView.SelectedNodes[0] : null;
				TextSearchItemNode modelNode = _textSearchView.GetModelNode(viewNode) as TextSearchItemNode;
				if (modelNode != null)
					return modelNode.Item;
				return null;
			}

		}

		private TextSearchItemNode SelectedTextSearchNode
		{
			get
			{	
				TreeTableViewNode viewNode = _textSearchView.SelectedNodes.Count > 0 ? _textSearchView.SelectedNodes[0] : null;
				return _textSearchView.GetModelNode(viewNode) as TextSearchItemNode;
			}
		}

		/// <summary>
		/// Finds the signatures an item could be called with. A signature item always yields its
		/// own signature, but true only if it is callable. A variable item yields its type's
		/// signature if callable. An access item yields every callable signature of a user-defined
		/// base type after condensing. Callers that inspect only the array can therefore see a
		/// non-callable signature from a signature item.
		/// </summary>
		private bool GetCallingSignatures(IInputAssistantItem item, out IPreCompileContext pcc, out ISignature[] signatures)
		{
			signatures = null;

			if (item is ISignatureInputAssistantItem)
			{
				pcc = ((ISignatureInputAssistantItem)item).PreCompileContext;

				ISignature sigSelected = ((ISignatureInputAssistantItem)item).Signature;
				signatures = new ISignature[] { sigSelected };
				if (IsSignatureCallable(pcc, sigSelected))
					return true;
			}
			else if (item is IVariableInputAssistantItem)
			{
				pcc = ((IVariableInputAssistantItem)item).PreCompileContext;
				IVariable varSelected = ((IVariableInputAssistantItem)item).Variable;
				IType typeSelected = (varSelected != null) ? varSelected.Type : null;
				ISignature sigOfVariableType = FindSignature(pcc, typeSelected);
				if (IsSignatureCallable(pcc, sigOfVariableType))
				{
					signatures = new ISignature[1] { sigOfVariableType };
					return true;
				}
				else
				{
					signatures = null;
					return false;
				}
			}
			else if (item is AccessInputAssistantItem)
			{
				pcc = ((AccessInputAssistantItem)item).PreCompileContext;
				IType baseType = ((AccessInputAssistantItem)item).BaseType;

				if (baseType != null && baseType.Class == TypeClass.Userdef)
				{
					ISignature[] methodSignatures = (pcc != null && baseType != null) ? pcc.FindSignature(baseType.ToString()) : null;
					methodSignatures = Common.CondenseSignatures(methodSignatures, _assistantScope);

					LList<ISignature> listCallableMethods = new LList<ISignature>();
					if (methodSignatures != null)
					{
						foreach (ISignature currentSignature in methodSignatures)
						{
							if (IsSignatureCallable(pcc, currentSignature))
								listCallableMethods.Add(currentSignature);
						}
					}

					if (listCallableMethods.Count > 0)
					{
						signatures = new ISignature[listCallableMethods.Count];
						listCallableMethods.CopyTo(signatures);	
						return true;
					}
				}

				signatures = null;
				return false;
			}
			else
			{
				pcc = null;
				signatures = null;
			}
			return false;
		}

		/// <summary>
		/// Resolves the signature behind a type. User-defined types are looked up globally, with
		/// dotted names going through their qualified name expression. Pointers and arrays recurse
		/// into their base when it is a pointer, an array or user-defined, so a pointer to an array
		/// of a user-defined type takes two recursive steps. Any other type yields null.
		/// </summary>
		public static ISignature FindSignature(IPreCompileContext pcc, IType type)
		{
			if (type == null)
				return null;
			switch (type.Class)
			{
				case TypeClass.Userdef:
					IUserdefType2 userType = type as IUserdefType2;
					string stTypeName = type.ToString();
					IPrecompileScope2 scope = pcc.CreatePrecompileScope(Guid.Empty) as IPrecompileScope2;
					if (scope == null)
						return null;

					// A dotted name without a qualified name expression falls through to the break
					// and returns null.
					if (stTypeName.Contains("."))
					{
						IQualifiedNameExpression nameExpr = userType.NameExpression as IQualifiedNameExpression;
						if (nameExpr != null)
							return scope.FindSignatureGlobal(nameExpr);
					}
					else
					{
						return scope.FindSignatureGlobal(stTypeName);
					}
					break;

				case TypeClass.Pointer:
					{
						IPointerType ptrType = type as IPointerType;
						switch (ptrType.Base.Class)
						{
							case TypeClass.Pointer:
							case TypeClass.Array:
								// Access possible to methods/properties of FB instances behind pointers/references
							case TypeClass.Userdef:
								return FindSignature(pcc, ptrType.Base);
						}
					}
					break;

				case TypeClass.Array:
					IArrayType arType = type as IArrayType;
					switch (arType.Base.Class)
					{
						case TypeClass.Pointer:
						case TypeClass.Array:
						case TypeClass.Userdef:
							return FindSignature(pcc, arType.Base);
					}
					break;
			}
			return null;
		}

		/// <summary>
		/// Actions, methods, functions, function blocks and programs are callable. A property
		/// counts only when it is a property call whose single input is a user-defined type
		/// resolving to exactly one function block.
		/// </summary>
		private bool IsSignatureCallable(IPreCompileContext pcc, ISignature signature)
		{
			if (signature != null)
			{
				switch (signature.POUType)
				{
					case Operator.Action:
					case Operator.Method:
					case Operator.Function:
					case Operator.FunctionBlock:
					case Operator.Program:
						return true;
					case Operator.Property:
						if (signature.GetFlag(SignatureFlag.PropertyCall))
						{
							IVariable[] inputs = signature.All;
							if (inputs != null && inputs.Length == 1 && inputs[0].Type != null && inputs[0].Type.Class == TypeClass.Userdef)
							{
								ISignature[] inputSignature = pcc.FindSignature(inputs[0].Type.ToString());
								if (inputSignature == null || inputSignature.Length != 1)
									return false;

								if (inputSignature[0].POUType == Operator.FunctionBlock)
									return true;
							}
						}
						return false;
					default:
						break;
				}
			}
			return false;
		}

		/// <summary>
		/// No signatures yields null and one yields that signature. With several, a modal prototype
		/// dialog owned by this form lets the user choose, and cancelling yields null.
		/// </summary>
		private ISignature SelectSignature(IPreCompileContext pcc, ISignature[] signatures, InputAssistantScope assistantScope)
		{
			if (signatures != null)
			{
				switch (signatures.Length)
				{
					case 0:
						return null;
					case 1:
						return signatures[0];
					default:
						SelectPrototypeDialog dialog = new SelectPrototypeDialog();
						dialog.Initialize(pcc, signatures, assistantScope);
						if (dialog.ShowDialog(this) == DialogResult.OK)
							return dialog.SelectedSignature;
						break;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the method named exactly "FB_INIT" (an ordinal, case-sensitive comparison) among
		/// all methods of the function block in the context's application. It returns null when the
		/// signature is not an ISignature2, when pcc is null, or when no such method exists.
		/// </summary>
		private ISignature FindFBInitSignature(ISignature signFB, IPreCompileContext pcc)
		{
			if (signFB == null || pcc == null || !(signFB is ISignature2))
				return null;

			ILanguageModelManager9 lmMan = SystemInstances.LanguageModelMgr as ILanguageModelManager9;
			ISignature[] arrayMethodsInfo = lmMan.GetAllMethods(signFB as ISignature2, pcc.ApplicationGuid);

			foreach (ISignature sign in arrayMethodsInfo)
			{
				if (sign.Name == "FB_INIT")
					return sign;
			}

			return null;
		}
	}
}
