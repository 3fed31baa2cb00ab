/*
 * Shows the messages held in the shared message storage as a dockable tree-table view, with a
 * category combo box, toggles for errors, warnings and other messages, a delete button, and a
 * separate panel for the single precompile message. A MessageListModel sits between the storage
 * and the tree table. A 500 ms timer has it process its queue, then refreshes the button counts,
 * the precompile panel and the frame caption. The combo box and the model's category update each
 * other, and a flag stops the two handlers from calling back into each other. Next/previous
 * navigation walks the top-level nodes with wrap-around, and a small factory creates the view and
 * publishes its type guid.
 */
using System;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.PInvoke;

namespace PELTELOR.ElreVia.MessageView
{
	/////////////////////////////////////////////////////////////////////////////
	/// <summary>Message view.</summary>
	[AssociatedOnlineHelpTopic("core.MessageView.View.chm::/Messages.htm")]
	public class MessageView : UserControl, IView2
	{
		/// <summary>
		/// Guid of the standard copy command, the only command this view accepts; executing it puts
		/// the model's text on the clipboard.
		/// </summary>
		private static readonly Guid GUID_EDITCOPY = new Guid("{E76B8E0B-9247-41e7-93D5-80FE36AF9449}");
		/// <summary>
		/// Format patterns read once from resources; UpdateShowButtons fills each with the model's
		/// matching count for the toolbar button text.
		/// </summary>
		private static readonly string ERROR_COUNT_PATTERN   = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ErrorCount");
		private static readonly string WARNING_COUNT_PATTERN = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "WarningCount");
		private static readonly string MESSAGE_COUNT_PATTERN = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "MessageCount");
		/// <summary>
		/// Bitmaps are built once and kept, so SetLabelImage's reference comparison sees the same
		/// instance on every tick and leaves the label alone.
		/// </summary>
		private static readonly Bitmap ERROR_BITMAP = Bitmap.FromHicon(SystemInstances.Engine.ResourceManager.GetIcon(typeof(MessageView), "PELTELOR.ElreVia.MessageView.Resources.Error.ico").Handle);
		private static readonly Bitmap WARNING_BITMAP = Bitmap.FromHicon(SystemInstances.Engine.ResourceManager.GetIcon(typeof(MessageView), "PELTELOR.ElreVia.MessageView.Resources.Warning.ico").Handle);
		private static readonly Bitmap OK_BITMAP = Bitmap.FromHicon(SystemInstances.Engine.ResourceManager.GetIcon(typeof(MessageView), "PELTELOR.ElreVia.MessageView.Resources.OK.ico").Handle);
		/// <summary>
		/// Categories whose type guid matches this one never reach the combo box; their message is
		/// shown in the precompile panel instead, and Caption leaves them out of its counts.
		/// </summary>
		private static readonly Guid GUID_PRECOMPILEMESSAGECATEGORY = new Guid("{217bc73e-759b-4a3c-bfa1-991c938a6541}");
		/// <summary>
		/// Model shared with the tree table; its events drive flashing, redraw suspension and combo
		/// box sync.
		/// </summary>
		private MessageListModel _model = new MessageListModel();
		/// <summary>
		/// Combo box item currently shown; its SelectedRow records the focused row when the user
		/// switches to another category.
		/// </summary>
		private MessageCategoryItem _selectedCategory = null;
		/// <summary>
		/// True while OnCategoryChanged sets the combo box, so the SelectedIndexChanged this raises
		/// does not select the category in the model again.
		/// </summary>
		private bool _bProgrammaticSelectionChanged = false;
		private TreeTableView _treeTableView;
		private Label _precompileLabel;
		private Label _precompileIconLabel;
		private Panel _precompilePanel;
		private System.Windows.Forms.LinkLabel _precompileLinkLabel;
		private Timer _timer;
		private ToolStrip _toolStrip;
		private ToolStripComboBox _categoryComboBox;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripButton _showErrorsButton;
		private ToolStripButton _showWarningsButton;
		private ToolStripButton _showMessagesButton;
		private ToolStripSeparator toolStripSeparator2;
		private ToolStripButton _deleteButton;
		private System.ComponentModel.IContainer components;

	/////////////////////////////////////////////////////////////////////////////
	/// <summary>Creates an instance.</summary>
	public MessageView()
		{
			// Required to Windows Forms Designer support.
			InitializeComponent();

			// Hook up our message list item model.
			_treeTableView.Model = _model;

			_toolStrip.Renderer = new PELTELOR.ElreVia.Controls.Common.ProfessionalToolStripRenderer();

			// MessagesAdded flashes the view and selects the last row, the lengthy-operation pair
			// brackets redraws, and CategoryChanged mirrors the model's category into the combo
			// box.
			_model.MessagesAdded += new EventHandler<MessagesAddedEventArgs>(OnMessageAdded);
			_model.BeginLengthyOperation += new EventHandler(OnBeginLengthyOperation);
			_model.EndLengthyOperation += new EventHandler(OnEndLengthyOperation);
			_model.CategoryChanged += new EventHandler(OnCategoryChanged);
			_categoryComboBox.SelectedIndexChanged += new EventHandler(OnCategoryComboBoxSelectedIndexChanged);
			_treeTableView.ColumnWidthChanged += new EventHandler(OnColumnWidthChanged);
		}

		/// <summary>
		/// Any two MessageView instances compare equal, whatever their state.
		/// </summary>
		public override bool Equals(object obj)
		{
			MessageView other = obj as MessageView;
			return (other != null);
		}

		/// <summary>
		/// Every instance returns its type's hash, so instances that compare equal also hash alike.
		/// </summary>
		public override int GetHashCode()
		{
			return GetType().GetHashCode();
		}

		#region Help
		/////////////////////////////////////////////////////////////////////////////
		/// <summary>Jumps to the source position.</summary>
		public void GotoSourcePosition()
		{
			// Works on the focused node rather than the selection, and does nothing when that
			// node's model node is not a MessageItem.
			TreeTableViewNode focusedNode = _treeTableView.FocusedNode;
			MessageItem focusedItem = _treeTableView.GetModelNode(focusedNode) as MessageItem;
			if(focusedItem != null)
			{
				focusedItem.GotoSourcePosition();
			}
		}

		/////////////////////////////////////////////////////////////////////////////
		/// <summary>Checks if source position can be jumped to.</summary>
		public bool CanGotoSourcePosition()
		{
			TreeTableViewNode focusedNode = _treeTableView.FocusedNode;
			MessageItem focusedItem = _treeTableView.GetModelNode(focusedNode) as MessageItem;
			if(focusedItem == null)
				return false;

			// Without a focused MessageItem the command is unavailable.
			return focusedItem.CanGotoSourcePosition();
		}

		/////////////////////////////////////////////////////////////////////////////
		/// <summary>Jumps to next source position that can be jumped to.</summary>
		public void NextMessage()
		{
			// The selection is cleared before the new node is selected, so only one row ends up
			// selected. Focus is set before GotoSourcePosition because that method reads
			// FocusedNode.
			TreeTableViewNode next = NextBrowsableNode;
			if(next != null)
			{
				DeselectAll();

				next.Selected = true;
				next.Focus();
				next.EnsureVisible();

				GotoSourcePosition();
			}
		}

		/////////////////////////////////////////////////////////////////////////////
		/// <summary>Checks if there is a next source position that can be jumped to.</summary>
		public bool CanNextMessage()
		{
			// Shares the wrap-around search with NextMessage, so the command is enabled exactly
			// when NextMessage would move.
			return (NextBrowsableNode != null);
		}

		/////////////////////////////////////////////////////////////////////////////
		/// <summary>Jumps to previous source position that can be jumped to.</summary>
		public void PrevMessage()
		{
			// Mirror of NextMessage, stepping backwards.
			TreeTableViewNode prev = PrevBrowsableNode;
			if(prev != null)
			{
				DeselectAll();

				prev.Selected = true;
				prev.Focus();
				prev.EnsureVisible();

				GotoSourcePosition();
			}
		}

		/////////////////////////////////////////////////////////////////////////////
		/// <summary>Checks if there is a previous source position that can be jumped to.</summary>
		public bool CanPrevMessage()
		{
			return (PrevBrowsableNode != null);
		}

		/// <summary>
		/// Deselects from a snapshot array, so changing each node's Selected flag cannot disturb
		/// the enumeration of SelectedNodes.
		/// </summary>
		private void DeselectAll()
		{
			TreeTableViewNode[] selectedNodes = new TreeTableViewNode[_treeTableView.SelectedNodes.Count];
			_treeTableView.SelectedNodes.CopyTo(selectedNodes, 0);
			foreach(TreeTableViewNode node in selectedNodes)
			{
				node.Selected = false;
			}
		}

		/// <summary>
		/// Steps forward from the focused node. After the last node it wraps to Nodes[0], and it
		/// returns the first node whose item can go to a source position. It returns null when
		/// nothing is focused, when the list is empty, or when the walk comes back to the focused
		/// node. Example: nodes A, B and C with B focused, and only A browsable: C fails, the walk
		/// wraps to A, and A is returned.
		/// </summary>
		private TreeTableViewNode NextBrowsableNode
		{
			get
			{
				TreeTableViewNode focusedNode = _treeTableView.FocusedNode;
				TreeTableViewNode node = (focusedNode != null) ? focusedNode.NextNode : null;
				if(_treeTableView.Nodes.Count > 0 && focusedNode != null)
				{
					for(;;)
					{
						if(node == null)
							node = _treeTableView.Nodes[0];

						if(node == focusedNode)
							return null;

						MessageItem item = _treeTableView.GetModelNode(node) as MessageItem;
						// Each node is expected to map to a MessageItem; the assert checks this
						// only in debug builds.
						Debug.Assert(item != null);
						if(item.CanGotoSourcePosition())
							return node;

						node = node.NextNode;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Same search as NextBrowsableNode in reverse, wrapping from the first node to the last.
		/// Example: A, B and C with B focused and only C browsable: A fails, the walk wraps to C,
		/// and C is returned.
		/// </summary>
		private TreeTableViewNode PrevBrowsableNode
		{
			get
			{
				TreeTableViewNode focusedNode = _treeTableView.FocusedNode;
				TreeTableViewNode node = (focusedNode != null) ? focusedNode.PrevNode : null;
				if(_treeTableView.Nodes.Count > 0 && focusedNode != null)
				{
					for(;;)
					{
						if(node == null)
							node = _treeTableView.Nodes[_treeTableView.Nodes.Count - 1];

						if(node == focusedNode)
							return null;

						MessageItem item = _treeTableView.GetModelNode(node) as MessageItem;
						Debug.Assert(item != null);
						if(item.CanGotoSourcePosition())
							return node;

						node = node.PrevNode;
					}
				}
				return null;
			}
		}
		#endregion

		#region UserControl overrides.
		/////////////////////////////////////////////////////////////////////////////
		/// <summary>Handles when the control is being disposed.</summary>
		/// <param name="disposing">Whether the call came from Dispose.</param>
		protected override void Dispose(bool disposing)
		{
			// The components container owns the timer, so disposing it also stops the ticks.
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/////////////////////////////////////////////////////////////////////////////
		/// <summary>Handles when the control is being loaded.</summary>
		/// <param name="e">Arguments for the event.</param>
		protected override void OnLoad(EventArgs e)
		{
			// Clears the link text and sets the combo box UI, then restores column widths. Last,
			// it adds the categories already in storage; later ones arrive through the
			// CategoryAdded event.
			base.OnLoad(e);

			// Clear this bogus label, which the designer refuses to set to empty.
			_precompileLinkLabel.Text = string.Empty;

			// Switch the combobox to the extended user interface.
			const int CB_SETEXTENDEDUI = 0x0155;
			// With extended UI on, the down-arrow key opens the drop-down list instead of stepping
			// through the items.
			User32.SendMessage(_categoryComboBox.ComboBox.Handle, CB_SETEXTENDEDUI, 1, 0);

			// Uses the saved widths; this has no effect unless the handle already exists.
			UpdateColumnWidths(true);

			// Add message categories.
			foreach(IMessageCategory category in SystemInstances.MessageStorage.Categories)
			{
				// Each added category selects itself, so once the loop ends the last
				// non-precompile category is the one shown.
				OnCategoryAdded(category);
			}
		}

		/////////////////////////////////////////////////////////////////////////////
		/// <summary>Handles when the control is being created.</summary>
		/// <param name="e">Arguments for the event.</param>
		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			// The storage handler is attached only while a window handle exists and detached in
			// OnHandleDestroyed. Removing with a new delegate works because delegates compare
			// equal by target and method.
			SystemInstances.MessageStorage.CategoryAdded += new MessageCategoryEventHandler(OnCategoryAdded);
		}

		/////////////////////////////////////////////////////////////////////////////
		/// <summary>Handles when the control is being destroyed.</summary>
		/// <param name="e">Arguments for the event.</param>
		protected override void OnHandleDestroyed(EventArgs e)
		{
			base.OnHandleDestroyed(e);
			SystemInstances.MessageStorage.CategoryAdded -= new MessageCategoryEventHandler(OnCategoryAdded);
		}
		#endregion

		#region TreeTableView setup
		/// <summary>
		/// Column 0 takes whatever width is left, with at least 240. Example: a view 800 wide, a
		/// 17-pixel scrollbar, 3D borders of 2, column 1 at 32 and columns 2–4 at 120 each: 800 −
		/// 17 − 4 − 32 − 360 = 387. On the initial pass, columns 2–4 get their saved widths, with
		/// at least 120 each.
		/// </summary>
		private void UpdateColumnWidths(bool bInitial)
		{
			if(this.IsHandleCreated)
			{
				if(bInitial)
				{
					_treeTableView.Columns[1].Width = 32;
					_treeTableView.Columns[2].Width = Math.Max(120, OptionsHelper.ProjectColumnWidth);
					_treeTableView.Columns[3].Width = Math.Max(120, OptionsHelper.ObjectColumnWidth);
					_treeTableView.Columns[4].Width = Math.Max(120, OptionsHelper.PositionColumnWidth);
				}

				_treeTableView.Columns[0].Width = Math.Max(240, _treeTableView.Width
					- SystemInformation.VerticalScrollBarWidth
					- (2 * SystemInformation.Border3DSize.Width)
					- _treeTableView.Columns[1].Width
					- _treeTableView.Columns[2].Width
					- _treeTableView.Columns[3].Width
					- _treeTableView.Columns[4].Width);
			}
		}

		/// <summary>
		/// Saves the widths of columns 2–4 to the options for the next load, and resets column 1 to
		/// 32 after any resize.
		/// </summary>
		private void OnColumnWidthChanged(object sender, EventArgs e)
		{
			OptionsHelper.ProjectColumnWidth = _treeTableView.Columns[2].Width;
			OptionsHelper.ObjectColumnWidth = _treeTableView.Columns[3].Width;
			OptionsHelper.PositionColumnWidth = _treeTableView.Columns[4].Width;
			_treeTableView.Columns[1].Width = 32;
		}
		#endregion

		/////////////////////////////////////////////////////////////////////////////
		/// <summary>Initializes the control.</summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MessageView));
			this._treeTableView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
			this._precompileLabel = new System.Windows.Forms.Label();
			this._precompileIconLabel = new System.Windows.Forms.Label();
			this._precompilePanel = new System.Windows.Forms.Panel();
			this._precompileLinkLabel = new System.Windows.Forms.LinkLabel();
			this._timer = new System.Windows.Forms.Timer(this.components);
			this._toolStrip = new System.Windows.Forms.ToolStrip();
			this._categoryComboBox = new System.Windows.Forms.ToolStripComboBox();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this._showErrorsButton = new System.Windows.Forms.ToolStripButton();
			this._showWarningsButton = new System.Windows.Forms.ToolStripButton();
			this._showMessagesButton = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this._deleteButton = new System.Windows.Forms.ToolStripButton();
			this._precompilePanel.SuspendLayout();
			this._toolStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// _treeTableView
			// 
			this._treeTableView.BackColor = System.Drawing.SystemColors.Window;
			this._treeTableView.BorderStyle = BorderStyle.Fixed3D;
			resources.ApplyResources(this._treeTableView, "_treeTableView");
			this._treeTableView.DoNotShrinkColumnsAutomatically = false;
			this._treeTableView.ForceFocusOnClick = false;
			this._treeTableView.GridLines = true;
			this._treeTableView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this._treeTableView.HideSelection = true;
			this._treeTableView.ImmediateEdit = false;
			this._treeTableView.Indent = 20;
			this._treeTableView.KeepColumnWidthsAdjusted = false;
			this._treeTableView.Model = null;
			this._treeTableView.MultiSelect = false;
			this._treeTableView.Name = "_treeTableView";
			this._treeTableView.OpenEditOnDblClk = false;
			this._treeTableView.ReadOnly = false;
			this._treeTableView.Scrollable = true;
			this._treeTableView.ShowLines = true;
			this._treeTableView.ShowPlusMinus = true;
			this._treeTableView.ShowRootLines = false;
			this._treeTableView.SizeChanged += new EventHandler(OnTreeTableViewSizeChanged);
			this._treeTableView.DoubleClick += new EventHandler(OnTreeTableViewDoubleClick);
			this._treeTableView.MouseDown += new MouseEventHandler(OnTreeTableViewMouseDown);
			this._treeTableView.MouseUp += new MouseEventHandler(OnTreeTableViewMouseUp);
			// 
			// _precompileLabel
			// 
			resources.ApplyResources(this._precompileLabel, "_precompileLabel");
			this._precompileLabel.Name = "_precompileLabel";
			// 
			// _precompileIconLabel
			// 
			resources.ApplyResources(this._precompileIconLabel, "_precompileIconLabel");
			this._precompileIconLabel.Name = "_precompileIconLabel";
			// 
			// _precompilePanel
			// 
			this._precompilePanel.Controls.Add(this._precompileLinkLabel);
			this._precompilePanel.Controls.Add(this._precompileIconLabel);
			this._precompilePanel.Controls.Add(this._precompileLabel);
			resources.ApplyResources(this._precompilePanel, "_precompilePanel");
			this._precompilePanel.Name = "_precompilePanel";
			// 
			// _precompileLinkLabel
			// 
			resources.ApplyResources(this._precompileLinkLabel, "_precompileLinkLabel");
			this._precompileLinkLabel.Name = "_precompileLinkLabel";
			this._precompileLinkLabel.TabStop = true;
			this._precompileLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this._precompileLinkLabel_LinkClicked);
			// 
			// _timer
			// 
			this._timer.Enabled = true;
			this._timer.Interval = 500;
			this._timer.Tick += new System.EventHandler(this.OnTimerTick);
			// 
			// _toolStrip
			// 
			this._toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this._toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._categoryComboBox,
            this.toolStripSeparator1,
            this._showErrorsButton,
            this._showWarningsButton,
            this._showMessagesButton,
            this.toolStripSeparator2,
            this._deleteButton});
			resources.ApplyResources(this._toolStrip, "_toolStrip");
			this._toolStrip.Name = "_toolStrip";
			// 
			// _categoryComboBox
			// 
			this._categoryComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._categoryComboBox.Name = "_categoryComboBox";
			resources.ApplyResources(this._categoryComboBox, "_categoryComboBox");
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
			// 
			// _showErrorsButton
			// 
			resources.ApplyResources(this._showErrorsButton, "_showErrorsButton");
			this._showErrorsButton.Name = "_showErrorsButton";
			this._showErrorsButton.Click += new System.EventHandler(this.OnShowErrorsButtonClick);
			// 
			// _showWarningsButton
			// 
			resources.ApplyResources(this._showWarningsButton, "_showWarningsButton");
			this._showWarningsButton.Name = "_showWarningsButton";
			this._showWarningsButton.Click += new System.EventHandler(this.OnShowWarningsButtonClick);
			// 
			// _showMessagesButton
			// 
			resources.ApplyResources(this._showMessagesButton, "_showMessagesButton");
			this._showMessagesButton.Name = "_showMessagesButton";
			this._showMessagesButton.Click += new System.EventHandler(this.OnShowMessagesButtonItemClick);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
			// 
			// _deleteButton
			// 
			this._deleteButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			resources.ApplyResources(this._deleteButton, "_deleteButton");
			this._deleteButton.Name = "_deleteButton";
			this._deleteButton.Click += new System.EventHandler(this.OnDeleteButtonClick);
			// 
			// MessageView
			// 
			this.Controls.Add(this._treeTableView);
			this.Controls.Add(this._precompilePanel);
			this.Controls.Add(this._toolStrip);
			resources.ApplyResources(this, "$this");
			this.Name = "MessageView";
			this._precompilePanel.ResumeLayout(false);
			this._toolStrip.ResumeLayout(false);
			this._toolStrip.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#region Implementation of IView
		/// <summary>
		/// Copy is the only standard command handled.
		/// </summary>
		public bool CanExecuteStandardCommand(Guid commandGuid)
		{
			return (commandGuid == GUID_EDITCOPY);
		}

		public Control Control
		{
			get
			{
				return this;
			}
		}

		public Control[] Panes
		{
			get
			{
				// The tree table and the combo box's inner ComboBox are the focusable panes.
				return(new Control[] { _treeTableView, _categoryComboBox.ComboBox });
			}
		}

		public Icon LargeIcon
		{
			get
			{
				return(SmallIcon);
			}
		}

		public string Caption
		{
			get
			{
				// Counts come straight from storage across all non-precompile categories, so the
				// filter toggles and the chosen category do not change the caption.
				int nErrors = 0;
				int nWarnings = 0;
				int nMessages = 0;
				IMessageCategory[] categories = SystemInstances.MessageStorage.Categories;
				if(categories != null)
				{
					foreach(IMessageCategory category in categories)
					{
						if(!MessageListModel.IsPrecompileMessageCategory(category))
						{
							IMessage[] messages = SystemInstances.MessageStorage.GetMessages(category);
							if(messages != null)
							{
								foreach(IMessage message in messages)
								{
									// Severity values are compared exactly: FatalError or Error
									// counts as an error, and Warning as a warning. Information
									// reaches nMessages++ through the break; every other value,
									// including the combined flags, skips the message through
									// continue.
									switch(message.Severity)
									{
									case Severity.FatalError | Severity.Error:
										continue;
									case Severity.FatalError:
									case Severity.Error:
										nErrors++;
										continue;
									case Severity.Warning:
										nWarnings++;
										continue;
									case Severity.Information:
										break;
									default:
										continue;
									}

									nMessages++;
								}
							}
						}
					}
				}

				// The three counts fill the caption format in the order errors, warnings,
				// messages.
				return string.Format(Strings.MessageView_Caption2, nErrors, nWarnings, nMessages);
			}
		}

		public string Description
		{
			get
			{
				return Caption;
			}
		}

		public DockingPosition DefaultDockingPosition
		{
			get
			{
				return DockingPosition.Bottom;
			}
		}

		public void ExecuteStandardCommand(Guid commandGuid)
		{
			if(commandGuid == GUID_EDITCOPY)
			{
				// The copied text is the model's string form. The second argument keeps the data
				// on the clipboard after the application exits.
				string stText = this._model.ToString();
				Clipboard.SetDataObject(stText, true);
			}
		}

		public Icon SmallIcon
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.MessageView.Resources.MessageViewSmall.ico");
			}
		}

		public DockingPosition PossibleDockingPositions
		{
			get
			{
				// The view can float or dock at the top or bottom; it starts docked at the bottom.
				return DockingPosition.Float | DockingPosition.Top | DockingPosition.Bottom;
			}
		}
		#endregion

		internal void SelectCategory(IMessageCategory category)
		{
			_model.SelectCategory(category);
		}

		/// <summary>
		/// Wraps the category in a new combo item and selects it. The selection handler then shows
		/// it in the model, so the newest category becomes the current one.
		/// </summary>
		private void OnCategoryAdded(IMessageCategory category)
		{
			Debug.Assert(category != null);

			if(TypeGuidAttribute.FromObject(category).Guid == GUID_PRECOMPILEMESSAGECATEGORY)
				return;

			MessageCategoryItem item = new MessageCategoryItem(category);
			_categoryComboBox.Items.Add(item);
			_categoryComboBox.SelectedItem = item;
		}

		private void OnCategoryComboBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			// Ignores changes caused by OnCategoryChanged.
			if(_bProgrammaticSelectionChanged)
				return;

			if(_selectedCategory != null)
			{
				// save row
				TreeTableViewNode focusedNode = _treeTableView.FocusedNode;
				// The focused row index, or -1 when nothing is focused, is stored on the category
				// being left.
				int nRow = (focusedNode != null) ? _treeTableView.GetRowOfNode(focusedNode) : -1;
				_selectedCategory.SelectedRow = nRow;
			}

			_selectedCategory = _categoryComboBox.SelectedItem as MessageCategoryItem;
			if (_selectedCategory != null)
			{
				// The stored row is restored only when it lies within the visible rows after the
				// switch. For example, a saved row of 5 is dropped if the new list shows only 3
				// rows.
				_model.SelectCategory(_selectedCategory.MessageCategory);

				// restore row
				if (_selectedCategory.SelectedRow >= 0 && _selectedCategory.SelectedRow < _treeTableView.VisibleRowCount)
				{
					TreeTableViewNode nodeSelected = _treeTableView.GetNodeAtRow(_selectedCategory.SelectedRow);
					nodeSelected.Selected = true;
					nodeSelected.Focus();
				}
			}
			else
			{
				// With no item selected, the model is cleared to no category.
				_model.SelectCategory(null);
			}
		}

		/// <summary>
		/// Mirrors the model's category into the combo box. The flag suppresses the resulting
		/// selection event, and the finally block clears it even when the assignment throws.
		/// Exceptions from these updates are swallowed.
		/// </summary>
		private void OnCategoryChanged(object sender, EventArgs e)
		{
			try
			{
				_bProgrammaticSelectionChanged = true;

				if(_model.Category != null)
				{
					_selectedCategory = new MessageCategoryItem(_model.Category);
					_categoryComboBox.SelectedItem = _selectedCategory;
				}
				else
				{
					_selectedCategory = null;
					// Index -1 leaves the combo box with no selection.
					_categoryComboBox.SelectedIndex = -1;
				}
			}
			catch
			{
			}
			finally
			{
				_bProgrammaticSelectionChanged = false;
			}
		}

		private void OnMessageAdded(object sender, MessagesAddedEventArgs e)
		{
			// Opens the view through the factory's guid on every batch. Flashing happens only when
			// a countable message arrived and the frame supports IFrame9.
			IView view = SystemInstances.Engine.Frame.OpenView(MessageViewFactory.TypeGuid, null);
			if(e.CountableMessageHasBeenAdded && view != null && SystemInstances.Engine.Frame is IFrame9)
			{
				((IFrame9)SystemInstances.Engine.Frame).FlashView(view);
			}

			// VisibleRowCount − 1 is the last row, and an empty list gives -1, which skips the
			// selection.
			int nRow = _treeTableView.VisibleRowCount - 1;
			TreeTableViewNode nodeSelected = (nRow >= 0) ? _treeTableView.GetNodeAtRow(nRow) : null;
			if (nodeSelected != null)
			{
				nodeSelected.Selected = true;
				nodeSelected.Focus();
				nodeSelected.EnsureVisible();
			}
		}

		private void OnTreeTableViewSizeChanged(object sender, EventArgs e)
		{
			UpdateColumnWidths(false);
		}

		private void OnTreeTableViewDoubleClick(object sender, EventArgs e)
		{
			GotoSourcePosition();
		}

		private void OnTreeTableViewMouseUp(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
			{
				// The menu appears at the click point, given in the tree table's coordinates.
				SystemInstances.Engine.Frame.DisplayContextMenu(Guid.Empty, null, null, _treeTableView, new Point(e.X, e.Y));
			}
		}

		private void OnBeginLengthyOperation(object sender, EventArgs e)
		{
			// BeginUpdate and EndUpdate are paired by the model's begin and end events, which
			// suspend redrawing during bulk changes.
			_treeTableView.BeginUpdate();
		}

		private void OnEndLengthyOperation(object sender, EventArgs e)
		{
			_treeTableView.EndUpdate();
		}

		private void UpdateShowButtons()
		{
			// Each button shows its count, and its checked state follows whether that severity is
			// visible in the model.
			SetButtonState(_showErrorsButton, string.Format(ERROR_COUNT_PATTERN, _model.ErrorCount), _model.ErrorsVisible);
			SetButtonState(_showWarningsButton, string.Format(WARNING_COUNT_PATTERN, _model.WarningCount), _model.WarningsVisible);
			SetButtonState(_showMessagesButton, string.Format(MESSAGE_COUNT_PATTERN, _model.MessageCount), _model.MessagesVisible);
		}

		/// <summary>
		/// Picks the icon from the precompile message's severity and builds the link text from the
		/// item's values 0, 3 and 4. Text longer than 128 characters is cut and given "..." (200
		/// characters become 131). Project and position are appended only when both are non-empty.
		/// </summary>
		private void UpdatePrecompileMessage()
		{
			if(_model.PrecompileMessageItem != null)
			{
				Bitmap bitmap;
				switch(_model.PrecompileMessageItem.Message.Severity)
				{
				case Severity.FatalError:
				case Severity.Error:
					bitmap = ERROR_BITMAP;
					break;

				case Severity.Warning:
					bitmap = WARNING_BITMAP;
					break;

				case Severity.Information:
					bitmap = OK_BITMAP;
					break;

				default:
					bitmap = null;
					break;
				}
				const int MAX_LINK_LABEL_LENGTH = 128;
				string stText = (string) 
					((IconLabelTreeTableViewCellData) _model.PrecompileMessageItem.GetValue(0)).Label;
				string stProject = (string)_model.PrecompileMessageItem.GetValue(3);
				string stPosition = (string)_model.PrecompileMessageItem.GetValue(4);
				if(stText.Length > MAX_LINK_LABEL_LENGTH)
				{
					stText = stText.Substring(0, MAX_LINK_LABEL_LENGTH) + "...";
				}
				string labelText;
				if(stProject != string.Empty && stPosition != string.Empty)
				{
					labelText = string.Format("{0} ({1}, {2})", stText, stProject, stPosition);
				}
				else
				{
					labelText = stText;
				}
				SetLabelImage(_precompileIconLabel, bitmap);
				SetLinkLabelText(_precompileLinkLabel, labelText);
			}
			else
			{
				// Without a precompile item, the panel shows the OK icon and text.
				SetLabelImage(_precompileIconLabel, OK_BITMAP);
				SetLinkLabelText(_precompileLinkLabel, "OK");
			}
		}

		/// <summary>
		/// Writes only differing values, so the twice-a-second refresh leaves unchanged buttons
		/// alone.
		/// </summary>
		private static void SetButtonState(ToolStripButton button, string stText, bool bChecked)
		{
			if(button.Text != stText)
				button.Text = stText;
			if(button.Checked != bChecked)
				button.Checked = bChecked;
		}

		private static void SetLinkLabelText(System.Windows.Forms.LinkLabel linkLabel, string stText)
		{
			// Same compare-then-set rule for the link text.
			if(linkLabel.Text != stText)
				linkLabel.Text = stText;
		}

		private static void SetLabelImage(Label label, Image image)
		{
			// Reference comparison; this is why the bitmaps are static.
			if(label.Image != image)
				label.Image = image;
		}

		private void OnShowErrorsButtonClick(object sender, System.EventArgs e)
		{
			// After the filter flag flips, the current category is selected again so the model's
			// list reflects the new filter.
			_model.ErrorsVisible = !_model.ErrorsVisible;
			_model.SelectCategory(_model.Category);
		}

		private void OnShowWarningsButtonClick(object sender, System.EventArgs e)
		{
			_model.WarningsVisible = !_model.WarningsVisible;
			_model.SelectCategory(_model.Category);
		}

		private void OnShowMessagesButtonItemClick(object sender, System.EventArgs e)
		{
			_model.MessagesVisible = !_model.MessagesVisible;
			_model.SelectCategory(_model.Category);
		}

		private void _precompileLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// Jumps only when a precompile item exists and reports a reachable source position.
			if(_model.PrecompileMessageItem != null && _model.PrecompileMessageItem.CanGotoSourcePosition())
			{
				_model.PrecompileMessageItem.GotoSourcePosition();
			}
		}

		private void OnTimerTick(object sender, System.EventArgs e)
		{
			// Processes the queue first, so the counts, precompile text and caption drawn after it
			// reflect the newest messages. UpdateCaption reads this view's Caption.
			_model.ProcessMessageQueue();
			UpdateShowButtons();
			UpdatePrecompileMessage();
			SystemInstances.Engine.Frame.UpdateCaption(this);
		}

		private void OnTreeTableViewMouseDown(object sender, MouseEventArgs e)
		{
			// Only a left click in column 1, the fixed 32-pixel column, on a message with a
			// details handler invokes that handler.
			if(e.Button != MouseButtons.Left)
				return;

			int nColumn;
			TreeTableViewNode node = _treeTableView.GetNodeAt(e.X, e.Y, out nColumn);
			if(node == null || nColumn != 1)
				return;

			MessageItem item = _treeTableView.GetModelNode(node) as MessageItem;
			if(item == null)
				return;

			// Messages that are not IMessage3 have no details handler and are ignored.
			IMessage3 message = item.Message as IMessage3;
			if(message == null || message.DetailsHandler == null)
				return;

			try
			{
				message.DetailsHandler(message, message.DetailsHandlerData);
			}
			catch
			{ // Don't propagate exceptions from our callback.
			}
		}

		private void OnDeleteButtonClick(object sender, EventArgs e)
		{
			// Clears the current category's messages in the storage itself; without a category,
			// nothing happens.
			if(_model.Category != null)
				SystemInstances.MessageStorage.ClearMessages(_model.Category);
		}

		public bool CollapseByDefault
		{
		  get
		  {
			return true;
		  }
		}
	}


	/////////////////////////////////////////////////////////////////////////////
	/// <summary>Factory for the message view.</summary>
	[TypeGuid("{0EABD42C-7E07-400b-A13F-644ED86551BC}")]
	public class MessageViewFactory : IViewFactory
	{
		#region Implementation of IViewFactory
		public Icon LargeIcon
		{
			get
			{
				return SmallIcon;
			}
		}

		public string Description
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "MessageView_Description");
			}
		}

		/// <summary>
		/// Returns a new view on each call.
		/// </summary>
		public IView Create()
		{
			return new MessageView();
		}

		public string Name
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "MessageView_Caption");
			}
		}

		public Icon SmallIcon
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.MessageView.Resources.MessageViewSmall.ico");
			}
		}

		public static Guid TypeGuid
		{
			get
			{
				// Reads the TypeGuid attribute on this class. OnMessageAdded passes the result to
				// OpenView.
				TypeGuidAttribute attrib = (TypeGuidAttribute) (typeof(MessageViewFactory).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]);
				return attrib.Guid;
			}
		}
		#endregion
	}
}
