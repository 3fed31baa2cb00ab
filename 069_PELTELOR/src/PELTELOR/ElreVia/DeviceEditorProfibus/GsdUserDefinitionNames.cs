namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
	/// <summary>
	/// #Profibus User Defintion
	/// </summary>
	public class GsdUserDefinitionNames
	{
		/// <summary>
		/// Name of the parameter file
		/// </summary>
		public const string IPARAMETERFILE = "iparameterfile";
		/// <summary>
		/// Version of the paramete file
		/// </summary>
		public const string IPARAMETERVERSION = "iparameterversion";
	}
}
