/*
 * Implements the converter's extension hooks without adding anything to the conversion. The
 * constructor only stores the visual elements, the inputs and the factory-interface dictionary it
 * is given. Each hook answers with an empty string, an empty collection, false or null, or does
 * nothing, so the order and number of calls make no difference.
 */
namespace PELTELOR.ElreVia.VisualElemRepository.VisuCodeConverter
{
	using System;
	using System.Collections.Generic;

	using PELTELOR.ElreVia.Core.LanguageModel;
	using PELTELOR.ElreVia.Core.LanguageModel.Extensions;
	using PELTELOR.ElreVia.IECCodeConverter;
	using PELTELOR.ElreVia.VisualElem;

	/// <summary>
	/// The conversion extension that a conversion configuration hands to the IEC code converter: it keeps the
	/// elements, inputs and additional factory interfaces of the conversion. The element code generator it would
	/// add (VisuCodeConverter/VisualElem) is not built, so it adds no classes, variables or methods and
	/// implements nothing externally.
	/// </summary>
	internal class ConversionExtensionProvider : IConversionExtensionProvider
	{
		/// <summary>
		/// Each of the three fields holds the reference that was passed in; the constructor neither
		/// copies nor null-checks it.
		/// </summary>
		private InstallableVisualElement[] _visualElements;
		private IVisualElementInputInformation[] _inputs;
		private Dictionary<FullyQualifiedInterface, object> _additionalPublicObjectFactoryInterfaces;

		internal ConversionExtensionProvider(InstallableVisualElement[] visualElements, IVisualElementInputInformation[] inputs,
			Dictionary<FullyQualifiedInterface, object> additionalPublicObjectFactoryInterfaces)
		{
			_visualElements = visualElements;
			_inputs = inputs;
			_additionalPublicObjectFactoryInterfaces = additionalPublicObjectFactoryInterfaces;
		}

		/// <summary>
		/// Reports every signature as not externally implemented. gdType is set to Guid.Empty
		/// because an out parameter must be assigned before the method returns.
		/// </summary>
		public bool IsExternallyImplemented(IConverterContext converterContext, ISignature signature, out Guid gdType)
		{
			gdType = Guid.Empty;
			return false;
		}

		/// <summary>
		/// Builds a new empty list on each call, so a caller that adds to it changes nothing held
		/// here.
		/// </summary>
		public ICollection<IAdditionalClass> GetAdditionalClasses(IConverterContext converterContext)
		{
			return new List<IAdditionalClass>();
		}

		public string GetAdditionalStructureVariables(IConverterContext converterContext, IStructureInformation structureInformation)
		{
			return string.Empty;
		}

		public string GetAdditionalStructureMethod(IConverterContext converterContext, IStructureInformation structureInformation)
		{
			return string.Empty;
		}

		public string GetAdditionalInterfaceDeclaration(IConverterContext converterContext, IStructureInformation structureInformation)
		{
			return string.Empty;
		}

		public string GetAdditionalPublicObjectFactoryInterfaceDeclaration(IConverterContext converterContext)
		{
			return string.Empty;
		}

		/// <summary>
		/// Leaves the factory entry exactly as the converter passed it.
		/// </summary>
		public void ProcessAdditionalFactoryMethod(IConverterContext converterContext, IStructureInformation structureInformation, IObjectFactoryEntry objectFactoryEntry)
		{
		}

		/// <summary>
		/// Returns a zero-length array rather than null, so callers can loop over it directly.
		/// </summary>
		public IObjectFactoryMethod[] GetAdditionalFactoryMethodImplementation(IConverterContext converterContext)
		{
			return new IObjectFactoryMethod[0];
		}

		public string GetAdditionalValueReturningCalleeFinalization(IConverterContext converterContext, IValueReturningCalleeInformation valueReturningCalleeInformation)
		{
			return string.Empty;
		}

		public string GetAdditionalGlobalContextVariables(IConverterContext converterContext)
		{
			return string.Empty;
		}

		/// <summary>
		/// This is the only hook that returns null instead of an empty value.
		/// </summary>
		public IAssemblyAccessExtension GetAssemblyAccessExtension(IConverterContext converterContext)
		{
			return null;
		}

		public string GetFullyQualifiedRequiredExternalsRedirector(IConverterContext converterContext)
		{
			return string.Empty;
		}
	}
}
