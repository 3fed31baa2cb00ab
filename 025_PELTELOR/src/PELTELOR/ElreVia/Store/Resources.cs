/*
 * Loads the store's icons through one ResourceManager, which is created on first access.
 */
namespace PELTELOR.ElreVia.Store
{
	/// <summary>
	/// The icons of the store (Resources.resx).
	/// </summary>
	internal class Resources
	{
		private static System.Resources.ResourceManager s_resourceManager;

		internal static System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if (s_resourceManager == null)
					s_resourceManager = new System.Resources.ResourceManager("PELTELOR.ElreVia.Store.Resources", typeof(Resources).Assembly);
				return s_resourceManager;
			}
		}

		/// <summary>
		/// GetObject returns null for a missing key, and that null passes through the cast; a
		/// resource of another type makes the cast throw.
		/// </summary>
		internal static System.Drawing.Icon StoreSmall { get { return (System.Drawing.Icon)ResourceManager.GetObject("StoreSmall"); } }
	}
}
