using PELTELOR.ElreVia.AlarmConfigurationObjects;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.Common.Adapter
{
	/// <summary>
	/// The DefaultDetailAdapter class wraps an IConfigurable and provides a user readable string.
	/// </summary>
	/// <remarks>
	/// A string "Configuration incomplete" is used as presentation if IConfigurable.Details throws an IncompleteConfigurationException.
	/// </remarks>
	internal sealed class DefaultDetailAdapter : IDetailAdapter
	{
        private IConfigurable _configurable;

        private DefaultDetailAdapter(IConfigurable configurable)
        {
            // Details is read only so that IncompleteConfigurationException is raised here.
            // CreateInstance then returns an IncompleteConfigurationDetailAdapter instead.
            string stDetails = configurable.Details;
            _configurable = configurable;
        }

        internal static IDetailAdapter CreateInstance(IConfigurable configurable)
        {
            IDetailAdapter adaper = null;
            try
            {
                adaper = new DefaultDetailAdapter(configurable);
            }
            catch (IncompleteConfigurationException)
            {
                adaper = new IncompleteConfigurationDetailAdapter();
            }
            return adaper;
        }

		#region IDetailAdapter Members

		/// <summary>
		/// Gets the string represents the IConfigurable of this instance
		/// </summary>
		public string Details
		{
			get
			{
                // Read again on every access, not cached from the constructor.
                return _configurable.Details;
			}
		}

		/// <summary>
		/// Gets a boolean value indicating whether the IConfigurable throws an IncompleteConfigurationException when Details is being accessed
		/// </summary>
		public bool Incomplete
		{
			get
			{
				return false;
			}
		}

		#endregion
	}
}
