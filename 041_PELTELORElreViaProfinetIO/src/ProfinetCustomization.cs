using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.ProfinetIO
{
	/// <summary>The OEM customization of the PROFINET IO part (section "ProfinetIO").</summary>
	internal static class ProfinetCustomization
	{
		/// <summary>Whether the scan offers the runtime services (I&amp;M data, reset); on unless the customization turns them off.</summary>
		internal static bool IsRuntimeServicesSupported
		{
			get
			{
				IEngine3 engine = SystemInstances.Engine as IEngine3;
				if (engine == null || engine.OEMCustomization == null || !engine.OEMCustomization.HasValue("ProfinetIO", "RuntimeServicesSupported"))
					return true;
				return engine.OEMCustomization.GetBoolValue("ProfinetIO", "RuntimeServicesSupported");
			}
		}
	}
}
