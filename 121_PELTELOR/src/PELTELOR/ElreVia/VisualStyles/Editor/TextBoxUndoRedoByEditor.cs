using System;
using System.ComponentModel;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.VisualStyles.Editor {
	/// <summary>
	/// Text box whose Undo and Redo commands are left to the editor's view, so they run through the
	/// editor's undo steps.
	/// </summary>
	public class TextBoxUndoRedoByEditor : TextBox, ISuppressStandardControlHandling {

		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Initializes a new instance of the TextBoxUndoRedoByEditor class.
		/// </summary>
		public TextBoxUndoRedoByEditor() {
			this.InitializeComponent();
		}


		#region ISuppressStandardControlHandling Members

		public bool HandleStandardCommandByView(Guid gdStandardCommand) {
			// True only for EditUndo and EditRedo. Every other command returns false.
			if (gdStandardCommand == Guids.EditUndo || gdStandardCommand == Guids.EditRedo) {
				return true;
			}
			return false;
		}

		#endregion

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
		}

		#endregion
	}
}
