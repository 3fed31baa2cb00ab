namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
	/// <summary>
	/// Extended parameter names for subelements.
	/// </summary>
	public class GsdParameterNamesEx
	{
		/// <summary>GsdParameterName for FixPresetModules (Modules without StartSlot-spec)</summary>
		public const string FIXPRESETMODULES = "fixpresetmodules";
        /// <summary>GsdParameterName for preset module assignments in GSD file</summary>
		public const string PRESET = "preset";
    }
}
