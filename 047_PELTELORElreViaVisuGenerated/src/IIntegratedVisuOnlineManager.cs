/*
 * Writes online variable references, either singly or as an array; input actions receive one in
 * Execute.
 */
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.IECCodeConverter;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.VisuGenerated {
	[ReleasedInterface]
	[RegisterIdentifiers(false)]
	public interface IIntegratedVisuOnlineManager {
		void WriteVariable(IOnlineVarRef variable);
		void WriteVariables(IOnlineVarRef[] variables);
	}
}
