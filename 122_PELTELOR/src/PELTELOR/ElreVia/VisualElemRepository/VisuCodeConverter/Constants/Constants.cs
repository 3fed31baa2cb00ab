namespace PELTELOR.ElreVia.VisualElemRepository.VisuCodeConverter.Constants
{
	#region using...

	using System;

	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.VisualElem;
	using PELTELOR.ElreVia.IECCodeConverter;
	using PELTELOR.ElreVia.Core.LanguageModel;

	#endregion

	#region Constants...
	
	internal sealed class Constants
	{
		internal const string CONVERTEDIECCODE_INTERFACES_NAMESPACE	= "PELTELOR.ElreVia.ConvertedIECCode";
		internal const string PUBLICACCESS_INTERFACES_NAMESPACE		= "PELTELOR.ElreVia.VisuGenerated";

		/// <summary>
		/// This variable is used in IECCode to give some feedback of the success of the internal visualization process.
		/// It is only considered if the 'Generic' Member-function type predefined attribute is set.
		/// </summary>
		internal const string VISUAL_ELEMENT_ERRORCODE_VARIABLE = "__dwError";

		/// <summary>
		/// This variable is used in IECCode to give some additional information (as String) to the 
		/// error status returned in the error code variable.
		/// It is only considered if the 'Generic' Member-function type predefined attribute is set.
		/// </summary>
		internal const string VISUAL_ELEMENT_ERRORTEXT_VARIABLE = "__stErrorText";
		
		/// <summary>
		/// These are string constants, so they can be placed as text into generated IEC code.
		/// </summary>
		internal const string VISUINSTANCEMEMBER_WITHIN_GLOBALCONTEXT = "__theglobalvisualizationinstance__";
        /// <summary>
        /// This is the error code value that means the visual element reported no error.
        /// </summary>
        internal const string ERRORCODE_NOERROR_VALUE = "0";
        /// <summary>
        /// This sets only bit 31 of the 32-bit error code, so it can be tested on its own.
        /// </summary>
        internal const string ERRORCODE_FLAG_DONOTDRAW = "0x80000000";
	}
	#endregion
}
