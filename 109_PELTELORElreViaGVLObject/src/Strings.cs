namespace PELTELOR.ElreVia.GVLObject
{
	/////////////////////////////////////////////////////////////////////////////
	/// <remarks>
	/// Strings from other assemblies or temporary strings should be defined here.
	/// Those strings are then explicitly bound to their intended namespace and assembly.
	/// </remarks>
	internal class Strings
	{
		#region Construction

		/// <summary>
		/// default constructor
		/// </summary>
		public Strings() {
		}

		#endregion
	}
}
