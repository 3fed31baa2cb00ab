/*
 * Dialog that reruns a library search on each keystroke and returns the chosen library's display
 * name. Each text change passes the text and LibraryFilter to the result control. SelectedLibrary
 * is then re-read from the control's selection, and the Open button is enabled only while that
 * value is non-null. Double-clicking a result closes the dialog with OK, but only when something
 * is selected. Open and Close end the dialog through the DialogResult value set on each button.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.LibManEditor
{
	public class FindLibraryDialog2 : Form
	{
		#region Fields
		private IContainer components;
		private TextBox _findWhatTextBox;
		private Button _openButton;
		private Button _closeButton;
		private FulltextSearchControl _resultView;
		#endregion

		#region Construction / Destruction
		public FindLibraryDialog2()
		{
			InitializeComponent();
		}
		#endregion

		#region Public Properties
		/// <summary>
		/// Must be set before the dialog loads, because OnLoad starts the first search with this
		/// filter.
		/// </summary>
		internal string[] LibraryFilter { get; set; }
		internal string SelectedLibrary { get; private set; }
		#endregion

		#region Public Methods
		#endregion

		#region Protected Methods
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			_findWhatTextBox.Focus();
			_findWhatTextBox.Select();
			// Searches once with any preset text, so results appear before the user types
			// anything.
			UpdateResults();
		}

		#endregion

		#region Private Methods
		private void UpdateResults()
		{
			_resultView.SetFulltextSearchString(_findWhatTextBox.Text,LibraryFilter);
			UpdateControlStates();
		}

		private void UpdateControlStates()
		{
			SelectedLibrary = _resultView.SelectedDisplayName;
			_openButton.Enabled = SelectedLibrary != null;
		}
		#endregion

		#region Event Handling
		private void _findWhatTextBox_TextChanged(object sender, EventArgs e)
		{
			UpdateResults();
		}

		/// <summary>
		/// Refreshes state first, so SelectedLibrary and the button reflect the current selection
		/// before the dialog decides whether to close.
		/// </summary>
		private void OnListDoubleClick(object sender, EventArgs e)
		{
			UpdateControlStates();
			if (_openButton.Enabled)
			{
				DialogResult = DialogResult.OK;
				Close();
			}
		}

		private void OnSelectionChanged(object sender, EventArgs e)
		{
			UpdateControlStates();
		}

		/// <summary>
		/// Stops any running search. The dialog still closes, because the button's DialogResult is
		/// Cancel.
		/// </summary>
		private void OnCloseButtonClick(object sender, EventArgs e)
		{
			_resultView.Cancel();
		}
		#endregion

		#region Internal class definitions
		#endregion

		#region Private Form generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FindLibraryDialog2));
			this._findWhatTextBox = new System.Windows.Forms.TextBox();
			this._openButton = new System.Windows.Forms.Button();
			this._closeButton = new System.Windows.Forms.Button();
			this._resultView = new FulltextSearchControl();
			this.SuspendLayout();
			resources.ApplyResources(this._findWhatTextBox, "_findWhatTextBox");
			this._findWhatTextBox.Name = "_findWhatTextBox";
			this._findWhatTextBox.TextChanged += new System.EventHandler(this._findWhatTextBox_TextChanged);
			resources.ApplyResources(this._openButton, "_openButton");
			this._openButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._openButton.Name = "_openButton";
			this._openButton.UseVisualStyleBackColor = true;
			resources.ApplyResources(this._closeButton, "_closeButton");
			this._closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._closeButton.Name = "_closeButton";
			this._closeButton.UseVisualStyleBackColor = true;
			this._closeButton.Click += new System.EventHandler(this.OnCloseButtonClick);
			resources.ApplyResources(this._resultView, "_resultView");
			this._resultView.Name = "_resultView";
			this._resultView.SelectionChanged += new System.EventHandler(this.OnSelectionChanged);
			this._resultView.ListDoubleClick += new System.EventHandler(this.OnListDoubleClick);
			this.AcceptButton = this._openButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this._closeButton;
			this.Controls.Add(this._resultView);
			this.Controls.Add(this._findWhatTextBox);
			this.Controls.Add(this._openButton);
			this.Controls.Add(this._closeButton);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FindLibraryDialog2";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
		#endregion
	}
}
