namespace PELTELOR.ElreVia.VisuGenerated
{
	using System;
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.ConvertedIECCode;

	/// <summary>
	/// Interface used by the VisualizationManager of the compiled visualization to create element instances, if an external assembly
	/// component is used instead of its element object factory code.
	/// </summary>
	[PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersAttribute(PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersOrdinal.IGeneratedElementObjectFactory)]
	[ReleasedInterface]
	public interface IGeneratedElementObjectFactory
	{
        /// <summary>
        /// Creation function
        /// </summary>
        /// <param name="stTypeName">Visualization element's type name</param>
        /// <param name="globalContext">The global context to be used for failure handling.</param>
        /// <returns>A visualization element instance or null in case of errors.</returns>
        IVisualElementIEC CreateElement(string stTypeName, IGlobalContext globalContext);
	}

	/// <summary>
	/// Extended interface used by the generated ElementObjectFactory to create element instances 
	/// of an external assembly component.
	/// </summary>
	[PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersAttribute(PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersOrdinal.IGeneratedElementObjectFactory2)]
	[ReleasedInterface]
	public interface IGeneratedElementObjectFactory2 : IGeneratedElementObjectFactory
	{
        /// <summary>
        /// This function is called to specify the AssemblyObjectFactory instance pointer for a 
        /// compiled visualization component, which is required by the compiled visualization.
        /// </summary>
        /// <param name="stExtension">Attention: Name must be unique for the visualization component libraries
        /// referenced by this visualization!</param>
        /// <param name="generatedElementObjectFactory">The element object factory instance of an externally compiled
        /// visualization</param>
        void AddExtensionInstance(String stExtension, IGeneratedElementObjectFactory generatedElementObjectFactory);
	}
}
