namespace PELTELOR.ElreVia.VisuGenerated
{
	using PELTELOR.ElreVia.Core;
    using PELTELOR.ElreVia.Core.Components;
    using PELTELOR.ElreVia.Core.LanguageModel;

	/// <summary>
	/// Represents a node within an ArrayTypeNodePath.
	/// </summary>
	[PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersAttribute(false)]
	[ReleasedInterface]
	public interface IArrayTypeNodePathComponent : ITypeNodePathComponent
	{
		/// <summary>
		/// The IEC type name of the array.
		/// </summary>
		string BaseClassName {get;}

		/// <summary>
		/// The size of the array.
		/// </summary>
		int Size {get;}

		/// <summary>
		/// Contains all values of the array.
		/// </summary>
		ITypeNodePathComponent[][] Values {get;}
	}
}
