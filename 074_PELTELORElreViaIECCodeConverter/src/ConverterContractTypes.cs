#region Using directives

using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Components;

#endregion

// The contract types that the files of this assembly name but that the source lacks; their members
// are what the assembly's callers use.
namespace PELTELOR.ElreVia.IECCodeConverter
{
	/// <summary>
	/// The language that the converter generates.
	/// </summary>
	public enum TargetLanguage
	{
		CSharp,
		Java
	}

	/// <summary>
	/// The kind of an identifier that is normalized or registered.
	/// </summary>
	public enum IdentifierType
	{
		Identifier,
		Generic,
		Variable,
		VarGlobal,
		VarInOutMembers,
		Function,
		Method,
		Macro,
		Branch,
		Step,
		Transition,
		TypeNode,
		StaticVariable,
		ExplicitStaticVariable,
		PublicStaticVariable,
		ExplicitPublicStaticVariable,
		PublicMethod,
		ExplicitPublicMethod,
		GvlMethod,
		ExplicitGvlMethod,
		TYPE,
		METHOD,
		VAR
	}

	/// <summary>
	/// The ordinal under which a released type registers its identifiers; most types give a number,
	/// the named ones take values that no type numbers.
	/// </summary>
	public enum RegisterIdentifiersOrdinal
	{
		NotUsed = -1,
		_200 = 200,
		_800 = 800,
		_1900 = 1900,
		_2200 = 2200,
		_3700 = 3700,
		_5400 = 5400,
		_5500 = 5500,
		_8000 = 8000,
		_8100 = 8100,
		_8800 = 8800,
		_9400 = 9400,
		_9500 = 9500,
		_11600 = 11600,
		_16500 = 16500,
		_17100 = 17100,
		_17200 = 17200,
		_17300 = 17300,
		AssemblyAccessConstants = 600,
		IClientManager = 700,
		IClientManager2 = 1100,
		IClientManagerListener = 1200,
		IComplexElementCall = 1300,
		IComplexInputGenericAccess = 1800,
		IConvert = 2000,
		IDialogInterface = 2100,
		IDialogManagerBase = 2300,
		IDynamicArrayElementGetterProvider = 2400,
		IEmbeddedVisualElement = 2600,
		IEventQueue = 3200,
		IFrameElementBase = 3400,
		IFrameManagerBase = 3500,
		IGeneratedElementObjectFactory = 3600,
		IGeneratedElementObjectFactory2 = 4400,
		IGeneratedPaintResult = 4500,
		IGeneratedPaintResult2 = 4600,
		IGeneratedVisualizationInstance = 4800,
		IGeneratedVisualizationInstance2 = 4900,
		LogMessageEventArgs = 5000
	}

	/// <summary>
	/// The specials (types and methods) of the target language.
	/// </summary>
	[ReleasedInterface]
	public interface ITargetLanguageSpecials
	{
	}

	/// <summary>
	/// Helpers of the code conversion.
	/// </summary>
	[ReleasedInterface]
	public interface IUtilities
	{
	}

	/// <summary>
	/// Creates the converted POUs.
	/// </summary>
	[ReleasedInterface]
	public interface IPouFactory
	{
	}

	/// <summary>
	/// The type of a converted variable or expression.
	/// </summary>
	[ReleasedInterface]
	public interface ITypeInformation
	{
	}

	/// <summary>
	/// Chooses the variables that a generic method handles.
	/// </summary>
	[ReleasedInterface]
	public interface IVariableFilter
	{
	}

	/// <summary>
	/// The identifiers of a visual element's interface, real and obfuscated.
	/// </summary>
	[ReleasedInterface]
	public interface IVisualElementInterface
	{
		Dictionary<string, string> ElementInterfaceIdentifiers { get; }
	}

	/// <summary>
	/// The signature of a generic method.
	/// </summary>
	[ReleasedClass]
	public class MethodSignature
	{
	}

	/// <summary>
	/// Defines the delegate used to add special initialization statements to a generic method.
	/// </summary>
	[ReleasedDelegate]
	public delegate string Initialization(IConverterContext converterContext);

	/// <summary>
	/// Defines the delegate used to add the processing statements of a variable to a generic method.
	/// </summary>
	[ReleasedDelegate]
	public delegate string Processing(IConverterContext converterContext);
}
