/*
 * Holds dialog output entries as an array with a set and get pair, and a long flags value with its
 * own pair. The factory builds it from the global context alone.
 */
namespace PELTELOR.ElreVia.VisuGenerated
{
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.ConvertedIECCode;
	using PELTELOR.ElreVia.IECCodeConverter;
	
	[ReleasedInterface]
	[RegisterIdentifiers((RegisterIdentifiersOrdinal)4200)]
	public interface IVisuStructDialogOutputInfoList
	{
		void Set_arrinfo(IVisuStructDialogOutputInfo[] arrinfo);
		IVisuStructDialogOutputInfo[] Get_arrinfo();

		void Set_dwwriteoutputflags(long dwwriteoutputflags);
		long Get_dwwriteoutputflags();
	}

}
