namespace PELTELOR.ElreVia.VisuGenerated
{
	using System;
	using System.Collections;
    using PELTELOR.ElreVia.Core;
    using PELTELOR.ElreVia.Core.Components;
    using PELTELOR.ElreVia.ConvertedIECCode;
    using PELTELOR.ElreVia.Core.LanguageModel;

	/// <summary>
	/// Implementation of assignment tools needed by visualization and its elements
	/// </summary>
	[PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersAttribute(false)]
	[ReleasedInterface]
	public interface IAssignmentTools
	{
		/// <summary>
		/// The function is called from the initialization code created by the Visualization Converter. It executes the assignments.
		/// </summary>
		/// <param name="assignments">Array of assignments to set</param>
		/// <returns>A list of exceptions detected during retrieval of the assignment variable's information.</returns>
		Hashtable GetAssignments(IAssignment[] assignments);

		/// <summary>
		/// The function is called from the initialization code created by the Visualization Converter. It executes the assignments.
		/// </summary>
		/// <param name="updateAssignments">Array of assignments to initialize</param>
		/// <param name="errorHandling">A hook to handle errors occurring during TypeNode access.</param>
		/// <param name="lErrorCode">Last error that occurred during the function call.</param>
		/// <returns>A list of exceptions detected during retrieval of the assignment variable's information.</returns>
		Hashtable GetAssignments(IUpdateAssignment[] updateAssignments, IGlobalContext globalContext, IElementErrorHandling errorHandling, out long lErrorCode);
	}
}
