/*
 * Extends the global context with calls into library functions rather than plain values. Each
 * method carries a Publish attribute naming the function by a dotted path and takes the global
 * context as its last argument. Some string parameters are also tagged through Datatype, written
 * as name and type pairs. For example, stFrameName and stPathPrefix are both mapped to String.
 */
namespace PELTELOR.ElreVia.VisuGenerated
{
	using System;
	
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.ConvertedIECCode;
	using PELTELOR.ElreVia.IECCodeConverter;
	
	[GlobalContextExtensionInterface]
	[RegisterIdentifiers((RegisterIdentifiersOrdinal)5900)]
	[ReleasedInterface]
	public interface IVisuGlobalContextProxy : PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext
	{
		
		/// <summary>
		/// The element array and its count are separate arguments, and the count is a short.
		/// </summary>
		[Publish("VisuElemBase.Visu_FctGetMaximalElementsInList")]
		long Visu_FctGetMaximalElementsInList(IVisualElementIEC[] piElems, short iCount, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
		
		/// <summary>
		/// Takes the bitmap name, its size as a point object, and flags and color as long, along
		/// with a BoolWrapper. IVisuGlobalContextProxy4 declares a variant of this call with an
		/// extra bool.
		/// </summary>
		[Publish("VisuElemBase.Visu_FctHandleVisuDrawBackground")]
		[Datatype("stBmp","String")]
		bool Visu_FctHandleVisuDrawBackground(IVisuStructClientData pClientData, IVisualisationIEC visu, string stBmp , IVisuStructPoint ptbmpsize, long dwBmpFlags, long dwBgColor, BoolWrapper pDrawBackground, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
		
		/// <summary>
		/// Count and offset here are 32-bit int, while the list call above takes a short count.
		/// </summary>
		[Publish("VisuElemBase.Visu_FctAssignElemNumbers")]
		bool Visu_FctAssignElemNumbers(IVisualElementIEC[] pvel, int diCount, int diOffset, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
		
		/// <summary>
		/// Datatype takes its arguments as alternating name, type pairs, one pair for each string
		/// parameter.
		/// </summary>
		[Datatype("stFrameName", "String", "stPathPrefix", "String")]
		[Publish("VisuElemBase.Visu_FctCallFrameSetPathElementInfo")]
		bool Visu_FctCallFrameSetPathElementInfo(IVisualElementIEC frame, IVisualisationIEC visCaller, string stFrameName, string stPathPrefix, long dwVisIndex, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);

		/// <summary>
		/// The target is passed as a ShortWrapper and the value as a short.
		/// </summary>
		[Publish("VisuElemBase.Visu_FctSetByteFlag")]
		bool Visu_FctSetByteFlag(ShortWrapper pt, short bt, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
		
		/// <summary>
		/// The only call here without a result; it takes the client data and a rectangle object.
		/// </summary>
		[Publish("VisuElemBase.VisuFctDrawElementNotAvailable")]
		void VisuFctDrawElementNotAvailable(IVisuStructClientData pCurrentClientData, IVisuStructSimpleRectangle rect, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
	}

}
