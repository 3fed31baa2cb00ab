/*
 * A modal search dialog over the objects of a project tree. Initialize wraps the project model in
 * a FindResultModel, and each edit of the search box reruns the model's Find and refills the
 * result view. Initialize must run before the form loads, because OnLoad already searches. The
 * caller reads SelectedObjectNode once the dialog closes with OK, which the open button, Enter or
 * a double click on a selected row produces.
 */
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.NavigatorControl
{
	public class FindObjectDialog : System.Windows.Forms.Form
	{
		public FindObjectDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The initial character is only stored here and goes into the search box when the form
		/// loads; '\0' means none.
		/// </summary>
		internal void Initialize(TreeTableModel projectModel, char initial)
		{
			_resultModel = new FindResultModel(projectModel);
			_resultView.Model = _resultModel;
			_initial = initial;
		}

		/// <summary>
		/// Only the first selected row counts; the result is null when that row's model node is not
		/// a FindResultObjectNode.
		/// </summary>
		internal ObjectNode SelectedObjectNode
		{
			get
			{
				TreeTableViewNode node = _resultView.SelectedNodes.Count > 0 ? _resultView.SelectedNodes[0] : null;
				FindResultObjectNode objectNode = _resultView.GetModelNode(node) as FindResultObjectNode;
				if (objectNode == null)
					{ return null; }
				return objectNode.ObjectNode;
			}
		}

		protected override void OnLoad(System.EventArgs e)
		{
			base.OnLoad(e);
			if (_initial != '\0')
			{
				_findWhatTextBox.Text = new string(_initial, 1);
				// The caret goes after the single pre-filled character, so further typing appends
				// to it.
				_findWhatTextBox.Select(1, 0);
			}
			_findWhatTextBox.Focus();
			_findWhatTextBox.Select();
			UpdateResults();
		}

		/// <summary>
		/// Selects and focuses the first hit after each search, so Enter opens it at once. The
		/// finally block restores the cursor and ends the batch update even if Find throws.
		/// </summary>
		private void UpdateResults()
		{
			try
			{
				_resultView.BeginUpdate();
				Cursor = System.Windows.Forms.Cursors.WaitCursor;

				int nResultCount = _resultModel.Find(_findWhatTextBox.Text);
				_resultLabel.Text = string.Format(Strings.ResultCount, nResultCount);

				if (_resultView.Nodes.Count > 0)
				{
					_resultView.Nodes[0].Selected = true;
					_resultView.Nodes[0].Focus(0);
				}
				_openButton.Enabled = _resultView.Nodes.Count > 0;
			}
			finally
			{
				Cursor = System.Windows.Forms.Cursors.Default;
				_resultView.EndUpdate();
			}
		}

		private void _findWhatTextBox_TextChanged(object sender, System.EventArgs e)
		{
			UpdateResults();
		}

		private void _resultView_DoubleClick(object sender, System.EventArgs e)
		{
			if (_resultView.SelectedNodes.Count > 0)
			{
				DialogResult = System.Windows.Forms.DialogResult.OK;
				Close();
			}
		}

		private void _resultView_SelectionChanged(object sender, System.EventArgs e)
		{
			// Open needs exactly one selected row, which SelectedObjectNode then returns.
			_openButton.Enabled = _resultView.SelectedNodes.Count == 1;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FindObjectDialog));
			this._resultView = new TreeTableView();
			this._resultLabel = new System.Windows.Forms.Label();
			this._closeButton = new System.Windows.Forms.Button();
			this._openButton = new System.Windows.Forms.Button();
			this._findWhatTextBox = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// _resultView
			// 
			resources.ApplyResources(this._resultView, "_resultView");
			this._resultView.BackColor = System.Drawing.SystemColors.Window;
			this._resultView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._resultView.DoNotShrinkColumnsAutomatically = false;
			this._resultView.ForceFocusOnClick = false;
			this._resultView.GridLines = false;
			this._resultView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this._resultView.HideSelection = true;
			this._resultView.ImmediateEdit = false;
			this._resultView.Indent = 20;
			this._resultView.KeepColumnWidthsAdjusted = true;
			this._resultView.Model = null;
			this._resultView.MultiSelect = false;
			this._resultView.Name = "_resultView";
			this._resultView.OpenEditOnDblClk = false;
			this._resultView.ReadOnly = false;
			this._resultView.Scrollable = true;
			this._resultView.ShowLines = true;
			this._resultView.ShowPlusMinus = true;
			this._resultView.ShowRootLines = false;
			this._resultView.SelectionChanged += new System.EventHandler(this._resultView_SelectionChanged);
			this._resultView.DoubleClick += new System.EventHandler(this._resultView_DoubleClick);
			// 
			// _resultLabel
			// 
			resources.ApplyResources(this._resultLabel, "_resultLabel");
			this._resultLabel.Name = "_resultLabel";
			// 
			// _closeButton
			// 
			resources.ApplyResources(this._closeButton, "_closeButton");
			this._closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._closeButton.Name = "_closeButton";
			this._closeButton.UseVisualStyleBackColor = true;
			// 
			// _openButton
			// 
			resources.ApplyResources(this._openButton, "_openButton");
			this._openButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._openButton.Name = "_openButton";
			this._openButton.UseVisualStyleBackColor = true;
			// 
			// _findWhatTextBox
			// 
			resources.ApplyResources(this._findWhatTextBox, "_findWhatTextBox");
			this._findWhatTextBox.Name = "_findWhatTextBox";
			this._findWhatTextBox.TextChanged += new System.EventHandler(this._findWhatTextBox_TextChanged);
			// 
			// FindObjectDialog
			// 
			this.AcceptButton = this._openButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this._closeButton;
			this.Controls.Add(this._findWhatTextBox);
			this.Controls.Add(this._openButton);
			this.Controls.Add(this._closeButton);
			this.Controls.Add(this._resultView);
			this.Controls.Add(this._resultLabel);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FindObjectDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private FindResultModel _resultModel;
		private char _initial;

		private System.ComponentModel.IContainer components;
		private TreeTableView _resultView;
		private System.Windows.Forms.Label _resultLabel;
		private System.Windows.Forms.Button _closeButton;
		private System.Windows.Forms.Button _openButton;
		private System.Windows.Forms.TextBox _findWhatTextBox;
	}
}
