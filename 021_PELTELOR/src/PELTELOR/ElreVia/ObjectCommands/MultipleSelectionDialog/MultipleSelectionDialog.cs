/*
 * Lets the user move meta object stubs between an "available" list and a "selected" list, with an
 * optional "all" checkbox. The form is a passive view. Button clicks, list selection changes,
 * double-clicks and the checkbox are forwarded to a view listener that Initialize creates. That
 * listener pushes list contents, enabled states and the checkbox state back through
 * SetAvailableItems, SetSelectedItems, SetEnabled and AllChanged, which raise _bFromController so
 * the control events they trigger are not sent back. Initialize must run before the dialog is
 * shown, because every handler uses the listener. A nested layout engine places all controls on
 * each layout pass.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Layout;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.ObjectCommands.MultipleSelectionDialog
{
	[TypeGuid("{065FD6DB-D61B-4480-B979-A38A5AD6AD43}")]
	public partial class MultipleSelectionDialog : Form, IMultipleSelectionDialogModelListener, IMultipleSelectionDialog2, IMultipleSelectionDialog, IHasAssociatedOnlineHelpTopic
	{
		#region Nested class MultipleSelectionDialogLayoutEngine

		/// <summary>
		/// LayoutEngine of the MultipleSelectionDialog control.
		/// </summary>
		private class MultipleSelectionDialogLayoutEngine : LayoutEngine
		{
			#region Public methods

			/// <summary>
			/// Sets the positions of the children of the specified parent and returns a
			/// value indicating whether the parent control's size should be adjusted.
			/// </summary>
			/// <param name="container">specifies the parent control for which the layout should be performed.

			/// This control is the parameter container</param>
			/// <param name="layoutEventArgs"></param>
			/// <returns>Always false</returns>
			public override bool Layout(object container, LayoutEventArgs layoutEventArgs)
			{
				// The engine is only returned by this dialog's LayoutEngine property, so the
				// container is always a MultipleSelectionDialog.
				MultipleSelectionDialog multipleSelectionDialog = (MultipleSelectionDialog) container;

				int iConstXCenter;
				int iConstXPosList;
				Rectangle rect;

				// calculate the horizontal center and the width of the list boxes
				iConstXCenter = multipleSelectionDialog.ClientRectangle.Width / 2;
				// Each list gets half the client width minus the outer margin, the inner gap and
				// half the button column. For width 400: center 200, list width 200-13-10-16 =
				// 161, so the left list spans 13..174 and the buttons span 184..216.
				iConstXPosList = iConstXCenter - HORIZONTAL_BORDER_MARGIN - HORIZONTAL_INNER_MARGIN - BUTTON_WIDTH / 2;
				
				// calculate the list boxes height
				int iConstLbNewHeight = multipleSelectionDialog.ClientRectangle.Height - LISTBOX_TOP_MARGIN - LISTBOX_BOTTOM_MARGIN;
				// The checkbox sits below the lists, so it takes its height away from them only
				// while it is visible.
				if (multipleSelectionDialog._cbAll.Visible) iConstLbNewHeight -= multipleSelectionDialog._cbAll.Height;

				// set the bounds of the list boxes
				rect = multipleSelectionDialog._lbAvailableItems.Bounds;
				rect.Height = iConstLbNewHeight;
				rect.Width = iConstXPosList;
				rect.X = HORIZONTAL_BORDER_MARGIN;
				multipleSelectionDialog._lbAvailableItems.Bounds = rect;

				rect = multipleSelectionDialog._lbSelectedItems.Bounds;
				rect.Height = iConstLbNewHeight;
				rect.Width = iConstXPosList;
				// Mirrors the left list around the center: with width 400 this gives X = 226 and
				// right edge 387, leaving the same 13 pixel margin as on the left.
				rect.X = iConstXCenter + HORIZONTAL_INNER_MARGIN + BUTTON_WIDTH / 2;
				multipleSelectionDialog._lbSelectedItems.Bounds = rect;

				// calculate button sizes
				int iVerticalAddRemoveButtonMargin = VERTICAL_INNER_MARGIN;
				int iAddRemoveButtonHeight = BUTTON_HEIGHT;
				int iButtonTopMargin = BUTTON_TOP_MARGIN;
				int iButtonBottomMargin = BUTTON_BOTTOM_MARGIN;

				// If there is not enough space in the dialog, rescale buttons and margins
				if (iConstLbNewHeight < BUTTON_TOP_MARGIN + BUTTON_BOTTOM_MARGIN + 3 * VERTICAL_INNER_MARGIN + 4 * BUTTON_HEIGHT)
				{
					// When the lists are shorter than 211 pixels (18+20+3*15+4*32), margins scale
					// in proportion to the 265 pixel default height, using truncating integer
					// division. For list height 150: top 10, bottom 11, gap 8, button height
					// min((150-10-11-24)/4, 32) = 26.
					iButtonTopMargin = iConstLbNewHeight * BUTTON_TOP_MARGIN / LISTBOX_DEFAULT_HEIGHT;
					iButtonBottomMargin = iConstLbNewHeight * BUTTON_BOTTOM_MARGIN / LISTBOX_DEFAULT_HEIGHT;
					iVerticalAddRemoveButtonMargin = iConstLbNewHeight * VERTICAL_INNER_MARGIN / LISTBOX_DEFAULT_HEIGHT;
					iAddRemoveButtonHeight = Math.Min((iConstLbNewHeight - iButtonTopMargin - iButtonBottomMargin - 3 * iVerticalAddRemoveButtonMargin) / 4, BUTTON_HEIGHT);
				}

				// calculate button top position
				int iConstYPosButton = LISTBOX_TOP_MARGIN + iButtonTopMargin;

				// set the Add, Add all, Remove and Remove all button positions
				int iConstXPosAdd = iConstXCenter - BUTTON_WIDTH / 2;
				// The four buttons are stacked top-down in the order Add all, Add, Remove, Remove
				// all, each one button height plus one gap below the last. Only X, Y and height
				// are set; width keeps its designer value.
				int iYPosButton = iConstYPosButton;

				rect = multipleSelectionDialog._btnAddAll.Bounds;
				rect.X = iConstXPosAdd;
				rect.Y = iYPosButton;
				rect.Height = iAddRemoveButtonHeight;
				multipleSelectionDialog._btnAddAll.Bounds = rect;

				iYPosButton = iYPosButton + iAddRemoveButtonHeight + iVerticalAddRemoveButtonMargin;
				rect = multipleSelectionDialog._btnAdd.Bounds;
				rect.X = iConstXPosAdd;
				rect.Y = iYPosButton;
				rect.Height = iAddRemoveButtonHeight;
				multipleSelectionDialog._btnAdd.Bounds = rect;

				iYPosButton = iYPosButton + iAddRemoveButtonHeight + iVerticalAddRemoveButtonMargin;
				rect = multipleSelectionDialog._btnRemove.Bounds;
				rect.X = iConstXPosAdd;
				rect.Y = iYPosButton;
				rect.Height = iAddRemoveButtonHeight;
				multipleSelectionDialog._btnRemove.Bounds = rect;

				iYPosButton = iYPosButton + iAddRemoveButtonHeight + iVerticalAddRemoveButtonMargin;
				rect = multipleSelectionDialog._btnRemoveAll.Bounds;
				rect.X = iConstXPosAdd;
				rect.Y = iYPosButton;
				rect.Height = iAddRemoveButtonHeight;
				multipleSelectionDialog._btnRemoveAll.Bounds = rect;

				// set the labels positions
				rect = multipleSelectionDialog._labelAvailable.Bounds;
				rect.X = HORIZONTAL_BORDER_MARGIN;
				// The "available" label may span up to the center line, even past the list's right
				// edge.
				rect.Width = iConstXCenter - HORIZONTAL_BORDER_MARGIN;
				multipleSelectionDialog._labelAvailable.Bounds = rect;

				rect = multipleSelectionDialog._labelSelected.Bounds;
				rect.X = rect.X = iConstXCenter + HORIZONTAL_INNER_MARGIN + BUTTON_WIDTH / 2;
				multipleSelectionDialog._labelSelected.Bounds = rect;

				// set the all checkbox position
				rect = multipleSelectionDialog._cbAll.Bounds;
				rect.X = HORIZONTAL_BORDER_MARGIN;
				// Places the checkbox top exactly at the lists' bottom edge: 32 + (H - 96 -
				// cbHeight) = H - 64 - cbHeight.
				rect.Y = multipleSelectionDialog.ClientRectangle.Height - LISTBOX_BOTTOM_MARGIN - multipleSelectionDialog._cbAll.Height;
				multipleSelectionDialog._cbAll.Bounds = rect;

				// calculate ok and cancel button position
				int iConstYPosOkCancelButton = multipleSelectionDialog.ClientRectangle.Height - OKCANCEL_BOTTOM_MARGIN - OKCANCEL_BUTTON_HEIGHT;
				int iConstXPosCancelButton = multipleSelectionDialog.ClientRectangle.Width - HORIZONTAL_BORDER_MARGIN - OKCANCEL_BUTTON_WIDTH;
				// Cancel is right-aligned and OK sits one button width plus 5 pixels to its left.
				// For client width 400: Cancel X = 312, OK X = 232, both at Y = H - 34.
				int iConstXPosOkButton = iConstXPosCancelButton - (OKCANCEL_BUTTON_WIDTH + HORIZONTAL_OKCANCEL_MARGIN);

				// set ok and cancel button position
				rect = multipleSelectionDialog._btnCancel.Bounds;
				rect.Y = iConstYPosOkCancelButton;
				rect.X = iConstXPosCancelButton;
				multipleSelectionDialog._btnCancel.Bounds = rect;

				rect = multipleSelectionDialog._btnOk.Bounds;
				rect.Y = iConstYPosOkCancelButton;
				rect.X = iConstXPosOkButton;
				multipleSelectionDialog._btnOk.Bounds = rect;

				// set the divider position
				rect = multipleSelectionDialog._divider.Bounds;
				rect.X = 0;
				// Uses the outer Bounds width, not the client width, so the 2 pixel line runs from
				// X 0 to at least the client edge. It sits 11 pixels above the OK and Cancel row.
				rect.Width = multipleSelectionDialog.Bounds.Width;
				rect.Height = 2;
				rect.Y = iConstYPosOkCancelButton - OKCANCEL_BOTTOM_MARGIN;
				multipleSelectionDialog._divider.Bounds = rect;
				
				// return value indication whether the parent control's size should be adjusted
				return false;
			}

			#endregion Public methods

			#region Private fields

			/// <summary>
			/// All margins and sizes below are in pixels and are used only by Layout.
			/// </summary>
			private const int HORIZONTAL_BORDER_MARGIN = 13;
			private const int HORIZONTAL_INNER_MARGIN = 10;
			private const int VERTICAL_INNER_MARGIN = 15;
			private const int HORIZONTAL_OKCANCEL_MARGIN = 5;

			private const int LISTBOX_TOP_MARGIN = 32;
			private const int LABEL_TOP_MARGIN = 32;
			private const int LISTBOX_BOTTOM_MARGIN = 64;
			private const int LISTBOX_DEFAULT_HEIGHT = 265;

			private const int BUTTON_TOP_MARGIN = 18;
			private const int BUTTON_BOTTOM_MARGIN = 20;
			private const int BUTTON_WIDTH = 32;
			private const int BUTTON_HEIGHT = 32;
			private const int OKCANCEL_BOTTOM_MARGIN = 11;
			private const int OKCANCEL_BUTTON_HEIGHT = 23;
			private const int OKCANCEL_BUTTON_WIDTH = 75;
			

			#endregion Private fields

		}

		#endregion Nested class MultipleSelectionDialogLayoutEngine

		#region Public methods

		/// <summary>
		/// Constructor.
		/// </summary>
		public MultipleSelectionDialog()
		{
			// Only builds the controls; Initialize still has to be called before the dialog is
			// used.
			InitializeComponent();
		}
		
		public void Initialize
		(
			ICollection<IMetaObjectStub> mosApplObjects,
			Type typeToDisplay,
			Icon associatedIcon,
			Icon dialogIcon,
			string stTypeName,
			string[] stAlreadySelected,
			bool bAllSelected,
			ISelectionConfiguration	selectionConfiguration
		)
		{
			// Same as the full overload with no online help topic, so both help getters return
			// null.
			Initialize(
				mosApplObjects,
				typeToDisplay,
				associatedIcon,
				dialogIcon,
				stTypeName,
				stAlreadySelected,
				bAllSelected,
				selectionConfiguration,
				null);
		}

		public ICollection<IMetaObjectStub> SelectedItems
		{
			// Stays null until OK is clicked, because only _btnOk_Click assigns it.
			get { return _selectedItems; }
		}

		public bool AllSelected
		{
			get { return _bAllSelected; }
		}

		private void _btnAdd_Click(object sender, EventArgs e)
		{
			_multipleSelectionDialogViewListener.Select();
		}

		private void _btnRemove_Click(object sender, EventArgs e)
		{
			_multipleSelectionDialogViewListener.Unselect();
		}

		private void _btnAddAll_Click(object sender, EventArgs e)
		{
			_multipleSelectionDialogViewListener.SelectAll();
		}

		private void _btnRemoveAll_Click(object sender, EventArgs e)
		{
			_multipleSelectionDialogViewListener.UnselectAll();
		}

		private void _btnCancel_Click(object sender, EventArgs e)
		{
			// Does not contact the listener, so SelectedItems and AllSelected keep their earlier
			// values (null and false if OK was never clicked).
			Close();
		}

		private void _btnOk_Click(object sender, EventArgs e)
		{
			// The listener fills both result fields before the form closes, so callers can read
			// them once ShowDialog returns.
			_multipleSelectionDialogViewListener.Ok(out _selectedItems, out _bAllSelected);
			Close();
		}

		private void _lbAvailableItems_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Skips events caused by the listener's own updates of the list; otherwise each push
			// of items would be echoed back as a user change.
			if (!_bFromController)
			{
				ICollection<int> selectedIndices = this.GetSelectedIndices(_lbAvailableItems);
				_multipleSelectionDialogViewListener.SelectedAvailableItemsChanged(selectedIndices);
			}
		}

		private void _lbSelectedItems_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (!_bFromController)
			{
				ICollection<int> selectedIndices = this.GetSelectedIndices(_lbSelectedItems);
				_multipleSelectionDialogViewListener.SelectedSelectedItemsChanged(selectedIndices);
			}
		}

		private void _lbAvailableItems_DoubleClick(object sender, EventArgs e)
		{
			if (!_bFromController)
			{
				// Sends the current selection first, so the following Select acts on the items the
				// user just double-clicked.
				ICollection<int> selectedIndices = this.GetSelectedIndices(_lbAvailableItems);
				_multipleSelectionDialogViewListener.SelectedAvailableItemsChanged(selectedIndices);
				_multipleSelectionDialogViewListener.Select();
			}
		}

		private void _lbSelectedItems_DoubleClick(object sender, EventArgs e)
		{
			if (!_bFromController)
			{
				// Same order as the available list: report the selection, then move it back with
				// Unselect.
				ICollection<int> selectedIndices = this.GetSelectedIndices(_lbSelectedItems);
				_multipleSelectionDialogViewListener.SelectedSelectedItemsChanged(selectedIndices);
				_multipleSelectionDialogViewListener.Unselect();
			}
		}

		/// <summary>
		/// Event handler for clicking MultipleSelectionDialog.cbAll
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void _cbAll_CheckedChanged(object sender, EventArgs e)
		{
			if (!_bFromController)
			{
				// Reports the new check state only for user clicks; programmatic changes from
				// AllChanged are filtered out by the flag.
				_multipleSelectionDialogViewListener.AllChanged(_cbAll.Checked);
			}
		}

		private ICollection<int> GetSelectedIndices(ListBox listbox)
		{
			List<int> selectedIndices = new List<int>();
			// Copies the indices into a new list, so the listener gets a snapshot that later list
			// changes do not alter.
			foreach (int i in listbox.SelectedIndices)
			{
				selectedIndices.Add(i);
			}
			return selectedIndices;
		}

		public void SetAvailableItems(ICollection<MetaObjectStubListboxItem> items)
		{
			// Clearing and refilling the list can raise SelectedIndexChanged; the flag keeps those
			// events from reaching the listener. The finally block resets the flag even if adding
			// an item throws.
			_bFromController = true;
			try
			{
				_lbAvailableItems.Items.Clear();
				foreach (MetaObjectStubListboxItem item in items)
				{
					_lbAvailableItems.Items.Add(item);
				}
			}
			finally
			{
				_bFromController = false;
			}
		}

		public void SetSelectedItems(ICollection<MetaObjectStubListboxItem> items)
		{
			_bFromController = true;
			try
			{
				// Same guarded refill as SetAvailableItems, for the right-hand list.
				_lbSelectedItems.Items.Clear();
				foreach (MetaObjectStubListboxItem item in items)
				{
					_lbSelectedItems.Items.Add(item);
				}
			}
			finally
			{
				_bFromController = false;
			}
		}

		public void SetEnabled(EditorPosition editorPosition, bool bEnable)
		{
			// Positions not listed here are ignored, and the Cancel button and checkbox cannot be
			// switched through this method. A list and its caption label are always enabled or
			// disabled together.
			switch (editorPosition)
			{
				case EditorPosition.Select:
					_btnAdd.Enabled = bEnable;
					break;
				case EditorPosition.SelectAll:
					_btnAddAll.Enabled = bEnable;
					break;
				case EditorPosition.Unselect:
					_btnRemove.Enabled = bEnable;
					break;
				case EditorPosition.UnselectAll:
					_btnRemoveAll.Enabled = bEnable;
					break;
				case EditorPosition.Ok:
					_btnOk.Enabled = bEnable;
					break;
				case EditorPosition.AvailableItems:
					_lbAvailableItems.Enabled = bEnable;
					_labelAvailable.Enabled = bEnable;
					break;
				case EditorPosition.SelectedItems:
					_lbSelectedItems.Enabled = bEnable;
					_labelSelected.Enabled = bEnable;
					break;
			}
		}

		/// <summary>
		/// Checks or unchecks the "all" checkbox of the dialog
		/// </summary>
		/// <param name="bAll"></param>
		public void AllChanged(bool bAll)
		{
			// Setting Checked raises CheckedChanged; the flag stops that event from calling the
			// listener's AllChanged again and looping.
			_bFromController = true;
			try
			{
				_cbAll.Checked = bAll;
			}
			finally
			{
				_bFromController = false;
			}
		}

		#endregion Public methods

		#region Protected properties

		/// <summary>
		/// Return the LayoutEngine of the MultipleSelectionDialog control
		/// </summary>
		public override LayoutEngine LayoutEngine
		{
			get
			{
				// Created lazily on first request and then reused for every layout pass.
				if (_layoutEngine == null)
					_layoutEngine = new MultipleSelectionDialogLayoutEngine();
				return _layoutEngine;
			}
		}

		#endregion Protected properties

		#region Private methods

		/// <summary>
		/// Method initializes the Dialog<br>
		/// Class is initialized with all data it needs:<br>
		/// MetaObjektLists with all gui objects<br>
		/// Name of objects, that should be shown in the Dialog<br>
		/// Icons
		/// </summary>
		public void Initialize
		(
			ICollection<IMetaObjectStub> mosApplObjects,
			Type typeToDisplay,
			Icon associatedIcon,
			Icon dialogIcon,
			string stTypeName,
			string[] stAlreadySelected,
			bool bAllSelected,
			ISelectionConfiguration selectionConfiguration,
			IHasAssociatedOnlineHelpTopic optOnlineHelp
		)
		{
			// Create and initialize the view listener
			_multipleSelectionDialogViewListener = new MultipleSelectionDialogController(this);
			// The listener is created and initialized before the labels and checkbox are set, and
			// keeps a reference to this form as its view.
			_multipleSelectionDialogViewListener.Initialize(mosApplObjects, typeToDisplay, associatedIcon, stAlreadySelected, bAllSelected, selectionConfiguration);

			// Initialize the view
			_labelAvailable.Text = string.Format(Strings.AvailableItems_Text, stTypeName);
			_labelSelected.Text = string.Format(Strings.SelectedItems_Text, stTypeName);
			// Both list captions and the window title insert the type name into localized format
			// strings.
			Text = string.Format(Strings.SelectItems_Text, stTypeName);
			if (dialogIcon != null)
			{
				Icon = dialogIcon;
			}
			// A null selectionConfiguration fails here with a NullReferenceException. Hiding the
			// checkbox also lets Layout give its height to the lists.
			_cbAll.Visible = selectionConfiguration.AllowAll;

			// Store the associated online help topic (if any)
			_onlineHelp = optOnlineHelp;
		}

		/// <summary>
		/// implemented PELTELOR.ElreVia.Core.OnlineHelp.IHasAssociatedOnlineHelpTopic.GetOnlineHelpKeyword<br>
		///	Retrieves dialog specific keyword
		/// </summary>
		/// <returns>the task dialog online help keyword</returns>
		public string GetOnlineHelpKeyword()
		{
			// Without an associated topic the dialog has no keyword and returns null.
			if (_onlineHelp != null)
			{
				return _onlineHelp.GetOnlineHelpKeyword();
			}

			return null;
		}

		/// <summary>
		/// implemented PELTELOR.ElreVia.Core.OnlineHelp.IHasAssociatedOnlineHelpTopic.GetOnlineHelpUrl<br>
		///	Retrieves dialog specific url
		/// </summary>
		/// <returns>the task dialog online help url</returns>
		public string GetOnlineHelpUrl()
		{
			// Same fallback as the keyword: null when no topic was passed to Initialize.
			if (_onlineHelp != null)
			{
				return _onlineHelp.GetOnlineHelpUrl();
			}

			return null;
		}

		#endregion Private methods

		#region Implementation of IMultipleSelectionDialog

		DialogResult IMultipleSelectionDialog.ShowDialog(IWin32Window owner)
		{
			// The explicit interface member forwards to Form.ShowDialog, so callers holding only
			// the interface can show the dialog modally.
			return ShowDialog(owner);
		}

		#endregion Implementation of IMultipleSelectionDialog

		#region Private fields

		private LayoutEngine _layoutEngine;
		private IMultipleSelectionDialogViewListener _multipleSelectionDialogViewListener;
		/// <summary>
		/// True only while the listener is updating controls, so event handlers can tell user input
		/// from those updates.
		/// </summary>
		private bool _bFromController;
		private ICollection<IMetaObjectStub> _selectedItems;
		/// <summary>
		/// Set together with _selectedItems by the listener's Ok call.
		/// </summary>
		private bool _bAllSelected;
		/// <summary>
		/// May be null; both online help getters check for that.
		/// </summary>
		IHasAssociatedOnlineHelpTopic _onlineHelp;	// Optional online help

		#endregion Private fields
	}
}
