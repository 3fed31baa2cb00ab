/*
 * A user control for entering a task name: a labelled text box whose texts and layout come from
 * resources, and an error provider that can flag that box. The constructor builds the controls,
 * and the host then reads the name through NameControl and sets MaxTasksReached to show or clear
 * an error beside the box.
 */
using System.ComponentModel;
using System.Resources;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.TaskObject
{
	/// <summary>
	/// Summary description for TaskObjectWizardPage.
	/// </summary>
	[AssociatedOnlineHelpTopic("core.taskconfigeditor.editor.chm::/Task_Editor.htm")]
	public class TaskObjectWizardPage : UserControl
	{
		#region Fields
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox _tbName;
		private System.ComponentModel.IContainer components;

		private ErrorProvider _errorProvider;

		#endregion Fields

		#region Constructors

		public TaskObjectWizardPage()
		{
			InitializeComponent();
		}

		#endregion Constructors

		#region Interface

		/// <summary>
		/// Returns the name text box typed only as Control.
		/// </summary>
		public Control NameControl
		{
			get { return _tbName; }
		}

		#endregion

		#region Dispose

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The container holds the error provider created in InitializeComponent, so it is
			// disposed only on an explicit dispose.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#endregion Dispose

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TaskObjectWizardPage));
            this.label1 = new System.Windows.Forms.Label();
            this._tbName = new System.Windows.Forms.TextBox();
            this._errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).BeginInit();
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
            this._errorProvider.SetIconPadding(this._tbName, ((int)(resources.GetObject("_tbName.IconPadding"))));
            this._tbName.Name = "_tbName";
            // 
            // _errorProvider
            // 
            this._errorProvider.ContainerControl = this;
            // 
            // TaskObjectWizardPage
            // 
            this.Controls.Add(this._tbName);
            this.Controls.Add(this.label1);
            resources.ApplyResources(this, "$this");
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

		#region Implementation

		/// <summary>
		/// There is no getter; the error provider holds the only record of this state.
		/// </summary>
		public bool MaxTasksReached
		{
			set
			{
				if (value)
				{
					string stError = SystemInstances.Engine.ResourceManager.GetString(typeof(Resources), "ErrMaxTasksReached");
					_errorProvider.SetError(_tbName, stError);
				}
				else
				{
					// Passing null clears the error icon and its message on the name box.
					_errorProvider.SetError(_tbName, null);
				}
			}
		}

		#endregion Implementation
	}
}
