#region Using directives

using System;
using PELTELOR.ElreVia.Core.Components;

#endregion

namespace PELTELOR.ElreVia.IECCodeConverter
{
	/// <summary>
	/// This class defines the attributes used for the code conversion. These attributes may be used by other plugins.
	/// </summary>
	[ReleasedClass]
	public sealed class ConverterAttributes
	{
		/// <summary>
		/// To mark an Array Of Char as character array, so that it will be initialized with an empty string
		/// rather than with an array that contains only spaces.
		/// </summary>
		public const string CHAR_ARRAY = "ieccodeconversion_character_array";

		///<summary>
		///This attribute allows communication with the code generator (visu_plc_generate).
		///</summary>
		public const string REFLECTION_METHOD = "ieccodeconversion_reflection_method";

		///<summary>
		///This attribute allows communication with the code generator (visu_plc_generate).
		///</summary>
		public const string OBJECT_RETURNING_METHOD = "ieccodeconversion_return_object";

		/// <summary>
		/// This attribute allows communication with the code generator (visu_plc_generate).
		/// </summary>
		public const string DATA_TYPE = "ieccodeconversion_datatype";

		///<summary>
		///By adding this attribute, the method, variable or parameter is omitted within the conversion process.
		///</summary>
		public const string OMIT_CONVERSION = "ieccodeconversion_omit_conversion";

		///<summary>
		///By adding this attribute, the variable, method or parameter is taken and integrated as external peace of code inside the converted code.
		///</summary>
		public const string EXTERNAL_IMPLEMENTATION = "ieccodeconversion_externalimplementation";

		///<summary>
		///By adding this attribute, char pointer or string are initialized to null or string.empty.
		///</summary>
		public const string NULL_CONSTANT = "ieccodeconversion_null_constant";

		///<summary>
		///By adding this attribute VISU specific data is handled correct.
		///</summary>
		public const string CLIENTSPECIFICDATA = "visucodeconversion_clientspecificdata";

		///<summary>
		///By adding this attribute, clientspecific array is indexed with correct type.
		///</summary>
		public const string CLIENTSPECIFICDATA_INDEX = "visucodeconversion_clientspecificdataindex";

		///<summary>
		///Defines an alternative definition for the published function.
		///</summary>
		public const string PUBLISH_FUNCTION = "ieccodeconversion_publish_function";
		
		///<summary>
		///By adding this attribute, the interface is taken and NOT create as obfuscating.
		///</summary>
		public const string USEEXISTING_INTERFACE = "ieccodeconversion_useexistinginterface";

		///<summary>
		///By adding this attribute, the interface is implemented additionally to original interfaces.
		///</summary>
		public const string IMPLEMENTEXISTING_INTERFACE = "ieccodeconversion_implementexistinginterface";

		///<summary>
		///By adding this attribute, a factory method for structure types are created.
		///</summary>
		public const string CREATE_FACTORYMETHOD = "ieccodeconversion_createfactorymethod";

		///<summary>
		///By adding this attribute, the specified members of structure variables are omitted in generated factory methods.
		///</summary>
		public const string FACTORYMETHOD_IGNOREVARIABLE = "ieccodeconversion_ignoreinfactorymethod";

		///<summary>
		///By adding this attribute, a variable can explicit hold the fbinit parameter of a factory method.
		///</summary>
		public const string FACTORYMETHOD_FBINIT_PARAMETER = "ieccodeconversion_fbinitparameter";

		///<summary>
		///By adding this attribute to variables in external types consisting structure types or array types or: by adding it to the external interface,
		///this structure and/or enum types are used directly when there are used in factory methods.
		///</summary>
		public const string TYPE_FOR_FACTORYMETHOD = "ieccodeconversion_usetypeforfactory";

		///<summary>
		///By adding this attribute a factory method for arrays are created.
		///</summary>
		public const string CREATE_ARRAYFACTORYMETHOD = "ieccodeconversion_createarrayfactorymethod";

		/// <summary>
		/// By adding this attribute, generic setter methods are created.
		/// </summary>
		public const string CREATE_GENERIC_SETTER = "ieccodeconversion_creategenericsetter";

		/// <summary>
		/// By adding this attribute, a generic setter method is created exclusevely for the specified datatypes.
		/// May be combined with ConverterAttributes.CREATE_GENERIC_SETTER. If both attribute occure the more restrictive
		/// attribute wins.
		/// </summary>
		public const string CREATE_GENERIC_SETTER_EXPLICITELY = "ieccodeconversion_creategenericsetterexplicitely";

		/// <summary>
		/// By adding this attribute generic getter methods are created.
		/// </summary>
		public const string CREATE_GENERIC_GETTER = "ieccodeconversion_creategenericgetter";

		/// <summary>
		/// By adding this attribute, a generic getter method is created exclusevely for the specified datatypes.
		/// May be combined with ConverterAttributes.CREATE_GENERIC_GETTER. If both attribute occure the more restrictive
		/// attribute wins.
		/// </summary>
		public const string CREATE_GENERIC_GETTER_EXPLICITELY = "ieccodeconversion_creategenericgetterexplicitely";

		/// <summary>
		/// By adding this attribute generic getter/setter are created using specified variable.
		/// </summary>
		public const string GENERIC_GETTERSETTER_USEVARIABLE = "ieccodeconversion_useforgettersetter";

		/// <summary>
		/// By adding this attribute generic getter/setter are not recursively used when the variable is of the same type.
		/// </summary>
		public const string GENERIC_GETTERSETTER_NORECURSION = "ieccodeconversion_gettersetter_norecursion";

		/// <summary>
		/// By adding this attribute the getter will be generated on method or interface level.
		/// </summary>
		public const string CREATE_GETTER = "ieccodeconversion_generategetter";

		/// <summary>
		/// By adding this attribute the setter will be generated on method or interface level.
		/// </summary>
		public const string CREATE_SETTER = "ieccodeconversion_generatesetter";

		/// <summary>
		/// By adding this attribute the getter/setter will be generated on method or interface level.
		/// </summary>
		public const string CREATE_GETTERSETTER = "ieccodeconversion_generategettersetter";

		/// <summary>
		/// By adding this attribute a crc method is generated.
		/// </summary>
		public const string CREATE_CHECKSUM_METHOD = "ieccodeconversion_generate_checksum";

		///<summary>
		///By adding this attribute a crc method for the specified type is taken and used.
		///</summary>
		public const string USE_GENERATED_CHECKSUM_METHOD = "ieccodeconversion_generate_usegeneratedchecksum";

		///<summary>
		///By adding this attribute, a type is inserted in the conversion process.
		///</summary>
		public const string ADDITIONAL_OBJECT_TYPE = "ieccodeconversion_additional_objecttype";

		///<summary>
		///By adding this attribute generation and code redirect for callback methods of owner is allowed.
		///</summary>
		public const string GENERATE_VARIABLEOWNER_CALLBACK = "ieccodeconversion_generate_variableowner_callback";

		///<summary>
		///By adding this attribute, this variable uses the owner class as data type.
		///</summary>
		public const string VARIABLEOWNER_VARIABLE = "ieccodeconversion_variableowner_variable";

		/// <summary>
		/// Defines an array allowing special processing outside this conversoin process..
		/// </summary>
		public const string ARRAY = "ieccodeconversion_array";

		/// <summary>
		/// By adding this attribute, calls of an external method are redirected to the marked method.
		/// </summary>
		public const string REQUIRED_EXTERNAL_METHOD = "ieccodeconversion_requiredexternalmethod";

		/// <summary>
		/// Defines the identifiers for externally implemented interfaces.
		/// Format: "A0000001" "IDENT_FOR_0000001" "A0000002" "IDENT_FOR_0000002"
		/// 4th character of interface identifier defines the identifier type: N=interface, S=static variable, M=method
		/// </summary>
		public const string DEFINE_IDENTIFIERS = "ieccodeconversion_define_identifiers";

		/// <summary>
		/// By adding this attribute, a function for deep cloning is created.
		/// </summary>
		public const string DEEPLY_CLONEABLE = "ieccodeconversion_deeply_clonable";
	}
}
