/*
 * Takes element texts, dynamic texts, a namespace string, and text and tooltip identifiers as char
 * arrays, and returns an element-texts object. The global context hands out one through
 * GetDynamicTextTranslator.
 */
namespace PELTELOR.ElreVia.VisuGenerated
{
	using System;
	
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.ConvertedIECCode;
	using PELTELOR.ElreVia.IECCodeConverter;
	
	[ReleasedInterface]
	[RegisterIdentifiers((RegisterIdentifiersOrdinal)400)]
	public interface IVisuTextTranslator
	{
		IVisuStructElementTexts GetLanguageText(IVisuStructElementTexts pElementTexts, IVisuStructDynamicTexts pDynamicTexts, string stNamespace, Char[] pstTextGuid, Char[] pstTooltipGuid, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);	
	}

}
