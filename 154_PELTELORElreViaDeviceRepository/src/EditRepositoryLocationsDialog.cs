/*
 * Shows the sources of Common.Repository.Sources in their order and edits that list directly
 * through buttons for adding, editing, removing and moving. After each change RefillLocations
 * rebuilds the list box from the repository and reselects the affected source. UpdateControlStates
 * then enables the buttons for the new selection. Internal sources can be moved but not edited or
 * removed. The close button is both the accept and the cancel button.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceRepository
{
	/// <summary>
	/// Lists the repository locations in their order of precedence and lets the user add, edit,
	/// remove and reorder them. The location the program brings can't be edited or removed.
	/// </summary>
	public class EditRepositoryLocationsDialog : Form
	{
		private ListBox _locationsListBox;
		private Button _addButton;
		private Button _editButton;
		private Button _removeButton;
		private Button _moveUpButton;
		private Button _moveDownButton;
		private Button _closeButton;

		public EditRepositoryLocationsDialog()
		{
			InitializeComponent();
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// Fills the list with nothing selected, so only Add starts enabled.
			RefillLocations(null);
		}

		private IRepositorySource SelectedSource
		{
			get { return _locationsListBox.SelectedItem as IRepositorySource; }
		}

		private void RefillLocations(IRepositorySource selected)
		{
			_locationsListBox.BeginUpdate();
			// The list box is rebuilt from the repository after each change, so it always shows
			// the order the repository now holds.
			_locationsListBox.Items.Clear();
			foreach (IRepositorySource source in Common.Repository.Sources)
				_locationsListBox.Items.Add(source);
			_locationsListBox.EndUpdate();
			if (selected != null)
				_locationsListBox.SelectedItem = selected;
			UpdateControlStates();
		}

		private void UpdateControlStates()
		{
			IRepositorySource source = SelectedSource;
			int nIndex = _locationsListBox.SelectedIndex;
			_editButton.Enabled = source != null && !source.Internal;
			_removeButton.Enabled = source != null && !source.Internal;
			_moveUpButton.Enabled = source != null && nIndex > 0;
			// For example, with three entries and index 2 selected, Move Down is disabled and Move
			// Up is enabled.
			_moveDownButton.Enabled = source != null && nIndex < _locationsListBox.Items.Count - 1;
		}

		private void OnAddButtonClick(object sender, EventArgs e)
		{
			EditRepositoryLocationDialog dlg = new EditRepositoryLocationDialog();
			// A null source opens the dialog for a new entry.
			dlg.Initialize(null);
			if (dlg.ShowDialog(this) != DialogResult.OK)
				return;
			try
			{
				IRepositorySource source = Common.Repository.Sources.AddRepositorySource(dlg.ReposName);
				// The location is stored in the normalized string form Uri gives. Text that isn't
				// an absolute URI throws, and the catch reports it.
				source.LocationUrl = new Uri(dlg.ReposLocation).ToString();
				RefillLocations(source);
			}
			catch (Exception ex)
			{
				SystemInstances.Engine.MessageService.Error(ex.Message);
			}
		}

		private void OnEditButtonClick(object sender, EventArgs e)
		{
			IRepositorySource source = SelectedSource;
			EditRepositoryLocationDialog dlg = new EditRepositoryLocationDialog();
			dlg.Initialize(source);
			if (dlg.ShowDialog(this) != DialogResult.OK)
				return;
			try
			{
				source.RepositoryName = dlg.ReposName;
				source.LocationUrl = new Uri(dlg.ReposLocation).ToString();
				RefillLocations(source);
			}
			catch (Exception ex)
			{
				SystemInstances.Engine.MessageService.Error(ex.Message);
			}
		}

		private void OnRemoveButtonClick(object sender, EventArgs e)
		{
			IRepositorySource source = SelectedSource;
			// Yes removes the folder too, No only the entry, Cancel nothing.
			PromptResult result = SystemInstances.Engine.MessageService.Prompt(Strings.PromptRemoveLocation, PromptChoice.YesNoCancel, PromptResult.No);
			// Cancel, or any other result, leaves the sources unchanged.
			if (result == PromptResult.Yes || result == PromptResult.No)
			{
				Common.Repository.Sources.RemoveRepositorySource(source, result == PromptResult.Yes);
				RefillLocations(null);
			}
		}

		private void Move(int nOffset)
		{
			IRepositorySource source = SelectedSource;
			// The target index is the current index plus the offset. The button states keep it
			// within the list.
			Common.Repository.Sources.MoveRepository(source, _locationsListBox.SelectedIndex + nOffset);
			RefillLocations(source);
		}

		private void InitializeComponent()
		{
			_locationsListBox = new ListBox();
			_addButton = new Button();
			_editButton = new Button();
			_removeButton = new Button();
			_moveUpButton = new Button();
			_moveDownButton = new Button();
			_closeButton = new Button();
			SuspendLayout();

			_locationsListBox.Location = new Point(12, 12);
			_locationsListBox.Size = new Size(360, 160);
			_locationsListBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			_locationsListBox.SelectedIndexChanged += delegate { UpdateControlStates(); };

			Button[] buttons = { _addButton, _editButton, _removeButton, _moveUpButton, _moveDownButton };
			string[] texts = { Strings.EditLocationsAdd, Strings.EditLocationsEdit, Strings.EditLocationsRemove, Strings.EditLocationsMoveUp, Strings.EditLocationsMoveDown };
			for (int i = 0; i < buttons.Length; i++)
			{
				buttons[i].Text = texts[i];
				buttons[i].Location = new Point(384, 12 + i * 30);
				buttons[i].Size = new Size(96, 24);
				buttons[i].Anchor = AnchorStyles.Top | AnchorStyles.Right;
			}
			_addButton.Click += OnAddButtonClick;
			_editButton.Click += OnEditButtonClick;
			_removeButton.Click += OnRemoveButtonClick;
			_moveUpButton.Click += delegate { Move(-1); };
			_moveDownButton.Click += delegate { Move(1); };

			_closeButton.Text = Strings.EditLocationsClose;
			_closeButton.DialogResult = DialogResult.OK;
			_closeButton.Location = new Point(384, 184);
			_closeButton.Size = new Size(96, 24);
			_closeButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

			AcceptButton = _closeButton;
			CancelButton = _closeButton;
			ClientSize = new Size(492, 220);
			Controls.AddRange(new Control[] { _locationsListBox, _addButton, _editButton, _removeButton, _moveUpButton, _moveDownButton, _closeButton });
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = Strings.EditLocationsTitle;
			ResumeLayout(false);
		}
	}
}
