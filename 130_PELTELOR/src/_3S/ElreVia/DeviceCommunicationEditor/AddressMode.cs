namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{	
	/// <summary>
	/// Represent the GUI elements to be shown for com channels with this interface.
	/// </summary>
	public abstract class AddressMode
	{
		protected AddressMode()
		{
		}

		public static readonly int DEVICE_NAME = 0;
		public static readonly int ELREVIA_ADDRESS = 1;

		/// <summary>
		/// Written in the dotted groups of four hex digits that SystemAddressComparer parses.
		/// </summary>
		public static readonly string UNRESOLVED_ADDRESS = "0000.0000.0000";
	}
}
