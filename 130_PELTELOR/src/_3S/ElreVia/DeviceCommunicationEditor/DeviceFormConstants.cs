namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	/// <summary>
	/// Constants related to the generic communication interface of a device.
	/// </summary>
	public abstract class DeviceFormConstants
	{
		/// <summary>
		/// Abstract with a protected constructor, so the class only carries its static mode values.
		/// </summary>
		protected DeviceFormConstants()
		{
		}

		/// <summary>Mode used when the form is called for an existing device.</summary>
		public static readonly int MODE_EDIT_DEVICE = 0;
		/// <summary>Mode used when the form is called in order to create a new device.</summary>
		public static readonly int MODE_ADD_DEVICE = 1;

	}
}
