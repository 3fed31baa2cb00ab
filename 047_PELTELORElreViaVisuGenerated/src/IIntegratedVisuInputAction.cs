using System;
using VisualElem = PELTELOR.ElreVia.VisualElem;
using ConvertedIECCode = PELTELOR.ElreVia.ConvertedIECCode;
using PELTELOR.ElreVia.IECCodeConverter;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisuGenerated {

	/// <summary>
	/// GetVariables, FinalCheckHasErrors and Execute all take the variable preprocessor, and the
	/// last two take an IInputVariable array of the kind GetVariables returns.
	/// </summary>
	[ReleasedInterface]
	[RegisterIdentifiers(false)]
	public interface IIntegratedVisuInputAction {
		/// <summary>
		/// Initialize receives the same three arguments as the base GetVariables.
		/// </summary>
		void Initialize(VisualElem.IVisualElem visualElem, IVariablePreprocessor variablePreprocessor, Guid guidApplication);

		/// <summary>
		/// Gets the input action availability on the actual target visualization.
		/// </summary>
		/// <value>The input action availability on the target visualization.</value>
		/// <seealso cref="IIntegratedVisuInputActionAvailability"/>
		IIntegratedVisuInputActionAvailability Available { get; }

		/// <summary>
		/// Gets the message text.
		/// </summary>
		/// <value>The message text.</value>
		string Message { get; }

		/// <summary>
		/// Gets the localized name of the input action.
		/// </summary>
		/// <value>The localized name of the input action.</value>
		string LocalizedName { get; }

		IInputVariable[] GetVariables(VisualElem.IVisualElem visualElem, IVariablePreprocessor variablePreprocessor, Guid guidApplication);
		bool FinalCheckHasErrors(IInputVariable[] variables, IVariablePreprocessor variablePreprocessor);
		void Execute(IIntegratedVisuInputActionExecuteArguments arguments, IInputVariable[] variables, IVariablePreprocessor variablePreprocessor, IIntegratedVisuOnlineManager onlineManager);
	}
}
