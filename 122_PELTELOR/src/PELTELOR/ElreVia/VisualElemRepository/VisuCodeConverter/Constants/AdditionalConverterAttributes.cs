namespace PELTELOR.ElreVia.VisualElemRepository.VisuCodeConverter.Constants
{
	#region using...


	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.LanguageModel;

	#endregion

	#region AdditionalCovnerterAttributes...
	/// <summary>
	/// These attribute names are read alongside the native PLC attributes. They must match the
	/// annotation text in the IEC code exactly.
	/// </summary>
	internal sealed class AdditionalConverterAttributes
	{
 		// the following attributes are additionally interpreted and read additional 
		// to the plc native constants.

        /// <summary>
        /// If converter encounters a setter with this additional attribute set, the string target will be automatically generated.
        /// </summary>
        internal const string GENERICSETTER_STRING_TARGET = "visucodeconversion_genericsetter_stringtarget";
		/// <summary>
		/// This is the attribute name the converter uses to identify a type node by CRC.
		/// </summary>
		internal const string TYPENODE_CRC_ID = "visucodeconversion_typenodecrcid";

		/// <summary>
		/// If an input uses this annotation, a dynamic array element getter is created. The array is determined by evaluating the first active complex input.
		/// </summary>
		internal const string CREATE_GENERIC_DYNAMIC_ARRAY_ELEMENT_GETTER = "visucodeconversion_creategenericdynamicarrayelementgetter";
	}
	#endregion
}
