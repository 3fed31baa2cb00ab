
namespace PELTELOR.ElreVia.AlarmConfigurationEditors.Common.Adapter
{
	/// <summary>
	/// The IncompleteConfigurationDetailAdapter class provides a user readable string for an incomplete configuration.
	/// </summary>
	/// <remarks>
	/// A string "Configuration incomplete" is used as presentation if IConfigurable.Details throws an IncompleteConfigurationException.
	/// </remarks>
	internal sealed class IncompleteConfigurationDetailAdapter : IDetailAdapter
	{
		/// <summary>
		/// Fixed text shown when the details cannot be computed. This adapter always reports
		/// Incomplete as true.
		/// </summary>
		public string Details
        {
			get
			{
				return Strings.ConfigurationIncomplete_Text;
			}
		}
        
        /// <summary>
		/// Gets a boolean value indicating whether the IConfigurable throws an IncompleteConfigurationException when Details is being accessed
		/// </summary>
		public bool Incomplete
		{
			get
			{
				return true;
			}
		}
	}

}
