namespace PELTELOR.ElreVia.TaskConfigEditor
{
	public partial class TaskRootWindow
	{
		#region Ehichtla
		private System.Windows.Forms.Label _labelSettings;

		#region Vom Komponenten-Designer generierter Code

		/// <summary> 
		/// Erforderliche Methode für die Designerunterstützung.
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TaskRootWindow));
			this._labelSettings = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// _labelSettings
			// 
			resources.ApplyResources(this._labelSettings, "_labelSettings");
			this._labelSettings.Name = "_labelSettings";
			// 
			// TaskRootWindow
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this._labelSettings);
			this.Name = "TaskRootWindow";
			this.ResumeLayout(false);

		}
		#endregion
		#endregion
	}
}
