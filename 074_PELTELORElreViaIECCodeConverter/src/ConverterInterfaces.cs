#region Using directives

using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;

#endregion

namespace PELTELOR.ElreVia.IECCodeConverter
{
	/// <summary>
	/// This interface provides the context of the code conversion.
	/// </summary>
	[ReleasedInterface]
	public interface IConverterContext
	{
		/// <summary>
		/// Gets the specials of the target language.
		/// </summary>
		ITargetLanguageSpecials TargetLanguageSpecials { get; }
		/// <summary>
		/// Gets the compile context.
		/// </summary>
		ICompileContext CompileContext { get; }
		/// <summary>
		/// Gets the indentation.
		/// </summary>
		IIndentation Indent { get; }
		/// <summary>
		/// Gets the identifier generator.
		/// </summary>
		IIdentifierGenerator IdentifierGenerator { get; }
		/// <summary>
		/// Gets the generic method generator.
		/// </summary>
		IGenericMethodGenerator GenericMethodGenerator { get; }
		/// <summary>
		/// Gets the conversion configuration.
		/// </summary>
		IConversionConfiguration ConversionConfiguration { get; }
		/// <summary>
		/// Gets the conversion flags.
		/// </summary>
		ConversionFlags Flags { get; }
		/// <summary>
		/// Determines whether the specified flag is set.
		/// </summary>
		/// <param name="flag">The flag.</param>
		/// <returns><c>true</c> if the flag is set; otherwise, <c>false</c>.</returns>
		bool HasFlag(ConversionFlags flag);
		/// <summary>
		/// Gets the utilities.
		/// </summary>
		IUtilities Utilities { get; }
		/// <summary>
		/// Gets the data type factory.
		/// </summary>
		IDataTypeFactory DataTypeFactory { get; }
		/// <summary>
		/// Gets the pou factory.
		/// </summary>
		IPouFactory PouFactory { get; }
		/// <summary>
		/// Adds an error.
		/// </summary>
		/// <param name="stError">The error message.</param>
		/// <param name="errorId">The error id.</param>
		void AddError(string stError, ErrorId errorId);
		/// <summary>
		/// Adds a warning.
		/// </summary>
		/// <param name="stWarning">The warning message.</param>
		/// <param name="errorId">The error id.</param>
		void AddWarning(string stWarning, ErrorId errorId);
		/// <summary>
		/// Gets the namespace used to access the "public modules".
		/// </summary>
		string PublicAccessNamespace { get; }
		/// <summary>
		/// Gets the global context variable.
		/// </summary>
		string GlobalContextVariable { get; }
	}

	/// <summary>
	/// This interface extends the context of the code conversion.
	/// </summary>
	[ReleasedInterface]
	public interface IConverterContext2 : IConverterContext
	{
		/// <summary>
		/// Gets a value indicating whether an extension is generated.
		/// </summary>
		bool GenerateExtension { get; }
		/// <summary>
		/// Gets the name of the extension.
		/// </summary>
		string ExtensionName { get; }
	}

	/// <summary>
	/// This interface extends the context of the code conversion.
	/// </summary>
	[ReleasedInterface]
	public interface IConverterContext3 : IConverterContext2, IConverterContext
	{
		/// <summary>
		/// Gets the fully qualified name of the interface for the given visu element.
		/// </summary>
		/// <param name="signVisuElement">The signature of the visu element.</param>
		/// <param name="stInterface">The interface.</param>
		/// <returns>the fully qualified name.</returns>
		string GetFullyQualifiedName(ISignature signVisuElement, string stInterface);
		/// <summary>
		/// Gets the fully qualified name of the interface in the given namespace.
		/// </summary>
		/// <param name="stNamespace">The namespace.</param>
		/// <param name="stInterface">The interface.</param>
		/// <returns>the fully qualified name.</returns>
		string GetFullyQualifiedName(string stNamespace, string stInterface);
	}

	/// <summary>
	/// A message of the code conversion.
	/// </summary>
	[ReleasedInterface]
	public interface IConverterMessage : IMessage
	{
		/// <summary>
		/// Gets the error id of the message.
		/// </summary>
		/// <returns>the error id.</returns>
		ErrorId GetErrorId();
	}

	/// <summary>
	/// This interface is used to retrieve data type code.
	/// </summary>
	[ReleasedInterface]
	public interface IDataType
	{
		///<summary>
		///This method returns the code for this data type. The IConverterContext may be used to retrieve the configuration which is used or designde for the
		///code generation.
		///</summary>
		///<param name="converterContext">The converter context.</param>
		///<returns>The approriate code for the current data type or string.empty.</returns>
		string GetCode(IConverterContext converterContext);
		/// <summary>
		/// Retrieves the code for an object cast.
		/// </summary>
		/// <param name="converterContext">The converter context.</param>
		/// <param name="typeInformation">The type to be casted to.</param>
		/// <param name="stObjectVariable">The variable of type object to be casted.</param>
		/// <returns>The code.</returns>
		string GetObjectCast(IConverterContext converterContext, ITypeInformation typeInformation, string stObjectVariable);
		/// <summary>
		/// Retrieves an object variable of the type declared in the IDataType.
		/// </summary>
		/// <param name="converterContext">The converter context.</param>
		/// <param name="stVariable">The variable.</param>
		/// <returns>The code (stVariable (if not an AssignableValueType) or "((Object)" + stVariable + ").");</returns>
		string GetObjectVariable(IConverterContext converterContext, string stVariable);
	}

	/// <summary>
	/// This interface represents an array data type.
	/// </summary>
	[ReleasedInterface]
	public interface IArray : IDataType
	{
		/// <summary>
		/// Sets the base type of the array.
		/// </summary>
		string BaseType { set; }
	}

	/// <summary>
	/// This interface is used to retrieve the correct mapping from type to dotnet type.
	/// </summary>
	[ReleasedInterface]
	public interface IDataTypeFactory
	{
		/// <summary>
		/// Gets the data type.
		/// </summary>
		/// <param name="type">The type.</param>
		/// <returns>the dotnet type.</returns>
		IDataType GetDataType(IType type);
		/// <summary>
		/// Gets the data type.
		/// </summary>
		/// <param name="typeClass">The type class.</param>
		/// <returns>the dotnet type.</returns>
		IDataType GetDataType(TypeClass typeClass);
		/// <summary>
		/// Gets the data type.
		/// </summary>
		/// <param name="stType">Type of the st.</param>
		/// <returns>the dotnet type.</returns>
		IDataType GetDataType(string stType);
	}

	///<summary>
	///This interface is used to retrieve the codingmatrix for each path in the SoftMotion3 dataprovider.
	///</summary>
	[ReleasedInterface]
	public interface IDataTypePathComponent
	{
		///<summary>
		///Retrieves the path of the dataelement
		///</summary>
		///<example>
		///First_Axis -> Root
		///Power.Status -> ("Power" -> Parameter-Section, "Status" -> Status)
		///</example>
		string Path { get; }

		/// <summary>
		/// Retrieves the identifier of the dataelement.
		/// </summary>
		/// <example>
		/// First_Axis -> Name
		/// Power.Status -> Internal name (Power -> "5","Status" -> "4")
		/// </example>
		string Identifier { get; }

		/// <summary>
		/// The SoftMotion variable, defining the data item.
		/// </summary>
		IVariable Variable { get; }

		///<summary>
		///Retrieves the dotnet datatype for this dataelement.
		///</summary>
		///<example>
		///First_Axis -> <see langword="void"/>
		///Power.Status -> <c>long</c>
		///</example>
		IDataType DataType { get; }

		///<summary>
		///Retrieves the iec datatype for this dataelement.
		///</summary>
		///<example>
		///First_Axis -> <see langword="void"/>
		///Power.Status -> <c>DINT</c>
		///</example>
		string DataTypeString { get; }

		///<summary>
		///Retrieves the datatype that is explicitely specified
		///</summary>
		///<example>
		///TIME -> DINT
		///DATA -> DINT
		///DATE_AND_TIME -> DINT
		///</example>
		string ReplacedDataType { get; }
	}

	/// <summary>
	/// Interface for providing external implementations in case the original implemenation is excluded from
	/// compilation, because the target platform does not support the functionality.
	/// </summary>
	[ReleasedInterface]
	public interface IExternalImplementation
	{
		/// <summary>
		/// Gets the externally defined implementation for a method or functionblock.
		/// </summary>
		/// <param name="converterContext">The converter context.</param>
		/// <param name="stFunctionBlockName">The name of the functionblock. Method and functionblock are only differentiated by this name.</param>
		/// <param name="stFunctionName">The name of the method or functionblock.</param>
		/// <returns>the implementation.</returns>
		string GetImplementation(IConverterContext converterContext, string stFunctionBlockName, string stFunctionName);
		/// <summary>
		/// Gets the declared identifiers.
		/// </summary>
		/// <returns>the declared identifiers..</returns>
		System.Collections.Generic.Dictionary<string, IdentifierType> GetDeclaredIdentifiers();
	}

	/// <summary>
	/// Interface for generating generic methods.
	/// </summary>
	[ReleasedInterface]
	public interface IGenericMethodGenerator
	{
		/// <summary>
		/// Retrieves the code of a generic method.
		/// </summary>
		/// <returns>the code.</returns>
		string GetGenericMethod(IConverterContext converterContext, IVariableDeclaration variableDeclaration, ISignature signature, MethodSignature methodSignature, Initialization initialization, Processing processing, Finalization finalization, IVariableFilter variableFilter);
	}

	/// <summary>
	/// This interface provides methods for normalizing the iec identifiers to c# according identifiers.
	/// </summary>
	[ReleasedInterface]
	public interface IIdentifierGenerator
	{
		///<summary>
		///This method normalizes the identifier using the settings defined in the converter configuration.
		///</summary>
		///<param name="stIdentifier">Identifier to normalize.</param>
		///<param name="identifierType">Identifiertype to normalize.</param>
		///<returns>the normalized identifier</returns>
		string GetNormalizedIdentifier(string stIdentifier, IdentifierType identifierType);
		/// <summary>
		/// Gets the normalized namespace.
		/// </summary>
		/// <param name="stNamespace">The namespace to normalize.</param>
		/// <returns>the normalized namespace.</returns>
		string GetNormalizedNamespace(string stNamespace);
		/// <summary>
		/// Gets the context parameter declaration to use in a method declaration.
		/// </summary>
		/// <value>The context parameter declaration.</value>
		string GlobalContextParameterDeclaration { get; }
		/// <summary>
		/// Gets the context parameter as cast expression.
		/// </summary>
		/// <value>The context parameter casted.</value>
		string GlobalContextParameterCasted { get; }
		/// <summary>
		/// Retrieves the name space.
		/// </summary>
		/// <value>The name space.</value>
		string Namespace { get; }
		/// <summary>
		/// Gets the name of the data type.
		/// </summary>
		/// <param name="typeClass">The type class.</param>
		/// <returns>the name of the data type.</returns>
		string GetDataType(TypeClass typeClass);
	}

	/// <summary>
	/// Interface for indenting the generated code.
	/// </summary>
	[ReleasedInterface]
	public interface IIndentation
	{
		/// <summary>
		/// Retrieves the code for the current indentation.
		/// </summary>
		/// <value>The indent.</value>
		string Indent { get; }
		/// <summary>
		/// Gets or sets the current indentation depth.
		/// </summary>
		/// <value>The indent depth.</value>
		int IndentDepth { get; set; }
		/// <summary>
		/// Increments the indentation.
		/// </summary>
		void IncrementIndentation();
		/// <summary>
		/// Decrements the indentation.
		/// </summary>
		void DecrementIndentation();
	}

	///<summary>
	///This interface is used to retrieve the inforamtion for the originaltype name of the object factory.
	///</summary>
	[ReleasedInterface]
	public interface IObjectFactoryEntry
	{
		///<summary>
		///Retrieves the original type name.
		///</summary>
		///<example>
		///Type1
		///</example>
		string OriginalTypeShort { get; }

		///<summary>
		///Retrieves the fully qualified original type name.
		///</summary>
		///<example>
		///MC.Type1
		///</example>
		string OriginalTypeQualified { get; }
	}
}
