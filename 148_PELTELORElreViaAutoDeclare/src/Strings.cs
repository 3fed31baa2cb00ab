/*
 * Exposes the part's localized texts as static properties, each looked up by key through one
 * resource manager that is created on first use and bound to this assembly's Strings resources.
 */
namespace PELTELOR.ElreVia.AutoDeclare
{
	/// <summary>
	/// The texts of the part (Strings.resx); also the type by which the engine's resource manager finds them.
	/// </summary>
	internal class Strings
	{
		private static System.Resources.ResourceManager s_resourceManager;

		internal static System.Resources.ResourceManager ResourceManager
		{
			get
			{
				// Created on first access and then reused by every text property below.
				if (s_resourceManager == null)
					s_resourceManager = new System.Resources.ResourceManager("PELTELOR.ElreVia.AutoDeclare.Strings", typeof(Strings).Assembly);
				return s_resourceManager;
			}
		}

		/// <summary>
		/// Each property looks its key up again on every read, using the current UI culture; a key
		/// missing from the resources yields null.
		/// </summary>
		internal static string AddObject { get { return ResourceManager.GetString("AddObject"); } }
		internal static string CreateObject { get { return ResourceManager.GetString("CreateObject"); } }
		internal static string BaseTypeExpected { get { return ResourceManager.GetString("BaseTypeExpected"); } }
		internal static string LowerBoundExpected { get { return ResourceManager.GetString("LowerBoundExpected"); } }
		internal static string UpperBoundExpected { get { return ResourceManager.GetString("UpperBoundExpected"); } }
	}
}
