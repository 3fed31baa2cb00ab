/*
 * Resets an implementer against the global context and returns a bool result.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.ConvertedIECCode;
using PELTELOR.ElreVia.IECCodeConverter;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisuGenerated {
	[ReleasedInterface]
	[RegisterIdentifiers(RegisterIdentifiersOrdinal._2200)]
	public interface IResettable {
		bool Reset(IGlobalContext globalContext);
	}
}
