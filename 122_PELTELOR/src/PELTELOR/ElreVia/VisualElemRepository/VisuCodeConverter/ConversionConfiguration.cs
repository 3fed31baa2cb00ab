/*
 * Builds the settings a code converter reads when it turns visual elements into Java or C# sources
 * and compiles them. The constructor always stores the target language, timeout and flags and
 * wraps the elements and inputs in a ConversionExtensionProvider. Only when visualElements is
 * non-null does it also work out the compiler directory, prepare a working folder with src and
 * build subfolders, and list the interface assemblies; otherwise those properties stay null and
 * the file system is not touched. The remaining properties return fixed names and lists, most of
 * them chosen by the target language.
 */
using System;
using System.Collections.Generic;
using System.Text;
using CoCo = PELTELOR.ElreVia.IECCodeConverter;
using System.IO;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualElemRepository.VisuCodeConverter
{
	class ConversionConfiguration : PELTELOR.ElreVia.IECCodeConverter.IConversionConfiguration
	{
        internal const string JAR_FILENAME = "VisualElements.jar";
        internal const string DLL_FILENAME = "VisualElements.dll";

        private string _stOutputDir;
        private string _stBuildDir;
        private string _stCompilerExecutableDir;
        private CoCo.TargetLanguage _targetLanguage;
        private int _iCompileTimeoutSeconds;
        private CoCo.ConversionFlags _flags;
        private string[] _stPredefinedInterfaceAssemblies;

        /// <summary>
        /// Root folder that holds both the src and build folders; exposed inside the assembly
        /// through TempFolder and null when no visual elements were given.
        /// </summary>
        private string _stTempFolder;

        ConversionExtensionProvider _conversionExtensionProvider;

        internal ConversionConfiguration(CoCo.IConversionOptions options, CoCo.TargetLanguage targetLanguage, String stPathToGenerateIn, CoCo.ConversionFlags flags, 
            InstallableVisualElement[] visualElements, IVisualElementInputInformation[] inputs, 
            Dictionary<string, object> additionalInterfaceAssemblies, Dictionary<FullyQualifiedInterface, object> additionalPublicObjectFactoryInterfaces)
		{
            _targetLanguage = targetLanguage;
            _iCompileTimeoutSeconds = options.CompileTimeSeconds;
            _flags = flags;


            // Created before the null check, so ConversionExtensionProvider is never null, even
            // when the paths below are not set up.
            _conversionExtensionProvider = new ConversionExtensionProvider(visualElements, inputs, additionalPublicObjectFactoryInterfaces);

			if (visualElements != null)
			{
                if (targetLanguage == CoCo.TargetLanguage.Java)
				{
                    StringBuilder buildSb = new StringBuilder();

                    // For Java the compiler folder is the SDK folder plus bin, with a backslash
                    // added only when missing, so "C:\jdk" and "C:\jdk\" both give "C:\jdk\bin".
                    // An empty or null SDK setting leaves an empty string rather than null.
                    if (!String.IsNullOrEmpty(options.JavaSdkInstallationDir))
                    {
                        buildSb.Append(options.JavaSdkInstallationDir);
                        if (!options.JavaSdkInstallationDir.EndsWith(@"\"))
                        {
                            buildSb.Append(@"\");
                        }
                        buildSb.Append(@"bin");
                    }
                    _stCompilerExecutableDir = buildSb.ToString();
                }
                else
                {
                    // For C# the configured compiler folder is used as it stands.
                    _stCompilerExecutableDir = options.CSharpCompilerDir;
                }

				// Get paths
				if(stPathToGenerateIn == null)
				{
					// Without a target path, a new randomly named folder under the system temp
					// path is used and nothing is deleted.
					_stTempFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
				}
				else
				{
                    // A per-language subfolder ("java" or "csharp") keeps the two targets apart
                    // under one root, and an existing one is removed first, so files left from an
                    // earlier run of the same language do not remain in src or build.
                    stPathToGenerateIn = Path.Combine(stPathToGenerateIn, (targetLanguage == CoCo.TargetLanguage.Java) ? "java" : "csharp");
                    if (Directory.Exists(stPathToGenerateIn))
                    {
                        Utilities.DeleteDirectory(stPathToGenerateIn);
                    }
					_stTempFolder = stPathToGenerateIn;
				}
				_stOutputDir = Path.Combine(_stTempFolder, "src");
				_stBuildDir = Path.Combine(_stTempFolder, "build");
				// Creating src also creates the root folder above it.
				Directory.CreateDirectory(_stOutputDir);
				Directory.CreateDirectory(_stBuildDir);

                // Add interface assemblies
                int iCurrentIndex = 2; // Reserved positions
                // The first two slots are fixed and the dictionary keys follow from index 2, so
                // three additional assemblies give five entries; only the keys are used, the
                // values are ignored. additionalInterfaceAssemblies must not be null here, or
                // reading Count throws.
                _stPredefinedInterfaceAssemblies = new string[iCurrentIndex + additionalInterfaceAssemblies.Count];
                // Both fixed assemblies are taken from the shared common folder, joined with a
                // backslash.
                _stPredefinedInterfaceAssemblies[0] = ComponentManager.Singleton.CommonFolder + @"\" + "VisuGenerated.dll";
                _stPredefinedInterfaceAssemblies[1] = ComponentManager.Singleton.CommonFolder + @"\" + "VisuInterfaceExtensions.dll";
                additionalInterfaceAssemblies.Keys.CopyTo(_stPredefinedInterfaceAssemblies, iCurrentIndex);
			}
		}

        #region IConversionConfiguration Members
		public string OutputDir{get{return _stOutputDir;}}
        public string BuildDir { get { return _stBuildDir; } }
        public string CompilerExecutableDir
        {
            get
            {
                return _stCompilerExecutableDir;
            }
        }
        public CoCo.TargetLanguage Target { get { return _targetLanguage; } }
        public int CompileTimeoutSeconds { get { return _iCompileTimeoutSeconds; } }
        public string JarFilename { get { return JAR_FILENAME; } }
        public string AssemblyFilename { get { return DLL_FILENAME; } }
        public CoCo.ConversionFlags ConversionFlags { get { return _flags; } }
        /// <summary>
        /// Java names are lower-case while C# names are Pascal-case; PredefinedNamespace and
        /// PublicAccessNamespace below are nested under this namespace.
        /// </summary>
        public string Namespace
        {
            get
            {
                if (_targetLanguage == CoCo.TargetLanguage.Java)
                {
                    return "peltelor.elrevia.webvisu.__generated";
                }
                else
                {
                    return "PELTELOR.ElreVia.IntegratedVisu.__Generated";
                }
            }
        }
        public string PredefinedNamespace
        {
            get
            {
                if (_targetLanguage == CoCo.TargetLanguage.Java)
                {
                    return "peltelor.elrevia.webvisu.__generated.__predefined";
                }
                else
                {
                    return "PELTELOR.ElreVia.IntegratedVisu.__Generated.__Predefined";
                }
            }
        }
        public string PublicAccessNamespace
        {
            get
            {
                if (_targetLanguage == CoCo.TargetLanguage.Java)
                {
                    return "peltelor.elrevia.webvisu.__generated.__publicaccess";
                }
                else
                {
                    return "PELTELOR.ElreVia.IntegratedVisu.__Generated.__PublicAccess";
                }
            }
        }
        /// <summary>
        /// Matches PredefinedInterfaceAssemblyDefaultNamespace for C#, and AssemblyAccessNamespace
        /// returns the same pair of values.
        /// </summary>
        public string PredefinedInterfacesNamespace
        {
            get
            {
                if (_targetLanguage == CoCo.TargetLanguage.Java)
                {
                    return "peltelor.elrevia.visugenerated";
                }
                else
                {
                    return "PELTELOR.ElreVia.VisuGenerated";
                }
            }
        }
		/// <summary>
		/// Always null, whatever the target language.
		/// </summary>
		public string[] PredefinedInterfaces { get { return null; } }
        public string AssemblyAccessNamespace { 
			get 
			{ 
				if (_targetLanguage == CoCo.TargetLanguage.Java)
				{
					return "peltelor.elrevia.visugenerated";
				}
				else
				{
					return "PELTELOR.ElreVia.VisuGenerated";
				}
			} 
		}
		/// <summary>
		/// A new array is built on each read; the trailing comments mark which names belong to the
		/// paint wrapper and which to the paint service.
		/// </summary>
		public string[] PredefinedMethods{
			get{
				return 
                  new string[] { "GetValueGeneric", "ResetVariables", "Clone", "GetDynamicTextTranslator", "L", "value" // Visu paint wrapper
                                , "IVariableResetter", "ResetVariables", "Clone", "GetString", "ReplaceAlarmPlaceholders", "Trace"}; // Visu paint service
			}
		}

        /// <summary>
        /// Null when the constructor got no visual elements.
        /// </summary>
        public string[] PredefinedInterfaceAssemblies { get { return _stPredefinedInterfaceAssemblies; } }
        public string PredefinedInterfaceAssemblyDefaultNamespace { get { return "PELTELOR.ElreVia.VisuGenerated"; } }

        /// <summary>
        /// The same three defines are returned for both target languages.
        /// </summary>
        public string[] AdditionalCompilerDefines
        {
            get
            {
                return new string[] { "VISU_USEWSTRING", "VISU_NO_SHM", "SYSPROCESS_NOTIMPLEMENTED" };
            }
        }
        public string[] AdditionalObfuscatorExclusions
        {
            get
            {
                return new string[] { "__VisualizationInstanceClass", "__PaintResultClass", "__VisuElementFactory", "IVisuStructDialogOutputInfo[]", "IClientManager" };
            }
        }

        /// <summary>
        /// Exposes the provider built in the constructor through the converter's interface type.
        /// </summary>
        public CoCo.IConversionExtensionProvider ConversionExtensionProvider { get { return _conversionExtensionProvider; } }
        #endregion
        /// <summary>
        /// Not part of the interface, so only code in this assembly can reach the working root, for
        /// example to remove it after a build.
        /// </summary>
        internal string TempFolder { get { return _stTempFolder; } }
	}
}
