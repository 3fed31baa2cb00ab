using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.IECCodeConverter
{
	///<summary>
	///This interface provides methods to extend the assembly access library.
	///</summary>
	[ReleasedInterface]
	public interface IAssemblyAccessExtension
	{
		/// <summary>
		/// Retrieves the interfaces the assembly access class should implement.
		/// </summary>
		/// <value>The additional interfaces.</value>
		string AdditionalInterfaces { get; }
		/// <summary>
		/// Retrieves the additional implementation.
		/// </summary>
		/// <param name="converterContext">The converter context.</param>
		/// <returns>the code.</returns>
		string GetAdditionalImplementation(IConverterContext converterContext);
		/// <summary>
		/// Retrieves the additional using statements.
		/// </summary>
		/// <param name="converterContext">The converter context.</param>
		/// <returns>the code.</returns>
		string GetAdditionalUsing(IConverterContext converterContext);
	}
}
