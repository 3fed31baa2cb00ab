namespace PELTELOR.ElreVia.ProfinetIO.Import
{
	#region ConnectorInterfaces

	/// <summary>
	/// Provides a list of the known PROFINET IO connector interfaces
	/// </summary>
	internal class ConnectorInterfaces
	{
		/// <summary>
		/// The PROFINET master interface
		/// </summary>
		public const string Common_PNIO2 = "Common.PNIO2";
		/// <summary>
		/// The PROFINET module interface
		/// </summary>
		public const string PNIO2_Module = "PNIO2-Module";
		/// <summary>
		/// The PROFINET submodule interface
		/// </summary>
		public const string PNIO2_Submodule = "PNIO2-Submodule";
	}
	#endregion
}
