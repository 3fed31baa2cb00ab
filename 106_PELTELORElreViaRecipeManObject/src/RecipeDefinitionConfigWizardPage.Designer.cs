namespace PELTELOR.ElreVia.RecipeManObject
{
		partial class RecipeDefinitionConfigWizardPage
		{
				/// <summary> 
				/// Erforderliche Designervariable.
				/// </summary>
				private System.ComponentModel.Container components = null;

				/// <summary> 
				/// Verwendete Ressourcen bereinigen.
				/// </summary>
				/// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
				protected override void Dispose(bool disposing)
				{
						if (disposing && (components != null))
						{
								components.Dispose();
						}
						base.Dispose(disposing);
				}

				#region Vom Komponenten-Designer generierter Code

				/// <summary> 
				/// Erforderliche Methode für die Designerunterstützung. 
				/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
				/// </summary>
				private void InitializeComponent()
				{
						System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RecipeDefinitionConfigWizardPage));
						this._tbName = new System.Windows.Forms.TextBox();
						this.label1 = new System.Windows.Forms.Label();
						this.label2 = new System.Windows.Forms.Label();
						this.SuspendLayout();
						// 
						// _tbName
						// 
						resources.ApplyResources(this._tbName, "_tbName");
						this._tbName.Name = "_tbName";
						// 
						// label1
						// 
						resources.ApplyResources(this.label1, "label1");
						this.label1.Name = "label1";
						// 
						// label2
						// 
						resources.ApplyResources(this.label2, "label2");
						this.label2.Name = "label2";
						// 
						// RecipeDefinitionConfigWizardPage
						// 
						this.Controls.Add(this.label2);
						this.Controls.Add(this._tbName);
						this.Controls.Add(this.label1);
						this.Name = "RecipeDefinitionConfigWizardPage";
						resources.ApplyResources(this, "$this");
						this.ResumeLayout(false);
						this.PerformLayout();
				}

				#endregion

				private System.Windows.Forms.TextBox _tbName;
				private System.Windows.Forms.Label label1;
				private System.Windows.Forms.Label label2;
		}
}
