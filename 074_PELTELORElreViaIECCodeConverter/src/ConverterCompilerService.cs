#region Using directives

using System;
using PELTELOR.ElreVia.Core.Components;

#endregion

namespace PELTELOR.ElreVia.IECCodeConverter
{
	///<summary>
	///This interface provides access to the conversion as well as to the compiler methods. The <see cref="IConversionConfiguration"/> can be obtained via the service.
	///</summary>
	[ReleasedInterface]
	public interface IConversionService
	{
		/// <summary>
		/// Start the Converting, Compiling and Linking stuff using the service.
		/// </summary>
		/// <param name="applGuid">The application pouid.</param>
		/// <param name="stPou">The pou name, that should be converted.</param>
		/// <param name="conversionConfiguration"> The configuration, that the service can work with..</param>
		/// <param name="stVersionInfo">string to be shown for version defined in the ".3os-container"</param>
		/// <param name="messages">The messages, that the service generated during its operation.</param>
		/// <param name="stBuildResultFilePath">The final result of the compiling process.</param>
		/// <returns>The header of the ".3on-container" to be linked together with the ".dll".</returns>
		string Execute(Guid applGuid, string stPou, IConversionConfiguration conversionConfiguration, string stVersionInfo, out System.Collections.Generic.List<IConverterMessage> messages, out string stBuildResultFilePath);

		/// <summary>
		/// Gets the conversion options.
		/// </summary>
		/// <value>The options.</value>
		IConversionOptions Options { get; }

		/// <summary>
		/// Determines the public members of given assemblies that are declared as "published".
		/// </summary>
		/// <param name="stPredefinedInterfaceAssemblies">The assemblies to be searched for "published" declarations.</param>
		/// <returns>A string[] containing on index per "published" declaration that consists of the declared code.</returns>
		[System.Obsolete("This method is obsolete and should no longer be called due to missing arguments. Consider using IConversionService4.DeterminePublishedFunctions instead")]
		string[] DeterminePublishedFunctions(string[] stPredefinedInterfaceAssemblies);
	}

	///<summary>
	///This interface provides access to the conversion as well as to the compiler methods. The <see cref="IConversionConfiguration"/> can be obtained via the service.
	///</summary>
	[ReleasedInterface]
	public interface IConversionService2 : IConversionService
	{
		/// <summary>
		///This method returns the obfuscated types of the elements of a given classes or interfaces used as public element interface.
		///</summary>
		/// <param name="conversionConfiguration"> The configuration, that the service can work with..</param>
		/// <param name="stElementInterface">Specifies a list of interfaces and classes used as public element interface.</param>
		/// <param name="identifierTypes">Specifies the element type of the element taken from 'stElementInterface' with the same array index.</param>
		/// <returns>an array of strings where a new line specifies a new interface or class and where the classes obfuscated elements are seperated by a space character.</returns>
		string[] DetermineObfuscatedElementInterface(IConversionConfiguration conversionConfiguration, string[] stElementInterface, IdentifierType[] identifierTypes);

		/// <summary>
		/// Start the Converting, Compiling and Linking stuff using the service.
		/// </summary>
		/// <param name="applGuid">The application pouid.</param>
		/// <param name="stPou">The pou name, that should be converted.</param>
		/// <param name="conversionConfiguration"> The configuration, that the service can work with..</param>
		/// <param name="messages">The messages, that the service generated during its operation.</param>
		/// <param name="stVersionInfo">string to be shown for version defined in the ".3os-container"</param>
		/// <param name="stBuildResultFilePath">The final result of the compiling process (in case of target language = C#: "result.dll", e.g.)  </param>
		/// <param name="stProfileToLink">The profile to link</param>
		/// <param name="stExtensionName">The final name of the converted visualization.</param>
		/// <param name="elementInterface">The specific public element interface, that should be compiled into the library.</param>
		/// <returns>The header of the ".3on-container" to be linked together with the ".dll".</returns>
		string Execute(Guid applGuid, string stPou, IConversionConfiguration conversionConfiguration, string stVersionInfo, out System.Collections.Generic.List<IConverterMessage> messages, out string stBuildResultFilePath, string stProfileToLink, string stExtensionName, IVisualElementInterface elementInterface);
	}

	///<summary>
	///This interface provides access to the conversion as well as to the compiler methods. The <see cref="IConversionConfiguration"/> can be obtained via the service.
	///</summary>
	[ReleasedInterface]
	public interface IConversionService3 : IConversionService2, IConversionService
	{
		/// <summary>
		///This method returns the obfuscated types of the elements of a given classes or interfaces used as public element interface.
		///</summary>
		/// <param name="conversionConfiguration"> The configuration, that the service can work with..</param>
		/// <param name="stElementInterface">Specifies a list of interfaces and classes used as public element interface.</param>
		/// <param name="identifierTypes">Specifies the element type of the element taken from 'stElementInterface' with the same array index.</param>
		/// <param name="prevElementInterface">The previous element interface.</param>
		/// <returns>an array of strings where a new line specifies a new interface or class and where the classes obfuscated elements are seperated by a space character.</returns>
		string[] DetermineObfuscatedElementInterface(IConversionConfiguration conversionConfiguration, string[] stElementInterface, IdentifierType[] identifierTypes, IVisualElementInterface prevElementInterface);
	}

	/// <summary>
	/// This interface provides access to the conversion as well as to the compiler methods. The <see cref="IConversionConfiguration"/> can be obtained via the service.
	/// </summary>
	[ReleasedInterface]
	public interface IConversionService4 : IConversionService3, IConversionService2, IConversionService
	{
		/// <summary>
		/// Determines all functions that are declared in a global variable list named GVL_PUBLISH.
		/// </summary>
		/// <param name="stPredefinedInterfaceAssemblies">The assemblies that should contain the "published" methods.</param>
		/// <param name="applicationGuid">The application from where the methods are collected.</param>
		/// <returns>String where the methods are seperated by newline literals.</returns>
		string[] DeterminePublishedFunctions(string[] stPredefinedInterfaceAssemblies, Guid applicationGuid);
	}
}
