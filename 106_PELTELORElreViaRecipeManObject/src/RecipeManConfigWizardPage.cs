using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.RecipeManObject
{
	[AssociatedOnlineHelpTopic("core.recipemanager.editor.chm::/core_recipemanager_editor_home.htm")]
	public class RecipeManConfigWizardPage : UserControl
	{
		private System.Windows.Forms.Label label1;
		/// <summary>
		/// Internal access to the name box. The box is read-only, so the user cannot edit the shown
		/// name.
		/// </summary>
		internal System.Windows.Forms.Control NameControl { get { return _tbName; } }
		private System.Windows.Forms.TextBox _tbName;
		
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public RecipeManConfigWizardPage()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Components are released only on explicit disposal, not when called from the
			// finalizer.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RecipeManConfigWizardPage));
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
			this._tbName.ReadOnly = true;
			// 
			// RecipeManConfigWizardPage
			// 
			this.Controls.Add(this._tbName);
			this.Controls.Add(this.label1);
			this.Name = "RecipeManConfigWizardPage";
			resources.ApplyResources(this, "$this");
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
