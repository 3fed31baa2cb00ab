using System;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.DeviceEditorCIP.Ctrl
{
	/// <summary>
	/// Base of the CIP control groups: a user control that tells its page when the user changed a
	/// setting.
	/// </summary>
	public class ControlGroupBase : UserControl
	{
		public delegate void SettingsChangedEvent(object sender, EventArgs e);

		public event SettingsChangedEvent OnSettingsChanged;

		protected void InvokeOnSettingsChanged(object sender, EventArgs e)
		{
			if (OnSettingsChanged != null)
				OnSettingsChanged(sender, e);
		}
	}
}
