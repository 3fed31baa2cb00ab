using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
	/// <summary>
	/// Makes the GSD converter for the device repository's import (the repository tool's
	/// --importDevice --converter= and the file filter of the Device Repository dialog).
	/// </summary>
	[TypeGuid("{bc118cc4-7273-4ba0-ad4c-07eb2b94f315}")]
	public class GsdDeviceDescriptionConverterFactory : IDeviceDescriptionConverterFactory
	{
		public string Name
		{
			get { return Strings.GsdConverter_Name; }
		}

		/// <summary>
		/// Each converter is new, so its GSD file and builders belong to one import.
		/// </summary>
		public IDeviceDescriptionConverter Create()
		{
			return new GsdDeviceDescriptionConverter();
		}

		public string FileFilter
		{
			get { return Strings.GsdConverter_FileFilter; }
		}
	}
}
