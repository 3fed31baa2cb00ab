/*
 * Extends IVisuGlobalContextProxy2 with one published call. It takes an element array and a short
 * element count and returns a simple rectangle object from the library function named in its
 * Publish attribute.
 */
namespace PELTELOR.ElreVia.VisuGenerated
{
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.ConvertedIECCode;
	using PELTELOR.ElreVia.IECCodeConverter;
	
	[ReleasedInterface]
	[RegisterIdentifiers((RegisterIdentifiersOrdinal)12300)]
	[GlobalContextExtensionInterface("VisuElemBase", "3.5.1.0")]
	public interface IVisuGlobalContextProxy3 : IVisuGlobalContextProxy2
	{
		[Publish("VisuElemBase.VisuFctCalculateSurroundingSimpleRectOfElemArray")]
		IVisuStructSimpleRectangle VisuFctCalculateSurroundingSimpleRectOfElemArray(IVisualElementIEC[] ielemarray, short iElemCount, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);	}
}
