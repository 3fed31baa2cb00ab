/*
 * Input data whose only member returns the edit box input object.
 */
namespace PELTELOR.ElreVia.VisuGenerated
{
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.ConvertedIECCode;
	using PELTELOR.ElreVia.IECCodeConverter;
	
	[ReleasedInterface]
	[RegisterIdentifiers((RegisterIdentifiersOrdinal)3100)]
	public interface IVisu_InputData
	{
		IVisu_EditboxInput Get_editboxinput();
	}

}
