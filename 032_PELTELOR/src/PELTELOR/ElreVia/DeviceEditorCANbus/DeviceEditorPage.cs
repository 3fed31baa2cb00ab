using PELTELOR.ElreVia.DeviceEditor;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
	/// <summary>
	/// Editor page for a CAN device. It serves as its own control and has no icon.
	/// </summary>
	public class DeviceEditorPage : System.Windows.Forms.UserControl, IEditorPage, IEditorPageAppearance
	{
		private System.ComponentModel.Container components = null;

		public DeviceEditorPage()
		{
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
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
			this.SuspendLayout();
			// 
			// DeviceEditorPage
			// 
			this.Name = "DeviceEditorPage";
			this.ResumeLayout(false);
		}
		#endregion

		#region IEditorPage Members

		public System.Windows.Forms.Control Control
		{
			get
			{
				return this;
			}
		}

		#endregion

		#region IEditorPageAppearance Members

		public System.Drawing.Icon Icon
		{
			get
			{
				return null;
			}
		}

		public string PageName
		{
			get
			{
				return Strings.ModuleEditorPageName;
			}
		}

		public string PageIdentifier
		{
			get
			{
				// Fixed identifier of this page, independent of the localized PageName.
				return "CANModulePage";
			}
		}

		#endregion

    }

}
