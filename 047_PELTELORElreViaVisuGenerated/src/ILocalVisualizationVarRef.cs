/*
 * Exposes a visualization online variable and lets callers pause and restart its monitoring, the
 * same pair that IUpdateAssignment offers.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.IECCodeConverter;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.VisuGenerated {
	[ReleasedInterface]
	[RegisterIdentifiers(false)]
	public interface ILocalVisualizationVarRef {
		IVisuOnlineVariable Variable { get; }

		void SuspendMonitoring();

		void ResumeMonitoring();
	}
}
