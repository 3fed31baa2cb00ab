#region Using directives

using System;
using PELTELOR.ElreVia.Core.Components;

#endregion

namespace PELTELOR.ElreVia.IECCodeConverter
{
	/// <summary>
	/// This flag indicates the conversion configuration.
	/// </summary>
	[Flags()]
	public enum ConversionFlags : long
	{
		/// <summary>
		/// Every member is a distinct single bit, so values can be combined with | and each option
		/// tested on its own. A new flag therefore needs a bit no other member uses, and 0x80 is
		/// not assigned. The underlying type is long, so bits above 0x80000000 are available. None
		/// is zero, so Enum.HasFlag reports it as contained in every value.
		/// </summary>
		[ReleasedEnumMember]
		None = 0,

		/// <summary>
		/// Indicates wether the test-code should be created or not.
		/// </summary>
		[ReleasedEnumMember]
		CreateTestCode = 0x00000001,

		///<summary>
		///Obfuscates the Code
		///</summary>
		[ReleasedEnumMember]
		Obfuscate = 0x00000002,

		///<summary>
		///Deletes all sourcefiles right after the compilation process.
		///</summary>
		[ReleasedEnumMember]
		DeleteSourceFilesAfterCompilation = 0x00000004,

		///<summary>
		///Shows preobfuscated identifiers as rightmost comments.
		///</summary>
		[ReleasedEnumMember]
		OriginalIdentifiersAsComments = 0x00000008,
		///<summary>
		///Generates an object factory inside the converted source code.
		///</summary>
		[ReleasedEnumMember]
		GenerateObjectFactory = 0x00000010,
		///<summary>
		///Forces the compilation process, even if the generation of the sourcecode fails.
		///</summary>
		[ReleasedEnumMember]
		CompileAlways = 0x00000020,
		///<summary>
		///Generates comments in source code.
		///</summary>
		[ReleasedEnumMember]
		GenerateComments = 0x00000040,

		///<summary>
		///Generates additional code for the assembly access.
		///</summary>
		[ReleasedEnumMember]
		GenerateAssemblyAccess = 0x00000100,

		///<summary>
		///Inserts some debug symbol codes in generated code.
		///</summary>
		[ReleasedEnumMember]
		GenerateDebugCode = 0x00000200,

		///<summary>
		///Generates additional defines in the code.
		///</summary>
		[ReleasedEnumMember]
		GenerateAdditionalDefines = 0x00000400,

		///<summary>
		///Generates lookup methods for enums by values.
		///</summary>
		[ReleasedEnumMember]
		GenerateEnumValueLookup = 0x00000800,

		///<summary>
		///Suppresses c#-warnings inside the generated code.
		///</summary>
		[ReleasedEnumMember]
		SuppressCSharpWarnings = 0x00001000,

		///<summary>
		///Collects the objects, marked as public interface using the co2vc bit 10 in the .3os-container.
		///</summary>
		[ReleasedEnumMember]
		CollectPublicElementInterface = 0x00002000,

		///<summary>
		///Creates a global context extension interface where you can only access object of the according library gobally.
		///</summary>
		[ReleasedEnumMember]
		GenerateExtension = 0x00004000,
		// The flags of the element repository's (part 122) conversions.
		AllowWarnings = 1L << 15,
		DisableAccessControlGeneration = 1L << 16,
		DisableAesQuickAccess = 1L << 17,
		DisableCommandQuickAccess = 1L << 18,
		DisableConversionAdditions = 1L << 19,
		DisableCrcQuickAccess = 1L << 20,
		DisableGenerationForEntireLibrary = 1L << 21,
		DisableIECCodeExport = 1L << 22,
		DisableIecProjectValidation = 1L << 23,
		DisableImageQuickAccess = 1L << 24,
		DisablePublicLibraryUserInterfaceGeneration = 1L << 25,
		DisableQuickAccessInterfaces = 1L << 26,
		DisableUniqueBackgroundUpdates = 1L << 27,
		DisableUsageOfRepositoryCopy = 1L << 28,
		ExcludeSourceLevelDebuggingInformation = 1L << 29,
		FillOutputTables = 1L << 30,
		GenerateDebugInformation = 1L << 31,
		GenerateResourceFunctions = 1L << 32,
		GenerateTraceCode = 1L << 33,
		GenerateXMLDataFormat = 1L << 34,
		HashSource = 1L << 35,
		IgnoreConversionErrors = 1L << 39,
		KeepGeneratedSources = 1L << 40,
		LoadAssembly = 1L << 41,
		RemoveComments = 1L << 42,
		UseEthernetVisuElementInterface = 1L << 43,
		UseHardwareFloatingPointOperationsIfAvailable = 1L << 44,
    }
}
