/*
 * Extends IVisuStructGlobalClientData with the current update-rectangle list, a client paint
 * version that can be set and read as a long, and a drawing context typed as IAnyObject.
 */
namespace PELTELOR.ElreVia.VisuGenerated
{
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.ConvertedIECCode;
	using PELTELOR.ElreVia.IECCodeConverter;
	
	[ReleasedInterface]
	[RegisterIdentifiers((RegisterIdentifiersOrdinal)2900)]
	public interface IVisuStructGlobalClientData2 : IVisuStructGlobalClientData
	{

		IVisuFbSimpleRectangleList Get_currentupdaterects();
		long Get_clientpaintversion();
		void Set_clientpaintversion(long clientpaintversion);

		IAnyObject Get_drawingcontext();
	}

}
