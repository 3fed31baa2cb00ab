namespace PELTELOR.ElreVia.DefaultNavigators
{
	/// <summary>
	/// Specifies the type of objects to be displayed in corresponding default views.
	/// </summary>
	/// <since>3.3.0.0</since>
	public enum Filter
	{
		/// <summary>
		/// Devices and device-related objects.
		/// </summary>
		Devices,
		/// <summary>
		/// POUs and POU-related objects.
		/// </summary>
		POUs,
		/// <summary>
		/// Show all objects.
		/// </summary>
		All
	}
}
