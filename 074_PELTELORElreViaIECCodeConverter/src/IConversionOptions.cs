using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.IECCodeConverter
{
	///<summary>
	///This interface provides options that can be retrieved from the <see cref="IConversionService"/>.
	///</summary>
	[ReleasedInterface]
	public interface IConversionOptions
	{
		/// <summary>
		/// Gets the java SDK installation dir.
		/// </summary>
		/// <value>The java SDK installation dir.</value>
		string JavaSdkInstallationDir { get; }
		/// <summary>
		/// Gets the C# compiler dir.
		/// </summary>
		/// <value>The C# compiler dir.</value>
		string CSharpCompilerDir { get; }
		/// <summary>
		/// Gets the compile time seconds.
		/// </summary>
		/// <value>The compile time seconds.</value>
		int CompileTimeSeconds { get; }
		/// <summary>
		/// Gets the C# output dir.
		/// </summary>
		/// <value>The C# output dir.</value>
		string CSharpOutputDir { get; }
		/// <summary>
		/// Gets the java output dir.
		/// </summary>
		/// <value>The java output dir.</value>
		string JavaOutputDir { get; }
		/// <summary>
		/// Gets the java build dir.
		/// </summary>
		/// <value>The java build dir.</value>
		string JavaBuildDir { get; }
	}
}
