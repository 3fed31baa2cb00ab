/*
 * Dialog that lets the user either pick a library or ignore one, leaving the choice in Result.
 * Browse asks the library UI services for a library, and Ignore stores a fixed marker. Closing
 * with the Cancel button leaves Result null. Callers should read Result only after ShowDialog
 * returns.
 */
#region Using Directives

using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;

#endregion

namespace PELTELOR.ElreVia.LibManObject
{
	[AssociatedOnlineHelpTopic("elrevia.chm::/core_elreviaprojectconverter_options_home.htm")]
	public partial class TargetLibraryLabelTreeTableViewEditorDialog : Form
	{
		#region Constructors

		public TargetLibraryLabelTreeTableViewEditorDialog()
		{
			InitializeComponent();
		}

		#endregion

		#region Private Methods

		private void _ignoreButton_Click(object sender, EventArgs e)
		{
			// The marker tells callers the user chose to ignore; it must be checked before Result
			// is treated as a library.
			_stResult = "$ignore$";
			DialogResult = DialogResult.OK;
			Close();
		}

		private void _browseButton_Click(object sender, EventArgs e)
		{
			string filter = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "SelectLibrary");
			string title = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "SelectLibraryDescription");
			_stResult = LIBRARY_UI_SERVICES.SelectLibrary(this, filter, title);
			// A null selection yields Cancel, so OK from Browse always comes with a non-null
			// Result.
			DialogResult = _stResult != null ? DialogResult.OK : DialogResult.Cancel;
			Close();
		}

		#endregion

		#region Constants

		private static readonly Guid GUID_LIBRARYUISERVICES = new Guid("{881AEB4E-87AD-46e8-AEC5-486B81054262}");
		/// <summary>
		/// Created once through ComponentManager from the GUID above and shared by every dialog
		/// instance.
		/// </summary>
		private static readonly ILibraryUIServices LIBRARY_UI_SERVICES = (ILibraryUIServices)ComponentManager.Singleton.CreateInstance(GUID_LIBRARYUISERVICES);
		private string _stResult;

		#endregion

		#region Properties

		public string Result
		{
			get { return _stResult; }
		}

		#endregion

		#region Disposing

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion
	}
}
