/*
 * Gives the store's localized texts: each property reads its key through one ResourceManager,
 * created on first access under a fixed base name.
 */
namespace PELTELOR.ElreVia.Store
{
	/// <summary>
	/// The texts of the store (Strings.resx).
	/// </summary>
	internal class Strings
	{
		private static System.Resources.ResourceManager s_resourceManager;

		internal static System.Resources.ResourceManager ResourceManager
		{
			get
			{
				// The base name must match the embedded resource in this class's assembly; if it
				// does not, the lookups fail.
				if (s_resourceManager == null)
					s_resourceManager = new System.Resources.ResourceManager("PELTELOR.ElreVia.Store.Strings", typeof(Strings).Assembly);
				return s_resourceManager;
			}
		}

		/// <summary>
		/// No culture is passed, so every text here follows the thread's current UI culture at the
		/// moment it is read; a key missing from the resources yields null.
		/// </summary>
		internal static string Store { get { return ResourceManager.GetString("Store"); } }
		internal static string ElreViaOnlineStore { get { return ResourceManager.GetString("ElreViaOnlineStore"); } }
		internal static string DownloadIsRunning { get { return ResourceManager.GetString("DownloadIsRunning"); } }
		internal static string AdministrativeRightsRequired { get { return ResourceManager.GetString("AdministrativeRightsRequired"); } }
		internal static string PackageAlreadyInstalled { get { return ResourceManager.GetString("PackageAlreadyInstalled"); } }
		internal static string LicenseHint { get { return ResourceManager.GetString("LicenseHint"); } }
		internal static string DongleNeeded { get { return ResourceManager.GetString("DongleNeeded"); } }
		internal static string SaveLoginQuestion { get { return ResourceManager.GetString("SaveLoginQuestion"); } }
		internal static string Cancel { get { return ResourceManager.GetString("Cancel"); } }
		internal static string ConnectTo { get { return ResourceManager.GetString("ConnectTo"); } }
		internal static string ConnectToProxyServer { get { return ResourceManager.GetString("ConnectToProxyServer"); } }
	}
}
