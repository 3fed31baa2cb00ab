using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.IECCodeConverter
{
	/// <summary>
	/// Interface that represents conversion configuration.
	/// </summary>
	[ReleasedInterface]
	public interface IConversionConfiguration
	{
		/// <summary>
		/// Gets the target language.
		/// </summary>
		/// <value>The target language.</value>
		TargetLanguage Target { get;}
		/// <summary>
		/// Gets the output dir for the code conversion.
		/// </summary>
		/// <value>The output dir.</value>
		string OutputDir { get;}
		/// <summary>
		/// Gets the build dir for the code conversion (target-specific).
		/// </summary>
		/// <value>The build dir.</value>
		string BuildDir { get;}
		/// <summary>
		/// Gets the compiler executable dir (target-specific).
		/// </summary>
		/// <value>The compiler executable dir.</value>
		string CompilerExecutableDir { get;}
		/// <summary>
		/// Gets the compile timeout seconds.
		/// </summary>
		/// <value>The compile timeout seconds.</value>
		int CompileTimeoutSeconds { get;}
		/// <summary>
		/// Gets the name of the jar-file (target-specific).
		/// </summary>
		/// <value>The name of the jar-file.</value>
		string JarFilename { get;}
		/// <summary>
		/// Gets the name of the dll-file (target-specific).
		/// </summary>
		/// <value>The name of the dll-file.</value>
		string AssemblyFilename { get;}
		/// <summary>
		/// Gets the conversion flags.
		/// </summary>
		/// <value>The conversion flags.</value>
		ConversionFlags ConversionFlags { get;}
		/// <summary>
		/// Gets the namespace for type names.
		/// </summary>
		/// <value>The namespace.</value>
		string Namespace { get; }
		/// <summary>
		/// Gets the predefined namespace (target-specific).
		/// </summary>
		/// <value>The predefined namespace.</value>
		string PredefinedNamespace { get;}
		/// <summary>
		/// Gets the namespace used to access the "public modules" (target-specific).
		/// </summary>
		/// <value>The public access namespace.</value>
		string PublicAccessNamespace { get; }
		/// <summary>
		/// Gets the predefined interfaces namespace (target-specific).
		/// </summary>
		/// <value>The predefined interfaces namespace.</value>
		string PredefinedInterfacesNamespace { get;}
		/// <summary>
		/// Gets the predefined interfaces (target-specific).
		/// </summary>
		/// <value>The predefined interfaces.</value>
		string[] PredefinedInterfaces { get;}
		/// <summary>
		/// Gets the namespace used to access the assemblies (target-specific).
		/// </summary>
		/// <value>The assembly access namespace.</value>
		string AssemblyAccessNamespace { get; }
		/// <summary>
		/// Gets the predefined methods (target-specific).
		/// </summary>
		/// <value>The predefined methods.</value>
		string[] PredefinedMethods { get; }
		/// <summary>
		/// Gets the assemblies to load predefined interfaces from.
		/// </summary>
		/// <value>The predefined interface assemblies.</value>
		string[] PredefinedInterfaceAssemblies { get; }
		/// <summary>
		/// Gets the default namespace for types in predefined interfaces target-specific).
		/// </summary>
		/// <value>The predefined interface assembly default namespace.</value>
		string PredefinedInterfaceAssemblyDefaultNamespace { get; }
		/// <summary>
		/// Gets the additional compiler defines (target-specific).
		/// </summary>
		/// <value>The additional compiler defines.</value>
		string[] AdditionalCompilerDefines { get;}
		/// <summary>
		/// Gets the additional obfuscator exclusions (target-specific).
		/// </summary>
		/// <value>The additional obfuscator exclusions.</value>
		string[] AdditionalObfuscatorExclusions { get; }
		/// <summary>
		/// Gets the conversion extension provider.
		/// </summary>
		/// <value>The conversion extension provider.</value>
		IConversionExtensionProvider ConversionExtensionProvider { get; }
	}
}
