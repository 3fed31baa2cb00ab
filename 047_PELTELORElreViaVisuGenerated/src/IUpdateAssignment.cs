/*
 * An assignment whose monitoring can be suspended and resumed, the same pair that
 * ILocalVisualizationVarRef exposes.
 */
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.IECCodeConverter;

namespace PELTELOR.ElreVia.VisuGenerated {
	[ReleasedInterface]
	[RegisterIdentifiers(false)]
	public interface IUpdateAssignment : IAssignment {
		void ResumeMonitoring();
		void SuspendMonitoring();
	}
}
