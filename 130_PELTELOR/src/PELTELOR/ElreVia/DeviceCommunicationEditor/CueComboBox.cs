namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	using System;
	using System.Runtime.InteropServices;
	using System.Windows.Forms;

	/// <summary>
	/// A combo box control with Cue Tip feature.
	/// </summary>
	public class CueComboBox : ComboBox
	{
		/// <summary>
		///  This message is show a tip cue text on Combobox edit control.
		/// </summary>
		private const int CB_SETCUEBANNER = 0x1703;
		/// <summary>
		/// Store the tip cue text that will be shown.
		/// </summary>
		private string _stCue;

		/// <summary>
		/// The windows message function. Used to sent a message to the control
		/// </summary>
		[DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Unicode)]
		private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wp, string lp);

		/// <summary>
		/// Gets or set the tip cue text
		/// </summary>
		public string Cue
		{
			get
			{
				return _stCue;
			}
			set
			{
				_stCue = value;
				UpdateCue();
			}
		}

		/// <summary>
		/// Performs a windows message to display the tip cue text
		/// </summary>
		private void UpdateCue()
		{
			// Without a handle the text is only stored and sent from OnHandleCreated; null sends
			// nothing, keeping any earlier banner.
			if (IsHandleCreated && (_stCue != null))
			{
				// wParam must be zero; the text is marshalled as Unicode.
				SendMessage(Handle, CB_SETCUEBANNER, (IntPtr)0, _stCue);
			}
		}

		/// <summary>
		/// Raises the HandleCreated event.
		/// </summary>
		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			// A recreated handle loses the banner, so it is sent again each time.
			UpdateCue();
		}

	}
}
