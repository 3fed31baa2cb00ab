/*
 * Runs an internal command selected by a short tag, passing a parameter block and the global
 * context, and returns a long result.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.IECCodeConverter;
using PELTELOR.ElreVia.ConvertedIECCode;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisuGenerated {
	[ReleasedInterface]
	[RegisterIdentifiers(RegisterIdentifiersOrdinal._800)]
	public interface IInternCommandManagerBase {
		/// <summary>
		/// Execute an InternCommand with the given ordinal.
		/// </summary>
		long ExecuteByTag(short iTag, IVisu_InternCommandParameters parameters, IGlobalContext globalContext);

	}
}
