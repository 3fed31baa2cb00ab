#region Using directives

using System;
using PELTELOR.ElreVia.Core.Components;

#endregion

namespace PELTELOR.ElreVia.IECCodeConverter
{
	/// <summary>
	/// Marks an interface that is taken as it is instead of being created by the conversion.
	/// </summary>
	[AttributeUsage(System.AttributeTargets.Interface, Inherited=false), ReleasedClass]
	public class UseExistingInterfaceAttribute : Attribute
	{
		/// <summary>
		/// Stored exactly as passed. The constructor does no check, so null or an empty string
		/// reaches Interface unchanged.
		/// </summary>
		private string _stInterface;

		/// <summary>
		/// Constructs a new instance of <see cref="UseExistingInterfaceAttribute"/>.
		/// </summary>
		/// <param name="stInterface">The existing interface.</param>
		public UseExistingInterfaceAttribute(string stInterface)
		{
			_stInterface = stInterface;
		}

		/// <summary>
		/// Gets the existing interface.
		/// </summary>
		public string Interface
		{
			get
			{
				return _stInterface;
			}
		}
	}

	/// <summary>
	/// Defines the types for which array factory methods are created.
	/// </summary>
	[ReleasedClass, AttributeUsage(System.AttributeTargets.Assembly, Inherited=false)]
	public class CreateArrayFactoryMethodAttribute : Attribute
	{
		/// <summary>
		/// AllowMultiple keeps its default of false, so an assembly carries at most one instance
		/// and all type names go into a single attribute. The params array is stored and returned
		/// as the same instance. Given no arguments it is empty rather than null; only an explicit
		/// null argument makes it null.
		/// </summary>
		private string[] _stTypeNames;

		/// <summary>
		/// Constructs a new instance of <see cref="CreateArrayFactoryMethodAttribute"/>.
		/// </summary>
		/// <param name="stTypeNames">The type names.</param>
		public CreateArrayFactoryMethodAttribute(params string[] stTypeNames)
		{
			_stTypeNames = stTypeNames;
		}

		/// <summary>
		/// Gets the type names.
		/// </summary>
		public string[] TypeNames
		{
			get
			{
				return _stTypeNames;
			}
		}
	}

	/// <summary>
	/// Defines the generated checksum methods to be used.
	/// </summary>
	[ReleasedClass, AttributeUsage(System.AttributeTargets.Assembly, Inherited=false)]
	public class UseGeneratedChecksumAttribute : Attribute
	{
		/// <summary>
		/// Like the other assembly-level lists, one instance per assembly holds every method name.
		/// </summary>
		private string[] _stMethods;

		/// <summary>
		/// Constructs a new instance of <see cref="UseGeneratedChecksumAttribute"/>.
		/// </summary>
		/// <param name="stMethods">The methods.</param>
		public UseGeneratedChecksumAttribute(params string[] stMethods)
		{
			_stMethods = stMethods;
		}

		/// <summary>
		/// Gets the methods.
		/// </summary>
		public string[] Methods
		{
			get
			{
				return _stMethods;
			}
		}
	}

	/// <summary>
	/// Defines the types for which checksum methods are generated.
	/// </summary>
	[ReleasedClass, AttributeUsage(System.AttributeTargets.Assembly, Inherited=false)]
	public class GenerateChecksumAttribute : Attribute
	{
		private string[] _stTypeNames;

		/// <summary>
		/// Constructs a new instance of <see cref="GenerateChecksumAttribute"/>.
		/// </summary>
		/// <param name="stTypeNames">The type names.</param>
		public GenerateChecksumAttribute(params string[] stTypeNames)
		{
			_stTypeNames = stTypeNames;
		}

		/// <summary>
		/// Gets the type names.
		/// </summary>
		public string[] TypeNames
		{
			get
			{
				return _stTypeNames;
			}
		}
	}

	/// <summary>
	/// Defines the components used for generic getters and setters.
	/// </summary>
	[ReleasedClass, AttributeUsage(System.AttributeTargets.Assembly, Inherited=false)]
	public class UseForGetterSetterAttribute : Attribute
	{
		private string[] _stComponents;

		/// <summary>
		/// Constructs a new instance of <see cref="UseForGetterSetterAttribute"/>.
		/// </summary>
		/// <param name="stComponents">The components.</param>
		public UseForGetterSetterAttribute(params string[] stComponents)
		{
			_stComponents = stComponents;
		}

		/// <summary>
		/// Gets the components.
		/// </summary>
		public string[] Components
		{
			get
			{
				return _stComponents;
			}
		}
	}

	/// <summary>
	/// Defines the types for which generic setters are created exclusively.
	/// </summary>
	[ReleasedClass, AttributeUsage(System.AttributeTargets.Assembly, Inherited=false)]
	public class CreateGenericSetterExplicitelyAttribute : Attribute
	{
		private string[] _stTypeNames;

		/// <summary>
		/// Constructs a new instance of <see cref="CreateGenericSetterExplicitelyAttribute"/>.
		/// </summary>
		/// <param name="stTypeNames">The type names.</param>
		public CreateGenericSetterExplicitelyAttribute(params string[] stTypeNames)
		{
			_stTypeNames = stTypeNames;
		}

		/// <summary>
		/// Gets the type names.
		/// </summary>
		public string[] TypeNames
		{
			get
			{
				return _stTypeNames;
			}
		}
	}

	/// <summary>
	/// Defines the types for which generic getters are created exclusively.
	/// </summary>
	[AttributeUsage(System.AttributeTargets.Assembly, Inherited=false), ReleasedClass]
	public class CreateGenericGetterExplicitelyAttribute : Attribute
	{
		private string[] _stTypeNames;

		/// <summary>
		/// Constructs a new instance of <see cref="CreateGenericGetterExplicitelyAttribute"/>.
		/// </summary>
		/// <param name="stTypeNames">The type names.</param>
		public CreateGenericGetterExplicitelyAttribute(params string[] stTypeNames)
		{
			_stTypeNames = stTypeNames;
		}

		/// <summary>
		/// Gets the type names.
		/// </summary>
		public string[] TypeNames
		{
			get
			{
				return _stTypeNames;
			}
		}
	}

	/// <summary>
	/// Defines the components for which generic getters and setters are not used recursively.
	/// </summary>
	[ReleasedClass, AttributeUsage(System.AttributeTargets.Assembly, Inherited=false)]
	public class GetterSetterNoRecursionAttribute : Attribute
	{
		private string[] _stComponents;

		/// <summary>
		/// Constructs a new instance of <see cref="GetterSetterNoRecursionAttribute"/>.
		/// </summary>
		/// <param name="stComponents">The components.</param>
		public GetterSetterNoRecursionAttribute(params string[] stComponents)
		{
			_stComponents = stComponents;
		}

		/// <summary>
		/// Gets the components.
		/// </summary>
		public string[] Components
		{
			get
			{
				return _stComponents;
			}
		}
	}

	/// <summary>
	/// Defines the types for which a function for deep cloning is created.
	/// </summary>
	[ReleasedClass, AttributeUsage(System.AttributeTargets.Assembly, Inherited=false)]
	public class DeeplyCloneableAttribute : Attribute
	{
		private string[] _stTypeNames;

		/// <summary>
		/// Constructs a new instance of <see cref="DeeplyCloneableAttribute"/>.
		/// </summary>
		/// <param name="stTypeNames">The type names.</param>
		public DeeplyCloneableAttribute(params string[] stTypeNames)
		{
			_stTypeNames = stTypeNames;
		}

		/// <summary>
		/// Gets the type names.
		/// </summary>
		public string[] TypeNames
		{
			get
			{
				return _stTypeNames;
			}
		}
	}

	/// <summary>
	/// Defines the types for which generic setters are created.
	/// </summary>
	[ReleasedClass, AttributeUsage(System.AttributeTargets.Assembly, Inherited=false)]
	public class CreateGenericSetterAttribute : Attribute
	{
		private string[] _stTypeNames;

		/// <summary>
		/// Constructs a new instance of <see cref="CreateGenericSetterAttribute"/>.
		/// </summary>
		/// <param name="stTypeNames">The type names.</param>
		public CreateGenericSetterAttribute(params string[] stTypeNames)
		{
			_stTypeNames = stTypeNames;
		}

		/// <summary>
		/// Gets the type names.
		/// </summary>
		public string[] TypeNames
		{
			get
			{
				return _stTypeNames;
			}
		}
	}

	/// <summary>
	/// Defines the types for which generic getters are created.
	/// </summary>
	[AttributeUsage(System.AttributeTargets.Assembly, Inherited=false), ReleasedClass]
	public class CreateGenericGetterAttribute : Attribute
	{
		private string[] _stTypeNames;

		/// <summary>
		/// Constructs a new instance of <see cref="CreateGenericGetterAttribute"/>.
		/// </summary>
		/// <param name="stTypeNames">The type names.</param>
		public CreateGenericGetterAttribute(params string[] stTypeNames)
		{
			_stTypeNames = stTypeNames;
		}

		/// <summary>
		/// Gets the type names.
		/// </summary>
		public string[] TypeNames
		{
			get
			{
				return _stTypeNames;
			}
		}
	}

	/// <summary>
	/// Marks a method or interface for which a setter is generated.
	/// </summary>
	[AttributeUsage(System.AttributeTargets.Method | System.AttributeTargets.Interface, Inherited=false), ReleasedClass]
	public class GenerateSetterAttribute : Attribute
	{
		/// <summary>
		/// Both constructors fill this array, and GvlVariableName reads its first element.
		/// </summary>
		private string[] _stComponents;

		/// <summary>
		/// Constructs a new instance of <see cref="GenerateSetterAttribute"/>.
		/// </summary>
		/// <param name="stGvlVariableName">The name of the global variable.</param>
		public GenerateSetterAttribute(string stGvlVariableName)
		{
			// When exactly one string is passed, C# picks this overload over the params one
			// because it prefers the non-expanded form. Either way the result is a one-element
			// array.
			_stComponents = new string[] { stGvlVariableName };
		}

		/// <summary>
		/// Constructs a new instance of <see cref="GenerateSetterAttribute"/>.
		/// </summary>
		/// <param name="stComponents">The components.</param>
		public GenerateSetterAttribute(params string[] stComponents)
		{
			// Called with no arguments this stores an empty array, and GvlVariableName then throws
			// IndexOutOfRangeException. Pass at least one component.
			_stComponents = stComponents;
		}

		/// <summary>
		/// Gets the components.
		/// </summary>
		public string[] Components
		{
			get
			{
				return _stComponents;
			}
		}

		/// <summary>
		/// Gets the name of the global variable.
		/// </summary>
		public string GvlVariableName
		{
			get
			{
				// Requires Components to hold at least one entry.
				return _stComponents[0];
			}
		}

		/// <summary>
		/// Gets the short name.
		/// </summary>
		/// <value>The short name.</value>
		public static string ShortName
		{
			get
			{
				// Like the other ShortName values in this file, this is the class name minus the
				// Attribute suffix. Renaming the class must be mirrored here.
				return "GenerateSetter";
			}
		}
	}

	/// <summary>
	/// Defines changed data types as pairs of parameter name and data type.
	/// </summary>
	[AttributeUsage(System.AttributeTargets.Assembly | System.AttributeTargets.Method, Inherited=false), ReleasedClass]
	public class DatatypeAttribute : Attribute
	{
		private string[] _stParameterNames;
		private string[] _stDatatypes;

		/// <summary>
		/// Constructs a new instance of <see cref="DatatypeAttribute"/>.
		/// </summary>
		/// <param name="stChangedTypes">Parameter names, each followed by its data type. An unpaired last entry is ignored.</param>
		public DatatypeAttribute(params string[] stChangedTypes)
		{
			// Only complete pairs are kept, and a trailing entry without a data type is dropped.
			// Example: ("x", "INT", "y", "REAL", "z") gives nCount 4, so ParameterNames is {x, y}
			// and Datatypes is {INT, REAL}.
			int nCount = stChangedTypes.Length;
			if (nCount % 2 == 1)
			{
				nCount--;
			}
			// Both arrays have the same length, so index n of ParameterNames belongs to index n of
			// Datatypes. With no arguments both are empty.
			_stParameterNames = new string[nCount / 2];
			_stDatatypes = new string[nCount / 2];
			int nPair = 0;
			// nPair always equals i / 2, so every name lands at the same index as its data type.
			for (int i = 0; i < nCount; i += 2)
			{
				_stParameterNames[nPair] = stChangedTypes[i];
				_stDatatypes[nPair] = stChangedTypes[i + 1];
				nPair++;
			}
		}

		/// <summary>
		/// Gets the parameter names.
		/// </summary>
		public string[] ParameterNames
		{
			get
			{
				return _stParameterNames;
			}
		}

		/// <summary>
		/// Gets the data types.
		/// </summary>
		public string[] Datatypes
		{
			get
			{
				return _stDatatypes;
			}
		}

		/// <summary>
		/// Gets the short name.
		/// </summary>
		/// <value>The short name.</value>
		public static string ShortName
		{
			get
			{
				return "Datatype";
			}
		}
	}

	/// <summary>
	/// Marks a method or interface for which a getter is generated.
	/// </summary>
	[AttributeUsage(System.AttributeTargets.Method | System.AttributeTargets.Interface, Inherited=false), ReleasedClass]
	public class GenerateGetterAttribute : Attribute
	{
		private string[] _stComponents;

		/// <summary>
		/// Constructs a new instance of <see cref="GenerateGetterAttribute"/>.
		/// </summary>
		/// <param name="stGvlVariableName">The name of the global variable.</param>
		public GenerateGetterAttribute(string stGvlVariableName)
		{
			// Builds the same one-element array the params constructor would, so both forms give
			// the same result for a single name.
			_stComponents = new string[1];
			_stComponents[0] = stGvlVariableName;
		}

		/// <summary>
		/// Constructs a new instance of <see cref="GenerateGetterAttribute"/>.
		/// </summary>
		/// <param name="stComponents">The components.</param>
		public GenerateGetterAttribute(params string[] stComponents)
		{
			// With an empty list GvlVariableName throws IndexOutOfRangeException, as in
			// GenerateSetterAttribute.
			_stComponents = stComponents;
		}

		/// <summary>
		/// Gets the name of the global variable.
		/// </summary>
		public string GvlVariableName
		{
			get
			{
				return _stComponents[0];
			}
		}

		/// <summary>
		/// Gets the components.
		/// </summary>
		public string[] Components
		{
			get
			{
				return _stComponents;
			}
		}

		/// <summary>
		/// Gets the short name.
		/// </summary>
		/// <value>The short name.</value>
		public static string ShortName
		{
			get
			{
				return "GenerateGetter";
			}
		}
	}

	/// <summary>
	/// Defines the name under which a method is published.
	/// </summary>
	[AttributeUsage(System.AttributeTargets.Method, Inherited=false), ReleasedClass]
	public class PublishAttribute : Attribute
	{
		private string _stFunctionName;

		/// <summary>
		/// Constructs a new instance of <see cref="PublishAttribute"/>.
		/// </summary>
		/// <param name="stFunctionName">The function name.</param>
		public PublishAttribute(string stFunctionName)
		{
			_stFunctionName = stFunctionName;
		}

		/// <summary>
		/// Gets the function name.
		/// </summary>
		public string FunctionName
		{
			get
			{
				return _stFunctionName;
			}
		}

		/// <summary>
		/// Gets the short name.
		/// </summary>
		/// <value>The short name.</value>
		public static string ShortName
		{
			get
			{
				return "Publish";
			}
		}
	}

	/// <summary>
	/// Marks an interface as global context extension interface of a library.
	/// </summary>
	[ReleasedClass, AttributeUsage(System.AttributeTargets.Interface, Inherited=false)]
	public class GlobalContextExtensionInterfaceAttribute : Attribute
	{
		private string _stLibraryName;
		private Version _supportedSinceVersion;

		/// <summary>
		/// Constructs a new instance of <see cref="GlobalContextExtensionInterfaceAttribute"/>.
		/// </summary>
		public GlobalContextExtensionInterfaceAttribute():this(string.Empty, "0.0.0.0")
		{}

		/// <summary>
		/// Constructs a new instance of <see cref="GlobalContextExtensionInterfaceAttribute"/>.
		/// </summary>
		/// <param name="stLibraryName">The library name.</param>
		/// <param name="stSupportedSinceVersion">Defines the least version which adheres to the conversion plugin.</param>
		public GlobalContextExtensionInterfaceAttribute(string stLibraryName, string stSupportedSinceVersion)
		{
			_stLibraryName = stLibraryName;
			// Version(string) needs two to four dot-separated non-negative numbers. A null or
			// malformed value throws here, so reflection cannot create the attribute. The
			// parameterless constructor passes an empty library name and 0.0.0.0.
			_supportedSinceVersion = new Version(stSupportedSinceVersion);
		}

		/// <summary>
		/// Gets the library name.
		/// </summary>
		public string LibraryName
		{
			get
			{
				return _stLibraryName;
			}
		}

		/// <summary>
		/// Gets the least version which adheres to the conversion plugin.
		/// </summary>
		public Version SupportedSinceVersion
		{
			get
			{
				return _supportedSinceVersion;
			}
		}
	}

	/// <summary>
	/// Defines the members that are omitted in generated factory methods.
	/// </summary>
	[AttributeUsage(System.AttributeTargets.Interface, Inherited=false), ReleasedClass]
	public class IgnoreInFactoryMethodAttribute : Attribute
	{
		private string[] _stIgnoreFactoryMethod;

		/// <summary>
		/// Constructs a new instance of <see cref="IgnoreInFactoryMethodAttribute"/>.
		/// </summary>
		/// <param name="stIgnoreFactoryMethod">The ignored members.</param>
		public IgnoreInFactoryMethodAttribute(params string[] stIgnoreFactoryMethod)
		{
			_stIgnoreFactoryMethod = stIgnoreFactoryMethod;
		}

		/// <summary>
		/// Gets the members ignored in factory methods.
		/// </summary>
		public string[] IgnoredInFactoryMethod
		{
			get
			{
				return _stIgnoreFactoryMethod;
			}
		}
	}

	/// <summary>
	/// Marks an interface for which a factory method is created.
	/// </summary>
	[ReleasedClass, AttributeUsage(System.AttributeTargets.Interface, Inherited=false)]
	public class CreateFactoryMethodAttribute : Attribute
	{
		/// <summary>
		/// Gets the short name.
		/// </summary>
		/// <value>The short name.</value>
		public static string ShortName
		{
			get
			{
				// This attribute holds no data. Its presence on an interface is the whole signal,
				// and ShortName is its only member.
				return "CreateFactoryMethod";
			}
		}
	}

	/// <summary>
	/// Marks an interface that is implemented in addition to the original interfaces. The type of the
	/// specified variable is used as implementor.
	/// </summary>
	[AttributeUsage(System.AttributeTargets.Interface, Inherited=false), ReleasedClass]
	public class ImplementExistingInterfaceAttribute : Attribute
	{
		private string _stImplementor;
		private Version _supportedSinceVersion;

		/// <summary>
		/// Constructs a new instance of <see cref="ImplementExistingInterfaceAttribute"/>.
		/// </summary>
		/// <param name="stImplementor">Specifies the variable of which the IECCodeConverter uses the type as implementor.</param>
		/// <param name="stSupportedSinceVersion">Defines the least version which adheres to the conversion plugin.</param>
		public ImplementExistingInterfaceAttribute(string stImplementor, string stSupportedSinceVersion)
		{
			_stImplementor = stImplementor;
			// Same parsing rule as GlobalContextExtensionInterfaceAttribute. The single-argument
			// constructor supplies 3.3.2.0.
			_supportedSinceVersion = new Version(stSupportedSinceVersion);
		}
		/// <summary>
		/// Constructs a new instance of <see cref="ImplementExistingInterfaceAttribute"/>.
		/// </summary>
		/// <param name="stImplementor">Specifies the variable of which the IECCodeConverter uses the type as implementor.</param>
		public ImplementExistingInterfaceAttribute(string stImplementor):this(stImplementor, "3.3.2.0")
		{}

		/// <summary>
		/// Gets the implementor.
		/// </summary>
		/// <value>the implementor as defined in the constructor.</value>
		public string Implementor
		{
			get
			{
				return _stImplementor;
			}
		}

		/// <summary>
		/// Gets the least version which adheres to the conversion plugin.
		/// </summary>
		/// <value>the supported since version as defined in the constructor.</value>
		public Version SupportedSinceVersion
		{
			get
			{
				return _supportedSinceVersion;
			}
		}

		/// <summary>
		/// Gets the short name.
		/// </summary>
		/// <value>The short name.</value>
		public static string ShortName
		{
			get
			{
				return "ImplementExistingInterface";
			}
		}


	}
}
