/*
 * Initializes a local variable reference from an online expression together with its compiled type
 * and the expression text.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.IECCodeConverter;
using PELTELOR.ElreVia.OnlineExpressionInterpreter;

namespace PELTELOR.ElreVia.VisuGenerated {
	[ReleasedInterface]
	[RegisterIdentifiers(false)]
	public interface ILocalVisualizationExpressionVarRef {
		void Initialize(IOnlineExpression onlineExpression, ICompiledType type, string stExpression);
	}
}
