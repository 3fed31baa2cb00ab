/*
 * Defines string constants for the names of IEC interfaces and methods, in two groups, Interfaces
 * and Methods, so code that refers to these members by name uses one shared spelling.
 */
namespace PELTELOR.ElreVia.VisualElemRepository.VisuCodeConverter.Constants
{
	#region using...

	using PELTELOR.ElreVia.VisualElem;

	#endregion

	#region Interfaces...

	internal sealed class Interfaces
	{
		internal const string VISUALELEMENT				= "IVisualElementIEC";
		internal const string GENERICSETTERPROVIDER		= "IGenericSetterProvider";
		internal const string COMPLEXELEMENTCALL		= "IComplexElementCall";
		internal const string COMPLEXINPUT				= "IComplexInputGenericAccess";
		/// <summary>
		/// These values are matched as plain strings, so a name changed here must also match the
		/// IEC declaration it names.
		/// </summary>
		internal const string GENERICDYNAMICARRAYELEMENTGETTERPROVIDER	= "IDynamicArrayElementGetterProvider";  
	}

	#endregion

	#region Methods...

	internal sealed class Methods
	{
		internal const string DYNAMIC_ARRAY_ELEMENT_GET	= "GetDynamicArrayElementGeneric";  
		internal const string SET_VALUES_GENERIC		= "SetValuesGeneric";
		internal const string GET_VALUE_GENERIC			= "GetValueGeneric";
		internal const string CREATE_ANIMATION_INSTANCES = "CreateAnimationInstances";
		internal const string CREATE_MULITPLEUSAGE_INSTANCES = "CreateMultipleUsageInstances";
		internal const string EXECUTE_GENERIC			= "ExecuteGeneric";
		internal const string SET_ERROR_STATE			= "SetErrorState";
		internal const string SET_ERROR_TEXT			= "SetErrorText";
	}

	#endregion
}
