/*
 * Adds lookups keyed by IOnlineVarRefCreateArguments instead of a plain string; they overload
 * rather than hide the inherited obsolete string lookups, so both stay callable.
 */
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.IECCodeConverter;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.OnlineExpressionInterpreter;

namespace PELTELOR.ElreVia.VisuGenerated {
	[ReleasedInterface]
	[RegisterIdentifiers(false)]
	public interface IInputVariables2 : IInputVariables {
		bool ContainsVariable(IOnlineVarRefCreateArguments variable);
		IOnlineVarRef GetOnlineVarRef(IOnlineVarRefCreateArguments variable);
		IOnlineExpression GetOnlineExpression(IOnlineVarRefCreateArguments variable);
	}
}
