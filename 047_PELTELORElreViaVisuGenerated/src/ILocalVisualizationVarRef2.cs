/*
 * Adds an Initialize step that binds the reference to a local visualization variable and to the
 * global context.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.ConvertedIECCode;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.IECCodeConverter;

namespace PELTELOR.ElreVia.VisuGenerated {

	[ReleasedInterface]
	[RegisterIdentifiers(false)]
	public interface ILocalVisualizationVarRef2 : ILocalVisualizationVarRef {
		void Initialize(ILocalVisualizationVariable localVisualizationVariable, IGlobalContext globalContext);
	}
}
