/*
 * Builds the small data objects that visualization code passes around, from plain numbers or from
 * other objects built here. Every method takes the global context as its last argument. Composite
 * objects need their parts first: a rectangle takes two point objects, and command parameters take
 * an existing client data object.
 */
namespace PELTELOR.ElreVia.VisuGenerated
{
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.ConvertedIECCode;
	using PELTELOR.ElreVia.IECCodeConverter;
	
	[ReleasedInterface]
	[RegisterIdentifiers((RegisterIdentifiersOrdinal)5100)]
	public interface IVisuGeneratedAssemblyObjectFactory
	{
		/// <summary>
		/// Chooses what to create by a type name string rather than by a typed method, so the
		/// caller gets back only the generic access interface.
		/// </summary>
		IComplexInputGenericAccess CreateComplexInput(string stTypeName, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
		/// <summary>
		/// Coordinates are 16-bit shorts, so each value must lie in -32768..32767.
		/// </summary>
		IVisuStructPoint CreateIVisuStructPoint(short sX, short sY, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
		/// <summary>
		/// Both corners must already be point objects, for example two results of
		/// CreateIVisuStructPoint.
		/// </summary>
		IVisuStructSimpleRectangle CreateIVisuStructSimpleRectangle(IVisuStructPoint pttopleft, IVisuStructPoint ptbottomright, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalcontext);
		IVisuFbInputBase2 CreateIVisuFbInputBase2(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalcontext);
		IVisu_InternCommandParameters CreateIVisu_InternCommandParameters(IVisuStructClientData pClientData, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalcontext);
		IVisuStructDialogOutputInfo CreateIVisuStructDialogOutputInfo(object piecvalue, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalcontext);
		IVisuStructDialogOutputInfoList CreateIVisuStructDialogOutputInfoList(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalcontext);
		/// <summary>
		/// Frame and fill colors travel as 64-bit long values.
		/// </summary>
		IVisuStructColors CreateIVisuStructColors(long dwframecolor, long dwfillcolor, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalcontext);
		/// <summary>
		/// Line width is a short, while the fill and frame flags are long.
		/// </summary>
		IVisuStructElementLook CreateIVisuStructElementLook(short ilinewidth, long dwfillflags, long dwframeflags, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalcontext);
		IVisuStructFont CreateIVisuStructFont(short height, long flags, long color, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalcontext);
		IVisuStructTextProperties CreateIVisuStructTextProperties(short horizontalalignment, short verticalalignment, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalcontext);
	}
}
