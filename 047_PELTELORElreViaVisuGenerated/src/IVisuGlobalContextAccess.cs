/*
 * Extends the global context with read access to named globals and constants of the visualization
 * library. Each method takes no arguments and carries a GenerateGetter attribute. The attribute's
 * string is a dotted path of library, group and name, pointing at the value the method returns.
 * Return types differ member by member: some codes come back as short, others as long, and one
 * member returns an object.
 */
namespace PELTELOR.ElreVia.VisuGenerated
{
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.ConvertedIECCode;
	using PELTELOR.ElreVia.IECCodeConverter;
	
	[ReleasedInterface]
	[RegisterIdentifiers((RegisterIdentifiersOrdinal)5700)]
	[GlobalContextExtensionInterface]
	public interface IVisuGlobalContextAccess : PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext
	{
		/// <summary>
		/// The only getter here that returns an object rather than a number; IVisuTextTranslator
		/// declares the translation call it offers.
		/// </summary>
		[GenerateGetter("VisuElemBase.Visu_Globals.g_DynamicTextTranslator")]
		IVisuTextTranslator GetDynamicTextTranslator();
		
		/// <summary>
		/// The element-info values below all come back as 16-bit short.
		/// </summary>
		[GenerateGetter("VisuElemBase.Visu_ElementInfo_Constants.VISU_ELEMINFO_MAXSUBELEMENTCOUNT")]
		short GetVisuEleminfoMaxSubelementCountValue();
		
		[GenerateGetter("VisuElemBase.Visu_ElementInfo_Constants.VISU_ELEMINFO_SETFRAMEPATH")]
		short GetVisuEleminfoSetFramePathValue();
		
		[GenerateGetter("VisuElemBase.Visu_ElementInfo_Constants.VISU_ELEMINFO_VISUVISIBILITY")]
		short GetVisuEleminfoVisuVisibilityValue();

		[GenerateGetter("VisuElemBase.Visu_ElementInfo_Constants.VISU_ELEMINFO_SERVICE_HANDLED_OK")]
		short GetVisuEleminfoServiceHandledOkValue();

		[GenerateGetter("VisuElemBase.Visu_ElementInfo_Constants.VISU_ELEMINFO_SERVICE_UNKNOWN")]
		short GetVisuEleminfoServiceUnknownValue();
		
		
		/// <summary>
		/// These three values are 64-bit long, unlike the short element-info values above.
		/// </summary>
		[GenerateGetter("VisuElemBase.Visu_Constants.VISU_DBF_FIXED")]
		long GetVisuDbfFixedValue();
		
		[GenerateGetter("VisuElemBase.Visu_Constants.VISU_DBF_NOBGCOLOR")]
		long GetVisuDbfNoBgColorValue();
		
		[GenerateGetter("VisuElemBase.Visu_Constants.VISU_VF_SETFULLREPAINT")]
		long GetVisuVfSetFullRRepaintValue();
		
		[GenerateGetter("VisuElemBase.Visu_InternCommand_Constants.VISU_ITC_TAG_EXECUTEAPPLICATION_CLIENT")]
		short GetVisuItcTagExecuteapplicationClientValue();
		
		[GenerateGetter("VisuElemBase.Visu_InternCommand_Constants.VISU_ITC_TAG_PRINTCOMMAND")]
		short GetVisuItcTagPrintcommandValue();

		
		/// <summary>
		/// Both edit-box values are short, the same type IVisu_EditboxInput.WriteInputString
		/// returns.
		/// </summary>
		[GenerateGetter("VisuElemBase.Visu_Constants.EDITBOX_SUCCESS")]
		short GetEditboxSuccessValue();
		
		[GenerateGetter("VisuElemBase.Visu_Constants.EDITBOX_FAILED")]
		short GetEditboxFailedValue();
		
		/// <summary>
		/// The complex init and update values are long, like the other values taken from the same
		/// constants group.
		/// </summary>
		[GenerateGetter("VisuElemBase.Visu_Constants.VISU_COMPLEX_INIT")]
		long GetVisuComplexInitValue();
		
		[GenerateGetter("VisuElemBase.Visu_Constants.VISU_COMPLEX_UPDATE")]
		long GetVisuComplexUpdateValue();
		
	}
}
