/*
 * Dialog output entry whose only member returns piecvalue as plain object;
 * CreateIVisuStructDialogOutputInfo takes a value of that name.
 */
namespace PELTELOR.ElreVia.VisuGenerated
{
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.ConvertedIECCode;
	using PELTELOR.ElreVia.IECCodeConverter;
	
	[ReleasedInterface]
	[RegisterIdentifiers((RegisterIdentifiersOrdinal)4100)]
	public interface IVisuStructDialogOutputInfo
	{	
		object Get_piecvalue();		
	}
	
}
