/*
 * Per-client holder exposing its input data and global client data objects, plus a short flags
 * value that can be set and read.
 */
namespace PELTELOR.ElreVia.VisuGenerated
{
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.IECCodeConverter;
	
	[ReleasedInterface]
	[RegisterIdentifiers((RegisterIdentifiersOrdinal)2500)]
	public interface IVisuStructClientData
	{
		IVisu_InputData Get_inputdata();
		
		IVisuStructGlobalClientData Get_globaldata();
		void Set_flags(short flags);
		short Get_flags();
	}
	
}
