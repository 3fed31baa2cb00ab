using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.IECCodeConverter;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.OnlineExpressionInterpreter;

namespace PELTELOR.ElreVia.VisuGenerated {

	/// <summary>
	/// This interface must be implemented by the generated code to get the preprocessed variable expressions
	/// </summary>
	[ReleasedInterface]
	[RegisterIdentifiers(false)]
	public interface IVariablePreprocessor2 : IVariablePreprocessor {
		/// <summary>
		/// These replace the obsolete string overloads; the second form adds the element that gives
		/// the expression its context.
		/// </summary>
		IOnlineVarRefCreateArguments PreprocessVariableExpression(IOnlineVarRefCreateArguments variableExpression);
		IOnlineVarRefCreateArguments PreprocessVariableExpression(IOnlineVarRefCreateArguments variableExpression, IVisualisationElement visualisationElement);
	}
}
