/*
 * Gathers, for one visual element, the type name, libraries and optional conversion attributes
 * that code conversion needs, built either from repository content or from a single signature.
 * CreateInstances makes one instance per repository element and reads three optional attributes
 * only when the element supports attribute lookup. CreateInstance reads the same attributes from a
 * signature, but fills only the type name, the library path and those attributes. Both factories
 * turn the interface assembly value into a path under the common folder. FullyQualifiedInterface
 * pairs an interface name with a namespace and compares instances by their dotted text.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.VisualElemRepository.VisuCodeConverter
{
	internal sealed class InstallableVisualElement
	{
		/// <summary>
		/// Attribute keys looked up on both elements and signatures; the two factories use the same
		/// three keys.
		/// </summary>
		private const string ATTRIBUTE_ADDITIONAL_POU                  = "visucodeconversion_additional_pou";
		private const string ATTRIBUTE_INTERFACE_ASSEMBLY              = "visucodeconversion_interfaceassembly";
		private const string ATTRIBUTE_PUBLICOBJECTFACTORY_INTERFACE   = "visucodeconversion_publicobjectfactoryinterface";

		private string        _stTypeName               = null;
		/// <summary>
		/// CreateInstance never sets this field or the inputs below, so both stay null for
		/// signature-based instances.
		/// </summary>
		private ITypeNodeTree _genericElementTree       = null;
		private IVisualElementInputInformation[] _availableInputs;
		private string[]      _stNecessaryLibraries     = null;
		private string        _stInstallationLibrary    = null;
		private string        _stAdditionalPous         = null;
		private string        _stInterfaceAssembly      = null;
		private string        _stPublicObjectFactoryInterface = null;

		/// <summary>
		/// The result has exactly one entry per repository element, in the same order; an empty
		/// Elements array gives an empty result.
		/// </summary>
		internal static InstallableVisualElement[] CreateInstances(IRepositoryContent reposContent)
		{			
			IVisualElementIdentification[] elements = reposContent.Elements;
			InstallableVisualElement[] installableElements = new InstallableVisualElement[elements.Length];

			for (int i = 0; i < installableElements.Length; i++)
			{
				installableElements[i] = new InstallableVisualElement();
				installableElements[i]._stTypeName = elements[i].TypeName;
				installableElements[i]._genericElementTree = elements[i].GenericElementTree;
				installableElements[i]._availableInputs = elements[i].AvailableInputs;
				installableElements[i]._stNecessaryLibraries = GetNecessaryLibraries(elements[i]);
				installableElements[i]._stInstallationLibrary = elements[i].InstallationLibrary;

				// get additional POUs if they exist
				IVisualElementIdentification5 additionalData = elements[i] as IVisualElementIdentification5;
				// Elements without the extended identification interface keep all three attribute
				// fields null, so every Needs... property reports false for them.
				if (additionalData != null)
				{
					if (additionalData.HasAttribute(ATTRIBUTE_ADDITIONAL_POU))
					{
						installableElements[i]._stAdditionalPous = additionalData.GetAttributeValue(ATTRIBUTE_ADDITIONAL_POU);
					}
					if (additionalData.HasAttribute(ATTRIBUTE_INTERFACE_ASSEMBLY))
					{
						installableElements[i]._stInterfaceAssembly = additionalData.GetAttributeValue(ATTRIBUTE_INTERFACE_ASSEMBLY);
						// Replaces the raw attribute value with a path under the common folder,
						// e.g. folder F and value X.dll give F\X.dll; the joined text is never
						// empty, so NeedsInterfaceAssembly is true whenever the attribute exists.
						installableElements[i]._stInterfaceAssembly = string.Format("{0}\\{1}", ComponentManager.Singleton.CommonFolder, installableElements[i]._stInterfaceAssembly);
					}
					if (additionalData.HasAttribute(ATTRIBUTE_PUBLICOBJECTFACTORY_INTERFACE))
					{
						installableElements[i]._stPublicObjectFactoryInterface = additionalData.GetAttributeValue(ATTRIBUTE_PUBLICOBJECTFACTORY_INTERFACE);
					}
				}
			}

			return installableElements;
		}

		/// <summary>
		/// Builds the list in order: the element's installation library, the element's additional
		/// libraries, then for each input its non-empty installation library and its additional
		/// libraries. Duplicates are not removed, and the element's own installation library is
		/// added without an emptiness check.
		/// </summary>
		private static string[] GetNecessaryLibraries(IVisualElementIdentification element)
		{
			List<string> libraries = new List<string>();

			// 1. add installation library of the element
			libraries.Add(element.InstallationLibrary);

			// 2. add additional libraries to laod of element
			INeedsAdditionalLibraries computedFromNamespace = element as INeedsAdditionalLibraries;
			if (computedFromNamespace != null)
			{
				if (computedFromNamespace.AdditionalLibrariesToLoad != null)
					libraries.AddRange(computedFromNamespace.AdditionalLibrariesToLoad);
			}

			// 3. iterate over all inputs
			foreach (IVisualElementInputInformation inputInfo in element.AvailableInputs)
			{
				// 3a. add installation library of input
				if (!string.IsNullOrEmpty(inputInfo.InstallationLibrary))
				{
					libraries.Add(inputInfo.InstallationLibrary);
				}
			
				// 3b. add additional libraries to laod of input
				computedFromNamespace = inputInfo as INeedsAdditionalLibraries;
				if (computedFromNamespace != null)
				{
					if (computedFromNamespace.AdditionalLibrariesToLoad != null)
						libraries.AddRange(computedFromNamespace.AdditionalLibrariesToLoad);
				}
			}

			return libraries.ToArray();
		}

		/// <summary>
		/// The signature's OrgName becomes the type name, and its library path serves as both the
		/// only necessary library and the installation library.
		/// </summary>
		internal static InstallableVisualElement CreateInstance(ISignature signature)
		{
			InstallableVisualElement installableElement = new InstallableVisualElement();

			installableElement._stTypeName = signature.OrgName;

			if (signature.HasAttribute(ATTRIBUTE_ADDITIONAL_POU))
			{
				installableElement._stAdditionalPous = signature.GetAttributeValue(ATTRIBUTE_ADDITIONAL_POU);
			}
			if (signature.HasAttribute(ATTRIBUTE_INTERFACE_ASSEMBLY))
			{
				installableElement._stInterfaceAssembly = signature.GetAttributeValue(ATTRIBUTE_INTERFACE_ASSEMBLY);
				installableElement._stInterfaceAssembly = string.Format("{0}\\{1}", ComponentManager.Singleton.CommonFolder, installableElement._stInterfaceAssembly);
			}
			if (signature.HasAttribute(ATTRIBUTE_PUBLICOBJECTFACTORY_INTERFACE))
			{
				installableElement._stPublicObjectFactoryInterface = signature.GetAttributeValue(ATTRIBUTE_PUBLICOBJECTFACTORY_INTERFACE);
			}

			installableElement._stNecessaryLibraries = new string[] { signature.LibraryPath };
			installableElement._stInstallationLibrary = signature.LibraryPath;

			return installableElement;
		}

		// use factory
		private InstallableVisualElement(){}
	
		internal string TypeName
		{
			get { return _stTypeName; }
		}

		internal ITypeNodeTree GenericElementTree
		{
			get { return _genericElementTree; }
		}

		internal IVisualElementInputInformation[] AvailableInputs
		{
			get { return _availableInputs; }
		}

		internal string[] NecessaryLibraries
		{
			get { return _stNecessaryLibraries; }
		}

		internal string InstallationLibrary
		{
			get { return _stInstallationLibrary; }
		}

		/// <summary>
		/// Each Needs... property is true only when its attribute value is neither null nor empty.
		/// </summary>
		internal bool NeedsAdditionalPous
		{
			get { return !string.IsNullOrEmpty(_stAdditionalPous); }
		}

		internal string AdditionalPous
		{
			get { return _stAdditionalPous; }
		}

		internal bool NeedsInterfaceAssembly
		{
			get { return !string.IsNullOrEmpty(_stInterfaceAssembly); }
		}

		internal string InterfaceAssembly
		{
			get { return _stInterfaceAssembly; }
		}

		internal bool NeedsPublicObjectFactoryInterface
		{
			get { return !string.IsNullOrEmpty(_stPublicObjectFactoryInterface); }
		}

		internal string PublicObjectFactoryInterface
		{
			get { return _stPublicObjectFactoryInterface; }
		}
	}

	/// <summary>
	/// Pairs an interface name with an optional namespace; equality and hashing both go through
	/// ToString, so two instances match exactly when their qualified text matches, which keeps them
	/// consistent as dictionary keys or set entries.
	/// </summary>
	class FullyQualifiedInterface
	{
		private string _stInterface;
		private string _stNamespace;

		internal FullyQualifiedInterface(string stInterface, string stNamespace)
		{
			_stInterface = stInterface;
			_stNamespace = stNamespace;
		}

		internal string Interface
		{
			get { return _stInterface; }
		}

		internal string Namespace
		{
			get { return _stNamespace; }
		}

		public override bool Equals(object obj)
		{
			if (obj is FullyQualifiedInterface)
			{
				FullyQualifiedInterface fqPointer = (FullyQualifiedInterface)obj;
				// Compares the joined text with ordinal, case-sensitive equality, so ("B", "A")
				// and ("A.B", null) both give "A.B" and count as equal.
				return (ToString().Equals(fqPointer.ToString()));
			}
			return false;
		}

		public override int GetHashCode()
		{
			return ToString().GetHashCode();
		}

		/// <summary>
		/// With no namespace only the interface is returned: ("IFoo", null) gives "IFoo", ("IFoo",
		/// "Ns") gives "Ns.IFoo"; a null and an empty namespace therefore produce equal instances.
		/// </summary>
		public override string ToString()
		{
			if (string.IsNullOrEmpty(_stNamespace))
			{
				return _stInterface;
			}
			return string.Format("{0}.{1}", _stNamespace, _stInterface);
		}
	}
}
