using System.ComponentModel;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.CAMObject
{
	public class CAMWizardPage : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox _tbName;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public CAMWizardPage()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Returns the name text box itself, so callers can handle it as a plain control.
		/// </summary>
		public Control NameControl
		{
			get{return this._tbName;}
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			// The base class disposes the child controls.
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CAMWizardPage));
			this.label1 = new System.Windows.Forms.Label();
			this._tbName = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// _tbName
			// 
			resources.ApplyResources(this._tbName, "_tbName");
			this._tbName.Name = "_tbName";
			// 
			// CamWizardPage
			// 
			this.Controls.Add(this._tbName);
			this.Controls.Add(this.label1);
			this.Name = "CamWizardPage";
			resources.ApplyResources(this, "$this");
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		internal string CAMName
		{
			get
			{
				// The text is returned exactly as typed, with no trimming or checks.
				return this._tbName.Text;
			}
		}
	}
}
