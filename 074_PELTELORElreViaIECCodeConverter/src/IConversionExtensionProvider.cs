using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.LanguageModel.Extensions;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.IECCodeConverter
{
	/// <summary>
	/// This interface is used to extend the conversion of SoftMotion's REQUIRED_EXTERNAL.. and 
	/// provides methods to access additional redirecting.
	/// </summary>
	[ReleasedInterface]
	public interface IConversionExtensionProvider
	{
		/// <summary>
		/// Determines whether the specified definition is externally implemented.
		/// </summary>
		/// <param name="converterContext">The converter context.</param>
		/// <param name="signature">The signature.</param>
		/// <param name="gdType">Type of the GUID.</param>
		/// <returns>
		/// 	<c>true</c> if the specified definition is externally implemented; otherwise, <c>false</c>.
		/// </returns>
		bool IsExternallyImplemented(IConverterContext converterContext, ISignature signature, out Guid gdType);
		/// <summary>
		/// Retrieves the additional classes.
		/// </summary>
		/// <param name="converterContext">The converter context.</param>
		/// <returns>the additional classes.</returns>
		ICollection<IAdditionalClass> GetAdditionalClasses(IConverterContext converterContext);
		/// <summary>
		/// Retrieves the additional structure variables for given structure.
		/// </summary>
		/// <param name="converterContext">The converter context.</param>
		/// <param name="structureInformation">The structure information.</param>
		/// <returns>The code.</returns>
		string GetAdditionalStructureVariables(IConverterContext converterContext, IStructureInformation structureInformation);
		/// <summary>
		/// Retrieves the additional methods for given structure.
		/// </summary>
		/// <param name="converterContext">The converter context.</param>
		/// <param name="structureInformation">The structure information.</param>
		/// <returns>The code.</returns>
		string GetAdditionalStructureMethod(IConverterContext converterContext, IStructureInformation structureInformation);
		/// <summary>
		/// Retrieves the additional interface declaration for given structure.
		/// </summary>
		/// <param name="converterContext">The converter context.</param>
		/// <param name="structureInformation">The structure information.</param>
		/// <returns>the interface declaration or null</returns>
		string GetAdditionalInterfaceDeclaration(IConverterContext converterContext, IStructureInformation structureInformation);
		/// <summary>
		/// Retrieves the additional public object factory interface declaration.
		/// </summary>
		/// <param name="converterContext">The converter context.</param>
		/// <returns>the declaration for the object factory interface</returns>
		string GetAdditionalPublicObjectFactoryInterfaceDeclaration(IConverterContext converterContext);
		/// <summary>
		/// Handles the to be generated factory method for external types.
		/// </summary>
		/// <param name="converterContext">The converter context.</param>
		/// <param name="structureInformation">The structure information.</param>
		/// <param name="objectFactoryEntry">The object factory entry.</param>
		void ProcessAdditionalFactoryMethod(IConverterContext converterContext, IStructureInformation structureInformation, IObjectFactoryEntry objectFactoryEntry);
		/// <summary>
		/// Retrieves the additional factory method implementation.
		/// </summary>
		/// <param name="converterContext">The converter context.</param>
		/// <returns>the additional method implementations</returns>
		IObjectFactoryMethod[] GetAdditionalFactoryMethodImplementation(IConverterContext converterContext);
		/// <summary>
		/// Retrieves the additional value returning callee finalization.
		/// </summary>
		/// <param name="converterContext">The converter context.</param>
		/// <param name="valueReturningCalleeInformation">The value returning callee information.</param>
		/// <returns>the code to be placed before the return statement.</returns>
		string GetAdditionalValueReturningCalleeFinalization(IConverterContext converterContext, IValueReturningCalleeInformation valueReturningCalleeInformation);
		/// <summary>
		/// Retrieves the additional global context variables.
		/// </summary>
		/// <param name="converterContext">The converter context.</param>
		/// <returns>the code for additional global context variable declarations</returns>
		string GetAdditionalGlobalContextVariables(IConverterContext converterContext);
		/// <summary>
		/// Retrieves the assembly access extension.
		/// </summary>
		/// <param name="converterContext">The converter context.</param>
		/// <returns>the assembly access extension.</returns>
		IAssemblyAccessExtension GetAssemblyAccessExtension(IConverterContext converterContext);

		/// <summary>
		/// Retrieves the fully qualified required externals redirector.
		/// </summary>
		/// <param name="converterContext">The converter context.</param>
		/// <returns>the fully qualified required externals redirector constant</returns>
		string GetFullyQualifiedRequiredExternalsRedirector(IConverterContext converterContext);
	}
}
