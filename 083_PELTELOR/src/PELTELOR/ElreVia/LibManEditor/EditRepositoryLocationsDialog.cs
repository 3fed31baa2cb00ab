using System;
using System.IO;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.LibManObject;

namespace PELTELOR.ElreVia.LibManEditor
{
	/// <summary>
	/// Edits the list of library repository locations through the RepositoryModel: add a folder as
	/// a repository, remove one (its files stay), and move one up or down in the search order.
	/// </summary>
	internal class EditRepositoryLocationsDialog : Form
	{
		private readonly RepositoryModel _model = new RepositoryModel();
		private readonly TreeTableView _view = new TreeTableView();
		private readonly Button _addButton = new Button();
		private readonly Button _removeButton = new Button();
		private readonly Button _upButton = new Button();
		private readonly Button _downButton = new Button();
		private readonly Button _closeButton = new Button();

		public EditRepositoryLocationsDialog()
		{
			Text = Strings.ColumnLocation;
			ClientSize = new System.Drawing.Size(600, 300);
			StartPosition = FormStartPosition.CenterParent;
			_view.SetBounds(8, 8, 480, 284);
			_view.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			// The columns grow to fit the paths and names, which a column of the default width cuts.
			_view.DoNotShrinkColumnsAutomatically = true;
			_view.Model = _model;
			int y = 8;
			foreach (Button button in new[] { _addButton, _removeButton, _upButton, _downButton })
			{
				button.SetBounds(496, y, 96, 24);
				button.Anchor = AnchorStyles.Top | AnchorStyles.Right;
				y += 30;
			}
			_addButton.Text = "Add...";
			_removeButton.Text = "Remove";
			_upButton.Text = "Move Up";
			_downButton.Text = "Move Down";
			_closeButton.Text = "Close";
			_closeButton.SetBounds(496, 268, 96, 24);
			_closeButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			_closeButton.DialogResult = DialogResult.OK;
			_addButton.Click += OnAddButtonClick;
			_removeButton.Click += delegate { if (SelectedRepository != null) _model.Remove(SelectedRepository, false); };
			_upButton.Click += delegate { if (SelectedRepository != null && _model.CanMoveUp(SelectedRepository)) _model.MoveUp(SelectedRepository); };
			_downButton.Click += delegate { if (SelectedRepository != null && _model.CanMoveDown(SelectedRepository)) _model.MoveDown(SelectedRepository); };
			Controls.AddRange(new Control[] { _view, _addButton, _removeButton, _upButton, _downButton, _closeButton });
			AcceptButton = _closeButton;
			CancelButton = _closeButton;
		}

		private IManagedLibraryRepository SelectedRepository
		{
			get
			{
				if (_view.SelectedNodes.Count == 0)
					return null;
				RepositoryNode node = _view.GetModelNode(_view.SelectedNodes[0]) as RepositoryNode;
				return node != null ? node.Repository : null;
			}
		}

		private void OnAddButtonClick(object sender, EventArgs e)
		{
			using (FolderBrowserDialog dlg = new FolderBrowserDialog())
			{
				if (dlg.ShowDialog(this) != DialogResult.OK)
					return;
				// The new repository is named after its folder and put before the selected one.
				_model.Add(dlg.SelectedPath, Path.GetFileName(dlg.SelectedPath.TrimEnd(Path.DirectorySeparatorChar)), SelectedRepository);
			}
		}
	}
}
