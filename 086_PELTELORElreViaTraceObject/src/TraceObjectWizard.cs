using System;
using System.ComponentModel;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.OnlineHelp;
namespace PELTELOR.ElreVia.TraceObject
{
	/// <summary>
	/// This dialog is used during the creation of a Trace Object.
	/// It displays the entered name of the Trace object.
	/// For this the user has the ability to rename the default - name.
	/// </summary>
    [AssociatedOnlineHelpTopic("core.traceeditor.tracesampling.chm::/core_traceeditor_tracesampling_home.htm")]
	public class TraceObjectWizard : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.TextBox cNameControl;
		private System.Windows.Forms.Label label1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Hands out the text box itself, so the caller can read or preset the entered name.
		/// </summary>
		public TextBox NameControl
		{
			get { return cNameControl; }
		}

		public TraceObjectWizard()
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();
			// Runs after InitializeComponent, so the localized text replaces the text from the
			// resources.
			label1.Text = Strings.NameOfTrace;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only managed components are released, and only on an explicit dispose. The child
			// controls are released by base.Dispose.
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TraceObjectWizard));
            this.cNameControl = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // cNameControl
            // 
            this.cNameControl.AccessibleDescription = null;
            this.cNameControl.AccessibleName = null;
            resources.ApplyResources(this.cNameControl, "cNameControl");
            this.cNameControl.BackgroundImage = null;
            this.cNameControl.Name = "cNameControl";
            // 
            // label1
            // 
            this.label1.AccessibleDescription = null;
            this.label1.AccessibleName = null;
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // TraceObjectWizard
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.BackgroundImage = null;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cNameControl);
            this.Name = "TraceObjectWizard";
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
	}
}
