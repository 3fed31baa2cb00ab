/*
 * Describes one input variable by its name and required type, with a settable online variable
 * reference and online expression that an implementer can attach.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.IECCodeConverter;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.OnlineExpressionInterpreter;

namespace PELTELOR.ElreVia.VisuGenerated {
	[ReleasedInterface]
	[RegisterIdentifiers(false)]
	public interface IInputVariable {
		string Name { get; }
		IInputVariableType RequiredType { get; }

		IOnlineVarRef OnlineVarRef {
			get; set;
		}

		IOnlineExpression OnlineExpression {
			get; set;
		}

		object Tag { get; }
	}
}
