namespace PELTELOR.ElreVia.VisuGenerated {
    using PELTELOR.ElreVia.Core;
    using PELTELOR.ElreVia.Core.Components;
    using PELTELOR.ElreVia.ConvertedIECCode;
    using PELTELOR.ElreVia.Core.LanguageModel;
    using PELTELOR.ElreVia.VisuGenerated;


	/// <summary>
	/// Represents an assignment for a generated element
	/// </summary>
	[PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersAttribute(false)]
	[ReleasedInterface]
	public interface IAssignment
	{
		/// <summary>
		/// Value assigned
		/// </summary>
		object Value {get;}

		/// <summary>
		/// Id of this assignment, set after initialization by the generated code.
		/// </summary>
		long Id {get; set;}

		/// <summary>
		/// Path of the assigned variable.
		/// </summary>
		string CompletePath {get;}

		/// <summary>
		/// Creates a copy with the given value
		/// </summary>
		/// <param name="value">New value</param>
		IAssignment CreateCopy(object value);
	}
}
