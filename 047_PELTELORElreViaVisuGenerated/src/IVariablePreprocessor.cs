using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.IECCodeConverter;
using PELTELOR.ElreVia.ConvertedIECCode;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisuGenerated {
	/// <summary>
	/// Interface for variable preprocessing
	/// </summary>
	[ReleasedInterface]
	[RegisterIdentifiers(false)]
	public interface IVariablePreprocessor {

		/// <summary>
		/// Replaces variable names in a <paramref name="stVariableExpression"/> given as string with their instance path. All other parts of the variable expression are left untouched.
		/// </summary>
		/// <param name="stVariableExpression">The original variable expression.</param>
		/// <param name="visualisationElement"> The context visualization element of the variable expression. </param>
		/// <returns>
		/// Returns a <b>string</b> with a variable expression with instance paths.
		/// </returns>
		[Obsolete("No longer in use. Replaced by IVariablePreprocessor2.PreprocessVariableExpression(IOnlineVarRefCreateArguments, IVisualisationElement)")]
		string PreprocessVariableExpression(string stVariableExpression, IVisualisationElement visualisationElement);

		/// <summary>
		/// Replaces variable names in a <paramref name="stVariableExpression"/> given as string with their instance path. All other parts of the variable expression are left untouched.
		/// </summary>
		/// <param name="stVariableExpression">The original variable expression.</param>
		/// <returns>
		/// Returns a <b>string</b> with a variable expression with instance paths.
		/// </returns>
		[Obsolete("This method must not be used by code, that is automatically converted to Java for the Web Visualization. Replaced by IVariablePreprocessor2.PreprocessVariableExpression(IOnlineVarRefCreateArguments)")]
		string PreprocessVariableExpression(string stVariableExpression);

		/// <summary>
		/// Marks all generated variables, as 'yet to be accessed', so that they are registered in the generated ScanFinished() and ScanStarted() methods.
		/// </summary>
		/// <param name="eventHandlingElement">The <see cref="IVisualElementIEC"/> to start preprocessing for.</param>
		/// <param name="variableResetter">The variableResetter that is associated with a generated visualization instance.</param>
		void PreprocessVariables(IVisualElementIEC eventHandlingElement, IVariableResetter variableResetter);
	}
}
