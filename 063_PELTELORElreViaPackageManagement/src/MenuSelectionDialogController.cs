/*
 * Shared state of the dialog: the tree models built in OnLoad and replaced on file load, the
 * popups and mode from the constructor, the anchored Where values, the load flag that guards
 * restore, and the chosen target, anchors and command guid.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.PackageManagement
{
	public partial class MenuSelectionDialog : Form
	{
		private MenuTreeTableModel _menuTreeTableModel;
		private ToolbarTreeTableModel _toolbarTreeTableModel;

		private IPopup _initalPopup;
		private IPopup _parentPopup;
		private CustomizationSelectionMode _selectionMode;
	
		private List<Where> _whereCommandList = new List<Where>();

		private bool _bFormLoaded;

		private IFrame7 _frame7;

		private ITreeTableNode _menuTreeTableSelectedNode;

		private CommandTreeTableNode2 _menuTreeTableSelectedCommandForInsertionPosition;
		private PopupMenuTreeTableNode _stSelectedPopupForInsertionPosition;

		private Guid _commandGuid = Guid.Empty;
	}
}
