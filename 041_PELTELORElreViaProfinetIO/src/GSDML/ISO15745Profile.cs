using System;
using System.Globalization;
using System.Xml.Serialization;

namespace PELTELOR.ElreVia.ProfinetIO.GSDML
{
	/// <summary>
	/// The root of a GSDML device description (ISO 15745 profile), read with the XmlSerializer.
	/// </summary>
	[XmlRoot("ISO15745Profile", Namespace = GsdmlNamespace)]
	public class ISO15745Profile
	{
		public const string GsdmlNamespace = "http://www.profibus.com/GSDML/2003/11/DeviceProfile";

		/// <summary>The culture of the texts the editors show.</summary>
		[XmlIgnore]
		public CultureInfo CultureInfo { get; set; }

		/// <summary>
		/// Rebuilds the lookup buffers after the profile was read. The profile holds no buffers beyond its
		/// serialized content, so there is nothing to rebuild.
		/// </summary>
		public void RebuildBuffers()
		{
		}
	}

	/// <summary>The names under which a device keeps the files of its GSDML description.</summary>
	internal static class GsdmlDeviceDescriptionConverter
	{
		/// <summary>The additional file holding the device's original GSDML description.</summary>
		internal const string NATIVE_DESCRIPTION = "NativeDescription";
	}
}
