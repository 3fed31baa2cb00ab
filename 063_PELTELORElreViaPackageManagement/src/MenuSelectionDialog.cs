/*
 * A two-tab dialog for editing the menu and toolbar configurations as tree tables, and for picking
 * a target from them. In Menu mode the user picks a popup node and an insertion position: a Where
 * value, plus a command or popup anchor for the anchored values. GetPopup then builds a Popup from
 * that choice. In other modes the dialog only records the guid of the selected command node, which
 * GetCommandGuid returns. OnLoad builds both models from the frame's configuration and restores
 * any initial selection. Selection and combo handlers then keep the button states and the OK
 * button in step, and every close writes both structures back to the frame.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Controls.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.PackageManagement
{
	public partial class MenuSelectionDialog : Form
	{

		/// <summary>
		/// initialValue is read as an IPopup to restore, or as a Guid to preselect a command; any
		/// other type is ignored.
		/// </summary>
		public MenuSelectionDialog(CustomizationSelectionMode selectionMode, object initialValue, IPopup parentPopup)
		{
			if (initialValue is IPopup)
				_initalPopup = (IPopup)initialValue;
			else if (initialValue is Guid)
				_commandGuid=(Guid)initialValue;

			_parentPopup = parentPopup;
			_selectionMode = selectionMode;

			// Init has to run after _selectionMode is assigned, because it enables or disables the
			// position controls from that value.
			Init();
		}

		/// <summary>
		/// Builds the designer controls and makes the popup/position group usable only in Menu
		/// mode. It also records which Where values need an anchor.
		/// </summary>
		private void Init()
		{
			InitializeComponent();
			if (_selectionMode == CustomizationSelectionMode.Menu)
			{
				_cbPositionSelection.Enabled = true;
				_gbPopup.Enabled = true;
			}
			else
			{
				_cbPositionSelection.Enabled = false;
				_gbPopup.Enabled = false;
			}

			// These two Where values require a command or popup anchor. CheckOkButton and
			// OnCboMenuWhereSelectedIndexChanged test membership in this list.
			_whereCommandList.Add(Where.InsertAfter);
			_whereCommandList.Add(Where.InsertBefore);
		}

		/// <summary>
		/// Init runs here before any field is set, so _selectionMode still holds its default value
		/// when the controls are enabled, and _parentPopup stays null. _initalPopup is read only
		/// later, in OnLoad.
		/// </summary>
		public MenuSelectionDialog(IPopup popup)
		{
			Init();
			_initalPopup = popup;
		}

		public void SetTabControlSelectedIndex(int nIndex)
		{
			_tabControl.SelectedIndex = nIndex;
		}

		/// <summary>
		/// Each call creates a new ToolTip with ShowAlways set and attaches the text to the
		/// control.
		/// </summary>
		private void SetToolTip(Control control, string stText)
		{
			ToolTip tt = new ToolTip
							 {
								 ShowAlways = true
							 };

			tt.SetToolTip(control, stText);
		}

		/// <summary>
		/// Runs once when the form loads and fixes the order of setup. It takes the frame, builds
		/// the menu model, restores the initial selection, builds the toolbar model and refreshes
		/// button states. _bFormLoaded is set only after all of this.
		/// </summary>
		private void OnLoad(object sender, EventArgs e)
		{
			_frame7 = SystemInstances.Engine.Frame as IFrame7;
			IMenuConfiguration menuConfiguration = _frame7.Configuration.LoadMenuConfiguration(null, null);

			ToolTip tt = new ToolTip
			{
				ShowAlways = true
			};

			tt.SetToolTip(this._cboMenuWhere, PropertyGridStrings.PropertyGridPopupInsertionPositionDescriptionAttributeWhere); 
			SetToolTip(_cboMenuWhere, PropertyGridStrings.PropertyGridPopupInsertionPositionDescriptionAttributeWhere);
			SetToolTip(_lbSelection, PropertyGridStrings.PropertyGridPopupInsertionPositionDescriptionAttributeCommand);


			_menuTreeTableModel = new MenuTreeTableModel(menuConfiguration);
			_menuTreeTableView.Model = _menuTreeTableModel;

			// A popup is restored only when it has both a name and an insertion position.
			// Otherwise the code falls back to preselecting the command given by _commandGuid.
			if (_initalPopup != null && _initalPopup.Name!=null && _initalPopup.InsertionPosition != null)
			{

				// The popup node is found by its localized name under _parentPopup. The property
				// setter also writes that name into the label.
				MenuTreeTableSelectedNode = _menuTreeTableModel.GetTreeTableNodeByString<PopupMenuTreeTableNode>(_initalPopup.Name.LocalizedString, _parentPopup);
				TreeTableViewNode tve = _menuTreeTableView.GetViewNode(MenuTreeTableSelectedNode);
				SelectTreeTableViewNode(tve);

				if (_initalPopup.InsertionPosition != null)
				{
					// Setting SelectedItem raises SelectedIndexChanged. Because _bFormLoaded is
					// still false, that handler neither enters position-selection mode nor clears
					// the anchor being restored.
					_cboMenuWhere.SelectedItem = _initalPopup.InsertionPosition.Where;
					// The command anchor is found by the string form of its guid. When a popup
					// anchor follows, its setter overwrites the selection label, so the popup name
					// is what shows.
					SelectedCommandForInsertionPosition = (CommandTreeTableNode2)_menuTreeTableModel.GetTreeTableNodeByString<CommandTreeTableNode2>(_initalPopup.InsertionPosition.CommandGuid.ToString(), _parentPopup);
					if (_initalPopup.InsertionPosition.PopupName != null)
					{
						// The popup anchor is found by its neutral string, not by its localized
						// one.
						SelectedPopupForInsertionPosition = (PopupMenuTreeTableNode)_menuTreeTableModel.GetTreeTableNodeByString<PopupMenuTreeTableNode>(_initalPopup.InsertionPosition.PopupName.NeutralString, _parentPopup);
					}
				}
			}
			else
			{
				// Guid.Empty means no command was passed in, so nothing is preselected.
				if (_commandGuid != Guid.Empty)
				{
					ITreeTableNode node = (CommandTreeTableNode2)_menuTreeTableModel.GetTreeTableNodeByString<CommandTreeTableNode2>(_commandGuid.ToString(), _parentPopup);
					TreeTableViewNode tve = _menuTreeTableView.GetViewNode(node);
					SelectTreeTableViewNode(tve);
				}
			}



			IToolbarConfiguration toolbarConfiguration = _frame7.Configuration.LoadToolbarConfiguration(null, null);
			_toolbarTreeTableModel = new ToolbarTreeTableModel(toolbarConfiguration);
			_toolbarTreeTableView.Model = _toolbarTreeTableModel;

			UpdateControlStates();

			_bFormLoaded = true;
			
		}

		/// <summary>
		/// Tolerates null because the lookups above may find no view node. It scrolls to, selects
		/// and focuses the node.
		/// </summary>
		private static void SelectTreeTableViewNode(TreeTableViewNode ttvn)
		{
			if (ttvn != null)
			{
				ttvn.EnsureVisible(0);
				ttvn.Selected = true;
				ttvn.Focus(0);
			}
		}

		/// <summary>
		/// The trimmed default name becomes the string-table id. An empty name dictionary is first
		/// seeded with an "en" entry equal to that name, which changes the node's own dictionary.
		/// For example, a default name " Tools " gives the id "Tools", every culture is stored
		/// under "Tools", and the result is created from "$Tools" against the package string table.
		/// </summary>
		private ILocalizedString CreateLocalizedString(PopupMenuTreeTableNode popupnode)
		{
			string text = popupnode.Item.DefaultName.Trim();
			IDictionary<CultureInfo, string> dict = popupnode.Item.LocalizedNames;
			if (dict != null && dict.Count == 0)
				dict.Add(new CultureInfo("en"), text);

			FillStringTable(dict, text);
			text = "$" + text;
			return AbstractLocalizedString.Create(text, Manager.Package.StringTable);
		}

		/// <summary>
		/// Returns null unless a Where value and a target node are both chosen and the target is a
		/// popup node. Building the result also writes the popup's names, and the anchor popup's
		/// names, into the package string table.
		/// </summary>
		public IPopup GetPopup()
		{
			Where	whTmp;
			Popup 	PopupToPopulate = null;
			PopupInsertionPosition positionTmp = null;

			if (_cboMenuWhere.SelectedItem != null && MenuTreeTableSelectedNode != null)
			{
				// The combo items are boxed Where values, so their ToString parses back to the
				// same value.
				Enum.TryParse(_cboMenuWhere.SelectedItem.ToString(), out whTmp);

				if (MenuTreeTableSelectedNode is PopupMenuTreeTableNode)
				{
					PopupMenuTreeTableNode node2delete = (PopupMenuTreeTableNode)MenuTreeTableSelectedNode;
					ILocalizedString stringID = CreateLocalizedString(node2delete);

					ILocalizedString stringPopupID = null;
					if (SelectedPopupForInsertionPosition != null)
						stringPopupID = CreateLocalizedString(SelectedPopupForInsertionPosition);

					// With no command anchor, Guid.Empty is stored. The anchor popup string stays
					// null when no popup anchor was picked.
					positionTmp = new PopupInsertionPosition(whTmp, SelectedCommandForInsertionPosition == null ? Guid.Empty : SelectedCommandForInsertionPosition.CommandGuid, stringPopupID);
					PopupToPopulate = new Popup(stringID, positionTmp);
				}
			}
			return PopupToPopulate;
		}

		/// <summary>
		/// Each culture writes its localized text under stId, and each pass also overwrites the
		/// neutral string. The neutral string therefore ends as the last culture's contribution.
		/// For example, iterating {en: "Tools", de: "Werkzeuge"} in that order leaves the neutral
		/// string equal to stId, while the reverse order leaves it as "Tools".
		/// </summary>
		private static void FillStringTable(IDictionary<CultureInfo, string> cultures, string stId)
		{
			foreach (var lp in cultures)
			{
				Manager.Package.StringTable.SetLocalizedString(stId, lp.Key, lp.Value);
				Manager.Package.StringTable.SetNeutralString(stId, lp.Key.Name == "en" ? lp.Value : stId);
			}
		}

		private void OnMenuLoadButtonClick(object sender, EventArgs e)
		{
			DialogResult result = _loadMenuFileDialog.ShowDialog(this);
			if (result == DialogResult.OK)
			{
				LoadMenuFile(_loadMenuFileDialog.FileName);
			}
		}

		/// <summary>
		/// Replaces the menu model with the structure read from the file. Any exception is shown
		/// through the message service and leaves the current model in place.
		/// </summary>
		private void LoadMenuFile(string path)
		{
			try
			{
				using (Stream stream = File.OpenRead(path))
				{
					IMenuConfiguration menuConfiguration = LoadMenuStructure(stream);
					_menuTreeTableModel = new MenuTreeTableModel(menuConfiguration);
					_menuTreeTableView.Model = _menuTreeTableModel;
				}
			}
			catch (Exception ex)
			{
				SystemInstances.Engine.MessageService.Error(ex.Message);
			}
		}

		/// <summary>
		/// Same as LoadMenuFile, but for the toolbar model and view.
		/// </summary>
		private void LoadToolbarsFile(string path)
		{
			try
			{
				using (Stream stream = File.OpenRead(path))
				{
					IToolbarConfiguration toolbarConfiguration = LoadToolbarStructure(stream);
					_toolbarTreeTableModel = new ToolbarTreeTableModel(toolbarConfiguration);
					_toolbarTreeTableView.Model = _toolbarTreeTableModel;
				}
			}
			catch (Exception ex)
			{
				SystemInstances.Engine.MessageService.Error(ex.Message);
			}
		}

		/// <summary>
		/// Creates the XML archive reader component by its guid and casts whatever it loads to a
		/// menu configuration. A different archive type makes the cast throw, which the
		/// file-loading callers catch.
		/// </summary>
		public IMenuConfiguration LoadMenuStructure(Stream stream)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");

			IMenuConfiguration config;

			IArchiveReader reader = (IArchiveReader)ComponentManager.Singleton.CreateInstance(Common.GUID_XMLARCHIVEREADER);
			Debug.Assert(reader != null);
			reader.Initialize(stream);
			config = (IMenuConfiguration)reader.Load();

			return config;
		}

		/// <summary>
		/// Toolbar counterpart of LoadMenuStructure, casting the loaded archive to a toolbar
		/// configuration.
		/// </summary>
		public IToolbarConfiguration LoadToolbarStructure(Stream stream)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");

			IToolbarConfiguration config;

			IArchiveReader reader = (IArchiveReader)ComponentManager.Singleton.CreateInstance(Common.GUID_XMLARCHIVEREADER);
			Debug.Assert(reader != null);
			reader.Initialize(stream);
			config = (IToolbarConfiguration)reader.Load();

			return config;
		}

		private void UpdateControlStates()
		{
			UpdateMenuControlStates();
			UpdateToolbarControlStates();
		}

		/// <summary>
		/// Add needs exactly one selected node, and Edit needs that node to be a popup. Delete
		/// needs at least one selected node of the four editable kinds. Each move button stays
		/// enabled only if every selected node can move that way within its siblings.
		/// </summary>
		private void UpdateMenuControlStates()
		{
			bool addSubMenuMenuEnabled = _menuTreeTableView.SelectedNodes.Count == 1;
			bool EditPopupMenuEnabled = false;
			if (addSubMenuMenuEnabled)
			{
				ITreeTableNode node = _menuTreeTableView.GetModelNode(_menuTreeTableView.SelectedNodes[0]);
				if (node is PopupMenuTreeTableNode)
				{
					EditPopupMenuEnabled = true;
				}
			}

			bool bCheckIfCommandExist = false;
			foreach (TreeTableViewNode node in _menuTreeTableView.SelectedNodes)
			{
				ITreeTableNode nd = _menuTreeTableView.GetModelNode(node);
				if(nd is CommandTreeTableNode2 || nd is MissingCommandTreeTableNode || nd is SeparatorTreeTableNode || nd is PopupMenuTreeTableNode)
				{
					bCheckIfCommandExist = true;
					break;
				}
			}

			bool moveUpEnabled = bCheckIfCommandExist;
			bool moveDownEnabled = bCheckIfCommandExist;


			foreach (TreeTableViewNode viewNode in _menuTreeTableView.SelectedNodes)
			{
				ITreeTableNode modelNode = _menuTreeTableView.GetModelNode(viewNode);
				int index;
				int lowerBound;
				int upperBound;

				// Top-level nodes have no parent, so their index and sibling count come from the
				// model's Sentinel.
				if (modelNode.Parent == null)
				{
					index = _menuTreeTableModel.Sentinel.GetIndex(modelNode);
					lowerBound = 0;
					// upperBound is ChildCount - 2, and move down needs index + 1 <= upperBound.
					// With 5 siblings, upperBound is 3, so indexes 0 to 2 can move down and
					// indexes 3 and 4 cannot. Move up needs index >= 1.
					upperBound = _menuTreeTableModel.Sentinel.ChildCount - 2;
				}
				else
				{
					index = modelNode.Parent.GetIndex(modelNode);
					lowerBound = 0;
					upperBound = modelNode.Parent.ChildCount - 2;
				}

				// A node missing from its parent's children disables both moves.
				if (index < 0)
				{
					moveUpEnabled = false;
					moveDownEnabled = false;
				}
				if (index - 1 < lowerBound)
				{
					moveUpEnabled = false;
				}
				if (index + 1 > upperBound)
				{
					moveDownEnabled = false;
				}

				// Once both moves are off, no later node can turn them back on, so the loop stops.
				if ((moveUpEnabled == false) && (moveDownEnabled == false))
				{
					break;
				}
			}

			// The Where combo is usable only for a single selection. Refilling it also leaves
			// position-selection mode.
			if (_menuTreeTableView.SelectedNodes.Count == 1)
			{
				_cboMenuWhere.Enabled = true;
				FillComboBox(_menuTreeTableView.GetModelNode(_menuTreeTableView.SelectedNodes[0]), _cboMenuWhere);
			}
			else
			{
				_cboMenuWhere.Enabled = false;
			}

			_menuAddPopupMenuButton.Enabled = addSubMenuMenuEnabled;
			_menuEditPopupMenuButton.Enabled = EditPopupMenuEnabled;
			_menuDeleteButton.Enabled = bCheckIfCommandExist;
			_menuMoveUpButton.Enabled = moveUpEnabled;
			_menuMoveDownButton.Enabled = moveDownEnabled;
			_menuLoadButton.Enabled = true;
		}

		/// <summary>
		/// Add Toolbar is enabled only when the single selected node is top-level. Delete and move
		/// follow the same rules as the menu tab, with toolbar nodes in place of popups. Reset and
		/// load are always enabled.
		/// </summary>
		private void UpdateToolbarControlStates()
		{
			bool addToolbarButtonEnabled = _toolbarTreeTableView.SelectedNodes.Count == 1;

			bool addToolbarToRootSelected = false;
			if (addToolbarButtonEnabled)
			{
				ITreeTableNode node = _toolbarTreeTableView.GetModelNode(_toolbarTreeTableView.SelectedNodes[0]);
				if (node.Parent == null)
				{
					addToolbarToRootSelected = true;
				}
			}

			bool bCheckIfCommandExist = false;
			foreach (TreeTableViewNode node in _toolbarTreeTableView.SelectedNodes)
			{
				ITreeTableNode nd = _toolbarTreeTableView.GetModelNode(node);
				if (nd is CommandTreeTableNode2 || nd is MissingCommandTreeTableNode || nd is SeparatorTreeTableNode || nd is ToolbarTreeTableNode)
				{
					bCheckIfCommandExist = true;
					break;
				}
			}

			bool moveUpEnabled = bCheckIfCommandExist;
			bool moveDownEnabled = bCheckIfCommandExist;

			foreach (TreeTableViewNode viewNode in _toolbarTreeTableView.SelectedNodes)
			{
				ITreeTableNode modelNode = _toolbarTreeTableView.GetModelNode(viewNode);
				int index;
				int lowerBound;
				int upperBound;

				if (modelNode.Parent == null)
				{
					index = _toolbarTreeTableModel.Sentinel.GetIndex(modelNode);
					lowerBound = 0;
					upperBound = _toolbarTreeTableModel.Sentinel.ChildCount - 2;
				}
				else
				{
					index = modelNode.Parent.GetIndex(modelNode);
					lowerBound = 0;
					upperBound = modelNode.Parent.ChildCount - 2;
				}

				if (index < 0)
				{
					moveUpEnabled = false;
					moveDownEnabled = false;
				}
				if (index - 1 < lowerBound)
				{
					moveUpEnabled = false;
				}
				if (index + 1 > upperBound)
				{
					moveDownEnabled = false;
				}

				if ((moveUpEnabled == false) && (moveDownEnabled == false))
				{
					break;
				}
			}
			
			_toolbarAddToolbarButton.Enabled = addToolbarToRootSelected;
			_toolbarDeleteButton.Enabled =  bCheckIfCommandExist;
			_toolbarMoveUpButton.Enabled = moveUpEnabled;
			_toolbarMoveDownButton.Enabled = moveDownEnabled;
			_toolbarResetButton.Enabled = true;
			_toolbarLoadButton.Enabled = true;
		}

		/// <summary>
		/// The target node for GetPopup and CheckOkButton. The setter stores any value, shows the
		/// trimmed name for popup or command nodes, and clears the label for anything else,
		/// including null.
		/// </summary>
		private ITreeTableNode MenuTreeTableSelectedNode
		{
			get { return _menuTreeTableSelectedNode; }
			set
			{
				_menuTreeTableSelectedNode = value;

				if (value is PopupMenuTreeTableNode || value is CommandTreeTableNode2)
					_lbSelectedPopup.Text = value is PopupMenuTreeTableNode ? ((PopupMenuTreeTableNode)value).Item.DefaultName.Trim() : ((CommandTreeTableNode2)value).Name.Trim();
				else
					_lbSelectedPopup.Text = string.Empty;
			}
		}

		/// <summary>
		/// The setter always switches the caption to the command wording, even when it is given
		/// null, so the popup and command setters overwrite each other's caption.
		/// </summary>
		private CommandTreeTableNode2 SelectedCommandForInsertionPosition
		{
			get { return _menuTreeTableSelectedCommandForInsertionPosition; }
			set
			{
				_menuTreeTableSelectedCommandForInsertionPosition = value;
				_lbSelectionText.Text = Properties.Resources.LabelSelectionTextCommand;
				if (value != null)
					_lbSelection.Text = value.Name.Trim();
				else
					_lbSelection.Text = string.Empty;
			}
		}

		private PopupMenuTreeTableNode SelectedPopupForInsertionPosition
		{
			get { return _stSelectedPopupForInsertionPosition; }
			set
			{
				_stSelectedPopupForInsertionPosition = value;
				_lbSelectionText.Text = Properties.Resources.LabelSelectionTextPopup;
				if(value != null)
					_lbSelection.Text = value.Item.DefaultName.Trim(); 
				else
					_lbSelection.Text = string.Empty; 
			}
		}

		/// <summary>
		/// Backed directly by the checkbox, so the user can toggle the mode too. While it is on,
		/// clicks in the menu tree pick an anchor instead of a target.
		/// </summary>
		private bool IsPositionSelectionMode
		{
			get { return _cbPositionSelection.Checked; }
			set { _cbPositionSelection.Checked = value; }
		}

		/// <summary>
		/// In Menu mode, selection changes are ignored while an anchor is being picked. Otherwise a
		/// selected popup becomes the target and drops any command anchor. In other modes the
		/// selected command's guid is recorded, and a non-command node resets it to Guid.Empty.
		/// </summary>
		private void OnMenuTreeTableViewSelectionChanged(object sender, EventArgs e)
		{
			if (_selectionMode == CustomizationSelectionMode.Menu)
			{
				if (!IsPositionSelectionMode)
				{
					UpdateControlStates();
					if (_menuTreeTableView.SelectedNodes != null && _menuTreeTableView.SelectedNodes.Count > 0)
					{
						ITreeTableNode node = _menuTreeTableView.GetModelNode(_menuTreeTableView.SelectedNodes[0]);
						if (node is PopupMenuTreeTableNode)
						{
							MenuTreeTableSelectedNode = node;
							SelectedCommandForInsertionPosition = null;
						}
					}
				}
			}
			else
			{
				UpdateControlStates();
				if (_menuTreeTableView.SelectedNodes != null && _menuTreeTableView.SelectedNodes.Count > 0)
				{
					ITreeTableNode node = _menuTreeTableView.GetModelNode(_menuTreeTableView.SelectedNodes[0]);
					if (node is CommandTreeTableNode2)
						_commandGuid = ((CommandTreeTableNode2)node).CommandGuid;
					else
						_commandGuid = Guid.Empty;
				}
			}

			CheckOkButton();
		}

		/// <summary>
		/// Keeps the current Where value and repopulates the combo with every Where value.
		/// Restoring the selection can raise SelectedIndexChanged, which after load turns
		/// position-selection mode back on for an anchored value. The saved value is read from
		/// _cboMenuWhere, the only combo passed in.
		/// </summary>
		private void FillComboBox(ITreeTableNode node, ComboBox cbo)
		{
			Where whTmp = Where.InsertAfter;
			bool bRecoverInsertPosition = false;
			
			if (cbo.SelectedItem != null)
			{
				Enum.TryParse(_cboMenuWhere.SelectedItem.ToString(), out whTmp);
				bRecoverInsertPosition = true;
			}

			cbo.Items.Clear();
			IsPositionSelectionMode = false;

			cbo.Items.AddRange(Enum.GetValues(typeof(Where)).Cast<Where>().Cast<object>().ToArray());

			if (bRecoverInsertPosition)
				cbo.SelectedItem = whTmp;
		}

		/// <summary>
		/// Menu mode needs a target node and a Where value, and an anchored Where also needs a
		/// command or popup anchor. Other modes need only a non-empty command guid.
		/// </summary>
		private void CheckOkButton()
		{
			bool newOkButtonState = false;
			
			if (_selectionMode == CustomizationSelectionMode.Menu)
			{
				if (MenuTreeTableSelectedNode != null && _cboMenuWhere.SelectedItem != null)
				{
					Where whTmp;
					Enum.TryParse(_cboMenuWhere.SelectedItem.ToString(), out whTmp);

					if (_whereCommandList.Contains(whTmp))
					{
						if (SelectedCommandForInsertionPosition == null && SelectedPopupForInsertionPosition == null)
							newOkButtonState = false;
						else
							newOkButtonState = true;
					}
					else
					{
						newOkButtonState = true;
					}
				}
				else
					newOkButtonState = false;
			}
			else
			{
				if(_commandGuid != Guid.Empty)
					newOkButtonState = true;
				else
					newOkButtonState = false;
			}

			SetOkButton(newOkButtonState);
		}

		/// <summary>
		/// After load, an anchored Where value starts position-selection mode so that the next tree
		/// click picks the anchor. Any other value leaves that mode and drops the command anchor,
		/// but keeps a popup anchor.
		/// </summary>
		private void OnCboMenuWhereSelectedIndexChanged(object sender, EventArgs e)
		{
			Where whTmp;
			Enum.TryParse(_cboMenuWhere.SelectedItem.ToString(), out whTmp);

			if (_whereCommandList.Contains(whTmp) && _bFormLoaded)
				IsPositionSelectionMode = true;
			else
			{
				IsPositionSelectionMode = false;
				if (SelectedCommandForInsertionPosition != null && _bFormLoaded)
					SelectedCommandForInsertionPosition = null;
			}

			CheckOkButton();
		}

		/// <summary>
		/// Returns the state it assigned; callers ignore the return value.
		/// </summary>
		private bool SetOkButton(bool bValue)
		{
			return _okButton.Enabled = bValue;
		}

		private ITreeTableNode SelectedSingleMenuNode
		{
			get { return GetSelectedSingleNode(_menuTreeTableView); }
		}

		/// <summary>
		/// Passes null to GetModelNode unless exactly one view node is selected.
		/// </summary>
		private static ITreeTableNode GetSelectedSingleNode(TreeTableView view)
		{
			TreeTableViewNode node = (view.SelectedNodes.Count == 1) ? view.SelectedNodes[0] : null;
			return view.GetModelNode(node);
		}

		/// <summary>
		/// The new popup is placed relative to the single selected node, which may be null, and the
		/// nodes the model returns are then selected.
		/// </summary>
		private void OnMenuAddPopupMenuButtonClick(object sender, EventArgs e)
		{
			PopupMenuDialog dlg = new PopupMenuDialog();
			dlg.InitializeAdd();
			if (dlg.ShowDialog(this) == DialogResult.OK)
			{
				string name;
				IDictionary<CultureInfo, string> localizedNames;
				dlg.GetResult(out name, out localizedNames);
				IEnumerable<ITreeTableNode> newNodes = _menuTreeTableModel.AddPopupMenu(name, localizedNames, SelectedSingleMenuNode);
				SetSelectedMenuNodes(newNodes);
			}
		}

		private void SetSelectedMenuNodes(IEnumerable<ITreeTableNode> nodes)
		{
			SetSelectedNodes(_menuTreeTableView, nodes);
		}

		private void SetSelectedToolbarNodes(IEnumerable<ITreeTableNode> nodes)
		{
			SetSelectedNodes(_toolbarTreeTableView, nodes);
		}

		/// <summary>
		/// Nodes with no view node are skipped. Only the last node that was found gets focus and is
		/// scrolled into view, and then the view itself takes focus.
		/// </summary>
		private static void SetSelectedNodes(TreeTableView view, IEnumerable<ITreeTableNode> nodes)
		{
			view.DeselectAll();
			TreeTableViewNode viewNode = null;
			foreach (ITreeTableNode node in nodes)
			{
				viewNode = view.GetViewNode(node);
				if (viewNode != null)
				{
					viewNode.Selected = true;
				}
			}
			if (viewNode != null)
			{
				viewNode.Focus(0);
				viewNode.EnsureVisible(0);
			}
			view.Select();
			view.Focus();
		}

		/// <summary>
		/// The dialog gets a new dictionary filled from the node's cultures, so the node changes
		/// only when ChangePopupMenu runs after OK.
		/// </summary>
		private void OnMenuEditPopupMenuButtonClick(object sender, EventArgs e)
		{
			PopupMenuTreeTableNode node = SelectedSingleMenuNode as PopupMenuTreeTableNode;
			if (node == null)
			{
				return;
			}
			
			string defaultName = node.Item.DefaultName;

			IDictionary<CultureInfo, string> localizedNames = new LDictionary<CultureInfo, string>();
			string stName;

			foreach (CultureInfo ci in node.Item.LocalizedNames.Keys)
			{
				stName = node.Item.GetLocalizedText(ci, false);
				localizedNames[ci] = stName;
			}

			PopupMenuDialog dlg = new PopupMenuDialog();
			dlg.InitializeEdit(defaultName, localizedNames);
			if (dlg.ShowDialog(this) == DialogResult.OK)
			{
				dlg.GetResult(out defaultName, out localizedNames);
				_menuTreeTableModel.ChangePopupMenu(SelectedSingleMenuNode as PopupMenuTreeTableNode, defaultName, localizedNames);
			}
		}

		private void OnMenuDeleteButtonClick(object sender, EventArgs e)
		{
			ITreeTableNode[] nodes = GetSelectedMenuNodes();
			_menuTreeTableModel.Delete(nodes);
		}

		private ITreeTableNode[] GetSelectedMenuNodes()
		{
			return GetSelectedNodes(_menuTreeTableView);
		}

		private ITreeTableNode[] GetSelectedToolbarNodes()
		{
			return GetSelectedNodes(_toolbarTreeTableView);
		}

		/// <summary>
		/// View nodes that map to no model node are left out of the result.
		/// </summary>
		private static ITreeTableNode[] GetSelectedNodes(TreeTableView view)
		{
			LList<ITreeTableNode> list = new LList<ITreeTableNode>();
			foreach (TreeTableViewNode viewNode in view.SelectedNodes)
			{
				ITreeTableNode modelNode = view.GetModelNode(viewNode);
				if (modelNode != null)
				{
					list.Add(modelNode);
				}
			}
			return list.ToArray();
		}

		/// <summary>
		/// The same model nodes are selected again after the move so they stay selected at their
		/// new positions.
		/// </summary>
		private void OnMenuMoveUpButtonClick(object sender, EventArgs e)
		{
			ITreeTableNode[] selectedNodes = GetSelectedMenuNodes();
			_menuTreeTableModel.MoveUp(selectedNodes);
			SetSelectedMenuNodes(selectedNodes);
		}

		private void OnMenuMoveDownButtonClick(object sender, EventArgs e)
		{
			ITreeTableNode[] selectedNodes = GetSelectedMenuNodes();
			_menuTreeTableModel.MoveDown(selectedNodes);
			SetSelectedMenuNodes(selectedNodes);
		}

		/// <summary>
		/// Reloads the menu from the standard file path given by Common, with the same error
		/// handling as loading a user file.
		/// </summary>
		private void OnMenuResetButtonClick(object sender, EventArgs e)
		{
			string path = Common.GetStandardOptMenuPath(null, true);
			LoadMenuFile(path);
		}

		private void OnToolbarMoveUpButtonClick(object sender, EventArgs e)
		{
			ITreeTableNode[] selectedNodes = GetSelectedToolbarNodes();
			_toolbarTreeTableModel.MoveUp(selectedNodes);
			SetSelectedToolbarNodes(selectedNodes);
		}

		private void OnToolbarMoveDownButtonClick(object sender, EventArgs e)
		{
			ITreeTableNode[] selectedNodes = GetSelectedToolbarNodes();
			_toolbarTreeTableModel.MoveDown(selectedNodes);
			SetSelectedToolbarNodes(selectedNodes);
		}

		private void OnToolbarDeleteButtonClick(object sender, EventArgs e)
		{
			ITreeTableNode[] nodes = GetSelectedToolbarNodes();
			_toolbarTreeTableModel.Delete(nodes);
		}

		/// <summary>
		/// Reloads the toolbars from the standard toolbar file path, with the same error handling
		/// as loading a user file.
		/// </summary>
		private void OnToolbarResetButtonClick(object sender, EventArgs e)
		{
			string path = Common.GetStandardOptTbarPath(null, true);
			LoadToolbarsFile(path);
		}

		private void OnToolbarLoadButtonClick(object sender, EventArgs e)
		{
			DialogResult result = _loadToolbarsFileDialog.ShowDialog(this);
			if (result == DialogResult.OK)
			{
				LoadToolbarsFile(_loadToolbarsFileDialog.FileName);
			}
		}

		private ITreeTableNode SelectedSingleToolbarNode
		{
			get { return GetSelectedSingleNode(_toolbarTreeTableView); }
		}

		/// <summary>
		/// After the toolbar is added, in-place editing of its name starts only when exactly one
		/// node ended up selected.
		/// </summary>
		private void OnToolbarAddToolbarButton(object sender, EventArgs e)
		{
			IEnumerable<ITreeTableNode> newNodes = _toolbarTreeTableModel.AddToolbar(SelectedSingleToolbarNode);
			SetSelectedToolbarNodes(newNodes);
			if (_toolbarTreeTableView.SelectedNodes.Count == 1)
			{
				_toolbarTreeTableView.SelectedNodes[0].BeginEdit(0);
			}
		}

		/// <summary>
		/// Only TooltipImage mode records a command guid from the toolbar tree. Button states and
		/// the OK button are refreshed in every mode.
		/// </summary>
		private void OnToolbarTreeTableViewSelectionChanged(object sender, EventArgs e)
		{
			if (_selectionMode == CustomizationSelectionMode.TooltipImage)
			{
				if (_toolbarTreeTableView.SelectedNodes != null && _toolbarTreeTableView.SelectedNodes.Count > 0)
				{
					ITreeTableNode node = _toolbarTreeTableView.GetModelNode(_toolbarTreeTableView.SelectedNodes[0]);
					if (node is CommandTreeTableNode2)
						_commandGuid = ((CommandTreeTableNode2)node).CommandGuid;
					else
						_commandGuid = Guid.Empty;
				}

			}

			UpdateControlStates();
			CheckOkButton();
		}

		/// <summary>
		/// In TooltipImage mode the OK button follows whether a command guid is recorded.
		/// </summary>
		private void OnCboToolbarWhereSelectedIndexChanged(object sender, EventArgs e)
		{
			if (_selectionMode == CustomizationSelectionMode.TooltipImage)
			{
				if (_commandGuid == Guid.Empty)
				{
					SetOkButton(false);
				}
				else
				{
					SetOkButton(true);
				}
			}
		}

		public Guid GetCommandGuid()
		{
			return _commandGuid;
		}

		/// <summary>
		/// Runs on every close, Cancel included, and writes both edited structures back to the
		/// frame. It relies on OnLoad having set _frame7 and both models.
		/// </summary>
		private void OnFormClosing(object sender, FormClosingEventArgs e)
		{
			SaveMenuConfiguration();
			SaveToolbarConfiguration();
		}

		private void SaveMenuConfiguration()
		{
			_frame7.Configuration.SaveMenuConfiguration(null, null, _menuTreeTableModel.MenuStructure);
		}

		private void SaveToolbarConfiguration()
		{
			_frame7.Configuration.SaveToolbarConfiguration(null, null, _toolbarTreeTableModel.ToolbarStructure);
		}

		/// <summary>
		/// Writes the menu structure to the chosen file as a Unicode XML archive. File.Create
		/// overwrites an existing file, and any failure is reported through the message service.
		/// </summary>
		private void OnMenuSaveButtonClick(object sender, EventArgs e)
		{
			try
			{
				DialogResult result = _saveMenuFileDialog.ShowDialog(this);
				if (result == DialogResult.OK)
				{
					using (Stream stream = File.Create(_saveMenuFileDialog.FileName))
					{
						if (stream == null)
							throw new ArgumentNullException("stream");

						IArchiveWriter writer = (IArchiveWriter)ComponentManager.Singleton.CreateInstance(Common.GUID_XMLARCHIVEWRITER);
						Debug.Assert(writer != null);
						writer.Initialize(stream, Encoding.Unicode);
						writer.Save(_menuTreeTableModel.MenuStructure);
					}
				}
			}
			catch (Exception ex)
			{
				SystemInstances.Engine.MessageService.Error(ex.Message);
			}
		}

		/// <summary>
		/// Toolbar counterpart of the menu save, writing the toolbar structure in the same way.
		/// </summary>
		private void OnToolbarSaveButtonClick(object sender, EventArgs e)
		{
			try
			{
				DialogResult result = _saveToolbarsFileDialog.ShowDialog(this);
				if (result == DialogResult.OK)
				{
					using (Stream stream = File.Create(_saveToolbarsFileDialog.FileName))
					{
						if (stream == null)
							throw new ArgumentNullException("stream");

						IArchiveWriter writer = (IArchiveWriter)ComponentManager.Singleton.CreateInstance(Common.GUID_XMLARCHIVEWRITER);
						Debug.Assert(writer != null);
						writer.Initialize(stream, Encoding.Unicode);
						writer.Save(_toolbarTreeTableModel.ToolbarStructure);
					}
				}
			}
			catch (Exception ex)
			{
				SystemInstances.Engine.MessageService.Error(ex.Message);
			}
		}

		/// <summary>
		/// Gives a hover preview only: the labels show the command or popup under the mouse, but
		/// the stored anchor changes only on click, in OnMenuTreeTableViewClick.
		/// </summary>
		private void OnMenuTreeTableViewMouseMove(object sender, MouseEventArgs e)
		{
			if (IsPositionSelectionMode)
			{
				TreeTableViewNode nTmp = _menuTreeTableView.GetNodeAt(e.X, e.Y);
				ITreeTableNode node = _menuTreeTableView.GetModelNode(nTmp);

				if (node is CommandTreeTableNode2)
				{
					_lbSelectionText.Text = Properties.Resources.LabelSelectionTextCommand;
					_lbSelection.Text = ((CommandTreeTableNode2)node).Name.Trim(); 
					Cursor.Current = Cursors.Hand;
				}
				else if(node is PopupMenuTreeTableNode)
				{
					_lbSelectionText.Text = Properties.Resources.LabelSelectionTextPopup;
					_lbSelection.Text = ((PopupMenuTreeTableNode)node).Item.DefaultName.Trim(); 
					Cursor.Current = Cursors.Hand;
				}
				else
				{
					_lbSelection.Text = string.Empty;
					Cursor.Current = Cursors.Default;
				}
			}
		}

		/// <summary>
		/// Click carries no coordinates, so the screen mouse position is converted to tree
		/// coordinates. Clicking a command or a popup sets that anchor, clears the other one and
		/// leaves the mode. A click elsewhere clears only the command anchor and keeps the mode on.
		/// </summary>
		private void OnMenuTreeTableViewClick(object sender, EventArgs e)
		{
			if (IsPositionSelectionMode)
			{
				Point pTmp = _menuTreeTableView.PointToClient(new Point(Control.MousePosition.X, Control.MousePosition.Y));
				TreeTableViewNode nTmp = _menuTreeTableView.GetNodeAt(pTmp.X, pTmp.Y);
				ITreeTableNode node = _menuTreeTableView.GetModelNode(nTmp);

				if (node is CommandTreeTableNode2)
				{
					// The popup anchor is cleared first so the command setter has the last word on
					// the caption.
					SelectedPopupForInsertionPosition = null;
					SelectedCommandForInsertionPosition = (CommandTreeTableNode2)node;
					IsPositionSelectionMode = false;
				}
				else if (node is PopupMenuTreeTableNode)
				{
					SelectedCommandForInsertionPosition = null;
					SelectedPopupForInsertionPosition = (PopupMenuTreeTableNode)node;
					IsPositionSelectionMode = false;
				}
				else
				{
					SelectedCommandForInsertionPosition = null;
				}

				CheckOkButton();

				Cursor.Current = Cursors.Default;
			}
		}

	}
}
