/*
 * Wizard page for the task configuration factory, holding a label and a read-only name box whose
 * layout and text come from its resources. It reports itself complete unconditionally and exposes
 * the box so the factory can offer it as the name control.
 */
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Views;
using System.ComponentModel;
using System.Resources;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.TaskConfigObject
{
	[AssociatedOnlineHelpTopic("core.taskconfigeditor.editor.chm::/core_taskconfigeditor_editor_home.htm")]
	public class TaskConfigWizardPage : UserControl, ICompletingWizardPage
	{
		private Label label1;

		private TextBox _tbName;

		private Container components;

		public Control NameControl
		{
			get
			{
				return _tbName;
			}
		}

		internal string ConfigName
		{
			get
			{
				return _tbName.Text;
			}
		}

		public TaskConfigWizardPage()
		{
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		public bool IsCompletelyConfigured()
		{
			return true;
		}

		private void InitializeComponent()
		{
			ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(TaskConfigWizardPage));
			label1 = new Label();
			_tbName = new TextBox();
			SuspendLayout();
			componentResourceManager.ApplyResources(label1, "label1");
			label1.Name = "label1";
			componentResourceManager.ApplyResources(_tbName, "_tbName");
			_tbName.Name = "_tbName";
			_tbName.ReadOnly = true;
			base.Controls.Add(_tbName);
			base.Controls.Add(label1);
			base.Name = "TaskConfigWizardPage";
			componentResourceManager.ApplyResources(this, "$this");
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
