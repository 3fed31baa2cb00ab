using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.IECCodeConverter
{
	///<summary>
	///This interface is used to generate some additional classes that can be used by the generated code.
	///</summary>
	[ReleasedInterface]
	public interface IAdditionalClass
	{
		/// <summary>
		/// Retrieves the class name of the additional class.
		/// </summary>
		/// <value>The name.</value>
		string ClassName { get; }
		/// <summary>
		/// Retrieves the namespace where the additional class should reside in.
		/// </summary>
		/// <value>The namespace.</value>
		string Namespace { get; }
		/// <summary>
		/// Retrieves the converted code content for the additional class.
		/// </summary>
		/// <param name="converterContext">The converter context.</param>
		/// <returns>the code.</returns>
		string GetCode(IConverterContext converterContext);
	}
}
