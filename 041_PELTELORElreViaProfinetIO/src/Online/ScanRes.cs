/*
 * Supplies the scan dialog's column titles from the resource
 * "PELTELOR.ElreVia.ProfinetIO.Online.ScanRes" in this assembly. The manager is created on first
 * use and then reused, and each property looks up its string on every read.
 */
using System.Resources;

namespace PELTELOR.ElreVia.ProfinetIO.Online
{
	/// <summary>The column names of the scan dialog.</summary>
	internal class ScanRes
	{
		private static ResourceManager resourceMan;

		internal static ResourceManager ResourceManager
		{
			get
			{
				if (resourceMan == null)
					resourceMan = new ResourceManager("PELTELOR.ElreVia.ProfinetIO.Online.ScanRes", typeof(ScanRes).Assembly);
				return resourceMan;
			}
		}

		/// <summary>
		/// GetString returns null when the resource has no entry under that name.
		/// </summary>
		internal static string ColumnStationName { get { return ResourceManager.GetString("ColumnStationName"); } }
		internal static string ColumnMAC { get { return ResourceManager.GetString("ColumnMAC"); } }
		internal static string ColumnIP { get { return ResourceManager.GetString("ColumnIP"); } }
		internal static string ColumnSubnetMask { get { return ResourceManager.GetString("ColumnSubnetMask"); } }
		internal static string ColumnIdentNr { get { return ResourceManager.GetString("ColumnIdentNr"); } }
	}
}
