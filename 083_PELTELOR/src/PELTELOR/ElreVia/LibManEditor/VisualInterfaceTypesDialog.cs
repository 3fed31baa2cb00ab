/*
 * Fixed-size modal dialog that shows a property control with explanation and help labels and OK
 * and Cancel buttons. Layout and texts are applied from the form's resources in
 * InitializeComponent. The caller hands in a property model provider through
 * SetPropertyModelProvider, which binds it to the property control and sets the column widths.
 * Each button closes the dialog with its own DialogResult.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml.Schema;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.LibManEditor
{
	[AssociatedOnlineHelpTopic("core.libmaneditor.editor.chm::/editor_window.htm")]
	public class VisualInterfaceTypesDialog : System.Windows.Forms.Form
	{
		/// <summary>
		/// These are the widths of the property control's two columns, applied when a provider is
		/// bound.
		/// </summary>
		private static readonly int[] _nColumnWidth = { 180, 180};
		//------------------------------------------------------------------

		private IPropertyModelProvider _modelProvider;
		private System.Windows.Forms.Label _explanationLabel;
		private System.Windows.Forms.Button _okButton;
		private System.Windows.Forms.Button _cancelButton;
		private PELTELOR.ElreVia.Controls.Controls.PropertyControl _propertyControl;
		private System.Windows.Forms.Panel _panelOkCancel;
		private System.Windows.Forms.Label _labelHelp;
		
		/// <summary>Required designer variable.</summary>
		private System.ComponentModel.Container components = null;

		// ------------------------------------------------------------------

		public VisualInterfaceTypesDialog()
		{
			InitializeComponent();
		}

		// ------------------------------------------------------------------

		public void SetPropertyModelProvider(object propertyModelProvider)
		{
			IPropertyModelProvider modelProvider = propertyModelProvider as IPropertyModelProvider;

			// Objects that are not providers are ignored. Passing the provider that is already
			// bound also does nothing, so repeated calls do not rebind the control.
			if (modelProvider != null && _modelProvider != modelProvider)
			{
				_modelProvider = modelProvider;
				_propertyControl.PropertyModelProvider = modelProvider;
				_propertyControl.ColumnWidths = _nColumnWidth;
			}
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			// The base form is disposed in both the disposing and finalizer paths; only the
			// designer container depends on the disposing flag.
			base.Dispose(disposing);
		}

		//-------------------------------------------------------------------
	
		
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VisualInterfaceTypesDialog));
			this._propertyControl = new PELTELOR.ElreVia.Controls.Controls.PropertyControl();
			this._explanationLabel = new System.Windows.Forms.Label();
			this._okButton = new System.Windows.Forms.Button();
			this._cancelButton = new System.Windows.Forms.Button();
			this._panelOkCancel = new System.Windows.Forms.Panel();
			this._labelHelp = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// _propertyControl
			// 
			resources.ApplyResources(this._propertyControl, "_propertyControl");
			this._propertyControl.Name = "_propertyControl";
			this._propertyControl.PropertyModelProvider = null;
			this._propertyControl.SortAscending = true;
			this._propertyControl.SortByCategory = "";
			this._propertyControl.SortByType = true;
			// 
			// _explanationLabel
			// 
			resources.ApplyResources(this._explanationLabel, "_explanationLabel");
			this._explanationLabel.Name = "_explanationLabel";
			// 
			// _okButton
			// 
			this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			resources.ApplyResources(this._okButton, "_okButton");
			this._okButton.Name = "_okButton";
			this._okButton.Click += new System.EventHandler(this.OnOkButtonClick);
			// 
			// _cancelButton
			// 
			this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this._cancelButton, "_cancelButton");
			this._cancelButton.Name = "_cancelButton";
			// 
			// _panelOkCancel
			// 
			resources.ApplyResources(this._panelOkCancel, "_panelOkCancel");
			this._panelOkCancel.Name = "_panelOkCancel";
			// 
			// _labelHelp
			// 
			resources.ApplyResources(this._labelHelp, "_labelHelp");
			this._labelHelp.Name = "_labelHelp";
			// 
			// VisualInterfaceTypesDialog
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this._explanationLabel);
			this.Controls.Add(this._cancelButton);
			this.Controls.Add(this._okButton);
			this.Controls.Add(this._labelHelp);
			this.Controls.Add(this._propertyControl);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "VisualInterfaceTypesDialog";
			this.ShowInTaskbar = false;
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Close the dialog with OK
		/// </summary>
		private void OnOkButtonClick(object sender, EventArgs e)
		{
			// Setting DialogResult on a modal form closes it with OK.
			DialogResult = DialogResult.OK;
		}

	}
}
